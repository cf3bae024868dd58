/*
 * Runs the built UwpLauncher.exe as a child process and checks the result name it prints for a
 * well-formed and a malformed app id.
 */
using System.Diagnostics;
using System.IO;
using Xunit;

namespace ZalreRia.Tests.UwpLauncher
{
    public class UwpLauncherTests
    {
        // Runs the tool as a user would, with LaunchApp.dll beside it, and returns what it prints.
        private static string Launch(string aumid)
        {
            // The path climbs four levels from the test's output folder to the launcher's Debug
            // net48 build, which must already exist.
            var exe = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "../../../../UwpLauncher/bin/Debug/net48/UwpLauncher.exe");
            // Quoting passes the id as one argument. Redirection without the shell lets the output
            // be read.
            var start = new ProcessStartInfo(exe, "\"" + aumid + "\"") { UseShellExecute = false, RedirectStandardOutput = true };
            using (var process = Process.Start(start))
            {
                // Output is read to the end before WaitForExit, so a full output pipe cannot keep
                // the child from exiting.
                var output = process.StandardOutput.ReadToEnd().Trim();
                process.WaitForExit();
                return output;
            }
        }

        [Fact]
        public void PrintsTheLaunchResultByName()
        {
            Assert.Equal("S_OK", Launch("Pkg_1234!App"));
            // An id without the '!' separator is expected to produce E_INVALIDARG rather than
            // S_OK.
            Assert.Equal("E_INVALIDARG", Launch("nobang"));
        }
    }
}
