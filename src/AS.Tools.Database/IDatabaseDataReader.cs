/*
 * Reads a database's tables one at a time. After Open, a table can be checked or counted, then
 * read through its own reader.
 */
namespace AS.Tools.Database {
    using System;
    using Share.Schemas;

    public interface IDatabaseDataReader : IDisposable {
        void Open();
        void Close();
        int GetRowCount(ITableSchema tableSchema);
        bool Contains(ITableSchema tableSchema);
        ITableDataReader GetTableReader(ITableSchema tableSchema);
    }
}
