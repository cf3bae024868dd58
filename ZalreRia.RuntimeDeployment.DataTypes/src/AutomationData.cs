/*
 * Holds one automated deployment target's settings as plain strings: device type, serial number,
 * product key, credentials, option values such as Autologon and Recoverspace, a test command and
 * an error text; nothing here sets or checks them.
 */
namespace ZalreRia.RuntimeDeployment.DataTypes
{
    public class AutomationData
    {
        public string DeviceType { get; set; }
        public string SerialNumber { get; set; }
        public string ProductKey { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string Recoverspace { get; set; }
        public string TestCommand { get; set; }
        public string Error { get; set; }
        public string Autologon { get; set; }
        public string Virtualhost { get; set; }
    }
}
