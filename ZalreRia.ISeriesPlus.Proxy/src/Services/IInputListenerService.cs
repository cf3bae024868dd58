/*
 * Duplex WCF contract for the input listener, whose replies come back over the same channel as
 * IInputListenerCallback notifications. Unlike those one-way callbacks, every operation here is
 * request-reply. The caller therefore blocks until the service answers, even for Ping and Close.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace ZalreRia.ISeriesPlus.Proxy.Services
{
    [ServiceContract(CallbackContract = typeof(IInputListenerCallback))]
    public interface IInputListenerService
    {
        [OperationContract]
        void Subscribe();

        [OperationContract]
        void TriggerCustomCommand(Guid customCommandId);

        [OperationContract]
        void TriggerSwitch(int id, SwitchTriggeredEventType eventType);

        [OperationContract]
        void RegisterCustomCommand(Guid customCommandId, string localizedName, string localizedDescription);
        
        [OperationContract]
        IList<CustomCommand> GetAllCustomCommandTypes();

        [OperationContract]
        void Ping();

        [OperationContract]
        void Close();
    }
}
