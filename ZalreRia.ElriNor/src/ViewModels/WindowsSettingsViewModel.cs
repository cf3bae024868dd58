/*
 * Lets the user choose between two mutually exclusive options before saving settings. Checking
 * CheckBox1 reveals the password panel and asks for focus on it. The two checkbox setters clear
 * each other, and the Next button is enabled while either box is checked. Calling SaveSettings, or
 * pressing Enter in the password box, publishes "saveSettingsEvent" with the CheckBox1 state as
 * "autologon" and the typed password.
 */
using Caliburn.Micro;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ZalreRia.ElriNor.Helpers;
using ZalreRia.ElriNor.Messages;

namespace ZalreRia.ElriNor.ViewModels
{
    class WindowsSettingsViewModel : Screen
    {
        private readonly IEventAggregator eventAggregator;

        public WindowsSettingsViewModel(IEventAggregator eventAggregator, string img)
        {
            this.eventAggregator = eventAggregator;
            // Going through the setters leaves both boxes unchecked, the panel hidden and Next
            // disabled.
            CheckBox1 = false;
            CheckBox2 = false;
            ButtonNextEnabled = false;
            PasswordPanelVisibility = Visibility.Hidden;
            // FindResource throws if this key is not in the application resources.
            PasswordLabelStyle = Application.Current.FindResource("TextBlockStylePwPrompt1") as Style;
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

        public bool CheckBox1
        {
            get { return _checkBox1; }
            set
            {
                _checkBox1 = value;
                NotifyOfPropertyChange(() => CheckBox1);
                if (value)
                {
                    PasswordPanelVisibility = Visibility.Visible;
                }
                else
                {
                    PasswordPanelVisibility = Visibility.Hidden;
                }

                // Example: with CheckBox2 checked, checking CheckBox1 stores true first. Clearing
                // CheckBox2 then runs its setter, which sees CheckBox1 already true and leaves
                // Next alone, and Next is enabled here. Unchecking CheckBox1 disables Next only
                // when CheckBox2 is also unchecked.
                if (value)
                {
                    if (CheckBox2) CheckBox2 = false;
                    ButtonNextEnabled = true;
                }
                else
                {
                    if (!CheckBox2)
                    {
                        ButtonNextEnabled = false;
                    }
                }
            }
        }

        public bool CheckBox2
        {
            get { return _checkBox2; }
            set
            {
                _checkBox2 = value;
                NotifyOfPropertyChange(() => CheckBox2);
                if (value)
                {
                    // This mirrors CheckBox1: checking this box unchecks CheckBox1, which hides
                    // the password panel, and Next stays enabled.
                    if (CheckBox1) CheckBox1 = false;
                    ButtonNextEnabled = true;
                }
                else
                {
                    if (!CheckBox1)
                    {
                        ButtonNextEnabled = false;
                    }
                }
            }
        }

        public bool ButtonNextEnabled
        {
            get { return _buttonNextEnabled; }
            set
            {
                _buttonNextEnabled = value;
                NotifyOfPropertyChange(() => ButtonNextEnabled);
            }
        }

        public Visibility PasswordPanelVisibility
        {
            get { return _passwordPanelVisibility; }
            set
            {
                _passwordPanelVisibility = value;
                NotifyOfPropertyChange(() => PasswordPanelVisibility);
                // Asks Helpers.FocusManager to focus "passwordBox" on every assignment of Visible,
                // even when the panel was already visible.
                if (_passwordPanelVisibility == Visibility.Visible)
                {
                    Helpers.FocusManager.SetFocus(this, "passwordBox");
                }
            }
        }
        public Style PasswordLabelStyle
        {
            get { return _passwordLabelStyle; }
            set
            {
                _passwordLabelStyle = value;
                NotifyOfPropertyChange(() => PasswordLabelStyle);
            }
        }

        public void KeyDownHandler(ActionExecutionContext context, PasswordBox pwBox)
        {
            var e = context.EventArgs as KeyEventArgs;
            // Only the Return key triggers a save, and every other key is ignored.
            if (e.Key == Key.Return)
            {
                SaveSettings(pwBox);
            }
        }

        public void SaveSettings(PasswordBox pwBox)
        {
            // The password is read from the PasswordBox passed in because PasswordBox.Password is
            // not a bindable dependency property. The "autologon" entry reflects CheckBox1 only.
            var data = new Dictionary<string, object>
            {
                {"label","saveSettingsEvent"},
                {"autologon",CheckBox1},
                {"password",pwBox.Password}
            };
            eventAggregator.PublishOnUIThread(new ObjectDictionaryMessage(data));
        }

        #region data
        private bool _checkBox1;
        private bool _checkBox2;
        private bool _buttonNextEnabled;
        private Visibility _passwordPanelVisibility;
        private Style _passwordLabelStyle;
        private string _bgImage;
        #endregion
    }
}
