/*
 * Shows the final setup screen and, after a given number of seconds, announces that setup is
 * complete. The constructor fills the reboot notice from a localized string, and the background
 * image and two text styles from the passed resource set. It then starts a timed wait that does
 * not block construction. When the wait ends, a "setupCompleteEvent" message is published on the
 * UI thread.
 */
using Caliburn.Micro;
using System.Resources;
using System.Windows;
using ZalreRia.ElriNor.Messages;

namespace ZalreRia.ElriNor.ViewModels
{
    class CompletedViewModel : Screen
    {
        private readonly IEventAggregator eventAggregator;

        /// <summary>
        /// Writes the image and style fields directly rather than through their properties, so no
        /// change notification is raised for them here.
        /// </summary>
        public CompletedViewModel(IEventAggregator eventAggregator, int delay, bool reboot, ResourceSet slideRes)
        {
            this.eventAggregator = eventAggregator;
            // if setup require reboot show RebootRequired text else nothing
            if (reboot) RebootRequired = LocalizationProvider.GetLocalizedValue<string>("RebootRequired", "strings");
            else RebootRequired = "";

            // set loaded slideshow images
            rd = slideRes;
            _bgImage = rd.GetString("SlidesFinalImage");
            // FindResource throws when the key is missing, and the as cast yields null when the
            // resource exists but is not a Style.
            _setupCompleteStyle = Application.Current.FindResource(rd.GetString("SetupCompleteStyle")) as Style;
            _rebootRequiredStyle = Application.Current.FindResource(rd.GetString("RebootRequiredStyle")) as Style;
            PauseBeforeFinish(delay);
        }

        public string RebootRequired
        {
            get { return _rebootRequired; }
            set
            {
                _rebootRequired = value;
                NotifyOfPropertyChange(() => RebootRequired);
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

        public Style SetupCompleteStyle
        {
            get { return _setupCompleteStyle; }
            set
            {
                _setupCompleteStyle = value;
                NotifyOfPropertyChange(() => SetupCompleteStyle);
            }
        }
        public Style RebootRequiredStyle
        {
            get { return _rebootRequiredStyle; }
            set
            {
                _rebootRequiredStyle = value;
                NotifyOfPropertyChange(() => RebootRequiredStyle);
            }
        }

        private async void PauseBeforeFinish(int sec)
        {
            // Waits sec seconds, so 5 gives 5000 ms. With 0 the delay is already complete, so the
            // message is published before the constructor returns.
            await System.Threading.Tasks.Task.Delay(sec*1000);
            eventAggregator.PublishOnUIThread(new SimpleMessage("setupCompleteEvent"));
        }

        #region data
        private string _rebootRequired;
        private string _bgImage;
        private Style _setupCompleteStyle;
        private Style _rebootRequiredStyle;
        readonly ResourceSet rd;        // resources (*.RESX) from out application
        #endregion
    }
}
