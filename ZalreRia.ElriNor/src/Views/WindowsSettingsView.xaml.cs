/*
 * Code-behind whose only step is InitializeComponent, loading the XAML.
 */
using System.Windows.Controls;

namespace ZalreRia.ElriNor.Views
{
    public partial class WindowsSettingsView : UserControl
    {
        public WindowsSettingsView()
        {
            InitializeComponent();
        }
    }
}
