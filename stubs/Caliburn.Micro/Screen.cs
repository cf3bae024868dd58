// Stand-in for Caliburn.Micro 3's screens and conductors, written from ElriNor's calls. These types
// use no WPF type, so view models run through them under Mono, which has no WPF.
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reflection;

namespace Caliburn.Micro
{
    public class PropertyChangedBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public virtual void NotifyOfPropertyChange(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public void NotifyOfPropertyChange<TProperty>(Expression<Func<TProperty>> property)
        {
            NotifyOfPropertyChange(property.GetMemberInfo().Name);
        }
    }

    public static class ExtensionMethods
    {
        /// <summary>
        /// The member that a lambda such as () => Property names, through a boxing conversion too.
        /// </summary>
        public static MemberInfo GetMemberInfo(this Expression expression)
        {
            var body = expression is LambdaExpression lambda ? lambda.Body : expression;
            if (body is UnaryExpression unary)
            {
                body = unary.Operand;
            }
            return ((MemberExpression)body).Member;
        }
    }

    public interface IViewAware
    {
        void AttachView(object view);

        object GetView();
    }

    public interface IScreen : IViewAware, INotifyPropertyChanged
    {
        object Parent { get; set; }

        bool IsActive { get; }

        void Activate();

        void Deactivate(bool close);

        void TryClose();
    }

    public interface IConductor
    {
        void CloseItem(object item);
    }

    public class Screen : PropertyChangedBase, IScreen
    {
        private object view;

        public object Parent { get; set; }

        public bool IsActive { get; private set; }

        public void AttachView(object view)
        {
            this.view = view;
        }

        public object GetView()
        {
            return view;
        }

        public void Activate()
        {
            if (IsActive)
            {
                return;
            }
            IsActive = true;
            OnActivate();
        }

        public void Deactivate(bool close)
        {
            if (!IsActive && !close)
            {
                return;
            }
            IsActive = false;
            OnDeactivate(close);
        }

        /// <summary>
        /// On the UI thread, whichever thread calls it: a conducted screen asks its conductor to
        /// close it. A root screen closes its window, whose closing deactivates it; one that has no
        /// window is deactivated and closed at once.
        /// </summary>
        public virtual void TryClose()
        {
            Execute.OnUIThread(() =>
            {
                if (Parent is IConductor conductor)
                {
                    conductor.CloseItem(this);
                    return;
                }
                var close = view?.GetType().GetMethod("Close", Type.EmptyTypes);
                if (close != null)
                {
                    close.Invoke(view, null);
                }
                else
                {
                    Deactivate(true);
                }
            });
        }

        protected virtual void OnActivate()
        {
        }

        protected virtual void OnDeactivate(bool close)
        {
        }
    }

    public class Conductor<T> where T : class
    {
        public class Collection
        {
            /// <summary>
            /// Conducts one active item at a time; activating another deactivates the one before
            /// without closing it, as Caliburn.Micro's does.
            /// </summary>
            public class OneActive : Screen, IConductor
            {
                private T activeItem;

                public T ActiveItem
                {
                    get { return activeItem; }
                    set { ActivateItem(value); }
                }

                public void ActivateItem(T item)
                {
                    if (ReferenceEquals(item, activeItem))
                    {
                        return;
                    }
                    (activeItem as IScreen)?.Deactivate(false);
                    activeItem = item;
                    if (item is IScreen screen)
                    {
                        screen.Parent = this;
                        if (IsActive)
                        {
                            screen.Activate();
                        }
                    }
                    NotifyOfPropertyChange(() => ActiveItem);
                }

                public void CloseItem(object item)
                {
                    if (!ReferenceEquals(item, activeItem))
                    {
                        return;
                    }
                    (activeItem as IScreen)?.Deactivate(true);
                    activeItem = null;
                    NotifyOfPropertyChange(() => ActiveItem);
                }

                protected override void OnActivate()
                {
                    (activeItem as IScreen)?.Activate();
                }

                protected override void OnDeactivate(bool close)
                {
                    (activeItem as IScreen)?.Deactivate(close);
                }
            }
        }
    }
}
