using Caliburn.Micro;
using ZalreRia.ElriNor.Messages;

namespace ZalreRia.ElriNor
{
    /// <summary>
    /// Shown after the safety terms were declined: read them again, or decline for good.
    /// </summary>
    public class SafetyDeclineViewModel : Screen
    {
        private readonly IEventAggregator _eventAggregator;

        public SafetyDeclineViewModel(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
        }

        public void Retry()
        {
            _eventAggregator.PublishOnUIThread(new SimpleMessage("safetyRetryAcceptedEvent"));
        }

        public void Decline()
        {
            _eventAggregator.PublishOnUIThread(new SimpleMessage("safetyRetryDeclinedEvent"));
        }
    }
}
