/*
 * Checks how TimeSpanConvert formats a signed hours-and-minutes offset under its optional flags.
 */
using System;
using Obnenex.OM.Utility;
using Xunit;

namespace Libraries.Tests
{
    public class TimeSpanConvertTests
    {
        [Fact]
        public void FormatsHoursAndMinutesWithSign()
        {
            // By default, hours get a leading zero and a negative span shows its minus sign.
            Assert.Equal("-05:30", TimeSpanConvert.HoursMinutesToString(new TimeSpan(-5, -30, 0)));
            // The time zone combo box (GMT+01:00) and the device's GMT form (GMT+2:05).
            Assert.Equal("+01:00", TimeSpanConvert.HoursMinutesToString(new TimeSpan(1, 0, 0), hoursLeadingZero: true, alwaysShowPositive: true));
            Assert.Equal("+2:05", TimeSpanConvert.HoursMinutesToString(new TimeSpan(2, 5, 0), false, true));
            // With the fourth argument false, the plus sign is left out even though the third is
            // true.
            Assert.Equal("2:05", TimeSpanConvert.HoursMinutesToString(new TimeSpan(2, 5, 0), false, true, false));
        }
    }
}
