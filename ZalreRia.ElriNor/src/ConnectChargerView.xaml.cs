/*
 * Loads the control's layout from its XAML; no other logic.
 */
using System.Windows.Controls;

namespace ZalreRia.ElriNor {
    public partial class ConnectChargerView : UserControl {
        public ConnectChargerView() {
            InitializeComponent();
        }
    }
}
