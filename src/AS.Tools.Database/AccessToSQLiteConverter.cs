using System;
using System.IO;
using AS.Tools.Database.Builder;
using AS.Tools.Database.Common;
using AS.Tools.Database.Patcher;
using AS.Tools.Database.Share.Reporting;
using AS.Tools.Database.Share.Schemas;


namespace AS.Tools.Database {

    /// <summary>
    ///     This class performs the conversion from Microsoft Access database to a SQLite database.
    /// </summary>
    public class AccessToSQLiteConverter : IDisposable {

        #region Constructors / Destructor

        public AccessToSQLiteConverter() {
        }

        /// <summary>
        /// true skips OnDispose: other managed objects may already be finalised.
        /// </summary>
        ~AccessToSQLiteConverter() {
            Dispose(true);
        }

        #endregion //Constructors / Destructor

        #region Constants

        const String kBackupExtension = ".bak";

        #endregion //Constants

        #region Attributes

            bool m_disposed;
            /// <summary>
            /// The String properties convert to and from CryptoString on every get and set.
            /// </summary>
            CryptoString m_sourcePassword = new CryptoString();
            CryptoString m_outputPassword = new CryptoString();

        #endregion //Attributes

        #region Properties

        /// <summary>
        /// Gets or sets the path of the Microsoft Access file which serve as the source.
        /// </summary>
        public String SourceDbPath { get; set; }

        /// <summary>
        /// Gets or sets the password of the Microsoft Access file which serve 
        /// as the source.
        /// </summary>
        public String SourceDbPassword {
            get { return m_sourcePassword; }
            set { m_sourcePassword = value; }
        }

        /// <summary>
        /// Gets or sets the path to the SQLite file which will serve as the destination.
        /// </summary>
        public String OutputDbPath { get; set; }

        /// <summary>
        /// Gets or sets the password of the SQlite file which serves as the destination.
        /// </summary>
        public String OutputDbPassword {
            get { return m_outputPassword; }
            set { m_outputPassword = value; }
        }

        /// <summary>
        /// Gets or sets the path to the SQLite file which will serve as the template.
        /// </summary>
        public String TemplateDbPath { get; set; }

        /// <summary>
        /// Gets or sets details the value indicating whether to back up the source database file during conversion; false otherwise.
        /// </summary>
        public Boolean BackupSourceDb { get; set; }

