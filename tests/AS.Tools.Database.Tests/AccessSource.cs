/*
 * Test helpers that build SQLite files from SQL scripts and read their rows back. Create and
 * Execute run a script on a new or existing file. Query returns every row as an object array, and
 * Column keeps only the first value of each row as a string. Each call opens and closes its own
 * connection, so nothing stays open between the steps of a test.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;

namespace AS.Tools.Database.Tests
{
    /// <summary>
    /// Makes source files for the Access engine stand-in (SQLite files with Access's DDL type names) and reads SQLite files back.
    /// </summary>
    internal static class AccessSource
    {
        /// <summary>
        /// Three tables with a composite primary key, a unique index, a two-column index, and a
        /// single and a composite foreign key. The reference to [customer] differs in case from the
        /// table name. Foreign keys are off in Open, so these inserts are not checked against their
        /// references.
        /// </summary>
        public const string Sample = @"
CREATE TABLE [Customer] ([ID] COUNTER PRIMARY KEY, [Name] TEXT(50) NOT NULL, [Created] DATETIME DEFAULT '2000-01-01', [Active] YESNO DEFAULT No,
    [Balance] CURRENCY, [Code] GUID, [Notes] MEMO);
CREATE UNIQUE INDEX [CustomerName] ON [Customer] ([Name]);
CREATE TABLE [Product] ([Ref] TEXT(10), [Variant] SHORT, [Price] DOUBLE, [Stock] BYTE, [Picture] LONGBINARY, PRIMARY KEY ([Variant], [Ref]));
CREATE INDEX [ByStock] ON [Product] ([Stock], [Price]);
CREATE TABLE [OrderLine] ([ID] COUNTER PRIMARY KEY, [ID_Customer] LONG NOT NULL REFERENCES [customer] ([ID]),
    [ProductRef] TEXT(10), [ProductVariant] SHORT, [Quantity] LONG,
    FOREIGN KEY ([ProductRef], [ProductVariant]) REFERENCES [Product] ([Ref], [Variant]));
INSERT INTO [Customer] VALUES (1, 'Ada', '2020-01-02 03:04:05', 1, 12.5, X'00112233445566778899AABBCCDDEEFF', 'first');
INSERT INTO [Customer] VALUES (2, 'Bob', '2021-06-07 00:00:00', 0, 0, NULL, NULL);
INSERT INTO [Product] VALUES ('P1', 1, 9.5, 4, X'FF00'), ('P1', 2, 10.5, 0, NULL), ('P2', 1, 3, 1, NULL);
INSERT INTO [OrderLine] VALUES (1, 1, 'P1', 2, 3), (2, 1, 'P2', 1, 1), (3, 2, 'P1', 1, 7);";

        public static string Create(string directory, string fileName, string script)
        {
            string path = Path.Combine(directory, fileName);
            // Opening the path through SQLite creates the file when it does not exist yet.
            Execute(path, script);
            return path;
        }

        public static void Execute(string path, string script)
        {
            using (var connection = Open(path, null))
            using (SQLiteCommand command = connection.CreateCommand())
            {
                command.CommandText = script;
                // ExecuteNonQuery runs every statement in the script, so one call loads all of
                // Sample.
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// A password applies only to reading, for example an encrypted output file. Create and
        /// Execute always open without one.
        /// </summary>
        public static List<object[]> Query(string path, string query, string password = null)
        {
            var rows = new List<object[]>();
            using (var connection = Open(path, password))
            using (SQLiteCommand command = connection.CreateCommand())
            {
                command.CommandText = query;
                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var row = new object[reader.FieldCount];
                        // GetValues fills the row in column order, with NULL values coming back as
                        // DBNull.
                        reader.GetValues(row);
                        rows.Add(row);
                    }
                }
            }
            return rows;
        }

        public static List<string> Column(string path, string query)
        {
            // Takes the first column of each row. Convert.ToString turns DBNull into an empty
            // string.
            return Query(path, query).Select(r => Convert.ToString(r[0])).ToList();
        }

        // Not enlisted: Mono's WCF client leaves a transaction in Transaction.Current after a call
        private static SQLiteConnection Open(string path, string password)
        {
            // Foreign Keys=False keeps reference checks off for both scripts and queries. A
            // password, when given, is appended as the key for an encrypted file.
            var connection = new SQLiteConnection("Data Source=" + path + ";Version=3;Foreign Keys=False;Enlist=False;"
                + (password == null ? "" : "Password=" + password + ";"));
            connection.Open();
            return connection;
        }
    }
}
