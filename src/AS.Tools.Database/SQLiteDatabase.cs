using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Text;
using AS.Tools.Database.Common;
using AS.Tools.Database.DA;
using AS.Tools.Database.Schemas;
using AS.Tools.Database.SQLite;
using AS.Tools.Database.Share.Reporting;
using AS.Tools.Database.Share.Schemas;
using CtrlLibrary.Extensions;

namespace AS.Tools.Database
{
    public class SQLiteDatabase : IDatabase
    {
        /// <summary>
        /// A log line is written every 5000 rows copied in a table.
        /// </summary>
        private const int kMaxNumCopiedRowsBeforeProgressUpdate = 5000;

        private readonly CryptoString m_connectionString;
        public string ConnectionString
        {
            get { return m_connectionString; }
        }

        public string Name { get; }

        public IReportingServices ReportingServices { get; set; }

        /// <summary>
        /// Creates the file if it is missing. The connection string built here keeps the foreign
        /// key setting for every later connection.
        /// </summary>
        internal SQLiteDatabase(string path, CryptoString password, bool enforceForeignKeys)
        {
            if (path == null)
                throw new ArgumentNullException("path");

            Name = Path.GetFileName(path);

            // Create the SQLite file if it does not exist
            if (!File.Exists(path))
            {
                SQLiteConnection.CreateFile(path);

                // If a database passphrase is defined, we need to manually set the database file on the SQLiteConnection object.
                // This can only be done by creating a new SQLiteConnection using a connection string pointing to the database
                // file and calling the SetPassword method. If we do not use this approach, the password will have no effect.
                if (password.HasValue)
                {
                    using (var connection = new SQLiteConnection("Data Source=" + path + ";Version=3;foreign_keys=ON;DateTimeFormat=InvariantCulture;", true))
                    {
                        connection.SetPassword(password.Value);
                        connection.Open();
                        connection.Close();
                    }
                }
            }

            // Create a connection with constant settings to allow 'potentially' connecting
            // to the database file without needing to specify any additional properties on the connection
            var parameters = (enforceForeignKeys) ?
                "Version=3;foreign_keys=ON;DateTimeFormat=InvariantCulture;FailIfMissing=True;" :
                "Version=3;foreign_keys=OFF;DateTimeFormat=InvariantCulture;FailIfMissing=True;";

            // If the passphrase is empty, build a connection string that does not specify the password as some
            // ADO.NET providers do not like it when you specify a blank password, not even a null value.
            if (!password.HasValue)
                m_connectionString = "Data Source=" + path + ";" + parameters + ";";
            else
                m_connectionString = string.Format("Data Source={0};{1};Password={2}", path, parameters, password);
        }

        /// <summary>
        /// Loads the entire table into memory on a short-lived connection.
        /// </summary>
        DataTable IDatabase.GetDataTable(ITableSchema tableSchema)
        {
            if (tableSchema == null) throw new ArgumentNullException("tableSchema");

            using (var connection = new SQLiteConnection(ConnectionString, true))
            {
                connection.Open();
                using (SQLiteCommand cmd = connection.CreateCommand())
                {
                    cmd.CommandText = QueryBuilder.GenerateSelectTableQuery(tableSchema);

                    var dataTable = new DataTable(tableSchema.Name);
                    var adapter = new SQLiteDataAdapter(cmd);
                    adapter.Fill(dataTable);
                    return dataTable;
                }
            }
        }

        #region Database Schema Export Methods

