/*
 * Gives a client a duplex WCF proxy to the power board service: each contract method passes its
 * arguments to the channel that DuplexClientBase builds from the callback InstanceContext, binding
 * and endpoint address given at construction, and hands the service's answer straight back. No
 * method checks arguments, retries or catches, so timeouts, communication errors and service
 * faults reach the caller unchanged. Close alone does not forward: it closes this client rather
 * than calling the service's Close operation.
 */
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace ZalreRia.ISeriesPlus.Proxy.Services
{
    /// <summary>
    /// Callbacks run on WCF I/O threads rather than the caller's synchronization context; see
    /// InputListenerServiceProxy.
    /// </summary>
    [CallbackBehavior(UseSynchronizationContext = false, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class PowerBoardServiceProxy : DuplexClientBase<IPowerBoardService>, IPowerBoardServiceProxy, IPowerBoardService
    {
        /// <summary>
        /// callbackInstance wraps the object that receives the service's IPowerBoardCallback calls;
        /// the binding must support duplex messaging, or WCF throws when the channel is built.
        /// </summary>
        public PowerBoardServiceProxy(InstanceContext callbackInstance, Binding binding, EndpointAddress endPointAddress)
            : base(callbackInstance, binding, endPointAddress)
        { }

        public bool AddLicenseKey(string key)
        {
            // Channel is opened on first use if Open was not called before, so the first call of
            // any method may also pay for connecting and can fail with a connection error.
            return Channel.AddLicenseKey(key);
        }

        public bool CheckRegistryAccess()
        {
            return Channel.CheckRegistryAccess();
        }

        public void EnableEyeTrackerDriver()
        {
            // EnableEyeTrackerDriver is one-way in the contract, so this returns once the message
            // is sent and reports no failure raised by the service.
            Channel.EnableEyeTrackerDriver();
        }

        public string GetBiosArticleNumber()
        {
            return Channel.GetBiosArticleNumber();
        }

        public string GetBiosRevision()
        {
            return Channel.GetBiosRevision();
        }

        public string GetCrc(byte itemId)
        {
            // The byte is passed on as given; which itemId values the service accepts is decided
            // there.
            return Channel.GetCrc(itemId);
        }

        public byte GetCriticalBatteryLevel()
        {
            // Each getter is a full round trip; a request that outlasts the binding's SendTimeout
            // throws TimeoutException from this call.
            return Channel.GetCriticalBatteryLevel();
        }

        public string GetEmbeddedControllerArticleNumber()
        {
            return Channel.GetEmbeddedControllerArticleNumber();
        }

        public string GetEmbeddedControllerRevision()
        {
            return Channel.GetEmbeddedControllerRevision();
        }

        public short GetGSensorXValue()
        {
            // X, Y and Z are read with three separate requests, so the three values may come from
            // different moments.
            return Channel.GetGSensorXValue();
        }

        public short GetGSensorYValue()
        {
            return Channel.GetGSensorYValue();
        }

        public short GetGSensorZValue()
        {
            return Channel.GetGSensorZValue();
        }

        public bool GetIsAutoDimmingEnabled()
        {
            return Channel.GetIsAutoDimmingEnabled();
        }

        public bool GetIsAutomaticDisplayRotationEnabled()
        {
            return Channel.GetIsAutomaticDisplayRotationEnabled();
        }

        public bool GetIsBackCameraEnabled()
        {
            return Channel.GetIsBackCameraEnabled();
        }

        public bool GetIsBatteryOneAttached()
        {
            return Channel.GetIsBatteryOneAttached();
        }

        public bool GetIsBatteryTwoAttached()
        {
            return Channel.GetIsBatteryTwoAttached();
        }

        public bool GetIsBluetoothEnabled()
        {
            return Channel.GetIsBluetoothEnabled();
        }

        public bool GetIsDefaultAudioDetectionEnabled()
        {
            return Channel.GetIsDefaultAudioDetectionEnabled();
        }

        public bool GetIsEyeTrackerEnabled()
        {
            return Channel.GetIsEyeTrackerEnabled();
        }

        public bool GetIsFlightModeEnabled()
        {
            return Channel.GetIsFlightModeEnabled();
        }

        public bool GetIsFrontCameraEnabled()
        {
            return Channel.GetIsFrontCameraEnabled();
        }

        public bool GetIsHeadphoneAmplifierEnabled()
        {
            return Channel.GetIsHeadphoneAmplifierEnabled();
        }

        public bool GetIsHeadphoneAttached()
        {
            return Channel.GetIsHeadphoneAttached();
        }

        public bool GetIsIrEnabled()
        {
            return Channel.GetIsIrEnabled();
        }

        public bool GetIsMicrophoneEnabled()
        {
            return Channel.GetIsMicrophoneEnabled();
        }

        public bool GetIsMountedModeAllowed()
        {
            return Channel.GetIsMountedModeAllowed();
        }

        public bool GetIsMountedModeEnabled()
        {
            return Channel.GetIsMountedModeEnabled();
        }

        public bool GetIsPowerAndVolumeButtonsEnabled()
        {
            return Channel.GetIsPowerAndVolumeButtonsEnabled();
        }

        public bool GetIsPowerSupplyConnected()
        {
            return Channel.GetIsPowerSupplyConnected();
        }

        public bool GetIsSpeakerOperationAllowed()
        {
            return Channel.GetIsSpeakerOperationAllowed();
        }

        public bool GetIsThermalSensorEnabled()
        {
            return Channel.GetIsThermalSensorEnabled();
        }

        public bool GetIsTouchEnabled()
        {
            return Channel.GetIsTouchEnabled();
        }

        public bool GetIsWakeOnGazeEnabled()
        {
            return Channel.GetIsWakeOnGazeEnabled();
        }

        public bool GetIsWlanEnabled()
        {
            return Channel.GetIsWlanEnabled();
        }

        /// <summary>
        /// The returned LanguagePack is deserialized from the reply, so each call yields a new
        /// object that later changes on the service do not update.
        /// </summary>
        public LanguagePack GetLanguagePack()
        {
            return Channel.GetLanguagePack();
        }

        public string GetLicenseKey()
        {
            return Channel.GetLicenseKey();
        }

        public string GetLicenseKeyAlphabet()
        {
            return Channel.GetLicenseKeyAlphabet();
        }

        public string GetLicenseKeyPattern()
        {
            return Channel.GetLicenseKeyPattern();
        }

        public LicensedOptions GetLicensedOptions()
        {
            return Channel.GetLicensedOptions();
        }

        public short GetLightSensorOneValue()
        {
            return Channel.GetLightSensorOneValue();
        }

        public short GetLightSensorTwoValue()
        {
            return Channel.GetLightSensorTwoValue();
        }

        public bool GetMicrophoneDspMode()
        {
            return Channel.GetMicrophoneDspMode();
        }

        public string GetPcbaArticleNumber()
        {
            return Channel.GetPcbaArticleNumber();
        }

        public string GetPcbaRevision()
        {
            return Channel.GetPcbaRevision();
        }

        public string GetPcbaSerialNumber()
        {
            return Channel.GetPcbaSerialNumber();
        }

        public string GetProductArticleNumber()
        {
            return Channel.GetProductArticleNumber();
        }

        public string GetProductRevision()
        {
            return Channel.GetProductRevision();
        }

        public string GetProductSerialNumber()
        {
            return Channel.GetProductSerialNumber();
        }

        /// <summary>
        /// Battery capacities come back as short, with no conversion or clamping here.
        /// </summary>
        public short GetRemainingCapacityOfBatteryOne()
        {
            return Channel.GetRemainingCapacityOfBatteryOne();
        }

        public short GetRemainingCapacityOfBatteryTwo()
        {
            return Channel.GetRemainingCapacityOfBatteryTwo();
        }

        public double GetShutdownTemperature()
        {
            return Channel.GetShutdownTemperature();
        }

        public byte GetSwitchOneMode()
        {
            return Channel.GetSwitchOneMode();
        }

        public byte GetSwitchTwoMode()
        {
            return Channel.GetSwitchTwoMode();
        }

        public void GetSystemInfo(out Dictionary<string, string> sysInfo)
        {
            Channel.GetSystemInfo(out sysInfo);
        }

        public sbyte GetTemperatureSensorValue()
        {
            return Channel.GetTemperatureSensorValue();
        }

        public string GetUuid()
        {
            return Channel.GetUuid();
        }

        /// <summary>
        /// Only the timeout byte comes back; the contract has no getter for the enabled flag set
        /// through SetWatchdogTimer.
        /// </summary>
        public byte GetWatchdogTimerTimeout()
        {
            return Channel.GetWatchdogTimerTimeout();
        }

        public void InvalidateSettings()
        {
            Channel.InvalidateSettings();
        }

        public void Ping()
        {
            // Ping is request-reply, so a return means the service answered over this channel and
            // an exception means it did not; no payload is sent or received.
            Channel.Ping();
        }

        public void ResetEC()
        {
            Channel.ResetEC();
        }

        public void ResetEyeTracker()
        {
            Channel.ResetEyeTracker();
        }

        public void SaveSystemInfo(Dictionary<string, string> extra, Dictionary<string, string> processEnvironmentVariables, string path, out string newFolder)
        {
            // extra and processEnvironmentVariables are serialized into the request, so the
            // service works on copies, and newFolder is set from the reply when the call returns.
            Channel.SaveSystemInfo(extra, processEnvironmentVariables, path, out newFolder);
        }

        public void SetCriticalBatteryLevel(byte value)
        {
            Channel.SetCriticalBatteryLevel(value);
        }

        public void SetIsAutoDimmingEnabled(bool value)
        {
            // A Get followed by a Set is two separate requests, so nothing here keeps the value
            // from changing in between, for instance through another client.
            Channel.SetIsAutoDimmingEnabled(value);
        }

        public void SetIsAutomaticDisplayRotationEnabled(bool value)
        {
            Channel.SetIsAutomaticDisplayRotationEnabled(value);
        }

        public void SetIsBackCameraEnabled(bool value)
        {
            Channel.SetIsBackCameraEnabled(value);
        }

        public void SetIsBluetoothEnabled(bool value)
        {
            Channel.SetIsBluetoothEnabled(value);
        }

        public void SetIsDefaultAudioDetectionEnabled(bool value)
        {
            Channel.SetIsDefaultAudioDetectionEnabled(value);
        }

        public void SetIsEyeTrackerEnabled(bool value)
        {
            Channel.SetIsEyeTrackerEnabled(value);
        }

        public void SetIsFlightModeEnabled(bool value)
        {
            Channel.SetIsFlightModeEnabled(value);
        }

        public void SetIsFrontCameraEnabled(bool value)
        {
            Channel.SetIsFrontCameraEnabled(value);
        }

        public void SetIsIrEnabled(bool value)
        {
            Channel.SetIsIrEnabled(value);
        }

        public void SetIsMicrophoneEnabled(bool value)
        {
            Channel.SetIsMicrophoneEnabled(value);
        }

        public void SetIsMountedModeAllowed(bool value)
        {
            Channel.SetIsMountedModeAllowed(value);
        }

        public void SetIsMountedModeEnabled(bool value)
        {
            Channel.SetIsMountedModeEnabled(value);
        }

        public void SetIsPowerAndVolumeButtonsEnabled(bool value)
        {
            Channel.SetIsPowerAndVolumeButtonsEnabled(value);
        }

        public void SetIsSpeakerOperationAllowed(bool value)
        {
            Channel.SetIsSpeakerOperationAllowed(value);
        }

        public void SetIsThermalSensorEnabled(bool value)
        {
            Channel.SetIsThermalSensorEnabled(value);
        }

        public void SetIsTouchEnabled(bool value)
        {
            Channel.SetIsTouchEnabled(value);
        }

        public void SetIsWakeOnGazeEnabled(bool value)
        {
            Channel.SetIsWakeOnGazeEnabled(value);
        }

        public void SetIsWlanEnabled(bool value)
        {
            Channel.SetIsWlanEnabled(value);
        }

        public void SetMicrophoneDspMode(bool value)
        {
            Channel.SetMicrophoneDspMode(value);
        }

        public void SetPowerButtonLedMode(byte value)
        {
            // The contract has no getter for the power button LED mode, so this proxy cannot read
            // back what it set.
            Channel.SetPowerButtonLedMode(value);
        }

        public void SetSwitchOneMode(byte value)
        {
            Channel.SetSwitchOneMode(value);
        }

        public void SetSwitchTwoMode(byte value)
        {
            Channel.SetSwitchTwoMode(value);
        }

        public void SetWatchdogTimer(bool enabled, byte timeout)
        {
            // Both arguments travel in one request; timeout is sent unchanged even when enabled is
            // false.
            Channel.SetWatchdogTimer(enabled, timeout);
        }

        public void Subscribe()
        {
            // This proxy keeps no subscription state; the request goes to the service, and any
            // callback messages reach the InstanceContext object given to the constructor.
            Channel.Subscribe();
        }

        public void Unsubscribe()
        {
            Channel.Unsubscribe();
        }

        public bool ValidateLicenseKey(string key)
        {
            // ValidateLicenseKey and AddLicenseKey both send the key unchanged and return the
            // service's bool; this proxy does not trim, check or cache it.
            return Channel.ValidateLicenseKey(key);
        }

        /// <summary>
        /// Calls ClientBase.Close explicitly, which closes this client's channel, waiting within
        /// the binding's close timeout, and never invokes the service's Close operation. This one
        /// public method implements both IPowerBoardService.Close and
        /// IPowerBoardServiceProxy.Close, so either interface reference ends here. On a channel
        /// already faulted by a communication error ClientBase.Close throws
        /// CommunicationObjectFaultedException, and ClientBase.Abort is the call that ends such a
        /// channel.
        /// </summary>
        public void Close()
        {
            base.Close();
        }
    }
}
