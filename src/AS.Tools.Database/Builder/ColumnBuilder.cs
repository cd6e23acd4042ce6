using AS.Tools.Database.Schemas;
using AS.Tools.Database.SQLite;
using AS.Tools.Database.Share.Schemas;
using System;

namespace AS.Tools.Database.Builder
{
    /// <summary>
    /// Build a column for a table
    /// </summary>
    public class ColumnBuilder
    {
        #region fields

        /// <summary>
        /// Stays null for columns that are not primary keys, so Add only registers a key when one
        /// was declared.
        /// </summary>
        private readonly ColumnSchema m_columnSchema;
        private readonly PrimaryKeySchema m_primaryKey;
        private readonly TableBuilder m_tableBuilder;
        
        #endregion

        #region c'tors

        /// <summary>
        /// Default c'tor
        /// </summary>
        /// <param name="tableBuilder">the table builder</param>
        /// <param name="columnName">name of the column</param>
        /// <param name="dbType">datatype of the column</param>
        /// <param name="isPrimaryKey">the column is a primary key</param>
        internal ColumnBuilder(TableBuilder tableBuilder, string columnName, DbDataType dbType, bool isPrimaryKey, bool isAutoIncrement)
        {
            if (tableBuilder == null)
            {
                throw new ArgumentNullException("tableBuilder");
            }

            m_tableBuilder = tableBuilder;
            m_columnSchema = new ColumnSchema(columnName)
            {
                DataType = dbType,
                IsNullable = true
            };

            if (isPrimaryKey)
            {
                // Every key column of one table gets the same constraint name, e.g. table "Orders"
                // gives "PK_Orders".
                m_primaryKey = new PrimaryKeySchema("PK_" + tableBuilder.Schema.Name)
                {
                    ColumnName = columnName,
                    AutoIncrement = isAutoIncrement
                };

                // see notes on PK: http://www.sqlite.org/lang_createtable.html#primkeyconst
                m_columnSchema.IsNullable = false;
            }
        }
        
        #endregion

        #region methods

        public ColumnBuilder MaxLength(long max)
        {
            // A call sets only one limit: octets for blob affinity, characters for all others.
            if (m_columnSchema.DataType.GetTypeAffinity() == DataTypeAffinity.Blob)
            {
                m_columnSchema.MaxOctetSize = max;
            }
            else
            {
                m_columnSchema.MaxCharSize = max;
            }

            return this;
        }

        /// <summary>
        /// Marks the column as optional
        /// </summary>
        public ColumnBuilder AllowNull(bool allowNull)
        {

            // Runs after the constructor, so this overrides the not-null default given to primary
            // key columns.
            m_columnSchema.IsNullable = allowNull;
            return this;
        }

        /// <summary>
        /// Adds the column to the table
        /// </summary>
        public TableBuilder Add()
        {
            // Until this runs, the column and its key exist only in this builder.
            m_tableBuilder.Schema.Columns.Add(m_columnSchema);

            if (m_primaryKey != null)
            {
                m_tableBuilder.Schema.PrimaryKeys.Add(m_primaryKey);
            }

            return m_tableBuilder;
        }

        #endregion
    }
}
