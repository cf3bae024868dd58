using System;
using System.ComponentModel;
using System.Linq;
using System.Management;
using System.Text.RegularExpressions;
using NLog;
using ZalreRia.HardwareLicensing.DataTypes;
using ZalreRia.HardwareLicensing.LicenseKeyGenerator;

namespace ZalreRia.ElriNor.Models
{
    /// <summary>
    /// The device's type, serial number and licence key, and the checks of the licence.
    /// </summary>
    public class LicenseModel
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private const string WindowsApplicationId = "55c92734-d682-4d71-983e-d6ec3f16059f";

        public LicenseModel(string deployRoot)
        {
            DeviceType = ParseDeviceType(QueryFirst("SELECT Model FROM Win32_ComputerSystem", "Model"));
            SerialNumber = QueryFirst("SELECT SerialNumber FROM Win32_BIOS", "SerialNumber");
        }

        public DeviceType DeviceType { get; set; }

        public string SerialNumber { get; set; }

        public string ProductKey { get; set; }

        public bool IsTestHardware { get; set; }

        /// <summary>
        /// The licence check: the key must hold for this device's serial number.
        /// </summary>
        public bool ValidDeviceLicense
        {
            get { return new LicenseKeyGenerator().ValidateLicenseKey(ProductKey, SerialNumber); }
        }

        /// <summary>
        /// Looks up the device id, the machine's serial number, in the background when the
        /// constructor found none.
        /// </summary>
        public void Init(object sender, DoWorkEventArgs e)
        {
            if (string.IsNullOrEmpty(SerialNumber))
            {
                SerialNumber = QueryFirst("SELECT SerialNumber FROM Win32_BIOS", "SerialNumber");
            }
        }

        /// <summary>
        /// A serial number is letters and digits, at least the five that name the device.
        /// </summary>
        public bool IsValidTdSerialNumber(string serialNumber)
        {
            return serialNumber != null && Regex.IsMatch(serialNumber, "^[A-Za-z0-9]{5,}$");
        }

        /// <summary>
        /// True when Windows reports a licensed product key.
        /// </summary>
        public bool CheckWindowsLicense()
        {
            var status = QueryFirst("SELECT LicenseStatus FROM SoftwareLicensingProduct WHERE PartialProductKey IS NOT NULL " +
                "AND ApplicationID = '" + WindowsApplicationId + "' AND LicenseStatus = 1", "LicenseStatus");
            return status == "1";
        }

        /// <summary>
        /// The type whose name the model name spells, ignoring case, spaces and punctuation.
        /// </summary>
        private static DeviceType ParseDeviceType(string model)
        {
            var name = new string((model ?? string.Empty).Where(char.IsLetterOrDigit).ToArray());
            return Enum.GetValues(typeof(DeviceType)).Cast<DeviceType>()
                .FirstOrDefault(t => string.Equals(t.ToString(), name, StringComparison.OrdinalIgnoreCase));
        }

        private static string QueryFirst(string query, string property)
        {
            try
            {
                using (var searcher = new ManagementObjectSearcher(query))
                {
                    return searcher.Get().Cast<ManagementBaseObject>().Select(o => o[property]?.ToString()).FirstOrDefault();
                }
            }
            catch (Exception ex)
            {
                Logger.Error("WMI query {0} failed: {1}", query, ex.Message);
                return null;
            }
        }
    }
}
