// Stand-in for the Microsoft Access database engine (ACE OLE DB provider, Windows only).
// The file named by DATA SOURCE is an SQLite file whose tables use Access's DDL type names
// (COUNTER, TEXT(n), MEMO, BYTE, SHORT, LONG, SINGLE, DOUBLE, CURRENCY, DATETIME, YESNO, GUID, DECIMAL, LONGBINARY);
// the schema calls answer as the ACE provider does. An Access database password is not checked.
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SQLite;
using System.Linq;

namespace System.Data.OleDb
{
    public sealed class OleDbConnection : DbConnection
    {
        private const string kAccessPrimaryKeyName = "PrimaryKey";

        // OLE DB type codes (DBTYPE_*) that the ACE provider reports for each Access type
        private static readonly Dictionary<string, int> kAccessTypeCodes = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase)
        {
            { "COUNTER", 3 }, { "LONG", 3 }, { "SHORT", 2 }, { "BYTE", 17 }, { "SINGLE", 4 }, { "DOUBLE", 5 },
            { "CURRENCY", 6 }, { "DATETIME", 7 }, { "YESNO", 11 }, { "GUID", 72 }, { "LONGBINARY", 128 },
            { "TEXT", 130 }, { "MEMO", 130 }, { "DECIMAL", 131 }
        };

        private readonly SQLiteConnection m_connection = new SQLiteConnection();

        public OleDbConnection(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public override string ConnectionString { get; set; }

        public override string DataSource
        {
            get
            {
                foreach (string part in (ConnectionString ?? string.Empty).Split(';'))
                {
                    int separator = part.IndexOf('=');
                    if (separator > 0 && string.Equals(part.Substring(0, separator).Trim(), "DATA SOURCE", StringComparison.OrdinalIgnoreCase))
                        return part.Substring(separator + 1).Trim();
                }
                return string.Empty;
            }
        }

        public override string Database => string.Empty;

        public override string ServerVersion => m_connection.ServerVersion;

        public override ConnectionState State => m_connection.State;

        public override void Open()
        {
            // Only DATA SOURCE is read from the connection string, and FailIfMissing makes a
            // missing file throw. Provider and the other keywords are ignored here, whereas the
            // real class rejects a connection string that has no Provider.
            m_connection.ConnectionString = "Data Source=" + DataSource + ";Version=3;FailIfMissing=True;";
            m_connection.Open();
        }

        public override void Close() => m_connection.Close();

        public override void ChangeDatabase(string databaseName) => throw new NotSupportedException();

        /// <summary>
        /// BeginTransaction always throws NotSupportedException here, whereas the real class starts
        /// a transaction through the provider.
        /// </summary>
        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) => throw new NotSupportedException();

        protected override DbCommand CreateDbCommand() => CreateCommand().Command;

        public new OleDbCommand CreateCommand() => new OleDbCommand(m_connection.CreateCommand());

