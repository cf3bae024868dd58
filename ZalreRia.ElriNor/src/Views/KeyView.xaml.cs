/*
 * Reformats the product key text box with DeviceUtil.Format5xNkey on each edit and moves the caret
 * past the rewritten text.
 */
using System.Windows;
using System.Windows.Controls;
using ZalreRia.ElriNor.Helpers;

namespace ZalreRia.ElriNor.Views
{
    /// <summary>
    /// Interaction logic for KeyView.xaml
    /// </summary>
    public partial class KeyView : UserControl
    {
        public KeyView()
        {
            InitializeComponent();
        }

        public void ProductKeyChanged(object sender, TextChangedEventArgs e)
        {
            string formattedKey = DeviceUtil.Format5xNkey(TextBox2.Text);
            // Assigning only when the text differs stops the rewrite's own TextChanged event from
            // looping forever.
            if (TextBox2.Text != formattedKey)
            {
                TextBox2.Text = formattedKey;

                TextBox2.CaretIndex = (formattedKey.Length + 1);
            }
        }
    }
}
