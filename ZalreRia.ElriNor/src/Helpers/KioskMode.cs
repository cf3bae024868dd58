using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using NLog;

namespace ZalreRia.ElriNor.Helpers
{
    public static class KioskMode
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Left and right Windows keys and the menu key, each mapped to nothing.
        /// </summary>
        private static readonly byte[] BreakoutKeysScancodeMap =
        {
            0, 0, 0, 0, 0, 0, 0, 0,
            4, 0, 0, 0,
            0, 0, 0x5B, 0xE0,
            0, 0, 0x5C, 0xE0,
            0, 0, 0x5D, 0xE0,
            0, 0, 0, 0
        };

        public static void RunKioskWatchdog()
        {
            var watchdog = Path.Combine(SysUtil.AssemblyDirectory, "KioskWatchdog.exe");
            try
            {
                Process.Start(watchdog);
            }
            catch (Exception ex)
            {
                Logger.Error("Error starting {0}: {1}", watchdog, ex.Message);
            }
        }

        /// <summary>
        /// Disables the keys and the edge swipe that break out of kiosk mode; Jailbreak removes both.
        /// </summary>
        public static void RemapBreakoutKeys()
        {
            using (var map = Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\Control\Keyboard Layout"))
            {
                map.SetValue("Scancode Map", BreakoutKeysScancodeMap, RegistryValueKind.Binary);
            }
            using (var edgeui = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Policies\Microsoft\Windows\EdgeUI"))
            {
                edgeui.SetValue("AllowEdgeSwipe", 0, RegistryValueKind.DWord);
            }
        }
    }
}
