using System;
using System.Runtime.InteropServices;
using RGiesecke.DllExport;

namespace ComputerUsageTracker
{
    public class PingFunction
    {
        /// <summary>
        /// The form passed to the most recent constructor is the one every hook callback pings.
        /// </summary>
        private static IPingForm frmMain;

        public PingFunction(IPingForm _frmMain)
        {
            frmMain = _frmMain;
        }

        public static void Ping()
        {
            frmMain.Ping();
        }

        public delegate IntPtr LowLevelMouseProc(int nCode, IntPtr wParam, IntPtr lParam);
        public static IntPtr HookID = IntPtr.Zero;

        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern IntPtr CallNextHookEx(IntPtr hhk, int nCode,
            IntPtr wParam, IntPtr lParam);

        [DllExport("Test2", CallingConvention = CallingConvention.Cdecl)]
        public static IntPtr HookCallback(int nCode, IntPtr wParam, IntPtr lParam)
        {
            // A PingFunction must be constructed first, or frmMain is still null.
            Ping();
            
            // Forwarding lets later hooks in the chain still receive the event.
            return CallNextHookEx(HookID, nCode, wParam, lParam);
        }

        public static void Test()
        {
            
        }
    }

    public interface IPingForm
    {
        void Ping();
    }
}
