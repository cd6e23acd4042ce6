// Stand-in for the Microsoft Access database engine (ACE OLE DB provider, Windows only): a command run on the SQLite file.
using System.Data.SQLite;

namespace System.Data.OleDb
{
    public sealed class OleDbCommand : IDisposable
    {
        internal SQLiteCommand Command { get; }

        internal OleDbCommand(SQLiteCommand command)
        {
            Command = command ?? throw new ArgumentNullException(nameof(command));
        }

        public string CommandText
        {
            get => Command.CommandText;
            set => Command.CommandText = value;
        }

        public object ExecuteScalar() => Command.ExecuteScalar();

        public OleDbDataReader ExecuteReader() => new OleDbDataReader(Command.ExecuteReader());

        public void Dispose() => Command.Dispose();
    }
}
