/*
 * Defines the duplex contract on which a client requests Convert or Exit and receives
 * IClientCallbackChannel calls back.
 */
namespace AS.Tools.Database.Share.Communication {
    using System;
    using System.ServiceModel;
    using Assets;

    [ServiceContract(CallbackContract = typeof(IClientCallbackChannel))]
    [ServiceKnownType(typeof(ConvertParams))]
    public interface IServerServiceChannel : IMonitorChannel {

        [OperationContract]
        [FaultContract(typeof(SerialisableException))]
        bool Convert(ConvertParams config);

        [OperationContract]
        [FaultContract(typeof(SerialisableException))]
        void Exit();
    }
}
