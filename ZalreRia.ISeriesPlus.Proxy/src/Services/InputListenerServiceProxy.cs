/*
 * Thin duplex WCF client for the input listener service that forwards each call's arguments
 * unchanged to the channel, with no retry or error handling. Server callbacks go to the object in
 * the InstanceContext given to the constructor.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace ZalreRia.ISeriesPlus.Proxy.Services
{
    /// <summary>
    /// Callbacks are not marshalled to the creating thread's synchronization context and may run
    /// concurrently, so the callback object must cope with calls from several threads.
    /// </summary>
    [CallbackBehavior(UseSynchronizationContext = false, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class InputListenerServiceProxy : DuplexClientBase<IInputListenerService>, IInputListenerServiceProxy, IInputListenerService
    {
        public InputListenerServiceProxy(InstanceContext callbackInstance, Binding binding, EndpointAddress endPointAddress)
            : base(callbackInstance, binding, endPointAddress)
        { }

        public void Subscribe()
        {
            Channel.Subscribe();
        }

        public void TriggerCustomCommand(Guid customCommandId)
        {
            Channel.TriggerCustomCommand(customCommandId);
        }

        public void TriggerSwitch(int id, SwitchTriggeredEventType eventType)
        {
            Channel.TriggerSwitch(id, eventType);
        }

        public void RegisterCustomCommand(Guid customCommandId, string localizedName, string localizedDescription)
        {
            Channel.RegisterCustomCommand(customCommandId, localizedName, localizedDescription);
        }

        public IList<CustomCommand> GetAllCustomCommandTypes()
        {
            return Channel.GetAllCustomCommandTypes();
        }

        public void Ping()
        {
            Channel.Ping();
        }

        public void Close()
        {
            base.Close();
        }
    }
}
