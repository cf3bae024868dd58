/*
 * Moves keyboard focus to a control inside a Caliburn.Micro screen's view, finding it either by
 * its element Name or by the source property that its conventional binding resolves to. The lambda
 * overload reduces the expression to a member name and hands off to the string overload. The
 * string overload needs the view to be a UserControl, then searches the visual tree depth-first.
 * The binding check asks ConventionManager which property counts as bindable for each control
 * type.
 */
using Caliburn.Micro;
using System;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace ZalreRia.ElriNor.Helpers
{
    public static class FocusManager
    {
        public static bool SetFocus(this IViewAware screen, Expression<Func<object>> propertyExpression)
        {
            // For a lambda such as () => UserName, this yields "UserName", so callers can refer to
            // a view-model property without a string literal.
            var propertyName = propertyExpression.GetMemberInfo().Name;
            return SetFocus(screen, propertyName);
        }

        public static bool SetFocus(this IViewAware screen, string property)
        {
            // If the view is missing or is not a UserControl, the cast gives null and the method
            // returns false without searching.
            var view = screen.GetView() as UserControl;
            if (view != null)
            {
                var child = FindChild(view, property);
                // The method reports false both when no element matches and when Focus() refuses,
                // for example on a non-focusable element.
                return child != null && child.Focus();
            }
            return false;
        }

        private static FrameworkElement FindChild(UIElement parent, string childName)
        {
            // A blank name ends the search at once, so nothing can match an empty property name.
            if (parent == null || string.IsNullOrWhiteSpace(childName))
            {
                return null;
            }

            FrameworkElement control = null;

            int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childrenCount; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i) as FrameworkElement;
                if (child != null)
                {
                    var childBinding = GetBindingExpression(child);

                    // A match by Name is checked before a match by binding on the same element; in
                    // both cases the first match in tree order wins.
                    if (child.Name == childName)
                    {
                        // If the child's name is set to search property
                        control = child;
                        break;
                    }
                    else if (childBinding != null && childBinding.ResolvedSourcePropertyName == childName)
                    {
                        // If the child's binding is set to search property
                        control = child;
                        break;
                    }
                    else
                    {
                        // Recurse into children until a matching name is found (or until the property name is found)
                        control = FindChild(child, childName);
                        // A non-null result from the subtree stops the loop only if it passes the
                        // same name or binding test again. Otherwise the search moves on to the
                        // next sibling.
                        if (control != null)
                        {
                            if (control.Name == childName)
                            {
                                break;
                            }
                            else
                            {
                                var controlBinding = GetBindingExpression(control);
                                if (controlBinding != null && controlBinding.ResolvedSourcePropertyName == childName)
                                {
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            return control;
        }

        private static BindingExpression GetBindingExpression(FrameworkElement control)
        {
            if (control == null)
            {
                return null;
            }

            BindingExpression bindingExpression = null;

            // Control types without a registered convention get no binding expression, so only a
            // Name match can find them.
            var convention = ConventionManager.GetElementConvention(control.GetType());
            if (convention != null)
            {
                var bindableProperty = convention.GetBindableProperty(control);
                if (bindableProperty != null)
                {
                    bindingExpression = control.GetBindingExpression(bindableProperty);
                }
            }

            return bindingExpression;
        }
    }
}
