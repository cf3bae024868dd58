using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using ZalreRia.ISeriesPlus.Logging;
using ZalreRia.ISeriesPlus.Proxy.Services;
using ZalreRia.SharedComponents.Utilities;

namespace ZalreRia.ISeriesPlus.Proxy
{
    // Warning!
    //   This is the only client permitted to write a 'Callback'.
    //   During a subsequent call to InitConnection, the Adapter 
    //   is recreated and the callback within is lost. Recovery is, however, assured
    //     - Callback is updated in this client
    //     - Callback re-assigned to the adapter when it re-inited
    // A failure to assure this handshake will result in 
    // unrecoverable failures in application restart scenarios.


    public sealed class InputListenerClient : IInputListenerClient
    {
        private const string InputListenerKey = "InputListenerExecutablePath";
        private const string EndPointAddress = "net.pipe://localhost/ZalreRia.ISeriesPlus.InputListener/InputListenerService/";

        /// <summary>
        /// Replaced on every connection attempt; only valid after InitConnection has returned with
        /// a successful Ping.
        /// </summary>
        private IInputListenerServiceProxy _inputListenerService;
        /// <summary>
        /// Recreated on every connection attempt. InitConnection copies the old Callback out before
        /// replacing it, so the subscriber survives reconnects.
        /// </summary>
        private IDelegatedInputListenerCallback _inputListenerServiceCallback;
        private Binding _binding;
        private EndpointAddress _endPointAddress;

        public InputListenerClient() {
            InitConnection();
        }

        /// <summary>
        /// The base constructor connects first, so the setter below can call Subscribe on a live
        /// proxy.
        /// </summary>
        public InputListenerClient(PowerBoardCallback callback) : this() {
            Callback = callback;
        }

        public PowerBoardCallback Callback { 
            get { return _inputListenerServiceCallback.Callback; }
            set {
                // This is the first domino, where _inputListenerService.Subscribe() on the service is
                // invoked once and only once per binding 
                if (_inputListenerServiceCallback.Callback == null) {
                    _inputListenerService.Subscribe();
                }
                // Keep this handshake up to preserve Callback as futures inits
                _inputListenerServiceCallback.Callback = value;
            }
        }

        /// <summary>
        /// Each call goes through the retry wrapper, so it may restart the service and block for a
        /// long time before returning or throwing.
        /// </summary>
        public IList<CustomCommand> AllCustomCommandTypes => ReconnectOnException(() => {
            return _inputListenerService.GetAllCustomCommandTypes();
        });

        public void TriggerCustomCommand(Guid customCommandId) {
            ReconnectOnException(() => {
                _inputListenerService.TriggerCustomCommand(customCommandId);
            });
        }

        public void RegisterCustomCommand(Guid customCommandId, string localizedName, string localizedDescription) {
            ReconnectOnException(() => {
                _inputListenerService.RegisterCustomCommand(customCommandId, localizedName, localizedDescription);
            });
        }

        public void Ping() {
            ReconnectOnException(() => {
                _inputListenerService.Ping();
            });
        }
    
        /// <summary>
        /// Only closes the channel; the service process started by InitConnection keeps running.
        /// </summary>
        public void Dispose() {
            _inputListenerService.Close();
        }

        private static Binding CreateBinding() {
            return new NetNamedPipeBinding {
                CloseTimeout = TimeSpan.FromMinutes(1d),
                OpenTimeout = TimeSpan.FromMinutes(1d),
                ReceiveTimeout = TimeSpan.MaxValue,
                SendTimeout = TimeSpan.FromMinutes(1d),
                TransactionFlow = false,
                TransferMode = TransferMode.Buffered,
                TransactionProtocol = TransactionProtocol.OleTransactions,
                HostNameComparisonMode = HostNameComparisonMode.StrongWildcard,
                MaxBufferPoolSize = 524288,
                MaxBufferSize = 65536,
                MaxConnections = 10,
                MaxReceivedMessageSize = 65536,
                ReaderQuotas = new System.Xml.XmlDictionaryReaderQuotas {
                    MaxDepth = 32,
                    MaxStringContentLength = 8192,
                    MaxArrayLength = 16384,
                    MaxBytesPerRead = 4096,
                    MaxNameTableCharCount = 16384
                },
                Security = new NetNamedPipeSecurity {
                    Mode = NetNamedPipeSecurityMode.None,
                    Transport = new NamedPipeTransportSecurity {
                        ProtectionLevel = System.Net.Security.ProtectionLevel.EncryptAndSign
                    }
                }
            };
        }

