using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using DeviceStandIn;
using Obnenex.SA.ArcsDriver.Common;
using Obnenex.SA.ArcsDriver.HTTP;
using Obnenex.SA.ArcsDriver.Lantedor;
using Xunit;

namespace Drivers.Tests
{
    /// <summary>
    /// The Lantedor driver through IArcsDriver against a stand-in lantedor camera at 127.0.0.2.
    /// </summary>
    [Collection("DeviceStandIn")]
    public class LantedorDriverTests
    {
        static readonly IPAddress Camera = IPAddress.Parse("127.0.0.2");

        static IArcsDriver NewDriver()
        {
            IArcsDriver driver = new Obnenex.SA.ArcsDriver.Lantedor.ArcsDriver(
                new ArcsSettings { Log = new ArcsLogging(), LocalInterface = IPAddress.Loopback, LocalMask = IPAddress.Parse("255.255.255.0") });
            driver.Initialize();
            return driver;
        }

        /// <summary>
        /// Fills default credentials first and then the device information, the same order D2
        /// checks step by step; the assertion fails the test here if the read is not OK, so callers
        /// always receive a filled device.
        /// </summary>
        static ArcsDeviceBE FilledDevice(IArcsDriver driver, IPAddress address)
        {
            ArcsDeviceBE device = new ArcsDeviceBE(Guid.NewGuid()) { IPAddress = address };
            driver.Information.FillDefaultCredentials(ref device);
            Assert.Equal(ArcsErrorCode.OK, driver.Information.FillDeviceInformation(ref device));
            return device;
        }

        [Fact]
        public void D1_DetectsTheCameraOverUPnP()
        {
            StandIn standIn = new StandIn(new[] { "lantedor@127.0.0.2" });
            // A manufacturer name that holds an allowed brand, as devices announce it.
            standIn.Devices[0]["General.Brand.CompanyName"] = "Obnenex Security";
            using (standIn.Start())
            {
                IArcsDriver driver = NewDriver();
                // A BlockingCollection lets the test wait, with a timeout instead of a hang, for a
                // detection raised on whatever thread the driver uses.
                BlockingCollection<DeviceDetectedEventArgs> detected = new BlockingCollection<DeviceDetectedEventArgs>();
                driver.AutoDetect.DeviceDetected += (s, e) => detected.Add(e);
                // The 60-second detection window outlasts the 10-second wait below, so the wait
                // bounds the test; TryTake keeps only the first device reported.
                driver.AutoDetect.StartDetecting(TimeSpan.FromSeconds(60));
                DeviceDetectedEventArgs found;
                Assert.True(detected.TryTake(out found, 10000));
                driver.AutoDetect.StopDetecting();
                driver.Teardown();

                // Model, serial number and device type all come from detection alone;
                // FillDeviceInformation is never called in this test.
                Assert.Equal(ArcsErrorCode.Ok, found.DetectionError);
                Assert.Equal(Camera, found.DetectedDevice.IPAddress);
                Assert.Equal("SC56", found.DetectedDevice.Model);
                Assert.Equal("SN5600002", found.DetectedDevice.SerialNumber);
                Assert.Equal(ArcsDeviceType.ArcsCam, found.DetectedDevice.DeviceType);
            }
        }

        [Fact]
        public void D2_FillsCredentialsSupportAndDeviceInformation()
        {
            using (new StandIn(new[] { "lantedor@127.0.0.2" }).Start())
            {
                IArcsDriver driver = NewDriver();
                ArcsDeviceBE device = new ArcsDeviceBE(Guid.NewGuid()) { IPAddress = Camera };
                // The default credentials are set before IsSupported and the information read, and
                // both of these run with them.
                driver.Information.FillDefaultCredentials(ref device);
                Assert.Equal("Admin", device.UserName);
                Assert.Equal("1234", device.Password);
                Assert.True(driver.Information.IsSupported(device));

                Assert.Equal(ArcsErrorCode.OK, driver.Information.FillDeviceInformation(ref device));
                driver.Teardown();

                Assert.Equal("Lantedor 127.0.0.2", device.Name);
                Assert.Equal("Obnenex", device.Brand);
                Assert.Equal("SC56", device.Model);
                Assert.Equal("5.6.1", device.Firmware);
                Assert.Equal("SN5600002", device.SerialNumber);
                Assert.Equal("00:11:22:33:44:02", device.MACAddress);
                Assert.Equal(IPAddress.Parse("255.255.255.0"), device.Subnet);
                Assert.Equal(IPAddress.Parse("127.0.0.1"), device.Gateway);
                Assert.False(device.IsPTZSupported);
                Assert.Equal(1, device.VideoInputs.Single().PhysicalInput);
                // Digital inputs are numbered from 1, so the device's two input pins come out as
                // indices 1 and 2.
                Assert.Equal(new[] { 1, 2 }, device.DigitalInputs.Select(d => d.InputIndex));
            }
        }

