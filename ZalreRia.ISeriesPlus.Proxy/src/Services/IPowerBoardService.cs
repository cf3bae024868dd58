/*
 * Declares the WCF operations through which clients read and change power board settings, read
 * sensor, battery and identity values, and handle license keys. Every operation except
 * EnableEyeTrackerDriver is request-reply, so the caller waits until the service answers or the
 * call ends in an exception. Many settings have both a Get and a Set operation, while attachment,
 * sensor and identity values are read-only.
 */
using System.Collections.Generic;
using System.ServiceModel;

namespace ZalreRia.ISeriesPlus.Proxy.Services
{
    /// <summary>
    /// The power board operations of the ISeries system service. Callbacks reach a client only over a
    /// duplex channel that implements IPowerBoardCallback.
    /// </summary>
    [ServiceContract(CallbackContract = typeof(IPowerBoardCallback))]
    public interface IPowerBoardService
    {
        /// <summary>
        /// WCF builds each operation's default action from the contract namespace, the contract
        /// name and the method name, so renaming an operation here breaks calls until the service
        /// uses the same contract.
        /// </summary>
        [OperationContract]
        bool AddLicenseKey(string key);

        [OperationContract]
        bool CheckRegistryAccess();

        [OperationContract]
        string GetBiosArticleNumber();

        [OperationContract]
        string GetBiosRevision();

        /// <summary>
        /// The byte itemId limits the choice to values 0 to 255; what each value selects is left to
        /// the service.
        /// </summary>
        [OperationContract]
        string GetCrc(byte itemId);

        [OperationContract]
        byte GetCriticalBatteryLevel();

        [OperationContract]
        string GetEmbeddedControllerArticleNumber();

        [OperationContract]
        string GetEmbeddedControllerRevision();

        [OperationContract]
        short GetGSensorXValue();

        [OperationContract]
        short GetGSensorYValue();

        [OperationContract]
        short GetGSensorZValue();

        [OperationContract]
        bool GetIsAutoDimmingEnabled();

        [OperationContract]
        bool GetIsAutomaticDisplayRotationEnabled();

        [OperationContract]
        bool GetIsBackCameraEnabled();

        [OperationContract]
        bool GetIsBatteryOneAttached();

        [OperationContract]
        bool GetIsBatteryTwoAttached();

        [OperationContract]
        bool GetIsBluetoothEnabled();

        [OperationContract]
        bool GetIsDefaultAudioDetectionEnabled();

        [OperationContract]
        bool GetIsEyeTrackerEnabled();

        [OperationContract]
        bool GetIsFlightModeEnabled();

        [OperationContract]
        bool GetIsFrontCameraEnabled();

        [OperationContract]
        bool GetIsHeadphoneAmplifierEnabled();

        [OperationContract]
        bool GetIsHeadphoneAttached();

        [OperationContract]
        bool GetIsIrEnabled();

        [OperationContract]
        bool GetIsMicrophoneEnabled();

        [OperationContract]
        bool GetIsMountedModeAllowed();

        [OperationContract]
        bool GetIsMountedModeEnabled();

        [OperationContract]
        bool GetIsPowerAndVolumeButtonsEnabled();

        [OperationContract]
        bool GetIsPowerSupplyConnected();

        [OperationContract]
        bool GetIsSpeakerOperationAllowed();

        [OperationContract]
        bool GetIsThermalSensorEnabled();

        [OperationContract]
        bool GetIsTouchEnabled();

        [OperationContract]
        bool GetIsWakeOnGazeEnabled();

        [OperationContract]
        bool GetIsWlanEnabled();

        /// <summary>
        /// LanguagePack and LicensedOptions cross the wire through WCF serialization, so both must
        /// be serializable and known to client and service alike.
        /// </summary>
        [OperationContract]
        LanguagePack GetLanguagePack();

        [OperationContract]
        string GetLicenseKey();

        [OperationContract]
        string GetLicenseKeyAlphabet();

        [OperationContract]
        string GetLicenseKeyPattern();

        [OperationContract]
        LicensedOptions GetLicensedOptions();

        [OperationContract]
        short GetLightSensorOneValue();

        [OperationContract]
        short GetLightSensorTwoValue();

        [OperationContract]
        bool GetMicrophoneDspMode();

        [OperationContract]
        string GetPcbaArticleNumber();

        [OperationContract]
        string GetPcbaRevision();

        [OperationContract]
        string GetPcbaSerialNumber();

        [OperationContract]
        string GetProductArticleNumber();

