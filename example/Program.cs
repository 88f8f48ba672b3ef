using System;
using ComputerUsageTracker;

namespace Example
{
    // Plays the usage-tracker program's part: Example APPNAME REGNAME [LICENSEKEY], then one mouse event per input line.
    class Program : IPingForm
    {
        private int pings;

        public void Ping()
        {
            pings++;
            Console.WriteLine("Ping " + pings + " at " + DateTime.Now.ToString("HH:mm:ss"));
        }

        static void Main(string[] args)
        {
            Licensing4dots.Licensing4dots licensing = new Licensing4dots.Licensing4dots();
            // Needs at least two arguments: args[1] is read below in every case, so fewer throw
            // IndexOutOfRangeException.
            Console.WriteLine("License number: " + licensing.GetLicenseNumber(args[0]));
            if (args.Length > 2)
            {
                Console.WriteLine("Activated: " + licensing.GetActivationKey(args[2], args[0], args[1]));
            }
            Console.WriteLine("Activation ends: " + licensing.GetActivationEndDate(args[0], args[1]).ToString("yyyy-MM-dd"));

            // The instance is dropped on purpose: the form handed in last is the one HookCallback
            // pings.
            new PingFunction(new Program());
            while (Console.ReadLine() != null)
            {
                // Sends a mouse-move message (0x0200) with no hook data. The loop ends when
                // standard input closes.
                PingFunction.HookCallback(0, (IntPtr)0x0200, IntPtr.Zero);
            }
        }
    }
}
