using AS.Tools.Database.Schemas;
using AS.Tools.Database.Share.Schemas;
using System;

namespace AS.Tools.Database.Builder
{
    /// <summary>
    /// Creates a table for a database
    /// </summary>
    public class TableBuilder
    {
        #region props

        /// <summary>
        /// Internal accessible property for the the table
        /// </summary>
        internal TableSchema Schema { get; }

        #endregion

        #region constructor

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="table">the table to be created</param>
        private TableBuilder(TableSchema table)
        {
            // The constructor is private, so instances come only from CreateTable or FromSchema.
            if (table == null)
            {
                throw new ArgumentNullException("table");
            }

            // Column and key builders write straight into this schema, so the table changes as
            // soon as their Add is called.
            Schema = table;
        }
        
        #endregion

        #region methods

        /// <summary>
        /// Creates a new table
        /// </summary>
        /// <param name="tableName">the name of the table</param>
        /// <returns>A table instance</returns>
        public static TableBuilder CreateTable(string tableName)
        {
            if(tableName == null)
            {
                throw new ArgumentNullException("tableName");
            }

            if(String.IsNullOrEmpty(tableName))
            {
                throw new ArgumentException("tableName");
            }

            return new TableBuilder(new TableSchema()
            {
                Name = tableName,
            });
        }

        /// <summary>
        /// Builds a new table based on a <see cref="ITableSchema"/>
        /// </summary>
        public static TableBuilder FromSchema(ITableSchema schema)
        {
            if (schema == null)
            {
                throw new ArgumentNullException("schema");
            }

            // Builder calls after this act on the normaliser's result, not on the schema passed
            // in.
            return new TableBuilder(AccessToSQLiteNormaliser.NormaliseSchema(schema));
        }

        /// <summary>
        /// Declares a new column for the table
        /// </summary>
        /// <param name="columnName">The name of the column</param>
        /// <param name="dbType">The data type for the column</param>
        /// <returns>A column configuration instance</returns>
        public ColumnBuilder DeclareColumn(string columnName, DbDataType dbType)
        {
            if (columnName == null)
            {
                throw new ArgumentNullException("columnName");
            }

            if (String.IsNullOrWhiteSpace(columnName))
            {
                throw new ArgumentException("columnName");
            }

            return new ColumnBuilder(this, columnName, dbType, false, false);
        }

        /// <summary>
        /// Declares a new primary key column for the table. This column will automatically be assigned as not null.
        /// </summary>
        /// <param name="columnName">The name of the column</param>
        /// <param name="dbType">The data type for the column</param>
        /// <returns>A column configuration instance</returns>
        public ColumnBuilder DeclarePrimarykeyColumn(string columnName, DbDataType dbType)
        {
            if (columnName == null)
            {
                throw new ArgumentNullException("columnName");
            }

            if (String.IsNullOrWhiteSpace(columnName))
            {
                throw new ArgumentException("columnName");
            }

            // A primary key column without auto increment; the caller picks the data type.
            return new ColumnBuilder(this, columnName, dbType, true, false);
        }

        /// <summary>
        /// Declares a new primary key column for the table with auto increment enabled. This column will automatically be assigned as not null.
        /// </summary>
        /// <param name="columnName">The name of the column</param>
        /// <returns>A column configuration instance</returns>
        public ColumnBuilder DeclarePrimarykeyAutoIncrementColumn(string columnName)
        {
            if (columnName == null)
            {
                throw new ArgumentNullException("columnName");
            }

            if (String.IsNullOrWhiteSpace(columnName))
            {
                throw new ArgumentException("columnName");
            }

            // Auto increment columns always get Int32; callers cannot choose a type.
            return new ColumnBuilder(this, columnName, DbDataType.Int32, true, true);
        }

        /// <summary>
        /// Declares a new foreign key constraint for the table
        /// </summary>
        /// <param name="referencedTable">the name of the references table</param>
        /// <returns>A constraint configuration instance</returns>
        public ForeignKeyBuilder DeclareForeignKeyTo(string referencedTable)
        {
            if (referencedTable == null)
            {
                throw new ArgumentNullException("referencedTable");
            }

            // Whitespace-only names pass here; ForeignKeyBuilder applies the same check.
            if (String.IsNullOrEmpty(referencedTable))
            {
                throw new ArgumentException("referencedTable");
            }

            return new ForeignKeyBuilder(this, referencedTable);
        }

        /// <summary>
        /// Generates indexes for the table. This method will index all primary and foreign keys columns
        /// </summary>
        public TableBuilder GenerateIndexes()
        {
            // Only columns and keys already added through their builders' Add are seen, so call
            // this after all of them.
            if (Schema.PrimaryKeys.HasPrimaryKey)
            {
                //all primary key need to be indexed
                string groupId = Guid.NewGuid().ToString();
                // All primary key columns share one group id, so they form one composite unique
                // index marked as the primary key.
                foreach (string pk in Schema.PrimaryKeys.Key.ColumnNames)
                {
                    Schema.Indexes.Add(new IndexSchema(groupId)
                    {
                        ColumnName = pk,
                        IsPrimaryKey = true,
                        IsUnique = true,
                    });
                }
            }

            if (Schema.ForeignKeys.HasForeignKey)
            {
                //every foreign key need an index
                foreach (IForeignKey fkSchema in Schema.ForeignKeys.Keys)
                {
                    // A new group id for each foreign key: the columns of one key share an index,
                    // and separate keys never share one.
                    string groupId = Guid.NewGuid().ToString();
                    foreach (string fk in fkSchema.ColumnNames)
                    {
                        Schema.Indexes.Add(new IndexSchema(groupId)
                        {
                            ColumnName = fk,
                        });
                    }
                }
            }

            return this;
        }

        /// <summary>
        /// Converts and normalises the datatypes to sqlite table schema
        /// </summary>
        public ITableSchema ToSchema()
        {
            // Normalisation runs on every call, so the result reflects the columns and keys added
            // up to that point.
            return AccessToSQLiteNormaliser.NormaliseSchema(Schema);
        }

        #endregion
    }
}