        public IDatabaseSchema ExportDatabaseSchema()
        {
            var databaseSchema = new DatabaseSchema();

            using (var connection = new SQLiteConnection(ConnectionString, true))
            {
                connection.Open();

                // Get the database schemas that are contained within the database
                var adapter = new SchemaTablesAdapter { TABLE_TYPE = "TABLE" };

                // Get the database schemas for the tables
                var tableCount = adapter.GetTableCount(connection);
                ProgressReporterUtil.WriteLineToLog(ProgressReporterUtil.WriteHeaderToLog(ReportingServices, "#TdConvDbExportSchemaFor{0}Header", Name),
                                                    "#TdConvDbFoundTables{0}", tableCount);

                // Start the task with our total number of steps being the number of tables we have defined
                ProgressReporterUtil.StartTask(ProgressReporterUtil.SetTaskMaximum(ReportingServices, CONST_TASKS.ExportSQLiteSchema, tableCount), CONST_TASKS.ExportSQLiteSchema);

                foreach (var tableSchema in adapter.GetTableSchemas(connection))
                {
                    ProgressReporterUtil.SetTaskDescription(
                        ProgressReporterUtil.WriteLineToLog(ReportingServices, "#TdConvDbExportTableSchema{0}", tableSchema.Name),
                        CONST_TASKS.ExportSQLiteSchema,
                        "#TdConvDbExportTableSchema{0}", tableSchema.Name);

                    databaseSchema.Tables.Add(tableSchema);

                    ProgressReporterUtil.IncrementTaskProgress(ReportingServices, CONST_TASKS.ExportSQLiteSchema);
                }

                ProgressReporterUtil.CompleteTask(ReportingServices, CONST_TASKS.ExportSQLiteSchema);
            }

            return databaseSchema;
        }

        #endregion

        #region Database Schema Import Methods

        /// <summary>
        /// Tables are created before indexes because each index needs its table. Both run in one
        /// transaction that is committed only if neither throws.
        /// </summary>
        public void ImportDatabaseSchema(IDatabaseSchema databaseSchema)
        {
            if (databaseSchema == null) throw new ArgumentNullException("databaseSchema");

            // Create a connection to the database and start our transaction
            using (var connection = new SQLiteConnection(ConnectionString, true))
            {
                connection.Open();
                var transaction = connection.BeginTransaction();

                ImportTables(connection, databaseSchema);
                ImportIndexes(connection, databaseSchema);

                transaction.Commit();
                connection.Close();
            }
        }

        private void ImportTables(SQLiteConnection connection, IDatabaseSchema databaseSchema)
        {
            ProgressReporterUtil.WriteLineToLog(
                ProgressReporterUtil.WriteHeaderToLog(ReportingServices, "#TdConvDbImportDatabaseSchemaToHeader{0}", Name),
                "#TdConvDbProcessingTables{0}", databaseSchema.Tables.Count);

            // Start the task with our total number of steps being the number of tables we have defined
            ProgressReporterUtil.StartTask(ProgressReporterUtil.SetTaskMaximum(ReportingServices, CONST_TASKS.ImportSchemaToSQLite, databaseSchema.Tables.Count), CONST_TASKS.ImportSchemaToSQLite);

            // Process all table definitions within the schema to create the tables within the database
            // This will create the tables in the order they are defined, following their relationships
            // to ensure schemas that refer to other schemas for their constraints can refer to them properly
            foreach (var tableSchema in databaseSchema.GetTableCreationOrder())
            {
                ProgressReporterUtil.SetTaskDescription(
                    ProgressReporterUtil.WriteLineToLog(ReportingServices, "#TdConvDbImportTableSchema{0}", tableSchema.Name),
                    CONST_TASKS.ImportSchemaToSQLite,
                    "#TdConvDbImportTableSchema{0}", tableSchema.Name);

                ImportTableSchema(connection, tableSchema);

                ProgressReporterUtil.IncrementTaskProgress(ReportingServices, CONST_TASKS.ImportSchemaToSQLite);
            }

            ProgressReporterUtil.CompleteTask(ReportingServices, CONST_TASKS.ImportSchemaToSQLite);
        }

        private void ImportTableSchema(SQLiteConnection connection, ITableSchema table)
        {
            if (connection == null) throw new ArgumentNullException("connection");
            if (table == null) throw new ArgumentNullException("table");

            using (var command = new SQLiteCommand(connection))
            {
                command.CommandText = QueryBuilder.GenerateCreateTableQuery(table);
                ProgressReporterUtil.WriteLineToTrace(ReportingServices, command.CommandText);

                command.ExecuteNonQuery();
            }
        }

