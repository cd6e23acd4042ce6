/*
 * Keeps a database's tables, unique by name ignoring case, with lookup by name returning null when
 * no table matches. Enumeration yields the tables sorted by name, while Equals compares the
 * underlying list in insertion order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AS.Tools.Database.Share.Schemas;

namespace AS.Tools.Database.Schemas
{
    internal class TableCollection : ITableCollection, IEquatable<TableCollection>
    {
        private readonly List<TableSchema> m_tables
            = new List<TableSchema>();

        public int Count
        { get { return m_tables.Count; } }

        public TableSchema this[string tableName]
        {
            get { return m_tables.FirstOrDefault(t => String.Equals(tableName, t.Name, StringComparison.InvariantCultureIgnoreCase)); }
        }

        ITableSchema ITableCollection.this[string tableName]
        {
            get { return this[tableName]; }
        }


        public IEnumerator<ITableSchema> GetEnumerator()
        {
            // OrderBy uses the default culture-sensitive string comparer, so enumeration order can
            // differ from insertion order.
            return m_tables.OrderBy(t => t.Name).GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        public void Add(TableSchema table)
        {
            if (table == null) throw new ArgumentNullException("table");

            // Adding Orders when ORDERS already exists throws, because the indexer matches names
            // ignoring case.
            if (this[table.Name] != null)
                throw new InvalidOperationException("The schema already contains a '" + table.Name + "' table");

            m_tables.Add(table);
        }

        public bool Remove(TableSchema table)
        {
            if (table == null) throw new ArgumentNullException("table");

            return m_tables.Remove(table);
        }

        /// <summary>
        /// Tables are paired in insertion order, not in the sorted order GetEnumerator returns.
        /// </summary>
        public bool Equals(TableCollection other)
        {
            return ((other != null) && m_tables.Count == other.m_tables.Count
                && m_tables.Zip(other.m_tables, (table, otherTable) => table.Equals(otherTable)).All(equal => equal));
        }
    }
}
