using Caliburn.Micro;
using ZalreRia.ElriNor.Messages;

namespace ZalreRia.ElriNor
{
    /// <summary>
    /// Error page: the device can be shut down, or support opened.
    /// </summary>
    public class ErrorViewModel : Screen
    {
        private readonly IEventAggregator _eventAggregator;

        public ErrorViewModel(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
        }

        public void CloseAndShutdown()
        {
            _eventAggregator.PublishOnUIThread(new SimpleMessage("closeAndShutdownEvent"));
        }

        public void LaunchSupport()
        {
            _eventAggregator.PublishOnUIThread(new SimpleMessage("launchSupportEvent"));
        }
    }
}
