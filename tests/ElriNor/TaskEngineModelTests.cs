/*
 * Runs a TaskEngineModel over a runtime deployment built in a temporary root, with a manifests
 * folder and a packages folder holding shell scripts and a docs file. Each test writes one
 * manifest, loads its packages and runs the tasks. record.sh appends its argument to ran.txt so
 * the order of install tasks can be read back, and fail.sh exits with 3. The tests check that
 * packages run by InstallOrder rather than manifest order, and that a failing task makes RunTasks
 * return false and stops the packages after it. The scripts need chmod and /bin/sh.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;
using ZalreRia.ElriNor.Models;

namespace ZalreRia.Tests.ElriNor
{
    // The licence refuses every key, so the tests select packages as Initialize would behind it.
    [Collection("Deployment")]
    public class TaskEngineModelTests : IDisposable
    {
        /// <summary>
        /// The GUID suffix keeps each test instance's root apart.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "tasks-" + Guid.NewGuid().ToString("N"));

        public TaskEngineModelTests()
        {
            Directory.CreateDirectory(Path.Combine(root, "manifests"));
            Directory.CreateDirectory(Path.Combine(root, "packages", "tools", "docs"));
            File.WriteAllText(Path.Combine(root, "packages", "tools", "docs", "readme.txt"), "read me");
            // The ran.txt path is single-quoted inside the script, so a temp path with spaces
            // still works. The quoted $1 writes each argument as one line.
            Script("record.sh", "echo \"$1\" >> '" + Path.Combine(root, "ran.txt") + "'");
            Script("fail.sh", "exit 3");
        }

        public void Dispose()
        {
            Directory.Delete(root, true);
        }

        private void Script(string name, string body)
        {
            var path = Path.Combine(root, "packages", "tools", name);
            File.WriteAllText(path, "#!/bin/sh\n" + body + "\n");
            // WaitForExit makes sure the execute bit is set before any test starts the script.
            Process.Start("chmod", "+x " + path).WaitForExit();
        }

        private bool Run(string packages)
        {
            File.WriteAllText(Path.Combine(root, "manifests", "m.xml"), "<Manifest>" + packages + "</Manifest>");
            var deployment = new ZalreRia.RuntimeDeployment.RuntimeDeployment(root);
            deployment.ConfigurationSet.RecoverSpace = false;
            // GetPackages must succeed on the manifest just written; the packages it loads are the
            // ones the model runs.
            Assert.True(deployment.GetPackages());
            // The model gets a LicenseModel on the same root and a new FundedModel. The bool from
            // RunTasks is what each test asserts.
            return new TaskEngineModel(deployment, new LicenseModel(root), new FundedModel()).RunTasks();
        }

        private string Copy(string destination)
        {
            // Source is relative to the root and Destination is absolute, so Copy("out") puts
            // readme.txt at root/out/readme.txt.
            return "<task Type='Copy'><Source>packages/tools/docs</Source><Destination>" + Path.Combine(root, destination) + "</Destination></task>";
        }

        private static string Record(string name)
        {
            // The executable path is relative to the root. Arguments becomes the script's $1,
            // which is the line written to ran.txt.
            return "<task Type='Install'><Executable>packages/tools/record.sh</Executable><Arguments>" + name + "</Arguments></task>";
        }

        [Fact]
        public void RunsInstallAndCopyTasksInInstallOrder()
        {
            // Docs comes first in the manifest but has InstallOrder 2, so Tool's record runs
            // first. Inside Docs, the Copy task precedes its Record task.
            Assert.True(Run(
                "<Package Name='Docs' InstallOrder='2'>" + Copy("out") + Record("docs") + "</Package>" +
                "<Package Name='Tool' InstallOrder='1'>" + Record("tool") + "</Package>"));

            // ran.txt reading tool then docs shows the packages ran by InstallOrder, not by
            // manifest order.
            Assert.Equal(new[] { "tool", "docs" }, File.ReadAllLines(Path.Combine(root, "ran.txt")));
            Assert.Equal("read me", File.ReadAllText(Path.Combine(root, "out", "readme.txt")));
        }

        [Fact]
        public void AFailingTaskFailsTheRunAndStopsIt()
        {
            // First (order 1) copies, Broken (order 2) runs fail.sh, which exits with 3, and Last
            // (order 3) would copy.
            Assert.False(Run(
                "<Package Name='First' InstallOrder='1'>" + Copy("first") + "</Package>" +
                "<Package Name='Broken' InstallOrder='2'><task Type='Install'><Executable>packages/tools/fail.sh</Executable></task></Package>" +
                "<Package Name='Last' InstallOrder='3'>" + Copy("last") + "</Package>"));

            // First's copy finished before the failure. Last's folder never appears, which shows
            // the run stopped at Broken.
            Assert.True(File.Exists(Path.Combine(root, "first", "readme.txt")));
            Assert.False(Directory.Exists(Path.Combine(root, "last")));
        }
    }
}
