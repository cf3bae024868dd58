/*
 * Passes the first command-line argument, an AUMID, to the native LaunchApp export and prints the
 * returned HRESULT; without an argument it prints usage and waits for a key.
 */
using System;
using System.Runtime.InteropServices;


namespace UwpLauncher
{
    class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine(@"usage: UwpLauncher.exe AUMID");
                Console.ReadKey();
                return;
            }

            // Enum formatting prints the name for listed codes, otherwise the number.
            Console.WriteLine(UwpLauncher.LaunchApp(args[0]));
        }
    }

    public static class UwpLauncher
    {
        [DllImport("LaunchApp.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, EntryPoint = "LaunchApp"), STAThread]
        public static extern HRESULT LaunchApp(string AUMID);

        /// <summary>
        /// A uint base lets high-bit codes like 0x80070057 fit without overflow.
        /// </summary>
        public enum HRESULT : uint
        {
            S_FALSE = 0x0001,
            S_OK = 0x0000,
            E_INVALIDARG = 0x80070057,
            E_OUTOFMEMORY = 0x8007000E
        }
    }
}
