/*
 * Shapes an import: it can rewrite the schema, skip tables, give a column's alternate name, and
 * supply each column's value or default.
 */
namespace AS.Tools.Database {
    using Share.Schemas;

    public interface IDatabasePatcher {
        IDatabaseSchema GetPatchedSchema(IDatabaseSchema databaseSchema);
        bool CanImportTableData(IDatabaseSchema databaseSchema, ITableSchema tableSchema);
        string GetAlternateColumnName(IColumnSchema columnSchema);
        object GetValue(ITableDataReader tableDataReader, IColumnSchema columnSchema);
        object GetDefaultValue(IColumnSchema column);
    }
}
