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

        public object this[string name] => m_reader[name];

        public string GetName(int ordinal) => m_reader.GetName(ordinal);

        public bool Read() => m_reader.Read();

        public void Dispose() => m_reader.Dispose();
    }
}
