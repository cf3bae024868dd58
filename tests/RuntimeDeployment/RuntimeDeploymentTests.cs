/*
 * Tests RuntimeDeployment over a fresh temporary root with a system folder: Initialize refuses the
 * key, GetPackages selects and orders packages from manifest XML by configuration and language,
 * and the backup list is built from fixed folders plus package task paths. Entitled fills the
 * configuration set directly, so package selection can be tested without a licence. Each test
 * instance gets its own root, which Dispose deletes with everything in it.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace ZalreRia.Tests.RuntimeDeployment
{
    // GetPackages writes one validation file in the temp folder, so deployment tests run one at a time.
    [Collection("Deployment")]
    public class RuntimeDeploymentTests : IDisposable
    {
        /// <summary>
        /// xunit makes a new instance for each test, so each test gets its own folder name. The "N"
        /// format gives 32 hex digits without hyphens.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "deploy-" + Guid.NewGuid().ToString("N"));

        public RuntimeDeploymentTests()
        {
            // Only system is created up front. The manifests folder exists only once a test writes
            // a manifest, and GetPackagesFailsWithoutManifestsFolder relies on that.
            Directory.CreateDirectory(Path.Combine(root, "system"));
        }

        public void Dispose()
        {
            Directory.Delete(root, true);
        }

        private void WriteManifest(string name, string packages)
        {
            Directory.CreateDirectory(Path.Combine(root, "manifests"));
            // Each manifest is a Manifest root around the given Package elements, with one file
            // per name.
            File.WriteAllText(Path.Combine(root, "manifests", name), "<Manifest>" + packages + "</Manifest>");
        }

        // Sets what Initialize sets from a licence key; the key itself is always refused here.
        private ZalreRia.RuntimeDeployment.RuntimeDeployment Entitled(params string[] configurations)
        {
            var deployment = new ZalreRia.RuntimeDeployment.RuntimeDeployment(root);
            // This culture is what the Language attributes are checked against.
            deployment.ConfigurationSet.LanguageCulture = "de-DE";
            deployment.ConfigurationSet.Configurations.AddRange(configurations);
            return deployment;
        }

        [Fact]
        public void InitializeRefusesTheKey()
        {
            // With settings to read, only the licence check stops Initialize.
            File.WriteAllText(Path.Combine(root, "system", "deploymentSettings.xml"), "<deploymentSettings />");
            var deployment = new ZalreRia.RuntimeDeployment.RuntimeDeployment(root);

            // The result is false rather than an exception.
            Assert.False(deployment.Initialize("ABCDE-FGHIJ-KLMNO-PQRST-UVWXY", "SN123"));
        }

        [Fact]
        public void GetPackagesSelectsOrdersAndTimesByConfigurationAndLanguage()
        {
            // In each manifest, and in either order of reading them, the packages stand out of install order.
            WriteManifest("a.xml",
                "<Package Name='NotOther' Configuration='!Other' RebootRequired='Yes' />" +
                "<Package Name='Partly' Configuration='SR+Missing' />" +
                "<Package Name='NotSR' Configuration='!SR' NoCleanup='true' />" +
                "<Package Name='Both' Configuration='SR + EyeTracking' InstallOrder='5' />");
            WriteManifest("b.xml",
                "<Package Name='NoFrench' Language='!fr-FR' InstallOrder='3' EstimatedTime='00:02:30' />" +
                "<Package Name='NoGerman' Language='!de-DE' />" +
                "<Package Name='German' Language='EN-us,De-De' InstallOrder='1' EstimatedTime='00:05:00' />" +
                "<Package Name='OnlyEnglish' Language='en-US,!de-DE' />");
            // With SR and EyeTracking set: Partly needs Missing, NotSR is negated by SR, NoGerman
            // is negated by de-DE, and OnlyEnglish excludes de-DE, so all four drop out. German
            // matches despite letter case in its list.
            var deployment = Entitled("SR", "EyeTracking");

            Assert.True(deployment.GetPackages());

            var set = deployment.ConfigurationSet;
            // The order follows InstallOrder 1, 3, 5 across both manifests. NotOther has no order
            // and comes last.
            Assert.Equal(new[] { "German", "NoFrench", "Both", "NotOther" },
                set.Packages.Select(p => (string)p.Attribute("Name")));
            // 450 s is German's 5:00 plus NoFrench's 2:30. Packages without EstimatedTime add
            // nothing.
            Assert.Equal(TimeSpan.FromSeconds(450), set.Estimate);
            // NotOther's RebootRequired='Yes' is enough to set the flag.
            Assert.True(set.RebootRequired);
            // NotSR is not selected, yet it is listed because it is marked NoCleanup.
            Assert.Equal(new[] { "NotSR" }, set.NoCleanup.Select(p => (string)p.Attribute("Name")));
        }

        [Fact]
        public void GetPackagesFailsWithoutManifestsFolder()
        {
            // The constructor creates no manifests folder, so there is nothing to read.
            Assert.False(Entitled().GetPackages());
        }

        [Fact]
        public void BackupListHoldsDeployFoldersAndEachTaskRootedUnderPackages()
        {
            Directory.CreateDirectory(Path.Combine(root, "autodep"));
            // Kept is not selected for these configurations but still contributes packages/tools.
            // Outside's relative path not under packages and its absolute temp path contribute
            // nothing.
            WriteManifest("m.xml",
                "<Package Name='App'><task Type='Install'><Executable>packages\\apps\\Vendor\\setup.msi</Executable></task>" +
                "<task Type='Copy'><Source>packages\\drivers\\Pen\\pen.inf</Source></task></Package>" +
                "<Package Name='Kept' Configuration='Missing' NoCleanup='true'><task Type='Uninstall'>" +
                "<Executable>packages\\tools\\old.exe</Executable></task></Package>" +
                "<Package Name='Outside'><task Type='Install'><Executable>tools\\setup.exe</Executable></task>" +
                "<task Type='Copy'><Source>" + Path.Combine(Path.GetTempPath(), "setup.exe") + "</Source></task></Package>");
            var deployment = Entitled();
            Assert.True(deployment.GetPackages());

            // Read twice, as the list is made anew on each read; tasks outside packages are left out.
            Assert.NotEmpty(deployment.BackupList);
            var list = deployment.BackupList;

            // Keys come in this order: the fixed folders first, then the first two segments of
            // each task path under packages, e.g. packages\apps\Vendor\setup.msi gives
            // packages/apps.
            var expected = new[] { "manifests", "system", "autodep", "packages/apps", "packages/drivers", "packages/tools" };
            Assert.Equal(expected.Select(p => Path.Combine(root, p)), list.Keys);
            // Each folder maps to the same relative path under BackupRoot's Deploy folder.
            Assert.Equal(Path.Combine(deployment.ConfigurationSet.BackupRoot, "Deploy", "packages/apps"),
                list[Path.Combine(root, "packages/apps")]);
        }
    }
}
