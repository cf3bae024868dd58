/*
 * Input listener callback contract that also carries a settable Proxy.PowerBoardCallback target.
 */
namespace ZalreRia.ISeriesPlus.Proxy.Services
{
    public interface IDelegatedInputListenerCallback : IInputListenerCallback
    {
        Proxy.PowerBoardCallback Callback { get; set; }
    }
}
