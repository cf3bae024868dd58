/*
 * Drives the full-screen deployment shell as a Caliburn.Micro conductor that keeps one screen
 * active and switches screens when aggregator messages arrive. Construction picks device-specific
 * slide data and styles, shows a splash screen and starts background workers. The recovery-volume
 * mount must succeed before an optional predeploy PowerShell step, which either reboots the device
 * or leads to Init. Init applies optional automation data, then either shows the manual welcome
 * flow or publishes a save-settings message to itself. Both paths meet in RunConfiguration and
 * StartTaskRunner, and the task result feeds ConfigurationCompleted, which ends in a reboot, a
 * shell close or an error screen, with the license model, funded model and deployment object
 * shared by every step.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Caliburn.Micro;
using Microsoft.Win32;
using NLog;
using ZalreRia.ElriNor.Helpers;
using ZalreRia.ElriNor.Messages;
using ZalreRia.ElriNor.Models;
using ZalreRia.ElriNor.PlatformUtils.ISeriesHw;
using ZalreRia.ElriNor.Resources;
using ZalreRia.RuntimeDeployment;
using ZalreRia.RuntimeDeployment.DataTypes;
using ZalreRia.HardwareLicensing.DataTypes;

namespace ZalreRia.ElriNor.ViewModels
{
    /// <summary>
    /// Each handled message usually activates a new screen, and that screen replaces the current
    /// one because this conductor allows only one active item. Both Handle overloads receive
    /// published SimpleMessage and ObjectDictionaryMessage values only because the constructor
    /// subscribes this instance to the aggregator.
    /// </summary>
    public class ShellViewModel : Conductor<IScreen>.Collection.OneActive,
        IHandle<SimpleMessage>,
        IHandle<ObjectDictionaryMessage>,
        IDisposable
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private readonly IEventAggregator _eventAggregator;
        /// <summary>
        /// Not readonly because Init replaces it with a fresh instance when automation data fails
        /// validation. Every later step reads serial number, device type and product key from
        /// whichever instance is current at that moment.
        /// </summary>
        private LicenseModel licenseModel;
        private readonly FundedModel fundedModel;
        private readonly ZalreRia.RuntimeDeployment.RuntimeDeployment deployment;
        /// <summary>
        /// Device-specific resource set chosen in InitStyleAndDeviceSettings. Screens get their
        /// background image names from it through GetString keys such as WelcomeBgImage or
        /// KeyBgImage, and the slide show and completion screens receive the whole set.
        /// </summary>
        private ResourceSet SlideShowData;
        /// <summary>
        /// Camera index handed to every QrViewModel. It starts at -1 in the constructor and the
        /// device switch sets it to 1 only for I110, Emp10 and Emp13.
        /// </summary>
        private int frontCamera;
        /// <summary>
        /// Relative to deployment.DeployRoot. Init combines the two only when the license model has
        /// no product key yet.
        /// </summary>
        private readonly string automationFile = @"autodep\autodep.xml";
        /// <summary>
        /// Set in Mounter_tasksCompleted before the predeploy worker starts; Predeploy_runTasks
        /// then reads it on the background thread.
        /// </summary>
        private string predeploypath;
        private readonly string predeploysubpath = @"predeploy\predeploy.ps1";
        /// <summary>
        /// Marker text searched for in the predeploy script. If any line contains it, the device
        /// reboots after the script runs instead of going on to Init.
        /// </summary>
        private readonly string rebootAfterPredeployFlag = "REBOOT_AFTER_PREDEPLOY_ACTION";
        /// <summary>
        /// Filled only by Init, and only when the license model has no product key. The
        /// automated-mode branches in Init and ConfigurationCompleted read it afterwards.
        /// </summary>
        private AutomationData automationData;
        /// <summary>
        /// Helper script that must already exist on disk before ConfigurationCompleted can schedule
        /// the automation test command.
        /// </summary>
        private readonly string schedtc = @"C:\Windows\Temp\ScheduleLogonCommand.ps1";
        /// <summary>
        /// Collects lowercased key names typed into the shell for Jailbreak. It is cleared only
        /// when the trigger sequence is found.
        /// </summary>
        private readonly StringBuilder jbKeys;
        /// <summary>
        /// Started in StartTaskRunner and stopped in ConfigurationCompleted, so the logged time
        /// covers the task run plus the completion screen.
        /// </summary>
        private readonly Stopwatch stopwatch;
        /// <summary>
        /// Counts failed manual autologon attempts. With autologonRetries at 2, the user is asked
        /// to re-enter the password twice, and the third failure shows the autologon failure
        /// screen.
        /// </summary>
        private int autologonFailures;
        private readonly int autologonRetries;
        /// <summary>
        /// Name of the device-specific style dictionary. It becomes a pack URI under Resources,
        /// with a .zh suffix for Chinese cultures.
        /// </summary>
        private string SlideShowStyleBase;
        /// <summary>
        /// The subscribe call comes before any worker starts, so the saveSettingsEvent that Init
        /// later publishes reaches this same instance. The working directory is set to the assembly
        /// directory before any worker starts, and the relative post-deploy script path in
        /// ConfigurationCompleted depends on that. If InitStyleAndDeviceSettings fails, only the
        /// error screen is shown and no background worker runs.
        /// </summary>
        public ShellViewModel(IEventAggregator eventAggregator)
        {
            Logger.Info("{0}########################################{0}####### BEGIN RUNTIME DEPLOYMENT #######{0}########################################{0}", Environment.NewLine);

            _eventAggregator = eventAggregator;
            _eventAggregator.Subscribe(this);

            jbKeys = new StringBuilder();
            stopwatch = new Stopwatch();
            frontCamera = -1;
            autologonFailures = 0;
            autologonRetries = 2;

            // The license model is built from the same deployment root. Its DeviceType drives the
            // style choice that follows immediately, even though licenseModel.Init only runs later
            // on a worker.
            deployment = new RuntimeDeployment.RuntimeDeployment(DeviceUtil.GetDeploymentRootPath());
            licenseModel = new LicenseModel(deployment.DeployRoot);
            fundedModel = new FundedModel();

            // init style and settings based on device type
            if (InitStyleAndDeviceSettings())
            {
                // start with spash screen
                ActivateItem(new SplashScreenViewModel(SlideShowData.GetString("WelcomeBgImage")));

                // set the working dir in case the app was started in an odd way
                Directory.SetCurrentDirectory(SysUtil.AssemblyDirectory);

                // lookup ble server device id
                BackgroundWorker lookup = new BackgroundWorker
                {
                    WorkerReportsProgress = false,
                    WorkerSupportsCancellation = false
                };
                // licenseModel.Init is attached directly as the DoWork handler. It runs on a pool
                // thread alongside the mount worker, and nothing waits for it to finish.
                lookup.DoWork += licenseModel.Init;
                lookup.RunWorkerAsync();

                // mount recovery volume in background to avoid GUI delays
                BackgroundWorker mount = new BackgroundWorker
                {
                    WorkerReportsProgress = false,
                    WorkerSupportsCancellation = false
                };
                // Mounter_tasksCompleted is the real continuation of startup. It runs once the
                // mount loop ends and chooses between the predeploy step and Init.
                mount.DoWork += Mounter_runTasks;
                mount.RunWorkerCompleted += Mounter_tasksCompleted;
                mount.RunWorkerAsync();

                // optionally start iSeries system service
                if (licenseModel.DeviceType == DeviceType.ISeries 
                    || licenseModel.DeviceType == DeviceType.ISeries2)
                {
                    // Only ISeries and ISeries2 start the system service. The completion handler
                    // only logs the outcome, so deployment never waits on it.
                    BackgroundWorker isservice = new BackgroundWorker
                    {
                        WorkerReportsProgress = false,
                        WorkerSupportsCancellation = false
                    };
                    isservice.DoWork += ISeriesSystemServiceRunner_runTasks;
                    isservice.RunWorkerCompleted += ISeriesSystemServiceRunner_tasksCompleted;
                    isservice.RunWorkerAsync();
                }
            }
            else
            {
                ActivateItem(new ErrorViewModel(_eventAggregator));
            }

        }

        /// <summary>
        /// Returns false when any step throws, such as a missing resource or a dictionary that
        /// cannot load; the constructor then shows ErrorViewModel. Init calls this again after
        /// automation data may have changed DeviceType, so each call merges more dictionaries into
        /// the application resources. WPF resolves a key from the most recently added merged
        /// dictionary first.
        /// </summary>
        private bool InitStyleAndDeviceSettings()
        {
            try
            {    
            // set device settings
            switch (licenseModel.DeviceType)
            {
                case DeviceType.I110:
                    // createIfNotExists and tryParents are both true, so lookup falls back through
                    // parent cultures; for example, de-AT can use a de or neutral resource set.
                    SlideShowData = I110SlideShowData.ResourceManager.GetResourceSet(CultureInfo.CurrentUICulture, true, true);
                    frontCamera = 1;
                    SlideShowStyleBase = "I110SlideShowStyle";
                    break;

                case DeviceType.TD110:
                    SlideShowData = TD110SlideShowData.ResourceManager.GetResourceSet(CultureInfo.CurrentUICulture, true, true);
                    SlideShowStyleBase = "TD110SlideShowStyle";
                    break;

                case DeviceType.ISGG:
                case DeviceType.ISGG2:
                    SlideShowData = ISGGSlideShowData.ResourceManager.GetResourceSet(CultureInfo.CurrentUICulture, true, true);
                    SlideShowStyleBase = "ISGGSlideShowStyle";
                    break;

                case DeviceType.TALBETOR:
                case DeviceType.TALBETOR2:
                    SlideShowData = TALBETORSlideShowData.ResourceManager.GetResourceSet(CultureInfo.CurrentUICulture, true, true);
                    SlideShowStyleBase = "TALBETORSlideShowStyle";
                    break;

                case DeviceType.Emp10:
                case DeviceType.Emp13:
                    SlideShowData = EmpSlideShowData.ResourceManager.GetResourceSet(CultureInfo.CurrentUICulture, true, true);
                    frontCamera = 1;
                    SlideShowStyleBase = "EmpSlideShowStyle";
                    break;

                case DeviceType.ISeries:
                    SlideShowData = ISeriesSlideShowData.ResourceManager.GetResourceSet(CultureInfo.CurrentUICulture, true, true);
                    SlideShowStyleBase = "ISeriesSlideShowStyle";
                    break;

                case DeviceType.ISeries2:
                    SlideShowData = ISeriesSlideShowData.ResourceManager.GetResourceSet(CultureInfo.CurrentUICulture, true, true);
                    SlideShowStyleBase = "ISeriesSlideShowStyle";
                    break;

                case DeviceType.Indi7:
                    SlideShowData = Indi7SlideShowData.ResourceManager.GetResourceSet(CultureInfo.CurrentUICulture, true, true);
                    SlideShowStyleBase = "Indi7SlideShowStyle";
                    break;

                case DeviceType.Indi:
                    SlideShowData = IndiSlideShowData.ResourceManager.GetResourceSet(CultureInfo.CurrentUICulture, true, true);
                    SlideShowStyleBase = "IndiSlideShowStyle";
                    break;

                // Any device type not listed, including None, uses the ISGG slide data and style.
                default:
                    SlideShowData = ISGGSlideShowData.ResourceManager.GetResourceSet(CultureInfo.CurrentUICulture, true, true);
                    SlideShowStyleBase = "ISGGSlideShowStyle";
                    break;

            }

            // resources for verbose languages, some styles are language dependent
            if (new List<string> { "de", "nl", "fr" }.Contains(Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName))
            {
                // The language checks use CurrentCulture, while the slide data above uses
                // CurrentUICulture, and the two can differ. The verbose dictionary covers German,
                // Dutch and French.
                var uri = new Uri("pack://application:,,,/Resources/CommonStyle.verbose.xaml",
                    UriKind.RelativeOrAbsolute);
                Application.Current.Resources.MergedDictionaries.Add(new ResourceDictionary { Source = uri });
            }

            // zh resources
            if (Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName == "zh")
            {
                var uri = new Uri("pack://application:,,,/Resources/CommonStyle.zh.xaml",
                    UriKind.RelativeOrAbsolute);
                Application.Current.Resources.MergedDictionaries.Add(new ResourceDictionary { Source = uri });
            }

            // resources from base style name
            if (!string.IsNullOrEmpty(SlideShowStyleBase))
            {
                // Example: device type Indi under a zh culture loads
                // Resources/IndiSlideShowStyle.zh.xaml in place of IndiSlideShowStyle.xaml, added
                // after the general CommonStyle.zh dictionary.
                var path = $"pack://application:,,,/Resources/{SlideShowStyleBase}.xaml";
                if (Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName == "zh")
                {
                    path = $"pack://application:,,,/Resources/{SlideShowStyleBase}.zh.xaml";
                }

                var uri = new Uri(path, UriKind.RelativeOrAbsolute);
                Application.Current.Resources.MergedDictionaries.Add(new ResourceDictionary { Source = uri });
            }

            }catch (Exception ex)
            {
                // Only the message is logged; the caller decides what a false result means.
                Logger.Error(ex.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Runs from Mounter_tasksCompleted or Predeploy_tasksCompleted, after the recovery volume
        /// is mounted. Automation applies only when no product key is known. Every automated
        /// override waits until the file's product key validates, and any failure throws into the
        /// catch below, which drops back to manual mode with a fresh license model. It ends either
        /// by publishing saveSettingsEvent to this instance or by showing the welcome screen.
        /// </summary>
        public void Init()
        {
            // process automation file if necessary
            if (string.IsNullOrEmpty(licenseModel.ProductKey))
            {
                // InitAutomationData reports problems through automationData.Error rather than by
                // throwing. An empty Error is the only condition that turns automation on here.
                AutomationUtil.InitAutomationData(Path.Combine(deployment.DeployRoot, automationFile), out automationData);

                if (string.IsNullOrEmpty(automationData.Error))
                {
                    deployment.ConfigurationSet.IsAutomated = true;

                }
                else
                {
                    // run the watchdog in case it has been disabled
                    KioskMode.RunKioskWatchdog();

                    // suppress the ooo experience after oobe
                    ProcessRunner kill = new ProcessRunner("reg.exe");
                    // The /f switch makes reg.exe add or overwrite the key without prompting.
                    kill.RunCommand(@"add ""HKLM\SYSTEM\CurrentControlSet\Control\Network\NewNetworkWindowOff"" /f");
                }
            }

            if (deployment.ConfigurationSet.IsAutomated)
            {
                try
                {
                    // The serial number and device type are applied before ValidDeviceLicense is
                    // read below. An invalid serial number is only logged, and the current serial
                    // stays in place.
                    if (licenseModel.IsValidTdSerialNumber(automationData.SerialNumber))
                    {
                        licenseModel.SerialNumber = automationData.SerialNumber;
                        Logger.Info("Using automationData.SerialNumber: {0}", automationData.SerialNumber);
                    }
                    else
                    {
                        Logger.Warn("No valid automationData.SerialNumber is set");
                    }

                    // This overload of Enum.TryParse is case-sensitive and also accepts numeric
                    // strings. An unmatched name keeps the device type the license model already
                    // had.
                    if (Enum.TryParse(automationData.DeviceType, out DeviceType deviceType))
                    {
                        licenseModel.DeviceType = deviceType;

                        Logger.Info("Using automationData.DeviceType: {0}", automationData.DeviceType);
                    }
                    else
                    {
                        Logger.Warn("No valid automationData.DeviceType is set");
                    }

                    if (!string.IsNullOrEmpty(automationData.ProductKey))
                    {
                        licenseModel.ProductKey = automationData.ProductKey;

                        // The optional flags compare case-insensitively through ToLower:
                        // Virtualhost "True" marks test hardware, and Autologon "true" turns
                        // autologon on. Only Recoverspace "false" changes its setting; empty or
                        // other values leave the defaults.
                        if (licenseModel.ValidDeviceLicense)
                        {
                            // only override if the data was validated
                            Logger.Info("Using automationData.ProductKey");

                            // these configs are dependent on valid automation data
                            if (!string.IsNullOrEmpty(automationData.Virtualhost)
                                && automationData.Virtualhost.ToLower() == "true")
                            {
                                Logger.Info("Using automationData.Virtualhost = IsTestHardware mode");
                                licenseModel.IsTestHardware = true;
                            }

                            if (!string.IsNullOrEmpty(automationData.Autologon)
                                && automationData.Autologon.ToLower() == "true")
                            {
                                deployment.ConfigurationSet.Autologon = true;
                            }

                            if (!string.IsNullOrEmpty(automationData.Recoverspace)
                                && automationData.Recoverspace.ToLower() == "false")
                            {
                                deployment.ConfigurationSet.RecoverSpace = false;
                            }
                        }
                        else
                        {
                            throw new ArgumentException(string.Format("automationData.ProductKey not valid for serial number: {0}", 
                                licenseModel.SerialNumber));
                        }
                    }
                    else
                    {
                        throw new ArgumentException("automationData.ProductKey cannot be null or empty");
                    }
                }
                catch (Exception ex)
                {
                    // The fresh license model drops the serial number, device type and key copied
                    // from the automation file. With IsAutomated false, the later branches take
                    // the manual welcome path.
                    Logger.Error(ex.Message);
                    deployment.ConfigurationSet.IsAutomated = false;
                    licenseModel = new LicenseModel(deployment.DeployRoot); // reset license model
                }

                // This runs whether or not the overrides held, because a changed DeviceType needs
                // different slide data and styles.
                InitStyleAndDeviceSettings(); // update style and settings if automationData has changed host values
            }
            else
            {
                Logger.Info("Either not first run or no valid automation data found");
            }

            // write balloon header to log
            StringBuilder balloon = new StringBuilder();
            // The product name comes from the entry assembly and the version from this executing
            // assembly; these can be different assemblies.
            string product = Assembly.GetEntryAssembly()
                .GetCustomAttributes(typeof(AssemblyProductAttribute))
                .OfType<AssemblyProductAttribute>().FirstOrDefault().Product;
            string version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            balloon.AppendLine(string.Format("{0} log, v{1}", product, version));
            balloon.AppendLine(string.Format("Host SerialNumber: {0}", licenseModel.SerialNumber));
            balloon.AppendLine(string.Format("Host DeviceType: {0}", licenseModel.DeviceType.ToString()));
            Logger.Info(balloon.ToString());

            // initialize funded device models
            fundedModel.Init(licenseModel.SerialNumber);

            // make sure the itl lock is released so we can configure
            if (fundedModel.ItlIsInstalled())
            {
                fundedModel.DisableLock();
            }

            // assume we will need a reboot, although we may not require it
            deployment.ConfigurationSet.RebootRequired = true;

            // sometimes if space recovery has been run once, we should not run it again
            if (File.Exists(Path.Combine(deployment.DeployRoot, "optimizeDisk2.log")))
            {
                // A log file named optimizeDisk2.log in the deploy root marks an earlier
                // space-recovery run. This overrides an automated Recoverspace value as well.
                deployment.ConfigurationSet.RecoverSpace = false;
            }

            // go straight to the setup the config
            if (deployment.ConfigurationSet.IsAutomated)
            {
                // The keys match what Handle(ObjectDictionaryMessage) reads, so an automated run
                // goes through the same save path as a user pressing save. Autologon is passed as
                // its bool string, which Convert.ToBoolean reads back.
                Dictionary<string, object> arguments = new Dictionary<string, object>
                {
                    ["label"] = "saveSettingsEvent",
                    ["autologon"] = deployment.ConfigurationSet.Autologon.ToString(),
                    ["password"] = automationData.Password
                };
                // PublishOnUIThread delivers the message on the UI thread, where this instance's
                // own handler receives it.
                _eventAggregator.PublishOnUIThread(new ObjectDictionaryMessage(arguments));
            }
            else
            {
                // otherwise proceed normal GUI start
                ActivateItem(new WelcomeGetStartedViewModel(_eventAggregator, SlideShowData.GetString("GetStartedBgImage")));
            }
        }

        #region ISeriesSystemServiceRunner_runTasks - optionally start iSeries system service
        /// <summary>
        /// Stores the outcome as a bool in e.Result, which
        /// ISeriesSystemServiceRunner_tasksCompleted casts back.
        /// </summary>
        private void ISeriesSystemServiceRunner_runTasks(object sender, DoWorkEventArgs e)
        {
            e.Result = StartISeriesSystemService;
        }

        /// <summary>
        /// Both sc.exe steps always run, even when the first fails. The config step fails on a
        /// false return or any exit code above zero. The start step fails only when RunCommand
        /// returns false and the exit code is not 1056, so that exit code is tolerated.
        /// </summary>
        private bool StartISeriesSystemService
        {
            get
            {
                bool result = true;

                ProcessRunner start = new ProcessRunner("sc.exe");
                if (!start.RunCommand(@"config ISeriesSystemService start= auto") || start.ExitCode > 0)
                {
                    result = false;
                }

                start = new ProcessRunner("sc.exe");
                if (!start.RunCommand(@"start ISeriesSystemService") && start.ExitCode != 1056)
                {
                    result = false;
                }

                return result;
            }
        }


        private void ISeriesSystemServiceRunner_tasksCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // A false result is only logged; deployment continues either way.
            if (!(bool)e.Result)
            {
                Logger.Error("startISeriesSystemService returned Error!");
            }
        }
        #endregion ISeriesSystemServiceRunner_runTasks optionally start iSeries system service

        /// <summary>
        /// Tries the mount up to 12 times, with a 5 second pause after each failure. A volume that
        /// never mounts returns false after about 60 seconds, and the first success sets e.Result
        /// to true and stops. Running on a worker thread keeps these waits off the splash screen.
        /// </summary>
        public void Mounter_runTasks(object sender, DoWorkEventArgs e)
        {
            for (int i = 0; i < 12; i++)
            {
                if (DeviceUtil.MountRecoveryDir(deployment.DeployRoot))
                {
                    e.Result = true;
                    return;
                }
                else
                {
                    e.Result = false;
                }

                Thread.Sleep(5000);
            }
        }

        /// <summary>
        /// The BackgroundWorker was started from the UI thread, so this runs there. A false result
        /// stops startup at the error screen, so Init never runs without the recovery volume.
        /// </summary>
        public void Mounter_tasksCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // recovery volume is required, abort if we could not get it mounted
            if (!(bool)e.Result)
            {
                Logger.Error("Error mounting recovery volume, setup cannot proceed");
                ActivateItem(new ErrorViewModel(_eventAggregator));
                return;
            }

            Logger.Info("Recovery volume mounted successfully. Proceeding with deployment initialization");

            // run predeploy tasks if any exist
            predeploypath = Path.Combine(deployment.DeployRoot, predeploysubpath);
            // Predeploy runs only if the script exists under the deploy root, has not completed on
            // an earlier boot, and a device type is known. In every other case Init runs directly.
            if (File.Exists(predeploypath)
                && !SysUtil.GetPredeployCompleted()
                && licenseModel.DeviceType != DeviceType.None)
            {
                BackgroundWorker predeploy = new BackgroundWorker
                {
                    WorkerReportsProgress = false,
                    WorkerSupportsCancellation = false
                };
                predeploy.DoWork += Predeploy_runTasks;
                predeploy.RunWorkerCompleted += Predeploy_tasksCompleted;
                predeploy.RunWorkerAsync();
            }
            else
            {
                Init();
            }
        }

        /// <summary>
        /// Decides the follow-up from the script text before running the script, then runs it
        /// synchronously on this worker thread. A non-zero exit code throws, and the exception
        /// reaches Predeploy_tasksCompleted as e.Error.
        /// </summary>
        private void Predeploy_runTasks(object sender, DoWorkEventArgs e)
        {
            // look for the reboot flag
            var q = from line in File.ReadLines(predeploypath)
                    .SkipWhile(line => !line.Contains(rebootAfterPredeployFlag))
                    .TakeWhile(line => line.Contains(rebootAfterPredeployFlag))
                    select line;
            // SkipWhile stops at the first line containing the flag and TakeWhile keeps that run,
            // so the count is above zero exactly when any line contains it. Example: a comment
            // line holding the flag anywhere in the script gives "reboot"; no such line gives
            // "init".
            if (q != null && q.Count() > 0)
            {
                e.Result = "reboot"; // we will reboot after predeploy run
            }
            else
            {
                e.Result = "init"; // we will init after predeploy run
            }

            // kick off predeploy powershell process and wait for it to complete
            // NOTE: we need this functionality to run synchronously for dependencies
            ProcessRunner shell = new ProcessRunner("powershell.exe");
            string args = string.Format("-executionpolicy bypass -File {0}", predeploypath);
            shell.RunCommand(args); // the call blocks until task completes

            // Any exit code above zero counts as failure. shell.Combined holds the process output,
            // which is logged either way.
            if (shell.ExitCode > 0)
            {
                string msg = string.Format("predeploy task returned non-zero exit: {0}", shell.ExitCode);
                Logger.Error("{2}:{0} {1}", Environment.NewLine, shell.Combined, msg);
                throw new Exception(msg);
            }
            else
            {
                Logger.Info("predeploy task succeeded:{0} {1}", Environment.NewLine, shell.Combined);
            }

            // if we are rebooting after predeploy set post-predeploy boot flags
            if ((string)e.Result == "reboot")
            {
                Logger.Info("predeploy task reboot requested");
                // Setting the completed flag makes the predeploy check in Mounter_tasksCompleted
                // skip the script after the reboot. SysUtil.SetRunonceCommand registers this
                // executable's path so deployment can start again.
                SysUtil.SetPredeployCompleted();
                SysUtil.SetRunonceCommand(Assembly.GetExecutingAssembly().Location);
                // The reboot is requested from the worker thread before this method returns, so
                // Predeploy_tasksCompleted may never run.
                CloseAndRebootDevice();
            }
        }

        // may or may not be shut down when this completes
        private void Predeploy_tasksCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // A failed predeploy task leaves no result to read, so initialization goes on.
            if (e.Error != null)
            {
                Logger.Error(e.Error.ToString());
                Init();
                return;
            }

            // Predeploy_runTasks sets only "reboot" or "init", so exactly one of these two
            // branches applies.
            if ((string)e.Result == "reboot")
            {
                // we skip init if device is rebooting anyway pre init
                Logger.Info("Skipping main deployment initialization because a predeploy task reboot was requested");
            }

            if ((string)e.Result == "init")
            {
                // continue on to post predeploy initialization
                Logger.Info("Predeploy tasks completed, running main deployment initialization");
                Init();
            }
        }

        /// <summary>
        /// Maps each message text to the next screen and ignores texts not listed. Several texts
        /// lead to the same screen. For example, the key entry screen comes from showKeyViewEvent,
        /// qrFailoverManualEvent and cameraFailureOkEvent, and from getStartedEvent when a product
        /// key is already known.
        /// </summary>
        public void Handle(SimpleMessage message)
        {
            switch (message.Text)
            {
                case "getStartedEvent":
                    if (!string.IsNullOrEmpty(licenseModel.ProductKey))
                    {
                        ActivateItem(new KeyViewModel(_eventAggregator, licenseModel.SerialNumber, licenseModel.ProductKey, SlideShowData.GetString("KeyBgImage")));
                    }
                    else
                    {
                        ActivateItem(new QrViewModel(_eventAggregator, SlideShowData.GetString("QrBgImage"), frontCamera));
                    }

                    break;
                case "showQrViewEvent":
                    ActivateItem(new QrViewModel(_eventAggregator, SlideShowData.GetString("QrBgImage"), frontCamera));
                    break;
                case "showKeyViewEvent":
                    ActivateItem(new KeyViewModel(_eventAggregator, licenseModel.SerialNumber, licenseModel.ProductKey, SlideShowData.GetString("KeyBgImage")));
                    break;
                case "qrNoCameraEvent":
                    ActivateItem(new CameraFailureViewModel(_eventAggregator));
                    break;
                case "qrFailoverManualEvent":
                    ActivateItem(new KeyViewModel(_eventAggregator, licenseModel.SerialNumber, licenseModel.ProductKey, SlideShowData.GetString("KeyBgImage")));
                    break;
                case "qrFailoverQrEvent":
                    ActivateItem(new QrViewModel(_eventAggregator, SlideShowData.GetString("QrBgImage"), frontCamera));
                    break;
                case "cameraFailureOkEvent":
                    ActivateItem(new KeyViewModel(_eventAggregator, licenseModel.SerialNumber, licenseModel.ProductKey, SlideShowData.GetString("KeyBgImage")));
                    break;
                case "validKeysEvent":
                    ActivateItem(new SafetyViewModel(_eventAggregator, SlideShowData.GetString("SafetyBgImage")));
                    break;
                case "safetyDeclineEvent":
                    ActivateItem(new SafetyDeclineViewModel(_eventAggregator));
                    break;
                case "safetyAcceptEvent":
                    ActivateItem(new WindowsSettingsViewModel(_eventAggregator, SlideShowData.GetString("SettingsBgImage")));
                    break;
                case "safetyRetryAcceptedEvent":
                    ActivateItem(new SafetyViewModel(_eventAggregator, SlideShowData.GetString("SafetyBgImage")));
                    break;
                case "safetyRetryDeclinedEvent":
                    // Declining safety on the retry ends deployment through ResetTorlabexStartup.
                    // That method may register the shell to start at next boot, and then shuts
                    // down or closes.
                    ResetTorlabexStartup();
                    break;
                case "autologonFailureEvent":
                    ActivateItem(new AutologonFailureViewModel(_eventAggregator));
                    break;
                case "autologonFailureOkEvent":
                    // After the autologon failure screen, configuration runs without autologon
                    // having been set.
                    RunConfiguration();
                    break;
                case "connectChargerOkEvent":
                    // Re-entering StartTaskRunner checks the battery again, so the charger screen
                    // repeats for as long as the battery stays low.
                    StartTaskRunner();
                    break;
                case "launchSupportEvent":
                    LaunchSupport();
                    break;
                case "closeAndShutdownEvent":
                    CloseOrShutdownDevice();
                    break;
                case "setupCompleteEvent":
                    // The successful task run reaches ConfigurationCompleted(true) only through
                    // this message; Worker_tasksCompleted calls it directly only on failure.
                    ConfigurationCompleted(true);
                    break;
            }
        }

        /// <summary>
        /// Requires a label entry in message.Objects, and other labels are ignored. The remaining
        /// entries are read by key according to the label.
        /// </summary>
        public void Handle(ObjectDictionaryMessage message)
        {
            switch (message.Objects["label"].ToString())
            {
                case "validateKeysEvent":
                    try
                    {
                        // Any exception while setting or validating the key is handled like an
                        // invalid key and sends the user to the failover screen.
                        licenseModel.ProductKey = message.Objects["productKey"].ToString();
                        if (licenseModel.ValidDeviceLicense)
                        {
                            ActivateItem(new SafetyViewModel(_eventAggregator, SlideShowData.GetString("SafetyBgImage")));
                        }
                        else
                        {
                            ActivateItem(new QrFailoverViewModel(_eventAggregator));
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("validateKeysEvent ERROR: " + ex.Message);
                        ActivateItem(new QrFailoverViewModel(_eventAggregator));
                    }
                    break;
                case "saveSettingsEvent":
                    // Convert.ToBoolean accepts both a bool and the "True"/"False" strings that
                    // Init produces with ToString.
                    if (Convert.ToBoolean(message.Objects["autologon"]))
                    {
                        Logger.Info("saveSettingsEvent: autologon configuration requested");
                        if (!WindowsConfigurationUtil.SetAutologon(message.Objects["password"].ToString()))
                        {
                            // In automated mode a failed autologon is only logged and the method
                            // returns, so RunConfiguration is not reached. In manual mode the
                            // first two failures prompt for re-entry, and the third shows the
                            // failure screen, whose OK message runs configuration.
                            if (deployment.ConfigurationSet.IsAutomated)
                            {
                                Logger.Warn("WARNING: setAutologon returned failure -- please check that the credentials in autodep.xml match the current user");
                                return;
                            }
                            else if (autologonFailures < autologonRetries)
                            {
                                autologonFailures++;
                                MessageBox.Show(LocalizationProvider.GetLocalizedValue<string>("reenterPasswordLabel", "strings"));
                                return;
                            }
                            else
                            {
                                ActivateItem(new AutologonFailureViewModel(_eventAggregator));
                                return;
                            }
                        }
                        else
                        {
                            Logger.Info("saveSettingsEvent: autologon configuration succeeded");
                        }
                    }

                    // Reached when autologon was not requested or was set successfully.
                    RunConfiguration();

                    break;
            }
        }
        
        /// <summary>
        /// Called from RunConfiguration and again from the charger screen's OK message. A low
        /// battery stops it before any work starts.
        /// </summary>
        private void StartTaskRunner()
        {
            // don't run setup on low battery
            if (DeviceUtil.IsLowBattery())
            {
                ActivateItem(new ConnectChargerViewModel(_eventAggregator));
                return;
            }

            // attempt to configure eye tracking device early (user cannot be asked to unplug it later)
            if (licenseModel.DeviceType == DeviceType.Emp10 || licenseModel.DeviceType == DeviceType.Emp13)
            {
                // The eye tracker port is set only in manual runs that have EyeTracking
                // configured. SetIrComPort is told whether IR is configured too, and a false
                // return only shows a prompt, without retrying or stopping the run.
                if (deployment.ConfigurationSet.Configurations.Contains("EyeTracking")
                    && !deployment.ConfigurationSet.IsAutomated
                    && !fundedModel.SetIrComPort(licenseModel.DeviceType,
                    deployment.ConfigurationSet.Configurations.Contains("IR")))
                {
                    MessageBox.Show("Please attach Eye Tracker hardware", "Eye Tracker Not Found",
                        MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
            }

            // run tasks
            BackgroundWorker worker = new BackgroundWorker
            {
                WorkerReportsProgress = false,
                WorkerSupportsCancellation = false
            };
            worker.DoWork += Worker_runTasks;
            worker.RunWorkerCompleted += Worker_tasksCompleted;
            // Worker_runTasks runs the task engine on a pool thread while the slide show screen
            // stays active. Worker_tasksCompleted then handles the result on the UI thread.
            worker.RunWorkerAsync(deployment.ConfigurationSet);

            // time all operations
            stopwatch.Start();

            // only enable dimmer for end-user hardware
            if (!licenseModel.IsTestHardware)
            {
                // The dimmer is enabled only for ISeries and ISeries2 on hardware not marked as
                // test hardware. In this class, only the automation file's Virtualhost flag sets
                // that mark.
                if (licenseModel.DeviceType == DeviceType.ISeries
                || licenseModel.DeviceType == DeviceType.ISeries2)
                {
                    ISeriesPlusHardwareSettings.Enable(); // enable iSeries dimmer
                }
            }

            // The slide show receives the configuration set's time estimate along with the device
            // slide data.
            ActivateItem(new SlideShowViewModel(deployment.ConfigurationSet.Estimate, SlideShowData));
        }

        private void Worker_runTasks(object sender, DoWorkEventArgs e)
        {
            // The engine shares deployment, licenseModel and fundedModel with the UI thread.
            // RunTasks returns the bool that Worker_tasksCompleted checks.
            TaskEngineModel engine = new TaskEngineModel(deployment, licenseModel, fundedModel);
            e.Result = engine.RunTasks();
        }

        private void Worker_tasksCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // A task engine that threw leaves no result to read and counts as failed.
            if (e.Error == null && (bool)e.Result == true)
            {
                // display completion screen
                ActivateItem(new CompletedViewModel(_eventAggregator, 15, deployment.ConfigurationSet.RebootRequired, SlideShowData));
            }
            else
            {
                // Failure goes straight to ConfigurationCompleted(false). Success first shows the
                // completion screen, which receives 15, the reboot flag and the slide data.
                ConfigurationCompleted(false);
            }
        }

        /// <summary>
        /// The shared end of every task run. It first waits for ITL tasks, releases the lock again,
        /// logs the elapsed time and unmounts the recovery volume, and only then handles the
        /// outcome.
        /// </summary>
        private void ConfigurationCompleted(bool result)
        {
            // wait for any itl tasks to complete
            int counter = 0;
            // Polls every 10 seconds. If tasks stay pending, counter reaches 7 after the seventh
            // sleep and the loop breaks, so it waits at most about 70 seconds, possibly with tasks
            // still pending.
            while (fundedModel.ItlTasksPending)
            {
                Logger.Info("Waiting for ITL tasks to finish");
                Thread.Sleep(10000);
                counter++;
                if (counter > 6)
                {
                    break;
                }
            }

            if (fundedModel.ItlIsInstalled())
            {
                fundedModel.DisableLock();
            }

            // record configuration time
            stopwatch.Stop();

            TimeSpan ts = stopwatch.Elapsed;
            // TotalMinutes is truncated and only the seconds part is kept, so 125.4 seconds logs
            // as 02:05; a run over 99 minutes shows three minute digits.
            string elapsedTime = String.Format("{0:00}:{1:00}", (int)ts.TotalMinutes, ts.Seconds);
            Logger.Info(string.Format("Configuration Total END::ELAPSED_TIME: {0}", elapsedTime));

            // unmount the recovery volume so it leave in a clean state after updates
            if (!DeviceUtil.UnmountRecoveryDir())
            {
                // A failed unmount forces RebootRequired, which sends the success path below to
                // CloseAndRebootDevice.
                Logger.Error("Error unmounting recovery partition, reboot required");
                deployment.ConfigurationSet.RebootRequired = true;
            }

            // show final status
            if (result == true)
            {
                Logger.Info("Configuration completed successfully");

                // create discover app config -- needs to work without license file present
                if (licenseModel.DeviceType != DeviceType.TD110) // Do not create DiscoverAppConfig file for TD_110
                {
                    // The string returned by CreateJson is logged. TD110 devices skip this step.
                    Logger.Info(DiscoverAppConfig.CreateJson(deployment.ConfigurationSet, licenseModel.SerialNumber));
                }

                // remap break out keys for kiosk mode
                KioskMode.RemapBreakoutKeys();

                // unclear if this is still needed or where it should live
                if (licenseModel.DeviceType == DeviceType.ISeries
                    || licenseModel.DeviceType == DeviceType.ISeries2)
                {
                    // Only ISeries and ISeries2 devices get an app set to start at logon.
                    SetStartupAacApp();
                }

                // DEBUG/TEST: always run the testCommand if available
                Logger.Info("TestCommand: Checking automation data status");
                // Automated runs try to schedule TestCommand through the helper script at schedtc.
                // Every failure here is logged and never stops the rest of completion.
                if (deployment.ConfigurationSet.IsAutomated)
                {
                    Logger.Info("TestCommand: Checking for command value");
                    if (!string.IsNullOrEmpty(automationData.TestCommand))
                    {
                        if (File.Exists(schedtc))
                        {
                            try
                            {
                                Logger.Info("Scheduling logon task for TestCommand: {0}", automationData.TestCommand);
                                ProcessRunner start = new ProcessRunner("powershell.exe");
                                // Single quotes in the command are doubled because it sits inside
                                // a single-quoted PowerShell string; for example, it's becomes
                                // it''s.
                                string args = "-executionpolicy bypass -Command \"" + schedtc
                                    + " -label 'TestCommand' -cmd '" + automationData.TestCommand.Replace("'", "''") + "'\"";
                                start.RunCommand(args);

                                Logger.Info(start.Combined);
                                if (start.ExitCode != 0)
                                {
                                    throw new Exception(string.Format("Schedule TestCommand returned error: {0}", start.ExitCode));
                                }
                            }
                            catch (Exception ex)
                            {
                                Logger.Error(ex.Message);
                            }
                        }
                        else
                        {
                            Logger.Error("Error scheduling logon task for TestCommand");
                        }
                    }
                    else
                    {
                        Logger.Error("Automation data does not contain a value for TestCommand");
                    }
                }

                // do this last because winlogon gets wiped when this runs on live hardware
                WindowsConfigurationUtil.SetGlobalLogonNeverExpires();

                // run post deploy script
                Logger.Info("Running post-deploy script");
                ProcessRunner execute = new ProcessRunner("powershell.exe");
                // The relative script path resolves against the working directory the constructor
                // set. Only the output is logged; the exit code is not checked.
                execute.RunCommand(string.Format(@"-ExecutionPolicy Bypass -command "".\Scripts\Common\PostDeploy.ps1 -devicetype '{0}'""", licenseModel.DeviceType.ToString()));
                Logger.Info(execute.Combined);

                // Init set RebootRequired to true before tasks ran, and the task run or a failed
                // unmount may leave it true. Otherwise TryClose closes the shell, which runs
                // Dispose through OnDeactivate.
                if (deployment.ConfigurationSet.RebootRequired)
                {
                    Logger.Info("Reboot required -- device will now reboot");
                    CloseAndRebootDevice();
                }
                else
                {
                    // force close the shell
                    this.TryClose();
                }
            }
            else
            {
                Logger.Error("Task runner worker thread returned false");
                ActivateItem(new ErrorViewModel(_eventAggregator));
            }
        }

        /// <summary>
        /// Sets at most one app to start at logon. It returns without changes when more than one of
        /// the three app configurations is present, and on Emp10 and Emp13. Two of the apps get a
        /// value under the current user's Run key; the third gets its logon-start setting in an INI
        /// file under the roaming application data folder.
        /// </summary>
        private void SetStartupAacApp()
        {
            List<string> list = new List<string>();
            if (deployment.ConfigurationSet.Configurations.Contains("Compass"))
            {
                list.Add("Compass");
            }

            if (deployment.ConfigurationSet.Configurations.Contains("Communicator 5"))
            {
                list.Add("Communicator 5");
            }

            if (deployment.ConfigurationSet.Configurations.Contains("Grid 3"))
            {
                list.Add("Grid 3");
            }

            if (list.Count > 1)
            {
                return;
            }

            if (licenseModel.DeviceType == DeviceType.Emp10 || licenseModel.DeviceType == DeviceType.Emp13)
            {
                return;
            }

            if (list.Contains("Compass"))
            {
                string autostartName = "Compass";
                string appPath = "\"C:\\Program Files (x86)\\PelteMex\\Compass\\Compass.exe\"";
                // CreateSubKey opens the key with write access, creating it if needed. SetValue
                // replaces any existing value of the same name.
                RegistryKey key = Registry.CurrentUser.CreateSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Run", true);
                if (key != null)
                {
                    key.SetValue(autostartName, appPath, RegistryValueKind.String);
                    key.Close();
                }
                else
                {
                    Logger.Error("Error setting Compass autostart");
                }
            }

            if (list.Contains("Communicator 5"))
            {
                string appSettingsFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    @"ZalreRia\Communicator\5\Application\AppSettings.ini");

                try
                {
                    // if the AppSettings exists set the autostart value
                    if (File.Exists(appSettingsFile))
                    {
                        string settings = File.ReadAllText(appSettingsFile);
                        // Only the spaced form is rewritten; for example, "Start on Logon = no"
                        // becomes "Start on Logon=yes", and the pattern has no regex
                        // metacharacters so it matches literally. A file without the key gets the
                        // entry appended on a new line in ASCII.
                        if (settings.Contains("Start on Logon"))
                        {
                            File.WriteAllText(appSettingsFile, Regex.Replace(settings, "Start on Logon = no", "Start on Logon=yes"));
                        }
                        else
                        {
                            File.AppendAllText(appSettingsFile, Environment.NewLine + "Start on Logon=yes", Encoding.ASCII);
                        }
                    }
                    else
                    {
                        // otherwise initialize with no seamless, no walkthrough, and autostart
                        StringBuilder settings = new StringBuilder();
                        settings.AppendLine("[AppSettings]");
                        settings.AppendLine("UseBeamOnISeries=0");
                        settings.AppendLine("ShouldSendCrashReports=1");
                        settings.AppendLine("UseDirectShowWebcam=0");
                        settings.AppendLine("Start on Logon=yes");

                        // the config dir may not exist yet on first run
                        if (!Directory.Exists(Path.GetDirectoryName(appSettingsFile)))
                        {
                            Directory.CreateDirectory(Path.GetDirectoryName(appSettingsFile));
                        }

                        File.WriteAllText(appSettingsFile, settings.ToString());
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error("Error setting Communicator autostart: " + ex.Message);
                }
            }

            if (list.Contains("Grid 3"))
            {
                string autostartName = "Grid 3";
                string appPath = "\"C:\\Program Files (x86)\\Smartbox\\Grid 3\\Grid 3.exe\"";
                RegistryKey key = Registry.CurrentUser.CreateSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Run", true);
                if (key != null)
                {
                    key.SetValue(autostartName, appPath, RegistryValueKind.String);
                    key.Close();
                }
                else
                {
                    Logger.Error("Error setting Grid 3 autostart");
                }
            }
        }

        /// <summary>
        /// Opens the support page with the system's default handler; no result is checked.
        /// </summary>
        private static void LaunchSupport()
        {
            Process.Start("https://www.vendor.example/support-training");
        }

        /// <summary>
        /// Uses the same condition as CloseOrShutdownDevice. When the configuration is locked or
        /// there is no license key, the shell's full path is registered, quoted, under the machine
        /// RunOnce key so it starts on the next boot, and the device then shuts down. Otherwise the
        /// shell only closes.
        /// </summary>
        private void ResetTorlabexStartup()
        {
            // keep TORLABEX running as long as user is permitted to exit
            if (deployment.ConfigurationSet.IsLocked || string.IsNullOrEmpty(deployment.LicenseKey))
            {
                RegistryKey key = Registry.LocalMachine.CreateSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\RunOnce", true);
                if (key != null)
                {
                    string exe = Path.GetFullPath(Assembly.GetEntryAssembly().Location);
                    key.SetValue("TORLABEX", string.Format("\"{0}\"", exe), RegistryValueKind.String);
                    key.Close();
                }
            }

            // reboot and keep it running, or shutdown
            CloseOrShutdownDevice();
        }

        /// <summary>
        /// shutdown.exe with /r /t 0 restarts immediately. The end banner is then logged and
        /// TryClose runs, which through OnDeactivate schedules the watchdog restore.
        /// </summary>
        private void CloseAndRebootDevice()
        {
            ProcessRunner reboot = new ProcessRunner("shutdown.exe");
            reboot.RunCommand("/r /t 0");
            Logger.Info("{0}########################################{0}######## END RUNTIME DEPLOYMENT ########{0}########################################{0}", Environment.NewLine);
            this.TryClose();
        }

        /// <summary>
        /// An unlocked configuration with a license key keeps the device running and only closes
        /// the shell.
        /// </summary>
        private void CloseOrShutdownDevice()
        {
            // shutdown if we are able
            if (deployment.ConfigurationSet.IsLocked || string.IsNullOrEmpty(deployment.LicenseKey))
            {
                ProcessRunner kill = new ProcessRunner("shutdown.exe");
                kill.RunCommand("/s /t 0");
            }

            Logger.Info("{0}########################################{0}######## END RUNTIME DEPLOYMENT ########{0}########################################{0}", Environment.NewLine);
            this.TryClose();
        }

        /// <summary>
        /// Reached from the save-settings handler or the autologon failure OK message.
        /// Deployment.Initialize must succeed before anything else runs. Test hardware skips both
        /// hardware licensing and the Windows license check, and a failed Windows license check is
        /// only logged.
        /// </summary>
        private void RunConfiguration()
        {
            // get the deployment context ready to run tasks
            if (!deployment.Initialize(licenseModel.ProductKey, licenseModel.SerialNumber))
            {
                Logger.Error("Error initializing deployment model");
                ActivateItem(new ErrorViewModel(_eventAggregator));
                return;
            }

            // set hardware licensing for licensed end user hardware
            if (!licenseModel.IsTestHardware)
            {
                PlatformLicensing updater = new PlatformLicensing();
                updater.ConfigureLicensedHardware(licenseModel.DeviceType, deployment.ConfigurationSet);
            }

            // check windows license for end user hardware
            if (!licenseModel.IsTestHardware && !licenseModel.CheckWindowsLicense())
            {
                Logger.Error("Error validating system Windows license. Please check that a valid Windows product key is installed!");
            }

            // start the task runner
            StartTaskRunner();
        }

        /// <summary>
        /// Called with each key event. Each key's enum name is lowercased and appended, so digit
        /// keys add a letter prefix: keys P, D2, B and U give p, d2, b and u, which together
        /// contain pd2bu. On a match it deletes the scancode map and the AllowEdgeSwipe policy
        /// value where present. It then reboots if anything was deleted, or otherwise closes the
        /// shell.
        /// </summary>
        public void Jailbreak(KeyEventArgs e)
        {
            // reset map/gestures if user types "pd2bu"
            jbKeys.Append(e.Key.ToString().ToLower());
            if (jbKeys.ToString().Contains("pd2bu"))
            {
                jbKeys.Clear();
                bool dirty = false;
                MessageBox.Show("Jailbreak! The device will now reboot if required");

                try
                {
                    RegistryKey map = Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Control\\Keyboard Layout", true);
                    if (map != null)
                    {
                        string[] names = map.GetValueNames();
                        foreach (string name in names)
                        {
                            // Scanning the value names first avoids calling DeleteValue on a
                            // missing value, which would throw.
                            if (name == "Scancode Map")
                            {
                                map.DeleteValue("Scancode Map");
                                dirty = true;
                            }
                        }
                    }
                    map?.Close();

                    RegistryKey edgeui = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Policies\\Microsoft\\Windows\\EdgeUI", true);
                    if (edgeui != null)
                    {
                        string[] names = edgeui.GetValueNames();
                        foreach (string name in names)
                        {
                            if (name == "AllowEdgeSwipe")
                            {
                                edgeui.DeleteValue("AllowEdgeSwipe");
                                dirty = true;
                            }
                        }
                    }
                    edgeui?.Close();

                    // reboot the device if anything was reset
                    if (dirty)
                    {
                        ProcessRunner reboot = new ProcessRunner("shutdown.exe");
                        reboot.RunCommand("-r -t 0");
                    }
                    else
                    {
                        this.TryClose(); // close and run watchdog to reload or load the shell
                    }
                }
                catch (Exception ex)
                {
                    // Any registry exception is shown in a message box. Values already deleted
                    // stay deleted, and no reboot follows.
                    MessageBox.Show("Jailbreak error: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Caliburn passes close as true when the shell closes, for example after TryClose, so
        /// closing always ends in Dispose.
        /// </summary>
        protected override void OnDeactivate(bool close)
        {
            base.OnDeactivate(close);
            if (close) Dispose();
        }

        /// <summary>
        /// Writes a machine RunOnce value that runs KioskWatchdog.exe from the assembly directory
        /// with the restore argument at the next start. The ! and * prefixes on the value name make
        /// Windows keep the entry until the command succeeds and run it in safe mode too.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // reset the watchdog to monitor kiosk mode
            RegistryKey key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\RunOnce", true);
            if (key != null)
            {
                string watchdog = Path.Combine(SysUtil.AssemblyDirectory, @"KioskWatchdog.exe");
                Logger.Info("Scheduling KioskWatchdog restore: {0}", watchdog);
                key.SetValue("!*RestoreNonKioskMode", string.Format("\"{0}\" restore", watchdog));
                key.Close();
            }
        }

        /// <summary>
        /// Called from OnDeactivate. Each call writes the same RunOnce value name, so repeated
        /// calls still leave a single entry.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
