using System;
using System.Collections.Generic;
using System.Linq;
using AS.Tools.Database.Share.Schemas;

namespace AS.Tools.Database.Schemas
{
    internal class DatabaseSchema : IDatabaseSchema, IEquatable<IDatabaseSchema>
    {
        public TableCollection Tables { get; private set; }

        ITableCollection IDatabaseSchema.Tables
        { get { return this.Tables; } }


        internal DatabaseSchema()
        {
            this.Tables = new TableCollection();
        }

        /// <summary>
        /// The result is copied into a read-only list, so callers cannot reorder or change the
        /// sorted result.
        /// </summary>
        IEnumerable<ITableSchema> IDatabaseSchema.GetTableCreationOrder()
        {
            return this.GetTableSortedByDependencies().OfType<ITableSchema>().ToList().AsReadOnly();
        }

        /// <summary>
        /// Orders tables so that each one comes after the tables its foreign keys point to. Self
        /// references are ignored, and names are matched without regard to case. Example: A
        /// references B and B references nothing. On the first pass A is skipped and B is added. On
        /// the second pass A is added, giving B, A.
        /// </summary>
        public IEnumerable<TableSchema> GetTableSortedByDependencies()
        {
            // enumerates tables ordered by their references
            var tables = this.Tables.OfType<TableSchema>().ToList();
            var result = new List<TableSchema>();

            // perform an order by on tables by using the associated constraints
            while (tables.Any())
            {
                // Used to spot a pass that placed no table. Without that check a cycle would loop
                // forever.
                var remainingTablesCount = tables.Count;

                // iterate through all tables and add tables that doesn't depend from other tables
                for (int i = 0; i < tables.Count; )
                {
                    var currentTable = tables[i];

                    // verify if a table has forein keys
                    if (currentTable.ForeignKeys.HasForeignKey)
                    {
                        // retrieve tables referenced needed by the current table
                        var requiredTables = currentTable.ForeignKeys.Keys
                            .Select(fk => fk.ReferencedTableName)
                            .Distinct()
                            .ToList();

                        var tablesMissingForeignKey = tables
                            .Where(t => requiredTables.Contains(t.Name, StringComparer.InvariantCultureIgnoreCase))
                            .Where(t => (t != currentTable))   // ignore self-referencing tables
                            .ToList();

                        // validate if some required tables still need to be created first
                        if (tablesMissingForeignKey.Any())
                        {
                            // i only moves forward when a table is skipped. After Remove, the next
                            // table shifts into slot i.
                            i++;
                            continue;
                        }
                    }

                    result.Add(currentTable);
                    tables.Remove(currentTable);
                }

                // we have to ensure that we don't have this scenario where there is no tables that could be added :
                //   A) TABLE_A has a FK to TABLE_B
                //   B) TABLE_B has a FK to TABLE_A
                // 
                // if we didn't sort a single table during our pass then...
                if (remainingTablesCount == tables.Count)
                {
                    // just add the remaining tables in random order and get out
                    result.AddRange(tables);
                    break;
                }
            }// while

            return result.AsReadOnly();
        }

        public DatabaseSchema Clone()
        {
            var clone = new DatabaseSchema();
            // Only TableSchema entries are copied. Any other ITableSchema in the collection is
            // left out of the clone.
            foreach (TableSchema table in this.Tables.OfType<TableSchema>())
                clone.Tables.Add(table.Clone());

            return clone;
        }

        public override string ToString()
        {
            return ("{ " + string.Join(", ", Tables.Select(t => t.Name)) + " }");
        }

        public bool Equals(IDatabaseSchema other)
        {
            var otherDatabaseSchema = (other as DatabaseSchema);
            return ((otherDatabaseSchema != null)
                && EqualityComparer<TableCollection>.Default.Equals(Tables, otherDatabaseSchema.Tables));
        }
    }
}
