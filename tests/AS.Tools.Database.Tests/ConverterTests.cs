using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using AS.Tools.Database.Share.Reporting;
using Xunit;

namespace AS.Tools.Database.Tests
{
    /// <summary>
    /// xUnit creates a new instance for each test, so each test gets a fresh directory from the
    /// constructor and loses it in Dispose.
    /// </summary>
    public class ConverterTests : IDisposable
    {
        /// <summary>
        /// The GUID in "N" format (32 hex digits, no dashes) keeps the directories of parallel or
        /// repeated runs apart.
        /// </summary>
        private readonly string m_directory = Path.Combine(Path.GetTempPath(), "convtest-" + Guid.NewGuid().ToString("N"));

        public ConverterTests()
        {
            Directory.CreateDirectory(m_directory);
        }

        public void Dispose()
        {
            // Passing true deletes the sources, outputs, templates and backups inside the
            // directory too.
            Directory.Delete(m_directory, true);
        }

        private string Output => Path.Combine(m_directory, "output.db");

        /// <summary>
        /// The source is always named source.accdb, and the backup test derives the backup's name
        /// from that; callers pass another script, or the sample plus extra statements.
        /// </summary>
        private string CreateSource(string script = AccessSource.Sample)
        {
            return AccessSource.Create(m_directory, "source.accdb", script);
        }

        private static string Convert(AccessToSQLiteConverter converter)
        {
            // Disposing inside the using happens even when Convert returns false and the assertion
            // throws; OutputDbPath is only read afterwards.
            using (converter)
            {
                Assert.True(converter.Convert());
            }
            return converter.OutputDbPath;
        }

        /// <summary>
        /// POSIX readlink resolves a /proc/self/fd entry to the path it points at, writes it
        /// without a terminating zero and returns its byte length, or -1 on failure.
        /// </summary>
        [DllImport("libc")]
        private static extern int readlink(string path, byte[] buffer, int size);

        /// <summary>
        /// The files open in this process among the converter's temporary copies (/tmp/tmp*.tmp), " (deleted)" once deleted.
        /// </summary>
        private static string[] OpenTempCopies()
        {
            // One buffer serves every descriptor because each result is decoded into a string
            // before the next readlink call.
            var buffer = new byte[4096];
            // A failed readlink gives "", which the prefix test drops; Path.Combine of a "/tmp/"
            // temp path and "tmp" gives "/tmp/tmp", so /tmp/tmpA1.tmp matches while the convtest-
            // directories do not.
            return Directory.GetFileSystemEntries("/proc/self/fd")
                .Select(fd => { int length = readlink(fd, buffer, buffer.Length); return length > 0 ? Encoding.UTF8.GetString(buffer, 0, length) : ""; })
                .Where(file => file.StartsWith(Path.Combine(Path.GetTempPath(), "tmp"))).ToArray();
        }

        /// <summary>
        /// Logs each line after the number of temporary copies open at that time.
        /// </summary>
        private sealed class OpenCopiesLog : IReportingServices
        {
            public List<string> Lines { get; } = new List<string>();
            /// <summary>
            /// The count comes first and is followed by a space, so a test reads it back with
            /// Split(' ')[0].
            /// </summary>
            public void Log(string message) { Lines.Add(OpenTempCopies().Length + " " + message); }
            public void Trace(string message) { }
            public string Translate(string text) { return null; }
            public IReportingScenario CreateScenario() { return null; }
            public IReportingScenario CreateScenario(Guid scenarioId) { return null; }
            public IReportingTask GetProgressReporter(Guid taskId) { return null; }
        }

