/*
 * Holds the source, template and target databases and three patchers, all settable, for the
 * conversion steps to share.
 */
namespace AS.Tools.Database {

    public interface IConverterContext {
        IDatabase Source { get; set; }
        IDatabase Template { get; set; }
        IDatabase Target { get; set; }
        IDatabasePatcher SchemaPatcher { get; set; }
        IDatabasePatcher DataPatcher { get; set; }
        IDatabasePatcher TemplateDataPatcher { get; set; }
    }
}
