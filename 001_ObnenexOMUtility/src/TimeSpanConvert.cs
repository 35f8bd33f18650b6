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
        public static string HoursMinutesToString(this TimeSpan timeSpan, bool hoursLeadingZero = true, bool minutesLeadingZero = true)
        {
            // Zero is shown with a plus sign.
            char sign = '+';
            if (timeSpan < TimeSpan.Zero)
            {
                sign = '-';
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