        private void ImportIndexes(SQLiteConnection connection, IDatabaseSchema databaseSchema)
        {
            // The index total across all tables sets the progress maximum, and each created index
            // adds one step.
            var itemCount = databaseSchema.Tables.Sum(t => t.Indexes.Count);
            ProgressReporterUtil.WriteLineToLog(
                ProgressReporterUtil.WriteHeaderToLog(ReportingServices, "#TdConvDbIndexSchemaHeader"),
                "#TdConvDbProcessingIndexes{0}", itemCount);

            // Start the task with our total number of steps being the number of indexes we have defined
            ProgressReporterUtil.StartTask(ProgressReporterUtil.SetTaskMaximum(ReportingServices, CONST_TASKS.ImportSchemaIndex, itemCount), CONST_TASKS.ImportSchemaIndex);

            // Next, process all table definitions within the schema to create the indexes for each tables
            foreach (var tableSchema in databaseSchema.Tables)
                ImportTableIndexes(connection, tableSchema);

            ProgressReporterUtil.CompleteTask(ReportingServices, CONST_TASKS.ImportSchemaIndex);
        }

        private void ImportTableIndexes(SQLiteConnection connection, ITableSchema table)
        {
            if (connection == null) throw new ArgumentNullException("connection");
            if (table == null) throw new ArgumentNullException("table");

            // A table without indexes gets no description update and adds no progress.
            if (table.Indexes.HasIndex)
            {
                using (var command = new SQLiteCommand(connection))
                {
                    ProgressReporterUtil.SetTaskDescription(
                        ProgressReporterUtil.WriteLineToLog(ReportingServices, "#TdConvDbIndexTableSchema{0}{1}", table.Indexes.Count, table.Name),
                        CONST_TASKS.ImportSchemaIndex,
                        "#TdConvDbIndexTableSchema{0}{1}", table.Indexes.Count, table.Name);

                    foreach (var index in table.Indexes)
                    {
                        command.CommandText = QueryBuilder.GenerateCreateIndexQuery(index);
                        ProgressReporterUtil.WriteLineToTrace(ReportingServices, command.CommandText);

                        command.ExecuteNonQuery();

                        ProgressReporterUtil.IncrementTaskProgress(ReportingServices, CONST_TASKS.ImportSchemaIndex);
                    }
                }
            }
        }

        #endregion

        #region Database Import Methods

        /// <summary>
        /// Every schema table is logged, but rows are copied only for tables the patcher accepts.
        /// All inserts run in one transaction and are committed only after the reader is closed.
        /// </summary>
        public void ImportDatabase(IDatabaseSchema databaseSchema, IDatabase sourceDatabase, IDatabasePatcher databasePatcher)
        {
            if (databaseSchema == null) throw new ArgumentNullException("databaseSchema");
            if (sourceDatabase == null) throw new ArgumentNullException("sourceDatabase");

            // Create a connection to the sqlite database and start our transaction
            using (var connection = new SQLiteConnection(ConnectionString, true))
            {
                connection.Open();
                var transaction = connection.BeginTransaction();

                ProgressReporterUtil.WriteLineToLog(
                    ProgressReporterUtil.WriteLineToLog(
                        ProgressReporterUtil.WriteHeaderToLog(ReportingServices, "#TdConvDbImportTableDataToHeader{0}{1}", Name, sourceDatabase.Name),
                        "#TdConvDbImportTables{0}", databaseSchema.Tables.Count));

                // Create a database reader based on the source database
                using (var reader = sourceDatabase.GetDatabaseDataReader(databasePatcher))
                {
                    reader.Open();

                    // Figure out how many rows we are exporting for task progress information
                    var numRowsToExport = databaseSchema.Tables
                        .Where(t => databasePatcher.CanImportTableData(databaseSchema, t))
                        .Sum(t => reader.GetRowCount(t));

                    // Start the task with our total number of steps being the number of rows we are exporting
                    ProgressReporterUtil.StartTask(
                        ProgressReporterUtil.StartTask(
                            ProgressReporterUtil.SetTaskMaximum(
                                ProgressReporterUtil.SetTaskMaximum(ReportingServices, CONST_TASKS.ExportData, numRowsToExport), 
                                CONST_TASKS.ImportData, numRowsToExport), 
                            CONST_TASKS.ExportData), 
                        CONST_TASKS.ImportData);

                    // Process all table definitions within the schema to create the tables within the database
                    // This will create the tables in the order they are defined, following their relationships
                    // to ensure tables that refer to other tables for their foreign key constraints can refer
                    // to them properly
                    foreach (var table in databaseSchema.GetTableCreationOrder())
                    {
                        // Uses the same check as the row count above, so progress covers exactly
                        // the tables copied.
                        if (databasePatcher.CanImportTableData(databaseSchema, table))
                            ImportDataTable(connection, table, reader, databasePatcher);
                    }

                    // Close the reader to release the current connection
                    reader.Close();
                }

                transaction.Commit();

                ProgressReporterUtil.CompleteTask(ProgressReporterUtil.CompleteTask(ReportingServices, CONST_TASKS.ExportData), CONST_TASKS.ImportData);

                connection.Close();
            }
        }

