namespace AS.Tools.Database.Share.Schemas {
    public enum ForeignKeyRule {
        NoAction,
        Restrict,
        SetNull,
        SetDefault,
        Cascade
    }
}
