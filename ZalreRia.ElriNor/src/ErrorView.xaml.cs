/*
 * Builds the control from its XAML markup; adds no behavior.
 */
using System.Windows.Controls;

namespace ZalreRia.ElriNor {
    public partial class ErrorView : UserControl {
        public ErrorView() {
            InitializeComponent();
        }
    }
}
