// Example (not product code): does the host video system's part for one driver, and no more.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using Obnenex.SA.ArcsDriver.Common;

namespace ArcsHost
{
    static class Program
    {
        /// <summary>
        /// ArcsHost.exe lantedor|renvotec|calmebex [local interface address] [seconds]:
        /// creates the driver, detects, and for each device found prints its information, streams,
        /// status, and the events it receives for the given time.
        /// </summary>
        static int Main(string[] args)
        {
            // With no driver name the program prints its usage and exits with code 1. Nothing is
            // created in that case.
            if (args.Length < 1)
            {
                Console.WriteLine("usage: ArcsHost.exe lantedor|renvotec|calmebex [local interface address] [seconds]");
                return 1;
            }
            ArcsSettings settings = new ArcsSettings
            {
                Log = new ArcsLogging(),
                LocalInterface = IPAddress.Parse(args.Length > 1 ? args[1] : "127.0.0.1"),
                LocalMask = IPAddress.Parse("255.255.255.0"),
            };
            int seconds = args.Length > 2 ? int.Parse(args[2]) : 10;
            IArcsDriver driver = CreateDriver(args[0], settings);
            driver.Initialize();

            // Devices are keyed by IP address, so a device that answers every scan is kept only
            // once, as its first answer gave it. The lock guards the dictionary because the
            // handler may run on another thread than Main.
            Dictionary<IPAddress, ArcsDeviceBE> found = new Dictionary<IPAddress, ArcsDeviceBE>();
            driver.AutoDetect.DeviceDetected += (sender, e) =>
            {
                lock (found)
                {
                    if (!found.ContainsKey(e.DetectedDevice.IPAddress)) found[e.DetectedDevice.IPAddress] = e.DetectedDevice;
                }
            };
            // Scans repeat every 5 seconds. Waiting min(seconds, 6) covers the first scan and the
            // repeat at 5 seconds when seconds is 6 or more. With "3", detection lasts only 3
            // seconds.
            driver.AutoDetect.StartDetecting(TimeSpan.FromSeconds(5));
            Thread.Sleep(TimeSpan.FromSeconds(Math.Min(seconds, 6)));
            driver.AutoDetect.StopDetecting();

            // The event handler is attached before Subscribe adds any receiver, so events raised
            // right after AddReceiver are printed too.
            driver.Event.EventReceived += (sender, e) => Console.WriteLine("  event {0} {1} from {2} at {3:u}",
                e.SystemEvent.Type, Payload(e.SystemEvent.Value), e.SystemEvent.ProducerID, e.SystemEvent.TimeStamp);
            List<ArcsDeviceBE> devices;
            // The values are copied under the lock, so the loop below works on a fixed list even
            // if a late detection answer still arrives.
            lock (found) devices = found.Values.ToList();
            Console.WriteLine("{0} device(s) detected", devices.Count);
            foreach (ArcsDeviceBE detected in devices)
            {
                // A local copy is needed because a foreach variable cannot be passed by ref. Each
                // call below updates this copy, not the entry in found.
                ArcsDeviceBE device = detected;
                // Credentials are filled first, ahead of the information, stream, connection and
                // status calls that all take this device.
                driver.Information.FillDefaultCredentials(ref device);
                Console.WriteLine("{0}: supported {1}", device.IPAddress, driver.Information.IsSupported(device));
                Console.WriteLine("  information {0}", driver.Information.FillDeviceInformation(ref device));
                Console.WriteLine("  name {0}, brand {1}, model {2}, firmware {3}, serial {4}, MAC {5}, mask {6}, gateway {7}",
                    device.Name, device.Brand, device.Model, device.Firmware, device.SerialNumber, device.MACAddress, device.Subnet, device.Gateway);
                Console.WriteLine("  streams {0}", driver.Information.FillStreams(ref device));
                foreach (ArcsMediaStreamBE stream in device.ProducedStreams)
                {
                    // GetConnectionParams may give null for a stream. The line then prints an
                    // empty URI instead of throwing.
                    ArcsConnectionParamsBE connection = driver.Information.GetConnectionParams(device, stream);
                    Console.WriteLine("    {0} {1} enabled {2}: {3}", stream.MediaType, stream.Name, stream.Enabled,
                        connection == null ? null : connection.ConnectionUri);
                }
                Console.WriteLine("  status {0}", driver.Status.RequestStatus(device));
                Subscribe(driver, device);
            }
            // Events are printed for the chosen number of seconds. Teardown then ends the driver
            // before the exit code 0.
            Thread.Sleep(TimeSpan.FromSeconds(seconds));
            driver.Teardown();
            return 0;
        }

        static IArcsDriver CreateDriver(string name, ArcsSettings settings)
        {
            // The driver name is matched case-insensitively. An unknown name throws
            // ArgumentException, which Main does not catch.
            switch (name.ToLowerInvariant())
            {
                case "lantedor": return new Obnenex.SA.ArcsDriver.Lantedor.ArcsDriver(settings);
                case "renvotec": return new Obnenex.SA.ArcsDriver.RenvoTec.ArcsDriver(settings);
                case "calmebex": return new Obnenex.SA.ArcsDriver.CalmeBex.ArcsDriver(settings);
                default: throw new ArgumentException("unknown driver " + name);
            }
        }

        /// <summary>
        /// Subscribes to the events the driver lists for each video input, and to motion and input
        /// events, and prints their current state.
        /// </summary>
        static void Subscribe(IArcsDriver driver, ArcsDeviceBE device)
        {
            // A driver without events throws NotImplementedException from its event or information
            // calls. Any receivers added before the throw stay in place.
            try
            {
                foreach (ArcsVideoInputBE input in device.VideoInputs)
                {
                    IArcsEventProducer producer = new ArcsEventProducerVideoInput(input, device);
                    // Union adds Motion only when the driver's list lacks it, so no event type is
                    // subscribed twice.
                    List<ArcsEventType> events = driver.Information.GetEventListOfVideoInput(input, device)
                        .Union(new[] { ArcsEventType.Motion }).ToList();
                    driver.Event.AddReceiver(producer, events);
                    Console.WriteLine("  video input {0}: events {1}, motion now {2}", input.Name, string.Join(",", events),
                        Payload(driver.Event.GetCurrentEventState(producer, ArcsEventType.Motion)));
                }
                // Digital inputs are subscribed to Alarm only, and their current Alarm state is
                // printed.
                foreach (ArcsDigitalInput input in device.DigitalInputs)
                {
                    IArcsEventProducer producer = new ArcsEventProducerDigitalInput(input, device);
                    driver.Event.AddReceiver(producer, new List<ArcsEventType> { ArcsEventType.Alarm });
                    Console.WriteLine("  digital input {0}: input now {1}", input.Name,
                        Payload(driver.Event.GetCurrentEventState(producer, ArcsEventType.Alarm)));
                }
            }
            catch (NotImplementedException)
            {
                Console.WriteLine("  the driver has no events");
            }
        }

        /// <summary>
        /// A boolean payload shows its value, a null payload shows "(none)", and any other payload
        /// shows its type name.
        /// </summary>
        static string Payload(ArcsISystemEventPayload payload)
        {
            ArcsBooleanSystemEventPayload flag = payload as ArcsBooleanSystemEventPayload;
            return flag != null ? flag.Value.ToString() : payload == null ? "(none)" : payload.Type.ToString();
        }
    }
}
