/*
 * Implements IInputListenerClient without any connection: the custom command list is a new empty
 * list on every read, and triggering, registering, pinging and disposing do nothing.
 */
using System;
using System.Collections.Generic;
using ZalreRia.ISeriesPlus.Proxy.Services;

namespace ZalreRia.ISeriesPlus.Proxy
{
    public sealed class MockInputListenerClient : IInputListenerClient
    {
        public IList<CustomCommand> AllCustomCommandTypes => new List<CustomCommand>();

        public void TriggerCustomCommand(Guid customCommandId) {
        }

        public void RegisterCustomCommand(Guid customCommandId, string localizedName, string localizedDescription) {
        }

        public void Ping() {}

        public void Dispose() {}
    }
}
