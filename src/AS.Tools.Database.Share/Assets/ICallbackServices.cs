/*
 * Declares the callback operations without any transport attributes: logging, text translation,
 * and progress reporting addressed by Guid. The Create methods return a bool and take the id that
 * the reporting calls then use. Each Create method has a Cleanup counterpart that takes the same
 * id, and sub-task reporters are keyed by a scenario id together with an operation id.
 */
namespace AS.Tools.Database.Share.Assets {
    using System;

    public interface ICallbackServices {
        void LogTrace(string message);
        void LogMessage(string message);
        string Translate(string text);
        bool CreateReporter(Guid operationId);
        bool CreateScenario(Guid scenarioId);
        void CleanupReporter(Guid operationId);
        void CleanupScenario(Guid scenarioId);
        // Reporting functions
        string GetOperationName(Guid operationId);
        void SetOperationName(Guid operationId, string value);
        string GetOperationDescription(Guid operationId);
        void SetOperationDescription(Guid operationId, string value);
        int GetOperationMaximum(Guid operationId);
        /// <summary>
        /// SetMaximum lacks the Operation prefix that its getter GetOperationMaximum has, but it
        /// takes the operation id in the same way.
        /// </summary>
        void SetMaximum(Guid operationId, int value);
        int GetOperationValue(Guid operationId);
        void SetOperationValue(Guid operationId, int value);
        void ShowOperation(Guid operationId);
        void HideOperation(Guid operationId);
        void CompleteOperation(Guid operationId);
        void IncrementOperationProgress(Guid operationId, int a_stepCount);
        void ShowScenario(Guid scenarioId);
        void HideScenario(Guid scenarioId);
        void CompleteScenario(Guid scenarioId);
        bool CreateSubTaskReporter(Guid scenarioId, Guid operationId);
        void CleanupSubTaskReporter(Guid scenarioId, Guid operationId);
    }
}