        [Fact]
        public void D3_FillsAndUpdatesStreamsWithRtspUris()
        {
            using (StandIn standIn = new StandIn(new[] { "lantedor@127.0.0.2" }).Start())
            {
                IArcsDriver driver = NewDriver();
                ArcsDeviceBE device = FilledDevice(driver, Camera);
                Assert.Equal(ArcsErrorCode.OK, driver.Information.FillStreams(ref device));

                List<ArcsVideoStreamBE> streams = device.VideoInputs.Single().VideoStreams;
                Assert.Equal(new[] { "H.264 (1920X1080 25fps)", "H.264 (640X360 15fps)" }, streams.Take(2).Select(s => s.Name));
                Assert.Equal(new[] { "rtsp://127.0.0.2/VideoInput/1/h264/1", "rtsp://127.0.0.2/VideoInput/1/h264/2", "rtsp://127.0.0.2/VideoInput/1/mjpeg/1" },
                    streams.Select(s => s.ConnectionParameters.ConnectionUri));
                // ProducedStreams counts three streams, the same number as the URIs listed above.
                Assert.Equal(3, device.ProducedStreams.Count);

                // The device's settings change: the update reads them, the URI takes the RTSP port.
                standIn.Devices[0]["VideoInput.1.h264.1.FrameRate"] = "30";
                standIn.Devices[0]["VideoInput.1.h264.1.Resolution"] = "1280x720";
                standIn.Devices[0]["VideoInput.1.h264.1.Rtsp.Port"] = "8554";
                // first refers to the same object as streams[0]. The assertions read streams[0],
                // so they hold only if UpdateStream changes that object in place rather than
                // handing a new one back through the ref.
                ArcsMediaStreamBE first = streams[0];
                Assert.Equal(ArcsErrorCode.OK, driver.Information.UpdateStream(device, ref first));
                driver.Teardown();

                Assert.Equal(30m, streams[0].FrameRate);
                Assert.Equal("1280x720", streams[0].Resolution);
                Assert.Equal("rtsp://127.0.0.2:8554/VideoInput/1/h264/1", driver.Information.GetConnectionParams(device, streams[0]).ConnectionUri);
            }
        }

        [Fact]
        public void D4_ReceivesMotionAndInputEventsAsTheyHappen()
        {
            using (StandIn standIn = new StandIn(new[] { "lantedor@127.0.0.2" }).Start())
            {
                IArcsDriver driver = NewDriver();
                ArcsDeviceBE device = FilledDevice(driver, Camera);
                ArcsVideoInputBE camera = device.VideoInputs.Single();
                // The device type itself offers no events, and the video input lists only
                // CameraTampering, while the receivers below are added for Motion and Alarm.
                Assert.Empty(driver.Information.GetEventListByDeviceType(device));
                Assert.Equal(ArcsEventType.CameraTampering, driver.Information.GetEventListOfVideoInput(camera, device).Single());

                BlockingCollection<ArcsSystemEventBE> events = new BlockingCollection<ArcsSystemEventBE>();
                // The handler may run on a driver thread, so events go into a BlockingCollection
                // and Take waits for each one.
                driver.Event.EventReceived += (s, e) => events.Add(e.SystemEvent);
                IArcsEventProducer motion = new ArcsEventProducerVideoInput(camera, device);
                // DigitalInputs[1] is the pin with index 2, which is why the test changes
                // InputPin.2 below.
                IArcsEventProducer pin = new ArcsEventProducerDigitalInput(device.DigitalInputs[1], device);
                driver.Event.AddReceiver(motion, new List<ArcsEventType> { ArcsEventType.Motion });
                // Each receiver subscribes one type: the motion receiver's events come back as
                // VideoMotion and the pin's Alarm as ContactClose, as asserted below.
                driver.Event.AddReceiver(pin, new List<ArcsEventType> { ArcsEventType.Alarm });

                // Each stream starts with the current state.
                List<ArcsSystemEventBE> initial = new List<ArcsSystemEventBE> { Take(events), Take(events) };
                // The two initial events may arrive in either order, so each one is picked out by
                // producer ID rather than by position.
                Assert.False(((ArcsBooleanSystemEventPayload)initial.Single(e => e.ProducerID == motion.ID).Value).Value);
                Assert.False(((ArcsBooleanSystemEventPayload)initial.Single(e => e.ProducerID == pin.ID).Value).Value);

                standIn.Devices[0]["VideoInput.1.Motion.State"] = "on";
                ArcsSystemEventBE moved = Take(events);
                Assert.Equal(ArcsEventType.VideoMotion, moved.Type);
                Assert.Equal(ArcsEventProducerType.VideoInput, moved.ProducerType);
                Assert.True(((ArcsBooleanSystemEventPayload)moved.Value).Value);

                // A pin's "open" state is reported as true, just as motion "on" is.
                standIn.Devices[0]["InputPin.2.State"] = "open";
                ArcsSystemEventBE opened = Take(events);
                Assert.Equal(ArcsEventType.ContactClose, opened.Type);
                Assert.Equal(pin.ID, opened.ProducerID);
                Assert.True(((ArcsBooleanSystemEventPayload)opened.Value).Value);

                // After the two changes, both receivers' current state reads true, matching the
                // last events delivered.
                Assert.True(((ArcsBooleanSystemEventPayload)driver.Event.GetCurrentEventState(motion, ArcsEventType.Motion)).Value);
                Assert.True(((ArcsBooleanSystemEventPayload)driver.Event.GetCurrentEventState(pin, ArcsEventType.Alarm)).Value);

                // Each receiver is removed once, matching its single add, before Teardown.
                driver.Event.RemoveReceiver(motion);
                driver.Event.RemoveReceiver(pin);
                driver.Teardown();
            }
        }