        private void ImportDataTable(SQLiteConnection connection, ITableSchema table, IDatabaseDataReader databaseReader, IDatabasePatcher databasePatcher)
        {
            if (connection == null) throw new ArgumentNullException("connection");
            if (table == null) throw new ArgumentNullException("table");
            if (databaseReader == null) throw new ArgumentNullException("databaseReader");

            using (var cmd = new SQLiteCommand(connection))
            {
                ProgressReporterUtil.SetTaskDescription(
                    ProgressReporterUtil.WriteLineToLog(ReportingServices, "#TdConvDbImportTableData{0}", table.Name),
                    CONST_TASKS.ImportData,
                    "#TdConvDbImportTableData{0}", table.Name);

                var rowCounter = 0;
                // A table missing from the source copies nothing, but its row count of 0 is still
                // logged below.
                if (databaseReader.Contains(table))
                {
                    using (var tableReader = databaseReader.GetTableReader(table))
                    {
                        // Construct a list of parameters to use in the INSERT query we are going to generate.
                        // Only include schemas that match 1 to 1 names between the source database reader.
                        var existingColumns = table.Columns
                            .Where(c => tableReader.Contains(c))
                            .ToList();

                        // Construct another list of columns that link to primary key definitions which do
                        // not have a match in the source database reader. Here we will use only the primary
                        // key columns as they will be mandatory to generate data for.
                        var primaryKeyColumns = table.Columns
                            .Where(c => table.PrimaryKeys.IsPrimaryKey(c))
                            .Where(c => !existingColumns.Contains(c))
                            .ToList();

                        // Use SQLite specific handling for UPSERT (INSERT or UPDATE) queries. This will attempt to INSERT
                        // the row and upon constraint conflicts issue and UPDATE query to update the existing row.
                        cmd.CommandText = QueryBuilder.GenerateInsertOrUpdateQuery(table, existingColumns.Union(primaryKeyColumns));
                        ProgressReporterUtil.WriteLineToTrace(ReportingServices, cmd.CommandText);

                        while (tableReader.Read())
                        {
                            try
                            {
                                // Parameters are rebuilt for every row. Their names come from
                                // GetColumnParameterId and must match those in the generated
                                // query.
                                cmd.Parameters.Clear();
                                foreach (var cs in existingColumns)
                                {
                                    var newParam = cmd.CreateParameter();
                                    newParam.ParameterName = QueryBuilder.GetColumnParameterId(cs);
                                    newParam.Value = databasePatcher != null ? databasePatcher.GetValue(tableReader, cs) : tableReader[cs];
                                    cmd.Parameters.Add(newParam);
                                }

                                foreach (var cs in primaryKeyColumns)
                                {
                                    var newParam = cmd.CreateParameter();
                                    newParam.ParameterName = QueryBuilder.GetColumnParameterId(cs);
                                    // A primary key column missing from the source gets the
                                    // patcher's default, or DBNull when there is no patcher.
                                    newParam.Value = databasePatcher != null ? databasePatcher.GetDefaultValue(cs) : DBNull.Value;
                                    cmd.Parameters.Add(newParam);
                                }

                                // Execute the command
                                cmd.ExecuteNonQuery();
                                rowCounter++;

                                ProgressReporterUtil.IncrementTaskProgress(ReportingServices, CONST_TASKS.ExportData);
                                ProgressReporterUtil.IncrementTaskProgress(ReportingServices, CONST_TASKS.ImportData);

                                // Writes a log line at 5000, 10000 and so on.
                                if (rowCounter % kMaxNumCopiedRowsBeforeProgressUpdate == 0)
                                    ProgressReporterUtil.WriteLineToLog(ReportingServices, "#TdConvDbImportRows{0}", rowCounter);
                            }
                            catch (Exception e)
                            {
                                StringBuilder actualError = new StringBuilder();
                                actualError.AppendLine(e.Message);
                                // The original exception is kept as the inner exception.
                                throw new Exception(actualError.ToString(), e);
                            }
                        }
                    }
                }

                ProgressReporterUtil.WriteLineToLog(
                    ProgressReporterUtil.WriteLineToLog(ReportingServices, "#TdConvDbImportRows{0}", rowCounter));
            }
        }

