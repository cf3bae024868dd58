/*
 * Behavior that moves keyboard focus to the control it is attached to when its bindable HasFocus
 * property becomes true.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;

namespace ZalreRia.ElriNor.Helpers
{
    public class BindableFocusBehavior : Behavior<Control>
    {
        public static readonly DependencyProperty HasFocusProperty =
            DependencyProperty.Register("HasFocus", typeof(bool), typeof(BindableFocusBehavior),
                new PropertyMetadata(false, HasFocusUpdated));

        /// <summary>
        /// WPF runs this only when the value changes, so HasFocus must go back to false before a
        /// second true can refocus the control. Setting it to false never removes focus.
        /// </summary>
        private static void HasFocusUpdated(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((BindableFocusBehavior)d).SetFocus();
        }

        public bool HasFocus
        {
            get => (bool)GetValue(HasFocusProperty);
            set => SetValue(HasFocusProperty, value);
        }

        private void SetFocus()
        {
            if (HasFocus)
                AssociatedObject?.Focus();
        }
    }
}
