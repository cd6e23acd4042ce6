/*
 * Holds one column's metadata under a fixed, required name; the other properties are freely
 * settable. Equals compares every property, with names matched ignoring case. Clone builds a new
 * instance from the same values.
 */
using System;
using System.Collections.Generic;
using AS.Tools.Database.Share.Schemas;

namespace AS.Tools.Database.Schemas
{
	internal class ColumnSchema : TableSchemaElement, IColumnSchema, IEquatable<IColumnSchema>
	{
		public string Name { get; }
		public long OrdinalPosition { get; set; }
		public bool HasDefault { get; set; }
		public string DefaultValue { get; set; }
		public bool IsNullable { get; set; }
		public DbDataType DataType { get; set; }
		public long? MaxCharSize { get; set; }
		public long? MaxOctetSize { get; set; }
		public int? NumericPrecision { get; set; }
		public short? NumericScale { get; set; }
		public long? DateTimePrecision { get; set; }
		public string Description { get; set; }

		internal ColumnSchema(string columnName)
		{
			// A null name throws ArgumentNullException, while "" or "   " throws
			// ArgumentException.
			if (columnName == null)
				throw new ArgumentNullException("columnName");
			if (string.IsNullOrWhiteSpace(columnName))
				throw new ArgumentException("columnName");

			Name = columnName;
		}

		public bool Equals(IColumnSchema other)
		{
			// Only ColumnSchema instances can be equal; any other IColumnSchema gives false.
			var obj = other as ColumnSchema;
			// Name and TableName ignore case, but DefaultValue and Description use ordinal ==, so
			// 'abc' and 'ABC' defaults differ. Nullable sizes count as equal when both are null.
			return obj != null && String.Equals(Name, obj.Name, StringComparison.InvariantCultureIgnoreCase) && String.Equals(TableName, obj.TableName, StringComparison.InvariantCultureIgnoreCase) && OrdinalPosition == obj.OrdinalPosition && HasDefault == obj.HasDefault && DefaultValue == obj.DefaultValue && IsNullable == obj.IsNullable && DataType == obj.DataType && EqualityComparer<long?>.Default.Equals(MaxCharSize, obj.MaxCharSize) && EqualityComparer<long?>.Default.Equals(MaxOctetSize, obj.MaxOctetSize) && EqualityComparer<int?>.Default.Equals(NumericPrecision, obj.NumericPrecision) && EqualityComparer<short?>.Default.Equals(NumericScale, obj.NumericScale) && EqualityComparer<long?>.Default.Equals(DateTimePrecision, obj.DateTimePrecision) && Description == obj.Description;
		}

		public ColumnSchema Clone()
		{
			// TableName is copied but Table is not assigned here; ColumnCollection.Add sets Table
			// when the clone is added.
			return new ColumnSchema(Name)
			{
				TableName = TableName,
				OrdinalPosition = OrdinalPosition,
				Description = Description,
				HasDefault = HasDefault,
				DefaultValue = DefaultValue,
				IsNullable = IsNullable,
				DataType = DataType,
				MaxCharSize = MaxCharSize,
				MaxOctetSize = MaxOctetSize,
				NumericPrecision = NumericPrecision,
				NumericScale = NumericScale,
				DateTimePrecision = DateTimePrecision,
			};
		}

		public override string ToString()
		{
			return Name;
		}
	}
}
