using System.Windows.Controls;

namespace ZalreRia.ElriNor {
    /// <summary>
    /// Screen shown when no camera is found; it has no code-behind logic.
    /// </summary>
    public partial class CameraFailureView : UserControl {
        public CameraFailureView() {
            InitializeComponent();
        }
    }
}
