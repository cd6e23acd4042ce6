/*
 * Lists tables from the "Tables" schema collection, filtered by four restrictions, and builds one
 * TableSchema per table. For each table it runs the column, primary key, foreign key and index
 * adapters with TABLE_NAME set to that table and adds their results. Enumeration is lazy: each
 * table yields only after its four follow-up queries finish on the same connection, so the
 * connection is used for the whole enumeration.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using AS.Tools.Database.Schemas;
using CtrlLibrary.Extensions;

namespace AS.Tools.Database.DA
{
    internal class SchemaTablesAdapter
    {
        public string TABLE_CATALOG { get; set; }

        public string TABLE_SCHEMA { get; set; }

        public string TABLE_NAME { get; set; }

        public string TABLE_TYPE { get; set; }

        public DataTable GetSchema(DbConnection connexion)
        {
            if (connexion == null) { throw new ArgumentNullException("connexion"); }

            return connexion.GetSchema("Tables", new[] { TABLE_CATALOG, TABLE_SCHEMA, TABLE_NAME, TABLE_TYPE });
        }

        public int GetTableCount(DbConnection connexion)
        {
            if (connexion == null) { throw new ArgumentNullException("connexion"); }

            // Runs the full Tables query just to count its rows.
            return GetSchema(connexion).Rows.Count;
        }

        public IEnumerable<TableSchema> GetTableSchemas(DbConnection connexion)
        {
            if (connexion == null) { throw new ArgumentNullException("connexion"); }

            foreach (DataRow row in GetSchema(connexion).Rows)
            {
                TableSchema tableSchema = new TableSchema();
                tableSchema.Name = row["TABLE_NAME"].ConvertTo<string>();

                // Only TABLE_NAME is passed to the child adapters. Their catalog and schema
                // restrictions stay null and so are not filtered.
                SchemaColumnsAdapter colSchemaAdpt = new SchemaColumnsAdapter() { TABLE_NAME = tableSchema.Name };

                foreach (var colSchema in colSchemaAdpt.GetColumnSchemas(connexion))
                {
                    tableSchema.Columns.Add(colSchema);
                }

                SchemaPrimaryKeysAdapter pkAdpt = new SchemaPrimaryKeysAdapter() { TABLE_NAME = tableSchema.Name };

                // For connection types other than OLE DB and SQLite, this call throws
                // NotSupportedException partway through enumeration.
                foreach (var pkSchema in pkAdpt.GetPrimaryKeySchemas(connexion))
                {
                    tableSchema.PrimaryKeys.Add(pkSchema);
                }

                SchemaForeignKeysAdapter fkAdpt = new SchemaForeignKeysAdapter() { TABLE_NAME = tableSchema.Name };

                foreach (var fkSchema in fkAdpt.GetForeignKeySchemas(connexion))
                {
                    tableSchema.ForeignKeys.Add(fkSchema);
                }

                SchemaIndexesAdapter idxAdpt = new SchemaIndexesAdapter() { TABLE_NAME = tableSchema.Name };

                foreach (var idxSchema in idxAdpt.GetIndexSchemas(connexion))
                {
                    tableSchema.Indexes.Add(idxSchema);
                }

                yield return tableSchema;
            }
        }
    }
}
