using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Threading;
using DeviceStandIn;
using Obnenex.SA.ArcsDriver.Common;
using Xunit;
using CalmeBexDriver = Obnenex.SA.ArcsDriver.CalmeBex.ArcsDriver;
using RenvoTecDriver = Obnenex.SA.ArcsDriver.RenvoTec.ArcsDriver;

namespace Drivers.Tests
{
    /// <summary>
    /// The BC/FD drivers (007 RenvoTec for BC-2x/FD-2x, 008 CalmeBex with 009's information for
    /// BC-6x/FD-6x) against "oem" stand-in devices. One class: the drivers share the OEM broadcast
    /// ports and one comms handler.
    /// </summary>
    public class OemDriverTests
    {
        const string Bc21 = "oem@127.0.0.3";
        const string Fd62 = "oem@127.0.0.4@FD62";

        static ArcsSettings Settings()
        {
            return new ArcsSettings { Log = new ArcsLogging(), LocalInterface = IPAddress.Parse("127.0.0.1"), LocalMask = IPAddress.Parse("255.255.255.0") };
        }

        /// <summary>The host's detection run: Initialize, start, first device, stop, Teardown.</summary>
        static DeviceDetectedEventArgs Detect(IArcsDriver driver)
        {
            DeviceDetectedEventArgs found = null;
            bool finished = false;
            ManualResetEventSlim detected = new ManualResetEventSlim();
            EventHandler onFinished = (s, e) => finished = true;
            driver.Initialize();
            // found ?? e keeps only the first detection; later detections set the event again,
            // which has no further effect.
            driver.AutoDetect.DeviceDetected += (s, e) => { found = found ?? e; detected.Set(); };
            // The finished handler stays attached through StopDetecting, so DetectingFinished must
            // be raised by then for the final assertion to pass. It is detached before Teardown.
            driver.AutoDetect.DetectingFinished += onFinished;
            driver.AutoDetect.StartDetecting(TimeSpan.FromMinutes(1));
            // The result of this 10-second wait is checked only after the driver is stopped and
            // torn down, so a run that finds no device still shuts the driver down.
            bool any = detected.Wait(10000);
            driver.AutoDetect.StopDetecting();
            driver.AutoDetect.DetectingFinished -= onFinished;
            driver.Teardown();
            Assert.True(any && finished);
            return found;
        }

        /// <summary>Default credentials, IsSupported and device information, as the host does it.</summary>
        static ArcsDeviceBE Fill(IArcsDriver driver, string address, string model)
        {
            // Model is set first because IsSupported matches on model family; the model-family
            // test calls it with a device that holds nothing but a model.
            ArcsDeviceBE device = new ArcsDeviceBE(Guid.NewGuid()) { IPAddress = IPAddress.Parse(address), Model = model };
            driver.Information.FillDefaultCredentials(ref device);
            Assert.True(driver.Information.IsSupported(device));
            Assert.Equal(ArcsErrorCode.None, driver.Information.FillDeviceInformation(ref device));
            return device;
        }

        static List<ArcsVideoStreamBE> Videos(ArcsDeviceBE device)
        {
            // OfType keeps the order of ProducedStreams and leaves out audio streams, so the
            // indices follow the video slots.
            return device.ProducedStreams.OfType<ArcsVideoStreamBE>().ToList();
        }

        [Fact]
        public void D1_RenvoTecDetectsOverTheOemBroadcast()
        {
            using (new StandIn(new[] { Bc21 }).Start())
            {
                DeviceDetectedEventArgs e = Detect(new RenvoTecDriver(Settings()));
                Assert.Equal(ArcsErrorCode.ARCS_Driver_Success, e.DetectionError);
                ArcsDeviceBE device = e.DetectedDevice;
                Assert.Equal(IPAddress.Parse("127.0.0.3"), device.IPAddress);
                // Detection reports the MAC with dashes, while FillDeviceInformation writes it
                // with colons. The serial number is the same twelve hex digits with no separators.
                Assert.Equal("00-1A-2B-00-00-03", device.MACAddress);
                Assert.Equal(new object[] { "BC-21", "Obnenex", "4.40", "001A2B000003", "Obnenex", ArcsDeviceType.DEVICE_TYPE_OEM },
                    new object[] { device.Model, device.Brand, device.Firmware, device.SerialNumber, device.Name, device.DeviceType });
                Assert.Equal(IPAddress.Parse("255.255.255.0"), device.Subnet);
                Assert.Equal(IPAddress.Parse("127.0.0.1"), device.Gateway);
            }
        }

