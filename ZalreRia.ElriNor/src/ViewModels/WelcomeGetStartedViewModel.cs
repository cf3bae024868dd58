/*
 * Welcome screen with a bindable background image and one action. GetStarted publishes a
 * "getStartedEvent" message on the UI thread through the injected event aggregator, and the screen
 * keeps no other state.
 */
using Caliburn.Micro;
using System;
using ZalreRia.ElriNor.Messages;

namespace ZalreRia.ElriNor.ViewModels
{
    class WelcomeGetStartedViewModel : Screen
    {
        private readonly IEventAggregator _eventAggregator;

        public WelcomeGetStartedViewModel(IEventAggregator eventAggregator, string img)
        {
            _eventAggregator = eventAggregator;
            // A null or empty image leaves BgImage null.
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

        public void GetStarted()
        {
            _eventAggregator.PublishOnUIThread(new SimpleMessage("getStartedEvent"));
        }
        #region data
        private string _bgImage;
        #endregion
    }
}
