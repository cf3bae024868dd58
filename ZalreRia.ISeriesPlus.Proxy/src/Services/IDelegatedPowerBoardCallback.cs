/*
 * Power board callback contract exposing a settable Proxy.PowerBoardCallback target for
 * forwarding.
 */
namespace ZalreRia.ISeriesPlus.Proxy.Services
{
    public interface IDelegatedPowerBoardCallback : IPowerBoardCallback
    {
        Proxy.PowerBoardCallback Callback { get; set; }
    }
}
