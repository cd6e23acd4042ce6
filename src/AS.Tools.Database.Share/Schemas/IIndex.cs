/*
 * Describes one index by name, owning table and column names, and flags whether it is a primary
 * key, unique or composite.
 */
namespace AS.Tools.Database.Share.Schemas {
    using System;
    using System.Collections.Generic;

    public interface IIndex : IEquatable<IIndex> {
        string Name { get; }
        bool IsPrimaryKey { get; }
        bool IsUnique { get; }
        bool IsComposite { get; }
        IEnumerable<string> ColumnNames { get; }
        ITableSchema Table { get; }
        string TableName { get; }
    }
}
