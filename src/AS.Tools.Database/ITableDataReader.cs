/*
 * Reads one table row by row, with values looked up by column schema.
 */
namespace AS.Tools.Database {
    using System;
    using Share.Schemas;

    public interface ITableDataReader : IDisposable {
        String TableName { get; }
        bool Read();
        bool Contains(IColumnSchema columnSchema);
        object this[IColumnSchema columnSchema] { get; }
    }
}