        /// <summary>
        /// The reader owns a new connection that is not opened until Open and is disposed with the
        /// reader.
        /// </summary>
        public IDatabaseDataReader GetDatabaseDataReader(IDatabasePatcher databasePatcher)
        {
            return new DatabaseReader(new SQLiteConnection(ConnectionString, true), databasePatcher) { ReportingServices = ReportingServices };
        }

        #endregion

        #region Database Schema Validation Methods

        /// <summary>
        /// Only TableSchema instances are checked; other ITableSchema objects are skipped. The
        /// finally block completes the task even when a table fails and returns early.
        /// </summary>
        public bool ValidateDatabaseSchemaCompatibility(IDatabaseSchema databaseSchema)
        {
            if (databaseSchema == null) throw new ArgumentNullException("databaseSchema");

            try
            {
                ProgressReporterUtil.WriteLineToLog(
                    ProgressReporterUtil.WriteHeaderToLog(ReportingServices, "#TdConvDbValidateSchemaCompatibilityHeader"),
                    "#TdConvDbValidatingTables{0}", databaseSchema.Tables.Count);

                // Start the task with our total number of steps being the number of tables we have defined
                ProgressReporterUtil.StartTask(ProgressReporterUtil.SetTaskMaximum(ReportingServices, CONST_TASKS.ValidateSchema, databaseSchema.Tables.Count), CONST_TASKS.ValidateSchema);

                foreach (var tableSchema in databaseSchema.Tables.OfType<TableSchema>())
                {
                    ProgressReporterUtil.SetTaskDescription(
                        ProgressReporterUtil.WriteLineToLog(ReportingServices, "#TdConvDbValidatingTableSchema{0}", tableSchema.Name),
                        CONST_TASKS.ValidateSchema,
                        "#TdConvDbValidatingTableSchema{0}", tableSchema.Name);

                    if (!ValidateTableSchemaCompatibility(tableSchema))
                        return false;

                    ProgressReporterUtil.IncrementTaskProgress(ReportingServices, CONST_TASKS.ValidateSchema);
                }
            }
            finally
            {
                ProgressReporterUtil.CompleteTask(ReportingServices, CONST_TASKS.ValidateSchema);
            }

            return true;
        }

