using System;

namespace DordaNex
{
    /// <summary>
    /// Daylight saving time settings of a device: whether it is on, its offset and when it starts
    /// and ends.
    /// </summary>
    public class DaylightSavingsTimeInfo
    {
        public bool Enabled { get; set; }

        /// <summary>
        /// Whether the device accepts the start and end dates (else only Enabled).
        /// </summary>
        public bool AdvancedSettingsSupported { get; set; }

        /// <summary>
        /// Whether the device accepts an Offset other than one hour.
        /// </summary>
        public bool SupportsCustomOffset { get; set; }

        public TimeSpan Offset { get; set; }

        public DstChangeDate StartDate { get; set; }

        public DstChangeDate EndDate { get; set; }

        /// <summary>
        /// Constructor: DST off, one hour, from the last Sunday of March to the last Sunday of
        /// October (start and end are never null: the OEM reader fills them field by field).
        /// </summary>
        public DaylightSavingsTimeInfo()
        {
            Offset = TimeSpan.FromHours(1);
            StartDate = new DstChangeDate { Month = 3, Week = DstWeek.Last, Day = DayOfWeek.Sunday, Time = TimeSpan.FromHours(2) };
            EndDate = new DstChangeDate { Month = 10, Week = DstWeek.Last, Day = DayOfWeek.Sunday, Time = TimeSpan.FromHours(3) };
        }
    }

    /// <summary>
    /// The day a daylight saving time period starts or ends: the given weekday of the given week of
    /// a month, at a time of day.
    /// </summary>
    public class DstChangeDate
    {
        /// <summary>
        /// Month, 1 to 12.
        /// </summary>
        public int Month { get; set; }

        public DstWeek Week { get; set; }

        public DayOfWeek Day { get; set; }

        public TimeSpan Time { get; set; }
    }

    /// <summary>
    /// Week of the month of a DST change; the weeks count from 1, the last week is -1.
    /// </summary>
    public enum DstWeek
    {
        First = 1,
        Second = 2,
        Third = 3,
        Fourth = 4,
        Last = -1,
    }
}
