/*
 * Builds a two-table schema, Customer and Invoice with a foreign key to Customer, through the
 * fluent DatabaseBuilder and TableBuilder. The tests check the SQL that the SQLite QueryBuilder
 * generates from it, that SQLite runs those statements in the schema's creation order, that
 * schemas built alike compare equal, and that blank names are refused. BuildSchema varies only the
 * maximum length of Name, which lets the equality test change a single detail.
 */
using System;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using AS.Tools.Database.Builder;
using AS.Tools.Database.Share.Schemas;
using Xunit;
using QueryBuilder = AS.Tools.Database.SQLite.QueryBuilder;

namespace AS.Tools.Database.Tests
{
    public class SchemaBuilderTests
    {
        /// <summary>
        /// Each ToSchema closes a table's chain and the last one closes the database.
        /// GenerateIndexes is what produces IDX_Invoice_ID_Customer, which the run test later finds
        /// in SQLite.
        /// </summary>
        private static IDatabaseSchema BuildSchema(long nameLength)
        {
            return DatabaseBuilder.Create()
                .AddTable(TableBuilder.CreateTable("Customer")
                    .DeclarePrimarykeyAutoIncrementColumn("ID").Add()
                    .DeclareColumn("Name", DbDataType.StringAnsi).MaxLength(nameLength).AllowNull(false).Add()
                    .GenerateIndexes().ToSchema())
                .AddTable(TableBuilder.CreateTable("Invoice")
                    .DeclarePrimarykeyAutoIncrementColumn("ID").Add()
                    .DeclareColumn("ID_Customer", DbDataType.Int32).Add()
                    .DeclareForeignKeyTo("Customer").DeclareReference("ID_Customer", "ID").Add()
                    .GenerateIndexes().ToSchema())
                .ToSchema();
        }

        [Fact]
        public void BuiltSchemaGivesStatementsThatSQLiteRuns()
        {
            IDatabaseSchema schema = BuildSchema(50);

            ITableSchema invoice = schema.Tables["Invoice"];
            string createInvoice = QueryBuilder.GenerateCreateTableQuery(invoice);
            Assert.Contains("[ID] INTEGER NOT NULL CONSTRAINT [PK_Invoice] PRIMARY KEY AUTOINCREMENT", createInvoice);
            Assert.Contains("CONSTRAINT [FK_Customer_Invoice] FOREIGN KEY ( [ID_Customer] )", createInvoice);
            Assert.Contains("REFERENCES [Customer] ( [ID] )", createInvoice);
            // DEFERRABLE INITIALLY DEFERRED makes SQLite check the foreign key at commit rather
            // than at each statement.
            Assert.Contains("DEFERRABLE INITIALLY DEFERRED", createInvoice);
            Assert.DoesNotContain("ON UPDATE", createInvoice);
            // The string column gets its length limit, NOT NULL and case-insensitive collation.
            Assert.Contains("[Name] VARCHAR(50) NOT NULL COLLATE NOCASE", QueryBuilder.GenerateCreateTableQuery(schema.Tables["Customer"]));
            // Customer comes before Invoice because Invoice references it.
            Assert.Equal(new[] { "Customer", "Invoice" }, schema.GetTableCreationOrder().Select(t => t.Name));

            // GetTempFileName creates an empty file, which SQLite opens as a new empty database.
            string path = Path.GetTempFileName();
            try
            {
                using (var connection = new SQLiteConnection("Data Source=" + path + ";Version=3;"))
                {
                    connection.Open();
                    using (SQLiteCommand command = connection.CreateCommand())
                    {
                        // Each table's indexes are created right after the table, in creation
                        // order.
                        foreach (ITableSchema table in schema.GetTableCreationOrder())
                        {
                            command.CommandText = QueryBuilder.GenerateCreateTableQuery(table);
                            command.ExecuteNonQuery();
                            foreach (IIndex index in table.Indexes)
                            {
                                command.CommandText = QueryBuilder.GenerateCreateIndexQuery(index);
                                command.ExecuteNonQuery();
                            }
                        }
                    }

                    // The "Indexes" schema collection of System.Data.SQLite lists every index with
                    // its INDEX_NAME.
                    var indexes = connection.GetSchema("Indexes").Rows.Cast<System.Data.DataRow>().Select(r => (string)r["INDEX_NAME"]).ToList();
                    Assert.Contains("IDX_Invoice_ID_Customer", indexes);
                    // The restriction array is catalog, schema and table, so only Customer's
                    // columns are returned.
                    var columns = connection.GetSchema("Columns", new[] { null, null, "Customer" }).Rows.Cast<System.Data.DataRow>()
                        .ToDictionary(r => (string)r["COLUMN_NAME"], r => (string)r["DATA_TYPE"]);
                    // DATA_TYPE reports lowercase type names, so VARCHAR(50) appears as "varchar".
                    Assert.Equal("integer", columns["ID"]);
                    Assert.Equal("varchar", columns["Name"]);
                }
            }
            finally
            {
                // Pooled connections to the file are released before it is deleted.
                SQLiteConnection.ClearAllPools();
                File.Delete(path);
            }
        }

        [Fact]
        public void SchemasBuiltAlikeAreEqual()
        {
            // The cast calls IEquatable<IDatabaseSchema>.Equals rather than object.Equals.
            var schema = (IEquatable<IDatabaseSchema>)BuildSchema(50);
            Assert.True(schema.Equals(BuildSchema(50)));
            // A maximum of 60 instead of 50 is the only difference, and it must make the schemas
            // unequal.
            Assert.False(schema.Equals(BuildSchema(60)));
        }

        [Fact]
        public void BuilderRefusesAnEmptyName()
        {
            TableBuilder table = TableBuilder.CreateTable("Customer");
            // A name made only of whitespace is refused like an empty one.
            Assert.Throws<ArgumentException>(() => table.DeclareColumn(" ", DbDataType.Int32));
            Assert.Throws<ArgumentException>(() => TableBuilder.CreateTable(""));
            Assert.Throws<ArgumentException>(() => table.DeclareForeignKeyTo("Customer").DeclareReference("ID", ""));
        }
    }
}
