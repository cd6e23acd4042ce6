/*
 * Describes one table by name and gathers its columns, primary keys, foreign keys and indexes as
 * collections.
 */
namespace AS.Tools.Database.Share.Schemas {
    using System;

    public interface ITableSchema : IEquatable<ITableSchema> {

        string Name { get; }
        IColumnCollection Columns { get; }
        IPrimaryKeyCollection PrimaryKeys { get; }
        IForeignKeyCollection ForeignKeys { get; }
        IIndexCollection Indexes { get; }
    }
}