        /// <summary>
        /// Waits up to 5 seconds for the next event and fails the test, rather than returning null,
        /// when none arrives.
        /// </summary>
        static ArcsSystemEventBE Take(BlockingCollection<ArcsSystemEventBE> events)
        {
            ArcsSystemEventBE systemEvent;
            Assert.True(events.TryTake(out systemEvent, 5000));
            return systemEvent;
        }

        [Fact]
        public void D5_StatusIsOnline()
        {
            using (new StandIn(new[] { "lantedor@127.0.0.2" }).Start())
            {
                IArcsDriver driver = NewDriver();
                // Status needs only an address: this device has no credentials and no filled
                // information.
                Assert.Equal(ArcsDeviceStatus.ONLINE, driver.Status.RequestStatus(new ArcsDeviceBE(Guid.NewGuid()) { IPAddress = Camera }));
                driver.Teardown();
            }
        }

        [Fact]
        public void IsSupported_AcceptsAnAnswerOrAChallengeButNotANoneLantedorAddress()
        {
            using (new StandIn(new[] { "lantedor@127.0.0.2" }).Start())
            {
                IArcsDriver driver = NewDriver();
                Assert.True(driver.Information.IsSupported(new ArcsDeviceBE(Guid.NewGuid()) { IPAddress = Camera, UserName = "Admin", Password = "wrong" }));
                Assert.False(driver.Information.IsSupported(new ArcsDeviceBE(Guid.NewGuid()) { IPAddress = IPAddress.Parse("127.0.0.3"), UserName = "Admin", Password = "1234" }));
                driver.Teardown();
            }
        }

        [Fact]
        public void Streams_WithoutFrameRateAreDisabledAndAPathOverrideMakesTheUri()
        {
            using (StandIn standIn = new StandIn(new[] { "lantedor@127.0.0.2" }).Start())
            {
                StandInDevice camera = standIn.Devices[0];
                // The parameter is removed outright, not emptied, and this makes the second H.264
                // stream disabled.
                camera.Params.TryRemove("VideoInput.1.h264.2.FrameRate", out _);
                camera["VideoInput.1.mjpeg.1.Rtsp.Port"] = "8554";
                camera["VideoInput.1.mjpeg.1.Rtsp.IpAddress"] = "127.0.0.9";
                camera["VideoInput.1.mjpeg.1.Rtsp.AbsolutePath"] = "live/mjpeg";
                IArcsDriver driver = NewDriver();
                ArcsDeviceBE device = FilledDevice(driver, Camera);
                Assert.Equal(ArcsErrorCode.OK, driver.Information.FillStreams(ref device));
                driver.Teardown();

                List<ArcsVideoStreamBE> streams = device.VideoInputs.Single().VideoStreams;
                // The disabled stream keeps its slot and is named "Disabled", so the M-JPEG stream
                // is still at index 2.
                Assert.False(streams[1].Enabled);
                Assert.Equal("Disabled", streams[1].Name);
                Assert.Equal("rtsp://127.0.0.9:8554/live/mjpeg", streams[2].ConnectionParameters.ConnectionUri);
            }
        }

