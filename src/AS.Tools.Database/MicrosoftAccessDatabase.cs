/*
 * Reads a Microsoft Access file through the ACE OLE DB provider and acts only as a data source. It
 * exports table schemas, marking auto-increment columns as primary keys, loads whole tables into
 * DataTables, and hands out a reader that streams rows table by table. The connection string is
 * built once in the constructor. ExportDatabaseSchema and GetDataTable each open and close their
 * own connection, while DatabaseReader owns one connection that the caller opens and later
 * disposes. TableReader wraps one open data reader and falls back to the patcher's alternate
 * column names when a schema name is missing. The import and validation members throw
 * NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.IO;
using AS.Tools.Database.Common;
using AS.Tools.Database.DA;
using AS.Tools.Database.MicrosoftAccess;
using AS.Tools.Database.Schemas;
using AS.Tools.Database.Share.Reporting;
using AS.Tools.Database.Share.Schemas;
using CtrlLibrary.Extensions;

namespace AS.Tools.Database
{
    internal class MicrosoftAccessDatabase:  IDatabase
    {
        /// <summary>
        /// Held as a CryptoString because it may embed the database password; ConnectionString
        /// hands it out as a plain String.
        /// </summary>
        private readonly CryptoString      m_connectionString;

        public String                   ConnectionString => m_connectionString;
        public String                   Name { get;}
        /// <summary>
        /// Passed to every progress call here and copied into each DatabaseReader when it is
        /// created, so changing it later does not reach readers already handed out.
        /// </summary>
        public IReportingServices       ReportingServices { get; set; }

        internal MicrosoftAccessDatabase( String path, CryptoString password )
        {
            if ( path == null )
                throw new ArgumentNullException( nameof( path ) );

            // Only the file-name part is kept, e.g. a path ending in shop.accdb gives the Name
            // shop.accdb.
            Name = Path.GetFileName( path );

            // Without a password the string carries only the provider and data source; with one,
            // the Jet OLEDB:Database Password property is appended, with the password formatted in
            // from the CryptoString.
            if ( !password.HasValue )
                m_connectionString   = "Provider=Microsoft.ACE.OLEDB.12.0;DATA SOURCE = " + path + ";";
            else
                m_connectionString = string.Format( "Provider=Microsoft.ACE.OLEDB.12.0;DATA SOURCE = {0}; Jet OLEDB:Database Password={1}", path, password );
        }

        /// <summary>
        /// Counts the tables first so the progress maximum is known before the loop. It then
        /// completes each table definition from the adapter with its auto-increment keys before
        /// adding it to the schema. If any table fails, the exception propagates past CompleteTask
        /// and the using block still closes the connection.
        /// </summary>
        public IDatabaseSchema ExportDatabaseSchema( )
        {
            var schema  = new DatabaseSchema( );

            using ( var connection  = new OleDbConnection( ConnectionString ) )
            {
                connection.Open( );

                // The same TABLE_TYPE filter drives both the count and the enumeration, so the
                // task maximum equals the number of increments made in the loop.
                var adapter     = new SchemaTablesAdapter { TABLE_TYPE = "TABLE" };
                var count       = adapter.GetTableCount( connection );

                // The inner call's return value is passed as the first argument of the outer call,
                // so the header is written before the line with the table count.
                ProgressReporterUtil.WriteLineToLog( ProgressReporterUtil.WriteHeaderToLog( ReportingServices, "#TdConvDbExportSchemaFor{0}Header", Name ), "#TdConvDbFoundTables{0}", count );
                ProgressReporterUtil.StartTask( ProgressReporterUtil.SetTaskMaximum( ReportingServices, CONST_TASKS.ExportAccessSchema, count ), CONST_TASKS.ExportAccessSchema );

                foreach ( var tableDefinition in adapter.GetTableSchemas( connection ) )
                {
                    ProgressReporterUtil.SetTaskDescription( ProgressReporterUtil.WriteLineToLog( ReportingServices, "#TdConvDbExportTableSchema{0}", tableDefinition.Name ), CONST_TASKS.ExportAccessSchema, "#TdConvDbExportTableSchema{0}", tableDefinition.Name );

                    ExportTableSchema( connection, tableDefinition );

                    schema.Tables.Add( tableDefinition );

                    ProgressReporterUtil.IncrementTaskProgress( ReportingServices, CONST_TASKS.ExportAccessSchema );
                }

                // Reached only after every table has been exported without an exception.
                ProgressReporterUtil.CompleteTask( ReportingServices, CONST_TASKS.ExportAccessSchema );
            }

            return schema;
        }

        /// <summary>
        /// Runs the table's select query only through FillSchema, which reads column metadata
        /// without loading rows, to find auto-increment columns. Each such column either sets
        /// AutoIncrement on its existing primary key definition or gets a new key definition.
        /// </summary>
        private void ExportTableSchema( OleDbConnection connection, TableSchema tableSchema )
        {
            if ( connection == null )
                throw new ArgumentNullException( nameof( connection ) );
            if ( tableSchema == null )
                throw new ArgumentNullException( nameof( tableSchema ) );

            using ( var command = connection.CreateCommand( ) )
            {
                command.CommandText = QueryBuilder.GenerateSelectTableQuery( tableSchema );

                var dataTable = new DataTable( tableSchema.Name );
                var adapter   = new OleDbDataAdapter( command );
                adapter.FillSchema( dataTable, SchemaType.Source );

                foreach ( DataColumn item in dataTable.Columns )
                {
                    if ( item.AutoIncrement )
                    {
                        var key = tableSchema.PrimaryKeys.GetDefinitionForColumn( item.ColumnName );
                        if ( key == null )
                        {
                            // A new entry reuses the table's existing primary key name when there
                            // is one, so the column joins that key; otherwise the name is built,
                            // e.g. table Orders and column Id give PK_Orders_Id.
                            var keyName = tableSchema.PrimaryKeys.Key?.Name ?? "PK_" + tableSchema.Name + "_" + item.ColumnName;
                            key = new PrimaryKeySchema( keyName ) { TableName = tableSchema.Name, ColumnName = item.ColumnName, AutoIncrement = true };

                            tableSchema.PrimaryKeys.Add( key );
                        }
                        else
                        {
                            key.AutoIncrement = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Loads the entire table into memory on a fresh connection and advances the ExportData
        /// task by the number of rows loaded, e.g. 250 rows add 250. It writes the task description
        /// but neither sets the maximum nor starts that task.
        /// </summary>
        public DataTable GetDataTable( ITableSchema tableSchema )
        {
            if ( tableSchema == null )
                throw new ArgumentNullException( nameof( tableSchema ) );

            using ( var connection  = new OleDbConnection( ConnectionString ) )
            {
                connection.Open( );

                ProgressReporterUtil.SetTaskDescription( ProgressReporterUtil.WriteLineToLog( ReportingServices, "#TdConvDbExportTableData{0}", tableSchema.Name ), CONST_TASKS.ExportData, "#TdConvDbExportTableData{0}", tableSchema.Name );

                using ( var command = connection.CreateCommand( ) )
                {
                    command.CommandText = QueryBuilder.GenerateSelectTableQuery( tableSchema );

                    var table           = new DataTable( tableSchema.Name );
                    var adapter         = new OleDbDataAdapter( command );

                    adapter.Fill( table );

                    ProgressReporterUtil.IncrementTaskProgress( ReportingServices, CONST_TASKS.ExportData, table.Rows.Count );

                    return table;
                }
            }
        }

        /// <summary>
        /// Implemented explicitly, so these members are reachable only through IDatabase, and each
        /// one throws.
        /// </summary>
        bool IDatabase.ValidateDatabaseSchemaCompatibility( IDatabaseSchema databaseSchema )
        {
            throw new NotSupportedException( );
        }

        bool IDatabase.VerifyDatabaseSchema( IDatabaseSchema validationSchema )
        {
            throw new NotSupportedException( );
        }

        /// <summary>
        /// The connection is created here but not opened; the caller must call Open, and disposing
        /// the returned reader closes and disposes that connection.
        /// </summary>
        public IDatabaseDataReader GetDatabaseDataReader( IDatabasePatcher databasePatcher )
        {
            return new DatabaseReader( new OleDbConnection( ConnectionString ), databasePatcher ) { ReportingServices = ReportingServices };
        }

        void IDatabase.ImportDatabaseSchema( IDatabaseSchema databaseSchema )
        {
            throw new NotSupportedException( );
        }

        void IDatabase.ImportDatabase( IDatabaseSchema databaseSchema, IDatabase sourceDatabase, IDatabasePatcher databasePatcher )
        {
            throw new NotSupportedException( );
        }

        /// <summary>
        /// Shares one connection across Contains, GetRowCount and every TableReader it creates, so
        /// Open must be called before any of them.
        /// </summary>
        private sealed class DatabaseReader: IDatabaseDataReader, IDisposable
        {
            private bool m_disposed;
            private readonly OleDbConnection m_connection;
            private readonly IDatabasePatcher m_patcher;


            public IReportingServices ReportingServices { get; set; }

            public DatabaseReader( OleDbConnection connection, IDatabasePatcher patcher )
            {
                if ( connection == null )
                    throw new ArgumentNullException( nameof( connection ) );
                if ( patcher == null )
                    throw new ArgumentNullException( nameof( patcher ) );

                m_connection      = connection;
                m_patcher         = patcher;
            }

            public void Open( )
            {
                m_connection.Open( );
            }

            public void Close( )
            {
                m_connection.Close( );
            }

            /// <summary>
            /// Checks that the table exists first, so a table absent from the file yields 0 instead
            /// of a failing count query.
            /// </summary>
            public int GetRowCount( ITableSchema tableSchema )
            {
                if ( tableSchema == null )
                    throw new ArgumentNullException( nameof( tableSchema ) );

                if ( Contains( tableSchema ) )
                {
                    using ( var command = m_connection.CreateCommand( ) )
                    {
                        command.CommandText = QueryBuilder.GenerateCountTableRowsQuery( tableSchema );

                        return command.ExecuteScalar( ).ConvertTo<Int32>( );
                    }
                }

                return 0;
            }

            /// <summary>
            /// Asks the OLE DB schema for rows matching the table name; a single matching row is
            /// enough to report the table as present.
            /// </summary>
            public Boolean Contains( ITableSchema tableSchema )
            {
                if ( tableSchema == null )
                    throw new ArgumentNullException( nameof( tableSchema ) );

                var adapter = new SchemaTablesAdapter { TABLE_NAME = tableSchema.Name };

                var schemaTable = adapter.GetSchema( m_connection );
                return schemaTable.Rows.Count > 0;
            }

            /// <summary>
            /// The command and reader are not disposed here; TableReader takes ownership and
            /// releases both in its Dispose. While the reader is open, the shared connection is
            /// busy serving it.
            /// </summary>
            public ITableDataReader GetTableReader( ITableSchema tableSchema )
            {
                if ( tableSchema == null )
                    throw new ArgumentNullException( "tableSchema" );

                var command = m_connection.CreateCommand( );
                command.CommandText = QueryBuilder.GenerateSelectAllTableQuery( tableSchema );

                // The generated query text is traced before execution, so it shows up even if
                // ExecuteReader throws.
                ProgressReporterUtil.WriteLineToTrace( ReportingServices, command.CommandText );

                return new TableReader( tableSchema.Name, command, command.ExecuteReader( ), m_patcher );
            }

            /// <summary>
            /// Passes false because the call comes from code rather than a finalizer, so the
            /// connection is closed and disposed; m_disposed turns repeated calls into no-ops.
            /// </summary>
            public void Dispose( )
            {
                Dispose( false );
                GC.SuppressFinalize( this );
            }

            private void Dispose( Boolean a_finaliser )
            {
                if ( !m_disposed )
                {
                    if ( !a_finaliser )
                    {
                        OnDispose( );
                    }

                    m_disposed = true;
                }
            }

            private void OnDispose( )
            {
                Close( );
                m_connection.Dispose( );
            }
        }
        /// <summary>
        /// Wraps one open data reader for a single table. The column names are captured once at
        /// construction, so later lookups are answered from that set.
        /// </summary>
        private sealed class TableReader: ITableDataReader
        {
            private readonly OleDbCommand          m_command;
            private readonly OleDbDataReader       m_reader;
            private readonly IDatabasePatcher      m_patcher;

            public String                          TableName { get; }
            /// <summary>
            /// Compares case-insensitively, so a schema column CustomerID matches a file column
            /// named customerid.
            /// </summary>
            private readonly HashSet<String>        m_columns = new HashSet<String>( StringComparer.InvariantCultureIgnoreCase );

            public TableReader( String tableName, OleDbCommand command, OleDbDataReader reader, IDatabasePatcher patcher )
            {
                if ( reader == null )
                    throw new ArgumentNullException( nameof( reader ) );
                if ( patcher == null )
                    throw new ArgumentNullException( nameof( patcher ) );

                TableName   = tableName;

                m_command   = command;
                m_reader    = reader;
                m_patcher   = patcher;

                for ( var i = 0; i < m_reader.FieldCount; i++ )
                {
                    m_columns.Add( m_reader.GetName( i ) );
                }
            }

            public Boolean Read( )
            {
                return m_reader.Read( );
            }

            /// <summary>
            /// Tries the schema name first, then the patcher's alternate name; a null or empty
            /// alternate means the column is treated as absent.
            /// </summary>
            public Boolean Contains( IColumnSchema columnSchema )
            {
                var columnName  = columnSchema.Name;
                if ( !Contains( columnName ) )
                {
                    var alternativeColumnName   = m_patcher.GetAlternateColumnName( columnSchema );
                    if ( !String.IsNullOrEmpty( alternativeColumnName ) )
                        return Contains( alternativeColumnName );

                    return false;
                }

                return true;
            }

            private Boolean Contains( String columnName )
            {
                return m_columns.Contains( columnName );
            }

            /// <summary>
            /// Uses the alternate name only when the schema name is missing and the alternate name
            /// exists. Otherwise it reads by the schema name, so a column found under neither name
            /// is left to the data reader's own indexer.
            /// </summary>
            public object this[ IColumnSchema columnSchema ]
            {
                get
                {
                    if ( columnSchema == null )
                        throw new ArgumentNullException( nameof( columnSchema ) );

                    if ( !Contains( columnSchema.Name ) )
                    {
                        var alt     = m_patcher.GetAlternateColumnName( columnSchema );
                        if ( !string.IsNullOrEmpty( alt ) && Contains( alt ) )
                        {
                            return m_reader[ alt ];
                        }
                    }

                    return m_reader[ columnSchema.Name ];
                }
            }

            /// <summary>
            /// The reader is disposed before the command that produced it.
            /// </summary>
            public void Dispose( )
            {
                m_reader.Dispose( );
                m_command.Dispose( );
            }
        }
    }
}
