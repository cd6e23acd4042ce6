/*
 * Describes a primary key by its name, column names and owning table, and whether it is composite,
 * nullable or auto-incrementing.
 */
namespace AS.Tools.Database.Share.Schemas {
    using System;
    using System.Collections.Generic;

    public interface IPrimaryKey : IEquatable<IPrimaryKey>{
        string Name { get; }
        bool IsComposite { get; }
        bool IsNullable { get; }
        bool AutoIncrement { get; }
        IEnumerable<string> ColumnNames { get; }
        ITableSchema Table { get; }
        string TableName { get; }
    }

}
