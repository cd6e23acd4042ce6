/*
 * Database kinds; Unknown comes first, so it is the default value.
 */
namespace AS.Tools.Database {

    public enum DatabaseFormat {
        Unknown,
        Access,
        SQLite
    }
}
