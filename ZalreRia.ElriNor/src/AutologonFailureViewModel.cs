using Caliburn.Micro;
using ZalreRia.ElriNor.Messages;

namespace ZalreRia.ElriNor
{
    /// <summary>
    /// Shown when automatic logon could not be set: the configuration goes on without it.
    /// </summary>
    public class AutologonFailureViewModel : Screen
    {
        private readonly IEventAggregator _eventAggregator;

        public AutologonFailureViewModel(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
        }

        public void Ok()
        {
            _eventAggregator.PublishOnUIThread(new SimpleMessage("autologonFailureOkEvent"));
        }
    }
}
