using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Data.SQLite;
using AS.Tools.Database.Schemas;
using CtrlLibrary.Extensions;
using QueryBuilder = AS.Tools.Database.SQLite.QueryBuilder;


namespace AS.Tools.Database.DA
{
    /// <summary>
    /// Reads indexes as one IndexSchema per indexed column, so a composite index gives several
    /// entries with the same INDEX_NAME.
    /// </summary>
    internal class SchemaIndexesAdapter
    {
        public string TABLE_CATALOG { get; set; }
        public string TABLE_SCHEMA { get; set; }
        public string TABLE_NAME { get; set; }


        public DataTable GetSchema(OleDbConnection connexion)
        {
            if (connexion == null)
                throw new ArgumentNullException("connexion");

            var schema = connexion.GetSchema("Indexes");

            // manually filter the result since MSAccess ignore the schema restrictions
            foreach (DataRow row in schema.Rows)
            {
                if (!IsColumnValueEqual(row, "TABLE_CATALOG", TABLE_CATALOG)
                    || !IsColumnValueEqual(row, "TABLE_SCHEMA", TABLE_SCHEMA)
                    || !IsColumnValueEqual(row, "TABLE_NAME", TABLE_NAME))
                    row.Delete();
            }

            // Deleted rows are only marked until AcceptChanges, and reading a field of a row still
            // marked Deleted throws, so this must run before the rows are read.
            schema.AcceptChanges();
            return schema;
        }

        public DataTable GetSchema(DbConnection connexion)
        {
            if (connexion == null)
                throw new ArgumentNullException("connexion");

            if (connexion is OleDbConnection)
                return this.GetSchema((OleDbConnection)connexion);

            // Other providers receive the restrictions directly and are not filtered again.
            return connexion.GetSchema("Indexes", new string[] { TABLE_CATALOG, TABLE_SCHEMA, TABLE_NAME });
        }

        /// <summary>
        /// Gets the Indexe schemas from Generic DB connexion.
        /// </summary>
        /// <param name="connexion">The database connexion</param>
        /// <returns>Enumerates the indexes available.</returns>
        public IEnumerable<IndexSchema> GetIndexSchemas(DbConnection connexion)
        {
            if (connexion == null)
                throw new ArgumentNullException("connexion");

            if (connexion is OleDbConnection)
                return this.GetIndexSchemas((OleDbConnection)connexion);

            if (connexion is SQLiteConnection)
                return this.GetIndexSchemas((SQLiteConnection)connexion);

            // not supported...
            throw new NotSupportedException();
        }

        /// <summary>
        /// Gets the index schemas from an OLEDB connection.
        /// </summary>
        /// <param name="connexion">Database connexion</param>
        /// <returns>list of indexes available</returns>
        public IEnumerable<IndexSchema> GetIndexSchemas(OleDbConnection connexion)
        {
            if (connexion == null)
                throw new ArgumentNullException("connexion");

            // retrieve the schema definition
            var schema = this.GetSchema(connexion);
            // Each OLE DB index row describes a single column, so no parsing is needed here.
            foreach (DataRow row in schema.Rows)
            {
                var idxSchema = new IndexSchema(row["INDEX_NAME"].ConvertTo<string>());
                idxSchema.TableName = row["TABLE_NAME"].ConvertTo<string>();
                idxSchema.ColumnName = row["COLUMN_NAME"].ConvertTo<string>();
                idxSchema.IsPrimaryKey = row["PRIMARY_KEY"].ConvertTo<bool>();
                idxSchema.IsUnique = row["UNIQUE"].ConvertTo<bool>();

                yield return idxSchema;
            }// for
        }

        /// <summary>
        /// Gets the index schemas from an SQLite connection.
        /// </summary>
        /// <param name="connexion">Database connexion</param>
        /// <returns>list of indexes available</returns>
        public IEnumerable<IndexSchema> GetIndexSchemas(SQLiteConnection connexion)
        {
            if (connexion == null)
                throw new ArgumentNullException("connexion");

            // get the collection of indexes
            DataTable schema = this.GetSchema(connexion);

            foreach (DataRow row in schema.Rows)
            {
                // INDEX_DEFINITION holds the CREATE INDEX text. Each parsed column gives one entry
                // with this row's name and flags.
                var commandText = row["INDEX_DEFINITION"].ConvertTo<string>();

                var columnNames = ParseIndexColumnsFromDefinition(commandText);
                foreach (var columnName in columnNames)
                {
                    var idxSchema = new IndexSchema(row["INDEX_NAME"].ConvertTo<string>());
                    idxSchema.TableName = row["TABLE_NAME"].ConvertTo<string>();
                    idxSchema.ColumnName = columnName;
                    idxSchema.IsPrimaryKey = row["PRIMARY_KEY"].ConvertTo<bool>();
                    idxSchema.IsUnique = row["UNIQUE"].ConvertTo<bool>();

                    yield return idxSchema;
                }// for
            }// for
        }

        /// <summary>
        /// Matches one column while ignoring case. A null optional value means no filter, so it
        /// matches every row.
        /// </summary>
        private bool IsColumnValueEqual(DataRow row, string columnName, string optionalValue)
        {
            if (row == null)
                throw new ArgumentNullException("row");

            if (columnName == null)
                throw new ArgumentNullException("columnName");

            // retrieve the column value from row
            var value = row[columnName].ConvertTo<string>();

            // return true if there is no value defined to check in parameters
            // or if it is matching of the value inside the row
            return ((optionalValue == null) || string.Equals(value, optionalValue, StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// Returns the entries between the first ( after INDEX and the last ), split on every
        /// comma, with COLLATE NOCASE removed and identifiers unquoted. For example, CREATE INDEX
        /// [IX] ON [T] ([Name] COLLATE NOCASE, [Id]) gives Name, Id. Null or empty text yields
        /// nothing.
        /// </summary>
        private static IEnumerable<string> ParseIndexColumnsFromDefinition(string indexDefinition)
        {
            if (!string.IsNullOrEmpty(indexDefinition))
            {
                var idxOfIndex = indexDefinition.IndexOf("INDEX", StringComparison.InvariantCultureIgnoreCase);
                var idxOfColumnStart = (indexDefinition.IndexOf('(', idxOfIndex) + 1);

                // IndexOf returns -1 when no ( follows, which makes this 0.
                if (idxOfColumnStart > 0)
                {
                    var idxOfColumnEnd = indexDefinition.LastIndexOf(')');
                    var columnDefinitions = indexDefinition.Substring(idxOfColumnStart, (idxOfColumnEnd - idxOfColumnStart));

                    // iterate over all multi-column definitions
                    foreach (var columnDefinition in columnDefinitions.Split(','))
                    {
                        var cleanString = columnDefinition
                            .Replace("COLLATE NOCASE", string.Empty)     // remove collation injected by framework
                            .Trim()
                            ;

                        yield return QueryBuilder.UnquoteIdentifier(cleanString);
                    }// for
                }
                else       // if there is no '(' simply take the column definition at the last position
                {
                    // Without a list, the text is cut after the first ] or space. With neither
                    // present, the cut is at 0 and the result is empty.
                    var idxOfColumnEnd = indexDefinition.IndexOfAny(new char[] { ']', ' ' });    // escaped column name

                    var cleanString = indexDefinition.Substring(0, (idxOfColumnEnd + 1))
                        .Replace("COLLATE NOCASE", string.Empty)     // remove collation injected by framework
                        .Trim()
                        ;

                    yield return QueryBuilder.UnquoteIdentifier(cleanString);
                }
            }// if
        }// ParseIndexColumnsFromDefinition
    }
}
