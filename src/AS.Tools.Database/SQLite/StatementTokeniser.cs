/*
 * Splits SQL text into tokens and breaks a CREATE TABLE statement into its top-level column
 * definitions and table constraints. StatementTokeniser scans the text once. Quoted text and
 * bracketed identifiers stay whole tokens with their delimiters, each comma and parenthesis is its
 * own token, and whitespace only separates tokens. Its search methods tokenise the search text the
 * same way and match token runs case-insensitively. CreateTableStatementTokeniser uses these
 * searches and a parenthesis depth count to cut the body into items at top-level commas, then
 * sorts each item by its first token.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace AS.Tools.Database.SQLite {

    #region Classes

    internal class CreateTableStatementTokeniser {

        #region Fields

        /// <summary>
        /// Each entry holds the tokens of one comma-separated item, in statement order.
        /// </summary>
        private readonly List<StatementTokeniser> m_columnDefinitions = new List<StatementTokeniser>();
        private readonly List<StatementTokeniser> m_tableConstraints = new List<StatementTokeniser>();

        #endregion

        #region Constructors
        public CreateTableStatementTokeniser(string createTableStatement) {
            if (createTableStatement == null) {
                throw new ArgumentNullException("createTableStatement");
            }

            StatementTokeniser createTableStatementTokeniser = new StatementTokeniser(createTableStatement);
            // The first two tokens must be CREATE and TABLE in any case and spacing. "CREATE TEMP
            // TABLE" gives -1 and throws ArgumentException.
            if (createTableStatementTokeniser.IndexOf("CREATE TABLE") != 0) { 
                throw new ArgumentException("createTableStatement");
            }
            int columnDefinitionStartIndex = createTableStatementTokeniser.IndexOf("(");
            // The table name is the token just before the first "(", so "CREATE TABLE [T](" yields
            // "[T]" before QueryBuilder.UnquoteIdentifier. Without any "(" the index is -2 and the
            // read throws ArgumentOutOfRangeException.
            TableName = QueryBuilder.UnquoteIdentifier(createTableStatementTokeniser.Tokens[columnDefinitionStartIndex - 1]);

            int startIndex = columnDefinitionStartIndex + 1;
            while (startIndex < createTableStatementTokeniser.Tokens.Count) {
                int endIndex = startIndex;
                int depth = 0;
                // Walks forward to the end of one item. For CREATE TABLE T ( a INT , b NUMERIC (
                // 10 , 2 ) ), the first item ends at the comma at index 6, giving "a INT". The
                // second item nests at the "(" at 9, leaves the nesting at the ")" at 13, then
                // ends at the last ")" at 14, giving "b NUMERIC ( 10 , 2 )".
                while (endIndex < createTableStatementTokeniser.Tokens.Count) {
                    int separatorIndex = createTableStatementTokeniser.IndexOf(",", endIndex);
                    int openingParenthesisIndex = createTableStatementTokeniser.IndexOf("(", endIndex);
                    int closingParenthesisIndex = createTableStatementTokeniser.IndexOf(")", endIndex);
                    // A missing comma or ")" counts as the last token, so an unterminated body
                    // still ends.
                    if (separatorIndex == -1) {
                        separatorIndex = createTableStatementTokeniser.Tokens.Count - 1;
                    }
                    if (closingParenthesisIndex == -1) {
                        closingParenthesisIndex = createTableStatementTokeniser.Tokens.Count - 1;
                    }
                    // At depth 0, a "(" opens nesting only if it comes before the next comma.
                    // Inside nesting, any "(" before the next ")" nests further, and commas are
                    // ignored.
                    if (openingParenthesisIndex != -1 && (depth > 0 || openingParenthesisIndex < separatorIndex) && openingParenthesisIndex < closingParenthesisIndex) {
                        depth++;
                        endIndex = openingParenthesisIndex + 1;
                        continue;
                    } else if (depth > 0) {
                        depth--;
                        endIndex = closingParenthesisIndex + 1;
                        continue;
                    } else {
                        endIndex = Math.Min(separatorIndex, closingParenthesisIndex);
                        break;
                    }
                }
                string columnDefinitionHintWord = createTableStatementTokeniser.Tokens[startIndex];
                StatementTokeniser columnDefinition = new StatementTokeniser(createTableStatementTokeniser.Tokens.Skip(startIndex).Take(endIndex - startIndex));
                // Bracketed or quoted names keep their delimiters, so "[Check]" is a column while
                // a bare CHECK is a table constraint.
                if (new[] { "CONSTRAINT", "PRIMARY", "UNIQUE", "CHECK", "FOREIGN" }.Contains(columnDefinitionHintWord, StringComparer.InvariantCultureIgnoreCase)) {
                    m_tableConstraints.Add(columnDefinition);
                } else {
                    m_columnDefinitions.Add(columnDefinition);
                }
                // The column definitions end at the closing parenthesis: table options follow it
                if (createTableStatementTokeniser.Tokens[endIndex] == ")") {
                    break;
                }
                // Steps past the separating comma to the first token of the next item.
                startIndex = endIndex + 1;
            }
            ColumnDefinitions = m_columnDefinitions.AsReadOnly();
            TableConstraints = m_tableConstraints.AsReadOnly();
        }

        #endregion

        #region Properties
        public string TableName { get; }
        public IReadOnlyList<StatementTokeniser> ColumnDefinitions { get;  }
        public IReadOnlyList<StatementTokeniser> TableConstraints { get;  }

        #endregion


    }

    internal class StatementTokeniser {

        #region Fields
        private readonly List<string> m_tokens = new List<string>();

        #endregion

        #region Constructors

        public StatementTokeniser(string statement) {
            if (statement == null) {
                throw new ArgumentNullException("statement");
            }
            Tokens = m_tokens.AsReadOnly();
            // Quoted text and bracketed text are tracked separately; inside one, the other's
            // delimiters are ordinary characters.
            bool isQuotedText = false;
            char openingQuote = '\0';
            bool isBracketedText = false;
            StringBuilder item = new StringBuilder();
            foreach (char c in statement) {
                // Only the quote character that opened the text closes it, so 'a"b' stays one
                // token. The closing quote ends the token at once. 'it''s' therefore becomes 'it'
                // and 's', and text before an opening quote stays in the same token: abc'd' gives
                // abc'd'.
                if (c == '\'' || c == '"') {
                    if (!isBracketedText) {
                        if (isQuotedText && c == openingQuote) {
                            item.Append(c);
                            isQuotedText = false;
                            m_tokens.Add(item.ToString());
                            item.Clear();
                            continue;
                        } else if (!isQuotedText) {
                            isQuotedText = true;
                            openingQuote = c;
                        }
                    }
                } else if (!isQuotedText) {
                    // "[" ends any pending token, and the bracket itself is appended further down
                    // as the new token's first character.
                    if (c == '[') {
                        if (!isBracketedText) {
                            if (item.Length > 0) {
                                m_tokens.Add(item.ToString());
                                item.Clear();
                            }
                            isBracketedText = true;
                        }
                    } else if (c == ']') {
                        item.Append(c);
                        m_tokens.Add(item.ToString());
                        item.Clear();
                        isBracketedText = false;
                        continue;
                    }
                }

                if (isQuotedText || isBracketedText) {
                    item.Append(c);
                } else if (c == ',' || c == '(' || c == ')') {
                    if (item.Length > 0) {
                        m_tokens.Add(item.ToString());
                        item.Clear();
                    }
                    m_tokens.Add(c.ToString());
                } else if (char.IsWhiteSpace(c)) {
                    if (item.Length > 0) {
                        m_tokens.Add(item.ToString());
                        item.Clear();
                    }
                } else {
                    item.Append(c);
                }
            }
            // Pending text is flushed at the end, so an unterminated quote or bracket becomes one
            // final token.
            if (item.Length > 0) {
                m_tokens.Add(item.ToString());
            }
        }
        /// <summary>
        /// Wraps tokens that are already split, without tokenising them again;
        /// CreateTableStatementTokeniser uses this to build each item.
        /// </summary>
        public StatementTokeniser(IEnumerable<string> tokens) {
            if (tokens == null) {
                throw new ArgumentNullException("tokens");
            }
            this.m_tokens.AddRange(tokens);
            Tokens = m_tokens.AsReadOnly();
        }

        #endregion

        #region Properties
        public IReadOnlyList<string> Tokens { get; }

        #endregion

        #region Methods

        public bool Contains(string text) {
            if (text == null) {
                throw new ArgumentNullException("text");
            }
            return IndexOf(text) >= 0;
        }

        public int IndexOf(string text) {
            if (text == null) {
                throw new ArgumentNullException("text");
            }
            return IndexOf(text, 0);
        }

        /// <summary>
        /// Slides a window from startIndex and returns the first position where every search token
        /// matches case-insensitively. For example, "create table" is found at 0 in "CREATE TABLE T
        /// (". Empty search text returns startIndex unchanged, and a negative startIndex throws.
        /// </summary>
        public int IndexOf(string text, int startIndex) {
            if (text == null) {
                throw new ArgumentNullException("text");
            }
            StatementTokeniser textStatementTokeniser = new StatementTokeniser(text);
            if (Tokens.Count == 0 && textStatementTokeniser.Tokens.Count != 0) {
                return -1;
            }
            if (textStatementTokeniser.Tokens.Count == 0) {
                return startIndex;
            }
            for (int start = startIndex; start <= Tokens.Count - textStatementTokeniser.Tokens.Count; start++) {
                bool found = true;
                for (int offset = 0; offset < textStatementTokeniser.Tokens.Count; offset++) {
                    string str1 = Tokens[start + offset];
                    string str2 = textStatementTokeniser.Tokens[offset];
                    if (!string.Equals(str1, str2, StringComparison.InvariantCultureIgnoreCase)) {
                        found = false;
                        break;
                    }
                }
                if (found) {
                    return start;
                }
            }
            return -1;
        }

        public int LastIndexOf(string text) {
            if (text == null) {
                throw new ArgumentNullException("text");
            }
            return LastIndexOf(text, Tokens.Count);
        }

        /// <summary>
        /// stopIndex is an exclusive end: the match must lie wholly before it. With tokens a , b ,
        /// c, LastIndexOf(",") returns 3 and LastIndexOf(",", 3) returns 1. A stopIndex above
        /// Tokens.Count throws.
        /// </summary>
        public int LastIndexOf(string text, int stopIndex) {
            if (text == null) {
                throw new ArgumentNullException("text");
            }
            StatementTokeniser textStatementTokeniser = new StatementTokeniser(text);
            if (Tokens.Count == 0 && textStatementTokeniser.Tokens.Count != 0) {
                return -1;
            }
            if (textStatementTokeniser.Tokens.Count == 0) {
                return stopIndex;
            }
            for (int start = stopIndex; start >= textStatementTokeniser.Tokens.Count; start--) {
                bool found = true;
                for (int offset = textStatementTokeniser.Tokens.Count - 1; offset >= 0; offset--) {
                    string str1 = Tokens[start + offset - textStatementTokeniser.Tokens.Count];
                    string str2 = textStatementTokeniser.Tokens[offset];
                    if (!string.Equals(str1, str2, StringComparison.InvariantCultureIgnoreCase)) {
                        found = false;
                        break;
                    }
                }
                if (found) {
                    return start - textStatementTokeniser.Tokens.Count;
                }
            }
            return -1;
        }

        /// <summary>
        /// Tokens are joined with single spaces, so NUMERIC(10,2) comes back as "NUMERIC ( 10 , 2
        /// )" and the original spacing is lost.
        /// </summary>
        public override string ToString() {
            return string.Join(" ", Tokens);
        }

        #endregion

    }

    #endregion

}
