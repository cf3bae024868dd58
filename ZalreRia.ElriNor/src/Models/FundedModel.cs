using System;
using System.IO.Ports;
using System.Linq;
using System.ServiceProcess;
using Microsoft.Win32;
using NLog;
using ZalreRia.HardwareLicensing.DataTypes;

namespace ZalreRia.ElriNor.Models
{
    /// <summary>
    /// Funded devices: their lock software ("ITL"), a Windows service, and the Emp devices'
    /// eye-tracker IR port.
    /// </summary>
    public class FundedModel
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private const string ItlServiceName = "ITL";
        private string serialNumber;

        public void Init(string serialNumber)
        {
            this.serialNumber = serialNumber;
        }

        public bool ItlIsInstalled()
        {
            return ItlService() != null;
        }

        /// <summary>
        /// Releases the lock by stopping the lock service.
        /// </summary>
        public void DisableLock()
        {
            using (var service = ItlService())
            {
                if (service != null && service.Status != ServiceControllerStatus.Stopped)
                {
                    Logger.Info("Releasing the ITL lock of {0}", serialNumber);
                    service.Stop();
                }
            }
        }

        /// <summary>
        /// True while the lock service is still changing state.
        /// </summary>
        public bool ItlTasksPending
        {
            get
            {
                using (var service = ItlService())
                {
                    return service != null && service.Status != ServiceControllerStatus.Running
                        && service.Status != ServiceControllerStatus.Stopped && service.Status != ServiceControllerStatus.Paused;
                }
            }
        }

        /// <summary>
        /// Points the eye tracker at its serial port, with IR as licensed; false when no port is there.
        /// </summary>
        public bool SetIrComPort(DeviceType deviceType, bool ir)
        {
            var port = SerialPort.GetPortNames().OrderBy(p => p).FirstOrDefault();
            if (port == null)
            {
                Logger.Warn("No eye tracker port found on {0}", deviceType);
                return false;
            }
            using (var key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\ZalreRia\EyeTracker"))
            {
                key.SetValue("IrComPort", port);
                key.SetValue("IrEnabled", ir ? 1 : 0, RegistryValueKind.DWord);
            }
            return true;
        }

        private static ServiceController ItlService()
        {
            try
            {
                return ServiceController.GetServices().FirstOrDefault(s => s.ServiceName == ItlServiceName);
            }
            catch (Exception ex)
            {
                Logger.Error("Error listing services: " + ex.Message);
                return null;
            }
        }
    }
}
