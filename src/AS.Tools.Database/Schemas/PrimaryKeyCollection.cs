/*
 * Holds the primary-key definitions of one table, one PrimaryKeySchema per key column, so a
 * composite key is several entries that share one name. Add enforces the rules for the set (one
 * entry per column, at most one auto-increment entry, a common name) and attaches each entry to
 * the owning table. Key and GetColumnPrimaryKey present the entries either as a single key or
 * combined through CompositePrimaryKey.Combine. Column lookups ignore case.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AS.Tools.Database.Share.Schemas;

namespace AS.Tools.Database.Schemas
{
    internal class PrimaryKeyCollection
        : IPrimaryKeyCollection, IEquatable<PrimaryKeyCollection>
    {
        /// <summary>
        /// Entries keep insertion order, which Equals relies on when pairing them.
        /// </summary>
        private readonly List<PrimaryKeySchema> m_primaryKeys
            = new List<PrimaryKeySchema>();
        private readonly TableSchema m_table;

        public bool HasPrimaryKey
        {
            get { return m_primaryKeys.Any(); }
        }

        public bool HasCompositeKey
        {
            get { return (m_primaryKeys.Count > 1); }
        }

        public bool HasAutoIncrement
        {
            get { return (this.GetAutoIncrementedPrimaryKey() != null); }
        }

        /// <summary>
        /// With two or more entries a combined key is built anew on each read; with one entry it is
        /// that entry, and with none it is null.
        /// </summary>
        public IPrimaryKey Key
        {
            get { return (HasCompositeKey ? CompositePrimaryKey.Combine(m_primaryKeys) : m_primaryKeys.FirstOrDefault()); }
        }

        internal PrimaryKeyCollection(TableSchema table)
        {
            if (table == null)
                throw new ArgumentNullException("table");

            m_table = table;
        }

        /// <summary>
        /// Checks run in order: duplicate column (case-insensitive, so ID and Id clash), a second
        /// auto-increment entry, then a name mismatch. The first entry added fixes the name that
        /// every later one must carry.
        /// </summary>
        public void Add(PrimaryKeySchema primaryKey)
        {
            if (primaryKey == null)
                throw new ArgumentNullException("primaryKey");

            // ensure there is no other primary key defined for the same column
            if (GetDefinitionForColumn(primaryKey.ColumnName) != null)
                throw new InvalidOperationException("Table '" + m_table.Name
                    + "' already contains a primary key on the '" + primaryKey.ColumnName + "' column");

            // ensure there is no other auto-increment primary key
            if (primaryKey.AutoIncrement)
            {
                var autoincrementPk = this.GetAutoIncrementedPrimaryKey();

                if (autoincrementPk != null)
                    throw new InvalidOperationException("Table '" + m_table.Name
                        + "' already contains an auto-increment primary key on the '" + autoincrementPk.ColumnName + "' column");
            }// if

            // ensure all primary key definitions share the same name
            foreach (PrimaryKeySchema pk in m_primaryKeys)
            {
                // Unlike the column checks, this comparison is ordinal and case-sensitive, so
                // PK_Orders and pk_orders count as different names and the add throws.
                if (!string.Equals(pk.Name, primaryKey.Name))
                    throw new InvalidOperationException("Table '" + m_table.Name + "' already has a primary key named '" + pk.Name + "'");
            }// for

            // Setting Table also overwrites the entry's TableName with the table's name, through
            // TableSchemaElement.
            primaryKey.Table = m_table;
            m_primaryKeys.Add(primaryKey);
        }

        public bool Remove(PrimaryKeySchema primaryKey)
        {
            return m_primaryKeys.Remove(primaryKey);
        }

        /// <summary>
        /// For a column in an auto-increment entry, this returns that entry alone. For a column in
        /// a composite key it returns the combined key. Otherwise it returns the single entry, or
        /// null when the column is not a key column.
        /// </summary>
        public IPrimaryKey GetColumnPrimaryKey(string columnName)
        {
            var pkDefinition = this.GetDefinitionForColumn(columnName);
            if (pkDefinition != null)
            {
                if (pkDefinition.AutoIncrement)
                    return pkDefinition;

                if (HasCompositeKey)
                    return Key;
            }// if

            return pkDefinition;
        }

        public bool IsPrimaryKey(IColumnSchema column)
        {
            return ((column != null) && (this.GetDefinitionForColumn(column.Name) != null));
        }

        public PrimaryKeySchema GetDefinitionForColumn(string columnName)
        {
            return m_primaryKeys.FirstOrDefault(pk => String.Equals(pk.ColumnName, columnName, StringComparison.InvariantCultureIgnoreCase));
        }

        public IEnumerable<PrimaryKeySchema> GetAllDefinitions()
        {
            return m_primaryKeys.AsReadOnly();
        }

        private PrimaryKeySchema GetAutoIncrementedPrimaryKey()
        {
            return m_primaryKeys.FirstOrDefault(pk => pk.AutoIncrement);
        }

        /// <summary>
        /// Equal only with the same count and entries that match pairwise in insertion order, so
        /// the same keys added in a different order compare unequal.
        /// </summary>
        public bool Equals(PrimaryKeyCollection other)
        {
            return ((other != null) && m_primaryKeys.Count == other.m_primaryKeys.Count
                && m_primaryKeys.Zip(other.m_primaryKeys, (pk, otherPk) => pk.Equals(otherPk)).All(equal => equal));
        }
    }
}
