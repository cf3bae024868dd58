/*
 * Supplies the splash screen's background image for binding. With a null or empty image argument,
 * BgImage is never assigned, stays null and raises no change notification.
 */
using Caliburn.Micro;
using System;

namespace ZalreRia.ElriNor.ViewModels
{
    class SplashScreenViewModel : Screen
    {
        public SplashScreenViewModel(string img)
        {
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
        #region data
        private string _bgImage;
        #endregion
    }
}
