/*
 * Offers logging, tracing, translation, scenario creation with or without a supplied Guid, and
 * lookup of a progress reporter by task id.
 */
namespace AS.Tools.Database.Share.Reporting {
    using System;

    public interface IReportingServices {
        void Log(string message);
        void Trace(string message);
        string Translate(string text);
        IReportingScenario CreateScenario();
        IReportingScenario CreateScenario(Guid scenarioId);
        IReportingTask GetProgressReporter(Guid taskId);
    }
}
