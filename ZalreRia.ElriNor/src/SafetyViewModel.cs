/*
 * Backs the safety page as a Caliburn.Micro screen: Accept and Decline each publish a
 * SimpleMessage with a fixed event name on the UI thread, leaving the reaction to whatever
 * subscribes to the injected event aggregator.
 */
using Caliburn.Micro;
using System;
using ZalreRia.ElriNor.Messages;

namespace ZalreRia.ElriNor
{
    /// <summary>
    /// Safety page: the safety terms are accepted or declined.
    /// </summary>
    public class SafetyViewModel : Screen
    {
        private readonly IEventAggregator _eventAggregator;

        public SafetyViewModel(IEventAggregator eventAggregator, string img)
        {
            _eventAggregator = eventAggregator;
            // A null or empty img leaves BgImage null, so no change notification is raised.
            if (!String.IsNullOrEmpty(img))
            {
                BgImage = img;
            }
        }

        public string BgImage
        {
            get { return _bgImage; }
            set
            {
                _bgImage = value;
                NotifyOfPropertyChange(() => BgImage);
            }
        }

        public void Accept()
        {
            _eventAggregator.PublishOnUIThread(new SimpleMessage("safetyAcceptEvent"));
        }

        public void Decline()
        {
            _eventAggregator.PublishOnUIThread(new SimpleMessage("safetyDeclineEvent"));
        }

        #region data
        private string _bgImage;
        #endregion
    }
}
