/*
 * Detects a database file's format. A ".db" extension in any case means SQLite without opening the
 * file. Otherwise the first bytes are matched against three stored header signatures. A header
 * that matches none counts as SQLite only when the password has a value. A missing file, a file
 * too short to read a full header, or an unmatched header without a password gives Unknown.
 */
using System;
using System.IO;
using System.Linq;
using AS.Tools.Database.Common;

namespace AS.Tools.Database {

    static class DatabaseUtilities {

        /// <summary>
        /// The first two signatures are 20 bytes long and the third 16, and each is compared with
        /// the start of the bytes read.
        /// </summary>
        static readonly byte[] ACCDB_FileHeader = { 0x00, 0x01, 0x00, 0x00, 
            0x53, 0x74, 0x61, 0x6E, 0x64, 0x61, 0x72, 0x64, 0x20, 0x41, 0x43, 0x45, 0x20, 0x44, 0x42, 0x00};

        static readonly byte[] MDB_FileHeader = { 0x00, 0x01, 0x00, 0x00, 
            0x53, 0x74, 0x61, 0x6E, 0x64, 0x61, 0x72, 0x64, 0x20, 0x4A, 0x65, 0x74, 0x20, 0x44, 0x42, 0x00 };

        static readonly byte[] DB_FileHeader = { 0x53, 0x51, 0x4C, 0x69, 0x74, 0x65, 0x20, 
            0x66, 0x6F, 0x72, 0x6D, 0x61, 0x74, 0x20, 0x33, 0x00 };

        /// <summary>
        /// A file shorter than 24 bytes skips every header test and returns Unknown, even when it
        /// is long enough to hold a 16- or 20-byte signature.
        /// </summary>
        const int kHeaderLength = 24;

        public static DatabaseFormat GetDatabaseFormat(string databasePath, CryptoString password) {
            if (File.Exists(databasePath)) {
                // First check extension
                string ext = Path.GetExtension(databasePath).ToLowerInvariant();
                if (ext == ".db") {
                    return DatabaseFormat.SQLite;
                }
                // Then check the file header
                using (FileStream file = new FileStream(databasePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) {
                    using (BinaryReader reader = new BinaryReader(file)) {
                        if (file.Length >= kHeaderLength) {
                            byte[] header = reader.ReadBytes(kHeaderLength);
                            if (header.Take(DatabaseUtilities.ACCDB_FileHeader.Length).SequenceEqual(DatabaseUtilities.ACCDB_FileHeader)) {
                                return DatabaseFormat.Access;
                            } else if (header.Take(DatabaseUtilities.MDB_FileHeader.Length).SequenceEqual(DatabaseUtilities.MDB_FileHeader)) {
                                return DatabaseFormat.Access;
                            } else if (header.Take(DatabaseUtilities.DB_FileHeader.Length).SequenceEqual(DatabaseUtilities.DB_FileHeader)) {
                                return DatabaseFormat.SQLite;
                            } else {
                                // Could be an encrypted SQLite file
                                if (password.HasValue) {
                                    return DatabaseFormat.SQLite;
                                } 
                            }
                        }
                    }
                }
            }
            return DatabaseFormat.Unknown;
        }
    }
}
