/*
 * Keeps one table's columns, finds them by name ignoring case, and lists them sorted by
 * OrdinalPosition. Add links each column to the owning table and rejects a second column whose
 * name differs only in case. The integer indexer and enumeration both use the same sorted order.
 * Equality compares the underlying list in insertion order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AS.Tools.Database.Share.Schemas;

namespace AS.Tools.Database.Schemas
{
	internal class ColumnCollection : IColumnCollection, IEquatable<ColumnCollection>
	{
		private readonly List<ColumnSchema> m_columns = new List<ColumnSchema>();
		private readonly TableSchema m_table;

		internal ColumnCollection(TableSchema table)
		{
			if (table == null)
				throw new ArgumentNullException("table");
			m_table = table;
		}

		public ColumnSchema this[string columnName]
		{
			// Returns null when no column matches; "ID" and "id" find the same column.
			get { return m_columns.FirstOrDefault(c => string.Equals(columnName, c.Name, StringComparison.InvariantCultureIgnoreCase)); }
		}

		public int Count
		{
			get { return m_columns.Count; }
		}

		public IEnumerator<IColumnSchema> GetEnumerator()
		{
			// OrderBy is stable, so columns with equal OrdinalPosition keep their insertion order.
			return m_columns.OrderBy(c => c.OrdinalPosition).GetEnumerator();
		}

		IColumnSchema IColumnCollection.this[int index]
		{
			get
			{
				if (index < 0 || index >= Count)
					throw new ArgumentOutOfRangeException("index");
				// Position counts in the sorted sequence, not insertion order: with ordinals 3 and
				// 1 added in that order, index 0 is the ordinal-1 column. Each call sorts again.
				return this.Skip(index).First();
			}
		}

		IColumnSchema IColumnCollection.this[string columnName]
		{
			get { return this[columnName]; }
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public void Add(ColumnSchema column)
		{
			if (column == null)
				throw new ArgumentNullException("column");
			if (this[column.Name] != null)
				throw new InvalidOperationException("Table '" + m_table.Name + "' already contains a '" + column.Name + "' column");

			// Table is set before the column is stored, so every column in the list points back to
			// this collection's table.
			column.Table = m_table;
			m_columns.Add(column);
		}

		public bool Remove(ColumnSchema column)
		{
			return m_columns.Remove(column);
		}

		public bool Equals(ColumnCollection other)
		{
			// Zip pairs columns by insertion position, so the same columns added in a different
			// order compare unequal.
			return other != null && m_columns.Count == other.m_columns.Count && m_columns.Zip(other.m_columns, (column, otherColumn) => column.Equals(otherColumn)).All(equal => equal);
		}
	}
}
