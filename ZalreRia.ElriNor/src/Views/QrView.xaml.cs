/*
 * Code-behind with no logic: InitializeComponent builds the control from its XAML.
 */
using System.Windows.Controls;

namespace ZalreRia.ElriNor.Views
{
    public partial class QrView : UserControl
    {
        public QrView()
        {
            InitializeComponent();
        }
    }
}
