/*
 * Tests PowerBoardClient by building it over a RealProxy that stands in for the service proxy,
 * then checking the exact sequence of service calls made by setting the callback and two settings
 * and then closing. A second client that never had a callback must only call Close.
 */
using System.Collections.Generic;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using Xunit;
using ZalreRia.ISeriesPlus.Proxy;
using ZalreRia.ISeriesPlus.Proxy.Services;

namespace ZalreRia.Tests.ISeriesPlus
{
    // The calls ElriNor's ISeriesPlusHardwareSettings.Enable makes, through the client's test constructor.
    public class PowerBoardClientTests
    {
        // Stands for the service's pipe proxy: records each call with its arguments and answers defaults.
        private sealed class RecordingService : RealProxy
        {
            public readonly List<string> Calls = new List<string>();

            public RecordingService() : base(typeof(IPowerBoardServiceProxy))
            {
            }

            public override IMessage Invoke(IMessage message)
            {
                var call = (IMethodCallMessage)message;
                // Joining InArgs writes bools as True or False, as in the expected strings. A
                // method with no arguments gives "Name()".
                Calls.Add(call.MethodName + "(" + string.Join(" ", call.InArgs) + ")");
                // Every call returns a null return value and no out arguments.
                return new ReturnMessage(null, null, 0, call.LogicalCallContext, call);
            }
        }

        private sealed class Client : PowerBoardClient
        {
            public Client(RecordingService service)
                : base((IPowerBoardServiceProxy)service.GetTransparentProxy(), new ZalreRia.ISeriesPlus.Proxy.Services.PowerBoardCallback())
            {
            }
        }

        [Fact]
        public void SettingsReachTheServiceAndACallbackIsSubscribedOnceUntilClose()
        {
            var service = new RecordingService();
            var client = new Client(service);

            client.Callback = new ZalreRia.ISeriesPlus.Proxy.PowerBoardCallback();
            // A second assignment must not subscribe again. Only one Subscribe() is expected.
            client.Callback = new ZalreRia.ISeriesPlus.Proxy.PowerBoardCallback();
            client.IsSpeakerOperationAllowed = true;
            client.IsSpeakerOperationAllowed = false;
            client.IsMountedModeAllowed = true;
            client.IsMountedModeAllowed = false;
            client.Close();

            // Turning mounted mode off as not allowed first sends SetIsMountedModeEnabled(False).
            // Allowing it sends only the allowed setting. Close unsubscribes before closing the
            // service.
            Assert.Equal(new[] { "Subscribe()", "SetIsSpeakerOperationAllowed(True)", "SetIsSpeakerOperationAllowed(False)",
                "SetIsMountedModeAllowed(True)",
                "SetIsMountedModeEnabled(False)", "SetIsMountedModeAllowed(False)", "Unsubscribe()", "Close()" }, service.Calls);

            var unsubscribed = new RecordingService();
            // Without a callback there was no subscription, so Close must not send Unsubscribe,
            // and construction itself sends nothing.
            new Client(unsubscribed).Close();
            Assert.Equal(new[] { "Close()" }, unsubscribed.Calls);
        }
    }
}