        public static void ReleaseObjectPool() => SQLiteConnection.ClearAllPools();

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                m_connection.Dispose();
            base.Dispose(disposing);
        }

        #region Schemas

        public override DataTable GetSchema(string collectionName) => GetSchema(collectionName, null);

        /// <summary>
        /// "Tables" (catalog, schema, table, type), "Columns" (catalog, schema, table, column) and "Indexes" (restrictions ignored, as Access does).
        /// </summary>
        public override DataTable GetSchema(string collectionName, string[] restrictionValues)
        {
            string[] restrictions = restrictionValues ?? new string[0];
            switch (collectionName)
            {
                case "Tables":
                    return GetTablesSchema(Restriction(restrictions, 2), Restriction(restrictions, 3));
                case "Columns":
                    return GetColumnsSchema(Restriction(restrictions, 2), Restriction(restrictions, 3));
                case "Indexes":
                    return GetIndexesSchema();
                default:
                    // Only the three collections above are served. MetaDataCollections, DataTypes,
                    // Procedures, Views and the other collections throw here, whereas the real
                    // class returns them.
                    throw new NotSupportedException("Schema collection '" + collectionName + "' is not supported");
            }
        }

        /// <summary>
        /// Primary_Keys (catalog, schema, table) and Foreign_Keys (pk catalog, pk schema, pk table, fk catalog, fk schema, fk table).
        /// </summary>
        public DataTable GetOleDbSchemaTable(Guid schema, object[] restrictions)
        {
            object[] values = restrictions ?? new object[0];
            if (schema == OleDbSchemaGuid.Primary_Keys)
                return GetPrimaryKeysSchema(Restriction(values, 2));
            if (schema == OleDbSchemaGuid.Foreign_Keys)
                return GetForeignKeysSchema(Restriction(values, 2), Restriction(values, 5));

            // Only these two rowsets are served. Any other OleDbSchemaGuid throws here, whereas
            // the real class asks the provider for it.
            throw new NotSupportedException("Schema rowset " + schema + " is not supported");
        }

        private DataTable GetTablesSchema(string tableName, string tableType)
        {
            DataTable schema = CreateSchemaTable("Tables", "TABLE_CATALOG", "TABLE_SCHEMA", "TABLE_NAME", "TABLE_TYPE");
            foreach (object[] row in Query("SELECT name, upper(type) FROM sqlite_master WHERE type IN ('table', 'view') AND name NOT LIKE 'sqlite!_%' ESCAPE '!' ORDER BY name"))
            {
                if (Matches(tableName, row[0]) && Matches(tableType, row[1]))
                    schema.Rows.Add(DBNull.Value, DBNull.Value, row[0], row[1]);
            }
            return Accepted(schema);
        }

        private DataTable GetColumnsSchema(string tableName, string columnName)
        {
            // This table has only these columns. The real provider's Columns rowset also has
            // COLUMN_GUID, COLUMN_PROPID, COLUMN_FLAGS, TYPE_GUID and the character set, collation
            // and domain columns, which are absent here.
            DataTable schema = CreateSchemaTable("Columns", "TABLE_CATALOG", "TABLE_SCHEMA", "TABLE_NAME", "COLUMN_NAME", "ORDINAL_POSITION",
                "COLUMN_HASDEFAULT", "COLUMN_DEFAULT", "IS_NULLABLE", "DATA_TYPE", "CHARACTER_MAXIMUM_LENGTH", "CHARACTER_OCTET_LENGTH",
                "NUMERIC_PRECISION", "NUMERIC_SCALE", "DATETIME_PRECISION", "DESCRIPTION");
            foreach (string table in GetTableNames(tableName))
            {
                // cid, name, type, notnull, dflt_value, pk
                foreach (object[] column in Pragma("table_info", table).Where(c => Matches(columnName, c[1])))
                {
                    string declaredType = Convert.ToString(column[2]);
                    string baseType = GetBaseTypeName(declaredType);
                    if (!kAccessTypeCodes.TryGetValue(baseType, out int typeCode))
                        throw new NotSupportedException("Column '" + table + "." + column[1] + "' has the type '" + declaredType + "', which is not an Access type");

                    long[] arguments = GetTypeArguments(declaredType);
                    object maxLength = DBNull.Value, octetLength = DBNull.Value, precision = DBNull.Value, scale = DBNull.Value;
                    if (string.Equals(baseType, "TEXT", StringComparison.OrdinalIgnoreCase))
                    {
                        long length = arguments.Length > 0 ? arguments[0] : 255;
                        maxLength = length;
                        octetLength = 2 * length;
                    }
                    else if (typeCode == 130 || typeCode == 128)
                    {
                        maxLength = 0L;
                        octetLength = 0L;
                    }
                    else if (typeCode == 131)
                    {
                        precision = arguments.Length > 0 ? (int)arguments[0] : 18;
                        scale = arguments.Length > 1 ? (short)arguments[1] : (short)0;
                    }

                    bool isKey = Convert.ToInt64(column[5]) > 0;
                    schema.Rows.Add(DBNull.Value, DBNull.Value, table, column[1], Convert.ToInt64(column[0]) + 1,
                        column[4] != DBNull.Value, column[4], Convert.ToInt64(column[3]) == 0 && !isKey, typeCode,
                        maxLength, octetLength, precision, scale, DBNull.Value, DBNull.Value);
                }
            }
            return Accepted(schema);
        }

        private DataTable GetIndexesSchema()
        {
            DataTable schema = CreateSchemaTable("Indexes", "TABLE_CATALOG", "TABLE_SCHEMA", "TABLE_NAME", "INDEX_NAME",
                "PRIMARY_KEY", "UNIQUE", "ORDINAL_POSITION", "COLUMN_NAME");
            foreach (string table in GetTableNames(null))
            {
                foreach (object[] key in GetPrimaryKeyColumns(table))
                    schema.Rows.Add(DBNull.Value, DBNull.Value, table, kAccessPrimaryKeyName, true, true, key[5], key[1]);

                // seq, name, unique, origin, partial
                foreach (object[] index in Pragma("index_list", table).Where(i => !Equals(i[3], "pk")))
                {
                    // seqno, cid, name
                    foreach (object[] column in Pragma("index_info", Convert.ToString(index[1])))
                        schema.Rows.Add(DBNull.Value, DBNull.Value, table, index[1], false, Convert.ToInt64(index[2]) != 0, Convert.ToInt64(column[0]) + 1, column[2]);
                }
            }
            return Accepted(schema);
        }

        private DataTable GetPrimaryKeysSchema(string tableName)
        {
            DataTable schema = CreateSchemaTable("Primary_Keys", "TABLE_CATALOG", "TABLE_SCHEMA", "TABLE_NAME", "COLUMN_NAME", "ORDINAL", "PK_NAME");
            foreach (string table in GetTableNames(tableName))
            {
                foreach (object[] key in GetPrimaryKeyColumns(table))
                    schema.Rows.Add(DBNull.Value, DBNull.Value, table, key[1], key[5], kAccessPrimaryKeyName);
            }
            return Accepted(schema);
        }

        private DataTable GetForeignKeysSchema(string primaryKeyTableName, string foreignKeyTableName)
        {
            // Unlike the real rowset, this table has no catalog, schema, column GUID or property
            // id columns for either side of the relationship, so code that reads them by name
            // fails here.
            DataTable schema = CreateSchemaTable("Foreign_Keys", "PK_TABLE_NAME", "PK_COLUMN_NAME", "FK_TABLE_NAME", "FK_COLUMN_NAME",
                "ORDINAL", "UPDATE_RULE", "DELETE_RULE", "PK_NAME", "FK_NAME", "DEFERRABILITY");
            List<string> tables = GetTableNames(null).ToList();
            foreach (string table in tables.Where(t => Matches(foreignKeyTableName, t)))
            {
                // id, seq, table, from, to, on_update, on_delete, match
                var relationships = Pragma("foreign_key_list", table).GroupBy(fk => Convert.ToInt64(fk[0])).OrderBy(r => r.Key);
                var namesInUse = new List<string>();
                foreach (var relationship in relationships)
                {
                    string referencedTable = tables.FirstOrDefault(t => Matches(Convert.ToString(relationship.First()[2]), t)) ?? Convert.ToString(relationship.First()[2]);
                    if (!Matches(primaryKeyTableName, referencedTable))
                        continue;

                    // Access names a relationship after its two tables
                    string name = referencedTable + table;
                    for (int n = 1; namesInUse.Contains(name, StringComparer.OrdinalIgnoreCase); n++)
                        name = referencedTable + table + n;
                    namesInUse.Add(name);

                    List<object[]> referencedKey = GetPrimaryKeyColumns(referencedTable).ToList();
                    foreach (object[] column in relationship.OrderBy(c => Convert.ToInt64(c[1])))
                    {
                        int ordinal = (int)Convert.ToInt64(column[1]);
                        object referencedColumn = column[4] != DBNull.Value ? column[4] : referencedKey[ordinal][1];
                        schema.Rows.Add(referencedTable, referencedColumn, table, column[3], ordinal + 1,
                            column[5], column[6], kAccessPrimaryKeyName, name, (short)3 /* DBPROPVAL_DF_NOT_DEFERRABLE */);
                    }
                }
            }
            return Accepted(schema);
        }

        private IEnumerable<string> GetTableNames(string tableName)
        {
            return GetTablesSchema(tableName, "TABLE").Rows.Cast<DataRow>().Select(r => (string)r["TABLE_NAME"]);
        }

        // The rows of table_info that belong to the primary key, in key order
        private IEnumerable<object[]> GetPrimaryKeyColumns(string table)
        {
            return Pragma("table_info", table).Where(c => Convert.ToInt64(c[5]) > 0).OrderBy(c => Convert.ToInt64(c[5]));
        }

        private List<object[]> Pragma(string pragma, string argument)
        {
            return Query("PRAGMA " + pragma + "(\"" + argument.Replace("\"", "\"\"") + "\")");
        }

        private List<object[]> Query(string commandText)
        {
            if (m_connection.State != ConnectionState.Open)
                throw new InvalidOperationException("The connection is not open");

            var rows = new List<object[]>();
            using (SQLiteCommand command = m_connection.CreateCommand())
            {
                command.CommandText = commandText;
                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var values = new object[reader.FieldCount];
                        reader.GetValues(values);
                        rows.Add(values);
                    }
                }
            }
            return rows;
        }

        private static DataTable CreateSchemaTable(string name, params string[] columns)
        {
            var table = new DataTable(name);
            foreach (string column in columns)
                table.Columns.Add(column, typeof(object));
            return table;
        }

        private static DataTable Accepted(DataTable schema)
        {
            schema.AcceptChanges();
            return schema;
        }

        private static string Restriction(string[] restrictions, int index) => index < restrictions.Length ? restrictions[index] : null;

        private static string Restriction(object[] restrictions, int index) => index < restrictions.Length ? restrictions[index] as string : null;

        private static bool Matches(string restriction, object value) => restriction == null || string.Equals(restriction, Convert.ToString(value), StringComparison.OrdinalIgnoreCase);

        internal static string GetBaseTypeName(string declaredType)
        {
            string type = declaredType ?? string.Empty;
            int parenthesis = type.IndexOf('(');
            return (parenthesis >= 0 ? type.Substring(0, parenthesis) : type).Trim();
        }

        private static long[] GetTypeArguments(string declaredType)
        {
            int start = declaredType.IndexOf('('), end = declaredType.LastIndexOf(')');
            if (start < 0 || end < start)
                return new long[0];
            return declaredType.Substring(start + 1, end - start - 1).Split(',').Select(a => long.Parse(a.Trim())).ToArray();
        }

        #endregion
    }
}
