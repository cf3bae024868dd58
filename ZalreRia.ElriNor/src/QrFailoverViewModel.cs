using Caliburn.Micro;
using ZalreRia.ElriNor.Messages;

namespace ZalreRia.ElriNor
{
    /// <summary>
    /// Shown when the keys did not validate: enter them by hand, or scan the QR code again.
    /// </summary>
    public class QrFailoverViewModel : Screen
    {
        private readonly IEventAggregator _eventAggregator;

        public QrFailoverViewModel(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
        }

        public void Manual()
        {
            _eventAggregator.PublishOnUIThread(new SimpleMessage("qrFailoverManualEvent"));
        }

        public void Qr()
        {
            _eventAggregator.PublishOnUIThread(new SimpleMessage("qrFailoverQrEvent"));
        }
    }
}
