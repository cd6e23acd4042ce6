/*
 * Supplies Ping and names itself as its own callback contract, so either channel end can ping the
 * other.
 */
namespace AS.Tools.Database.Share.Communication {
    using System;
    using System.ServiceModel;

    [ServiceContract(CallbackContract = typeof(IMonitorChannel))]
    public interface IMonitorChannel {

        [OperationContract]
        [FaultContract(typeof(Exception))]
        void Ping();
    }
}
