using System.Windows;

namespace ZalreRia.ElriNor.Views
{
    /// <summary>
    /// The wizard's window: it shows the active screen.
    /// </summary>
    public partial class ShellView : Window
    {
        public ShellView()
        {
            InitializeComponent();
        }
    }
}
