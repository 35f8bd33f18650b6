using System;

namespace Obnenex.OM.Utility
{
    public static class TimeSpanConvert
    {
        /// <summary>
        /// Returns a string that represents the current <see cref="TimeSpan"/> object.
        /// Hours and minutes are padded with zero's if requested.
        /// Format: (+|-)hh:mm
        /// </summary>
        /// <param name="hoursLeadingZero">Pads the hours with a leading zero: "+02:00" rather than "+2:00".</param>
        /// <param name="minutesLeadingZero">Pads the minutes with a leading zero.</param>
        /// <param name="alwaysShowPositive">Writes '+' before a positive span too; a negative one always gets '-'.</param>
        public static string HoursMinutesToString(this TimeSpan timeSpan, bool hoursLeadingZero = true, bool minutesLeadingZero = true, bool alwaysShowPositive = true)
        {
            // Zero is shown as positive.
            string sign = alwaysShowPositive ? "+" : string.Empty;
            if (timeSpan < TimeSpan.Zero)
            {
                sign = "-";
                // The custom format emits no sign, so it is added separately; TimeSpan.MinValue
                // cannot be negated and throws OverflowException.
                timeSpan = timeSpan.Negate();
            }
            string format;
            if (hoursLeadingZero && minutesLeadingZero)
                format = @"hh\:mm";
            else if (hoursLeadingZero)
                format = @"hh\:m";
            else if (minutesLeadingZero)
                format = @"h\:mm";
            else
                format = @"h\:m";

            // Only the hours component is formatted, so whole days are dropped: 1 day 2 h 30 min
            // gives "+02:30".
            return String.Format("{0}{1}", sign, timeSpan.ToString(format));
        }
    }
}