        [Fact]
        public void ConvertsTablesKeysIndexesAndRows()
        {
            string output = Convert(new AccessToSQLiteConverter { SourceDbPath = CreateSource(), OutputDbPath = Output });

            // The sqlite_ tables are excluded because AUTOINCREMENT makes SQLite create
            // sqlite_sequence.
            Assert.Equal(new[] { "Customer", "OrderLine", "Product" },
                AccessSource.Column(output, "SELECT name FROM sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite_%' ORDER BY name"));
            // table_info gives one row per column in declaration order: cid, name, declared type,
            // notnull, default, primary-key position; index 2 is the type.
            Assert.Equal(new[] { "INTEGER", "VARCHAR(50)", "DATE", "BOOLEAN", "DECIMAL", "VARCHAR(36)", "VARCHAR" },
                AccessSource.Query(output, "PRAGMA table_info(Customer)").Select(c => c[2]));
            Assert.Equal(new[] { "VARCHAR(10)", "SMALLINT", "DOUBLE", "TINYINT", "BLOB" },
                AccessSource.Query(output, "PRAGMA table_info(Product)").Select(c => c[2]));
            Assert.Contains("PRIMARY KEY AUTOINCREMENT", AccessSource.Column(output, "SELECT sql FROM sqlite_master WHERE name = 'Customer'")[0]);
            // Index 5 is the column's position in the primary key, so Ref:2 and Variant:1 mean the
            // composite key runs Variant then Ref, although Ref is declared first.
            Assert.Equal(new[] { "Ref:2", "Variant:1" },
                AccessSource.Query(output, "PRAGMA table_info(Product)").Where(c => (long)c[5] > 0).Select(c => c[1] + ":" + c[5]));
            // index_info index 2 is the column name, listed in key order.
            Assert.Equal(new[] { "Stock", "Price" }, AccessSource.Query(output, "PRAGMA index_info(IDX_Product_Stock_Price)").Select(c => c[2]));
            // The default is returned as SQL text, quotes included, for the third Customer column.
            Assert.Equal("'2000-01-01'", AccessSource.Query(output, "PRAGMA table_info(Customer)")[2][4]);
            Assert.Equal(new[] { "Customer.ID_Customer=ID", "Product.ProductRef=Ref", "Product.ProductVariant=Variant" },
                AccessSource.Query(output, "PRAGMA foreign_key_list(OrderLine)").Select(f => f[2] + "." + f[3] + "=" + f[4]).OrderBy(f => f));
            // index_list index 2 is the unique flag, so ":1" requires IDX_Customer_Name to be
            // unique.
            Assert.Contains("IDX_Customer_Name:1", AccessSource.Query(output, "PRAGMA index_list(Customer)").Select(i => i[1] + ":" + i[2]));

            var customers = AccessSource.Query(output, "SELECT * FROM Customer ORDER BY ID");
            // These are the values as the SQLite reader returns them: the ID as long, the date as
            // DateTime, the flag as bool, the amount as decimal, and the GUID as uppercase text.
            Assert.Equal(new object[] { 1L, "Ada", new DateTime(2020, 1, 2, 3, 4, 5), true, 12.5m, "33221100-5544-7766-8899-AABBCCDDEEFF", "first" }, customers[0]);
            // The second customer has nulls in its last two columns, the GUID and the text.
            Assert.Equal(new object[] { DBNull.Value, DBNull.Value }, customers[1].Skip(5));
            // UNION ALL keeps both rows even when the counts are equal; UNION would collapse "3",
            // "3" into one row.
            Assert.Equal(new[] { "3", "3" }, AccessSource.Column(output, "SELECT COUNT(*) FROM OrderLine UNION ALL SELECT COUNT(*) FROM Product"));
        }
        [Fact]
        public void TemplateTablesComeFirstThenTheDataOfBoth()
        {
            // In the verbatim string 'it""s' becomes 'it"s', a literal holding a double quote
            // ahead of the Log table's foreign keys; Email has a default and is unique.
            string template = AccessSource.Create(m_directory, "template.db", @"
CREATE TABLE [Customer] ([ID] INTEGER NOT NULL CONSTRAINT [PK_Customer] PRIMARY KEY AUTOINCREMENT, [Name] VARCHAR(50) NOT NULL,
    [Email] VARCHAR(100) DEFAULT 'none' UNIQUE);
CREATE TABLE [Setting] ([Key] VARCHAR(20) NOT NULL CHECK (length([Key]) > 0) CONSTRAINT [PK_Setting] PRIMARY KEY, [Value] VARCHAR, [ID_Customer] INTEGER,
    CONSTRAINT [FK_Customer_Setting] FOREIGN KEY ([ID_Customer]) REFERENCES [Customer] ([ID]));
CREATE TABLE [Log] ([ID] INTEGER NOT NULL CONSTRAINT [PK_Log] PRIMARY KEY AUTOINCREMENT, [Text] VARCHAR(20) DEFAULT 'it""s', [ID_Customer] INTEGER REFERENCES [Customer] ([ID]),
    [Key] VARCHAR(20), FOREIGN KEY ([Key]) REFERENCES [Setting] ([Key]));
CREATE INDEX [IDX_Setting_Value] ON [Setting] ([Value]);
INSERT INTO [Customer] VALUES (1, 'Template', 'a@b'), (5, 'Eve', 'e@f');
INSERT INTO [Setting] VALUES ('Lang', 'fr', 5);");

            // The log is given as ReportingServices, so the number of open copies is recorded with
            // every message.
            var log = new OpenCopiesLog();
            string output = Convert(new AccessToSQLiteConverter { SourceDbPath = CreateSource(), OutputDbPath = Output, TemplateDbPath = template, ReportingServices = log });

            // The template's rows are read, then released: only the output's copy is open when the source's are read
            Assert.Equal(new[] { "1", "1" }, log.Lines.Where(l => l.Contains("#TdConvDbImportTableDataToHeader")).Select(l => l.Split(' ')[0]));
            // The template's definition of Customer wins over the source's, the source's rows update the template's
            Assert.Equal(new[] { "ID", "Name", "Email" }, AccessSource.Query(output, "PRAGMA table_info(Customer)").Select(c => c[1]));
            // IDs 1 and 5 come from the template and 2 from the source. ID 1 takes the source's
            // name but keeps the template's email, and the source's second customer gets the
            // template's default 'none', since the source has no Email column.
            Assert.Equal(new[] { "1:Ada:a@b", "2:Bob:none", "5:Eve:e@f" },
                AccessSource.Query(output, "SELECT * FROM Customer ORDER BY ID").Select(r => string.Join(":", r)));
            // Setting exists only in the template, so its single row passes through unchanged.
            Assert.Equal(new[] { "Lang:fr:5" }, AccessSource.Query(output, "SELECT * FROM Setting").Select(r => string.Join(":", r)));
            Assert.Equal(new[] { "Customer.ID_Customer=ID" }, AccessSource.Query(output, "PRAGMA foreign_key_list(Setting)").Select(f => f[2] + "." + f[3] + "=" + f[4]));
            // The template's primary key of Setting is kept: Key alone.
            Assert.Equal(new[] { "Key" }, AccessSource.Query(output, "PRAGMA table_info(Setting)").Where(c => (long)c[5] > 0).Select(c => c[1]));
            // Foreign keys without a name, or declared with their column, after a literal that holds the other quote
            Assert.Equal(new[] { "Customer.ID_Customer=ID", "Setting.Key=Key" },
                AccessSource.Query(output, "PRAGMA foreign_key_list(Log)").Select(f => f[2] + "." + f[3] + "=" + f[4]).OrderBy(f => f));
            // The template's index on Setting survives the merge.
            Assert.Contains("IDX_Setting_Value", AccessSource.Column(output, "SELECT name FROM sqlite_master WHERE type = 'index'"));
            // OrderLine exists only in the source; it is still created and gets its 3 rows.
            Assert.Equal(new[] { "3" }, AccessSource.Column(output, "SELECT COUNT(*) FROM OrderLine"));
        }

        [Fact]
        public void TemplateColumnTypesAreKept()
        {
            // The list covers each declared type the test expects to survive unchanged from the
            // template.
            const string columns = "[A] BOOLEAN, [B] TINYINT, [C] SMALLINT, [D] INTEGER, [E] BIGINT, [F] DOUBLE, [G] DECIMAL, [H] NUMERIC, "
                + "[I] VARCHAR(10), [J] DATETIME, [K] DATE, [L] TIME, [M] BLOB";
            string template = AccessSource.Create(m_directory, "template.db",
                "CREATE TABLE [Types] ([ID] INTEGER NOT NULL CONSTRAINT [PK_Types] PRIMARY KEY AUTOINCREMENT, [R] REAL, " + columns + ")");

            string output = Convert(new AccessToSQLiteConverter { SourceDbPath = CreateSource(), OutputDbPath = Output, TemplateDbPath = template });

            // The expected types are derived from the list: each piece split on ',' is trimmed and
            // its second word taken, so "[I] VARCHAR(10)" gives "VARCHAR(10)". INTEGER and DOUBLE
            // go in front for ID and R, so the template's REAL comes out as DOUBLE.
            Assert.Equal(new[] { "INTEGER", "DOUBLE" }.Concat(columns.Split(',').Select(c => c.Trim().Split(' ')[1])),
                AccessSource.Query(output, "PRAGMA table_info(Types)").Select(c => c[2]));
        }

        [Fact]
        public void BacksUpDeletesAndOverwrites()
        {
            string source = CreateSource();
            // An existing output is what makes AllowOverwrite necessary here.
            File.WriteAllText(Output, "old");

            Convert(new AccessToSQLiteConverter { SourceDbPath = source, OutputDbPath = Output, AllowOverwrite = true, BackupSourceDb = true, DeleteSourceDb = true });

            DateTime today = DateTime.Today;
            // Year, month and day are formatted without padding, so a single-digit month or day
            // appears as one digit in the name.
            string backup = Path.Combine(m_directory, String.Format("source.accdb_({0}-{1}-{2}).bak", today.Year, today.Month, today.Day));
            Assert.True(File.Exists(backup));
            Assert.False(File.Exists(source));
            Assert.Equal(new[] { "2" }, AccessSource.Column(Output, "SELECT COUNT(*) FROM Customer"));
            // The backup opens as a database holding both source customers, while the source file
            // itself is gone.
            Assert.Equal(new[] { "2" }, AccessSource.Column(backup, "SELECT COUNT(*) FROM Customer"));
        }

        [Fact]
        public void RefusesAMissingSourceOrTemplateAndAnExistingOutput()
        {
            string source = CreateSource();
            string missing = Path.Combine(m_directory, "missing.db");

            // A missing source or template fails with IOException rather than a false result.
            Assert.Throws<IOException>(() => new AccessToSQLiteConverter { SourceDbPath = missing, OutputDbPath = Output }.Convert());
            Assert.Throws<IOException>(() => new AccessToSQLiteConverter { SourceDbPath = source, OutputDbPath = Output, TemplateDbPath = missing }.Convert());
            File.WriteAllText(Output, "old");
            Assert.Throws<IOException>(() => new AccessToSQLiteConverter { SourceDbPath = source, OutputDbPath = Output }.Convert());
            // The refused conversion leaves the existing file's content untouched.
            Assert.Equal("old", File.ReadAllText(Output));
        }

        [Fact]
        public void EnforcesForeignKeysOnlyWhenAsked()
        {
            // The extra order line points at customer 99, which the sample's two customers do not
            // include.
            string source = CreateSource(AccessSource.Sample + "INSERT INTO [OrderLine] VALUES (4, 99, NULL, NULL, 1);");

            Assert.ThrowsAny<Exception>(() => new AccessToSQLiteConverter { SourceDbPath = source, OutputDbPath = Output, EnforceForeignKeys = true }.Convert());
            // A failed conversion leaves no output file behind.
            Assert.False(File.Exists(Output));
            // The temporary copies are released, then deleted
            Assert.Empty(OpenTempCopies());

            // Without EnforceForeignKeys the dangling reference is copied as it is.
            string output = Convert(new AccessToSQLiteConverter { SourceDbPath = source, OutputDbPath = Output });
            Assert.Equal(new[] { "99" }, AccessSource.Column(output, "SELECT ID_Customer FROM OrderLine WHERE ID = 4"));
        }

        [Fact]
        public void PasswordProtectsTheOutputAndOpensItAsATemplate()
        {
            string encrypted = Path.Combine(m_directory, "encrypted.sqlite");
            // OutputDbPassword encrypts the output, so reading it without a password fails with
            // SQLiteException.
            Convert(new AccessToSQLiteConverter { SourceDbPath = CreateSource(), OutputDbPath = encrypted, OutputDbPassword = "secret" });
            Assert.Throws<SQLiteException>(() => AccessSource.Query(encrypted, "SELECT COUNT(*) FROM Customer"));

            // Not named .db: the template is taken for an encrypted SQLite file because a password is given
            string source = AccessSource.Create(m_directory, "note.accdb", "CREATE TABLE [Note] ([ID] COUNTER PRIMARY KEY, [Text] MEMO); INSERT INTO [Note] VALUES (1, 'n');");
            // A wrong password fails on opening the encrypted template.
            Assert.Throws<SQLiteException>(() => new AccessToSQLiteConverter { SourceDbPath = source, OutputDbPath = Output, TemplateDbPath = encrypted, OutputDbPassword = "other" }.Convert());

            // The same password opens the template and encrypts the new output, so the output
            // holds the template's customers and the source's Note row, and can only be read with
            // that password.
            string output = Convert(new AccessToSQLiteConverter { SourceDbPath = source, OutputDbPath = Output, TemplateDbPath = encrypted, OutputDbPassword = "secret" });
            Assert.Equal(new[] { "Ada", "Bob" }, AccessSource.Query(output, "SELECT Name FROM Customer ORDER BY ID", "secret").Select(r => r[0]));
            Assert.Equal(new[] { "1:n" }, AccessSource.Query(output, "SELECT * FROM Note", "secret").Select(r => string.Join(":", r)));
        }

        [Fact]
        public void CatalogPatcherRepairsTheCatalog()
        {
            string source = CreateSource(@"
CREATE TABLE [Symbole] ([ID] COUNTER PRIMARY KEY, [Nom] TEXT(50));
CREATE TABLE [PortDeConnexion] ([ID] COUNTER PRIMARY KEY, [ID_Symbole] LONG);
CREATE TABLE [ComposantSymbole] ([ID] COUNTER PRIMARY KEY, [ID_Symbole] LONG REFERENCES [PortDeConnexion] ([ID_Symbole]));
CREATE TABLE [CM_Propriete] ([ID] COUNTER PRIMARY KEY, [ID_Perso] LONG NOT NULL, [Modifie] DATETIME DEFAULT '2000-01-01');
CREATE TABLE [Version] ([ID] COUNTER PRIMARY KEY, [MotDePasse] TEXT(64));
CREATE TABLE [AS_Normes] ([ID] COUNTER PRIMARY KEY, [Nom] TEXT(20));
INSERT INTO [Symbole] VALUES (1, 'S');
INSERT INTO [PortDeConnexion] VALUES (1, 1);
INSERT INTO [ComposantSymbole] VALUES (1, 1);
INSERT INTO [CM_Propriete] VALUES (1, 0, NULL), (2, 3, NULL);
INSERT INTO [Version] VALUES (1, 'hash');
INSERT INTO [AS_Normes] VALUES (1, 'source');");
            string template = AccessSource.Create(m_directory, "template.db", @"
CREATE TABLE [Version] ([ID] INTEGER NOT NULL CONSTRAINT [PK_Version] PRIMARY KEY AUTOINCREMENT, [MotDePasseHasher] VARCHAR(64));
CREATE TABLE [AS_Normes] ([ID] INTEGER NOT NULL CONSTRAINT [PK_AS_Normes] PRIMARY KEY AUTOINCREMENT, [Nom] VARCHAR(20));
INSERT INTO [AS_Normes] VALUES (7, 'template');");

            // IsCatalog turns on the catalog patcher for this conversion.
            string output = Convert(new AccessToSQLiteConverter { SourceDbPath = source, OutputDbPath = Output, TemplateDbPath = template, IsCatalog = true });

            // The foreign key of ComposantSymbole moves to PortDeConnexion, towards Symbole
            Assert.Empty(AccessSource.Query(output, "PRAGMA foreign_key_list(ComposantSymbole)"));
            // The source's reference from ComposantSymbole to PortDeConnexion.ID_Symbole is
            // replaced by one from PortDeConnexion.ID_Symbole to Symbole.ID.
            Assert.Equal(new[] { "Symbole.ID_Symbole=ID" }, AccessSource.Query(output, "PRAGMA foreign_key_list(PortDeConnexion)").Select(f => f[2] + "." + f[3] + "=" + f[4]));
            // Zero ids become null in a column that the patcher makes nullable; dates default to now
            Assert.Equal(new[] { "1:", "2:3" }, AccessSource.Query(output, "SELECT ID, ID_Perso FROM CM_Propriete ORDER BY ID").Select(r => string.Join(":", r)));
            // The source declared Modifie as DATETIME with a fixed date default; the output has
            // DATE with CURRENT_TIMESTAMP.
            Assert.Contains("[Modifie] DATE DEFAULT CURRENT_TIMESTAMP", AccessSource.Column(output, "SELECT sql FROM sqlite_master WHERE name = 'CM_Propriete'")[0]);
            // The old password column is read into the new one; the template's AS_Normes rows are left out
            Assert.Equal(new[] { "hash" }, AccessSource.Column(output, "SELECT MotDePasseHasher FROM Version"));
            // Only the source's row is present; the template's row 7 is absent.
            Assert.Equal(new[] { "1:source" }, AccessSource.Query(output, "SELECT * FROM AS_Normes").Select(r => string.Join(":", r)));
        }
    }
}
