/*
 * Builds SQLite statement text from schema objects: CREATE TABLE, CREATE INDEX, ALTER TABLE ADD,
 * SELECT, COUNT, INSERT and an upsert form of INSERT. Each public generator starts a StringBuilder
 * and chains private extension helpers for column type, constraints, default, inline primary key,
 * and table-level key, foreign key and unique clauses, so the order of the chain is the order of
 * the clauses in the output. Identifiers are quoted by a per-thread SQLiteCommandBuilder, literals
 * are single-quoted here, and insert values are named parameters whose names come from
 * GetColumnParameterId. Callers must bind parameters under those same names. The queries are only
 * returned as strings; nothing here opens a connection or runs them.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SQLite;
using System.Linq;
using System.Text;
using AS.Tools.Database.Common;
using AS.Tools.Database.Schemas;
using AS.Tools.Database.Share.Schemas;

namespace AS.Tools.Database.SQLite
{
    /// <summary>
    /// Holds no state apart from the cached command builder. Every Generate method throws
    /// ArgumentNullException for a null schema, column, index or column list before it builds
    /// anything.
    /// </summary>
    public static class QueryBuilder
    {
        /// <summary>
        /// Creates the builder lazily on first access from each thread, because the backing field
        /// is thread-static. A field initializer would run only once and leave other threads with
        /// null, so this null-coalescing assignment is what gives each thread its own instance.
        /// </summary>
        private static SQLiteCommandBuilder CommandBuilder
        {
            get { return m_cmdBuilder ?? (m_cmdBuilder = new SQLiteCommandBuilder()); }
        }

        /// <summary>
        /// One builder per thread, so concurrent quoting calls never share a SQLiteCommandBuilder
        /// instance.
        /// </summary>
        [ThreadStatic]
        private static SQLiteCommandBuilder m_cmdBuilder;

        /// <summary>
        /// Writes column definitions in schema order, then table-level constraints. Single-column
        /// primary keys are written inline by AppendColumnPrimaryKey. A composite key goes to
        /// AppendTablePrimaryKey when it does not auto-increment and to AppendTableUniqueConstraint
        /// when it does; their conditions exclude each other, so exactly one of them writes a
        /// composite key.
        /// </summary>
        public static string GenerateCreateTableQuery(ITableSchema schema)
        {
            if (schema == null)
                throw new ArgumentNullException(nameof(schema));

            StringBuilder query = new StringBuilder();
            query
                .AppendToken("CREATE TABLE")
                .AppendToken(QuoteIdentifier(schema.Name))
                .AppendToken("(");
            foreach (var column in schema.Columns)
            {
                // SQLite's column definition grammar puts the name first, then the type, then
                // column constraints. The type must therefore come before the NOT NULL/COLLATE,
                // DEFAULT and PRIMARY KEY pieces appended after it.
                query
                    .AppendStatementSeperator()
                    .AppendReadabilityFormating(column: 4, indent: true)
                    .AppendToken(QuoteIdentifier(column.Name))
                    .AppendColumnType(columnSchema: column)
                    .AppendColumnConstraints(columnSchema: column)
                    .AppendColumnDefaultValue(columnSchema: column)
                    .AppendColumnPrimaryKey(columnSchema: column)
                    ;
            }
            // SQLite requires table constraints to follow all column definitions, which is why
            // they are appended only after the loop.
            query
                .AppendTablePrimaryKey(tableSchema: schema)
                .AppendTableForeignKey(tableSchema: schema)
                .AppendTableUniqueConstraint(tableSchema: schema)
                .AppendLine()
                .AppendToken(")")
                ;

            return query.ToString();
        }

        /// <summary>
        /// Each name in ColumnNames is looked up in indexDefinition.Table.Columns to get the
        /// column's data type, so every indexed name has to exist in that table's column
        /// collection.
        /// </summary>
        public static string GenerateCreateIndexQuery(IIndex indexDefinition)
        {
            if (indexDefinition == null)
                throw new ArgumentNullException(nameof(indexDefinition));

            StringBuilder query = new StringBuilder();
            query.AppendToken("CREATE");

            // UNIQUE belongs between CREATE and INDEX, so it is appended before the INDEX token.
            if (indexDefinition.IsUnique)
                query.AppendToken("UNIQUE");

            query
                .AppendToken("INDEX")
                .AppendToken(QuoteIdentifier(indexDefinition.Name))
                .AppendToken("ON")
                .AppendToken(QuoteIdentifier(indexDefinition.TableName))
                .AppendToken("(")
                ;

            IEnumerable<IColumnSchema> columns = indexDefinition
                .ColumnNames
                .Select(c => indexDefinition.Table.Columns[c]);
            foreach (IColumnSchema column in columns)
            {
                query
                    .AppendStatementSeperator()
                    .AppendReadabilityFormating(column: 4, indent: true)
                    .AppendToken(QuoteIdentifier(column.Name))
                    ;

                // Text-affinity columns get COLLATE NOCASE here, the same collation
                // AppendColumnConstraints gives them in the table definition. This way the index
                // compares and orders those values the same way the column does.
                DataTypeAffinity typeAffinity = column.DataType.GetTypeAffinity();
                if (typeAffinity == DataTypeAffinity.Text)
                    query.AppendToken("COLLATE NOCASE");
            }

            query
                .AppendLine()
                .AppendToken(")")
                ;

            return query.ToString();
        }
                
        /// <summary>
        /// Builds one ALTER TABLE ... ADD statement with the same column helpers CREATE TABLE uses,
        /// so an added column is declared like one created with the table. The table name comes
        /// from columnSchema.TableName. SQL keywords are case-insensitive, so the mixed-case Add
        /// token is accepted.
        /// </summary>
        public static string GenerateAddColumnQuery(IColumnSchema columnSchema)
        {
            if (columnSchema == null)
                throw new ArgumentNullException(nameof(columnSchema));

            StringBuilder query = new StringBuilder();
            query
                .AppendToken("ALTER TABLE")
                .AppendToken(QuoteIdentifier(columnSchema.TableName))
                .AppendToken("Add")
                .AppendToken(QuoteIdentifier(columnSchema.Name))
                .AppendColumnType(columnSchema: columnSchema)
                .AppendColumnConstraints(columnSchema: columnSchema)
                .AppendColumnDefaultValue(columnSchema: columnSchema)
                .AppendColumnPrimaryKey(columnSchema: columnSchema)
                ;

            return query.ToString();
        }

        /// <summary>
        /// Lists every schema column explicitly in schema order, so result columns line up by
        /// position with schema.Columns. The first column follows SELECT with a token separator;
        /// each later one is preceded by the statement separator instead.
        /// </summary>
        public static string GenerateSelectTableQuery(ITableSchema schema)
        {
            if (schema == null)
                throw new ArgumentNullException("schema");

            StringBuilder query = new StringBuilder();
            query
                .AppendToken("SELECT");

            bool first = true;
            foreach (IColumnSchema column in schema.Columns)
            {
                if (first)
                {
                    query
                        .AppendTokenSeperator()
                        .AppendToken(QuoteIdentifier(column.Name));
                    first = false;
                }
                else
                {
                    query
                        .AppendStatementSeperator()
                        .AppendToken(QuoteIdentifier(column.Name));
                }
            }

            query
                .AppendReadabilityFormating(column: 0, indent: true)
                .AppendToken("FROM")
                .AppendToken(QuoteIdentifier(schema.Name));

            return query.ToString();
        }

        /// <summary>
        /// Uses * instead of a column list, so the result columns follow the table's stored column
        /// order rather than schema.Columns.
        /// </summary>
        public static string GenerateSelectAllTableQuery(ITableSchema schema)
        {
            if (schema == null)
                throw new ArgumentNullException("schema");

            StringBuilder query = new StringBuilder();
            query
                .AppendToken("SELECT")
                .AppendToken("*")
                .AppendReadabilityFormating(column: 0, indent: true)
                .AppendToken("FROM")
                .AppendToken(QuoteIdentifier(schema.Name));

            return query.ToString();
        }

        /// <summary>
        /// Produces one row with one column holding the table's row count.
        /// </summary>
        public static string GenerateCountTableRowsQuery(ITableSchema schema)
        {
            if (schema == null)
                throw new ArgumentNullException("schema");

            StringBuilder query = new StringBuilder();
            query
                .AppendToken("SELECT COUNT(*)")
                .AppendToken("FROM")
                .AppendToken(QuoteIdentifier(schema.Name));

            return query.ToString();
        }

        public static string GenerateInsertQuery(ITableSchema schema)
        {
            if (schema == null)
                throw new ArgumentNullException(nameof(schema));

            return GenerateInsertIntoQuery(schema: schema, columns: schema.Columns);
        }

        public static string GenerateInsertIntoQuery(ITableSchema schema, IEnumerable<IColumnSchema> columns)
        {
            if (schema == null)
                throw new ArgumentNullException(nameof(schema));
            if (columns == null)
                throw new ArgumentNullException(nameof(columns));

            // ToList enumerates the caller's sequence once, so both loops below see the same
            // columns in the same order. This keeps each name aligned by position with its
            // parameter.
            var columnParameters = columns
                .Select(c => new
                {
                    ColumnName = c.Name,
                    Parameter = GetColumnParameterId(c)
                })
                .ToList();

            StringBuilder query = new StringBuilder();
            query
                .AppendToken("INSERT INTO")
                .AppendToken(QuoteIdentifier(schema.Name))
                .AppendToken("(")
                ;
            foreach (var column in columnParameters)
            {
                query
                    .AppendStatementSeperator()
                    .AppendReadabilityFormating(column: 8, indent: true)
                    .AppendToken(QuoteIdentifier(column.ColumnName))
                    ;
            }
            query
                .AppendReadabilityFormating(column: 4, indent: true)
                .AppendToken(")")
                .AppendReadabilityFormating(column: 4, indent: true)
                .AppendToken("VALUES")
                .AppendToken("(")
                ;
            foreach (var column in columnParameters)
            {
                query
                    .AppendStatementSeperator()
                    .AppendReadabilityFormating(column: 8, indent: true)
                    .AppendToken(column.Parameter)
                    ;
            }
            query
                .AppendReadabilityFormating(column: 4, indent: true)
                .AppendToken(")")
                ;

            return query.ToString();
        }

        public static string GenerateInsertOrUpdateQuery(ITableSchema schema)
        {
            if (schema == null)
                throw new ArgumentNullException(nameof(schema));

            return GenerateInsertOrUpdateQuery(schema: schema, columns: schema.Columns);
        }

        /// <summary>
        /// Appends an upsert clause to the plain INSERT. When the list has both key and non-key
        /// columns, the clause targets the key columns and updates each non-key column from
        /// SQLite's excluded row, which holds the values that failed to insert. For example, Id
        /// (key) and Name give ON CONFLICT (Id) DO UPDATE SET Name = excluded.Name. With only key
        /// columns, or no key columns, it writes DO NOTHING, and a conflicting row is left
        /// unchanged.
        /// </summary>
        public static string GenerateInsertOrUpdateQuery(ITableSchema schema, IEnumerable<IColumnSchema> columns)
        {
            if (schema == null)
                throw new ArgumentNullException(nameof(schema));
            if (columns == null)
                throw new ArgumentNullException(nameof(columns));

            // IsPrimaryKey is evaluated once per column here, and the resulting order is shared by
            // the INSERT text and both ON CONFLICT loops.
            var columnParameters = columns
                .Select(c => new
                {
                    Name = c.Name,
                    Column = c,
                    IsPk = schema.PrimaryKeys.IsPrimaryKey(column: c)
                })
                .ToList();

            StringBuilder query = new StringBuilder();
            query
                .Append(GenerateInsertIntoQuery(schema: schema, columns: columnParameters.Select(c => c.Column)));

            if (columnParameters.Any(c => c.IsPk) && columnParameters.Any(c => !c.IsPk)) // There are primary keys and non-primary keys, update the values
            {
                query
                    .AppendToken("ON CONFLICT")
                    .AppendToken("(")
                    ;
                // SQLite accepts a conflict target only when it matches a primary key or unique
                // index of the table. The key columns passed in must therefore make up such a key.
                foreach (var column in columnParameters.Where(c => c.IsPk))
                {
                    query
                        .AppendStatementSeperator()
                        .AppendReadabilityFormating(column: 8, indent: true)
                        .AppendToken(QuoteIdentifier(column.Name))
                        ;
                }
                query
                    .AppendReadabilityFormating(column: 4, indent: true)
                    .AppendToken(")")
                    .AppendToken("DO UPDATE")
                    .AppendToken("SET")
                    ;

                // The first flag suppresses the separator before the first assignment, so SET is
                // followed directly by the first column = value pair.
                bool first = true;
                foreach (var column in columnParameters.Where(c => !c.IsPk))
                {
                    if (!first)
                    {
                        query
                            .AppendStatementSeperator()
                            ;
                    }

                    // The quoted name is attached to excluded. with plain Append rather than
                    // AppendToken, so the qualifier and the name form one column reference.
                    query
                        .AppendReadabilityFormating(column: 8, indent: true)
                        .AppendToken(QuoteIdentifier(column.Name))
                        .AppendToken("=")
                        .AppendToken("excluded.").Append(QuoteIdentifier(column.Name))
                        ;

                    first = false;
                }
            }
            else // There is nothing to update
            {
                query
                    .AppendToken("ON CONFLICT")
                    .AppendToken("DO NOTHING")
                    ;
            }

            return query.ToString();
        }
        
        public static string GetColumnParameterId(IColumnSchema columnSchema)
        {
            if (columnSchema == null)
                throw new ArgumentNullException(nameof(columnSchema));

            StringBuilder parameterName = new StringBuilder();
            parameterName.Append("@");
            string name = columnSchema.Name;
            for (int i = 0; i < name.Length; i++)
            {
                char nameChar = name[i];
                if (nameChar >= '0' && nameChar <= '9')
                {
                    parameterName.Append(nameChar);
                    continue;
                }
                else if (nameChar >= 'A' && nameChar <= 'Z')
                {
                    parameterName.Append(nameChar);
                    continue;
                }
                else if (nameChar >= 'a' && nameChar <= 'z')
                {
                    parameterName.Append(nameChar);
                    continue;
                }
                // x4 pads to at least four hex digits, and a char is 16 bits, so it never needs
                // more than four.
                parameterName.AppendFormat("{0:x4}", (int)nameChar);
            }
            return parameterName.ToString();
        }
        
        /// <summary>
        /// Appends the SQL type name, then a size suffix for text and blob types. Guid columns
        /// always get (36), the length of a GUID in its hyphenated 8-4-4-4-12 text form. Other text
        /// columns get (n) only when 0 &lt; n &lt; int.MaxValue, so int.MaxValue acts as unbounded;
        /// MaxCharSize 50 gives (50). Blob columns get (n) for any positive MaxOctetSize.
        /// </summary>
        private static StringBuilder AppendColumnType(this StringBuilder query, IColumnSchema columnSchema)
        {
            if (query == null)
                throw new ArgumentNullException(nameof(query));
            if (columnSchema == null)
                throw new ArgumentNullException(nameof(columnSchema));

            query.AppendToken(columnSchema.DataType.GetSqlColumnType());

            DataTypeAffinity typeAffinity = columnSchema.DataType.GetTypeAffinity();
            if (typeAffinity == DataTypeAffinity.Text)
            {
                if (columnSchema.DataType == DbDataType.Guid)
                    query.AppendParenthetisedExpression("36");
                else if (columnSchema.MaxCharSize.HasValue)
                {
                    if (columnSchema.MaxCharSize.Value > 0)
                    {
                        if (columnSchema.MaxCharSize.Value < int.MaxValue)
                            query.AppendParenthetisedExpression(string.Format("{0}", columnSchema.MaxCharSize));
                    }
                }
            }
            else if (typeAffinity == DataTypeAffinity.Blob)
            {
                if (columnSchema.MaxOctetSize.HasValue)
                {
                    if (columnSchema.MaxOctetSize.Value > 0)
                    {
                        query.AppendParenthetisedExpression(string.Format("{0}", columnSchema.MaxOctetSize));
                    }
                }
            }

            return query;
        }

        /// <summary>
        /// Adds NOT NULL for non-nullable columns and COLLATE NOCASE for every text-affinity
        /// column. In SQLite, NOCASE compares and sorts that column's values ignoring case for
        /// ASCII letters only.
        /// </summary>
        private static StringBuilder AppendColumnConstraints(this StringBuilder query, IColumnSchema columnSchema)
        {
            if (query == null)
                throw new ArgumentNullException(nameof(query));
            if (columnSchema == null)
                throw new ArgumentNullException(nameof(columnSchema));

            if (!columnSchema.IsNullable)
                query.AppendToken("NOT NULL");

            DataTypeAffinity typeAffinity = columnSchema.DataType.GetTypeAffinity();
            if (typeAffinity == DataTypeAffinity.Text)
                query.AppendToken("COLLATE NOCASE");

            return query;
        }

        /// <summary>
        /// Writes DEFAULT in one of three forms. For date/time types, Now() in any letter case maps
        /// to CURRENT_TIMESTAMP, and any other value becomes a quoted literal. Literal types go
        /// through QuoteLiteral, so null becomes NULL and O'Brien becomes 'O''Brien'. Every other
        /// type writes DefaultValue unquoted (0 stays 0), so that text must already be valid SQL.
        /// </summary>
        private static StringBuilder AppendColumnDefaultValue(this StringBuilder query, IColumnSchema columnSchema)
        {
            if (query == null)
                throw new ArgumentNullException(nameof(query));
            if (columnSchema == null)
                throw new ArgumentNullException(nameof(columnSchema));

            if (columnSchema.HasDefault)
            {
                query.AppendToken("DEFAULT");
                if (columnSchema.DataType.IsDateTimeType())
                {
                    if (string.Equals(columnSchema.DefaultValue, "Now()", StringComparison.InvariantCultureIgnoreCase))
                        query.AppendToken("CURRENT_TIMESTAMP");
                    else
                        query.AppendToken(QuoteLiteral(columnSchema.DefaultValue));
                }
                else if (columnSchema.DataType.IsLiteralType())
                {
                    query.AppendToken(QuoteLiteral(columnSchema.DefaultValue));
                }
                else
                {
                    query.AppendToken(columnSchema.DefaultValue);
                }
            }

            return query;
        }

        /// <summary>
        /// Writes an inline PRIMARY KEY only when the column's key is not composite and the
        /// column's Table is the concrete TableSchema. Any other ITableSchema implementation gets
        /// no inline key from here. In SQLite, AUTOINCREMENT can only appear in this column-level
        /// form, right after PRIMARY KEY.
        /// </summary>
        private static StringBuilder AppendColumnPrimaryKey(this StringBuilder query, IColumnSchema columnSchema)
        {
            if (query == null)
                throw new ArgumentNullException(nameof(query));
            if (columnSchema == null)
                throw new ArgumentNullException(nameof(columnSchema));

            var tableSchema = columnSchema.Table as TableSchema;
            if (tableSchema != null)
            {
                var primaryKey = tableSchema.PrimaryKeys.GetColumnPrimaryKey(columnSchema.Name);
                if (primaryKey != null && !primaryKey.IsComposite)
                {
                    if (!string.IsNullOrWhiteSpace(primaryKey.Name))
                        query.AppendToken("CONSTRAINT").AppendToken(QuoteIdentifier(primaryKey.Name));

                    query.AppendToken("PRIMARY KEY");
                    if (primaryKey.AutoIncrement)
                        query.AppendToken("AUTOINCREMENT");
                }
            }

            return query;
        }

        /// <summary>
        /// Writes a table-level key for a composite key without auto-increment. A key flagged
        /// IsNullable is written as UNIQUE instead of PRIMARY KEY, with the same optional name and
        /// column list. In every other case nothing is appended and the builder is returned
        /// unchanged.
        /// </summary>
        private static StringBuilder AppendTablePrimaryKey(this StringBuilder query, ITableSchema tableSchema)
        {
            if (query == null)
                throw new ArgumentNullException(nameof(query));
            if (tableSchema == null)
                throw new ArgumentNullException(nameof(tableSchema));

            if (tableSchema.PrimaryKeys.HasCompositeKey && !tableSchema.PrimaryKeys.HasAutoIncrement)
            {
                query
                    .AppendStatementSeperator()
                    .AppendReadabilityFormating(column: 4, indent: true);

                var primaryKey = tableSchema.PrimaryKeys.Key;
                if (!string.IsNullOrWhiteSpace(primaryKey.Name))
                {
                    query
                        .AppendToken("CONSTRAINT")
                        .AppendToken(QuoteIdentifier(primaryKey.Name));
                }
                if (primaryKey.IsNullable)
                {
                    query
                        .AppendToken("UNIQUE")
                        .AppendToken("(");
                }
                else
                {
                    query
                        .AppendToken("PRIMARY KEY")
                        .AppendToken("(");
                }


                foreach (string columnName in primaryKey.ColumnNames)
                {
                    query
                        .AppendStatementSeperator()
                        .AppendReadabilityFormating(column: 8, indent: true)
                        .AppendToken(QuoteIdentifier(columnName));
                }

                query
                    .AppendReadabilityFormating(column: 4, indent: true)
                    .AppendToken(")");
            }
            return query;
        }

        /// <summary>
        /// Appends one FOREIGN KEY table constraint per entry in ForeignKeys, in that order; an
        /// empty collection appends nothing. Each entry gets an optional CONSTRAINT name, its local
        /// column list, and the REFERENCES clause from AppendForeignKeyClause.
        /// </summary>
        private static StringBuilder AppendTableForeignKey(this StringBuilder query, ITableSchema tableSchema)
        {
            if (query == null)
                throw new ArgumentNullException(nameof(query));
            if (tableSchema == null)
                throw new ArgumentNullException(nameof(tableSchema));

            foreach (var foreignKey in tableSchema.ForeignKeys)
            {
                query
                    .AppendStatementSeperator()
                    .AppendReadabilityFormating(column: 4, indent: true);

                if (!string.IsNullOrWhiteSpace(foreignKey.Name))
                    query.AppendToken("CONSTRAINT").AppendToken(QuoteIdentifier(foreignKey.Name));

                query
                    .AppendToken("FOREIGN KEY")
                    .AppendToken("(");

                foreach (string columnName in foreignKey.ColumnNames)
                {
                    // The indent argument follows IsComposite, so the column list is laid out
                    // differently for single-column and multi-column keys.
                    query
                        .AppendStatementSeperator()
                        .AppendReadabilityFormating(column: 12, indent: foreignKey.IsComposite)
                        .AppendToken(QuoteIdentifier(columnName));
                }

                query
                    .AppendReadabilityFormating(column: 8, indent: foreignKey.IsComposite)
                    .AppendToken(")")
                    .AppendReadabilityFormating(column: 8, indent: true)
                    .AppendForeignKeyClause(foreignKey);
            }
            return query;
        }

        /// <summary>
        /// Covers the composite-plus-auto-increment case that AppendTablePrimaryKey skips, writing
        /// the key's columns as a UNIQUE constraint. A named key gets its name prefixed with UQ_,
        /// so PK_Orders becomes UQ_PK_Orders and the constraint name differs from the key's own
        /// name.
        /// </summary>
        private static StringBuilder AppendTableUniqueConstraint(this StringBuilder query, ITableSchema tableSchema)
        {
            if (query == null)
                throw new ArgumentNullException(nameof(query));
            if (tableSchema == null)
                throw new ArgumentNullException(nameof(tableSchema));

            if (tableSchema.PrimaryKeys.HasCompositeKey && tableSchema.PrimaryKeys.HasAutoIncrement)
            {
                query
                    .AppendStatementSeperator()
                    .AppendReadabilityFormating(column: 4, indent: true);

                var primaryKey = tableSchema.PrimaryKeys.Key;
                if (!string.IsNullOrWhiteSpace(primaryKey.Name))
                {
                    query
                        .AppendToken("CONSTRAINT")
                        .AppendToken(QuoteIdentifier("UQ_" + primaryKey.Name));
                }

                query
                    .AppendToken("UNIQUE")
                    .AppendToken("(");

                foreach (string columnName in primaryKey.ColumnNames)
                {
                    query
                        .AppendStatementSeperator()
                        .AppendReadabilityFormating(column: 8, indent: true)
                        .AppendToken(QuoteIdentifier(columnName));
                }

                query
                    .AppendReadabilityFormating(column: 4, indent: true)
                    .AppendToken(")");
            }

            return query;
        }

        /// <summary>
        /// Writes REFERENCES table (columns), then optional actions. ON UPDATE and ON DELETE appear
        /// only for rules other than None, with their text from GetSqlActionRule. For Deferrable,
        /// true gives DEFERRABLE INITIALLY DEFERRED, false gives NOT DEFERRABLE, and null writes
        /// nothing, which leaves SQLite checking the constraint immediately.
        /// </summary>
        private static StringBuilder AppendForeignKeyClause(this StringBuilder query, IForeignKey foreignKey)
        {
            if (query == null)
                throw new ArgumentNullException(nameof(query));
            if (foreignKey == null)
                throw new ArgumentNullException(nameof(foreignKey));

            query
                .AppendToken("REFERENCES")
                .AppendToken(QuoteIdentifier(foreignKey.ReferencedTableName))
                .AppendToken("(")
                ;

            foreach (string columnName in foreignKey.ReferencedColumnNames)
            {
                query
                    .AppendStatementSeperator()
                    .AppendReadabilityFormating(column: 12, indent: foreignKey.IsComposite)
                    .AppendToken(QuoteIdentifier(columnName));
            }
            query
                .AppendReadabilityFormating(column: 8, indent: foreignKey.IsComposite)
                .AppendToken(")");

            if (foreignKey.UpdateRule != ForeignKeyRule.None)
            {
                query
                    .AppendReadabilityFormating(column: 8, indent: true)
                    .AppendToken("ON UPDATE")
                    .AppendToken(foreignKey.UpdateRule.GetSqlActionRule());
            }
            if (foreignKey.DeleteRule != ForeignKeyRule.None)
            {
                query
                    .AppendReadabilityFormating(column: 8, indent: true)
                    .AppendToken("ON DELETE")
                    .AppendToken(foreignKey.DeleteRule.GetSqlActionRule());
            }
            if (foreignKey.Deferrable.HasValue)
            {
                query
                    .AppendReadabilityFormating(column: 8, indent: true)
                    .AppendToken(foreignKey.Deferrable.Value ? "DEFERRABLE INITIALLY DEFERRED" : "NOT DEFERRABLE")
                ;
            }

            return query;
        }

        /// <summary>
        /// Delegates to the current thread's builder. Every table, column, index and constraint
        /// name in the generated SQL passes through here.
        /// </summary>
        public static string QuoteIdentifier(string unquotedIdentifier)
        {
            return CommandBuilder.QuoteIdentifier(unquotedIdentifier);
        }

        /// <summary>
        /// After the builder unquotes, Trim removes every leading and trailing double-quote
        /// character from the result.
        /// </summary>
        public static string UnquoteIdentifier(string quotedIdentifier)
        {
            return CommandBuilder.UnquoteIdentifier(quotedIdentifier).Trim('\"');
        }

        /// <summary>
        /// A null value maps to the unquoted SQL keyword NULL. Otherwise each single quote is
        /// doubled, which is how SQL escapes a quote inside a string literal, and the result is
        /// wrapped in single quotes.
        /// </summary>
        public static string QuoteLiteral(string unquotedLiteral)
        {
            if (unquotedLiteral == null)
                return "NULL";

            return "'" + unquotedLiteral.Replace("'", "''") + "'";
        }

        /// <summary>
        /// Uses plain Append and adds nothing before the opening parenthesis, so a size such as
        /// (50) follows the type token directly.
        /// </summary>
        private static StringBuilder AppendParenthetisedExpression(this StringBuilder query, string expression)
        {
            if (query == null)
                throw new ArgumentNullException(nameof(query));

            query.Append('(').Append(expression).Append(')');
            return query;
        }

    }
}
