/*
 * Builds Access SQL text for reading a table described by an ITableSchema: a SELECT listing each
 * column, a SELECT *, and a row count. Every table and column name goes through QuoteIdentifier,
 * which relies on a per-thread OleDbCommandBuilder set to wrap names in square brackets.
 * UnquoteIdentifier reverses that with the same builder.
 */
using AS.Tools.Database.Share.Schemas;
using System;
using System.Text;
using System.Data.OleDb;
using AS.Tools.Database.Common;

namespace AS.Tools.Database.MicrosoftAccess
{
    public static class QueryBuilder
    {
        /// <summary>
        /// ThreadStatic gives each thread its own builder. The inline null initializer runs only
        /// once, so on other threads the field still starts as null, and the getter below creates
        /// that thread's instance lazily.
        /// </summary>
        [ThreadStatic]
        private static OleDbCommandBuilder m_cmdBuilder = null;

        private static OleDbCommandBuilder CommandBuilder
        {
            get
            {
                if (m_cmdBuilder == null)
                {
                    // create the command builder
                    m_cmdBuilder = new OleDbCommandBuilder()
                    {
                        QuotePrefix = "[",
                        QuoteSuffix = "]",
                    };
                }

                return m_cmdBuilder;
            }
        }

        public static string GenerateSelectTableQuery(ITableSchema schema)
        {
            if (schema == null)
                throw new ArgumentNullException("schema");

            var sb = new StringBuilder();
            sb.AppendToken("SELECT");

            // The flag makes the first column follow SELECT after a token separator only, so
            // separators and the readability formatting go between columns and never before the
            // first.
            var first = true;
            foreach (var column in schema.Columns)
            {
                if (first)
                {
                    sb.AppendTokenSeperator()
                        .AppendToken(QuoteIdentifier(column.Name));
                    first = false;
                }
                else
                {
                    sb.AppendStatementSeperator().AppendReadabilityFormating(7, true)
                        .AppendToken(QuoteIdentifier(column.Name));
                }
            }

            sb.AppendReadabilityFormating(0, true)
                .AppendToken("FROM").AppendToken(QuoteIdentifier(schema.Name));

            return sb.ToString();
        }

        public static string GenerateSelectAllTableQuery(ITableSchema schema)
        {
            if (schema == null)
                throw new ArgumentNullException("schema");

            var sb = new StringBuilder();
            sb.AppendToken("SELECT").AppendToken("*")
                .AppendReadabilityFormating(0, true)
                .AppendToken("FROM").AppendToken(QuoteIdentifier(schema.Name));

            return sb.ToString();
        }

        public static string GenerateCountTableRowsQuery(ITableSchema schema)
        {
            if (schema == null)
                throw new ArgumentNullException("schema");

            var sb = new StringBuilder();
            // COUNT(*) is passed as one token and needs no quoting; only the table name is
            // bracketed.
            sb.AppendToken("SELECT COUNT(*)")
                .AppendToken("FROM").AppendToken(QuoteIdentifier(schema.Name));

            return sb.ToString();
        }

        /// <summary>
        /// For example, Order Details becomes [Order Details]; any escaping of embedded brackets
        /// follows OleDbCommandBuilder's own rules.
        /// </summary>
        public static string QuoteIdentifier(string unquotedIdentifier)
        { return CommandBuilder.QuoteIdentifier(unquotedIdentifier); }

        public static string UnquoteIdentifier(string quotedIdentifier)
        { return CommandBuilder.UnquoteIdentifier(quotedIdentifier); }
    }
}
