/*
 * Lists foreign key update and delete actions; None is the zero default.
 */
namespace AS.Tools.Database.Share.Schemas {
    public enum ForeignKeyRule {
        None,
        NoAction,
        Restrict,
        SetNull,
        SetDefault,
        Cascade
    }
}
