/*
 * Merges several single-column foreign key rows that share a name into one multi-column key.
 * Combine wraps the first key, then folds each further key in through the two-key constructor.
 * That constructor checks that the keys agree and rejects a column that maps to two different
 * referenced columns. It stores the merged column pairs sorted by column name. Sorting makes the
 * order-sensitive Equals independent of input order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CtrlLibrary.Extensions;
using AS.Tools.Database.Share.Schemas;

namespace AS.Tools.Database.Schemas
{
	internal class CompositeForeignKey : TableSchemaElement, IForeignKey, IEquatable<IForeignKey>
	{
		/// <summary>
		/// Each entry links a local column to the referenced column at the same position, so
		/// ColumnNames and ReferencedColumnNames always have equal length.
		/// </summary>
		private readonly List<ReferencePair> m_columns;

		public string Name { get; }

		public IEnumerable<string> ColumnNames
		{
			get { return m_columns.Select(c => c.ColumnName); }
		}

		public string ReferencedTableName { get; }

		public IEnumerable<string> ReferencedColumnNames
		{
			get { return m_columns.Select(c => c.ReferencedColumnName); }
		}

		public ForeignKeyRule UpdateRule { get; }
		public ForeignKeyRule DeleteRule { get; }
		public bool? Deferrable { get; }

		bool IForeignKey.IsComposite
		{
			get { return true; }
		}

		/// <summary>
		/// Wraps a single key so later merges can build on it; the column pairs are already sorted
		/// by GetReferencePairs.
		/// </summary>
		private CompositeForeignKey(IForeignKey foreignKey)
		{
			if (foreignKey == null)
				throw new ArgumentNullException("foreignKey");

			Name = foreignKey.Name;
			TableName = foreignKey.TableName;
			Table = foreignKey.Table;
			ReferencedTableName = foreignKey.ReferencedTableName;
			UpdateRule = foreignKey.UpdateRule;
			DeleteRule = foreignKey.DeleteRule;
			Deferrable = foreignKey.Deferrable;

			m_columns = GetReferencePairs(foreignKey).ToList();
		}

		private CompositeForeignKey(IForeignKey firstComposite, IForeignKey secondComposite)
		{
			if (firstComposite == null)
				throw new ArgumentNullException("firstComposite");
			if (secondComposite == null)
				throw new ArgumentNullException("secondComposite");

			// Name, TableName and ReferencedTableName are compared case-sensitively here, though
			// Equals ignores case for table names.
			if (!String.Equals(firstComposite.Name, secondComposite.Name))
				throw new ArgumentException("Mismatched Foreign key names '" + firstComposite.Name + "' and '" + secondComposite.Name + "'");
			if (!String.Equals(firstComposite.TableName, secondComposite.TableName))
				throw new ArgumentException("Mismatched Foreign key table name '" + firstComposite.TableName + "' and '" + secondComposite.TableName + "'");
			if (!String.Equals(firstComposite.ReferencedTableName, secondComposite.ReferencedTableName))
				throw new ArgumentException("Mismatched Foreign key referenced table name '" + firstComposite.ReferencedTableName + "' and '" + secondComposite.ReferencedTableName + "'");
			// Equals(object, object) treats two null Deferrable values as equal.
			if (!Equals(firstComposite.UpdateRule, secondComposite.UpdateRule))
				throw new ArgumentException(String.Format("Mismatched Foreign key update rule '{0}' and '{1}'", firstComposite.UpdateRule, secondComposite.UpdateRule));
			if (!Equals(firstComposite.DeleteRule, secondComposite.DeleteRule))
				throw new ArgumentException(String.Format("Mismatched Foreign key delete rule '{0}' and '{1}'", firstComposite.DeleteRule, secondComposite.DeleteRule));
			if (!Equals(firstComposite.Deferrable, secondComposite.Deferrable))
				throw new ArgumentException(String.Format("Mismatched Foreign key deferable rule '{0}' and '{1}'", firstComposite.Deferrable, secondComposite.Deferrable));
			// The Table check fails only when both are set and differ; a null Table on either side
			// is accepted.
			if (!ReferenceEquals(firstComposite.Table, secondComposite.Table) && firstComposite.Table != null && secondComposite.Table != null)
				throw new ArgumentException("Mismatched Foreign key table schema");

			List<ReferencePair> firstRefs = GetReferencePairs(firstComposite).ToList();
			List<ReferencePair> secondRefs = GetReferencePairs(secondComposite).ToList();
			// Union removes pairs that are identical, so the same (A, X) in both keys counts once.
			// Grouping by column name then finds conflicts: (A, X) and (A, Y) give group A two
			// distinct pairs and throw. String comparison here is case-sensitive.
			IEnumerable<IGrouping<string, ReferencePair>> dups = firstRefs.Union(secondRefs).GroupBy(r => r.ColumnName);
			foreach (IGrouping<string, ReferencePair> refs in dups)
			{
				if (refs.Distinct().Count() > 1)
					throw new ArgumentException("Multiple columns referecenced by '" + refs.Key + "'");
			}

			Name = firstComposite.Name;
			TableName = firstComposite.TableName;
			// The first non-null Table wins, which the check above allows.
			Table = firstComposite.Table ?? secondComposite.Table;
			ReferencedTableName = firstComposite.ReferencedTableName;
			UpdateRule = firstComposite.UpdateRule;
			DeleteRule = firstComposite.DeleteRule;
			Deferrable = firstComposite.Deferrable;
			// Re-sorting is needed because the union of two separately sorted lists need not be
			// sorted as a whole.
			m_columns = firstRefs.Union(secondRefs).Distinct().OrderNaturallyBy(r => r.ColumnName).ToList();
		}

		public static IForeignKey Combine(IEnumerable<IForeignKey> foreignKeys)
		{
			if (foreignKeys == null)
				throw new ArgumentNullException("foreignKeys");

			List<IForeignKey> keys = foreignKeys.ToList();
			// Only two or more keys are merged. With one key, that key is returned unwrapped and
			// keeps its own IsComposite. With none, the result is null. For three keys, the first
			// is wrapped, then merged with the second, and that result is merged with the third.
			if (keys.Count >= 2)
			{
				CompositeForeignKey compositeFK = null;
				foreach (IForeignKey f in keys)
					compositeFK = compositeFK == null ? new CompositeForeignKey(f) : new CompositeForeignKey(compositeFK, f);

				return compositeFK;
			}

			return keys.FirstOrDefault();
		}

		public bool Equals(IForeignKey other)
		{
			// Name is compared case-sensitively, but table and column names ignore case. Column
			// sequences are compared in order.
			return other != null &&
				Name == other.Name &&
				String.Equals(TableName, other.TableName, StringComparison.InvariantCultureIgnoreCase) &&
				String.Equals(ReferencedTableName, other.ReferencedTableName, StringComparison.InvariantCultureIgnoreCase) &&
				UpdateRule == other.UpdateRule &&
				DeleteRule == other.DeleteRule &&
				EqualityComparer<bool?>.Default.Equals(Deferrable, other.Deferrable) &&
				ColumnNames.SequenceEqual(other.ColumnNames, StringComparer.InvariantCultureIgnoreCase) &&
				ReferencedColumnNames.SequenceEqual(other.ReferencedColumnNames, StringComparer.InvariantCultureIgnoreCase);
		}

		private static IEnumerable<ReferencePair> GetReferencePairs(IForeignKey foreignKey)
		{
			if (foreignKey == null)
				throw new ArgumentNullException("foreignKey");

			List<string> refCols = foreignKey.ColumnNames.ToList();
			List<string> refdCols = foreignKey.ReferencedColumnNames.ToList();

			// Columns are matched by position, so a count mismatch would leave a column without a
			// partner; it throws instead.
			if (refCols.Count != refdCols.Count)
				throw new ArgumentException(String.Format("Invalid number of reference columns, expected '{0}' actual '{1}'", refCols.Count, refdCols.Count));

			// Pairs are sorted by local column name, keeping each referenced column with its own
			// column.
			return refCols.Zip(refdCols, (cn, rcn) => new ReferencePair(cn, rcn)).OrderNaturallyBy(r => r.ColumnName);
		}

		public override string ToString()
		{
			return Name + " ON (" + String.Join(", ", ColumnNames) + ")";
		}

		/// <summary>
		/// Value type for one column-to-referenced-column link; its equality and hash let Union,
		/// Distinct and GroupBy treat equal pairs as one.
		/// </summary>
		private class ReferencePair : IEquatable<ReferencePair>
		{
			public string ColumnName { get; }
			public string ReferencedColumnName { get; }

			public ReferencePair(string columnName, string referencedColumnName)
			{
				ColumnName = columnName;
				ReferencedColumnName = referencedColumnName;
			}

			public override bool Equals(object obj)
			{
				return Equals(obj as ReferencePair);
			}

			public bool Equals(ReferencePair other)
			{
				// Both names use case-sensitive ordinal comparison.
				return other != null &&
					   ColumnName == other.ColumnName &&
					   ReferencedColumnName == other.ReferencedColumnName;
			}

			public override int GetHashCode()
			{
				var hashCode = -1996272433;
				// The hash mixes both string hashes, so it agrees with Equals; equal pairs give
				// equal hashes.
				hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(ColumnName);
				hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(ReferencedColumnName);
				return hashCode;
			}

			public static bool operator ==(ReferencePair pair1, ReferencePair pair2)
			{
				// EqualityComparer handles null on either side, so two null pairs are equal
				// without a NullReferenceException.
				return EqualityComparer<ReferencePair>.Default.Equals(pair1, pair2);
			}

			public static bool operator !=(ReferencePair pair1, ReferencePair pair2)
			{
				return !(pair1 == pair2);
			}
		}
	}
}
