using System;
using System.Collections.Generic;
using System.Linq;
using AS.Tools.Database.Share.Schemas;

namespace AS.Tools.Database.Schemas
{
    /// <summary>
    ///     An index definition.
    /// </summary>
    internal class IndexSchema : TableSchemaElement, IIndex, IEquatable<IIndex>
    {
        #region IIndex Members Implementation

        /// <summary>
        ///     Gets the name.
        /// </summary>
        /// <value>
        ///     The name.
        /// </value>
        public string Name { get; }

        /// <summary>
        ///     Gets or sets the name of the column.
        /// </summary>
        /// <value>
        ///     The name of the column.
        /// </value>
        public string ColumnName { get; set; }

        /// <summary>
        ///     Gets or sets a value indicating whether this instance is primary key.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is primary key; otherwise, <c>false</c>.
        /// </value>
        public bool IsPrimaryKey { get; set; }

        /// <summary>
        ///     Gets or sets a value indicating whether this instance is unique.
        /// </summary>
        /// <value>
        ///     <c>true</c> if this instance is unique; otherwise, <c>false</c>.
        /// </value>
        public bool IsUnique { get; set; }

        /// <summary>
        /// Gets a value indicating whether this instance is composite.
        /// </summary>
        /// <value><c>true</c> if this instance is composite; otherwise, <c>false</c>.</value>
        bool IIndex.IsComposite => false;

        /// <summary>
        /// Gets the column names.
        /// </summary>
        /// <value>The column names.</value>
        IEnumerable<string> IIndex.ColumnNames
        {
            // This yields one element, which is null if ColumnName is unset. Comparing it with an
            // index of two or more columns therefore never matches.
            get { yield return ColumnName; }
        }
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="IndexSchema" /> class.
        /// </summary>
        /// <param name="indexName">Name of the index.</param>
        internal IndexSchema(string indexName)
        {
            // This check comes before the whitespace test, which is also true for null and would
            // throw ArgumentException instead of ArgumentNullException.
            if (indexName == null)
                throw new ArgumentNullException(nameof(indexName));
            if (string.IsNullOrWhiteSpace(indexName))
                throw new ArgumentException(nameof(indexName));
            Name = indexName;
        }

        /// <summary>
        ///     Returns an <see cref="IndexSchema" />.
        /// </summary>
        /// <returns>IndexDefinition.</returns>
        public IndexSchema Clone()
        {
            // The name goes through the constructor because it is get-only. Any new settable
            // property must be copied here too.
            return new IndexSchema(Name)
            {
                TableName = TableName,                
                ColumnName = ColumnName,
                IsPrimaryKey = IsPrimaryKey,
                IsUnique = IsUnique
            };
        }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>A <see cref="System.String" /> that represents this instance.</returns>
        public override string ToString()
        {
            // For example, index IX_Name on column LastName gives "IX_Name ON ( LastName )".
            return Name + " ON ( " + ColumnName + " )";
        }

        public bool Equals(IIndex other)
        {
            // Name is compared ordinally and is case-sensitive, while table and column names
            // ignore case under the invariant culture. The unique and primary-key flags must both
            // match.
            return other != null &&
                 Name == other.Name &&
                 string.Equals(TableName, other.TableName, StringComparison.InvariantCultureIgnoreCase) &&
                 IsUnique == other.IsUnique &&
                 IsPrimaryKey == other.IsPrimaryKey &&
                 ((IIndex) this).ColumnNames.SequenceEqual(other.ColumnNames,
                     StringComparer.InvariantCultureIgnoreCase);
        }
    }
}
