/*
 * Exposes the same operations as ICallbackServices as a WCF service contract, so the conversion
 * side can log, translate and drive progress reporting on the connected peer. It derives from
 * IMonitorChannel, which puts Ping in the contract as well. Every operation declares
 * System.Exception as its fault contract type. None is marked one-way, so even void operations are
 * request-reply.
 */
namespace AS.Tools.Database.Share.Communication {
    using System;
    using System.ServiceModel;

    /// <summary>
    /// This interface declares no CallbackContract of its own; it serves as the callback contract
    /// of IServerServiceChannel.
    /// </summary>
    [ServiceContract]
    public interface IClientCallbackChannel : IMonitorChannel {

        [OperationContract]
        [FaultContract(typeof(Exception))]
        void LogTrace(string message);

        [OperationContract]
        [FaultContract(typeof(Exception))]
        void LogMessage(string message);
        
        /// <summary>
        /// The translated text comes back in the reply to the caller.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(Exception))]
        string Translate(string text);

        /// <summary>
        /// Returns a bool the caller can check before passing operationId to the reporting calls
        /// below.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(Exception))]
        bool CreateReporter(Guid operationId);

        [OperationContract]
        [FaultContract(typeof(Exception))]
        bool CreateScenario(Guid scenarioId);

        [OperationContract]
        [FaultContract(typeof(Exception))]
        void CleanupReporter(Guid operationId);

        [OperationContract]
        [FaultContract(typeof(Exception))]
        void CleanupScenario(Guid scenarioId);

        // Reporting functions
        [OperationContract]
        [FaultContract(typeof(Exception))]
        string GetOperationName(Guid operationId);
        
        [OperationContract]
        [FaultContract(typeof(Exception))]
        void SetOperationName(Guid operationId, string value);
        
        [OperationContract]
        [FaultContract(typeof(Exception))]
        string GetOperationDescription(Guid operationId);

        [OperationContract]
        [FaultContract(typeof(Exception))]
        void SetOperationDescription(Guid operationId, string value);
        
        [OperationContract]
        [FaultContract(typeof(Exception))]
        int GetOperationMaximum(Guid operationId);
        
        /// <summary>
        /// The name is SetMaximum, not SetOperationMaximum. Renaming it changes the WCF operation
        /// name and breaks peers built against this contract.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(Exception))]
        void SetMaximum(Guid operationId, int value);
        
        [OperationContract]
        [FaultContract(typeof(Exception))]
        int GetOperationValue(Guid operationId);

        [OperationContract]
        [FaultContract(typeof(Exception))]
        void SetOperationValue(Guid operationId, int value);
        
        [OperationContract]
        [FaultContract(typeof(Exception))]
        void ShowOperation(Guid operationId);
        
        [OperationContract]
        [FaultContract(typeof(Exception))]
        void HideOperation(Guid operationId);
        
        [OperationContract]
        [FaultContract(typeof(Exception))]
        void CompleteOperation(Guid operationId);
        
        /// <summary>
        /// Parameter names become element names in the message, so a_stepCount must match on both
        /// ends.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(Exception))]
        void IncrementOperationProgress(Guid operationId, int a_stepCount);
        
        [OperationContract]
        [FaultContract(typeof(Exception))]
        void ShowScenario(Guid scenarioId);
        
        [OperationContract]
        [FaultContract(typeof(Exception))]
        void HideScenario(Guid scenarioId);
        
        [OperationContract]
        [FaultContract(typeof(Exception))]
        void CompleteScenario(Guid scenarioId);

        /// <summary>
        /// Takes a scenario id plus an operation id, unlike CreateReporter, which takes only the
        /// operation id.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(Exception))]
        bool CreateSubTaskReporter(Guid scenarioId, Guid operationId);

        [OperationContract]
        [FaultContract(typeof(Exception))]
        void CleanupSubTaskReporter(Guid scenarioId, Guid operationId);
    }

}