        /// <summary>Hands the driver's event part the texts a device's event stream carries.</summary>
        class EventSource : IEventListenerManager
        {
            /// <summary>
            /// Raise invokes these handlers directly, so raising with none attached throws
            /// NullReferenceException; the test raises only after ArcsEvent.Initialize.
            /// </summary>
            public event EventHandler<HTTPEventEventArgs> HttpEventReceived;
            public void Raise(string text, Guid producer) { HttpEventReceived(this, new HTTPEventEventArgs(text, producer)); }
            /// <summary>
            /// Subscribing does nothing and no current state is kept: events reach ArcsEvent only
            /// through Raise.
            /// </summary>
            public void SubscribeEvent(IArcsEventProducer producer, ArcsEventType eventType) { }
            public void UnSubscribeEvent(Guid producerId, ArcsEventType eventType) { }
            public void UnSubscribeAllEvents(Guid producerId) { }
            public string GetCurrentEventState(IArcsEventProducer eventProducer, ArcsEventType eventType) { return null; }
        }

        [Fact]
        public void Events_OnOffAndOpenCloseAreParsedOtherStatesDropped()
        {
            ArcsEvent arcsEvent = new ArcsEvent(new ArcsSettings { Log = new ArcsLogging() });
            EventSource source = new EventSource();
            // The seam is set before Initialize, so ArcsEvent takes its texts from this source
            // rather than from its own listener manager.
            arcsEvent.EventListenerManagerSeam = source;
            arcsEvent.Initialize();
            List<ArcsSystemEventBE> events = new List<ArcsSystemEventBE>();
            arcsEvent.EventReceived += (s, e) => events.Add(e.SystemEvent);
            Guid producer = Guid.NewGuid();
            // Six texts give four events. "ON" in capitals and an input pin's "on" produce none,
            // so a state is matched exactly and only against its own element.
            foreach (string child in new[] { "<MotionEvent State=\"on\"/>", "<MotionEvent State=\"off\"/>", "<InputPin State=\"open\"/>",
                                             "<InputPin State=\"close\"/>", "<MotionEvent State=\"ON\"/>", "<InputPin State=\"on\"/>" })
            {
                // Each text is a whole HTTP response: a status line and a blank line come before
                // the XML. The Timestamp attribute becomes the event's TimeStamp.
                source.Raise("HTTP/1.1 200 OK\r\n\r\n<UnitEvents Timestamp=\"2024-05-01T10:00:07Z\">" + child + "</UnitEvents>", producer);
            }

            Assert.Equal<ArcsEventType>(new List<ArcsEventType> { ArcsEventType.VideoMotion, ArcsEventType.VideoMotion, ArcsEventType.ContactClose, ArcsEventType.ContactClose },
                events.Select(e => e.Type));
            Assert.Equal(new[] { true, false, true, false }, events.Select(e => ((ArcsBooleanSystemEventPayload)e.Value).Value));
            // TimeStamp is compared in UTC, so the check holds in any local time zone.
            Assert.Equal(new DateTime(2024, 5, 1, 10, 0, 7, DateTimeKind.Utc), events[0].TimeStamp.ToUniversalTime());
            Assert.All(events, e => Assert.Equal(producer, e.ProducerID));
        }

        /// <summary>A producer of none of Common's three producer classes.</summary>
        class OtherProducer : IArcsEventProducer
        {
            public Guid ID { get; set; }
            /// <summary>
            /// The producer has an ID but no device.
            /// </summary>
            public ArcsDeviceBE Device { get { return null; } }
        }

        [Fact]
        public void Receivers_AProducerOfAnotherClassIsCountedAcrossAddsAndRemoves()
        {
            ArcsEvent arcsEvent = new ArcsEvent(new ArcsSettings { Log = new ArcsLogging() });
            arcsEvent.EventListenerManagerSeam = new EventSource();
            IArcsEventProducer producer = new OtherProducer { ID = Guid.NewGuid() };
            List<ArcsEventType> events = new List<ArcsEventType> { ArcsEventType.Motion };
            // Two adds of one producer take two removes, and a third remove finds no entry and
            // throws KeyNotFoundException, so adds are counted rather than merged.
            arcsEvent.AddReceiver(producer, events);
            arcsEvent.AddReceiver(producer, events);
            arcsEvent.RemoveReceiver(producer);
            arcsEvent.RemoveReceiver(producer);
            Assert.Throws<KeyNotFoundException>(() => arcsEvent.RemoveReceiver(producer));
        }
    }
}
