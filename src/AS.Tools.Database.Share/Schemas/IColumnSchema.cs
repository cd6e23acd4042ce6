/*
 * Describes one column: its name, owning table, ordinal position, default, nullability and type
 * metadata.
 */
namespace AS.Tools.Database.Share.Schemas {
    using System;

    public interface IColumnSchema : IEquatable<IColumnSchema> {

        string Name { get; }
        ITableSchema Table { get; }
        string TableName { get; }
        string Description { get; }
        long OrdinalPosition { get; }
        bool HasDefault { get; }
        string DefaultValue { get; }
        bool IsNullable { get; }
        DbDataType DataType { get; }
        /// <summary>
        /// The size, precision and scale members are Nullable, so callers must check HasValue
        /// before reading them.
        /// </summary>
        Nullable<long> MaxCharSize { get; }
        Nullable<long> MaxOctetSize { get; }
        Nullable<int> NumericPrecision { get; }
        Nullable<short> NumericScale { get; }
        Nullable<long> DateTimePrecision { get; }
    }
}
