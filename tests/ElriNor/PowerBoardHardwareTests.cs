/*
 * Checks the power board client provider and the callback chain. The provider refuses Client and
 * Callback until Initialize runs. A service-side callback then forwards each of five notifications
 * to the matching event on the ElriNor callback, in call order and with the value it was passed.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Xunit;
using ZalreRia.ElriNor.PlatformUtils.ISeriesHw;
using ZalreRia.ISeriesPlus.Proxy.Services;

namespace ZalreRia.Tests.ElriNor
{
    public class PowerBoardHardwareTests
    {
        [Fact]
        public void PowerBoardClientProviderRefusesBeforeInitialize()
        {
            // Before Initialize, both properties throw InvalidOperationException. After
            // Initialize, only Callback is read, and it must not be null.
            var provider = new PowerBoardClientProvider();

            Assert.Throws<InvalidOperationException>(() => provider.Client);
            Assert.Throws<InvalidOperationException>(() => provider.Callback);
            provider.Initialize();
            Assert.NotNull(provider.Callback);
        }

        [Fact]
        public void PowerBoardCallbackRaisesEventsForServiceNotifications()
        {
            var raised = new List<string>();
            // Full names are needed here because both imported namespaces define a type named
            // PowerBoardCallback.
            var callback = new ZalreRia.ElriNor.PlatformUtils.ISeriesHw.PowerBoardCallback();
            callback.IsSpeakerOperationAllowedChanged += (s, e) => raised.Add("speaker " + e.Value);
            callback.IsHeadphoneAttachedChanged += (s, e) => raised.Add("headphone " + e.Value);
            callback.IsWakeOnGazeEnabledChanged += (s, e) => raised.Add("wake " + e.Value);
            callback.IsMountedModeAllowedChanged += (s, e) => raised.Add("mountAllowed " + e.Value);
            callback.IsMountedModeEnabledChanged += (s, e) => raised.Add("mountEnabled " + e.Value);
            // The service callback is built while no synchronization context is current. The
            // previous context is restored straight after, so the change doesn't leak into other
            // code on this thread.
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(null);
            IPowerBoardCallback service = new ZalreRia.ISeriesPlus.Proxy.Services.PowerBoardCallback { Callback = callback };
            SynchronizationContext.SetSynchronizationContext(previous);

            // Each pass makes all five calls, and headphone and mount-allowed get the negated
            // value. For true, the pass records speaker True, headphone False, wake True,
            // mountAllowed False, mountEnabled True. The assertion runs right after the loop with
            // no wait, so the events must be raised before each call returns.
            foreach (var value in new[] { true, false })
            {
                service.OnIsSpeakerOperationAllowedChanged(value);
                service.OnIsHeadphoneAttachedChanged(!value);
                service.OnIsWakeOnGazeEnabledChanged(value);
                service.OnIsMountedModeAllowedChanged(!value);
                service.OnIsMountedModeEnabledChanged(value);
            }

            Assert.Equal(new[] { "speaker True", "headphone False", "wake True", "mountAllowed False", "mountEnabled True",
                "speaker False", "headphone True", "wake False", "mountAllowed True", "mountEnabled False" }, raised);
        }
    }
}