        /// <summary>
        /// Gets or sets the value indicating whether to delete the source database file, after conversion, false otherwise.
        /// </summary>
        public Boolean DeleteSourceDb { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the destination file can be overwritten.
        /// </summary>
        public bool AllowOverwrite { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether database engine should use foreign key constraints.
        /// </summary>
        public bool EnforceForeignKeys { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether a catalog database is being converted.
        /// </summary>
        public bool IsCatalog { get; set; }

        /// <summary>
        /// Gets or sets the instance of <see cref="IReportingServices"/> which provides the conversion progress and error reporting.
        /// </summary>
        public IReportingServices ReportingServices { get; set; }

        /// <summary>
        /// Gets a value indicating whether a template database is to be used.
        /// </summary>
        private bool UseTemplate {
            get {
                // A null or empty path means no template.
                return !String.IsNullOrEmpty(TemplateDbPath);
            }
        }

        #endregion //Properties

        #region Methods

            #region Convert Method

        /// <summary>
        /// Only ever returns true. Every failure is thrown. The three checks run before any file is
        /// copied or written.
        /// </summary>
        public bool Convert() {
            if (!File.Exists(SourceDbPath)) {
                throw new IOException(String.Format(ProgressReporterUtil.GetTranslation(ReportingServices, "#TdConvDbSourceNotFound{0}"), SourceDbPath));
            }

            // With AllowOverwrite false an existing output is refused before any work is done.
            if (File.Exists(OutputDbPath) && !AllowOverwrite) {
                throw new IOException(String.Format(ProgressReporterUtil.GetTranslation(ReportingServices, "#TdConvDbDestinationAlreadyExists{0}"), OutputDbPath));
            }

            if (UseTemplate && !File.Exists(TemplateDbPath)) {
                throw new IOException(String.Format(ProgressReporterUtil.GetTranslation(ReportingServices, "#TdConvDbTemplateNotFound{0}"), TemplateDbPath));
            }

            // Arguments
            ProgressReporterUtil.WriteLineToLog(
                ProgressReporterUtil.WriteLineToLog(
                    ProgressReporterUtil.WriteLineToLog(
                        ReportingServices,
                        "#TdConvDbConvertingFromAccessToSQLite"),
                    "#TdConvDbSourcePath{0}",
                    SourceDbPath),
                "#TdConvDbTargetPath{0}",
                OutputDbPath);
            if (UseTemplate) {
                ProgressReporterUtil.WriteLineToLog(
                    ReportingServices,
                    "#TdConvDbTemplatePath{0}",
                    TemplateDbPath);
            }
            // Without ReportingServices the scenario is null, and using skips Dispose for null.
            // The id is fixed per kind, catalog or conversion.
            using (IReportingScenario scenario = (ReportingServices != null
                ? ReportingServices.CreateScenario(IsCatalog
                    ? CONST_TASKS.CatalogScenarioId
                    : CONST_TASKS.ConversionScenarioId)
                : null)) {
                // Reporting
                #region Reporting
                ProgressReporterUtil.AddSubTask(
                    ProgressReporterUtil.AddSubTask(
                        ProgressReporterUtil.AddSubTask(
                            ProgressReporterUtil.AddSubTask(
                                ProgressReporterUtil.AddSubTask(
                                    ProgressReporterUtil.AddSubTask(
                                        ProgressReporterUtil.AddSubTask(
                                            ProgressReporterUtil.AddSubTask(
                                                scenario,
                                            CONST_TASKS.ExportAccessSchema,
                                            ProgressReporterUtil.GetTranslation(ReportingServices, "#TdConvDbExportSchema")),
                                        CONST_TASKS.PatchSchema,
                                        ProgressReporterUtil.GetTranslation(ReportingServices, "#TdConvDbPatchSchema")),
                                    CONST_TASKS.ValidateSchema,
                                    ProgressReporterUtil.GetTranslation(ReportingServices, "#TdConvDbValidateSchema")),
                                CONST_TASKS.ImportSchemaToSQLite,
                                ProgressReporterUtil.GetTranslation(ReportingServices, "#TdConvDbImportSchema")),
                            CONST_TASKS.ImportSchemaIndex,
                            ProgressReporterUtil.GetTranslation(ReportingServices, "#TdConvDbImportSchemaIndex")),
                        CONST_TASKS.VerifySchema,
                        ProgressReporterUtil.GetTranslation(ReportingServices, "#TdConvDbVerifySchema")),
                    CONST_TASKS.ExportData,
                    ProgressReporterUtil.GetTranslation(ReportingServices, "#TdConvDbExportData")),
                CONST_TASKS.ImportData,
                    ProgressReporterUtil.GetTranslation(ReportingServices, "#TdConvDbImportData"));
                // Template tasks are added only when a template is used, so the caller never sees
                // tasks that cannot run.
                if (UseTemplate) {
                    ProgressReporterUtil.AddSubTask(
                        ProgressReporterUtil.AddSubTask(
                            ProgressReporterUtil.AddSubTask(
                                scenario,
                                CONST_TASKS.ExportSQLiteSchema,
                                ProgressReporterUtil.GetTranslation(ReportingServices, "#TdConvDbExportSchema")),
                            CONST_TASKS.ExportDataFromTemplate,
                            ProgressReporterUtil.GetTranslation(ReportingServices, "#TdConvDbExportSchema")),
                            CONST_TASKS.ImportDataFromTemplate,
                            ProgressReporterUtil.GetTranslation(ReportingServices, "#TdConvDbImportData"));
                }
                // Shown only after every sub-task has been registered.
                if (scenario != null) {
                    scenario.Show();
                }
                #endregion //Reporting

                // GetTempFileName creates each file at once, even the template one when there is
                // no template. The finally deletes all three.
                string sourceTempPath = Path.GetTempFileName();
                string templateTempPath = Path.GetTempFileName();
                string destTempPath = Path.GetTempFileName();

                try {
                    // The conversion reads a copy, so the source file stays untouched until the
                    // backup and delete steps. Overwrite is true because the temp file already
                    // exists.
                    File.Copy(SourceDbPath, sourceTempPath, true);
                    // The target is a temp file. The output path is written only at the very end,
                    // so a failed conversion leaves an existing output as it was.
                    ConverterContext context = new ConverterContext {
                        Source = new MicrosoftAccessDatabase(sourceTempPath, SourceDbPassword) { ReportingServices = ReportingServices },
                        Target = new SQLiteDatabase(destTempPath, OutputDbPassword, EnforceForeignKeys) { ReportingServices = ReportingServices }
                    };
                    ConfigurePatcher(context);
                    if (UseTemplate) {
                        // Overwrite is true for the same reason: the temp file already exists.
                        File.Copy(TemplateDbPath, templateTempPath, true);
                        ConfigureTemplate(context, templateTempPath);
                    }

                    // Extract schema, then ...
                    IDatabaseSchema databaseSchema = ExtractSchema(context);

                    // ... then import "structure" and ...
                    ImportSchema(context, databaseSchema);
                    // ... then data.
                    ImportData(context, databaseSchema);

                    // Release pooled connections so that the files are no longer locked
                    ClearObjectPool();

                    if (BackupSourceDb) {
                        string filename = Path.GetFileName(SourceDbPath);
                        for (int n = 0; ; n++) {
                            DateTime now = DateTime.Today;
                            string suffix = String.Format("{0}_({1}-{2}-{3})", filename, now.Year, now.Month, now.Day);
                            if (n > 0) {
                                suffix += String.Format("~{0}", n);
                            }
                            string destPath = Path.Combine(Path.GetDirectoryName(SourceDbPath), suffix + kBackupExtension);
                            if (!File.Exists(destPath)) {
                                // Copied from the source path itself, not from the temp copy.
                                File.Copy(SourceDbPath, destPath, true);
                                ProgressReporterUtil.WriteLineToLog(ReportingServices, "#TdConvDbArchivedFile{0}", destPath);
                                break;
                            }
                        }
                    }

                    // complete conversion
                    File.Copy(destTempPath, OutputDbPath, AllowOverwrite);
                    ProgressReporterUtil.WriteLineToLog(ReportingServices, "#TdConvDbCopyingToOutput{0}", OutputDbPath);

                    // When output and source name the same path, case aside, the source was just
                    // overwritten by the output and must not be deleted.
                    if (!String.Equals(SourceDbPath, OutputDbPath, StringComparison.InvariantCultureIgnoreCase)) {
                        if (DeleteSourceDb) {
                            // A failed delete is ignored, and Convert still returns true.
                            TryDeleteFile(SourceDbPath);
                        }
                    }
                } finally {
                    // Release pooled connections, after a failure too, so that the temporary files can be deleted
                    ClearObjectPool();
                    // Cleanup temporary files
                    TryDeleteFile(sourceTempPath);
                    TryDeleteFile(templateTempPath);
                    TryDeleteFile(destTempPath);
                }
            }

            return true;
        }

            #endregion //Convert Method

            #region File operations
            /// <summary>
            /// Null or blank paths are skipped, and every exception is swallowed. Callers cannot
            /// tell whether the file was removed.
            /// </summary>
            private static void TryDeleteFile(string filePath) {
                try {
                    if (!string.IsNullOrWhiteSpace(filePath) && File.Exists(filePath)) {
                        File.Delete(filePath);
                    }
                } catch {
                    // e.g., locked file can't be deleted
                }
            }
            #endregion //File operations

            /// <summary>
            /// Pooled OleDb and SQLite connections keep the files open. Releasing the pools and
            /// then collecting lets the files be copied or deleted.
            /// </summary>
            private static void ClearObjectPool() {
                System.Data.OleDb.OleDbConnection.ReleaseObjectPool();
                System.Data.SQLite.SQLiteConnection.ClearAllPools();
                // Call the garbage collector to release all remaining objects
                GC.Collect();
                // The second Collect frees what the finalisers released.
                GC.WaitForPendingFinalizers();
                // Finalized objects tied to unmanaged resources are released when the garbage collector runs the second time
                GC.Collect();            
            }

            #region Configure Methods

        private void ConfigurePatcher(ConverterContext context) {
            if (context == null) {
                throw new ArgumentNullException("context");
            }
            // In a catalog conversion the template data gets its own patcher with IsTemplate set.
            // Otherwise one patcher serves schema, data and template data.
            if (IsCatalog) {
                CatalogAccessToSQLitePatcher patcher = new CatalogAccessToSQLitePatcher{ReportingServices=ReportingServices};
                context.SchemaPatcher = patcher;
                context.DataPatcher = patcher;
                context.TemplateDataPatcher = new CatalogAccessToSQLitePatcher {
                    ReportingServices = ReportingServices,
                    IsTemplate = true
                };
            } else {
                AccessToSQLitePatcher patcher = new AccessToSQLitePatcher { ReportingServices = ReportingServices };
                context.SchemaPatcher = patcher;
                context.DataPatcher = patcher;
                context.TemplateDataPatcher = patcher;
            }
        }

        private void ConfigureTemplate(ConverterContext context, String template) {
            if (context == null) {
                throw new ArgumentNullException("context");
            }
            // Open template db instance
            switch (DatabaseUtilities.GetDatabaseFormat(template, OutputDbPassword)) {
                case DatabaseFormat.Access:
                    context.Template = new MicrosoftAccessDatabase(template, OutputDbPassword) { ReportingServices = ReportingServices };
                    break;
                case DatabaseFormat.SQLite:
                    context.Template = new SQLiteDatabase(template, OutputDbPassword, EnforceForeignKeys) { ReportingServices = ReportingServices };
                    break;
            }
        }
        #endregion //Configure Methods

            #region Schema and data extraction

        /// <summary>
        /// Extracts the schema of the Microsoft Access source and produces a normalised <see cref="IDatabaseSchema"/> instance.
        /// </summary>
        /// <param name="context">The conversion context holding the Microsoft Access database from which to obtain the schema.</param>
        /// <returns>A reference to a normalised <see cref="IDatabaseSchema"/> instance representing the Microsoft Access source.</returns>
        private IDatabaseSchema ExtractSchema(ConverterContext context) {
            if (context == null) {
                throw new ArgumentNullException("context");
            }
            if (context.Source == null) {
                throw new ArgumentNullException("Source");
            }
            // Compile database schema
            DatabaseBuilder dbBuilder = DatabaseBuilder.Create();

            dbBuilder.ReportingServices = ReportingServices;
            // First import the template tables, if any
            if (context.Template != null) {
                IDatabaseSchema templateSchema = context.Template.ExportDatabaseSchema();
                // Normalise schema
                templateSchema = AccessToSQLiteNormaliser.NormaliseSchema(templateSchema, ReportingServices);
                foreach (ITableSchema tableSchema in templateSchema.Tables) {
                    // generate indexes
                    ITableSchema newTableSchema = 
                        TableBuilder.FromSchema(tableSchema).GenerateIndexes().ToSchema();
                    // Append converted table to our growing database
                    dbBuilder.AddTable(newTableSchema);
                }
            }

            IDatabaseSchema sourceSchema = context.Source.ExportDatabaseSchema();
            // Normalise schema
            sourceSchema = AccessToSQLiteNormaliser.NormaliseSchema(sourceSchema, ReportingServices);
            foreach (ITableSchema tableSchema in sourceSchema.Tables) {
                // Skip tables already added from the template
                if (!dbBuilder.ContainsTable(tableSchema.Name)) {
                    // generate indexes
                    ITableSchema newTableSchema = 
                        TableBuilder.FromSchema(tableSchema).GenerateIndexes().ToSchema();
                    // Append converted table to our growing database
                    dbBuilder.AddTable(newTableSchema);
                }
            }
            // Instantiate database schema
            sourceSchema = dbBuilder.ToSchema();

            // Patch database schema
            if (context.SchemaPatcher != null) {
                sourceSchema = context.SchemaPatcher.GetPatchedSchema(sourceSchema);
            }

            return sourceSchema;
        }

        /// <summary>
        /// Imports the schema of the Microsoft Access database into the SQLite instance.
        /// </summary>
        /// <param name="context">The conversion context holding the SQLite target.</param>
        /// <param name="databaseSchema">A reference to a normalised <see cref="IDatabaseSchema"/> instance representing the Microsoft Access source.</param>
        private static void ImportSchema(ConverterContext context, IDatabaseSchema databaseSchema) {
            if (context == null) {
                throw new ArgumentNullException("context");
            }
            if (context.Target == null) {
                throw new ArgumentNullException("Target");
            }
            // Validation runs before anything is written to the target. Verification checks the
            // result against the same schema.
            context.Target.ValidateDatabaseSchemaCompatibility(databaseSchema);
            context.Target.ImportDatabaseSchema(databaseSchema);
            context.Target.VerifyDatabaseSchema(databaseSchema);
        }

        /// <summary>
        /// Imports the data of the Microsoft Access source into the SQLite instance, using a normalised <see cref="IDatabaseSchema"/> instance.
        /// </summary>
        /// <param name="context">The conversion context holding the source, template and target databases.</param>
        /// <param name="databaseSchema">A reference to a normalised <see cref="IDatabaseSchema"/> instance representing the Microsoft Access source.</param>
        private static void ImportData(ConverterContext context, IDatabaseSchema databaseSchema) {
            if (context == null) {
                throw new ArgumentNullException("context");
            }
            if (context.Target == null) {
                throw new ArgumentNullException("Target");
            }
            // Import template data first, if necessary
            if (context.Template != null) {
                try {
                    ProgressReporterUtil.SetTaskAlias(CONST_TASKS.ExportData, CONST_TASKS.ExportDataFromTemplate);
                    ProgressReporterUtil.SetTaskAlias(CONST_TASKS.ImportData, CONST_TASKS.ImportDataFromTemplate);
                    context.Target.ImportDatabase(databaseSchema, context.Template, context.TemplateDataPatcher);
                } finally {
                    ProgressReporterUtil.RemoveTaskAlias(CONST_TASKS.ExportData);
                    ProgressReporterUtil.RemoveTaskAlias(CONST_TASKS.ImportData);
                }
            }
            context.Target.ImportDatabase(databaseSchema, context.Source, context.DataPatcher);
        }

            #endregion //Schema and data extraction

            #region Dispose Methods

        /// <summary>
        /// false means the call does not come from the finaliser, so OnDispose runs.
        /// </summary>
        public void Dispose() {
            Dispose(false);
            GC.SuppressFinalize(this);
        }

        protected void Dispose(bool a_finaliser) {
            // m_disposed makes a second Dispose, or the finaliser after Dispose, do nothing.
            if (!m_disposed) {
                if (!a_finaliser) {
                    OnDispose();
                }
                m_disposed = true;
            }
        }

        /// <summary>
        /// A hook for derived classes' managed cleanup. It is empty here and never runs from the
        /// finaliser.
        /// </summary>
        protected virtual void OnDispose() {
        }

            #endregion //Dispose Methods

        #endregion //Methods
    }
}
