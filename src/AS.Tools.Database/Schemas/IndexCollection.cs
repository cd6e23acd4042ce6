/*
 * Stores one index row per indexed column for a single table and presents them as logical indexes
 * by grouping rows that share a name. Values, Count, the enumerator and both indexers regroup the
 * current list on every read. Add refuses a second row with the same index and column names,
 * ignoring case, then attaches the row to the owning table.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AS.Tools.Database.Share.Schemas;

namespace AS.Tools.Database.Schemas
{
    internal class IndexCollection : IIndexCollection, IEnumerable<IIndex>, IEquatable<IndexCollection>
    {
        private readonly TableSchema m_table;
        /// <summary>
        /// Raw per-column rows in insertion order; a multi-column index spans several entries.
        /// </summary>
        private readonly List<IndexSchema> m_indexes = new List<IndexSchema>();

        public bool HasIndex => m_indexes.Any();

        /// <summary>
        /// Counts named indexes: rows IX_A on Col1 and IX_A on Col2 give Count 1 while
        /// GetIndexDefinitions yields 2.
        /// </summary>
        public int Count => Values.Count();

        public IEnumerable<IIndex> Values
        {
            get
            {
                // Groups with the default ordinal string comparison, so IX_A and ix_a become
                // separate indexes even though Add and the name indexer ignore case.
                var indexes = m_indexes.GroupBy(idx => idx.Name);
                foreach (var index in indexes)
                {
                    yield return CompositeIndex.Combine(index);
                }
            }
        }

        IIndex IIndexCollection.this[int index]
        {
            get
            {
                var indexes = Values.ToList();
                if (index < 0 || index >= indexes.Count)
                    throw new ArgumentOutOfRangeException(nameof(index));
                return indexes[index];
            }
        }

        /// <summary>
        /// Returns null when no index name matches, ignoring case.
        /// </summary>
        IIndex IIndexCollection.this[string indexName] => Values.FirstOrDefault(idx => string.Equals(idx.Name, indexName, StringComparison.InvariantCultureIgnoreCase));

        public IEnumerator<IIndex> GetEnumerator()
        {
            return Values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        internal IndexCollection(TableSchema table)
        {
            if (table == null)
                throw new ArgumentNullException(nameof(table));

            m_table = table;
        }

        public void Add(IndexSchema index)
        {
            if (index == null)
                throw new ArgumentNullException(nameof(index));

            // Duplicate check ignores case: IX_A on Col1 is rejected if ix_a on COL1 is already
            // present.
            if (GetIndex(index.Name, index.ColumnName) != null)
                throw new InvalidOperationException("Table '" + m_table.Name + "' already contains an indexe '" + index.Name + "' on the  '" + index.ColumnName + "' column");

            index.Table = m_table;
            m_indexes.Add(index);
        }

        public bool Remove(IndexSchema index)
        {
            return m_indexes.Remove(index);
        }

        /// <summary>
        /// Both the index name and the column name must match, ignoring case; returns null
        /// otherwise.
        /// </summary>
        public IndexSchema GetIndex(string indexName, string columnName)
        {
            return m_indexes.FirstOrDefault(idx => string.Equals(idx.Name, indexName, StringComparison.InvariantCultureIgnoreCase)
                    && (string.Equals(idx.ColumnName, columnName, StringComparison.InvariantCultureIgnoreCase)));
        }

        public IEnumerable<IndexSchema> GetIndexDefinitions()
        {
            return m_indexes.AsReadOnly();
        }

        public bool Equals(IndexCollection other)
        {
            // Compares rows pairwise by position, so equal sets in a different order are not
            // equal.
            return other != null&& m_indexes.Count == other.m_indexes.Count && m_indexes.Zip(other.m_indexes, (index, otherIndex) => index.Equals(otherIndex)).All(equal => equal);
        }
    }
}
