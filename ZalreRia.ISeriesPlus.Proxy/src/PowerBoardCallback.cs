/*
 * Defines the notifications a power board client can deliver as virtual methods whose default
 * bodies do nothing, so a subclass overrides only the events it handles and inherits empty
 * handling for the rest. The methods are protected internal, so code in this assembly or a
 * subclass can call them; InputListenerClient holds an instance through its Callback property.
 */
using System;

namespace ZalreRia.ISeriesPlus.Proxy
{
    // ReSharper disable once InconsistentNaming
    public class PowerBoardCallback
    {
        protected internal virtual void OnIsEyeTrackerEnabledChanged(bool isEyeTrackerEnabled) {}
        protected internal virtual void OnIsSpeakerOperationAllowedChanged(bool isSpeakerOperationAllowed) {}
        protected internal virtual void OnIsHeadphoneEnabledChanged(bool isHeadphoneEnabled) {}
        protected internal virtual void OnIsWakeOnGazeEnabledChanged(bool isEnabled){}
        protected internal virtual void OnIsMountedModeAllowedChanged(bool isMountedModeAllowed){}
        protected internal virtual void OnIsMountedModeEnabledChanged(bool isMountedModeEnabled){}
        protected internal virtual void OnSaveSafetySettingsForFutureSessionsChanged(bool SaveSettings){}
        protected internal virtual void OnShowSafetyPageOnStartupChanged(bool showSafetyPage){}
        protected internal virtual void OnScreenBrightnessChanged(byte brightness) {}
        protected internal virtual void OnDisplayRotationChanged(bool mode) {}
        protected internal virtual void OnLicenseChanged() {}
        protected internal virtual void OnCriticalTemperature() {}
        /// <summary>
        /// Takes no value, unlike OnIsBluetoothEnabledChanged after it, so an override learns
        /// nothing about the new state from this call.
        /// </summary>
        protected internal virtual void OnIsBluetoothEnabledChanging() {}
        protected internal virtual void OnIsBluetoothEnabledChanged(bool bluetoothEnabled) {}
        protected internal virtual void OnIsEnvironmentControlEnabledChanged(bool environmentControlEnabled) {}
        protected internal virtual void OnIsFlightModeEnabledChanged(bool flightModeEnabled) {}
        protected internal virtual void OnIsWlanEnabledChanged(bool wlanEnabled) {}
        protected internal virtual void OnIsMicrophoneEnabledChanged(bool microphoneEnabled) {}
        protected internal virtual void OnIsHeadphoneAttachedChanged(bool isHeadphoneAttached) {}
        /// <summary>
        /// The Guid is the same kind of id that InputListenerClient passes to TriggerCustomCommand
        /// and RegisterCustomCommand.
        /// </summary>
        protected internal virtual void OnCustomCommandTriggered(Guid customCommandId) {}
        /// <summary>
        /// The only handler with two arguments: a switch number as int and a
        /// SwitchTriggeredEventType value.
        /// </summary>
        protected internal virtual void OnSwitchTriggered(int id, SwitchTriggeredEventType eventType) {}

        protected internal virtual void OnIsMicrophoneDspModeChanged(bool value) {}
        protected internal virtual void OnIsDefaultAudioDetectionEnabledChanged(bool value) {}
        
    }
}
