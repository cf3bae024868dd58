/*
 * Reads a fixed set of test settings from an XML file into a new AutomationData, which is always
 * handed back through the out parameter. If the file is missing or fails to load, the returned
 * object has only its Error field set. Otherwise each field takes the text of the first matching
 * element found under any TestData element, or an empty string when there is none. Failures are
 * reported through Error rather than thrown.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using ZalreRia.RuntimeDeployment;
using ZalreRia.RuntimeDeployment.DataTypes;


namespace ZalreRia.ElriNor.Helpers
{
    public static class AutomationUtil
    {
        public static void InitAutomationData(string autoXmlPath, out AutomationData ad)
        {
            XDocument xd;
            var tad = new AutomationData();

            // A missing file is reported with its own message and never reaches XDocument.Load.
            if (File.Exists(autoXmlPath))
            {
                try
                {
                    xd = XDocument.Load(autoXmlPath);
                }
                catch (Exception ex)
                {
                    tad.Error = $"XDocument.Load({autoXmlPath}) returned: {ex.Message}";
                    ad = tad;
                    return;
                }
            }
            else
            {
                tad.Error = $" file {autoXmlPath} does not exist";
                ad = tad;
                return;
            }

            try
            {
                // Element names are matched case-sensitively, and several differ from the property
                // names: UserName fills Username, VirtualHost fills Virtualhost, RecoverDiskSpace
                // fills Recoverspace and RunTestCommand fills TestCommand.
                tad.DeviceType = GetNodeValue(xd.Descendants("TestData").Descendants("DeviceType").FirstOrDefault());
                    
                tad.SerialNumber = GetNodeValue(xd.Descendants("TestData").Descendants("SerialNumber").FirstOrDefault());

                tad.ProductKey = GetNodeValue(xd.Descendants("TestData").Descendants("ProductKey").FirstOrDefault());

                tad.Username = GetNodeValue(xd.Descendants("TestData").Descendants("UserName").FirstOrDefault());
                    
                tad.Password = GetNodeValue(xd.Descendants("TestData").Descendants("Password").FirstOrDefault());

                tad.Autologon = GetNodeValue(xd.Descendants("TestData").Descendants("Autologon").FirstOrDefault());

                tad.Virtualhost = GetNodeValue(xd.Descendants("TestData").Descendants("VirtualHost").FirstOrDefault());

                tad.Recoverspace = GetNodeValue(xd.Descendants("TestData").Descendants("RecoverDiskSpace").FirstOrDefault());
                tad.TestCommand = GetNodeValue(xd.Descendants("TestData").Descendants("RunTestCommand").FirstOrDefault());
            }
            catch (Exception ex)
            {
                // Fields assigned before the exception keep their values, so a set Error does not
                // mean every field is empty.
                tad.Error = $" exception mapping autodep.xml values: {ex.Message}";
            }
                

            ad = tad;
        }

        /// <summary>
        /// Value joins all text inside the element, including the text of nested child elements. A
        /// null element, meaning no match was found, gives an empty string.
        /// </summary>
        private static string GetNodeValue(XElement node)
        {
            if (node != null)
                return node.Value;
            return string.Empty;
        }
    }
}
