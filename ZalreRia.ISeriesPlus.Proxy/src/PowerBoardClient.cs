/*
 * Wraps a duplex WCF named-pipe proxy to a local power board service and exposes its settings,
 * sensor readings, product data and commands as properties and methods. Most members route their
 * call through ReconnectOnException. That method catches channel and service faults, rebuilds the
 * connection through InitConnection and retries up to ten times. InitConnection creates a fresh
 * binding, callback object and proxy and pings until the service answers. It then carries any
 * registered event handler over to the new callback object and subscribes it again. The proxy and
 * callback fields are shared by all members and replaced on every reconnect, so each call reads
 * them anew.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using ZalreRia.ISeriesPlus.Logging;
using ZalreRia.HardwareLicensing.DataTypes;
using ZalreRia.ISeriesPlus.Proxy.Services;

namespace ZalreRia.ISeriesPlus.Proxy
{
    public class PowerBoardClient: IDisposable, IPowerBoardClient
    {
        /// <summary>
        /// Fixed local pipe address; every connection attempt builds a new EndpointAddress from it.
        /// </summary>
        private const string EndPointAddress = "net.pipe://localhost/ZalreRia.ISeries.Service/PowerBoardService/";
        /// <summary>
        /// Current proxy, replaced by InitConnection on every reconnect attempt, so the lambdas
        /// passed to ReconnectOnException read this field when they run and reach the newest proxy
        /// on a retry.
        /// </summary>
        private IPowerBoardServiceProxy _powerBoardService;
        /// <summary>
        /// Holds the handler set through Callback; InitConnection replaces this object on each
        /// attempt and copies the saved handler into the replacement.
        /// </summary>
        private IDelegatedPowerBoardCallback _powerBoardServiceCallback;
        /// <summary>
        /// _binding and _endPointAddress are rebuilt on each connection attempt and handed to the
        /// new proxy.
        /// </summary>
        private Binding _binding;
        private EndpointAddress _endPointAddress;

        /// <summary>
        /// Connects before returning. If the service never answers within InitConnection's 100
        /// attempts, the constructor still returns, and the first call then fails and goes through
        /// the retry logic.
        /// </summary>
        public PowerBoardClient()
        {
            InitConnection();
        }

        /// <summary>
        /// this() connects first, so the Callback setter below subscribes on a proxy that has
        /// already answered a Ping.
        /// </summary>
        public PowerBoardClient(PowerBoardCallback callback) : this()
        {
            Callback = callback;
        }

        #region Ctor for unit testing
        /// <summary>
        /// Uses the given objects without connecting; after the first caught failure,
        /// InitConnection replaces both with real WCF objects.
        /// </summary>
        protected PowerBoardClient(IPowerBoardServiceProxy serviceProxy, IDelegatedPowerBoardCallback serviceCallback)
        {
            _powerBoardService = serviceProxy;
            _powerBoardServiceCallback = serviceCallback;
        }
        #endregion

        #region IPowerBoardClient Properties
        public PowerBoardCallback Callback
        {
            // Subscribe is sent only when no handler is set yet, so replacing one handler with
            // another does not subscribe twice. It retries with subscribeOnReinit false, so a
            // reconnect during this call leaves subscribing to the retried lambda, which calls
            // Subscribe on the new proxy.
            set
            {
                if (_powerBoardServiceCallback.Callback == null)
                {
                    ReconnectOnException(() =>
                    {
                         _powerBoardService.Subscribe();
                    }, false);
                }
                // Stored only after subscribing, so if Subscribe fails all retries and throws, the
                // handler is not kept.
                _powerBoardServiceCallback.Callback = value;
            }

            get
            {
                return _powerBoardServiceCallback.Callback;
            }
        }

        public LicensedOptions LicensedOptions
        {
            get { return ReconnectOnException(()=> _powerBoardService.GetLicensedOptions()); }
        }

        public LanguagePack LanguagePack
        {
            get { return ReconnectOnException(()=> _powerBoardService.GetLanguagePack()); }
        }

        public string LicenseKey
        {
            get { return ReconnectOnException(()=> _powerBoardService.GetLicenseKey()); }
        }

        public string LicenseKeyAlphabet
        {
            get { return ReconnectOnException(()=> _powerBoardService.GetLicenseKeyAlphabet()); }
        }

        public string LicenseKeyPattern
        {
            get { return ReconnectOnException(()=> _powerBoardService.GetLicenseKeyPattern()); }
        }

        public bool IsPowerAndVolumeButtonsEnabled
        {
            set { ReconnectOnException(()=> _powerBoardService.SetIsPowerAndVolumeButtonsEnabled(value)); }
            get { return ReconnectOnException(()=> _powerBoardService.GetIsPowerAndVolumeButtonsEnabled()); }
        }

        /// <summary>
        /// Maps to the service's automatic display rotation setting.
        /// </summary>
        public bool DisplayRotation
        {
            set { ReconnectOnException(()=> _powerBoardService.SetIsAutomaticDisplayRotationEnabled(value)); }
            get { return ReconnectOnException(()=> _powerBoardService.GetIsAutomaticDisplayRotationEnabled()); }
        }

        public bool IsThermalSensorEnabled
        {
            set { ReconnectOnException(()=> _powerBoardService.SetIsThermalSensorEnabled(value)); }
            get { return ReconnectOnException(()=> _powerBoardService.GetIsThermalSensorEnabled()); }
        }

        public bool IsEyeTrackerEnabled
        {
            set { ReconnectOnException(()=> _powerBoardService.SetIsEyeTrackerEnabled(value)); }
            get { return ReconnectOnException(()=> _powerBoardService.GetIsEyeTrackerEnabled()); }
        }

        public bool IsFlightModeEnabled
        {
            set { ReconnectOnException(()=> _powerBoardService.SetIsFlightModeEnabled(value)); }
            get { return ReconnectOnException(() => _powerBoardService.GetIsFlightModeEnabled()); }
        }

        public bool IsBluetoothEnabled
        {
            set { ReconnectOnException(()=> _powerBoardService.SetIsBluetoothEnabled(value)); }
            get { return ReconnectOnException(()=> _powerBoardService.GetIsBluetoothEnabled()); }
        }

        /// <summary>
        /// Uses the same service setting as IsHeadphoneAsDefaultEndpointUpdaterEnabled, so writing
        /// either changes what both read.
        /// </summary>
        public bool IsJackDetectEnabled
        {
            set { ReconnectOnException(()=> _powerBoardService.SetIsDefaultAudioDetectionEnabled(value)); }
            get { return ReconnectOnException(()=> _powerBoardService.GetIsDefaultAudioDetectionEnabled()); }
        }

        public bool IsWlanEnabled
        {
            set { ReconnectOnException(()=> _powerBoardService.SetIsWlanEnabled(value)); }
            get { return ReconnectOnException(()=> _powerBoardService.GetIsWlanEnabled()); }
        }

        public bool IsMicrophoneEnabled
        {
            set { ReconnectOnException(()=> _powerBoardService.SetIsMicrophoneEnabled(value)); }
            get { return ReconnectOnException(()=> _powerBoardService.GetIsMicrophoneEnabled()); }
        }

        public bool IsTouchEnabled
        {
            set { ReconnectOnException(()=> _powerBoardService.SetIsTouchEnabled(value)); }
            get { return ReconnectOnException(()=> _powerBoardService.GetIsTouchEnabled()); }
        }

        public bool IsIrEnabled
        {
            set { ReconnectOnException(()=> _powerBoardService.SetIsIrEnabled(value)); }
            get { return ReconnectOnException(()=> _powerBoardService.GetIsIrEnabled()); }
        }

        public bool IsFrontCameraEnabled
        {
            set { ReconnectOnException(()=> _powerBoardService.SetIsFrontCameraEnabled(value)); }
            get { return ReconnectOnException(()=> _powerBoardService.GetIsFrontCameraEnabled()); }
        }

        public bool IsBackCameraEnabled
        {
            set { ReconnectOnException(()=> _powerBoardService.SetIsBackCameraEnabled(value)); }
            get { return ReconnectOnException(()=> _powerBoardService.GetIsBackCameraEnabled()); }
        }

        public bool IsAutoDimmingEnabled
        {
            set { ReconnectOnException(()=> _powerBoardService.SetIsAutoDimmingEnabled(value)); }
            get { return ReconnectOnException(()=> _powerBoardService.GetIsAutoDimmingEnabled()); }
        }

        public bool MicrophoneDspMode
        {
            set { ReconnectOnException(()=> _powerBoardService.SetMicrophoneDspMode(value)); }
            get { return ReconnectOnException(()=> _powerBoardService.GetMicrophoneDspMode()); }
        }

        /// <summary>
        /// Read-only here; the timeout is set together with the enabled flag through
        /// SetWatchdogTimer.
        /// </summary>
        public byte WatchdogTimerTimeout
        {
            get { return ReconnectOnException(()=> _powerBoardService.GetWatchdogTimerTimeout()); }
        }

        public bool IsPowerSupplyConnected
        {
            get { return ReconnectOnException(()=> _powerBoardService.GetIsPowerSupplyConnected()); }
        }

        public bool IsBatteryOneAttached
        {
            get { return ReconnectOnException(()=> _powerBoardService.GetIsBatteryOneAttached()); }
        }

        public bool IsBatteryTwoAttached
        {
            get { return ReconnectOnException(()=> _powerBoardService.GetIsBatteryTwoAttached()); }
        }

        public bool IsHeadphoneAttached
        {
            get { return ReconnectOnException(()=> _powerBoardService.GetIsHeadphoneAttached()); }
        }

        public bool IsHeadphoneAmplifierEnabled
        {
            get { return ReconnectOnException(()=> _powerBoardService.GetIsHeadphoneAmplifierEnabled()); }
        }

        public byte SwitchOneMode
        {
            set { ReconnectOnException(()=> _powerBoardService.SetSwitchOneMode(value)); }
            get { return ReconnectOnException(()=> _powerBoardService.GetSwitchOneMode()); }
        }

        public byte SwitchTwoMode
        {
            set { ReconnectOnException(()=> _powerBoardService.SetSwitchTwoMode(value)); }
            get { return ReconnectOnException(()=> _powerBoardService.GetSwitchTwoMode()); }
        }

        public byte CriticalBatteryLevel
        {
            set { ReconnectOnException(()=> _powerBoardService.SetCriticalBatteryLevel(value)); }
            get { return ReconnectOnException(()=> _powerBoardService.GetCriticalBatteryLevel()); }
        }

        public double ShutdownTemperature
        {
            get { return ReconnectOnException(()=> _powerBoardService.GetShutdownTemperature()); }
        }

        public short RemainingCapacityOfBatteryOne
        {
            get { return ReconnectOnException(()=> _powerBoardService.GetRemainingCapacityOfBatteryOne()); }
        }

        public short RemainingCapacityOfBatteryTwo
        {
            get { return ReconnectOnException(()=> _powerBoardService.GetRemainingCapacityOfBatteryTwo()); }
        }

        public short GSensorXValue
        {
            get { return ReconnectOnException(()=> _powerBoardService.GetGSensorXValue()); }
        }

        public short GSensorYValue
        {
            get { return ReconnectOnException(()=> _powerBoardService.GetGSensorYValue()); }
        }

        public short GSensorZValue
        {
            get { return ReconnectOnException(()=> _powerBoardService.GetGSensorZValue()); }
        }

        public short LightSensorOneValue
        {
            get { return ReconnectOnException(()=> _powerBoardService.GetLightSensorOneValue()); }
        }

        public short LightSensorTwoValue
        {
            get { return ReconnectOnException(()=> _powerBoardService.GetLightSensorTwoValue()); }
        }

        public sbyte TemperatureSensorValue
        {
            get { return ReconnectOnException(()=> _powerBoardService.GetTemperatureSensorValue()); }
        }

        public string ProductArticleNumber
        {
            get { return ReconnectOnException(()=> _powerBoardService.GetProductArticleNumber()); }
        }

        public string ProductRevision
        {
            get { return ReconnectOnException(()=> _powerBoardService.GetProductRevision()); }
        }

        public string ProductSerialNumber
        {
            get { return ReconnectOnException(()=> _powerBoardService.GetProductSerialNumber()); }
        }

        public string PcbaArticleNumber
        {
            get { return ReconnectOnException(()=> _powerBoardService.GetPcbaArticleNumber()); }
        }

        public string PcbaRevision
        {
            get { return ReconnectOnException(()=> _powerBoardService.GetPcbaRevision()); }
        }

        public string PcbaSerialNumber
        {
            get { return ReconnectOnException(()=> _powerBoardService.GetPcbaSerialNumber()); }
        }

        public string EmbeddedControllerArticleNumber
        {
            get { return ReconnectOnException(() => _powerBoardService.GetEmbeddedControllerArticleNumber()); }
        }

        public string EmbeddedControllerRevision
        {
            get { return ReconnectOnException(()=> _powerBoardService.GetEmbeddedControllerRevision()); }
        }

        public string BiosArticleNumber
        {
            get { return ReconnectOnException(()=> _powerBoardService.GetBiosArticleNumber()); }
        }

        public string BiosRevision
        {
            get { return ReconnectOnException(()=> _powerBoardService.GetBiosRevision()); }
        }

        public string Uuid
        {
            get { return ReconnectOnException(()=> _powerBoardService.GetUuid()); }
        }

        public bool IsSpeakerOperationAllowed
        {
            set { ReconnectOnException(()=> _powerBoardService.SetIsSpeakerOperationAllowed(value)); }
            get { return ReconnectOnException(()=> _powerBoardService.GetIsSpeakerOperationAllowed()); }
        }

        public bool IsMountedModeAllowed
        {
            set
            {
                // When disallowing, mounted mode is switched off before the allowed flag is
                // cleared, so it is not left enabled once no longer allowed; when allowing, the
                // enabled state is left as it is.
                if( !value )
                {
                    ReconnectOnException(()=> _powerBoardService.SetIsMountedModeEnabled(false));
                }
                ReconnectOnException(()=> _powerBoardService.SetIsMountedModeAllowed(value));
            }
            get { return ReconnectOnException(()=> _powerBoardService.GetIsMountedModeAllowed()); }
        }

        public bool IsMountedModeEnabled
        {
            set { ReconnectOnException(()=> _powerBoardService.SetIsMountedModeEnabled(value)); }
            get { return ReconnectOnException(()=> _powerBoardService.GetIsMountedModeEnabled()); }
        }

        /// <summary>
        /// Reads and writes the same default audio detection setting as IsJackDetectEnabled.
        /// </summary>
        public bool IsHeadphoneAsDefaultEndpointUpdaterEnabled
        {
            set { ReconnectOnException(()=> _powerBoardService.SetIsDefaultAudioDetectionEnabled(value)); }
            get { return ReconnectOnException(()=> _powerBoardService.GetIsDefaultAudioDetectionEnabled()); }
        }

        public bool IsWakeOnGazeEnabled
        {
            get { return ReconnectOnException(() => _powerBoardService.GetIsWakeOnGazeEnabled()); }
            set { ReconnectOnException(() => _powerBoardService.SetIsWakeOnGazeEnabled(value)); }
        }
        #endregion

        #region IPowerBoardClient Methods
        public void InvalidateSettings()
        {
            ReconnectOnException(()=> _powerBoardService.InvalidateSettings());
        }

        public void ResetEC()
        {
            ReconnectOnException(()=> _powerBoardService.ResetEC());
        }

        public bool AddLicenseKey(string key)
        {
            return ReconnectOnException(()=> _powerBoardService.AddLicenseKey(key));
        }

        public bool ValidateLicenseKey(string key)
        {
            return ReconnectOnException(()=> _powerBoardService.ValidateLicenseKey(key));
        }

        public void SetPowerButtonLedMode(byte value)
        {
            ReconnectOnException(()=> _powerBoardService.SetPowerButtonLedMode(value));
        }

        public void SetWatchdogTimer(bool enabled, byte timeout)
        {
            ReconnectOnException(()=>_powerBoardService.SetWatchdogTimer(enabled, timeout));
        }

        public void Ping()
        {
            // Method for waking up ISeries Plus Service. No need to retry here!!!
            _powerBoardService.Ping();
        }

        public void EnableEyeTrackerDriver()
        {
            // Method does not reconnect on purpose. Asynchronous call!
            _powerBoardService.EnableEyeTrackerDriver();
        }

        public void ResetEyeTracker()
        {
            ReconnectOnException(() => _powerBoardService.ResetEyeTracker());
        }

        /// <summary>
        /// Out parameters cannot be captured in a lambda, so the dictionary is returned from the
        /// retried lambda and assigned to sysInfo only once a call succeeds.
        /// </summary>
        public void GetSystemInfo(out Dictionary<string, string> sysInfo)
        {
            sysInfo = ReconnectOnException(() =>
            {
                _powerBoardService.GetSystemInfo(out var infoFromSysService);
                return infoFromSysService;
            });
        }

        /// <summary>
        /// Same pattern as GetSystemInfo: the folder reported by the service becomes the out value
        /// only when a call succeeds.
        /// </summary>
        public void SaveSystemInfo(Dictionary<string, string> extra, Dictionary<string, string> processEnvironmentVariables, string path,
            out string newFolder)
        {
            newFolder = ReconnectOnException(() =>
            {
                _powerBoardService.SaveSystemInfo(extra, processEnvironmentVariables, path, out var folder);
                return folder;
            });
        }

        /// <summary>
        /// Identical to Dispose, including the unsubscribe when a handler is set.
        /// </summary>
        public void Close()
        {
            Dispose();
        }
        #endregion

        #region IDisposable Members
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public string GetCrc(byte itemId)
        {
            return ReconnectOnException( ()=> _powerBoardService.GetCrc(itemId) );
        }

        public bool CheckRegistryAccess()
        {
            return ReconnectOnException(() => _powerBoardService.CheckRegistryAccess());
        }
        #endregion

        /// <summary>
        /// Unsubscribes only when a handler is set, matching the Subscribe done by the Callback
        /// setter, then closes the proxy. Neither call goes through ReconnectOnException, so
        /// neither is retried.
        /// </summary>
        protected virtual void Dispose(bool disposeManaged)
        {
            if (disposeManaged)
            {
                if (Callback != null)
                {
                    _powerBoardService.Unsubscribe();
                }
                _powerBoardService.Close();
            }
        }

        /// <summary>
        /// Buffered named-pipe binding with one-minute open, send and close timeouts.
        /// ReceiveTimeout is MaxValue so an idle session that is waiting for server callbacks is
        /// not closed for inactivity. Received messages and buffers are capped at 65536 bytes.
        /// </summary>
        private static Binding CreateBinding()
        {
            return new NetNamedPipeBinding
            {
                CloseTimeout = TimeSpan.FromMinutes(1),
                OpenTimeout = TimeSpan.FromMinutes(1),
                ReceiveTimeout = TimeSpan.MaxValue,
                SendTimeout = TimeSpan.FromMinutes(1),
                TransactionFlow = false,
                TransferMode = TransferMode.Buffered,
                TransactionProtocol = TransactionProtocol.OleTransactions,
                HostNameComparisonMode = HostNameComparisonMode.StrongWildcard,
                MaxBufferPoolSize = 524288,
                MaxBufferSize = 65536,
                MaxConnections = 10,
                MaxReceivedMessageSize = 65536,
                ReaderQuotas = new System.Xml.XmlDictionaryReaderQuotas
                {
                    MaxDepth = 32,
                    MaxStringContentLength = 8192,
                    MaxArrayLength = 16384,
                    MaxBytesPerRead = 4096,
                    MaxNameTableCharCount = 16384
                },
                Security = new NetNamedPipeSecurity
                {
                    Mode = NetNamedPipeSecurityMode.None,
                    Transport = new NamedPipeTransportSecurity
                    {
                        ProtectionLevel = System.Net.Security.ProtectionLevel.EncryptAndSign
                    }
                }
            };
        }

        /// <summary>
        /// Runs func and returns its result. Only CommunicationObjectFaultedException,
        /// CommunicationObjectAbortedException and FaultException trigger a reconnect and retry;
        /// any other exception, such as a timeout, goes straight to the caller. subscribeOnReinit
        /// is passed on to InitConnection.
        /// </summary>
        T ReconnectOnException<T>(Func<T> func, bool subscribeOnReinit = true)
        {
            var retryCount = 10;
            // Post-decrement gives exactly ten attempts: the first failure logs 9 remaining, the
            // tenth logs 0, then the loop ends.
            while (retryCount-- > 0)
            {
                Exception ex;
                try
                {
                    return func();
                }
                catch (CommunicationObjectFaultedException cofex)
                {
                    ex = cofex;
                }
                catch (CommunicationObjectAbortedException coaex)
                {
                    ex = coaex;
                }
                catch (FaultException fex)
                {
                    ex = fex;
                }
                
                Log.Warn("Call to server failed. Retrying (remaining retries = " + retryCount + ") Exception = " + ex);
                // Rebuilds the proxy before the next attempt, and also after the last failure.
                // Each rebuild may take up to 100 pings 250 ms apart, about 25 seconds plus ping
                // time. Ten rebuilds can therefore hold a caller for over four minutes when the
                // service is down.
                InitConnection(subscribeOnReinit);
            }

            Log.Error("Call to ISeries System Service failed. Maximum number of retries performed.");
            // Reached only after all ten attempts failed with one of the caught exception types.
            throw new InvalidOperationException("Call to ISeries System Service failed. Maximum number of retries performed.");
        }

        /// <summary>
        /// Adapts a void call to the generic overload; the false returned is a placeholder and is
        /// discarded.
        /// </summary>
        void ReconnectOnException(Action action, bool subscribeOnReinit = true)
        {
            ReconnectOnException(() =>
            {
                action();
                return false;
            }, subscribeOnReinit);
        }

        /// <summary>
        /// Does not throw when the service is missing: after 100 failed pings it returns with the
        /// last unconnected proxy in place, and the next call fails and retries. A Ping failure of
        /// any exception type counts as a failed attempt.
        /// </summary>
        void InitConnection(bool subscribe = true)
        {
            var connected = false;
            var trials = 0;

            // save callback
            PowerBoardCallback powerBoardCallback = null;

            // On first construction no callback object exists yet, so there is no handler to save.
            if (_powerBoardServiceCallback != null)
                powerBoardCallback = _powerBoardServiceCallback.Callback;

            while (!connected && trials < 100)
            {
                trials++;
                _binding = CreateBinding();
                _endPointAddress = new EndpointAddress(EndPointAddress);
                // Each attempt gets its own callback object and InstanceContext; only the handler
                // saved above carries over between them.
                _powerBoardServiceCallback = new Services.PowerBoardCallback();

                var callbackInstanceContext = new InstanceContext(_powerBoardServiceCallback);

                // The proxy being replaced is aborted, so its channel is not left open.
                (_powerBoardService as ICommunicationObject)?.Abort();
                _powerBoardService = new PowerBoardServiceProxy(callbackInstanceContext, _binding, _endPointAddress);

                try
                {
                    // A successful Ping marks the connection usable; subscribing waits until after
                    // the loop.
                    _powerBoardService.Ping();
                    connected = true;
                }
                catch (Exception)
                {
                    Thread.Sleep(250);
                }
            }

            // restore callback and subscribe
            if (!subscribe || powerBoardCallback == null)
                return;

            // The new callback object starts empty, so the saved handler is copied across, also
            // when no attempt connected so that a later reconnect subscribes it again, and
            // Subscribe is repeated on the new proxy when one connected. This is skipped when
            // subscribe is false or no handler was set.
            _powerBoardServiceCallback.Callback = powerBoardCallback;
            if (connected)
                _powerBoardService.Subscribe();
        }
    }
}
