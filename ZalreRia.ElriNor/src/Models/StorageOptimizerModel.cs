/*
 * Reclaims disk space by rebuilding the Windows recovery partition at a computed size, driving
 * robocopy, icacls, attrib, reagentc and a PowerShell script through ProcessRunner. Optimize is
 * the only public entry point and fixes the order: size the backup list plus the Recovery folder,
 * dry-run the resize, back up packages, deploy files and the Recovery folder, resize for real,
 * copy the backup root back, then re-register and enable WinRE. Each step logs the tool output,
 * and any failure after the dry run stops the run with false. All paths come from the deployment
 * passed to the constructor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NLog;
using ZalreRia.RuntimeDeployment;
using ZalreRia.ElriNor.Helpers;

namespace ZalreRia.ElriNor.Models
{
    public class StorageOptimizerModel
    {
        private readonly RuntimeDeployment.RuntimeDeployment _deployment;
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Maps each source path, a file or a directory, to its backup destination; both the size
        /// calculation and the package backup iterate it.
        /// </summary>
        public Dictionary<string, string> backuplist;
        #region C'tor

        public StorageOptimizerModel(RuntimeDeployment.RuntimeDeployment deployment)
        {
            _deployment = deployment;
            backuplist = _deployment.BackupList;
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Returns false only when a step after the dry run fails. A size that can't be computed,
        /// too little free space, or a dry run returning 99 each end early with true, and only the
        /// 99 case writes the log file.
        /// </summary>
        public bool Optimize()
        {
            Logger.Info("BEGIN optimize disk space");

            var recoverySize = CalculateRequiredSizeMb();
            var totalDiskFreeSpace = SysUtil.GetAvailableFreeSpaceMb("C:\\");

            // CalculateRequiredSizeMb gives -1 on any error and 0 when every entry truncates below
            // 1 MB; both cases stop here.
            if (recoverySize < 1)
            {
                Logger.Error("Unable to calculate storage optimization");
                return true;
            }

            Logger.Info($"Validate requested disk space for storage optimization: {recoverySize + 50} MB requested, {totalDiskFreeSpace} available");
            // Free space must cover the data plus 50 MB: with 2000 MB of data, at least 2050 MB
            // must be free.
            if (totalDiskFreeSpace < recoverySize + 50)
            {
                Logger.Error("Insufficient available disk space for storage optimization");
                return true;
            }

            // The partition target is the data size plus 1152 MB, so 2000 MB of data gives 3152
            // MB; the dry run and the real resize both use this value.
            recoverySize += 1152;
            // The dry run passes -test and skips reagentc /disable; only 99 ends the run here, and
            // any other result lets it go on.
            var ret = ResizeRecoveryPartition(recoverySize, true);
            if (ret == 99)
            {
                Logger.Info("Optimize: No space exists to recover -- returning success");
                File.WriteAllText(Path.Combine(_deployment.DeployRoot, "optimizeDisk2.log"), "Optimize: No space exists to recover-- returning success");
                return true;
            }

            // The backups must exist before the real resize, because RestoreRecoveryData copies
            // them back afterwards.
            if (!BackupPackages())
            {
                Logger.Error("Optimize: backupPackages FAILED");
                return false;
            }

            if (!BackupWinRe())
            {
                Logger.Error("Optimize: backupWinRe FAILED");
                return false;
            }

            // Any positive result fails here, 99 included, and this call has already disabled
            // WinRE, which only ResetWinRe turns back on.
            if (ResizeRecoveryPartition(recoverySize) > 0)
            {
                Logger.Error("Optimize: resizeRecoveryPartition FAILED");
                return false;
            }

            if (!RestoreRecoveryData())
            {
                Logger.Error("Optimize: restoreRecoveryData FAILED");
                return false;
            } 

            if (!ResetWinRe())
            {
                Logger.Error("Optimize: resetWinRe FAILED");
                return false;
            }
            File.WriteAllText(Path.Combine(_deployment.DeployRoot, "optimizeDisk2.log"), $"Disk optimization completed successfully. Recovery partition set to {recoverySize}");

            //Cleanup
            if (File.Exists(Path.Combine(_deployment.DeployRoot, "manifests\\StorageOptimizationTime.xml")))
            {
                try
                {
                    // A failed delete of the marker file is ignored, since the optimization itself
                    // has finished.
                    File.Delete(Path.Combine(_deployment.DeployRoot, "manifests\\StorageOptimizationTime.xml"));
                }
                catch { }
            }
            SysUtil.CleanupTmpDir(_deployment.ConfigurationSet.BackupRoot);

            return true;
        }
        #endregion

        #region Package

        /// <summary>
        /// Stops at the first entry whose robocopy exit code is above 3 or that throws, returning
        /// false and leaving earlier copies in place; the deploy root is copied into
        /// BackupRoot\Deploy last.
        /// </summary>
        private bool BackupPackages()
        {
            foreach (var item in backuplist)
            {
                try
                {
                    var runner = new ProcessRunner("robocopy.exe");
                    string cmd;
                    // File.GetAttributes throws for a missing path, which the catch turns into
                    // false.
                    if ((File.GetAttributes(item.Key) & System.IO.FileAttributes.Directory) ==
                        System.IO.FileAttributes.Directory)
                    {
                        cmd = $"\"{item.Key}\" \"{item.Value}\" *.* /e /np /r:0 /w:0 ";
                    }
                    else
                    {
                        // A single file is copied from its folder to the destination's folder with
                        // its name as filter, so it keeps the source name and the file name part
                        // of the value is not used; /e also picks up same-named files in
                        // subfolders.
                        cmd = $"\"{Path.GetDirectoryName(item.Key)}\" \"{Path.GetDirectoryName(item.Value)}\" \"{Path.GetFileName(item.Key)}\" /e /np /r:0 /w:0 ";
                    }

                    runner.RunCommand(cmd);
                    Logger.Info(runner.Combined);
                    // Robocopy exit codes 0 to 3 are accepted; 4 and above count as failure.
                    if (runner.ExitCode > 3)
                    {
                        return false;
                    }
                }
                catch (Exception e)
                {
                    Logger.Error($"backupPackages Error: {e.Message}");
                    return false;
                }
            }

            //Backup deploy
            try
            {
                var runner = new ProcessRunner("robocopy.exe");
                // Without /e only files directly in the deploy root are copied, not its
                // subfolders.
                runner.RunCommand($"\"{_deployment.DeployRoot}\" \"{Path.Combine(_deployment.ConfigurationSet.BackupRoot,"Deploy")}\" *.* /np /r:0 /w:0 ");
                Logger.Info(runner.Combined);
                if (runner.ExitCode > 3)
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                Logger.Error($"backupPackages Error: {e.Message}");
                return false;
            }
            return true;
        }

        #endregion

        #region Recovery

        /// <summary>
        /// Copies the Recovery folder beside the deploy root into BackupRoot\Recovery. icacls
        /// grants Administrator full control recursively and attrib clears the system and hidden
        /// attributes on the folder before robocopy runs; both tools' results are only logged,
        /// never checked.
        /// </summary>
        private bool BackupWinRe()
        {
            // The parent of the deploy root is used, so a deploy root of D:\Deploy gives
            // D:\Recovery.
            var sourcerepath = Path.Combine(Directory.GetParent(_deployment.DeployRoot).ToString(),"Recovery");
            var destrepath = Path.Combine(_deployment.ConfigurationSet.BackupRoot, "Recovery");
            var cmd = $" {sourcerepath} /grant:r Administrator:(OI)(CI)F /T /C /inheritance:e";
            var runner = new ProcessRunner("icacls.exe");
            runner.RunCommand(cmd);
            Logger.Info(runner.Combined);

            cmd = $"-S -H {sourcerepath}";
            runner = new ProcessRunner("attrib.exe");
            runner.RunCommand(cmd);
            Logger.Info(runner.Combined);
            

            try
            {
                runner = new ProcessRunner("robocopy.exe");
                runner.RunCommand($"\"{sourcerepath}\" \"{destrepath}\" *.* /e /np /r:0 /w:0 ");
                Logger.Info(runner.Combined);
                if (runner.ExitCode > 3)
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                Logger.Error($"backupWinRe Error: {e.Message}");
                return false;
            }

            return true;
        }

        #endregion

        #region Size

        /// <summary>
        /// Calculate the WinRe storage needed
        /// </summary>
        /// <returns>Size needed to backup the winre files</returns>
        private long CalculateRequiredSizeMb()
        {
            // Bytes become MB by integer division by 1,000,000, truncated per entry: a directory
            // of 600,000 and 700,000 byte files adds 1, while a single 999,999 byte file adds 0.
            // Any missing path or unreadable folder makes the whole result -1.
            long size = 0;

            try
            {
                foreach (var item in backuplist)
                {
                    if ((File.GetAttributes(item.Key) & FileAttributes.Directory) == FileAttributes.Directory)
                    {
                        var dInfo = new DirectoryInfo(item.Key);
                        size += dInfo.EnumerateFiles("*.*", SearchOption.AllDirectories).Sum(file => file.Length)/1000/1000;
                    }
                    else
                    {
                        var fileInfo = new FileInfo(item.Key);
                        size += fileInfo.Length / 1000 / 1000;
                    }
                }

                var windowsRePath = Path.Combine(Directory.GetParent(_deployment.DeployRoot).ToString(), "Recovery");
                var recoveryInfo = new DirectoryInfo(windowsRePath);
                // The Recovery folder is counted as well, since BackupWinRe copies it into the
                // backup root too.
                size += recoveryInfo.EnumerateFiles("*.*", SearchOption.AllDirectories).Sum(file => file.Length)/1000/1000;
            }
            catch (Exception e)
            {
                Logger.Error($"calculateRequiredSizeMb Error: {e.Message}");
                return -1;
            }
            return size;
        }
        #endregion

        #region Partition

        private int ResizeRecoveryPartition(long size)
        {
            return ResizeRecoveryPartition(size, false);
        }

        /// <summary>
        /// Without isTest, WinRE is disabled first and left disabled here, so ResetWinRe has to
        /// follow. The result is the script's exit code unless its output reports failure.
        /// </summary>
        private int ResizeRecoveryPartition(long size, bool isTest)
        {
            var cmdArg = "";
            if (isTest)
            {
                cmdArg = "-test";
            }
            else
            {
                var runner = new ProcessRunner("reagentc.exe");
                runner.RunCommand("/disable");
                var dump = runner.Combined;
                Logger.Info($"Reagentc disable: {dump}");
            }

            // The size is the MB value Optimize computed; the script path is relative.
            var cmd = $"-ExecutionPolicy Bypass -File Scripts\\Common\\resizeRecovery.ps1 {size} {cmdArg}";
            var powershellrunner = new ProcessRunner("powershell.exe");
            powershellrunner.RunCommand(cmd);

            var debugOutput = $"resizeRecovery debug output: {powershellrunner.Combined}";
            Logger.Info(debugOutput);
            // The failure text overrides the exit code: output containing it yields 1 even when
            // the script exited with 0.
            if (debugOutput.Contains("Operation returned False"))
            {
                return 1;
            }

            return powershellrunner.ExitCode;
        }

        private bool RestoreRecoveryData()
        {
            try
            {
                var runner = new ProcessRunner("robocopy.exe");
                // The whole backup root, including the Deploy copy, is copied onto the parent of
                // the deploy root. Its trailing backslash is trimmed and "\." added, so a drive
                // root stays the root ("R:\.") and no backslash stands before the closing quote.
                var cmd = $"\"{_deployment.ConfigurationSet.BackupRoot}\" \"{Directory.GetParent(_deployment.DeployRoot).ToString().TrimEnd('\\')}\\.\" *.* /e /np /r:0 /w:0 ";
                runner.RunCommand(cmd);
                Logger.Info(runner.Combined);
                if (runner.ExitCode > 3)
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                Logger.Error($"restoreRecoveryData Error: {e.Message}");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Points WinRE at Recovery\WindowsRE on partition 3 of disk 0 for an MBR disk and
        /// partition 4 otherwise, then enables it. A positive exit code from either reagentc call
        /// returns false, and enable is not tried when setreimage fails.
        /// </summary>
        private bool ResetWinRe()
        {
            string bootDisk;
            if (DeviceUtil.IsMbrDisk())
            {
                bootDisk = "3";
            }
            else
            {
                bootDisk = "4";
            }
            var runner = new ProcessRunner("reagentc.exe");
            var cmd =
                $"/Setreimage /Path \\\\?\\GLOBALROOT\\device\\harddisk0\\partition{bootDisk}\\Recovery\\WindowsRE /Target C:\\Windows";
            runner.RunCommand(cmd);
            var dump = runner.Combined;
            Logger.Info($"Reagentc setreimage: {dump}");
            if (runner.ExitCode > 0)
            {
                Logger.Error("resetWinRe error: /setreimage");
                return false;
            }


            var newRunner = new ProcessRunner("reagentc.exe");
            newRunner.RunCommand("/enable");
            dump = newRunner.Combined;
            Logger.Info($"Reagentc enable: {dump}");
            if (newRunner.ExitCode > 0)
            {
                Logger.Error("resetWinRe error: /enable");
                return false;
            }
            return true;
        }
        #endregion
    }
}
