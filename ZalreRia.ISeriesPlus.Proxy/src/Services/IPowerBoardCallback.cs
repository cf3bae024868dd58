/*
 * Power board notifications, each declared one-way, so the sender does not wait for the client's
 * handler to finish. Most of them carry the new boolean state of a setting.
 * OnIsBluetoothEnabledChanging, OnLicenseChanged and OnCriticalTemperature carry no value, and
 * OnScreenBrightnessChanged carries a byte.
 */
using System.ServiceModel;

namespace ZalreRia.ISeriesPlus.Proxy.Services
{
    public interface IPowerBoardCallback
    {
        [OperationContract(IsOneWay = true)]
        void OnIsEyeTrackerEnabledChanged(bool isEyeTrackerEnabled);

        [OperationContract(IsOneWay = true)]
        void OnIsSpeakerOperationAllowedChanged(bool isSpeakerOperationAllowed);

        [OperationContract(IsOneWay = true)]
        void OnIsHeadphoneAttachedChanged(bool isHeadphoneAttached);

        [OperationContract(IsOneWay = true)]
        void OnIsWakeOnGazeEnabledChanged(bool isEnabled);

        [OperationContract(IsOneWay = true)]
        void OnIsMountedModeAllowedChanged(bool isMountedModeAllowed);

        [OperationContract(IsOneWay = true)]
        void OnIsMountedModeEnabledChanged(bool isMountedModeEnabled);

        [OperationContract(IsOneWay = true)]
        void OnIsFlightModeEnabledChanged(bool isEnabled);

        [OperationContract(IsOneWay = true)]
        void OnIsWlanEnabledChanged(bool wlanEnabled);

        /// <summary>
        /// Carries no value; the separate OnIsBluetoothEnabledChanged call is the one that delivers
        /// the new state.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void OnIsBluetoothEnabledChanging();

        [OperationContract(IsOneWay = true)]
        void OnIsBluetoothEnabledChanged(bool bluetoothEnabled);

        [OperationContract(IsOneWay = true)]
        void OnLicenseChanged();

        [OperationContract(IsOneWay = true)]
        void OnCriticalTemperature();

        [OperationContract(IsOneWay = true)]
        void OnScreenBrightnessChanged(byte brightness);

        [OperationContract(IsOneWay = true)]
        void OnDisplayRotationChanged(bool mode);

        [OperationContract(IsOneWay = true)]
        void OnIsMicrophoneDspModeChanged(bool value);

        /// <summary>
        /// The parameter keeps the name isJackDetectEnabled although the operation is named for
        /// default audio detection.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void OnIsDefaultAudioDetectionEnabledChanged(bool isJackDetectEnabled);
    }
}
