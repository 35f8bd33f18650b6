using System;

namespace DordaNex
{
    /// <summary>
    /// Combo box entry showing the abbreviated name of a month.
    /// </summary>
    public class MonthComboBoxItem
    {
        private readonly DateTime m_dateTime;

        public MonthComboBoxItem(DateTime dateTime)
        {
            m_dateTime = dateTime;
        }

        /// <summary>
        /// Month number of the entry.
        /// </summary>
        public int Month
        {
            get { return m_dateTime.Month; }
        }

        public override string ToString()
        {
            // "MMM" gives the abbreviated month name in the current culture; only the month of the
            // stored date matters.
            return m_dateTime.ToString("MMM");
        }
    }

    /// <summary>
    /// Combo box entry showing the day of a month.
    /// </summary>
    public class DayComboBoxItem
    {
        private readonly DateTime m_dateTime;

        public DayComboBoxItem(DateTime dateTime)
        {
            m_dateTime = dateTime;
        }

        /// <summary>
        /// Day number of the entry.
        /// </summary>
        public int Day
        {
            get { return m_dateTime.Day; }
        }

        public override string ToString()
        {
            // Shows the day without padding, e.g. 5 rather than 05.
            return string.Format("{0}", Day);
        }
    }

    /// <summary>
    /// Units of the NTP update interval.
    /// </summary>
    public enum NtpUpdateInterval
    {
        /// <summary>
        /// Marks an interval with no valid unit; the valid units start at 0.
        /// </summary>
        INVALID = -1,
        HOUR = 0,
        DAY = 1,
        WEEK = 2,
    }
}