        [Fact]
        public void D2_RenvoTecFillsDeviceInformation()
        {
            using (new StandIn(new[] { Bc21 }).Start())
            {
                ArcsDeviceBE device = Fill(new RenvoTecDriver(Settings()), "127.0.0.3", "BC-21");
                // Fill names the device as model "on" address, whereas detection uses the brand as
                // the name.
                Assert.Equal(new[] { "Admin", "1234", "BC-21 on 127.0.0.3", "Obnenex", "BC-21", "4.40", "00:1A:2B:00:00:03", "001A2B000003" },
                    new[] { device.UserName, device.Password, device.Name, device.Brand, device.Model, device.Firmware, device.MACAddress, device.SerialNumber });
                Assert.Equal(IPAddress.Parse("255.255.255.0"), device.Subnet);
                Assert.Equal(1, device.VideoInputs.Count);
                Assert.Equal(1, device.AudioInputs.Count);
            }
        }

        [Fact]
        public void D2_CalmeBexFillsDeviceInformation()
        {
            using (new StandIn(new[] { Fd62 }).Start())
            {
                ArcsDeviceBE device = Fill(new CalmeBexDriver(Settings()), "127.0.0.4", "FD62");
                Assert.Equal(new[] { "FD62 on 127.0.0.4", "FD62", "00:1A:2B:00:00:04" }, new[] { device.Name, device.Model, device.MACAddress });
            }
        }

        [Fact]
        public void D3_RenvoTecFillsAndUpdatesStreams()
        {
            using (StandIn standIn = new StandIn(new[] { Bc21 }).Start())
            {
                IArcsDriver driver = new RenvoTecDriver(Settings());
                ArcsDeviceBE device = Fill(driver, "127.0.0.3", "BC-21");
                Assert.Equal(ArcsErrorCode.None, driver.Information.FillStreams(ref device));
                List<ArcsVideoStreamBE> videos = Videos(device);
                // Names follow codec, then width X height, then fps; with no path setting, each
                // URI ends in a short codec path.
                Assert.Equal(new[] { "MPEG-4 (640X480 25fps)", "M-JPEG (320X240 25fps)" }, videos.Select(v => v.Name));
                Assert.Equal(new[] { "rtsp://127.0.0.3/mpeg4", "rtsp://127.0.0.3/jpeg" }, videos.Select(v => v.ConnectionParameters.ConnectionUri));
                ArcsAudioStreamBE audio = device.ProducedStreams.OfType<ArcsAudioStreamBE>().Single();
                Assert.Equal(ArcsAudioMediaSubType.ALAW, audio.MediaSubType);
                // This driver's audio stream has no URI of its own and uses the MPEG-4 video
                // stream's URI.
                Assert.Equal("rtsp://127.0.0.3/mpeg4", driver.Information.GetConnectionParams(device, audio).ConnectionUri);

                // The image I0 MaxFPS key sets the first stream's rate, and the update changes
                // 25fps to 12 in both FrameRate and Name.
                standIn.Devices[0]["root.Image.I0.RateControl.MaxFPS"] = "12";
                ArcsMediaStreamBE stream = videos[0];
                Assert.Equal(ArcsErrorCode.None, driver.Information.UpdateStream(device, ref stream));
                Assert.Equal(12m, videos[0].FrameRate);
                Assert.Equal("MPEG-4 (640X480 12fps)", videos[0].Name);
            }
        }

