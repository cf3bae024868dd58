using System;
using System.Runtime.InteropServices;

namespace ZalreRia.ElriNor.Helpers
{
    /// <summary>
    /// UWP windows can only run if the caller is UWP as well. This class enables starting UWP apps from the normal win32 app.
    /// </summary>
    public static class UwpLauncher
    {
        // From native dll
        public enum HRESULT : long
        {
            S_FALSE = 0x0001,
            S_OK = 0x0000,
            /// <summary>
            /// The value exceeds int range, which is why the enum is backed by long.
            /// </summary>
            E_INVALIDARG = 0x80070057,
            E_OUTOFMEMORY = 0x8007000E,
        }

        private static class NativeMethods
        {
            [STAThread]
            [DllImport("LaunchApp.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
            private static extern HRESULT LaunchApp(string AUMID);
        }
    }
}
