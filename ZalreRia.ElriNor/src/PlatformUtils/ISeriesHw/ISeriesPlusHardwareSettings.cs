using ZalreRia.ISeriesPlus.Proxy;

namespace ZalreRia.ElriNor.PlatformUtils.ISeriesHw
{
    internal static class ISeriesPlusHardwareSettings
    {
        public static void Enable()
        {
            // Initialize must run before Client is touched, because every getter throws
            // InvalidOperationException until it has.
            // Disposing the provider closes the client's connection.
            using (var powerBoardProvider = new PowerBoardClientProvider())
            {
                powerBoardProvider.Initialize();

                powerBoardProvider.Client.IsSpeakerOperationAllowed = true;
                powerBoardProvider.Client.IsMountedModeAllowed = true;
            }
        }
    }
}