        [Fact]
        public void D3_CalmeBexFillsAndUpdatesStreams()
        {
            using (StandIn standIn = new StandIn(new[] { Fd62 }).Start())
            {
                IArcsDriver driver = new CalmeBexDriver(Settings());
                ArcsDeviceBE device = Fill(driver, "127.0.0.4", "FD62");
                Assert.Equal(ArcsErrorCode.None, driver.Information.FillStreams(ref device));
                List<ArcsVideoStreamBE> videos = Videos(device);
                Assert.Equal(new[] { "M-JPEG (640X480 25fps)", "H.264 (1280X720 25fps)", "H.264 (640X360 25fps)" }, videos.Select(v => v.Name));
                // Both H.264 streams share /h264 while the M-JPEG slot is on; the audio stream
                // here has its own /audio URI.
                Assert.Equal(new[] { "rtsp://127.0.0.4/jpeg", "rtsp://127.0.0.4/h264", "rtsp://127.0.0.4/h264" }, videos.Select(v => v.ConnectionParameters.ConnectionUri));
                ArcsAudioStreamBE audio = device.ProducedStreams.OfType<ArcsAudioStreamBE>().Single();
                Assert.Equal("rtsp://127.0.0.4/audio", driver.Information.GetConnectionParams(device, audio).ConnectionUri);

                standIn.Devices[0]["root.Image.I0.RateControl.MaxFPS"] = "12";
                // On this device the same I0 key changes the second listed stream, the 1280X720
                // H.264 one.
                ArcsMediaStreamBE stream = videos[1];
                Assert.Equal(ArcsErrorCode.None, driver.Information.UpdateStream(device, ref stream));
                Assert.Equal("H.264 (1280X720 12fps)", videos[1].Name);

                // A host whose locale writes a comma as decimal separator.
                CultureInfo culture = Thread.CurrentThread.CurrentCulture;
                // Under de-DE a culture-sensitive parse would not read "12.5" as twelve and a
                // half, so getting 12.5 shows the rate is parsed independently of the thread's
                // culture. The finally block restores the culture for later code on this thread.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                try
                {
                    standIn.Devices[0]["root.Image.I0.RateControl.MaxFPS"] = "12.5";
                    Assert.Equal(ArcsErrorCode.None, driver.Information.UpdateStream(device, ref stream));
                    Assert.Equal(12.5m, videos[1].FrameRate);
                }
                finally
                {
                    Thread.CurrentThread.CurrentCulture = culture;
                }
            }
        }

        [Fact]
        public void IsSupported_MatchesEachDriversModelFamily()
        {
            IArcsInformation renvoTec = new RenvoTecDriver(Settings()).Information;
            IArcsInformation calmeBex = new CalmeBexDriver(Settings()).Information;
            Func<IArcsInformation, string, bool> supports = (information, model) => information.IsSupported(new ArcsDeviceBE(Guid.NewGuid()) { Model = model });
            // Matching ignores case: "fd25x" and "bc64e" pass, while "BC-210" and "BC640" fail,
            // and neither driver accepts the other's models.
            Assert.Equal(new[] { true, true, false, false }, new[] { "BC-21", "fd25x", "BC-210", "FD62" }.Select(m => supports(renvoTec, m)));
            Assert.Equal(new[] { true, true, false, false }, new[] { "FD62", "bc64e", "BC640", "BC-21" }.Select(m => supports(calmeBex, m)));
        }

        [Fact]
        public void Streams_DisabledSlotsAndSecondH264Uri()
        {
            using (StandIn standIn = new StandIn(new[] { Bc21, Fd62 }).Start())
            {
                // The comma list gives one resolution per slot, and "disable" in the second turns
                // that slot off; the stream there is not enabled and is named Disabled.
                standIn.Devices[0]["root.Image.I0.Appearance.Resolution"] = "640x480,disable";
                IArcsDriver renvoTec = new RenvoTecDriver(Settings());
                ArcsDeviceBE bc = Fill(renvoTec, "127.0.0.3", "BC-21");
                // The result of FillStreams is not checked here; only the streams it leaves behind
                // are.
                renvoTec.Information.FillStreams(ref bc);
                ArcsVideoStreamBE disabled = Videos(bc)[1];
                Assert.False(disabled.Enabled);
                Assert.Equal("Disabled", disabled.Name);

                // With the M-JPEG slot off, the H.264 streams are the first two: the second gets "_2".
                standIn.Devices[1]["root.Image.I0.Appearance.Resolution"] = "disable,1280x720,640x360";
                IArcsDriver calmeBex = new CalmeBexDriver(Settings());
                ArcsDeviceBE fd = Fill(calmeBex, "127.0.0.4", "FD62");
                calmeBex.Information.FillStreams(ref fd);
                Assert.Equal(new[] { "rtsp://127.0.0.4/h264", "rtsp://127.0.0.4/h264_2" }, Videos(fd).Select(v => v.ConnectionParameters.ConnectionUri));
            }
        }
    }
}
