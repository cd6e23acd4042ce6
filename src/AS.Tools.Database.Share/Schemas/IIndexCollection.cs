/*
 * Lists indexes that can be reached by position or by name, with a count and a HasIndex flag.
 */
namespace AS.Tools.Database.Share.Schemas {
    using System;
    using System.Collections.Generic;

    public interface IIndexCollection : IEnumerable<IIndex> {
        Int32 Count { get; }
        bool HasIndex { get; }
        IIndex this[Int32 index] { get; }
        IIndex this[string indexName] { get; } 
    }

}
