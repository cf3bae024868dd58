/*
 * Builds a small JSON description of the device and its selected software. The result is written
 * as device.json in a folder under the user's Documents, and the method returns a status message
 * instead of throwing for file errors.
 */
using System;
using System.IO;
using System.Text;
using Newtonsoft.Json.Linq;
using ZalreRia.RuntimeDeployment.DataTypes;

namespace ZalreRia.ElriNor.Helpers
{
    internal class DiscoverAppConfig
    {
        /// <param name="configSet">Object containing current Dlx configuration</param>
        /// <param name="serialnumber">serial number of Dlx</param>
        /// <returns>status of creation of Discover App Configuration</returns>
        public static string CreateJson(ConfigurationSet configSet, string serialnumber)
        {
            // Only these two names can appear in the software array. Any other configuration is
            // ignored, and the array is empty when neither name is present.
            var jtemp = new JArray();
            if (configSet.Configurations.Contains("Snap"))
                jtemp.Add(new JObject(new JProperty("name", "Snap")));
            if (configSet.Configurations.Contains("Communicator 5"))
                jtemp.Add(new JObject(new JProperty("name", "Communicator 5")));

            // The device name is the first five characters of the serial number, so "ABCDE12345"
            // gives "ABCDE". A null serial, or one shorter than five characters, throws here,
            // outside the try, so the caller gets an exception rather than a message.
            JObject jroot = new JObject(
                new JProperty("device", new JObject(
                        new JProperty("name",
                            serialnumber.Substring(0, 5)),
                        new JProperty("identifier",
                            serialnumber))),
                new JProperty("software",
                    jtemp
                ));

            // write file
            try
            {
                var path = Environment.ExpandEnvironmentVariables(@"%USERPROFILE%\Documents\ZalreRia\DiscoverZalreRia");
                // CreateDirectory also creates any missing parent folders.
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                // The file is overwritten rather than appended to. It is closed even if Write
                // throws.
                using (var sw = new StreamWriter(Path.Combine(path, "device.json"), false, Encoding.UTF8))
                {
                    sw.Write(jroot.ToString());
                }
            }
            catch (Exception ex)
            {
                // Any I/O or permission failure comes back as its message text, so callers must
                // compare against the success string to tell the two outcomes apart.
                return ex.Message;
            }
            return "Discover app json file created successfully";

        }
    }
}
