/*
 * Tests two helpers against a scratch folder under the temp directory: one reads automation test
 * data from an XML file and reports an error text for a missing or malformed file, the other
 * writes a device JSON file under the user profile. The constructor makes the folder and Dispose
 * deletes it with its contents. xUnit creates a new instance for each test, so every test gets its
 * own folder. The second test points USERPROFILE at the folder and puts it back afterwards.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;
using ZalreRia.ElriNor.Helpers;
using ZalreRia.RuntimeDeployment.DataTypes;

namespace ZalreRia.Tests.ElriNor
{
    public class HelperTests : IDisposable
    {
        /// <summary>
        /// The GUID in "N" form is 32 hex digits with no dashes, so each instance gets a folder
        /// name no other run shares.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "elrinor-" + Guid.NewGuid().ToString("N"));

        public HelperTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            // The delete is recursive because the tests leave files and subfolders behind.
            Directory.Delete(folder, true);
        }

        [Fact]
        public void AutomationDataIsReadFromTestDataOrTellsWhyNot()
        {
            var file = Path.Combine(folder, "autodep.xml");
            // One TestData element carries every field, and the expected array below pairs them in
            // the same order. TestCommand is absent from the XML and is expected back as an empty
            // string, not null.
            File.WriteAllText(file, "<Automation><TestData><DeviceType>Emp10</DeviceType><SerialNumber>EMP10A1234</SerialNumber>" +
                "<ProductKey>KEY</ProductKey><UserName>user</UserName><Password>pw</Password><Autologon>true</Autologon>" +
                "<VirtualHost>false</VirtualHost><RecoverDiskSpace>false</RecoverDiskSpace></TestData></Automation>");

            AutomationUtil.InitAutomationData(file, out var data);

            Assert.Null(data.Error);
            Assert.Equal(new[] { "Emp10", "EMP10A1234", "KEY", "user", "pw", "true", "false", "false", "" },
                new[] { data.DeviceType, data.SerialNumber, data.ProductKey, data.Username, data.Password, data.Autologon,
                    data.Virtualhost, data.Recoverspace, data.TestCommand });

            // A path that doesn't exist is expected to give an Error containing "does not exist"
            // rather than an exception.
            AutomationUtil.InitAutomationData(Path.Combine(folder, "missing.xml"), out var missing);
            Assert.Contains("does not exist", missing.Error);

            // The unclosed elements make the XML malformed. The error is expected to start with
            // "XDocument.Load", and no field is expected to be filled, so DeviceType stays null.
            File.WriteAllText(file, "<Automation><TestData>");
            AutomationUtil.InitAutomationData(file, out var malformed);
            Assert.StartsWith("XDocument.Load", malformed.Error);
            Assert.Null(malformed.DeviceType);
        }

        [Fact]
        public void DiscoverAppConfigWritesDeviceJsonUnderTheUserProfile()
        {
            // USERPROFILE is saved because environment variables are process-wide. The finally
            // block restores it so other tests in the process see the real profile.
            var profile = Environment.GetEnvironmentVariable("USERPROFILE");
            Environment.SetEnvironmentVariable("USERPROFILE", folder);
            try
            {
                var set = new ConfigurationSet();
                // Two configurations go in, but the JSON is expected to list a single software
                // entry, Communicator 5, so Compass is expected to be left out.
                set.Configurations.AddRange(new[] { "Communicator 5", "Compass" });

                Assert.Equal("Discover app json file created successfully", DiscoverAppConfig.CreateJson(set, "TD110A12345"));

                var json = JObject.Parse(File.ReadAllText(Path.Combine(folder, "Documents", "ZalreRia", "DiscoverZalreRia", "device.json")));
                // The expected device name TD110 comes from the serial TD110A12345, and the whole
                // serial is expected as the identifier.
                Assert.Equal("TD110", (string)json["device"]["name"]);
                Assert.Equal("TD110A12345", (string)json["device"]["identifier"]);
                Assert.Equal("Communicator 5", (string)((JArray)json["software"]).Single()["name"]);
            }
            finally
            {
                Environment.SetEnvironmentVariable("USERPROFILE", profile);
            }
        }
    }
}
