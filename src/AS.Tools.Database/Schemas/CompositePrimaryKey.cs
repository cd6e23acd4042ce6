/*
 * Merges primary key rows that share a name into one multi-column primary key. Combine wraps the
 * first key, then folds each further key in. Only name, table name and table are checked. Column
 * names are joined in order of first appearance, ignoring case. Nullability comes from the owning
 * table's columns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AS.Tools.Database.Share.Schemas;

namespace AS.Tools.Database.Schemas
{
	internal class CompositePrimaryKey : TableSchemaElement, IPrimaryKey, IEquatable<IPrimaryKey>
	{
		private readonly List<string> m_columns;

		public string Name { get; }

		public IEnumerable<string> ColumnNames
		{
			get { return m_columns.AsReadOnly(); }
		}

		bool IPrimaryKey.IsComposite
		{
			get { return true; }
		}

		bool IPrimaryKey.IsNullable
		{
			// Reports true if any key column found in Table.Columns allows nulls; names with no
			// matching column are skipped.
			get { return ColumnNames.Select(n => Table.Columns[n]).Where(c => c != null).Any(c => c.IsNullable); }
		}

		bool IPrimaryKey.AutoIncrement
		{
			// A merged key never reports auto-increment, whatever the source keys said.
			get { return false; }
		}

		private CompositePrimaryKey(IPrimaryKey primaryKey)
		{
			if (primaryKey == null)
				throw new ArgumentNullException("primaryKey");

			Name = primaryKey.Name;
			TableName = primaryKey.TableName;
			Table = primaryKey.Table;
			// Only name, table and columns are carried over; nullability and auto-increment are
			// worked out by this class.
			m_columns = primaryKey.ColumnNames.ToList();
		}

		private CompositePrimaryKey(IPrimaryKey firstComposite, IPrimaryKey secondComposite)
		{
			if (firstComposite == null)
				throw new ArgumentNullException("firstComposite");
			if (secondComposite == null)
				throw new ArgumentNullException("secondComposite");

			if (!String.Equals(firstComposite.Name, secondComposite.Name))
				throw new ArgumentException("Mismatched primary key names '" + firstComposite.Name + "' and '" + secondComposite.Name + "'");
			if (!String.Equals(firstComposite.TableName, secondComposite.TableName))
				throw new ArgumentException("Mismatched primary key table name '" + firstComposite.TableName + "' and '" + secondComposite.TableName + "'");
			// A null Table on one side is accepted, and the non-null one is kept below.
			if (!ReferenceEquals(firstComposite.Table, secondComposite.Table) && firstComposite.Table != null && secondComposite.Table != null)
				throw new ArgumentException("Mismatched primary key table schema");

			Name = firstComposite.Name;
			TableName = firstComposite.TableName;
			Table = firstComposite.Table ?? secondComposite.Table;
			// Names differing only in case count once: (Id, Code) with (id, Region) gives (Id,
			// Code, Region).
			m_columns = firstComposite.ColumnNames.Union(secondComposite.ColumnNames, StringComparer.InvariantCultureIgnoreCase).ToList();
		}

		public static IPrimaryKey Combine(IEnumerable<IPrimaryKey> primaryKeys)
		{
			if (primaryKeys == null)
				throw new ArgumentNullException("primaryKeys");

			List<IPrimaryKey> countedKeys = primaryKeys.ToList();
			// With one key it is returned unwrapped; with none, the result is null.
			if (countedKeys.Count >= 2)
			{
				CompositePrimaryKey pk = null;
				foreach (IPrimaryKey i in countedKeys)
					pk = pk == null ? new CompositePrimaryKey(i) : new CompositePrimaryKey(pk, i);

				return pk;
			}

			return countedKeys.FirstOrDefault();
		}

		public bool Equals(IPrimaryKey other)
		{
			// Unlike the composite index and foreign key, Name here is compared ignoring case.
			// Column order must still match.
			return other != null &&
				String.Equals(Name, other.Name, StringComparison.InvariantCultureIgnoreCase) &&
				String.Equals(TableName, other.TableName, StringComparison.InvariantCultureIgnoreCase) &&
				ColumnNames.SequenceEqual(other.ColumnNames, StringComparer.InvariantCultureIgnoreCase);
		}

		public override string ToString()
		{
			return Name + " ON (" + String.Join(", ", ColumnNames) + ")";
		}
	}
}
