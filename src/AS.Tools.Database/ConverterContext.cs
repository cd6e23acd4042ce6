/*
 * Plain holder, without logic, for the source, template and target databases and the schema, data
 * and template-data patchers that one conversion passes between its steps.
 */
using AS.Tools.Database.Common;

namespace AS.Tools.Database {

    class ConverterContext : IConverterContext {

        #region Properties

        public IDatabase Source { get; set; }

        public IDatabase Template { get; set; }

        public IDatabase Target { get; set; }

        public IDatabasePatcher SchemaPatcher { get; set; }

        public IDatabasePatcher DataPatcher { get; set; }

        public IDatabasePatcher TemplateDataPatcher { get; set; }

        #endregion //Properties
    }
}