        private bool ValidateTableSchemaCompatibility(TableSchema tableSchema)
        {
            if (tableSchema == null) throw new ArgumentNullException("tableSchema");

            // A table may only hold a single auto-increment primary key
            var autoIncrementKeys = tableSchema.PrimaryKeys.GetAllDefinitions()
                .Where(pk => pk.AutoIncrement)
                .ToList();

            // More than one auto-increment primary key on a table fails the check and is logged.
            if (autoIncrementKeys.Count > 1)
            {
                ProgressReporterUtil.WriteLineToLog(ReportingServices, "ERROR: Multiple auto-increment primary keys found for table '" + tableSchema.Name + "'");
                return false;
            }

            // A column may only reference a single other column
            var foreignKeys = tableSchema.ForeignKeys.GetAllDefinitions().ToList();
            // Foreign keys are grouped by source column. A column with more than one outgoing
            // reference fails, and all its targets are logged.
            foreach (var group in foreignKeys.GroupBy(fk => fk.ColumnName))
            {
                var columnName = group.Key;
                var references = group.ToList();

                if (references.Count > 1)
                {
                    ProgressReporterUtil.WriteLineToLog(ReportingServices, "ERROR: Multiple outgoing references from " + tableSchema.Name + ".[" + columnName + "]");
                    foreach (var reference in references)
                        ProgressReporterUtil.WriteLineToLog(ReportingServices, " --> " + reference.ReferencedTableName + ".[" + reference.ReferencedColumnName + "]   (" + reference.Name + ")");

                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Stops at the first table that does not pass VerifyTableSchema, and the finally block
        /// still completes the progress task.
        /// </summary>
        public bool VerifyDatabaseSchema(IDatabaseSchema validationSchema)
        {
            if (validationSchema == null) throw new ArgumentNullException("validationSchema");

            using (var connection = new SQLiteConnection(ConnectionString, true))
            {
                connection.Open();

                try
                {
                    ProgressReporterUtil.WriteLineToLog(
                        ProgressReporterUtil.WriteHeaderToLog(ReportingServices, "#TdConvDbVerifySchemaHeader"),
                        "#TdConvDbVerifyingTables{0}", validationSchema.Tables.Count);

                    // Start the task with our total number of steps being the number of tables we have defined
                    ProgressReporterUtil.StartTask(ProgressReporterUtil.SetTaskMaximum(ReportingServices, CONST_TASKS.VerifySchema, validationSchema.Tables.Count), CONST_TASKS.VerifySchema);

                    foreach (var tableSchema in validationSchema.Tables)
                    {
                        ProgressReporterUtil.SetTaskDescription(
                            ProgressReporterUtil.WriteLineToLog(ReportingServices, "#TdConvDbVerifyingTableSchema{0}", tableSchema.Name),
                            CONST_TASKS.VerifySchema,
                            "#TdConvDbVerifyingTableSchema{0}", tableSchema.Name);

                        if (!VerifyTableSchema(connection, tableSchema))
                            return false;

                        ProgressReporterUtil.IncrementTaskProgress(ReportingServices, CONST_TASKS.VerifySchema);
                    }
                }
                finally
                {
                    ProgressReporterUtil.CompleteTask(ReportingServices, CONST_TASKS.VerifySchema);
                }
            }

            return true;
        }

        private bool VerifyTableSchema(SQLiteConnection connection, ITableSchema validationSchema)
        {
            if (connection == null) throw new ArgumentNullException("connection");
            if (validationSchema == null) throw new ArgumentNullException("validationSchema");

            // Check that the table exists within the database
            var adapter = new SchemaTablesAdapter { TABLE_NAME = validationSchema.Name };
            // Only the table's existence is checked; columns, keys and indexes are not compared.
            var existingSchema = adapter.GetTableSchemas(connection).FirstOrDefault();
            if (existingSchema == null)
                return false;

            return true;
        }

        #endregion

        /// <summary>
        /// Owns its connection and closes and disposes it on Dispose. Both connection and patcher
        /// are required.
        /// </summary>
        private sealed class DatabaseReader : IDatabaseDataReader, IDisposable
        {
            private bool m_disposed;

            private readonly SQLiteConnection m_connection;
            private readonly IDatabasePatcher m_patcher;

            public IReportingServices ReportingServices { get; set; }

            public DatabaseReader(SQLiteConnection connection, IDatabasePatcher patcher)
            {
                if (connection == null) throw new ArgumentNullException("connection");
                if (patcher == null) throw new ArgumentNullException("patcher");

                m_connection = connection;
                m_patcher = patcher;
            }

            public void Open()
            {
                m_connection.Open();
            }

            public void Close()
            {
                m_connection.Close();
            }

            public int GetRowCount(ITableSchema tableSchema)
            {
                if (tableSchema == null) throw new ArgumentNullException("tableSchema");

                // A table missing from the source counts as 0 rows instead of running a count
                // query against it.
                if (Contains(tableSchema))
                {
                    using (var cmd = m_connection.CreateCommand())
                    {
                        cmd.CommandText = QueryBuilder.GenerateCountTableRowsQuery(tableSchema);

                        return cmd.ExecuteScalar().ConvertTo<int>(0);
                    }
                }

                return 0;
            }

            public bool Contains(ITableSchema tableSchema)
            {
                if (tableSchema == null) throw new ArgumentNullException("tableSchema");

                var adapter = new SchemaTablesAdapter { TABLE_NAME = tableSchema.Name };
                // Each call queries the schema again; the result is not cached.
                DataTable schemaResults = adapter.GetSchema(m_connection);

                // Check the schemaResults to see if they returned any columns for the sql table
                return schemaResults.Rows.Count > 0;
            }

            public ITableDataReader GetTableReader(ITableSchema tableSchema)
            {
                if (tableSchema == null) throw new ArgumentNullException("tableSchema");

                // The command is handed to TableReader, which disposes it together with the data
                // reader.
                var cmd = m_connection.CreateCommand();
                cmd.CommandText = QueryBuilder.GenerateSelectAllTableQuery(tableSchema);
                ProgressReporterUtil.WriteLineToTrace(ReportingServices, cmd.CommandText);

                return new TableReader(tableSchema.Name, cmd, cmd.ExecuteReader(), m_patcher);
            }

            #region IDisposable Methods

            public void Dispose()
            {
                // Invoke the internal call with the flag being false as it was a manual
                // call from user-code.
                Dispose(false);

                // Suppress finalization of the object as the base Dispose(bool) method 
                // should have called it based on the flag condition.
                GC.SuppressFinalize(this);
            }

            private void Dispose(bool a_finaliser)
            {
                if (!m_disposed)
                {
                    if (!a_finaliser)
                    {
                        // Invoke the OnDispose() method to dispose all of our member Disposable items.
                        OnDispose();
                    }

                    // Later Dispose calls do nothing.
                    m_disposed = true;
                }
            }

            private void OnDispose()
            {
                Close();

                // Dispose the connection, free any externally referenced resources
                m_connection.Dispose();
            }

            #endregion
        }

        #region TableReader Nested Class

        /// <summary>
        /// Column names are matched ignoring case, with the set built once from the reader's
        /// fields.
        /// </summary>
        private sealed class TableReader : ITableDataReader
        {
            private readonly SQLiteCommand m_command;
            private readonly SQLiteDataReader m_reader;
            private readonly IDatabasePatcher m_patcher;

            private readonly HashSet<string> m_columns = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);

            public string TableName { get; }

            #region Constructor

            public TableReader(string tableName, SQLiteCommand command, SQLiteDataReader reader, IDatabasePatcher patcher)
            {
                if (reader == null) throw new ArgumentNullException("reader");
                if (patcher == null) throw new ArgumentNullException("patcher");

                TableName = tableName;
                m_command = command;
                m_reader = reader;
                m_patcher = patcher;

                // Load all of our column information from the reader
                for (int i = 0; i < m_reader.FieldCount; i++)
                    m_columns.Add(m_reader.GetName(i));
            }

            #endregion

            public bool Read()
            {
                return m_reader.Read();
            }

            public bool Contains(IColumnSchema columnSchema)
            {
                // Check if the standard column name is found within the database table,
                // otherwise try to locate an alternate name, or locate an alternate column
                // name that has not been removed/changed by the schema patcher.
                var name = columnSchema.Name;
                // The patcher's alternate name is used only when the schema name is absent. A null
                // or empty alternate name counts as not found.
                if (!Contains(name))
                {
                    var altName = m_patcher.GetAlternateColumnName(columnSchema);
                    return !string.IsNullOrEmpty(altName) && Contains(altName);
                }
                return true;
            }

            private bool Contains(string columnName)
            {
                return m_columns.Contains(columnName);
            }

            public object this[IColumnSchema columnSchema]
            {
                get
                {
                    if (columnSchema == null) throw new ArgumentNullException("columnSchema");

                    // First check to see if the column's real name is contained within the reader,
                    // we are using the name that does not contain any codename specific strings.
                    if (!Contains(columnSchema.Name))
                    {
                        // Attempt to fetch the alternate column name which might differ from what
                        // is exportable for this database.
                        var altColumnName = m_patcher.GetAlternateColumnName(columnSchema);
                        if (!string.IsNullOrEmpty(altColumnName) && Contains(altColumnName))
                            return m_reader[altColumnName];
                    }
                    // The same lookup order as Contains. ImportDataTable reads only columns that
                    // passed Contains.
                    return m_reader[columnSchema.Name];
                }
            }

            public void Dispose()
            {
                // The data reader is released before its command.
                m_reader.Dispose();
                m_command.Dispose();
            }
        }

        #endregion
    }
}