        /// <summary>
        /// Makes at most 10 attempts. Each of the three fault types triggers a full reconnect
        /// before the next attempt. Any other exception propagates at once without a retry.
        /// </summary>
        private T ReconnectOnException<T>(Func<T> func, bool subscribeOnReinit = true) {
            int retries = 10;
            // Post-decrement makes the logged "remaining" count go 9, 8, ... 0 across the ten
            // attempts.
            while (retries-- > 0) {
                try {
                    return func.Invoke();
                }
                catch (CommunicationObjectFaultedException ex) {
                    Log.Warn("Call to server failed. Retrying (remaining retries = " + retries + ") Exception = " + ex);
                    // InitConnection may itself throw if the listener is not installed, which
                    // aborts the retry loop.
                    InitConnection(subscribeOnReinit);
                }
                catch (CommunicationObjectAbortedException ex) {
                    Log.Warn("Call to server failed. Retrying (remaining retries = " + retries + ") Exception = " + ex);
                    InitConnection(subscribeOnReinit);
                }
                catch (FaultException ex) {
                    Log.Warn("Call to server failed. Retrying (remaining retries = " + retries + ") Exception = " + ex);
                    InitConnection(subscribeOnReinit);
                }
            }
            Log.Error("Call to ISeries System Service failed. Maximum number of retries performed.");
            // This is reached only after ten consecutive faults. Callers see
            // InvalidOperationException, not the underlying communication error.
            throw new InvalidOperationException("Call to ISeries System Service failed. Maximum number of retries performed.");
        }

        /// <summary>
        /// Wraps a void call so it can share the generic retry loop. The returned false is
        /// discarded.
        /// </summary>
        private void ReconnectOnException(Action action, bool subscribeOnReinit = true) {
            ReconnectOnException<bool>(() => {
                action.Invoke();
                return false;
            },
            subscribeOnReinit);
        }

        private void InitConnection(bool subscribe = true) {
            // Start the driver process if it isn't already running.
            if (Process.GetProcessesByName("ZalreRia.ISeriesPlus.InputListener").Length == 0) {
                var path = new RegistryHelper(Microsoft.Win32.RegistryHive.LocalMachine, @"SOFTWARE\Tobii\I-Series\Control Center").ReadKey(InputListenerKey) as string;
                if (path == null) {
                    Log.Error("The path to the input listener executable could not be found. Probably not installed.");
                    throw new InvalidOperationException("InputListener is not installed");
                }
                if (!File.Exists(path)) {
                    Log.ErrorFormat("The input listener executable could not be found ('{0}').", path);
                    throw new FileNotFoundException("InputListener executable not found");
                }
                // The launch does not wait for the service to be ready; the ping loop below covers
                // that startup delay.
                Process.Start(path);
            }

            bool channelOpen = false;
            int numPings = 0;

            // Captured before the loop replaces the callback object, otherwise the subscriber
            // would be lost on reconnect.
            PowerBoardCallback callback = null;
            if (null != _inputListenerServiceCallback) {
                callback = _inputListenerServiceCallback.Callback;
            }

            // Makes up to 500 attempts with a 50 ms sleep after each failure, which is at least
            // about 25 s plus the ping timeouts. If every ping fails, the method returns silently
            // with an unopened proxy.
            while (!channelOpen && (numPings < 500)) {
                numPings++;

                _binding = CreateBinding();
                _endPointAddress = new EndpointAddress(EndPointAddress);
                _inputListenerServiceCallback = new InputListenerCallback();
                InstanceContext instanceContext = new InstanceContext(_inputListenerServiceCallback);
                // A fresh proxy is built each attempt, because a faulted WCF channel cannot be
                // reused; the one being replaced is aborted, so its channel is not left open.
                (_inputListenerService as ICommunicationObject)?.Abort();
                _inputListenerService = new InputListenerServiceProxy(instanceContext, _binding, _endPointAddress);
                try {
                    _inputListenerService.Ping();
                    channelOpen = true;
                }
                catch (Exception) {
                    Thread.Sleep(50);
                }
            }

            // The callback is restored when a subscriber existed, and subscribed again when the
            // channel opened; kept while it is not, a later reconnect subscribes it. With
            // subscribe false, the new callback stays null, so the next Callback assignment
            // subscribes.
            if (subscribe && (null != callback)) {
                _inputListenerServiceCallback.Callback = callback;
                if (channelOpen) {
                    _inputListenerService.Subscribe();
                }
            }
        }
    }
}
