/*
 * Exposes a single Key, summary flags and a per-column IsPrimaryKey test; unlike the other
 * collections, it is not enumerable.
 */
namespace AS.Tools.Database.Share.Schemas {
    public interface IPrimaryKeyCollection {
        bool HasPrimaryKey { get; }
        bool HasCompositeKey { get;}
        bool HasAutoIncrement { get; }
        IPrimaryKey Key { get; }
        bool IsPrimaryKey(IColumnSchema column);
    }
}
