using System.Windows.Controls;
namespace ZalreRia.ElriNor {
    /// <summary>
    /// Screen shown for the safety step; it has no code-behind logic.
    /// </summary>
    public class SafetyView : UserControl {
        public SafetyView() { }
    }
}
