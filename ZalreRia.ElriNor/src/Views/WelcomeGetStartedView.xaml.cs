/*
 * Builds the user control from its markup via InitializeComponent; nothing else.
 */
using System.Windows.Controls;

namespace ZalreRia.ElriNor.Views
{
    public partial class WelcomeGetStartedView : UserControl
    {
        public WelcomeGetStartedView()
        {
            InitializeComponent();
        }
    }
}
