// Stand-in for Caliburn.Micro 3's bootstrapper and window manager, written from ElriNor's calls.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;

namespace Caliburn.Micro
{
    public abstract class BootstrapperBase
    {
        private readonly bool useApplication;
        private bool initialized;

        protected BootstrapperBase(bool useApplication = true)
        {
            this.useApplication = useApplication;
        }

        /// <summary>
        /// Hooks the application's start, exit and unhandled exceptions, points Execute at the
        /// dispatcher and runs Configure.
        /// </summary>
        public void Initialize()
        {
            if (initialized)
            {
                return;
            }
            initialized = true;

            if (useApplication)
            {
                var application = Application.Current;
                application.Startup += OnStartup;
                application.Exit += (sender, e) => OnExit(sender, e);
                application.DispatcherUnhandledException += OnUnhandledException;
                var dispatcher = application.Dispatcher;
                Execute.SetUIThreadMarshaller(action =>
                {
                    if (dispatcher.CheckAccess())
                    {
                        action();
                    }
                    else
                    {
                        dispatcher.Invoke(action);
                    }
                });
            }

            Configure();
        }

        protected virtual void Configure()
        {
        }

        protected virtual void OnStartup(object sender, StartupEventArgs e)
        {
        }

        protected virtual void OnExit(object sender, EventArgs e)
        {
        }

        protected virtual void OnUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
        }

        protected virtual object GetInstance(Type service, string key)
        {
            return Activator.CreateInstance(service);
        }

        protected virtual IEnumerable<object> GetAllInstances(Type service)
        {
            return new[] { Activator.CreateInstance(service) };
        }

        protected virtual void BuildUp(object instance)
        {
        }

        /// <summary>
        /// Shows the model's view in a window, with each setting applied to the window's property of
        /// that name.
        /// </summary>
        protected void DisplayRootViewFor<TViewModel>(IDictionary<string, object> settings = null)
        {
            var windowManager = (IWindowManager)GetInstance(typeof(IWindowManager), null);
            windowManager.ShowWindow(GetInstance(typeof(TViewModel), null), null, settings);
        }
    }

    public interface IWindowManager
    {
        void ShowWindow(object rootModel, object context = null, IDictionary<string, object> settings = null);
    }

    public class WindowManager : IWindowManager
    {
        /// <summary>
        /// context is ignored here; Caliburn.Micro's WindowManager passes it to ViewLocator to
        /// choose among several views of one model.
        /// </summary>
        public void ShowWindow(object rootModel, object context = null, IDictionary<string, object> settings = null)
        {
            var view = ViewLocator.LocateForModel(rootModel);
            // A view that is not a Window is wrapped in a bare Window here, with none of the
            // size-to-content, owner or title binding that Caliburn.Micro's WindowManager adds.
            var window = view as Window ?? new Window { Content = view };
            ViewModelBinder.Bind(rootModel, view);
            window.DataContext = rootModel;

            if (settings != null)
            {
                foreach (var setting in settings)
                {
                    window.GetType().GetProperty(setting.Key)?.SetValue(window, setting.Value);
                }
            }

            if (rootModel is IScreen screen)
            {
                screen.Activate();
                // Closing the window closes its model, as TryClose on a root screen does.
                window.Closed += (sender, e) => screen.Deactivate(true);
            }

            if (Application.Current.MainWindow == null || !Application.Current.MainWindow.IsVisible)
            {
                Application.Current.MainWindow = window;
            }
            window.Show();
        }
    }
}
