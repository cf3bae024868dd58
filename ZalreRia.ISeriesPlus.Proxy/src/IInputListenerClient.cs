/*
 * Client-side contract for the input listener: trigger or register custom commands by Guid, list
 * known command types, ping, and dispose.
 */
using System;
using System.Collections.Generic;
using ZalreRia.ISeriesPlus.Proxy.Services;

namespace ZalreRia.ISeriesPlus.Proxy
{
    public interface IInputListenerClient : IDisposable
    {
        IList<CustomCommand> AllCustomCommandTypes { get; }

        void TriggerCustomCommand(Guid customCommandId);
        void RegisterCustomCommand(Guid customCommandId, string localizedName, string localizedDescription);
        void Ping();
    }
}
