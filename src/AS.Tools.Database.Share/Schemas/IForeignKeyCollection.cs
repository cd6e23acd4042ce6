/*
 * Lists foreign keys that can be reached by position or by name, with a count and a HasForeignKey
 * flag.
 */
namespace AS.Tools.Database.Share.Schemas {
    using System;
    using System.Collections.Generic;

    public interface IForeignKeyCollection  : IEnumerable<IForeignKey> {
        bool HasForeignKey  { get; }
        IForeignKey this[Int32 index] { get; }
        IForeignKey this[string fkName] { get; }
        Int32 Count { get; }
    }
}
