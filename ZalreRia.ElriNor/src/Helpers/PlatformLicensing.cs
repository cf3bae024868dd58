/*
 * Sets the eye tracker on or off for the four listed device types. It is enabled only when the
 * configuration set lists "EyeTracking" and disabled otherwise. Any other device type causes no
 * hardware call.
 */
using ZalreRia.HardwareLicensing.DataTypes;
using ZalreRia.RuntimeDeployment.DataTypes;
using ZalreRia.ElriNor.PlatformUtils.GibbonGazeHw;

namespace ZalreRia.ElriNor.Helpers
{
    public class PlatformLicensing
    {
        public PlatformLicensing()
        {
        }

        public void ConfigureLicensedHardware(DeviceType devicetype, ConfigurationSet configurationset)
        {
            switch (devicetype)
            {
                case DeviceType.I12Plus:
                case DeviceType.I13Plus:
                case DeviceType.I15Plus:
                case DeviceType.I16Plus:
                    {
                        var gibbongazeHW = new GibbonGazeHardware();
                        gibbongazeHW.SetEyeTrackerEnabled
                            (configurationset.Configurations.Contains("EyeTracking"));
                    }
                    break;
            }
        }
    }
}
