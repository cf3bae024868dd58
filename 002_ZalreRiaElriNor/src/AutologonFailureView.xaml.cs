using System.Windows.Controls;
namespace ZalreRia.ElriNor {
    /// <summary>
    /// Screen shown for the autologon failure step; it has no code-behind logic.
    /// </summary>
    public class AutologonFailureView : UserControl {
        public AutologonFailureView() { }
    }
}
