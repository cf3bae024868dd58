using System.Windows.Controls;
namespace ZalreRia.ElriNor {
    /// <summary>
    /// Screen shown for the safety decline step; it has no code-behind logic.
    /// </summary>
    public class SafetyDeclineView : UserControl {
        public SafetyDeclineView() { }
    }
}
