using System;
using System.Collections.Generic;
using System.Linq;
using AS.Tools.Database.Share.Schemas;

namespace AS.Tools.Database.Schemas
{
    /// <summary>
    /// Foreign key information.
    /// </summary>
    internal class ForeignKeySchema : TableSchemaElement, IForeignKey, IEquatable<IForeignKey>
    {
        #region IForeignKey Members Implementation

        /// <value>
        /// The name.
        /// </value>
        public string Name { get;  }

        /// <value>
        /// The name of the column.
        /// </value>
        public string ColumnName { get; set; }

        /// <value>
        /// The name of the referenced table.
        /// </value>
        public string ReferencedTableName { get; set; }

        /// <value>
        /// The name of the referenced column.
        /// </value>
        public string ReferencedColumnName { get; set; }

        /// <value>
        /// The update rule.
        /// </value>
        public ForeignKeyRule UpdateRule { get; set; }

        /// <value>
        /// The delete rule.
        /// </value>
        public ForeignKeyRule DeleteRule { get; set; }

        /// <value>
        /// The deferrable.
        /// </value>
        public bool? Deferrable { get; set; }

        /// <summary>
        /// Gets a value indicating whether this instance is composite.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is composite; otherwise, <c>false</c>.
        /// </value>
        bool IForeignKey.IsComposite => false;

        /// <summary>
        /// Gets the column names.
        /// </summary>
        /// <value>
        /// The column names.
        /// </value>
        IEnumerable<string> IForeignKey.ColumnNames
        {
            // This always yields exactly one element, even when ColumnName is unset; in that case
            // the element is null.
            get { yield return ColumnName; }
        }

        /// <summary>
        /// Gets the name of the referenced column names.
        /// </summary>
        /// <value>
        /// The name of the referenced column names.
        /// </value>
        IEnumerable<string> IForeignKey.ReferencedColumnNames
        {
            get { yield return ReferencedColumnName; }
        }
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="ForeignKeySchema"/> class.
        /// </summary>
        /// <param name="foreignKeyName">The foreign key name.</param>
        internal ForeignKeySchema(string foreignKeyName)
        {
            // The null check has to come first. IsNullOrWhiteSpace is also true for null, so
            // swapping the checks would turn a null argument into ArgumentException.
            if (foreignKeyName == null)
                throw new ArgumentNullException(nameof(foreignKeyName));
            if (string.IsNullOrWhiteSpace(foreignKeyName))
                throw new ArgumentException(nameof(foreignKeyName));
            Name = foreignKeyName;
        }

        /// <summary>
        /// Returns a Foreign Key definition.
        /// </summary>
        /// <returns>ForeignKeyDefinition.</returns>
        public ForeignKeySchema Clone()
        {
            // Name is get-only and can only be set through the constructor. Every settable
            // property must be listed here, or the copy keeps that property's default value.
            return new ForeignKeySchema(Name)
            {
                TableName = TableName,                
                ReferencedTableName = ReferencedTableName,
                ColumnName = ColumnName,
                ReferencedColumnName = ReferencedColumnName,
                Deferrable = Deferrable,
                UpdateRule = UpdateRule,
                DeleteRule = DeleteRule
            };
        }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance.
        /// </summary>
        /// <returns>A <see cref="System.String"/> that represents this instance.</returns>
        public override string ToString()
        {
            // For example, name FK_Order with column CustomerId gives "FK_Order ON ( CustomerId
            // )".
            return Name + " ON ( " + ColumnName + " )";
        }

        public bool Equals(IForeignKey other)
        {
            // Name is compared ordinally and is case-sensitive, while table and column names
            // ignore case under the invariant culture. Columns are compared through the interface
            // sequences, so a composite key from another implementation matches only if it has
            // exactly this one column.
            return other != null &&
                Name == other.Name &&
                string.Equals(TableName, other.TableName, StringComparison.InvariantCultureIgnoreCase) &&
                string.Equals(ReferencedTableName, other.ReferencedTableName, StringComparison.InvariantCultureIgnoreCase) &&
                UpdateRule == other.UpdateRule &&
                DeleteRule == other.DeleteRule &&
                EqualityComparer<bool?>.Default.Equals(Deferrable, other.Deferrable) &&
                ((IForeignKey)this).ColumnNames.SequenceEqual(other.ColumnNames,
                    StringComparer.InvariantCultureIgnoreCase) &&
                ((IForeignKey)this).ReferencedColumnNames.SequenceEqual(other.ReferencedColumnNames,
                    StringComparer.InvariantCultureIgnoreCase);
        }
    }
}
