/*
 * Receives power board notifications on WCF callback threads and relays each one to a settable
 * Proxy.PowerBoardCallback. Each relay is marshalled onto the SynchronizationContext captured at
 * construction. CallbackBehavior turns off WCF's own context dispatch, so ContextPost alone
 * decides which thread runs the target. Every handler skips all work while Callback is null.
 * Construct the instance on the thread whose context should receive the events. Where that thread
 * has no context, handlers run inline on the calling thread.
 */
using System.Threading;

namespace ZalreRia.ISeriesPlus.Proxy.Services
{
    /// <summary>
    /// UseSynchronizationContext = false makes WCF deliver callbacks on its own threads. Reentrant
    /// lets a callback arrive while the client is still inside an outgoing call on the same
    /// channel.
    /// </summary>
    [System.ServiceModel.CallbackBehavior(UseSynchronizationContext = false,
         ConcurrencyMode = System.ServiceModel.ConcurrencyMode.Reentrant)]
    public sealed class PowerBoardCallback : IDelegatedPowerBoardCallback, IPowerBoardCallback
    {
        /// <summary>
        /// Null when the constructor ran on a thread without a SynchronizationContext, which
        /// switches ContextPost to inline calls.
        /// </summary>
        private readonly SynchronizationContext _context;

        public PowerBoardCallback() =>
            _context = SynchronizationContext.Current;

        /// <summary>
        /// The target in the outer Proxy namespace; setting it to null stops forwarding from the
        /// next notification on.
        /// </summary>
        public Proxy.PowerBoardCallback Callback { get; set; }

        /// <summary>
        /// The first three handlers are explicit implementations, reachable only through an
        /// IPowerBoardCallback reference.
        /// </summary>
        void IPowerBoardCallback.OnIsEyeTrackerEnabledChanged(bool isEyeTrackerEnabled)
        {
            if (Callback != null)
            {
                // The outer null check avoids posting at all. The ?. inside the lambda still
                // matters because Callback can be cleared between the post and its execution on
                // the context thread.
                ContextPost(() => Callback?.OnIsEyeTrackerEnabledChanged(isEyeTrackerEnabled));
            }
        }

        void IPowerBoardCallback.OnIsSpeakerOperationAllowedChanged(bool isSpeakerOperationAllowed)
        {
            if (Callback != null)
            {
                ContextPost(() => Callback?.OnIsSpeakerOperationAllowedChanged(isSpeakerOperationAllowed));
            }
        }

        void IPowerBoardCallback.OnIsHeadphoneAttachedChanged(bool isHeadphoneAttached)
        {
            if (Callback != null)
            {
                ContextPost(() => Callback?.OnIsHeadphoneAttachedChanged(isHeadphoneAttached));
            }
        }

        public void OnIsWakeOnGazeEnabledChanged(bool isEnabled)
        {
            if (Callback != null)
            {
                ContextPost(()=> Callback?.OnIsWakeOnGazeEnabledChanged(isEnabled));
            }
        }

        public void OnIsMountedModeAllowedChanged(bool isMountedModeAllowed)
        {
            if (Callback != null)
            {
                ContextPost(()=> Callback?.OnIsMountedModeAllowedChanged(isMountedModeAllowed));
            }
        }

        public void OnIsMountedModeEnabledChanged(bool isMountedModeEnabled)
        {
            if (Callback != null)
            {
                ContextPost(()=> Callback?.OnIsMountedModeEnabledChanged(isMountedModeEnabled));
            }
        }

        public void OnIsFlightModeEnabledChanged(bool isEnabled)
        {
            if (Callback != null)
            {
                ContextPost(()=> Callback?.OnIsFlightModeEnabledChanged(isEnabled));
            }
        }

        public void OnIsWlanEnabledChanged(bool wlanEnabled)
        {
            if (Callback != null)
            {
                ContextPost(()=> Callback?.OnIsWlanEnabledChanged(wlanEnabled));
            }
        }

        public void OnIsBluetoothEnabledChanging()
        {
            if (Callback != null)
            {
                ContextPost(()=> Callback?.OnIsBluetoothEnabledChanging());
            }
        }

        public void OnIsBluetoothEnabledChanged(bool bluetoothEnabled)
        {
            if (Callback != null)
            {
                ContextPost(()=> Callback?.OnIsBluetoothEnabledChanged(bluetoothEnabled));
            }
        }

        /// <summary>
        /// IPowerBoardCallback declares no such operation, so this handler and the two
        /// safety-setting handlers below are reached only by direct calls on this class.
        /// </summary>
        public void OnEnvironmentControlEnabledChanged(bool environmentControlEnabled)
        {
            if (Callback != null)
            {
                ContextPost(()=> Callback?.OnIsEnvironmentControlEnabledChanged(environmentControlEnabled));
            }
        }

        public void OnCriticalTemperature()
        {
            if (Callback != null)
            {
                ContextPost(()=> Callback?.OnCriticalTemperature());
            }
        }

        public void OnLicenseChanged()
        {
            if (Callback != null)
            {
                ContextPost(()=> Callback?.OnLicenseChanged());
            }
        }

        public void OnScreenBrightnessChanged(byte brightness)
        {
            if (Callback != null)
            {
                ContextPost(()=> Callback?.OnScreenBrightnessChanged(brightness));
            }
        }

        public void OnDisplayRotationChanged(bool mode)
        {
            if (Callback != null)
            {
                ContextPost(()=> Callback?.OnDisplayRotationChanged(mode));
            }
        }

        public void OnIsMicrophoneDspModeChanged(bool value)
        {
            if (Callback != null)
            {
                ContextPost(()=> Callback?.OnIsMicrophoneDspModeChanged(value));
            }
        }

        public void OnIsDefaultAudioDetectionEnabledChanged(bool isJackDetectEnabled)
        {
            if (Callback != null)
            {
                ContextPost(()=> Callback?.OnIsDefaultAudioDetectionEnabledChanged(isJackDetectEnabled));
            }
        }

        public void OnSaveSafetySettingsForFutureSessionsChanged(bool saveChanges)
        {
            if (Callback != null)
            {
                ContextPost(()=> Callback?.OnSaveSafetySettingsForFutureSessionsChanged(saveChanges));
            }
        }

        public void OnShowSafetyPageOnStartupChanged(bool showSafetyPage)
        {
            if (Callback != null)
            {
                ContextPost(()=> Callback?.OnShowSafetyPageOnStartupChanged(showSafetyPage));
            }
        }

        /// <summary>
        /// Post is asynchronous, so the handler returns before the target runs, and any exception
        /// is raised on the context thread rather than in the WCF callback.
        /// </summary>
        private void ContextPost(System.Action action)
        {
            if (_context != null)
            {
                // The lambda has already captured the argument values, so no state object is
                // passed.
                _context.Post(state => action(), null);
            }
            else
            {
                // Without a context the target runs synchronously, and its exceptions propagate
                // back into the WCF callback thread.
                action();
            }
        }
    }
}
