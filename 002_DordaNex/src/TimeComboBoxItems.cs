/*
 * Builds the display items for time-setting combo boxes. Each item wraps one value, and its
 * ToString gives the shown text. The static CreateItems methods list every enum value or each
 * distinct system time-zone offset, while month items are built by the caller from a DateTime. An
 * extension turns NTP update intervals into minutes.
 */
using System.Collections.Generic;
using System.Linq;
using Obnenex.OM.Utility;
using System;

namespace DordaNex {

	public class DstDayComboBoxItem {

		public DayOfWeek Day { get; set; }

		public override string ToString() {
			return Day.ToString();
		}

		public static IEnumerable<DstDayComboBoxItem> CreateItems() {
			return Enum.GetValues(typeof(DayOfWeek)).Cast<DayOfWeek>().Select(day =>
				new DstDayComboBoxItem { Day = day }
			);
		}
	}

	public class DstWeekComboBoxItem {

		public DstWeek Week { get; set; }

		public override string ToString() {
			return Week.ToString();
		}

		public static IEnumerable<DstWeekComboBoxItem> CreateItems() {
			return Enum.GetValues(typeof(DstWeek)).Cast<DstWeek>().Select(week =>
				new DstWeekComboBoxItem { Week = week }
			);
		}
	}

	public class DstMonthComboBoxItem {

		readonly DateTime m_dateTime;

		public DstMonthComboBoxItem(DateTime dateTime) {
			m_dateTime = dateTime;
		}

		public int Month {
			get { return m_dateTime.Month; }
		}

		public override string ToString() {
			// "MMMM" yields the full month name in the current culture, e.g. a March date gives
			// "March".
			return m_dateTime.ToString("MMMM");
		}
	}

	public static class NtpUpdateIntervalExtensions {
		public static int ToMinutes(this NtpUpdateInterval interval) {
			// Any interval value other than HOUR, DAY and WEEK falls through the switch and keeps
			// this 60-minute default.
			var m = 1 * 60;
			switch (interval) {
				case NtpUpdateInterval.HOUR: m = 1 * 60; break;
				case NtpUpdateInterval.DAY: m = 24 * 60; break;
				case NtpUpdateInterval.WEEK: m = 7 * 24 * 60; break;
			}
			return m;
		}
	}

	public class TimeZoneComboBoxItem {

		public TimeSpan GmtOffset { get; set; }

		public override string ToString() {
			return string.Format("GMT{0}", TimeSpanConvert.HoursMinutesToString(GmtOffset, hoursLeadingZero: true, alwaysShowPositive: true));
		}

		public static IEnumerable<TimeZoneComboBoxItem> CreateItems() {
			var result = new List<TimeZoneComboBoxItem>();

			// No real offset equals TimeSpan.MinValue, so the first zone is always added.
			var prev = TimeSpan.MinValue;

			foreach (var zone in TimeZoneInfo.GetSystemTimeZones()) {
				var offset = zone.BaseUtcOffset;

				// Only compares with the immediately preceding zone, so equal offsets collapse
				// into one item only when they are adjacent in the returned order.
				if (offset == prev) continue;
				prev = offset;

				result.Add(new TimeZoneComboBoxItem {
					GmtOffset = offset
				});
			}

			return result;
		}
	}
}
