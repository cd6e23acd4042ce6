/*
 * Maps the converter's reporting interfaces onto caller callbacks. ReportingServices creates
 * scenarios, each ReportingScenario creates tasks, and each ReportingTask reads and writes its
 * name, description, maximum and value on the caller by its Guid, keeping no values of its own. A
 * scenario or task object exists here only after the caller agrees to create it. ReportingServices
 * and its scenarios share one list of open scenarios. CreateScenario adds to it and a scenario's
 * Dispose removes it, which is how GetProgressReporter finds tasks and how cleanup is sent only
 * once.
 */
namespace AS.Tools.Database.Server {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Share.Assets;
    using Share.Reporting;

    /// <summary>
    /// <see cref="IReportingServices"/> over <see cref="ICallbackServices"/>: the converter's log lines, translations,
    /// scenarios and tasks go to the caller.
    /// </summary>
    public class ReportingServices : IReportingServices {

        readonly ICallbackServices m_callbacks;
        /// <summary>
        /// Open scenarios in creation order. The list is handed to each scenario so that its
        /// Dispose can take it out.
        /// </summary>
        readonly List<ReportingScenario> m_scenarios = new List<ReportingScenario>();

        public ReportingServices(ICallbackServices callbacks) {
            if (callbacks == null) {
                throw new ArgumentNullException("callbacks");
            }
            m_callbacks = callbacks;
        }

        public void Log(string message) { m_callbacks.LogMessage(message); }

        public void Trace(string message) { m_callbacks.LogTrace(message); }

        public string Translate(string text) { return m_callbacks.Translate(text); }

        /// <summary>
        /// Draws a fresh Guid, so each call asks the caller for a new scenario id.
        /// </summary>
        public IReportingScenario CreateScenario() {
            return CreateScenario(Guid.NewGuid());
        }

        /// <returns>The scenario, or null when the caller refuses it.</returns>
        public IReportingScenario CreateScenario(Guid scenarioId) {
            // The caller is asked first. On refusal nothing is recorded, so GetProgressReporter
            // can never find tasks under this id.
            if (!m_callbacks.CreateScenario(scenarioId)) {
                return null;
            }
            ReportingScenario scenario = new ReportingScenario(m_callbacks, scenarioId, m_scenarios);
            m_scenarios.Add(scenario);
            return scenario;
        }

        /// <returns>The task of that id in an open scenario, or null.</returns>
        public IReportingTask GetProgressReporter(Guid taskId) {
            // Searches open scenarios in creation order and returns the first match. If two open
            // scenarios hold the same task id, the earlier one wins. Tasks of disposed scenarios
            // give null because their scenario has left the list.
            return m_scenarios.Select(s => s.GetSubTaskReporter(taskId)).FirstOrDefault(t => t != null);
        }
    }

    /// <summary>
    /// A scenario of the caller's and its sub-tasks; disposing it cleans them up.
    /// </summary>
    public class ReportingScenario : IReportingScenario {

        readonly ICallbackServices m_callbacks;
        /// <summary>
        /// The owner's shared list; Dispose removes this scenario from it.
        /// </summary>
        readonly ICollection<ReportingScenario> m_openScenarios;
        /// <summary>
        /// Tasks by id. A second task created with an id already present replaces the first, so
        /// cleanup is sent once for that id.
        /// </summary>
        readonly Dictionary<Guid, IReportingTask> m_tasks = new Dictionary<Guid, IReportingTask>();

        internal ReportingScenario(ICallbackServices callbacks, Guid id, ICollection<ReportingScenario> openScenarios) {
            m_callbacks = callbacks;
            m_openScenarios = openScenarios;
            Id = id;
        }

        public Guid Id { get; }

        /// <returns>The sub-task, or null when the caller refuses it.</returns>
        public IReportingTask CreateSubTaskReporter(Guid taskId) {
            if (!m_callbacks.CreateSubTaskReporter(Id, taskId)) {
                return null;
            }
            IReportingTask task = new ReportingTask(m_callbacks, taskId);
            // The indexer is used rather than Add, so a repeated id overwrites the entry instead
            // of throwing.
            m_tasks[taskId] = task;
            return task;
        }

        public IReportingTask GetSubTaskReporter(Guid a_operationId) {
            IReportingTask task;
            return m_tasks.TryGetValue(a_operationId, out task) ? task : null;
        }

        public void Show() { m_callbacks.ShowScenario(Id); }

        public void Hide() { m_callbacks.HideScenario(Id); }

        public void Complete() { m_callbacks.CompleteScenario(Id); }

        public void Dispose() {
            // Remove succeeds only on the first Dispose, so the cleanup callbacks go out once.
            // Sub-tasks are cleaned up before their scenario. Remove matches by reference, since
            // ReportingScenario does not override Equals.
            if (m_openScenarios.Remove(this)) {
                foreach (Guid taskId in m_tasks.Keys) {
                    m_callbacks.CleanupSubTaskReporter(Id, taskId);
                }
                m_callbacks.CleanupScenario(Id);
            }
        }
    }

    /// <summary>
    /// A task of the caller's, named by its Guid.
    /// </summary>
    public class ReportingTask : IReportingTask {

        readonly ICallbackServices m_callbacks;

        internal ReportingTask(ICallbackServices callbacks, Guid id) {
            m_callbacks = callbacks;
            Id = id;
        }

        public Guid Id { get; }

        /// <summary>
        /// Every get and set of these properties is a call to the caller. Nothing is cached, so
        /// reading back a value just set asks the caller again.
        /// </summary>
        public string Name {
            get { return m_callbacks.GetOperationName(Id); }
            set { m_callbacks.SetOperationName(Id, value); }
        }

        public string Description {
            get { return m_callbacks.GetOperationDescription(Id); }
            set { m_callbacks.SetOperationDescription(Id, value); }
        }

        public int Maximum {
            get { return m_callbacks.GetOperationMaximum(Id); }
            set { m_callbacks.SetMaximum(Id, value); }
        }

        public int Value {
            get { return m_callbacks.GetOperationValue(Id); }
            set { m_callbacks.SetOperationValue(Id, value); }
        }

        public void IncrementProgress() { IncrementProgress(1); }

        public void IncrementProgress(int a_stepCount) { m_callbacks.IncrementOperationProgress(Id, a_stepCount); }

        public void Show() { m_callbacks.ShowOperation(Id); }

        public void Hide() { m_callbacks.HideOperation(Id); }

        public void Complete() { m_callbacks.CompleteOperation(Id); }
    }
}
