/*
 * Implements the callback channel the back end calls on the client. It writes log, trace, scenario
 * and task events to the console, and keeps one record per operation id holding a name, a
 * description, a maximum and a current value. Get creates a record the first time an id is used,
 * so any getter or setter, CreateReporter or CreateSubTaskReporter starts tracking that id.
 * CleanupReporter and CleanupSubTaskReporter remove the record, and a later call with the same id
 * starts again from an empty record. Translate returns its text unchanged, and Ping and the Hide
 * calls do nothing.
 */
namespace ConvertClient {
    using System;
    using System.Collections.Generic;
    using System.ServiceModel;
    using AS.Tools.Database.Share.Communication;

    /// <summary>
    /// The front end's side of the callbacks: prints what the back end reports and keeps the state of its operations.
    /// </summary>
    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Reentrant, UseSynchronizationContext = false)]
    public class ConsoleCallback : IClientCallbackChannel {

        class Operation {
            public string Name = String.Empty;
            public string Description = String.Empty;
            public int Maximum;
            public int Value;
        }

        readonly Dictionary<Guid, Operation> m_operations = new Dictionary<Guid, Operation>();

        /// <summary>
        /// Returns the record for the id, first adding an empty one if none exists (Name and
        /// Description empty, Maximum and Value zero). Because of this, a getter never fails on an
        /// unknown id and instead reports those defaults.
        /// </summary>
        Operation Get(Guid operationId) {
            Operation operation;
            if (!m_operations.TryGetValue(operationId, out operation)) {
                m_operations[operationId] = operation = new Operation();
            }
            return operation;
        }

        static void Print(string format, params object[] args) {
            Console.WriteLine(format, args);
        }

        public void Ping() { }
        public void LogTrace(string message) { Print("trace: {0}", message); }
        public void LogMessage(string message) { Print("log: {0}", message); }
        public string Translate(string text) { return text; }
        public bool CreateReporter(Guid operationId) { Get(operationId); return true; }
        public bool CreateScenario(Guid scenarioId) { Print("scenario {0} created", scenarioId); return true; }
        public void CleanupReporter(Guid operationId) { m_operations.Remove(operationId); }
        public void CleanupScenario(Guid scenarioId) { Print("scenario {0} cleaned up", scenarioId); }
        public string GetOperationName(Guid operationId) { return Get(operationId).Name; }
        public void SetOperationName(Guid operationId, string value) { Get(operationId).Name = value; Print("task {0} named {1}", operationId, value); }
        public string GetOperationDescription(Guid operationId) { return Get(operationId).Description; }
        public void SetOperationDescription(Guid operationId, string value) { Get(operationId).Description = value; }
        public int GetOperationMaximum(Guid operationId) { return Get(operationId).Maximum; }
        /// <summary>
        /// The printed name is the last value given to SetOperationName, or empty if the name was
        /// never set.
        /// </summary>
        public void SetMaximum(Guid operationId, int value) { Get(operationId).Maximum = value; Print("task {0} maximum {1}", Get(operationId).Name, value); }
        public int GetOperationValue(Guid operationId) { return Get(operationId).Value; }
        public void SetOperationValue(Guid operationId, int value) { Get(operationId).Value = value; }
        public void ShowOperation(Guid operationId) { Print("task {0} started", Get(operationId).Name); }
        public void HideOperation(Guid operationId) { }
        /// <summary>
        /// Value is never clamped to Maximum. For example, with a maximum of 10 and increments of
        /// 3, 4 and 5, this prints completed at 12/10.
        /// </summary>
        public void CompleteOperation(Guid operationId) { Print("task {0} completed at {1}/{2}", Get(operationId).Name, Get(operationId).Value, Get(operationId).Maximum); }
        /// <summary>
        /// Adds to the stored value, so a negative step count lowers the value.
        /// </summary>
        public void IncrementOperationProgress(Guid operationId, int a_stepCount) { Get(operationId).Value += a_stepCount; }
        public void ShowScenario(Guid scenarioId) { Print("scenario {0} shown", scenarioId); }
        public void HideScenario(Guid scenarioId) { }
        public void CompleteScenario(Guid scenarioId) { Print("scenario {0} completed", scenarioId); }
        /// <summary>
        /// The scenario id is ignored, and subtask records live in the same dictionary as top-level
        /// operations.
        /// </summary>
        public bool CreateSubTaskReporter(Guid scenarioId, Guid operationId) { Get(operationId); return true; }
        public void CleanupSubTaskReporter(Guid scenarioId, Guid operationId) { m_operations.Remove(operationId); }
    }
}
