/*
 * Tests reach members of the program that are not public through reflection. The culture test sets
 * the Locale setting, runs the program's static culture method by name, and reads the result from
 * the thread's UI culture and the resources' culture. The AutoDetect tests call its address filter
 * and serial trimming by name, and fill its private target list directly.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Reflection;
using System.Threading;
using Xunit;

namespace DordaNex.Tests
{
    /// <summary>
    /// P1 without a window: the culture from the Locale setting. (The edition is chosen from the
    /// entry assembly's path, which a test host does not have.)
    /// </summary>
    public class ProgramTests
    {
        [Fact]
        public void CultureComesFromTheLocaleSetting()
        {
            // The type is looked up by name in the assembly that holds DeviceListData; a wrong
            // name gives null here.
            Type program = typeof(DeviceListData).Assembly.GetType("DordaNex.Program");
            CultureInfo before = Thread.CurrentThread.CurrentCulture;
            // Set before the call, since the method reads it.
            Properties.Settings.Default.Locale = "de-DE";
            try
            {
                // A null target and no arguments: a static, parameterless method.
                program.GetMethod("SetCurrentCulture", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
                Assert.Equal("de-DE", Thread.CurrentThread.CurrentUICulture.Name);
                Assert.Equal("de-DE", Properties.Resources.Culture.Name);
            }
            finally
            {
                // Settings and cultures are put back so later tests do not run under de-DE.
                Properties.Settings.Default.Locale = "";
                Properties.Resources.Culture = null;
                Thread.CurrentThread.CurrentCulture = before;
                Thread.CurrentThread.CurrentUICulture = before;
            }
        }
    }

    /// <summary>
    /// The rules AutoDetect applies to every report: the target-list filter and the serial number
    /// trailer.
    /// </summary>
    public class AutoDetectTests
    {
        static object Call(object target, string method, params object[] args)
        {
            // The flags cover static and instance members, so one helper serves both; static calls
            // pass a null target.
            return typeof(AutoDetect).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance).Invoke(target, args);
        }

        [Fact]
        public void TargetListFiltersReports()
        {
            AutoDetect autoDetect = new AutoDetect();
            // With no target list set, this address passes the filter.
            Assert.True((bool)Call(autoDetect, "FilterOnIp", IPAddress.Parse("127.0.0.3")));
            typeof(AutoDetect).GetField("m_targetDevices", BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(autoDetect, new List<IPAddress> { IPAddress.Parse("127.0.0.4") });
            Assert.False((bool)Call(autoDetect, "FilterOnIp", IPAddress.Parse("127.0.0.3")));
            Assert.True((bool)Call(autoDetect, "FilterOnIp", IPAddress.Parse("127.0.0.4")));
        }

        [Fact]
        public void SerialTrailerIsCutFromTheLastDashZero()
        {
            // Both "-0" and "-0001" are cut, leaving "AB12"; a "-0" at the start, as in "-0AB",
            // leaves the serial unchanged.
            Assert.Equal("AB12", Call(null, "RemoveTrailerInSerialNumber", "AB12-0"));
            Assert.Equal("AB12", Call(null, "RemoveTrailerInSerialNumber", "AB12-0001"));
            Assert.Equal("-0AB", Call(null, "RemoveTrailerInSerialNumber", "-0AB"));
        }
    }
}
