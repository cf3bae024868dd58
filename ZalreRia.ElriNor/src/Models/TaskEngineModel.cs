using System;
using System.IO;
using System.Xml.Linq;
using NLog;
using ZalreRia.ElriNor.Helpers;

namespace ZalreRia.ElriNor.Models
{
    /// <summary>
    /// Runs the tasks of the selected packages in install order, then recovers disk space.
    /// </summary>
    public class TaskEngineModel
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private readonly RuntimeDeployment.RuntimeDeployment deployment;
        private readonly LicenseModel licenseModel;

        public TaskEngineModel(RuntimeDeployment.RuntimeDeployment deployment, LicenseModel licenseModel, FundedModel fundedModel)
        {
            this.deployment = deployment;
            this.licenseModel = licenseModel;
        }

        /// <summary>
        /// True when every task and the space recovery succeeded; the first failing task ends the run.
        /// </summary>
        public bool RunTasks()
        {
            Logger.Info("Running tasks for {0} {1}", licenseModel.DeviceType, licenseModel.SerialNumber);
            // Packages run in the order the configuration set lists them, and tasks in document
            // order within each package. Descendants also finds task elements nested at any depth.
            foreach (var package in deployment.ConfigurationSet.Packages)
            {
                foreach (var task in package.Descendants("task"))
                {
                    // A package without a Name attribute is logged with a null name but still
                    // runs.
                    if (!RunTask((string)package.Attribute("Name"), task))
                    {
                        return false;
                    }
                }
            }

            // Space recovery is reached only when every task succeeded, because a failed task
            // returns first.
            if (deployment.ConfigurationSet.RecoverSpace)
            {
                return new StorageOptimizerModel(deployment).Optimize();
            }
            return true;
        }

        private bool RunTask(string package, XElement task)
        {
            // A missing Type attribute gives null, which matches no branch and is logged as an
            // unknown type.
            var type = (string)task.Attribute("Type");
            try
            {
                if (type == "Install" || type == "Uninstall")
                {
                    var runner = new ProcessRunner(Rooted((string)task.Element("Executable")));
                    // A missing Arguments element runs the executable with an empty argument
                    // string.
                    var ok = runner.RunCommand((string)task.Element("Arguments") ?? string.Empty);
                    // Exit code and combined output are logged whether the run succeeded or not.
                    Logger.Info("{0} {1}: exit {2}{3}{4}", package, type, runner.ExitCode, Environment.NewLine, runner.Combined);
                    return ok;
                }
                if (type == "Copy")
                {
                    // Only Source is rooted at the deploy root. A relative Destination resolves
                    // against the process's current directory.
                    Copy(Rooted((string)task.Element("Source")), (string)task.Element("Destination"));
                    return true;
                }
                Logger.Error("{0}: unknown task type {1}", package, type);
                return false;
            }
            catch (Exception ex)
            {
                // Any exception, such as a source that is neither a file nor a folder, fails only
                // this task. RunTasks then stops.
                Logger.Error("{0} {1} failed: {2}", package, type, ex.Message);
                return false;
            }
        }

        private string Rooted(string path)
        {
            // Example: "setup\a.exe" with DeployRoot "D:\deploy" becomes "D:\deploy\setup\a.exe".
            // A rooted path is used unchanged.
            return Path.IsPathRooted(path) ? path : Path.Combine(deployment.DeployRoot, path);
        }

        /// <summary>
        /// Copies a file, or a folder with all it holds, into the destination folder.
        /// </summary>
        private static void Copy(string source, string destination)
        {
            // The destination folder is created before the source is checked, so it exists even
            // when the copy then throws. Files already there are overwritten.
            Directory.CreateDirectory(destination);
            if (File.Exists(source))
            {
                File.Copy(source, Path.Combine(destination, Path.GetFileName(source)), true);
                return;
            }
            foreach (var file in Directory.GetFiles(source))
            {
                File.Copy(file, Path.Combine(destination, Path.GetFileName(file)), true);
            }
            foreach (var folder in Directory.GetDirectories(source))
            {
                // Each subfolder keeps its own name, so the whole tree is rebuilt below the
                // destination.
                Copy(folder, Path.Combine(destination, Path.GetFileName(folder)));
            }
        }
    }
}
