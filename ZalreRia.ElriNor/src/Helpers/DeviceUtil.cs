using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace ZalreRia.ElriNor.Helpers
{
    public static class DeviceUtil
    {
        /// <summary>
        /// The deploy folder on the recovery volume, which the app mounts as R:.
        /// </summary>
        public static string GetDeploymentRootPath()
        {
            return @"R:\Deploy";
        }

        /// <summary>
        /// Gives the recovery partition the access path R:; true when the deploy root is then there.
        /// </summary>
        public static bool MountRecoveryDir(string root)
        {
            if (Directory.Exists(root))
            {
                return true;
            }
            var powershell = new ProcessRunner("powershell.exe");
            powershell.RunCommand("Get-Partition | Where-Object { $_.Type -eq 'Recovery' -or $_.MbrType -eq 0x27 } | Select-Object -First 1 | Add-PartitionAccessPath -AccessPath 'R:'");
            return Directory.Exists(root);
        }

        public static bool UnmountRecoveryDir()
        {
            var powershell = new ProcessRunner("powershell.exe");
            return powershell.RunCommand("Get-Volume -Drive R -ErrorAction SilentlyContinue | Get-Partition | Remove-PartitionAccessPath -accesspath 'R:'");
        }

        /// <summary>
        /// Windows' own low or critical battery state, while not on mains.
        /// </summary>
        public static bool IsLowBattery()
        {
            var status = SystemInformation.PowerStatus;
            return status.PowerLineStatus != PowerLineStatus.Online
                && (status.BatteryChargeStatus & (BatteryChargeStatus.Low | BatteryChargeStatus.Critical)) != 0;
        }

        public static bool IsMbrDisk()
        {
            var powershell = new ProcessRunner("powershell.exe");
            powershell.RunCommand("(Get-Disk -Number 0).PartitionStyle");
            return powershell.Combined.Trim() == "MBR";
        }

        /// <summary>
        /// The key in groups of five letters or digits joined by '-', upper case; anything else is
        /// dropped.
        /// </summary>
        public static string Format5xNkey(string text)
        {
            var key = new StringBuilder();
            foreach (var c in (text ?? string.Empty).Where(char.IsLetterOrDigit))
            {
                if (key.Length > 0 && key.Length % 6 == 5)
                {
                    key.Append('-');
                }
                key.Append(char.ToUpperInvariant(c));
            }
            return key.ToString();
        }
    }
}
