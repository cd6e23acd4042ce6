/*
 * Adapts the caller's duplex callback channel to ICallbackServices, so the server's reporting code
 * can log, translate and drive scenarios and operations without touching WCF. Each member passes
 * its arguments unchanged to the channel operation of the same name and returns that operation's
 * result. Any channel error reaches the code that made the call. The channel is fixed at
 * construction and used by every call made through one instance.
 */
namespace AS.Tools.Database.Server {
    using System;
    using Share.Assets;
    using Share.Communication;

    /// <summary>
    /// <see cref="ICallbackServices"/> over the caller's <see cref="IClientCallbackChannel"/>.
    /// </summary>
    public class CallbackServices : ICallbackServices {

        /// <summary>
        /// The calling client's callback channel, so an instance reports only to the client whose
        /// channel it was given.
        /// </summary>
        readonly IClientCallbackChannel m_channel;

        /// <summary>
        /// A null channel is rejected here, so the forwarding members need no check of their own.
        /// </summary>
        public CallbackServices(IClientCallbackChannel channel) {
            if (channel == null) {
                throw new ArgumentNullException("channel");
            }
            m_channel = channel;
        }

        public void LogTrace(string message) { m_channel.LogTrace(message); }
        public void LogMessage(string message) { m_channel.LogMessage(message); }
        public string Translate(string text) { return m_channel.Translate(text); }
        public bool CreateReporter(Guid operationId) { return m_channel.CreateReporter(operationId); }
        /// <summary>
        /// The booleans from CreateScenario and CreateSubTaskReporter are the caller's answer.
        /// ReportingServices builds no scenario or task object when the answer is false.
        /// </summary>
        public bool CreateScenario(Guid scenarioId) { return m_channel.CreateScenario(scenarioId); }
        public void CleanupReporter(Guid operationId) { m_channel.CleanupReporter(operationId); }
        public void CleanupScenario(Guid scenarioId) { m_channel.CleanupScenario(scenarioId); }
        public string GetOperationName(Guid operationId) { return m_channel.GetOperationName(operationId); }
        public void SetOperationName(Guid operationId, string value) { m_channel.SetOperationName(operationId, value); }
        public string GetOperationDescription(Guid operationId) { return m_channel.GetOperationDescription(operationId); }
        public void SetOperationDescription(Guid operationId, string value) { m_channel.SetOperationDescription(operationId, value); }
        public int GetOperationMaximum(Guid operationId) { return m_channel.GetOperationMaximum(operationId); }
        public void SetMaximum(Guid operationId, int value) { m_channel.SetMaximum(operationId, value); }
        public int GetOperationValue(Guid operationId) { return m_channel.GetOperationValue(operationId); }
        public void SetOperationValue(Guid operationId, int value) { m_channel.SetOperationValue(operationId, value); }
        public void ShowOperation(Guid operationId) { m_channel.ShowOperation(operationId); }
        public void HideOperation(Guid operationId) { m_channel.HideOperation(operationId); }
        public void CompleteOperation(Guid operationId) { m_channel.CompleteOperation(operationId); }
        /// <summary>
        /// The step count goes through as given; ReportingTask.IncrementProgress() sends 1.
        /// </summary>
        public void IncrementOperationProgress(Guid operationId, int a_stepCount) { m_channel.IncrementOperationProgress(operationId, a_stepCount); }
        public void ShowScenario(Guid scenarioId) { m_channel.ShowScenario(scenarioId); }
        public void HideScenario(Guid scenarioId) { m_channel.HideScenario(scenarioId); }
        public void CompleteScenario(Guid scenarioId) { m_channel.CompleteScenario(scenarioId); }
        public bool CreateSubTaskReporter(Guid scenarioId, Guid operationId) { return m_channel.CreateSubTaskReporter(scenarioId, operationId); }
        public void CleanupSubTaskReporter(Guid scenarioId, Guid operationId) { m_channel.CleanupSubTaskReporter(scenarioId, operationId); }
    }
}
