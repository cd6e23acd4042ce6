/*
 * Builds a patched copy of a database schema for an Access-to-SQLite conversion, and adjusts each
 * value read during the data import. GetPatchedSchema works on a DatabaseSchema copy, runs the
 * database-level hook once and then the per-table hook on every table, and reports progress
 * through ReportingServices. If the result differs from the input, it is normalised again.
 * GetValue passes each read value to the overridable GetNormalisedValue, which upper-cases
 * GUID-like values and swaps DBNull for the column default in non-nullable columns.
 */
using System;
using System.Linq;
using AS.Tools.Database.Common;
using AS.Tools.Database.Share.Reporting;
using AS.Tools.Database.Share.Schemas;
using CtrlLibrary.Extensions;
using AS.Tools.Database.SQLite;
using AS.Tools.Database.Schemas;

namespace AS.Tools.Database.Patcher {
    #region Classes

    internal class AccessToSQLitePatcher : IDatabasePatcher {

        #region Properties

        /// <summary>
        /// Receives all progress and log output of GetPatchedSchema and is passed to
        /// AccessToSQLiteNormaliser.
        /// </summary>
        public IReportingServices ReportingServices {
            get;
            set;
        }

        #endregion

        #region Methods

        public IDatabaseSchema GetPatchedSchema(IDatabaseSchema databaseSchema) {
            if (databaseSchema == null) {
                throw new ArgumentNullException("databaseSchema");
            }
            // The task maximum is the input's table count, and the loop below advances one step
            // per patched table.
            ProgressReporterUtil.StartTask(ProgressReporterUtil.SetTaskMaximum(ReportingServices, CONST_TASKS.PatchSchema, databaseSchema.Tables.Count), CONST_TASKS.PatchSchema);
            ProgressReporterUtil.WriteLineToLog(ProgressReporterUtil.WriteHeaderToLog(ReportingServices, "#TdConvDbPatchingSchemaForDatabaseHeader"), "#TdConvDbProcessingTables{0}", databaseSchema.Tables.Count);
            DatabaseSchema patchedSchema;
            // The hooks below edit the schema in place, so a DatabaseSchema is patched through its
            // Clone(). Any other implementation is first turned into a DatabaseSchema by the
            // normaliser; the cast throws InvalidCastException if another type comes back.
            if (databaseSchema is DatabaseSchema) {
                patchedSchema = ((DatabaseSchema)databaseSchema).Clone();
            } else {
                patchedSchema = (DatabaseSchema)AccessToSQLiteNormaliser.NormaliseSchema(databaseSchema, ReportingServices);
            }
            // The database-level hook runs before the per-table pass, so foreign keys a subclass
            // adds there are still visited by ApplyPatchToDataTableSchema.
            ApplyPatchToDatabaseSchema(patchedSchema);
            // OfType skips any table entry that is not a TableSchema, so such tables get no
            // per-table patch and no progress step.
            foreach (TableSchema tableSchema in patchedSchema.Tables.OfType<TableSchema>()) {
                ProgressReporterUtil.SetTaskDescription(ProgressReporterUtil.WriteLineToLog(ReportingServices, "#TdConvDbRepairingTableSchema{0}", tableSchema.Name), CONST_TASKS.PatchSchema, "#TdConvDbRepairingTableSchema{0}", tableSchema.Name);
                ApplyPatchToDataTableSchema(tableSchema);
                ProgressReporterUtil.IncrementTaskProgress(ReportingServices, CONST_TASKS.PatchSchema);
            }
            ProgressReporterUtil.CompleteTask(ReportingServices, CONST_TASKS.PatchSchema);
            // A patched schema that is not equal to the input goes through the normaliser again,
            // so the patches get the same normalisation as the rest; otherwise the patched
            // instance is returned as is.
            if (!object.Equals(patchedSchema, databaseSchema)) {
                return AccessToSQLiteNormaliser.NormaliseSchema(patchedSchema, ReportingServices);
            } else {
                return patchedSchema;
            }
        }

        protected virtual void ApplyPatchToDatabaseSchema(DatabaseSchema databaseSchema) {
            if (databaseSchema == null) {
                throw new ArgumentNullException("databaseSchema");
            }
        }

        protected virtual void ApplyPatchToDataTableSchema(TableSchema tableSchema) {
            if (tableSchema == null) {
                throw new ArgumentNullException("tableSchema");
            }

            // Only keys whose Deferrable is unset become deferrable; an explicit true or false is
            // kept.
            foreach (ForeignKeySchema foreignKey in tableSchema.ForeignKeys.GetAllDefinitions()) {
                if (!foreignKey.Deferrable.HasValue) { 
                    foreignKey.Deferrable = true;
                }
            }
        }

        public virtual bool CanImportTableData(IDatabaseSchema databaseSchema, ITableSchema tableSchema) {
            return true;
        }

        public virtual string GetAlternateColumnName(IColumnSchema columnSchema) {
            return null;
        }

        public object GetValue(ITableDataReader tableDataReader, IColumnSchema columnSchema) {
            if (tableDataReader == null) {
                throw new ArgumentNullException("tableDataReader");
            }
            if (columnSchema == null) {
                throw new ArgumentNullException("columnSchema");
            }
            return GetNormalisedValue(tableDataReader, columnSchema);
        }

        protected virtual object GetNormalisedValue(ITableDataReader reader, IColumnSchema column) {
            if (reader == null) {
                throw new ArgumentNullException("reader");
            }

            if (column == null) {
                throw new ArgumentNullException("column");
            }

            object result = reader[column];
            // GUID handling applies only to non-null, non-DBNull values in columns that
            // IsGuidPotentialColumn accepts.
            if (result != null && result != DBNull.Value && column.IsGuidPotentialColumn()) {
                if (result is string) {
                    string value = (string)result;
                    // Text that passes IsGuidString is upper-cased and returned at once, except
                    // text exactly 68 characters long, which falls through unchanged.
                    if (value.IsGuidString() && value.Length != 68) {
                        return value.ToUpper();
                    }
                } else {
                    Guid proposedGuidValue = default(Guid);
                    // Non-text values that convert to a Guid are rewritten as upper-case "D" text,
                    // e.g. 3f2504e0-4f89-11d3-9a0c-0305e82c3301 becomes
                    // 3F2504E0-4F89-11D3-9A0C-0305E82C3301.
                    if (result.TryConvert(ref proposedGuidValue)) {
                        result = proposedGuidValue.ToString("D").ToUpperInvariant();
                    }
                }
            }

            // Only DBNull is replaced here; a plain null passes through even in a non-nullable
            // column. With no default, GetDefaultValue returns DBNull again.
            if (result == DBNull.Value && !column.IsNullable) {
                result = GetDefaultValue(column);
            }
            return result;
        }

        /// <summary>
        /// For a date-time column, a default of "Now()" (any case) gives the local time at the
        /// moment of the call. A default that parses with the current culture gives that DateTime,
        /// and any other text is returned as the raw string. A column without a default gives
        /// DBNull.
        /// </summary>
        public virtual object GetDefaultValue(IColumnSchema column) {
            if (column.HasDefault) {
                if (column.DataType.IsDateTimeType()) {
                    if (string.Equals(column.DefaultValue, "Now()", StringComparison.InvariantCultureIgnoreCase)) {
                        return DateTime.Now;
                    } else {
                        DateTime dateTimeValue;
                        if (DateTime.TryParse(column.DefaultValue, out dateTimeValue)) {
                            return dateTimeValue;
                        }
                    }
                }
                return column.DefaultValue;
            } else {
                return DBNull.Value;
            }
        }

        #endregion

    }
    #endregion
}
