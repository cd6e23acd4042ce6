/*
 * StringBuilder extensions that join SQL fragments with single spaces and commas without doubling
 * separators. Each helper looks at the character already at the end of the builder before it
 * appends anything, so callers can chain them without tracking what came last.
 */
using System;
using System.Text;

namespace AS.Tools.Database.Common
{
    static class QueryBuilderUtil
    {
        public static StringBuilder AppendToken(this StringBuilder query, string token)
        {
            if (query == null)
            {
                throw new ArgumentNullException("query");
            }

            query
                .AppendTokenSeperator()
                .Append(token);

            return query;
        }

        public static StringBuilder AppendStatementSeperator(this StringBuilder query)
        {
            if (query == null)
            {
                throw new ArgumentNullException("query");
            }

            // Trailing whitespace is skipped. For example, "(a INT" becomes "(a INT, ", while text
            // ending in "(" or "," gets nothing added, and an empty or all-whitespace builder
            // stays as it is.
            char? lastChar = query.GetLastNonWhitespaceChar();
            if (lastChar.HasValue && lastChar != '(' && lastChar != ',')
            {
                query.Append(',').AppendTokenSeperator();
            }

            return query;
        }

        public static StringBuilder AppendTokenSeperator(this StringBuilder query)
        {
            if (query == null)
            {
                throw new ArgumentNullException("query");
            }

            // An empty builder gets no leading space, and existing whitespace of any kind,
            // including a newline, is not doubled.
            if (query.Length > 0)
            {
                char lastCharToken = query[query.Length - 1];
                if (!Char.IsWhiteSpace(lastCharToken))
                {
                    query.Append(' ');
                }
            }

            return query;
        }

        public static StringBuilder AppendReadabilityFormating(this StringBuilder query, int column, bool indent)
        {
            if (query == null)
            {
                throw new ArgumentNullException("query");
            }

            if (indent)
            {
                // With indent set, a new line and then column spaces are added; for example,
                // column 4 starts the next token after four spaces.
                query.Append(Environment.NewLine).Append(' ', column);
            }
            else
            {
                query.AppendTokenSeperator();
            }

            return query;
        }

        private static char? GetLastNonWhitespaceChar(this StringBuilder query)
        {
            if (query == null)
            {
                throw new ArgumentNullException("query");
            }

            // Scans from the end and returns null for an empty or all-whitespace builder.
            for (int index = query.Length - 1; index >= 0; index--)
            {
                char c = query[index];
                if (!Char.IsWhiteSpace(c))
                {
                    return c;
                }
            }

            return null;
        }
    }
}
