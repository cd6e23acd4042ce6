/*
 * Enumerates tables, reports a count and looks tables up by name, but has no positional indexer.
 */
namespace AS.Tools.Database.Share.Schemas {
    using System;
    using System.Collections.Generic;

    public interface ITableCollection : IEnumerable<ITableSchema> {
        Int32 Count { get; }
        ITableSchema this[string tableName] { get; }
    }
}
