/*
 * Exposes a schema's tables and a table creation order, and supports equality with another schema.
 */
namespace AS.Tools.Database.Share.Schemas {
    using System;
    using System.Collections.Generic;

    public interface IDatabaseSchema : IEquatable<IDatabaseSchema> {
        ITableCollection Tables { get; }
        IEnumerable<ITableSchema> GetTableCreationOrder();
    }
}
