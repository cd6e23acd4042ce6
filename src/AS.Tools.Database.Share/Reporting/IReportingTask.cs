/*
 * Describes one progress reporter with an id, a name, a description, a maximum and a current
 * value. It can be incremented by one step or by a count, and shown, hidden or completed.
 */
namespace AS.Tools.Database.Share.Reporting {
    using System;

    public interface IReportingTask {
        Guid Id { get; }
        string Name { get; set; }
        string Description { get; set; }
        int Maximum { get; set; }
        int Value { get; set; }
        void IncrementProgress();
        void IncrementProgress(int a_stepCount);
        void Show();
        void Hide();
        void Complete();
    }
}
