/*
 * Input listener contract whose Close hides the inherited operation with new.
 */
namespace ZalreRia.ISeriesPlus.Proxy.Services
{
    public interface IInputListenerServiceProxy : IInputListenerService
    {
        new void Close();
    }
}
