/*
 * Implements IPowerBoardClient over a LicenseManager and plain properties, with no hardware
 * access. The constructor gives the license manager the fixed product serial number, and the
 * license members read back from it: options and language pack are converted by enum text, while
 * key, alphabet and pattern pass straight through. Settable switches hold what was last assigned,
 * and sensor, battery and identification readings return fixed zero, false or empty values. Most
 * operations do nothing, while AddLicenseKey delegates to the license manager and
 * ValidateLicenseKey accepts any key.
 */
using System;
using System.Collections.Generic;
using ZalreRia.HardwareLicensing;
using ZalreRia.HardwareLicensing.DataTypes;

namespace ZalreRia.ISeriesPlus.Proxy
{
    // ReSharper disable once InconsistentNaming
    public class MockPowerBoardClient : IPowerBoardClient
    {
        /// <summary>
        /// Created with the instance and read by the license properties and AddLicenseKey.
        /// </summary>
        private readonly LicenseManager _licenseManager = new LicenseManager();
        public MockPowerBoardClient() {
            // Field initializers run before the constructor body, so _licenseManager already
            // exists here; ProductSerialNumber is expression-bodied and needs no other state.
            _licenseManager.SerialNumber = ProductSerialNumber;
        }

        public LicensedOptions LicensedOptions {
            // Converted by text: ToString renders the license manager's value, and Enum.Parse maps
            // that text onto this LicensedOptions type. Enum.Parse accepts a member name, a
            // comma-separated list of names or a number, and throws ArgumentException on any other
            // text.
            get { return (LicensedOptions)Enum.Parse(typeof(LicensedOptions), _licenseManager.LicensedOptions.ToString()); }
        }


        public LanguagePack LanguagePack {
            // Same text-based conversion as LicensedOptions, into LanguagePack.
            get { return (LanguagePack)Enum.Parse(typeof(LanguagePack), _licenseManager.LanguagePack.ToString()); }
        }

        public string LicenseKey {
            get { return _licenseManager.LicenseKey; }
        }
        public string LicenseKeyAlphabet {
            get { return _licenseManager.Alphabet; }
        }
        public string LicenseKeyPattern {
            get { return _licenseManager.Pattern; }
        }

        /// <summary>
        /// Settable members like this are plain auto-properties: they start at false or zero and
        /// return whatever was last assigned, with no change notification.
        /// </summary>
        public bool IsHeadphoneEnabled { get; set; }
        public bool DisplayRotation { get; set; }
        public byte ScreenBrightness { get; set; }
        public bool IsThermalSensorEnabled { get; set; }
        public bool IsEyeTrackerEnabled { get; set; }
        public bool IsFlightModeEnabled { get; set; }
        public bool IsBluetoothEnabled { get; set; }
        public bool IsJackDetectEnabled { get; set; }
        public bool IsWlanEnabled { get; set; }
        public bool IsMicrophoneEnabled { get; set; }
        public bool IsTouchEnabled { get; set; }
        public bool IsIrEnabled { get; set; }
        public bool IsFrontCameraEnabled { get; set; }
        public bool IsBackCameraEnabled { get; set; }
        public bool IsAutoDimmingEnabled { get; set; }
        public bool MicrophoneDspMode { get; set; }
        /// <summary>
        /// Expression-bodied members such as this one return the same fixed value on every read.
        /// </summary>
        public byte WatchdogTimerTimeout => 0;
        public bool IsPowerSupplyConnected => false;
        public bool IsBatteryOneAttached => false;
        public bool IsBatteryTwoAttached => false;
        public bool IsHeadphoneAttached => false;
        public bool IsHeadphoneAmplifierEnabled => false;
        public bool IsPowerAndVolumeButtonsEnabled { get; set; }
        public byte SwitchOneMode { get; set; }
        public byte SwitchTwoMode { get; set; }
        public byte CriticalBatteryLevel { get; set; }
        public double ShutdownTemperature => 0;
        public short RemainingCapacityOfBatteryOne => 0;
        public short RemainingCapacityOfBatteryTwo => 0;
        public short GSensorXValue => 0;
        public short GSensorYValue => 0;
        public short GSensorZValue => 0;
        public short LightSensorOneValue => 0;
        public short LightSensorTwoValue => 0;
        public sbyte TemperatureSensorValue => 0;
        #region Serial Numbers
        public string ProductArticleNumber => string.Empty;
        public string ProductRevision => string.Empty;
        /// <summary>
        /// The only non-empty identifier; the constructor passes it to the license manager's
        /// SerialNumber.
        /// </summary>
        public string ProductSerialNumber => "Tobii ARAS Sys. S.N.";
        public string PcbaArticleNumber => string.Empty;
        public string PcbaRevision => string.Empty;
        public string PcbaSerialNumber => string.Empty;
        public string EmbeddedControllerArticleNumber => string.Empty;
        public string EmbeddedControllerRevision => string.Empty;
        public string BiosArticleNumber => string.Empty;
        public string BiosRevision => string.Empty;
        public string Uuid => string.Empty;
        #endregion
        public bool IsSpeakerEnabled { get; set; }
        public bool IsSpeakerOperationAllowed { get; set; }
        public bool IsMountedModeAllowed { get; set; }
        public bool IsMountedModeEnabled { get; set; }
        public bool ShowSafetyPageOnStartup { get; set; }
        public bool SaveSafetySettingsForFutureSessions { get; set; }
        public bool IsHeadphoneAsDefaultEndpointUpdaterEnabled { get; set; }
        public bool IsWakeOnGazeEnabled { get; set; }

        public void ResetEC() {}

        /// <summary>
        /// Delegates to the license manager and returns its result unchanged.
        /// </summary>
        public bool AddLicenseKey(string key) {
            return _licenseManager.AddLicenseKey(key);
        }


        public void Close() { }

        /// <summary>
        /// Returns true for every key without consulting the license manager, unlike AddLicenseKey.
        /// </summary>
        public bool ValidateLicenseKey(string key) {
            return true;
        }

        public void InvalidateSettings() {}

        public void SetPowerButtonLedMode(byte value) {}

        public void SetWatchdogTimer(bool enabled, byte timeout) {}

        public void ResetEyeTracker() {}

        /// <summary>
        /// Ignores all inputs and creates nothing; the out parameter is always set to the same
        /// fixed path text.
        /// </summary>
        public void SaveSystemInfo(Dictionary<string, string> extra, Dictionary<string, string> processEnvironmentVariables, string path, out string newFolder)
        {
            newFolder = "C:/";
        }

        /// <summary>
        /// Gives a new empty dictionary on each call, never null.
        /// </summary>
        public void GetSystemInfo(out Dictionary<string, string> sysInfo)
        {
            sysInfo = new Dictionary<string, string>();
        }

        /// <summary>
        /// Returns an empty string for every item id.
        /// </summary>
        public string GetCrc(byte itemId)
        {
            return string.Empty;
        }

        public bool CheckRegistryAccess() {
            return true;
        }

        public void Ping() {}

        public void EnableEyeTrackerDriver() {}
    }
}
