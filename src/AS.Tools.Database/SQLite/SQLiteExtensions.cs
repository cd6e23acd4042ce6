/*
 * Translates DbDataType and ForeignKeyRule values into the SQL text used for SQLite schemas, and
 * sorts types and strings into categories for later query building. GetTypeAffinity works out a
 * type's storage affinity from the SQL name that GetSqlColumnType returns, so changing a name in
 * that mapping can change the affinity too. ColumnBuilder.MaxLength uses that affinity to decide
 * whether a length is stored in octets or in characters. The other helpers answer yes/no questions
 * about quoting, dates and Guids.
 */
using AS.Tools.Database.Share.Schemas;
using System;
using System.Linq;

namespace AS.Tools.Database.SQLite
{
    /// <summary>
    /// Extensions for sqlite database file
    /// </summary>
    public static class SQLiteExtensions
    {
        /// <summary>
        /// Converts a <see cref="DbDataType"/> to sql datatype
        /// </summary>
        public static string GetSqlColumnType(this DbDataType dbDataType)
        {
            // Several source types share one SQL name. For example, Byte and SByte both become
            // TINYINT, and Guid plus every string, text and multi-value text type become VARCHAR,
            // so the mapping cannot be reversed.
            switch (dbDataType)
            {
                case DbDataType.Bit:
                    return "BOOLEAN";

                case DbDataType.Byte:
                case DbDataType.SByte:
                    return "TINYINT";

                case DbDataType.Int16:
                case DbDataType.UInt16:
                    return "SMALLINT";

                case DbDataType.Int32:
                case DbDataType.UInt32:
                    return "INTEGER";

                case DbDataType.Int64:
                case DbDataType.UInt64:
                    return "BIGINT";

                case DbDataType.Float:
                    return "REAL";

                case DbDataType.Double:
                    return "DOUBLE";

                case DbDataType.Currency:
                case DbDataType.Decimal:
                    return "DECIMAL";

                case DbDataType.StringFixed:
                case DbDataType.StringFixedUnicode:
                    // The fixed-length string types map to NUMERIC, which GetTypeAffinity then
                    // classifies as Numeric rather than Text.
                    return "NUMERIC";

                case DbDataType.StringAnsi:
                case DbDataType.StringUnicode:
                case DbDataType.Guid:
                case DbDataType.TextAnsi:
                case DbDataType.TextUnicode:
                case DbDataType.AttachementName:
                case DbDataType.MultiValueAnsi:
                case DbDataType.MultiValueUnicode:
                    return "VARCHAR";

                case DbDataType.DateTime:
                case DbDataType.OleDateTime:
                    return "DATETIME";

                case DbDataType.Date:
                case DbDataType.Timestamp:
                    return "DATE";

                case DbDataType.Time:
                    return "TIME";

                case DbDataType.Binary:
                case DbDataType.AttachementContent:
                case DbDataType.MultiValueContentData:
                    return "BLOB";

                // Any other value throws. GetTypeAffinity and IsGuidPotentialColumn call this
                // method, so they throw the same exception.
                default:
                    throw new NotSupportedException((String.Format("Unsupported datatype '{0}'", dbDataType)));
            }
        }

        /// <summary>
        /// Returns the keyword text of an SQL foreign key action, as written after ON DELETE or ON
        /// UPDATE. Any other rule value throws NotSupportedException.
        /// </summary>
        internal static string GetSqlActionRule(this ForeignKeyRule rule)
        {
            switch (rule)
            {
                case ForeignKeyRule.NoAction:
                    return "NO ACTION";

                case ForeignKeyRule.Restrict:
                    return "RESTRICT";

                case ForeignKeyRule.SetNull:
                    return "SET NULL";

                case ForeignKeyRule.SetDefault:
                    return "SET DEFAULT";

                case ForeignKeyRule.Cascade:
                    return "CASCADE";

                default:
                    throw new NotSupportedException((String.Format("Unsupported rule '{0}'", rule)));
            }
        }

