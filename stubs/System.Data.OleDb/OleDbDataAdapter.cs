// Stand-in for the Microsoft Access database engine (ACE OLE DB provider, Windows only): fills a DataTable from a command.
using System.Data.SQLite;

namespace System.Data.OleDb
{
    public sealed class OleDbDataAdapter
    {
        private readonly OleDbCommand m_selectCommand;

        public OleDbDataAdapter(OleDbCommand selectCommand)
        {
            m_selectCommand = selectCommand ?? throw new ArgumentNullException(nameof(selectCommand));
        }

        public int Fill(DataTable dataTable)
        {
            return new SQLiteDataAdapter(m_selectCommand.Command).Fill(dataTable);
        }

        public DataTable FillSchema(DataTable dataTable, SchemaType schemaType)
        {
            DataTable result = new SQLiteDataAdapter(m_selectCommand.Command).FillSchema(dataTable, schemaType);

            // An Access COUNTER column is an auto-increment column
            using (SQLiteDataReader reader = m_selectCommand.Command.ExecuteReader(CommandBehavior.SchemaOnly))
            {
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    if (string.Equals(OleDbConnection.GetBaseTypeName(reader.GetDataTypeName(i)), "COUNTER", StringComparison.OrdinalIgnoreCase))
                        result.Columns[reader.GetName(i)].AutoIncrement = true;
                }
            }

            return result;
        }
    }
}
