/*
 * Hides the service contract's Close behind a new, proxy-level Close declaration.
 */
namespace ZalreRia.ISeriesPlus.Proxy.Services
{
    public interface IPowerBoardServiceProxy : IPowerBoardService
    {
        new void Close();
    }
}
