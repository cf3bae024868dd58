/*
 * Exposes a power-board client, its callback, a safety-agreement flag and an Initialize method.
 */
namespace ZalreRia.ElriNor.PlatformUtils.ISeriesHw
{
    using ISeriesPlus.Proxy;

    /// <summary>
    /// Because TCallback is out, a provider of a derived callback type can stand in for one typed
    /// by its base.
    /// </summary>
    public interface IPowerBoardClientProvider<out TCallback> where TCallback : PowerBoardCallback
    {
        IPowerBoardClient Client { get; }
        TCallback Callback { get; }
        bool IsSafetySettingsAgreed { get; }

        void Initialize();
    }
}