        [OperationContract]
        string GetProductRevision();

        [OperationContract]
        string GetProductSerialNumber();

        [OperationContract]
        short GetRemainingCapacityOfBatteryOne();

        [OperationContract]
        short GetRemainingCapacityOfBatteryTwo();

        [OperationContract]
        double GetShutdownTemperature();

        [OperationContract]
        byte GetSwitchOneMode();

        [OperationContract]
        byte GetSwitchTwoMode();

        /// <summary>
        /// The result travels back in the reply as an out parameter while the method returns void,
        /// so callers read sysInfo once the call has returned.
        /// </summary>
        [OperationContract]
        void GetSystemInfo(out Dictionary<string, string> sysInfo);

        [OperationContract]
        sbyte GetTemperatureSensorValue();

        [OperationContract]
        string GetUuid();

        [OperationContract]
        byte GetWatchdogTimerTimeout();

        [OperationContract]
        void InvalidateSettings();

        /// <summary>
        /// Ping carries no data either way; as a request-reply call it returns only after the
        /// service answers, so it shows whether the service is reachable over this channel.
        /// </summary>
        [OperationContract]
        void Ping();

        [OperationContract]
        void ResetEC();

        [OperationContract]
        void ResetEyeTracker();

        /// <summary>
        /// Both dictionaries are serialized into the request and newFolder is filled from the
        /// reply, so the service works on copies and changes it makes to them never reach the
        /// caller's dictionaries.
        /// </summary>
        [OperationContract]
        void SaveSystemInfo(Dictionary<string, string> extra, Dictionary<string, string> processEnvironmentVariables, string path, out string newFolder);

        [OperationContract]
        void SetCriticalBatteryLevel(byte value);

        [OperationContract]
        void SetIsAutoDimmingEnabled(bool value);

        [OperationContract]
        void SetIsAutomaticDisplayRotationEnabled(bool value);

        [OperationContract]
        void SetIsBackCameraEnabled(bool value);

        [OperationContract]
        void SetIsBluetoothEnabled(bool value);

        [OperationContract]
        void SetIsDefaultAudioDetectionEnabled(bool value);

        [OperationContract]
        void SetIsEyeTrackerEnabled(bool value);

        [OperationContract]
        void SetIsFlightModeEnabled(bool value);

        [OperationContract]
        void SetIsFrontCameraEnabled(bool value);

        [OperationContract]
        void SetIsIrEnabled(bool value);

        [OperationContract]
        void SetIsMicrophoneEnabled(bool value);

        [OperationContract]
        void SetIsMountedModeAllowed(bool value);

        [OperationContract]
        void SetIsMountedModeEnabled(bool value);

        [OperationContract]
        void SetIsPowerAndVolumeButtonsEnabled(bool value);

        [OperationContract]
        void SetIsSpeakerOperationAllowed(bool value);

        [OperationContract]
        void SetIsThermalSensorEnabled(bool value);

        [OperationContract]
        void SetIsTouchEnabled(bool value);

        [OperationContract]
        void SetIsWakeOnGazeEnabled(bool value);

        [OperationContract]
        void SetIsWlanEnabled(bool value);

        [OperationContract]
        void SetMicrophoneDspMode(bool value);

        [OperationContract]
        void SetPowerButtonLedMode(byte value);

        [OperationContract]
        void SetSwitchOneMode(byte value);

        [OperationContract]
        void SetSwitchTwoMode(byte value);

        /// <summary>
        /// One request carries both values, so the timeout byte (0 to 255) is sent even when
        /// enabled is false.
        /// </summary>
        [OperationContract]
        void SetWatchdogTimer(bool enabled, byte timeout);

        /// <summary>
        /// Subscribe and Unsubscribe are ordinary request-reply calls; callback messages the
        /// service sends go to the object in the InstanceContext the client channel was built with.
        /// </summary>
        [OperationContract]
        void Subscribe();

        [OperationContract]
        void Unsubscribe();

        [OperationContract]
        bool ValidateLicenseKey(string key);

        /// <summary>
        /// IsOneWay makes the call return as soon as the message is sent; no reply comes back, so
        /// an exception raised by the service never reaches the caller, and the operation must
        /// return void.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void EnableEyeTrackerDriver();

        /// <summary>
        /// PowerBoardServiceProxy implements this Close and IPowerBoardServiceProxy's with one
        /// method that closes its own client channel, so through that proxy this operation is never
        /// sent to the service.
        /// </summary>
        [OperationContract]
        void Close();
    }
}
