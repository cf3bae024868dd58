/*
 * Collects a serial number and product key, prefilled from constructor arguments. The two text
 * properties read and write the same fields that hold those arguments, so edits replace them and
 * are kept across deactivation. ValidateKeys sends both values under the label
 * "validateKeysEvent", while ShowQrView only publishes "showQrViewEvent".
 */
using Caliburn.Micro;
using System;
using System.Collections.Generic;
using ZalreRia.ElriNor.Messages;

namespace ZalreRia.ElriNor.ViewModels
{
    public class KeyViewModel : Screen
    {
        private readonly IEventAggregator _eventAggregator;

        public KeyViewModel(IEventAggregator eventAggregator, string serialnumber, string productkey, string img)
        {
            _eventAggregator = eventAggregator;
            _serialNumber = serialnumber;
            _productKey = productkey;
            PreseedKeys();
            // With a null or empty image, BgImage stays null and no notification is raised.
            if (!String.IsNullOrEmpty(img))
            {
                BgImage = img;
            }
        }

        protected override void OnActivate()
        {
            PreseedKeys();
        }

        private void PreseedKeys()
        {
            try
            {
                TextBox1 = _serialNumber;
                TextBox2 = _productKey;
            }
            catch { }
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

        public void ShowQrView()
        {
            _eventAggregator.PublishOnUIThread(new SimpleMessage("showQrViewEvent"));
        }
        #region data
        private string _serialNumber;
        private string _productKey;
        private string _bgImage;
        #endregion
        #region Controls / methods

        /// <summary>
        /// The setter raises no change notification, so a later assignment in code is not pushed to
        /// a bound view.
        /// </summary>
        public string TextBox1
        {
            get { return _serialNumber; }
            set
            {
                _serialNumber = value;
            }
        }

        public string TextBox2
        {
            get { return _productKey; }
            set
            {
                _productKey = value;
            }
        }

        public void ValidateKeys()
        {
            // The "label" entry carries the event name alongside the two values, each stored under
            // a fixed key string.
            var data = new Dictionary<string, object>
            {
                {"label","validateKeysEvent"},
                {"serialNumber",TextBox1},
                {"productKey",TextBox2}
            };
            _eventAggregator.PublishOnUIThread(new ObjectDictionaryMessage(data));
        }
        #endregion
    }
}
