using System.Windows.Controls;

namespace ZalreRia.ElriNor {
    /// <summary>
    /// Screen shown after the safety information was declined; it has no code-behind logic.
    /// </summary>
    public partial class SafetyDeclineView : UserControl {
        public SafetyDeclineView() {
            InitializeComponent();
        }
    }
}
