/*
 * Collects pairs of a local column and a referenced column for one foreign key, then writes them
 * into the owning table builder's schema when Add is called. DeclareReference may be called any
 * number of times before Add, and each call appends a pair in call order. Add turns every pair
 * into its own ForeignKeySchema entry, and all entries share one group id so that a composite key
 * stays a single constraint.
 */
using AS.Tools.Database.Schemas;
using AS.Tools.Database.Share.Schemas;
using System;
using System.Collections.Generic;

namespace AS.Tools.Database.Builder
{
    /// <summary>
    /// Creates a new foreign key
    /// </summary>
    public class ForeignKeyBuilder
    {
        #region fields
        /// <summary>
        /// Pairs are kept in declaration order with the local column first, and duplicate pairs are
        /// not filtered out.
        /// </summary>
        private readonly List<Tuple<string, string>> m_columnPairs = new List<Tuple<string, string>>();
        private readonly TableBuilder m_tableBuilder;
        private readonly string m_referencedTable;

        #endregion

        #region c'tors

        /// <summary>
        /// Initializes a new instance of the <see cref="ForeignKeyBuilder"/> class
        /// </summary>
        internal ForeignKeyBuilder(TableBuilder tableBuilder, string referencedTable)
        {
            if (referencedTable == null)
            {
                throw new ArgumentNullException("referencedTable");
            }

            // Only the empty string is rejected here, so a whitespace-only table name passes,
            // unlike the column names checked in DeclareReference.
            if (String.IsNullOrEmpty(referencedTable))
            {
                throw new ArgumentException("referencedTable");
            }

            m_tableBuilder = tableBuilder;
            m_referencedTable = referencedTable;
        }

        #endregion

        #region methods

        /// <summary>
        /// Declares a column to be apart of the foreign key
        /// </summary>
        /// <param name="localColumnName">the name of the local column</param>
        /// <param name="referencedColumnName">the name of the referenced column</param>
        public ForeignKeyBuilder DeclareReference(string localColumnName, string referencedColumnName)
        {
            if (localColumnName == null)
            {
                throw new ArgumentNullException("localColumnName");
            }

            if (String.IsNullOrWhiteSpace(localColumnName))
            {
                throw new ArgumentException("localColumnName");
            }

            if (referencedColumnName == null)
            {
                throw new ArgumentNullException("referencedColumnName");
            }

            if (String.IsNullOrWhiteSpace(referencedColumnName))
            {
                throw new ArgumentException("referencedColumnName");
            }

            m_columnPairs.Add(new Tuple<string, string>(localColumnName, referencedColumnName));

            return this;
        }

        /// <summary>
        /// Adds the foreign key to the table
        /// </summary>
        /// <returns></returns>
        public TableBuilder Add()
        {
            // One fresh id for the whole batch groups all pairs into one key. Calling Add a second
            // time writes the same pairs again under a new id. With no declared pairs, nothing is
            // added and the table builder comes back unchanged.
            string groupId = Guid.NewGuid().ToString();
            foreach (Tuple<string, string> columnPairs in m_columnPairs)
            {
                m_tableBuilder.Schema.ForeignKeys.Add(new ForeignKeySchema(groupId)
                {
                    TableName = m_tableBuilder.Schema.Name,
                    ReferencedTableName = m_referencedTable,
                    ColumnName = columnPairs.Item1,
                    ReferencedColumnName = columnPairs.Item2,
                    Deferrable = true
                });
            }

            // Returning the table builder lets the fluent chain go on with more columns or keys.
            return m_tableBuilder;
        }

        #endregion
    }
}
