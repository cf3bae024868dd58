using System.Windows.Controls;
namespace ZalreRia.ElriNor {
    /// <summary>
    /// Screen shown for the QR failover step; its layout and text come from the view's markup.
    /// </summary>
    public class QrFailoverView : UserControl {
        public QrFailoverView() { }
    }
}
