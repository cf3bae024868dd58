/*
 * Only builds this user control from its XAML via InitializeComponent.
 */
using System.Windows.Controls;

namespace ZalreRia.ElriNor.Views
{
    public partial class SplashScreenView : UserControl
    {
        public SplashScreenView()
        {
            InitializeComponent();
        }
    }
}
