/*
 * Builds PrimaryKeySchema entries, one per key column, from either an OLE DB Primary_Keys rowset
 * or, for SQLite, each table's CREATE TABLE text. On SQLite it takes the first definition
 * containing PRIMARY KEY. Only if there is none does it fall back to the first containing UNIQUE.
 * The key name is always built as "PK_" plus the table name. Dispatch by connection type follows
 * the same pattern as the foreign key adapter.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Data.SQLite;
using AS.Tools.Database.Schemas;
using AS.Tools.Database.SQLite;
using CtrlLibrary.Extensions;

namespace AS.Tools.Database.DA
{
    internal class SchemaPrimaryKeysAdapter
    {
        public string TABLE_CATALOG { get; set; }

        public string TABLE_SCHEMA { get; set; }

        public string TABLE_NAME { get; set; }

        public DataTable GetSchema(OleDbConnection connexion)
        {
            if (connexion == null) { throw new ArgumentNullException("connexion"); }

            // Primary_Keys restrictions are in the order catalog, schema, table. Null entries
            // leave that level unfiltered.
            return connexion.GetOleDbSchemaTable(OleDbSchemaGuid.Primary_Keys, new[] { TABLE_CATALOG, TABLE_SCHEMA, TABLE_NAME });
        }

        public DataTable GetSchema(DbConnection connexion)
        {
            if (connexion == null) { throw new ArgumentNullException("connexion"); }

            // After the null check this overload always throws NotSupportedException.
            throw new NotSupportedException();
        }

        public IEnumerable<PrimaryKeySchema> GetPrimaryKeySchemas(DbConnection connexion)
        {
            if (connexion == null) { throw new ArgumentNullException("connexion"); }

            // Dispatch happens at call time, so null or unsupported connections throw at once. The
            // casts select the typed iterator overloads.
            if (connexion is OleDbConnection) { return GetPrimaryKeySchemas((OleDbConnection)connexion); }
            else if (connexion is SQLiteConnection) { return GetPrimaryKeySchemas((SQLiteConnection)connexion); }

            throw new NotSupportedException();
        }

        public IEnumerable<PrimaryKeySchema> GetPrimaryKeySchemas(OleDbConnection connexion)
        {
            if (connexion == null) { throw new ArgumentNullException("connexion"); }

            foreach (DataRow row in GetSchema(connexion).Rows)
            {
                PrimaryKeySchema primaryKeySchema = new PrimaryKeySchema(row["PK_NAME"].ConvertTo<string>());
                primaryKeySchema.TableName = row["TABLE_NAME"].ConvertTo<string>();
                primaryKeySchema.ColumnName = row["COLUMN_NAME"].ConvertTo<string>();
                
                yield return primaryKeySchema;
            }
        }

        /// <summary>
        /// For each table in the SQLite "Tables" collection, TABLE_DEFINITION is searched for a key
        /// definition and its columns are yielded.
        /// </summary>
        public IEnumerable<PrimaryKeySchema> GetPrimaryKeySchemas(SQLiteConnection connexion)
        {
            if (connexion == null) { throw new ArgumentNullException("connexion"); }

            DataTable dataTables = connexion.GetSchema("Tables", new[] { TABLE_CATALOG, TABLE_SCHEMA, TABLE_NAME });
            
            foreach (DataRow dataRow in dataTables.Rows)
            {
                var tableName = dataRow["TABLE_NAME"].ConvertTo<string>();
                // A name written in the CREATE TABLE text is not read. Table Orders always gets
                // PK_Orders.
                var keyName = "PK_" + tableName;

                var tableDefinition = dataRow["TABLE_DEFINITION"].ConvertTo<string>();

                StatementTokeniser pkDefinition;

                pkDefinition = ParsePrimaryKeyDefinition(tableDefinition, "PRIMARY KEY");

                if (pkDefinition != null)
                {
                    foreach (var column in ParsePrimaryKeyColumns(pkDefinition, "PRIMARY KEY"))
                    {
                        PrimaryKeySchema primaryKeySchema = new PrimaryKeySchema(keyName);
                        primaryKeySchema.TableName = tableName;
                        primaryKeySchema.ColumnName = column;
                        // AUTOINCREMENT anywhere in the matched definition sets the flag on every
                        // column yielded from it.
                        primaryKeySchema.AutoIncrement = pkDefinition.Contains("AUTOINCREMENT");

                        yield return primaryKeySchema;
                    }
                }

                // a unique key stands for the primary key only in a table that has none
                pkDefinition = pkDefinition == null ? ParsePrimaryKeyDefinition(tableDefinition, "UNIQUE") : null;

                // Entries from the UNIQUE fallback share the PK_ name and leave AutoIncrement
                // unset.
                if (pkDefinition != null)
                {
                    foreach (var column in ParsePrimaryKeyColumns(pkDefinition, "UNIQUE"))
                    {
                        PrimaryKeySchema primaryKeySchema = new PrimaryKeySchema(keyName);
                        primaryKeySchema.TableName = tableName;
                        primaryKeySchema.ColumnName = column;

                        yield return primaryKeySchema;
                    }
                }
            }
        }

        /// <summary>
        /// Column definitions are searched before table constraints, so an inline key wins over a
        /// table-level one. Only the first match is returned. Null or blank text returns null.
        /// </summary>
        private static StatementTokeniser ParsePrimaryKeyDefinition(string tableDefinition, string keyword)
        {
            if (!string.IsNullOrWhiteSpace(tableDefinition))
            {
                CreateTableStatementTokeniser createTableTokeniser = new CreateTableStatementTokeniser(tableDefinition);
                
                foreach (StatementTokeniser columnDefinition in createTableTokeniser.ColumnDefinitions)
                {
                    if (columnDefinition.Contains(keyword))
                    {
                        return columnDefinition;
                    }
                }

                foreach (StatementTokeniser constraintDefinition in createTableTokeniser.TableConstraints)
                {
                    if (constraintDefinition.Contains(keyword))
                    {
                        return constraintDefinition;
                    }
                }
            }

            return null;
        }

        private static IEnumerable<string> ParsePrimaryKeyColumns(StatementTokeniser pkDefinition, string keyword)
        {
            if (pkDefinition != null && keyword != null)
            {
                int index = pkDefinition.IndexOf(keyword);

                if (index >= 0)
                {
                    StatementTokeniser keywordPk = new StatementTokeniser(keyword);
                    // The keyword is tokenised the same way as the definition, so its token count,
                    // not its character length, is skipped to reach what follows it.
                    int curIndex = index + keywordPk.Tokens.Count;
                    // The bounds check guards the peek at the next token. If "(" follows the
                    // keyword, a column list is read. Otherwise this is an inline column
                    // definition.
                    bool listColumns = pkDefinition.Tokens.Count > curIndex && pkDefinition.Tokens[curIndex] == "(";

                    if (listColumns)
                    {
                        // For PRIMARY KEY (a, b), tokens up to ")" are yielded and commas are
                        // skipped, giving a then b.
                        for (int i = curIndex + 1; i < pkDefinition.Tokens.Count; i++)
                        {
                            string curToken = pkDefinition.Tokens[i];

                            if (curToken == ")")
                                break;

                            if (curToken != ",")
                                yield return QueryBuilder.UnquoteIdentifier(curToken).Trim();
                        }
                    }
                    else
                    {
                        // For an inline definition such as id INTEGER PRIMARY KEY, the first
                        // token, id, is the key column.
                        yield return QueryBuilder.UnquoteIdentifier(pkDefinition.Tokens[0]).Trim();
                    }
                }
            }
        }   
    }
}
