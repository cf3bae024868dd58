/*
 * Edge of a switch event used by TriggerSwitch and OnSwitchTriggered: Down or Up.
 */
namespace ZalreRia.ISeriesPlus.Proxy
{
    public enum SwitchTriggeredEventType
    {
        Down,
        Up
    }
}
