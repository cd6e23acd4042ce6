/*
 * Builds ForeignKeySchema entries, one per referencing column, from either an OLE DB Foreign_Keys
 * rowset or, for SQLite, each table's CREATE TABLE text. GetForeignKeySchemas(DbConnection) picks
 * the path by connection type. The OLE DB path maps rowset columns directly. The SQLite path
 * tokenises each definition, keeps parts that contain REFERENCES, and uses token-position helpers
 * to read the key name, columns, target table, ON UPDATE/ON DELETE actions and deferrability.
 * TABLE_CATALOG, TABLE_SCHEMA and TABLE_NAME restrict both paths.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Data.SQLite;
using System.Linq;
using AS.Tools.Database.Schemas;
using AS.Tools.Database.Share.Schemas;
using AS.Tools.Database.SQLite;
using CtrlLibrary.Extensions;

namespace AS.Tools.Database.DA
{
    internal class SchemaForeignKeysAdapter
    {
        public string TABLE_CATALOG { get; set; }

        public string TABLE_SCHEMA { get; set; }

        public string TABLE_NAME { get; set; }

        public DataTable GetSchema(OleDbConnection connexion)
        {
            if (connexion == null) { throw new ArgumentNullException("connexion"); }

            // Foreign_Keys restrictions list the referenced (PK) side first, then the referencing
            // (FK) side. Leaving the PK table null and setting the FK table to TABLE_NAME selects
            // keys declared on TABLE_NAME, whatever table they point to.
            return connexion.GetOleDbSchemaTable(OleDbSchemaGuid.Foreign_Keys, new[] { TABLE_CATALOG, TABLE_SCHEMA, null, TABLE_CATALOG, TABLE_SCHEMA, TABLE_NAME });
        }

        /// <summary>
        /// After the null check this overload always throws NotSupportedException. Foreign keys are
        /// read through GetForeignKeySchemas.
        /// </summary>
        public DataTable GetSchema(DbConnection connexion)
        {
            if (connexion == null) { throw new ArgumentNullException("connexion"); }

            throw new NotSupportedException();
        }

        /// <summary>
        /// This method is not an iterator, so a null argument or an unsupported connection type
        /// throws at call time. The typed overloads it returns are iterators, so their queries run
        /// only when the result is enumerated.
        /// </summary>
        public IEnumerable<ForeignKeySchema> GetForeignKeySchemas(DbConnection connexion)
        {
            if (connexion == null) { throw new ArgumentNullException("connexion"); }

            // The casts are needed to reach the typed overloads. Passing the DbConnection as is
            // would pick this same method again and recurse forever.
            if (connexion is OleDbConnection) { return GetForeignKeySchemas((OleDbConnection)connexion); }
            if (connexion is SQLiteConnection) { return GetForeignKeySchemas((SQLiteConnection)connexion); }

            throw new NotSupportedException();
        }

        public IEnumerable<ForeignKeySchema> GetForeignKeySchemas(OleDbConnection connexion)
        {
            if (connexion == null) { throw new ArgumentNullException("connexion"); }

            foreach (DataRow row in GetSchema(connexion).Rows)
            {
                ForeignKeySchema foreignKeySchema = new ForeignKeySchema(row["FK_NAME"].ConvertTo<string>());
                foreignKeySchema.TableName = row["FK_TABLE_NAME"].ConvertTo<string>();
                foreignKeySchema.ColumnName = row["FK_COLUMN_NAME"].ConvertTo<string>();
                foreignKeySchema.ReferencedTableName = row["PK_TABLE_NAME"].ConvertTo<string>();
                foreignKeySchema.ReferencedColumnName = row["PK_COLUMN_NAME"].ConvertTo<string>();
                foreignKeySchema.UpdateRule = GetForeignKeyRule(row["UPDATE_RULE"].ConvertTo<string>());
                foreignKeySchema.DeleteRule = GetForeignKeyRule(row["DELETE_RULE"].ConvertTo<string>());
                foreignKeySchema.Deferrable = row["DEFERRABILITY"].ConvertTo<Boolean?>();

                yield return foreignKeySchema;
            }
        }

        /// <summary>
        /// Each row of the SQLite "Tables" collection supplies TABLE_DEFINITION, the CREATE TABLE
        /// text that is tokenised and scanned for REFERENCES.
        /// </summary>
        public IEnumerable<ForeignKeySchema> GetForeignKeySchemas(SQLiteConnection connexion)
        {
            if (connexion == null) { throw new ArgumentNullException("connexion"); }

            DataTable dataTables = connexion.GetSchema("Tables", new[] { TABLE_CATALOG, TABLE_SCHEMA, TABLE_NAME });

            foreach (DataRow dataRow in dataTables.Rows)
            {
                string tableDefinition = dataRow["TABLE_DEFINITION"].ConvertTo<string>();

                CreateTableStatementTokeniser createTableTokeniser = new CreateTableStatementTokeniser(tableDefinition);

                // a foreign key is a table constraint, or a column definition with its references clause
                foreach (StatementTokeniser constraintDefinition in createTableTokeniser.TableConstraints.Concat(createTableTokeniser.ColumnDefinitions))
                {
                    // Any table constraint or column definition containing REFERENCES is treated
                    // as a foreign key. Everything else is skipped.
                    if (constraintDefinition.Contains("REFERENCES"))
                    {
                        string fkName = GetKeyName(constraintDefinition);
                        IEnumerable<string> columnNames = GetColumnNames(constraintDefinition);
                        // When no CONSTRAINT name is given, a name is built from the table and its
                        // columns. For example, table Orders with columns A and B gives
                        // FK_Orders_A_B.
                        if (fkName.Length == 0) { fkName = "FK_" + dataRow["TABLE_NAME"].ConvertTo<string>() + "_" + string.Join("_", columnNames); }
                        string referencedTable = GetReferencedTable(constraintDefinition);
                        IEnumerable<string> referencedColumnNames = GetReferencedColumnNames(constraintDefinition);

                        ForeignKeyRule updateRule = GetForeignKeyRule(constraintDefinition, "ON UPDATE");
                        ForeignKeyRule deleteRule = GetForeignKeyRule(constraintDefinition, "ON DELETE");

                        bool? deferrable = null;

                        // NOT DEFERRABLE is tested first because such a definition also contains
                        // DEFERRABLE. If neither word appears, deferrable stays null.
                        if (constraintDefinition.Contains("NOT DEFERRABLE"))
                        {
                            deferrable = false;
                        }
                        else if (constraintDefinition.Contains("DEFERRABLE"))
                        {
                            deferrable = true;
                        }

                        // Zip pairs local and referenced columns by position and stops at the
                        // shorter list. Each pair becomes one ForeignKeySchema that shares the
                        // name, tables, rules and deferrability.
                        var columnNameRefs = columnNames.Zip(referencedColumnNames, (cn, rcn) => new { ColumnName = cn, ReferencedColumnName = rcn });

                        foreach (var columnNameRef in columnNameRefs)
                        {
                            ForeignKeySchema foreignKeySchema = new ForeignKeySchema(fkName);
                            foreignKeySchema.TableName = dataRow["TABLE_NAME"].ConvertTo<string>();
                            foreignKeySchema.ColumnName = columnNameRef.ColumnName;
                            foreignKeySchema.ReferencedTableName = referencedTable;
                            foreignKeySchema.ReferencedColumnName = columnNameRef.ReferencedColumnName;
                            foreignKeySchema.UpdateRule = updateRule;
                            foreignKeySchema.DeleteRule = deleteRule;
                            foreignKeySchema.Deferrable = deferrable;

                            yield return foreignKeySchema;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the token right after CONSTRAINT, passed through QueryBuilder.UnquoteIdentifier,
        /// or an empty string when there is no CONSTRAINT. The caller uses the empty string as its
        /// signal to build a name.
        /// </summary>
        public static string GetKeyName(StatementTokeniser fkDefinition)
        {
            if (fkDefinition == null) { throw new ArgumentNullException("fkDefinition"); }

            int index = fkDefinition.IndexOf("CONSTRAINT");

            if (index >= 0)
            {
                string name = fkDefinition.Tokens[index + 1];

                return QueryBuilder.UnquoteIdentifier(name);
            }

            return string.Empty;
        }

        /// <summary>
        /// Without FOREIGN KEY, the definition is an inline column definition, so its first token
        /// (the column name) is the only local column. With it, tokens from the first "(" after
        /// FOREIGN KEY up to ")" are read and commas are skipped. For example, FOREIGN KEY (a, b)
        /// yields a then b.
        /// </summary>
        private static IEnumerable<string> GetColumnNames(StatementTokeniser fkDefinition)
        {
            if (fkDefinition == null) { throw new ArgumentNullException("fkDefinition"); }

            int index = fkDefinition.IndexOf("FOREIGN KEY");
            if (index < 0)
            {
                yield return QueryBuilder.UnquoteIdentifier(fkDefinition.Tokens[0]).Trim();
                yield break;
            }

            int curIndex = fkDefinition.IndexOf("(", index) + 1;

            for (int i = curIndex; i < fkDefinition.Tokens.Count; i++)
            {
                string curToken = fkDefinition.Tokens[i];

                if (curToken == ")")
                    break;

                if (curToken != ",")
                    yield return QueryBuilder.UnquoteIdentifier(curToken).Trim();
            }
        }

        /// <summary>
        /// The token right after REFERENCES is taken as the referenced table, unquoted.
        /// </summary>
        private static string GetReferencedTable(StatementTokeniser fkDefinition)
        {
            if (fkDefinition == null) { throw new ArgumentNullException("fkDefinition"); }

            int index = fkDefinition.IndexOf("REFERENCES");

            if (index >= 0)
            {
                string name = fkDefinition.Tokens[index + 1];

                return QueryBuilder.UnquoteIdentifier(name);
            }

            return string.Empty;
        }

        /// <summary>
        /// Reads the list after REFERENCES the same way GetColumnNames does: REFERENCES
        /// Customers(Id, Code) yields Id then Code.
        /// </summary>
        private static IEnumerable<string> GetReferencedColumnNames(StatementTokeniser fkDefinition)
        {
            if (fkDefinition == null) { throw new ArgumentNullException("fkDefinition"); }

            int index = fkDefinition.IndexOf("REFERENCES");
            int curIndex = fkDefinition.IndexOf("(", index) + 1;

            for (int i = curIndex; i < fkDefinition.Tokens.Count; i++)
            {
                string curToken = fkDefinition.Tokens[i];

                if (curToken == ")")
                    break;

                if (curToken != ",")
                    yield return QueryBuilder.UnquoteIdentifier(curToken).Trim();
            }
        }

        /// <summary>
        /// ruleIndex points at the first word of the two-word phrase, so offset +2 is the action.
        /// ON DELETE CASCADE gives Cascade. SET NULL gives SetNull, and SET followed by any other
        /// word gives SetDefault. A missing phrase or another action gives None.
        /// </summary>
        private static ForeignKeyRule GetForeignKeyRule(StatementTokeniser fkDefinition, string ruleDefinition)
        {
            if (!string.IsNullOrWhiteSpace(ruleDefinition))
            {
                int ruleIndex = fkDefinition.IndexOf(ruleDefinition);

                if (ruleIndex >= 0)
                {
                    if (string.Equals(fkDefinition.Tokens[ruleIndex + 2], "SET", StringComparison.InvariantCultureIgnoreCase))
                    {
                        if (string.Equals(fkDefinition.Tokens[ruleIndex + 3], "NULL", StringComparison.InvariantCultureIgnoreCase))
                        {
                            return ForeignKeyRule.SetNull;
                        }

                        return ForeignKeyRule.SetDefault;
                    }

                    if (string.Equals(fkDefinition.Tokens[ruleIndex + 2], "CASCADE", StringComparison.InvariantCultureIgnoreCase))
                    {
                        return ForeignKeyRule.Cascade;
                    }

                    if (string.Equals(fkDefinition.Tokens[ruleIndex + 2], "RESTRICT", StringComparison.InvariantCultureIgnoreCase))
                    {
                        return ForeignKeyRule.Restrict;
                    }
                }
            }

            return ForeignKeyRule.None;
        }

        /// <summary>
        /// The OLE DB rowset gives the action as text, which is matched whole and
        /// case-insensitively. Anything else, such as NO ACTION, or blank text gives None.
        /// </summary>
        private static ForeignKeyRule GetForeignKeyRule(string ruleDefinition)
        {
            if (!string.IsNullOrWhiteSpace(ruleDefinition))
            {
                if (string.Equals(ruleDefinition, "SET NULL", StringComparison.InvariantCultureIgnoreCase))
                {
                    return ForeignKeyRule.SetNull;
                }

                if (string.Equals(ruleDefinition, "SET DEFAULT", StringComparison.InvariantCultureIgnoreCase))
                {
                    return ForeignKeyRule.SetDefault;
                }

                if (string.Equals(ruleDefinition, "CASCADE", StringComparison.InvariantCultureIgnoreCase))
                {
                    return ForeignKeyRule.Cascade;
                }

                if (string.Equals(ruleDefinition, "RESTRICT", StringComparison.InvariantCultureIgnoreCase))
                {
                    return ForeignKeyRule.Restrict;
                }
            }

            return ForeignKeyRule.None;
        }
    }
}
