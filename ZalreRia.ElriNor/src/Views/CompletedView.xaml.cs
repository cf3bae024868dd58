/*
 * Loads this user control's XAML-defined content through InitializeComponent; no other logic.
 */
using System.Windows.Controls;

namespace ZalreRia.ElriNor.Views
{
    public partial class CompletedView : UserControl
    {
        public CompletedView()
        {
            InitializeComponent();
        }
    }
}
