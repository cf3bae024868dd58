using System;
using System.Collections.Generic;
using System.Threading;
using Xunit;
using ZalreRia.ElriNor.Models;
using ZalreRia.ElriNor.PlatformUtils.ISeriesHw;
using ZalreRia.ISeriesPlus.Proxy.Services;

namespace ZalreRia.Tests.ElriNor
{
    public class LicenseAndHardwareTests
    {
        [Fact]
        public void DeviceLicenseIsRefused()
        {
            var license = new LicenseModel(".") { SerialNumber = "TD110A12345", ProductKey = "ABCDE-FGHIJ-KLMNO-PQRST-UVWXY" };

            Assert.False(license.ValidDeviceLicense);
        }

        [Theory]
        [InlineData("TD110A12345", true)]
        [InlineData("TD11", false)]
        [InlineData("TD110-12345", false)]
        [InlineData(null, false)]
        public void SerialNumberIsLettersAndDigits(string serialNumber, bool valid)
        {
            Assert.Equal(valid, new LicenseModel(".").IsValidTdSerialNumber(serialNumber));
        }

        [Fact]
        public void PowerBoardClientProviderRefusesBeforeInitialize()
        {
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
            var callback = new ZalreRia.ElriNor.PlatformUtils.ISeriesHw.PowerBoardCallback();
            callback.IsSpeakerOperationAllowedChanged += (s, e) => raised.Add("speaker " + e.Value);
            callback.IsHeadphoneAttachedChanged += (s, e) => raised.Add("headphone " + e.Value);
            callback.IsWakeOnGazeEnabledChanged += (s, e) => raised.Add("wake " + e.Value);
            callback.IsMountedModeAllowedChanged += (s, e) => raised.Add("mountAllowed " + e.Value);
            callback.IsMountedModeEnabledChanged += (s, e) => raised.Add("mountEnabled " + e.Value);
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(null);
            IPowerBoardCallback service = new ZalreRia.ISeriesPlus.Proxy.Services.PowerBoardCallback { Callback = callback };
            SynchronizationContext.SetSynchronizationContext(previous);

            service.OnIsSpeakerOperationAllowedChanged(true);
            service.OnIsHeadphoneAttachedChanged(false);
            service.OnIsWakeOnGazeEnabledChanged(true);
            service.OnIsMountedModeAllowedChanged(false);
            service.OnIsMountedModeEnabledChanged(true);

            Assert.Equal(new[] { "speaker True", "headphone False", "wake True", "mountAllowed False", "mountEnabled True" }, raised);
        }
    }
}
