/*
 * Reads column metadata from the ADO.NET "Columns" schema collection and turns each row into a
 * ColumnSchema. The four restriction properties filter the query. GetColumnSchemas calls GetSchema
 * and maps each row lazily, passing default values and type names through the two private helpers.
 * Because GetColumnSchemas is an iterator, the query runs when enumeration starts and uses the
 * property values set at that moment.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using AS.Tools.Database.Schemas;
using AS.Tools.Database.Share.Schemas;
using CtrlLibrary.Extensions;

namespace AS.Tools.Database.DA
{
    internal class SchemaColumnsAdapter
    {
        public string TABLE_CATALOG { get; set; }

        public string TABLE_SCHEMA { get; set; }

        public string TABLE_NAME { get; set; }

        public string COLUMN_NAME { get; set; }

        /// <summary>
        /// The restriction array is in the order catalog, schema, table, column. A null entry
        /// leaves that level unfiltered.
        /// </summary>
        public DataTable GetSchema(DbConnection connexion)
        {
            if (connexion == null) { throw new ArgumentNullException("connexion"); }

            return connexion.GetSchema("Columns", new[] { TABLE_CATALOG, TABLE_SCHEMA, TABLE_NAME, COLUMN_NAME });
        }

        /// <summary>
        /// Because this is an iterator, the null check and the schema query run only on the first
        /// MoveNext, not when the method is called.
        /// </summary>
        public IEnumerable<ColumnSchema> GetColumnSchemas(DbConnection connexion)
        {
            if (connexion == null) { throw new ArgumentNullException("connexion"); }

            foreach (DataRow row in GetSchema(connexion).Rows)
            {
                ColumnSchema columnSchema = new ColumnSchema(row["COLUMN_NAME"].ConvertTo<string>());
                columnSchema.TableName = row["TABLE_NAME"].ConvertTo<string>();
                columnSchema.OrdinalPosition = row["ORDINAL_POSITION"].ConvertTo<Int64>();
                columnSchema.HasDefault = row["COLUMN_HASDEFAULT"].ConvertTo<Boolean>();
                columnSchema.DefaultValue = GetDefaultValue(row["COLUMN_DEFAULT"].ConvertTo<string>());
                columnSchema.IsNullable = row["IS_NULLABLE"].ConvertTo<Boolean>();
                columnSchema.DataType = GetDbDataType(row["DATA_TYPE"].ConvertTo<string>());
                columnSchema.MaxCharSize = row["CHARACTER_MAXIMUM_LENGTH"].ConvertTo<Int64?>();
                columnSchema.MaxOctetSize = row["CHARACTER_OCTET_LENGTH"].ConvertTo<Int64?>();
                columnSchema.NumericPrecision = row["NUMERIC_PRECISION"].ConvertTo<Int32?>();
                columnSchema.NumericScale = row["NUMERIC_SCALE"].ConvertTo<Int16?>();
                columnSchema.DateTimePrecision = row["DATETIME_PRECISION"].ConvertTo<Int64?>();
                columnSchema.Description = row["DESCRIPTION"].ConvertTo<string>();

                yield return columnSchema;
            }
        }

        private static string GetDefaultValue(string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                // Trim removes every leading and trailing single or double quote. For example,
                // "'abc'" becomes abc, and "''" becomes an empty string.
                return value.Trim(new[] { '\'', '\"' });
            }

            // A null or empty default is returned unchanged.
            return value;
        }

        private static DbDataType GetDbDataType(string columnType)
        {
            // BLOB and REAL are mapped by hand: BLOB to Array and REAL to Double. Any other type
            // name goes to TryConvert, and whatever value it assigns to dbDataType is returned.
            if (string.Equals(columnType, "BLOB", StringComparison.InvariantCultureIgnoreCase))
            {
                return DbDataType.Array;
            }

            if (string.Equals(columnType, "REAL", StringComparison.InvariantCultureIgnoreCase))
            {
                return DbDataType.Double;
            }

            DbDataType dbDataType;

            columnType.TryConvert(out dbDataType);

            return dbDataType;
        }
    }
}
