using System;
using System.IO;
using System.Reflection;
using Microsoft.Win32;

namespace ZalreRia.ElriNor.Helpers
{
    public static class SysUtil
    {
        private const string SettingsKey = @"SOFTWARE\ZalreRia\ElriNor";

        public static string AssemblyDirectory
        {
            get { return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location); }
        }

        /// <summary>
        /// True while Windows set-up (OOBE) is still running, the first run of the device.
        /// </summary>
        public static bool GetFirstRun()
        {
            using (var setup = Registry.LocalMachine.OpenSubKey(@"SYSTEM\Setup"))
            {
                return setup != null
                    && (Convert.ToInt32(setup.GetValue("SystemSetupInProgress", 0)) == 1
                        || Convert.ToInt32(setup.GetValue("OOBEInProgress", 0)) == 1);
            }
        }

        /// <summary>
        /// The predeploy flag is kept in the registry, so it survives the reboot that follows it.
        /// </summary>
        public static bool GetPredeployCompleted()
        {
            using (var key = Registry.LocalMachine.OpenSubKey(SettingsKey))
            {
                return key != null && Convert.ToInt32(key.GetValue("PredeployCompleted", 0)) == 1;
            }
        }

        public static void SetPredeployCompleted()
        {
            using (var key = Registry.LocalMachine.CreateSubKey(SettingsKey))
            {
                key.SetValue("PredeployCompleted", 1, RegistryValueKind.DWord);
            }
        }

        /// <summary>
        /// Runs the program once at the next logon.
        /// </summary>
        public static void SetRunonceCommand(string path)
        {
            using (var key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\RunOnce"))
            {
                key.SetValue("TORLABEX", string.Format("\"{0}\"", path), RegistryValueKind.String);
            }
        }

        /// <summary>
        /// Free space on the drive, in MB of 1,000,000 bytes.
        /// </summary>
        public static long GetAvailableFreeSpaceMb(string drive)
        {
            return new DriveInfo(drive).AvailableFreeSpace / 1000000;
        }

        public static void CleanupTmpDir(string path)
        {
            try
            {
                if (Directory.Exists(path))
                {
                    Directory.Delete(path, true);
                }
            }
            catch (Exception)
            {
                // a temp folder left behind does no harm
            }
        }
    }
}
