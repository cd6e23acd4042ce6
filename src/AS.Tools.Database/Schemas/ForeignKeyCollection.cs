/*
 * Keeps one definition per foreign-key column for a single table and presents them as logical
 * keys, grouping rows that share a key name and referenced table into one combined key. Every read
 * through Keys, the enumerator, Count or the indexers regroups the current list, so each read
 * reflects adds and removes made before it. Add attaches each definition to the owning table.
 * GetColumnForeignKey starts from the row for one column and widens to the whole key when the key
 * spans several columns.
 */
using AS.Tools.Database.Share.Schemas;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace AS.Tools.Database.Schemas
{
    internal class ForeignKeyCollection : IForeignKeyCollection, IEnumerable<IForeignKey>, IEquatable<ForeignKeyCollection>
    {
        /// <summary>
        /// Owning table, given at construction and assigned to every definition passed to Add.
        /// </summary>
        private readonly TableSchema m_table;

        /// <summary>
        /// Holds the raw per-column rows in insertion order; a composite key spans several entries
        /// here.
        /// </summary>
        private readonly List<ForeignKeySchema> m_foreignKeys = new List<ForeignKeySchema>();

        public bool HasForeignKey => m_foreignKeys.Any();

        public IEnumerable<IForeignKey> Keys
        {
            get
            {
                
                // Rows are grouped on name plus referenced table with ordinal string comparison,
                // so names that differ only in case fall into separate groups.
                var foreignKeyGroups = m_foreignKeys.GroupBy(fk => new CompositionKey(fk));
                foreach (var foreignKeyGroup in foreignKeyGroups)
                {
                    yield return CompositeForeignKey.Combine(foreignKeyGroup);
                }
            }
        }
        
        /// <summary>
        /// Counts logical keys, not rows: three rows named FK_A that reference the same table give
        /// a Count of 1.
        /// </summary>
        int IForeignKeyCollection.Count => Keys.Count();

        IForeignKey IForeignKeyCollection.this[int index]
        {
            get
            {
                // Regroups the whole list on every call, so positions follow the order in which
                // each group's first row was added.
                var foreignKeys = Keys.ToList();
                if (index < 0 || index >= foreignKeys.Count)
                    throw new ArgumentOutOfRangeException(nameof(index));
                return  foreignKeys[index];
            }
        }

        /// <summary>
        /// The name is matched case-insensitively, and the result is null when no key matches.
        /// </summary>
        IForeignKey IForeignKeyCollection.this[string fkName] => Keys.FirstOrDefault(fk => string.Equals(fk.Name, fkName, StringComparison.InvariantCultureIgnoreCase));

        public IEnumerator<IForeignKey> GetEnumerator()
        {
            return Keys.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        internal ForeignKeyCollection(TableSchema table)
        {
            if (table == null)
                throw new ArgumentNullException(nameof(table));
            m_table = table;
        }

        public void Add(ForeignKeySchema foreignKey)
        {
            if (foreignKey == null)
                throw new ArgumentNullException(nameof(foreignKey));
            // Duplicates are not rejected, so the same definition can be added twice.
            foreignKey.Table = m_table;
            m_foreignKeys.Add(foreignKey);
        }

        public bool Remove(ForeignKeySchema foreignKey)
        {
            return m_foreignKeys.Remove(foreignKey);
        }

        public IForeignKey GetColumnForeignKey(string columnName)
        {
            // Null when no row names this column; that null is what the method returns.
            var fkColDef = GetDefinitionForColumn(columnName);
            // return the definition for the column 
            if (fkColDef != null)
            {
                var compositionKey = new CompositionKey(fkColDef);
                var fks = m_foreignKeys.Where(fk => compositionKey.Equals(new CompositionKey(fk)))
                    .ToList();
                // With a single matching row, the row itself is returned instead of a combined
                // key.
                if (fks.Count > 1)
                {
                    return CompositeForeignKey.Combine(fks);
                }
            }
            return fkColDef;
        }

        public ForeignKeySchema GetDefinitionForColumn(string columnName)
        {
            // Takes the first row in insertion order whose column name matches, ignoring case.
            return m_foreignKeys.FirstOrDefault(fk => string.Equals(fk.ColumnName, columnName, StringComparison.InvariantCultureIgnoreCase));
        }

        public IEnumerable<ForeignKeySchema> GetAllDefinitions()
        {
            // A read-only wrapper over the live list, so later changes stay visible through it.
            return m_foreignKeys.AsReadOnly();
        }

        public bool Equals(ForeignKeyCollection other)
        {
            // Compares raw rows pairwise by position, so the same keys added in a different order
            // are not equal.
            return other != null && m_foreignKeys.Count == other.m_foreignKeys.Count && m_foreignKeys.Zip(other.m_foreignKeys, (fk, otherFk) => fk.Equals(otherFk)).All(equal => equal);
        }

        /// <summary>
        /// Grouping key for Keys and GetColumnForeignKey; equality and hash both use exactly
        /// KeyName and ReferencedTableName.
        /// </summary>
        private class CompositionKey : IEquatable<CompositionKey>
        {
            public string KeyName { get; }
            public string ReferencedTableName { get; }

            internal CompositionKey(ForeignKeySchema fk)
            {
                if (fk == null)
                    throw new ArgumentNullException(nameof(fk));
                KeyName = fk.Name;
                ReferencedTableName = fk.ReferencedTableName;
            }

            public override bool Equals(object obj)
            {
                return this.Equals(obj as CompositionKey);
            }

            public bool Equals(CompositionKey other)
            {
                return other != null &&
                       KeyName == other.KeyName &&
                       ReferencedTableName == other.ReferencedTableName;
            }

            public override int GetHashCode()
            {
                // Folds both strings into the hash; a null name hashes as 0 through the default
                // comparer.
                var hashCode = 1399253484;
                hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(KeyName);
                hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(ReferencedTableName);
                return hashCode;
            }

            public static bool operator ==(CompositionKey key1, CompositionKey key2)
            {
                return EqualityComparer<CompositionKey>.Default.Equals(key1, key2);
            }

            public static bool operator !=(CompositionKey key1, CompositionKey key2)
            {
                return !(key1 == key2);
            }
        }
    }
}
