/*
 * Describes one column of a primary key, identified by key name and column name. Through
 * IPrimaryKey it is exposed as a non-composite key with a single column name. Its table link comes
 * from TableSchemaElement, and nullability is read from that table's matching column.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AS.Tools.Database.Share.Schemas;
using CtrlLibrary.Extensions;

namespace AS.Tools.Database.Schemas
{
    internal class PrimaryKeySchema : TableSchemaElement
        , IPrimaryKey, IEquatable<IPrimaryKey>
    {
        public string Name { get; private set; }

        public string ColumnName { get; set; }

        public bool AutoIncrement { get; set; }

        bool IPrimaryKey.IsComposite
        { get { return false; } }

        bool IPrimaryKey.IsNullable
        {
            get
            {
                // Requires Table to be set, as PrimaryKeyCollection.Add does; when the table has
                // no column by that name the key reports not nullable.
                var pkColumn = Table.Columns[ColumnName];
                return ((pkColumn != null) && pkColumn.IsNullable);
            }
        }

        IEnumerable<string> IPrimaryKey.ColumnNames
        {
            get { yield return ColumnName; }
        }


        /// <summary>
        /// A null name raises ArgumentNullException; an empty or whitespace-only name raises
        /// ArgumentException.
        /// </summary>
        internal PrimaryKeySchema(string primaryKeyName)
        {
            if (primaryKeyName == null)
                throw new ArgumentNullException("primaryKeyName");

            if (string.IsNullOrWhiteSpace(primaryKeyName))
                throw new ArgumentException("primaryKeyName");

            this.Name = primaryKeyName;
        }

        /// <summary>
        /// Name, table name and the column list compare case-insensitively; AutoIncrement takes no
        /// part in equality.
        /// </summary>
        public bool Equals(IPrimaryKey other)
        {
            return ((other != null)
                && StringComparer.InvariantCultureIgnoreCase.Equals(Name, other.Name)
                    && StringComparer.InvariantCultureIgnoreCase.Equals(TableName, other.TableName)
                    // validate that all columns are equal
                    && ((IPrimaryKey)this).ColumnNames
                        .SequenceEqual(other.ColumnNames, StringComparer.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// The clone receives TableName but no Table, so it stays detached until a
        /// PrimaryKeyCollection adds it and sets Table.
        /// </summary>
        public PrimaryKeySchema Clone()
        {
            return new PrimaryKeySchema(Name)
            {
                TableName = TableName,
                ColumnName = ColumnName,
                AutoIncrement = AutoIncrement
            };
        }

        public override string ToString()
        {
            return string.Format("{0} ON ( {1} )", Name, ColumnName);
        }
    }
}
