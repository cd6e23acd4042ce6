/*
 * Gives access to columns by position, by name and through enumeration, and reports their count.
 */
namespace AS.Tools.Database.Share.Schemas {
    using System;
    using System.Collections.Generic;

    public interface IColumnCollection : IEnumerable<IColumnSchema> {
        IColumnSchema this[int index] { get; }
        IColumnSchema this[string columnName] { get; }
        Int32 Count { get; }
    }
}
