// Stand-in devices (not product code): the program's start.
using System;
using System.Threading;

namespace DeviceStandIn
{
    static class Program
    {
        /// <summary>
        /// DeviceStandIn.exe family@address[@model]... (lantedor, oem, hik, mxip; addresses 127.0.0.2 and up).
        /// Runs until killed.
        /// </summary>
        static void Main(string[] args)
        {
            using (StandIn standIn = new StandIn(args) { ToggleEvents = true }.Start())
            {
                foreach (StandInDevice device in standIn.Devices)
                {
                    Console.WriteLine("playing {0}", device);
                }
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
