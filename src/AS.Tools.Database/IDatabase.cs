/*
 * A database the converter reads and writes. Its schema can be exported, checked and imported, its
 * tables read whole or through a patcher-driven reader, and its data imported from another
 * database.
 */
namespace AS.Tools.Database {
    using System;
    using System.Data;
    using Share.Schemas;

    public interface IDatabase {
        String Name { get; }
        IDatabaseSchema ExportDatabaseSchema();
        DataTable GetDataTable(ITableSchema tableSchema);
        bool ValidateDatabaseSchemaCompatibility(IDatabaseSchema databaseSchema);
        bool VerifyDatabaseSchema(IDatabaseSchema validationSchema);
        IDatabaseDataReader GetDatabaseDataReader(IDatabasePatcher databasePatcher);
        void ImportDatabaseSchema(IDatabaseSchema databaseSchema);
        void ImportDatabase(IDatabaseSchema databaseSchema, IDatabase sourceDatabase, IDatabasePatcher databasePatcher);
    }
}
