/*
 * Declares the native entry points of Susi4.dll for board, component, LED, touchpad-button and
 * SMBus access. Each function returns a UInt32 status code, and values are read back through ref
 * parameters. Get and set calls come in pairs that share an id argument.
 */
using System;
using System.Text;

namespace ZalreRia.ElriNor.PlatformUtils.GibbonGazeHw
{
    public static class SusiWrapper
    {
        /// <summary>
        /// One constant keeps every import bound to the same library, which the runtime loads on
        /// the first call.
        /// </summary>
        private const string DllName = "Susi4.dll";

        [System.Runtime.InteropServices.DllImport(DllName)]
        public static extern UInt32 SusiLibInitialize();

        [System.Runtime.InteropServices.DllImport(DllName)]
        public static extern UInt32 SusiLibUninitialize();

        /// <summary>
        /// The getter writes the current value into the caller's ref variable, and the setter
        /// passes the new value by value.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(DllName)]
        public static extern UInt32 SusiComponentGetCtrl(UInt32 id, ref UInt32 ctrl);
        [System.Runtime.InteropServices.DllImport(DllName)]
        public static extern UInt32 SusiComponentSetCtrl(UInt32 id, UInt32 ctrl);

        [System.Runtime.InteropServices.DllImport(DllName)]
        public static extern UInt32 SusiLedGetIntensity(UInt32 id, ref UInt32 intensity);
        [System.Runtime.InteropServices.DllImport(DllName)]
        public static extern UInt32 SusiLedSetIntensity(UInt32 id, UInt32 intensity);

        /// <summary>
        /// Buttons are addressed by the touchpad id and then the button id.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(DllName)]
        public static extern UInt32 SusiTouchpadBtnGetCtrl(UInt32 touchpadId, UInt32 buttonId, ref UInt32 ctrl);
        [System.Runtime.InteropServices.DllImport(DllName)]
        public static extern UInt32 SusiTouchpadBtnSetCtrl(UInt32 touchpadId, UInt32 buttonId, UInt32 ctrl);

        [System.Runtime.InteropServices.DllImport(DllName)]
        public static extern UInt32 SusiBoardGetValue(UInt32 id, ref UInt32 value);

        /// <summary>
        /// The A entry point writes 8-bit characters, so the StringBuilder is marshalled as ANSI;
        /// bufLen is in and out.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(DllName,CharSet=System.Runtime.InteropServices.CharSet.Ansi)]
        public static extern UInt32 SusiBoardGetStringA(UInt32 id, StringBuilder value, ref UInt32 bufLen);

        /// <summary>
        /// The 16-bit result goes into the ref ushort, and addr and cmd are passed as single bytes.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(DllName)]
        public static extern UInt32 SusiSMBReadWord(uint id, byte addr, byte cmd, ref ushort value);
    }
}
