/*
 * Hands out one lazily built power board client and its callback, but only after Initialize has
 * been called. Every getter throws InvalidOperationException before that. Dispose closes the
 * client if one was built.
 */
using System;
using ZalreRia.ISeriesPlus.Proxy;

namespace ZalreRia.ElriNor.PlatformUtils.ISeriesHw
{
    public sealed class PowerBoardClientProvider : IPowerBoardClientProvider<PowerBoardCallback>, IDisposable
    {
        private IPowerBoardClient _client;
        private PowerBoardCallback _callback;
        private bool _isInitialized;

        public IPowerBoardClient Client
        {
            get
            {
                CheckInitialized();

                if (_client == null)
                {
                    // The client is built with the same Callback instance that the provider
                    // exposes, so handlers attached there receive this client's notifications.
                    _client = new PowerBoardClient(Callback);
                }
                return _client;
            }
        }

        public PowerBoardCallback Callback
        {
            get
            {
                CheckInitialized();
                return _callback ?? (_callback = new PowerBoardCallback());
            }
        }

        public bool IsSafetySettingsAgreed
        {
            get
            {
                CheckInitialized();
                // True only when the board reports both speaker operation and mounted mode as
                // allowed. Reading it creates the client if none exists yet.
                return Client.IsSpeakerOperationAllowed && Client.IsMountedModeAllowed;
            }
        }

        /// <summary>
        /// Repeated calls do nothing, and nothing resets the provider to the uninitialized state.
        /// </summary>
        public void Initialize()
        {
            if (_isInitialized)
                return;

            _isInitialized = true;
        }

        public void Dispose()
        {
            // Nothing is closed if Client was never read, since the client is only created on
            // first access.
            _client?.Close();
        }

        private void CheckInitialized()
        {
            if (!_isInitialized)
                throw new InvalidOperationException("Client provider need to be initialized before being used");
        }
    }
}
