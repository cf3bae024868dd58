using System.Windows.Controls;

namespace ZalreRia.ElriNor {
    /// <summary>
    /// Screen shown when automatic logon could not be set; it has no code-behind logic.
    /// </summary>
    public partial class AutologonFailureView : UserControl {
        public AutologonFailureView() {
            InitializeComponent();
        }
    }
}
