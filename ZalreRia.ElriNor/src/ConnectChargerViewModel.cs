using Caliburn.Micro;
using ZalreRia.ElriNor.Messages;

namespace ZalreRia.ElriNor
{
    /// <summary>
    /// Shown on low battery: the configuration starts once the charger is connected.
    /// </summary>
    public class ConnectChargerViewModel : Screen
    {
        private readonly IEventAggregator _eventAggregator;

        public ConnectChargerViewModel(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
        }

        public void Ok()
        {
            _eventAggregator.PublishOnUIThread(new SimpleMessage("connectChargerOkEvent"));
        }
    }
}
