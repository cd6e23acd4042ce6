// Stand-in for the Microsoft Access database engine (ACE OLE DB provider, Windows only): reads the rows of a command.
using System.Data.SQLite;

namespace System.Data.OleDb
{
    public sealed class OleDbDataReader : IDisposable
    {
        private readonly SQLiteDataReader m_reader;

        internal OleDbDataReader(SQLiteDataReader reader)
        {
            m_reader = reader ?? throw new ArgumentNullException(nameof(reader));
        }

        public int FieldCount => m_reader.FieldCount;

        /// <summary>
        /// The value of a column, as the CLR type that the ACE provider gives for its Access type.
        /// </summary>
        public object this[string name]
        {
            get
            {
                object value = m_reader[name];
                if (value == DBNull.Value)
                    return value;

                switch (OleDbConnection.GetBaseTypeName(m_reader.GetDataTypeName(m_reader.GetOrdinal(name))).ToUpperInvariant())
                {
                    case "COUNTER":
                    case "LONG":
                        return Convert.ToInt32(value);
                    case "SHORT":
                        return Convert.ToInt16(value);
                    case "BYTE":
                        return Convert.ToByte(value);
                    default:
                        return value;
                }
            }
        }

        public string GetName(int ordinal) => m_reader.GetName(ordinal);

        public bool Read() => m_reader.Read();

        public void Dispose() => m_reader.Dispose();
    }
}
