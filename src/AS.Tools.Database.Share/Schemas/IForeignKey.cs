/*
 * Describes one foreign key: its local columns and table, the referenced table and columns, its
 * update and delete rules, and an optional Deferrable flag.
 */
namespace AS.Tools.Database.Share.Schemas {
    using System;
    using System.Collections.Generic;

    public interface IForeignKey : IEquatable<IForeignKey>{
        string Name { get; }
        bool IsComposite { get; }
        IEnumerable<string> ColumnNames { get; }
        ITableSchema Table { get; }
        string TableName { get; }
        string ReferencedTableName { get; }
        IEnumerable<string> ReferencedColumnNames { get; }
        ForeignKeyRule UpdateRule { get; }
        ForeignKeyRule DeleteRule { get; }
        Nullable<bool> Deferrable { get; }
    }
}
