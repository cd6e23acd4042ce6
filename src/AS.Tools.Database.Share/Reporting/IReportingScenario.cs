/*
 * Groups sub-task reporters under one Guid-identified scenario that can be shown, hidden,
 * completed and disposed.
 */
namespace AS.Tools.Database.Share.Reporting {
    using System;

    public interface IReportingScenario : IDisposable {
        Guid Id { get; }
        IReportingTask CreateSubTaskReporter(Guid taskId);
        IReportingTask GetSubTaskReporter(Guid a_operationId);
        void Show();
        void Hide();
        void Complete();
    }
}
