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
            Assert.Equal("-05:30", TimeSpanConvert.HoursMinutesToString(new TimeSpan(-5, -30, 0)));
            Assert.Equal("+2:05", TimeSpanConvert.HoursMinutesToString(new TimeSpan(2, 5, 0), false, true));
        }
    }
}
