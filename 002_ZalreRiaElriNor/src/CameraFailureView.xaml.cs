using System.Windows.Controls;
namespace ZalreRia.ElriNor {
    /// <summary>
    /// Screen shown for the camera failure step; it has no code-behind logic.
    /// </summary>
    public class CameraFailureView : UserControl {
        public CameraFailureView() { }
    }
}
