using System.Windows.Controls;

namespace ZalreRia.ElriNor {
    /// <summary>
    /// Screen shown when the keys did not validate; it has no code-behind logic.
    /// </summary>
    public partial class QrFailoverView : UserControl {
        public QrFailoverView() {
            InitializeComponent();
        }
    }
}
