/*
 * Represents one table: its name plus column, primary key, foreign key and index collections, each
 * created with this table as owner. Clone rebuilds an independent copy by cloning each element
 * into a fresh table through the collections' Add methods. Equals compares the name and all four
 * collections.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using AS.Tools.Database.Share.Schemas;
using CtrlLibrary.Extensions;
using AS.Tools.Database.Common;

namespace AS.Tools.Database.Schemas
{
    internal class TableSchema : ITableSchema, IEquatable<ITableSchema>
    {
        public string Name { get; internal set; }

        public ColumnCollection Columns { get; private set; }

        public PrimaryKeyCollection PrimaryKeys { get; private set; }

        public ForeignKeyCollection ForeignKeys { get; private set; }

        public IndexCollection Indexes { get; private set; }


        IColumnCollection ITableSchema.Columns
        { get { return this.Columns; } }

        IPrimaryKeyCollection ITableSchema.PrimaryKeys
        { get { return this.PrimaryKeys; } }

        IForeignKeyCollection ITableSchema.ForeignKeys
        { get { return this.ForeignKeys; } }

        IIndexCollection ITableSchema.Indexes
        { get { return this.Indexes; } }


        /// <summary>
        /// Each collection receives this table so that elements added later are tied to it;
        /// PrimaryKeyCollection, for instance, sets Table on every key it accepts.
        /// </summary>
        internal TableSchema()
        {
            this.Columns = new ColumnCollection(this);
            this.PrimaryKeys = new PrimaryKeyCollection(this);
            this.ForeignKeys = new ForeignKeyCollection(this);
            this.Indexes = new IndexCollection(this);
        }

        /// <summary>
        /// Elements are copied through each collection's Add rather than shared, so the clone owns
        /// fresh objects and every addition passes the same checks as the original did.
        /// </summary>
        public TableSchema Clone()
        {
            var clone = new TableSchema() { Name = this.Name };
            foreach (ColumnSchema column in Columns.OfType<ColumnSchema>())
                clone.Columns.Add(column.Clone());

            foreach (PrimaryKeySchema pk in PrimaryKeys.GetAllDefinitions())
                clone.PrimaryKeys.Add(pk.Clone());

            foreach (ForeignKeySchema fk in ForeignKeys.GetAllDefinitions())
                clone.ForeignKeys.Add(fk.Clone());

            foreach (IndexSchema index in Indexes.GetIndexDefinitions())
                clone.Indexes.Add(index.Clone());

            return clone;
        }

        /// <summary>
        /// For a table Orders with columns Id and Total this yields Orders, then Id, Total inside
        /// parentheses, with spacing between parts set by AppendToken.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append(Name).AppendToken("(")
                .AppendToken(string.Join(", ", Columns.Select(c => c.Name)))
                .AppendToken(")");

            return sb.ToString();
        }

        /// <summary>
        /// The name is compared with ordinal, case-sensitive ==, unlike the case-insensitive
        /// lookups in the collections. EqualityComparer.Default calls PrimaryKeyCollection's
        /// IEquatable Equals, which requires keys in the same order.
        /// </summary>
        public bool Equals(ITableSchema other)
        {
            var otherTable = (other as TableSchema);
            return ((otherTable != null)
                && Name == otherTable.Name
                && EqualityComparer<ColumnCollection>.Default.Equals(Columns, otherTable.Columns)
                && EqualityComparer<PrimaryKeyCollection>.Default.Equals(PrimaryKeys, otherTable.PrimaryKeys)
                && EqualityComparer<ForeignKeyCollection>.Default.Equals(ForeignKeys, otherTable.ForeignKeys)
                && EqualityComparer<IndexCollection>.Default.Equals(Indexes, otherTable.Indexes));
        }
    }
}
