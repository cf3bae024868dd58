/*
 * Client-side view of the power board. Its toggles for radios, sensors, cameras, audio and display
 * can be read and written. Its read-only telemetry covers battery capacities, G-sensor axes, light
 * and temperature readings, identity strings for product, PCBA, embedded controller and BIOS, and
 * license state. The methods cover resets, watchdog and LED control, license key checks,
 * system-info collection and a CRC query per item id. Properties declared with only a getter
 * cannot be changed through this contract.
 */
using System.Collections.Generic;
using ZalreRia.HardwareLicensing.DataTypes;

namespace ZalreRia.ISeriesPlus.Proxy
{
    public interface IPowerBoardClient
    {
        #region Properties and fields 

        bool DisplayRotation { get; set; }

        bool IsThermalSensorEnabled { get; set; }

        bool IsEyeTrackerEnabled { get; set; }

        bool IsFlightModeEnabled { get; set; }

        bool IsBluetoothEnabled { get; set; }

        bool IsJackDetectEnabled { get; set; }

        bool IsWlanEnabled { get; set; }

        bool IsMicrophoneEnabled { get; set; }

        bool IsTouchEnabled { get; set; }

        bool IsIrEnabled { get; set; }

        bool IsFrontCameraEnabled { get; set; }

        bool IsBackCameraEnabled { get; set; }

        bool IsAutoDimmingEnabled { get; set; }

        bool MicrophoneDspMode { get; set; }

        /// <summary>
        /// Read-only here; the timeout is supplied only together with the enabled flag through
        /// SetWatchdogTimer.
        /// </summary>
        byte WatchdogTimerTimeout { get; }

        bool IsPowerSupplyConnected { get; }

        bool IsBatteryOneAttached { get; }

        bool IsBatteryTwoAttached { get; }

        bool IsHeadphoneAttached { get; }

        bool IsHeadphoneAmplifierEnabled { get; }

        byte SwitchOneMode { get; set; }
        
        byte SwitchTwoMode { get; set; }

        byte CriticalBatteryLevel { get; set; }

        double ShutdownTemperature { get; }

        short RemainingCapacityOfBatteryOne { get; }

        short RemainingCapacityOfBatteryTwo { get; }

        short GSensorXValue { get; }

        short GSensorYValue { get; }

        short GSensorZValue { get; }

        short LightSensorOneValue { get; }

        short LightSensorTwoValue { get; }

        /// <summary>
        /// A signed byte, so the reading is limited to -128..127, whereas ShutdownTemperature is a
        /// double.
        /// </summary>
        sbyte TemperatureSensorValue { get; }

        string ProductArticleNumber { get; }

        string ProductRevision { get; }

        string ProductSerialNumber { get; }

        string PcbaArticleNumber { get; }

        string PcbaRevision { get; }

        string PcbaSerialNumber { get; }

        string EmbeddedControllerArticleNumber { get; }

        string EmbeddedControllerRevision { get; }

        string BiosArticleNumber { get; }

        string BiosRevision { get; }

        string Uuid { get; }

        bool IsSpeakerOperationAllowed { get; set; }

        bool IsMountedModeAllowed { get; set; }

        bool IsMountedModeEnabled { get; set; }

        bool IsHeadphoneAsDefaultEndpointUpdaterEnabled { get; set; }

        LicensedOptions LicensedOptions { get; }

        LanguagePack LanguagePack { get; }

        string LicenseKey { get; }

        string LicenseKeyAlphabet { get; }

        string LicenseKeyPattern { get; }

        bool IsWakeOnGazeEnabled { get; set; }

        bool IsPowerAndVolumeButtonsEnabled { get; set; }

        #endregion

        #region Methods

        void InvalidateSettings();
        
        void SetPowerButtonLedMode(byte value);
        
        void SetWatchdogTimer(bool enabled, byte timeout);

        void ResetEyeTracker();
        
        void ResetEC();

        /// <summary>
        /// Both AddLicenseKey and ValidateLicenseKey report their outcome as a bool.
        /// </summary>
        bool AddLicenseKey(string key);

        /// <summary>
        /// Unlike IInputListenerClient, this contract is not IDisposable, so Close is its only
        /// release member.
        /// </summary>
        void Close();

        bool ValidateLicenseKey(string key);

        /// <summary>
        /// Results come back through an out dictionary of string pairs rather than a return value.
        /// </summary>
        void GetSystemInfo(out Dictionary<string, string> sysInfo);

        /// <summary>
        /// Takes caller-supplied extra entries, environment variables and a target path, and hands
        /// back a folder name through newFolder.
        /// </summary>
        void SaveSystemInfo(Dictionary<string, string> extra, 
            Dictionary<string, string> processEnvironmentVariables, 
            string path,
            out string newFolder);

        string GetCrc(byte itemId);

        bool CheckRegistryAccess();

        void Ping();

        void EnableEyeTrackerDriver();

        #endregion
    }
}
