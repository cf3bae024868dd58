/*
 * One-way notifications the input listener service pushes back: a custom command fired by Guid, or
 * a switch's Down/Up event.
 */
using System;
using System.ServiceModel;

namespace ZalreRia.ISeriesPlus.Proxy.Services
{
    public interface IInputListenerCallback
    {
        [OperationContract(IsOneWay = true)]
        void OnCustomCommandTriggered(Guid customCommandId);

        [OperationContract(IsOneWay = true)]
        void OnSwitchTriggered(int id, SwitchTriggeredEventType eventType);
    }
}
