using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;
using Caliburn.Micro;
using ZalreRia.ElriNor.Helpers;
using ZalreRia.ElriNor.ViewModels;
using System.IO;
using System.Threading;

namespace ZalreRia.ElriNor
{
    public class Bootstrapper : BootstrapperBase
    {
        private SimpleContainer container;

        public Bootstrapper() : base(true)
        {
            // Initialize runs Configure before anything else, so the container exists before any
            // view is resolved.
            Initialize();

            // Force culture update 
            WPFLocalizeExtension.Engine.LocalizeDictionary.Instance.Culture = Thread.CurrentThread.CurrentUICulture;
        }

        protected override void Configure()
        {
            container = new SimpleContainer();
            // The container registers itself, so view models can ask for it as a dependency.
            container.Instance(this.container);
            container.Singleton<IEventAggregator, EventAggregator>();
            container.Singleton<IWindowManager, WindowManager>();

            // As a singleton, the shell keeps one instance for the whole run, so all screens share
            // its state.
            container.Singleton<ShellViewModel>();
        }

        protected override void OnStartup(object sender, StartupEventArgs e)
        {
            Init();
        }

        protected override object GetInstance(Type service, string key)
        {
            return container.GetInstance(service, key);
        }

        protected override IEnumerable<object> GetAllInstances(Type service)
        {
            return container.GetAllInstances(service);
        }

        protected override void BuildUp(object instance)
        {
            container.BuildUp(instance);
        }

        // Override application behavior in case of unhandled exceptions
        protected override void OnUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // Marking it handled stops the default crash, so the message box, log file and
            // shutdown below can still run.
            e.Handled = true;

            MessageBox.Show(e.Exception.Message, "A fatal error has occurred, the device will now shutdown", MessageBoxButton.OK);

            // Write the error to a file in the temp folder
            File.WriteAllText(Path.Combine(Path.GetTempPath(), "RalraVelFatal.txt"), e.Exception.Message);

            // turn the device off to avoid any potential problems at this point
            var pr = new ProcessRunner("shutdown.exe");
            // "/s /t 0" powers the device off at once, with no countdown.
            pr.RunCommand("/s /t 0");

            // The app quits as well, in case the shutdown command does not stop the process.
            Application.Current.Shutdown();
        }

        protected void Init()
        {
            // Check if we are in Windows setup and thus booting in firstrun mode
            // This means that some security provisions must be put in place to guard against unauthorized manipulation of settings
            bool inFirstRun = SysUtil.GetFirstRun();
            // Caliburn applies each property of this object to the root window by its name.
            dynamic settings = new System.Dynamic.ExpandoObject();
            settings.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            settings.Title = "ZalreRia Configuration Manager";

            if (inFirstRun) // hide the window chrome during first run to prevent minimizing
            {
                settings.WindowStyle = WindowStyle.None;
            }
            else
            {
                settings.WindowStyle = WindowStyle.SingleBorderWindow;
            }

            settings.ResizeMode = ResizeMode.NoResize;
            // With NoResize and Maximized together the window fills the screen and cannot be
            // resized.
            settings.WindowState = WindowState.Maximized;
            settings.SizeToContent = SizeToContent.Manual;

            DisplayRootViewFor<ShellViewModel>(settings);
        }

        protected override void OnExit(object sender, EventArgs e)
        {
            // Detach any potentially mounted R: partition
            var powershell = new ProcessRunner("powershell.exe");
            // SilentlyContinue keeps the command from failing when there is no R: volume to
            // detach.
            powershell.RunCommand("Get-Volume -Drive R -ErrorAction SilentlyContinue | Get-Partition | Remove-PartitionAccessPath -accesspath 'R:'");

            // Remove the registry hack for No Network
            var reg = new ProcessRunner("reg.exe");
            reg.RunCommand("delete \"HKLM\\SYSTEM\\CurrentControlSet\\Control\\Network\\NewNetworkWindowOff\" /f");

            // The cleanup above runs before the base exit handling.
            base.OnExit(sender, e);
        }
    }
}