        /// <summary>
        /// Checks if data type is a literaltype (eg. is enclosed with single quote)
        /// </summary>
        public static bool IsLiteralType(this DbDataType dbDataType)
        {
            {
                // The types listed here are written as quoted literals, including the binary types
                // and every date and time type. Numeric types, Bit, Currency, Decimal and the
                // fixed-length string types fall through to false. Unlike GetSqlColumnType, this
                // never throws for an unlisted value.
                switch (dbDataType)
                {
                    case DbDataType.StringAnsi:
                    case DbDataType.StringUnicode:
                    case DbDataType.Guid:
                    case DbDataType.Time:
                    case DbDataType.TextAnsi:
                    case DbDataType.TextUnicode:
                    case DbDataType.MultiValueAnsi:
                    case DbDataType.MultiValueUnicode:
                    case DbDataType.AttachementName:
                    case DbDataType.Date:
                    case DbDataType.DateTime:
                    case DbDataType.OleDateTime:
                    case DbDataType.Timestamp:
                    case DbDataType.Binary:
                    case DbDataType.AttachementContent:
                    case DbDataType.MultiValueContentData:
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Checks if the type is a datetime type
        /// </summary>
        public static bool IsDateTimeType(this DbDataType dbDataType)
        {
            switch (dbDataType)
            {
                case DbDataType.Date:
                case DbDataType.DateTime:
                case DbDataType.OleDateTime:
                case DbDataType.Time:
                case DbDataType.Timestamp:
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Gets the type affinity from a sql type
        /// </summary>
        internal static DataTypeAffinity GetTypeAffinity(this DbDataType dbDataType)
        {
            // An unsupported type throws here, through GetSqlColumnType, before any affinity is
            // chosen.
            string sqlType = GetSqlColumnType(dbDataType);

            // The checks run in SQLite's affinity order with INT first, so TINYINT, SMALLINT,
            // INTEGER and BIGINT all give Integer before any later substring is tested.
            if (sqlType.Contains("INT"))
            {
                return DataTypeAffinity.Integer;
            }
            
            // Of the mapped names, only VARCHAR matches here.
            if (sqlType.Contains("CHAR")
                        || sqlType.Contains("CLOB")
                        || sqlType.Contains("TEXT"))
            {
                return DataTypeAffinity.Text;
            }
            
            if (sqlType.Contains("BLOB"))
            {
                return DataTypeAffinity.Blob;
            }
            
            if (sqlType.Contains("REAL")
                        || sqlType.Contains("FLOA")
                        || sqlType.Contains("DOUB"))
            {
                return DataTypeAffinity.Real;
            }
            
            // Everything else falls to Numeric: BOOLEAN, DECIMAL, NUMERIC, DATETIME, DATE and
            // TIME.
            return DataTypeAffinity.Numeric;
        }

        /// <summary>
        /// Checks if the column is a potential guid column. Returns true if the column data type is <see cref="DbDataType.Guid"/> or the sql datatype is VARCHAR
        /// </summary>
        public static bool IsGuidPotentialColumn(this IColumnSchema schema)
        {
            if (schema == null)
            {
                throw new ArgumentNullException("schema");
            }

            // access datatype = 72 = guid
            if (schema.DataType == DbDataType.Guid)
                return true;

            // for update, sqlite = VARCHAR(38)
            if (GetSqlColumnType(schema.DataType) == "VARCHAR")
                return true;

            // Only types whose SQL name is not VARCHAR get here, such as Int32 or Binary. The
            // VARCHAR test above also accepts every string, text, attachment-name and multi-value
            // text type, and an unsupported type throws there instead.
            return false;
        }

        /// <summary>
        /// Checks if the string value contains a valid guid string
        /// </summary>
        public static bool IsGuidString(this string value)
        {
            // Null, empty and whitespace-only values are rejected first. Other values are not
            // trimmed, so surrounding spaces change the length and fail every format below.
            if (String.IsNullOrWhiteSpace(value))
                return false;

            // 32 digit format
            if (value.Length == 32)
            {
                // Length 32 is the bare-digit form, as produced by Guid.ToString("N"), and every
                // character must be a hex digit.
                return value.All((c) => IsHexCharacter(c));
            }
            // 36 digit format
            else if (value.Length == 36)
            {
                for (int i = 0; i < value.Length; i++)
                {
                    char c = value[i];

                    // The 36-character hyphenated form ("D") has hyphens at indices 8, 13, 18 and
                    // 23, which gives groups of 8-4-4-4-12 digits.
                    if (i == 8 || i == 13 || i == 18 || i == 23)
                    {
                        if (c != '-')
                            return false;
                    }
                    else if (!IsHexCharacter(c))
                    {
                        return false;
                    }
                }
                return true;
            }
            // 38 digit format
            else if (value.Length == 38)
            {
                for (int i = 0; i < value.Length; i++)
                {
                    char c = value[i];

                    // The 38-character form wraps the hyphenated form in braces or parentheses.
                    // Each end is checked on its own, so a value that opens with '{' and closes
                    // with ')' also passes.
                    if (i == 0)
                    {
                        if (c != '{' && c != '(')
                            return false;
                    }
                    else if (i == 37)
                    {
                        if (c != '}' && c != ')')
                            return false;
                    }
                    else if (i == 9 || i == 14 || i == 19 || i == 24)
                    {
                        // The hyphen positions are one higher than in the 36-character form
                        // because of the opening bracket.
                        if (c != '-')
                            return false;
                    }
                    else if (!IsHexCharacter(c))
                    {
                        return false;
                    }
                }
                return true;
            }
            // 68 digit format
            else if (value.Length == 68)
            {
                // The 68-character form ("X") looks like
                // {0x00000000,0x0000,0x0000,{0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00}}. It has
                // opening braces at 0 and 26, two closing braces at the end, and commas and an x
                // at the listed indices.
                for (int i = 0; i < value.Length; i++)
                {
                    char c = value[i];

                    if (i == 0 || i == 26)
                    {
                        if (c != '{')
                            return false;
                    }
                    else if (i == 66 || i == 67)
                    {
                        if (c != '}')
                            return false;
                    }
                    else if (i == 11 || i == 18 || i == 25 || i == 31 || i == 36 || i == 41 || i == 46 || i == 51 || i == 56 || i == 61)
                    {
                        if (c != ',')
                            return false;
                    }
                    else if (i == 2 || i == 13 || i == 20 || i == 28 || i == 33 || i == 38 || i == 43 || i == 48 || i == 53 || i == 58 || i == 63)
                    {
                        if (c != 'x' && c != 'X')
                            return false;
                    }
                    else if (!IsHexCharacter(c))
                    {
                        // Every other position, including the one just before each x, only has to
                        // be a hex digit.
                        return false;
                    }
                }
                return true;
            }

            // Any other length, such as a 37-character value, is not a recognized Guid form.
            return false;
        }

        /// <summary>
        /// Checkis if the character is a hex character
        /// </summary>
        private static bool IsHexCharacter(char c)
        {
            // Only ASCII 0-9, a-f and A-F count, so other Unicode digits are rejected.
            return c == '0'
                || c == '1'
                || c == '2'
                || c == '3'
                || c == '4'
                || c == '5'
                || c == '6'
                || c == '7'
                || c == '8'
                || c == '9'
                || c == 'a'
                || c == 'b'
                || c == 'c'
                || c == 'd'
                || c == 'e'
                || c == 'f'
                || c == 'A'
                || c == 'B'
                || c == 'C'
                || c == 'D'
                || c == 'E'
                || c == 'F';
        }
    }
}
