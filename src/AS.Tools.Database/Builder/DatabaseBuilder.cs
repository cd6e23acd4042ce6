using AS.Tools.Database.Schemas;
using AS.Tools.Database.Share.Reporting;
using AS.Tools.Database.Share.Schemas;
using System;

namespace AS.Tools.Database.Builder
{
    /// <summary>
    /// Build a database in memory based on SQLite Data Types 
    /// </summary>
    public class DatabaseBuilder
    {
        #region fields
        
        private readonly DatabaseSchema m_databaseSchema;

        #endregion

        #region constructors

        /// <summary>
        /// Private, so instances come only from Create().
        /// </summary>
        private DatabaseBuilder()
        {
            m_databaseSchema = new DatabaseSchema();
        }

        #endregion

        #region methods

        /// <summary>
        /// Internal handler for catching log message from the <see cref="AccessToSQLiteNormaliser"/>
        /// </summary>
        internal IReportingServices ReportingServices { get; set; }

        /// <summary>
        /// Creates a new instance of the <see cref="DatabaseBuilder"/> class
        /// </summary>
        /// <returns></returns>
        public static DatabaseBuilder Create()
        {
            return new DatabaseBuilder();
        }

        /// <summary>
        /// Checks if the database contains a table
        /// </summary>
        public bool ContainsTable(string tableName)
        {
            // A table counts as present when the Tables indexer returns non-null for the name.
            return m_databaseSchema.Tables[tableName] != null;
        }

        /// <summary>
        /// Adds a table to the database
        /// </summary>
        /// <param name="table">the tableschema</param>
        /// <returns>the database</returns>
        public DatabaseBuilder AddTable(ITableSchema table)
        {
            if(table == null)
            {
                throw new ArgumentNullException("table");
            }

            // TableSchema instances are stored as given, and any other ITableSchema is normalised
            // first. Either way, ToSchema normalises every table again.
            TableSchema normalisedSchema = table as TableSchema;
            if (normalisedSchema == null)
            {
                normalisedSchema = AccessToSQLiteNormaliser.NormaliseSchema(table);
            }

            m_databaseSchema.Tables.Add(normalisedSchema);

            return this;
        }

        /// <summary>
        /// Converts and normalises the datatypes to sqlite database schema
        /// </summary>
        public IDatabaseSchema ToSchema()
        {
            // Builds a new normalised schema on each call and leaves the stored tables unchanged.
            // With no ReportingServices set, log lines go to the console.
            return AccessToSQLiteNormaliser.NormaliseSchema(m_databaseSchema, ReportingServices);
        }

        #endregion
    }
}
