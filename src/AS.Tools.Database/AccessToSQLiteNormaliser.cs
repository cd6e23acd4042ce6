/*
 * Rebuilds an Access-derived schema as a fresh DatabaseSchema ready for SQLite. Table names, and
 * the column names held in keys and indexes, pass through NormaliseName. Columns are renumbered
 * from 1, Boolean defaults are reduced to "0" or "1", and keys and indexes are flattened into one
 * entry per column under generated names. The public overload walks the tables and hands each one
 * to the internal table overload, which calls the column, primary key, foreign key and index
 * helpers in turn. The key and index helpers are iterators, so their work and their null checks
 * run only when the table overload enumerates them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using AS.Tools.Database.Common;
using AS.Tools.Database.Schemas;
using AS.Tools.Database.Share.Reporting;
using AS.Tools.Database.Share.Schemas;


namespace AS.Tools.Database {

    /// <summary>
    /// This class performs the schema normalisation for Microsoft Access to SQLite.
    /// </summary>
    public static class AccessToSQLiteNormaliser {

        /// <summary>
        /// Normalises a database schema from Microsoft Access to SQLite.
        /// </summary>
        /// <param name="databaseSchema">The schema to normalise.</param>
        /// <param name="reportingServices">The reporting services used for logging.</param>
        /// <returns>The normalised schema.</returns>
        public static IDatabaseSchema NormaliseSchema(IDatabaseSchema databaseSchema, IReportingServices reportingServices) {
            if (databaseSchema == null) {
                throw new ArgumentNullException("databaseSchema");
            }

            // Logs a header and then the table count, passing the value the header call returns
            // into the line call.
            ProgressReporterUtil.WriteLineToLog(
                 ProgressReporterUtil.WriteHeaderToLog(
                    reportingServices,
                    "#TdConvDbNormalisingDatabaseSchemaHeader"),
                "#TdConvDbProcessingTables{0}", databaseSchema.Tables.Count);
            // Normalised tables are added in the order the source schema enumerates them.
            DatabaseSchema normalisedDatabaseSchema = new DatabaseSchema();
            foreach (ITableSchema tableSchema in databaseSchema.Tables) {
                ProgressReporterUtil.WriteLineToLog(
                    reportingServices,
                    "#TdConvDbNormalisingTableSchema{0}", tableSchema.Name);
                normalisedDatabaseSchema.Tables.Add(NormaliseSchema(tableSchema));
            }
            return normalisedDatabaseSchema;
        }

        internal static TableSchema NormaliseSchema(ITableSchema tableSchema) {
            if (tableSchema == null) {
                throw new ArgumentNullException("tableSchema");
            }
            TableSchema normalisedSchema = new TableSchema {
                Name = NormaliseName(tableSchema.Name)
            };
            // Ordinals restart at 1 for each table and follow the enumeration order of the source
            // columns, ignoring any ordinal the source reported, so a table with three columns
            // gets 1, 2 and 3.
            int nOrdinalPosition = 1;
            foreach (IColumnSchema columnSchema in tableSchema.Columns) {
                normalisedSchema.Columns.Add(NormaliseSchema(columnSchema, nOrdinalPosition++));
            }
            foreach (PrimaryKeySchema primaryKeySchema in NormalisePrimaryKeySchema(tableSchema)) {
                normalisedSchema.PrimaryKeys.Add(primaryKeySchema);
            }
            foreach (ForeignKeySchema foreignKeySchema in NormaliseForeignKeySchema(tableSchema)) {
                normalisedSchema.ForeignKeys.Add(foreignKeySchema);
            }
            foreach (IndexSchema indexSchema in NormaliseIndexSchema(tableSchema)) {
                // Generated index names depend only on the table and its column list. Two source
                // indexes over the same columns therefore produce entries with identical names and
                // columns. An entry is added only when GetIndex for its name and column returns
                // null, so only the first of such twins is kept.
                if (normalisedSchema.Indexes.GetIndex(indexSchema.Name, indexSchema.ColumnName) == null) {
                    normalisedSchema.Indexes.Add(indexSchema);
                }
            }
            return normalisedSchema;
        }

        /// <summary>
        /// Normalises a column schema.
        /// </summary>
        /// <param name="columnSchema">The column schema to normalise.</param>
        /// <param name="ordinalPosition">The ordinal position of the column, starting at 1.</param>
        /// <returns>The normalised column schema.</returns>
        /// <exception cref="System.IndexOutOfRangeException">ordinalPosition is less than 1.</exception>
        private static ColumnSchema NormaliseSchema(IColumnSchema columnSchema, int ordinalPosition) {
            if (columnSchema == null) {
                throw new ArgumentNullException("columnSchema");
            }
            // The table overload always starts its counter at 1, so this guard only matters for
            // other callers.
            if (ordinalPosition < 1) {
                throw new IndexOutOfRangeException("ordinalPosition");
            }
            // Every column property is copied; only the table name is normalised and the ordinal
            // replaced, while the column's own Name is passed through as given.
            ColumnSchema normalisedSchema = new ColumnSchema(columnSchema.Name) {
                TableName = NormaliseName(columnSchema.TableName),
                OrdinalPosition = ordinalPosition,
                Description = columnSchema.Description,
                HasDefault = columnSchema.HasDefault,
                DefaultValue = columnSchema.DefaultValue,
                IsNullable = columnSchema.IsNullable,
                DataType = columnSchema.DataType,
                MaxCharSize = columnSchema.MaxCharSize,
                MaxOctetSize = columnSchema.MaxOctetSize,
                NumericPrecision = columnSchema.NumericPrecision,
                NumericScale = columnSchema.NumericScale,
                DateTimePrecision = columnSchema.DateTimePrecision
            };

            // Fix default values
            if (normalisedSchema.HasDefault && normalisedSchema.DataType == DbDataType.Boolean) {
                string defaultValue = normalisedSchema.DefaultValue;
                // Null, empty, "0", "False" or "No" (in any case) become "0", and every other text
                // becomes "1", so "Yes", "True" and "-1" all give "1". Defaults of non-Boolean
                // columns stay as copied.
                if (string.IsNullOrEmpty(defaultValue) || string.Equals(defaultValue, "0") || string.Equals(defaultValue, Boolean.FalseString, StringComparison.InvariantCultureIgnoreCase) || string.Equals(defaultValue, "No", StringComparison.InvariantCultureIgnoreCase)) {
                    normalisedSchema.DefaultValue = "0";
                } else {
                    normalisedSchema.DefaultValue = "1";
                }
            }
            return normalisedSchema;
        }

        /// <summary>
        /// Normalises the primary key of a table, one entry per key column.
        /// </summary>
        /// <param name="tableSchema">The table schema.</param>
        /// <returns>The normalised primary key entries.</returns>
        private static IEnumerable<PrimaryKeySchema> NormalisePrimaryKeySchema(ITableSchema tableSchema) {
            // Because this is an iterator, the null check runs on first enumeration rather than at
            // the call.
            if (tableSchema == null) {
                throw new ArgumentNullException("tableSchema");
            }
            // Tables without a primary key yield nothing. Each key column yields its own entry,
            // and all entries share one constraint name and the key's AutoIncrement flag. A
            // two-column key on "order lines" yields two entries named "PK_Order Lines", or
            // "UQ_Order Lines" when the key is flagged nullable.
            if (tableSchema.PrimaryKeys.HasPrimaryKey) {
                IPrimaryKey tablePrimaryKey = tableSchema.PrimaryKeys.Key;
                foreach (string columnName in tablePrimaryKey.ColumnNames.Select((c) => NormaliseName(c))) {
                    string tableName = NormaliseName(tableSchema.Name);
                    string constraintName = tablePrimaryKey.IsNullable ? "UQ_" + tableName : "PK_" + tableName;
                    PrimaryKeySchema primaryKeySchema = new PrimaryKeySchema(constraintName) {
                        TableName = tableName,
                        ColumnName = columnName,
                        AutoIncrement = tablePrimaryKey.AutoIncrement
                    };
                    yield return primaryKeySchema;
                }
            }
        }

        /// <summary>
        /// Names each foreign key "FK_" + referenced table + "_" + owning table, from their
        /// normalised names, and makes the names unique within the table with a numeric suffix. Two
        /// keys from "orders" to "customers" become "FK_Customers_Orders" and
        /// "FK_Customers_Orders_1"; a third becomes "FK_Customers_Orders_2".
        /// </summary>
        private static IEnumerable<ForeignKeySchema> NormaliseForeignKeySchema(ITableSchema tableSchema) {
            if (tableSchema == null) {
                throw new ArgumentNullException("tableSchema");
            }
            // Access does not have "named" constraints, so we have to generate them according to SQLite convention
            if (tableSchema.ForeignKeys.HasForeignKey) {
                // Rename foreign keys
                Dictionary<string, IForeignKey> renameForeignKeyDictionary = new Dictionary<string, IForeignKey>();
                foreach (IForeignKey foreignKeySchema in tableSchema.ForeignKeys) {
                    string tableName = NormaliseName(foreignKeySchema.TableName);
                    string referencedTableName = NormaliseName(foreignKeySchema.ReferencedTableName);
                    // Generate unique ID based on subject and referenced table
                    string sqliteFKName = "FK_" + referencedTableName + "_" + tableName;
                    // Check if we've already seen such a foreign key
                    if (renameForeignKeyDictionary.ContainsKey(sqliteFKName)) {
                        // Already seen one, append unique ID
                        int count = 0;
                        string entryName;
                        // For every clash the counter starts again at 1 and climbs until it
                        // reaches a name not yet in the dictionary.
                        do {
                            count++;
                            entryName = String.Format("{0}_{1}", sqliteFKName, count);
                        } while(renameForeignKeyDictionary.ContainsKey(entryName));
                        renameForeignKeyDictionary.Add(entryName, foreignKeySchema);
                    } else {
                        // Not seen one before, so add it as is
                        renameForeignKeyDictionary.Add(sqliteFKName, foreignKeySchema);
                    }
                }
                // Use the new names for the foreign keys
                foreach (KeyValuePair<string, IForeignKey> renameForeignKey in renameForeignKeyDictionary) {
                    // The table names are normalised again from the stored key, which gives the
                    // same values used to build the name.
                    string fkName = renameForeignKey.Key;
                    IForeignKey fk = renameForeignKey.Value;
                    string tableName = NormaliseName(fk.TableName);
                    string referencedTableName = NormaliseName(fk.ReferencedTableName);
                    // Zip pairs columns with referenced columns by position and stops at the
                    // shorter list. A two-column key therefore yields two entries under the same
                    // constraint name, and surplus names on either side yield no entry.
                    var fkColumns = fk.ColumnNames.Zip(fk.ReferencedColumnNames, 
                        (cn, rcn) => new { ColumnName = NormaliseName(cn), ReferencedColumnName = NormaliseName(rcn) });
                    foreach (var fkColumn in fkColumns) {
                        ForeignKeySchema fkSchema = new ForeignKeySchema(fkName) {
                            TableName = tableName,
                            ReferencedTableName = referencedTableName,
                            ColumnName = fkColumn.ColumnName,
                            ReferencedColumnName = fkColumn.ReferencedColumnName,
                            Deferrable = fk.Deferrable,
                            UpdateRule = fk.UpdateRule,
                            DeleteRule = fk.DeleteRule
                        };
                        yield return fkSchema;
                    }
                }
            }
        }

        /// <summary>
        /// Flattens each source index into one entry per column, all named "IDX_" + table + "_" +
        /// the normalised column names joined by "_". Spaces kept by NormaliseName stay in the
        /// name, so an index of "orders" on "Customer id" and "Date" becomes "IDX_Orders_Customer
        /// Id_Date". The uniqueness and primary key flags are copied to every entry.
        /// </summary>
        private static IEnumerable<IndexSchema> NormaliseIndexSchema(ITableSchema tableSchema) {
            if (tableSchema == null) {
                throw new ArgumentNullException("tableSchema");
            }
            // Access does not have "named" indexes, so we have to generate them according to SQLite convention
            if (tableSchema.Indexes.HasIndex) {
                foreach (IIndex index in tableSchema.Indexes) {
                    string tableName = NormaliseName(index.TableName);
                    var columnNames = index.ColumnNames.Select((c) => NormaliseName(c)).ToList();
                    string indexName = "IDX_" + tableName + "_" + string.Join("_", columnNames);
                    foreach (string columnName in columnNames) {
                        IndexSchema indexSchema = new IndexSchema(indexName) {
                            TableName = tableName,
                            ColumnName = columnName,
                            IsPrimaryKey = index.IsPrimaryKey,
                            IsUnique = index.IsUnique
                        };
                        yield return indexSchema;
                    }
                }
            }
        }

        /// <summary>
        /// Upper-cases, in the invariant culture, the first character and each character that
        /// follows whitespace. All other characters, the whitespace included, are kept as they are
        /// and nothing is trimmed: "order  details" becomes "Order  Details" and "SKU code" becomes
        /// "SKU Code".
        /// </summary>
        private static String NormaliseName(String name) {
            if (!String.IsNullOrWhiteSpace(name)) {
                // We want the first character of each word to be uppercase
                StringBuilder builder = new StringBuilder();
                bool wordStart = true;
                foreach (char ch in name) {
                    if (Char.IsWhiteSpace(ch)) {
                        wordStart = true;
                        builder.Append(ch);
                    } else if (wordStart) {
                        builder.Append(Char.ToUpperInvariant(ch));
                        wordStart = false;
                    } else {
                        builder.Append(ch);
                    }
                }
                return builder.ToString();
            }
            // Null, empty and whitespace-only names all become an empty string.
            return String.Empty;
        }

    }
}
