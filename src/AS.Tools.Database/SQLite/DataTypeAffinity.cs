namespace AS.Tools.Database.SQLite {

    /// <summary>
    /// The SQLite type affinities (https://www.sqlite.org/datatype3.html#type_affinity).
    /// </summary>
    internal enum DataTypeAffinity {
        Integer,
        /// <summary>
        /// Text columns get COLLATE NOCASE and a length suffix in generated SQL.
        /// </summary>
        Text,
        Blob,
        Real,
        Numeric
    }
}
