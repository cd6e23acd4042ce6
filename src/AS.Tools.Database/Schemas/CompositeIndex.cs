/*
 * Merges index rows that share a name into one multi-column index. Combine wraps the first index,
 * then folds each further index in. It requires matching name, table, primary-key flag and unique
 * flag. Column names are joined without case-sensitive duplicates, in the order first seen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AS.Tools.Database.Share.Schemas;

namespace AS.Tools.Database.Schemas
{
	internal class CompositeIndex : TableSchemaElement, IIndex, IEquatable<IIndex>
	{
		private readonly List<string> m_columns;

		public string Name { get; }

		public IEnumerable<string> ColumnNames
		{
			// Returns a read-only wrapper so callers cannot change the stored list.
			get { return m_columns.AsReadOnly(); }
		}

		public bool IsPrimaryKey { get; }
		public bool IsUnique { get; }

		bool IIndex.IsComposite
		{
			get { return true; }
		}

		private CompositeIndex(IIndex index)
		{
			if (index == null)
				throw new ArgumentNullException("index");

			Name = index.Name;
			TableName = index.TableName;
			Table = index.Table;
			IsPrimaryKey = index.IsPrimaryKey;
			IsUnique = index.IsUnique;
			m_columns = index.ColumnNames.ToList();
		}

		private CompositeIndex(IIndex firstIndex, IIndex secondIndex)
		{
			if (firstIndex == null)
				throw new ArgumentNullException("firstIndex");
			if (secondIndex == null)
				throw new ArgumentNullException("secondIndex");

			// Names and table names are compared case-sensitively here.
			if (!String.Equals(firstIndex.Name, secondIndex.Name))
				throw new ArgumentException("Mismatched index names '" + firstIndex.Name + "' and '" + secondIndex.Name + "'");
			if (!String.Equals(firstIndex.TableName, secondIndex.TableName))
				throw new ArgumentException("Mismatched index table name '" + firstIndex.TableName + "' and '" + secondIndex.TableName + "'");
			if (firstIndex.IsPrimaryKey != secondIndex.IsPrimaryKey)
				throw new ArgumentException(String.Format("Mismatched index table primary constraint '{0}' and '{1}'", firstIndex.IsPrimaryKey, secondIndex.IsPrimaryKey));
			if (firstIndex.IsUnique != secondIndex.IsUnique)
				throw new ArgumentException(String.Format("Mismatched index table unique constraint '{0}' and '{1}'", firstIndex.IsUnique, secondIndex.IsUnique));
			// A null Table on one side is accepted, and the non-null one is kept below.
			if (!ReferenceEquals(firstIndex.Table, secondIndex.Table) && firstIndex.Table != null && secondIndex.Table != null)
				throw new ArgumentException("Mismatched index table schema");

			Name = firstIndex.Name;
			TableName = firstIndex.TableName;
			Table = firstIndex.Table ?? secondIndex.Table;
			IsPrimaryKey = firstIndex.IsPrimaryKey;
			IsUnique = firstIndex.IsUnique;
			// Union keeps order of appearance: first index (A, B) with second (b, C) gives (A, B,
			// C). This order matters to Equals.
			m_columns = firstIndex.ColumnNames.Union(secondIndex.ColumnNames, StringComparer.InvariantCultureIgnoreCase).ToList();
		}

		public static IIndex Combine(IEnumerable<IIndex> indexes)
		{
			if (indexes == null)
				throw new ArgumentNullException("indexes");

			List<IIndex> allIndexes = indexes.ToList();
			// With one index it is returned unwrapped; with none, the result is null.
			if (allIndexes.Count >= 2)
			{
				CompositeIndex ci = null;
				foreach (IIndex i in allIndexes)
					ci = ci == null ? new CompositeIndex(i) : new CompositeIndex(ci, i);

				return ci;
			}

			return allIndexes.FirstOrDefault();
		}

		public bool Equals(IIndex other)
		{
			// Name is case-sensitive; TableName and column names ignore case, and column order
			// must match.
			return other != null &&
				Name == other.Name &&
				String.Equals(TableName, other.TableName, StringComparison.InvariantCultureIgnoreCase) &&
				IsUnique == other.IsUnique &&
				IsPrimaryKey == other.IsPrimaryKey &&
				ColumnNames.SequenceEqual(other.ColumnNames, StringComparer.InvariantCultureIgnoreCase);
		}

		public override string ToString()
		{
			return Name + " ON ( " + String.Join(", ", ColumnNames) + " )";
		}
	}
}
