using System;
using NLog;

namespace ZalreRia.ElriNor.PlatformUtils.GibbonGazeHw
{
    /// <summary>
    /// The board controls of the GibbonGaze devices, through the board's SUSI library.
    /// </summary>
    public class GibbonGazeHardware
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The board component that powers the eye tracker.
        /// </summary>
        private const uint EyeTrackerComponentId = 0;

        public void SetEyeTrackerEnabled(bool enabled)
        {
            try
            {
                SusiWrapper.SusiLibInitialize();
                var status = SusiWrapper.SusiComponentSetCtrl(EyeTrackerComponentId, enabled ? 1u : 0u);
                SusiWrapper.SusiLibUninitialize();
                Logger.Info("Eye tracker {0}: status {1}", enabled ? "enabled" : "disabled", status);
            }
            catch (Exception ex)
            {
                Logger.Error("Error setting the eye tracker: " + ex.Message);
            }
        }
    }
}
