using System.Windows.Controls;

namespace ZalreRia.ElriNor {
    /// <summary>
    /// Safety screen; it has no code-behind logic.
    /// </summary>
    public partial class SafetyView : UserControl {
        public SafetyView() {
            InitializeComponent();
        }
    }
}
