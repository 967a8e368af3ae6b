/*
 * Holds the process-wide hooks that the schedule logic calls to log errors, convert UTC to local
 * time and find calendars by persistent id. SetUp fills all three. Until then the fields are null,
 * and LocalNow and the calendar helpers throw when called.
 */
using System;


namespace ScheduleLogic
{
	public static class Dependencies
	{
		public static void SetUp(ErrorLogger logMechanism,
			LocalTimeConverter timeImplementation,
			FindCalendar howToFindCalendar)
		{
			LogError = logMechanism;
			LocalTime = timeImplementation;
			CalendarLocator = howToFindCalendar;
		}

		#region Provision of dependencies

		public delegate DateTime TimeSource();

		/// <summary>
		/// Reads LocalTime at each call, so it uses whatever SetUp installed later; as a public
		/// field it can be replaced with a fixed clock.
		/// </summary>
		public static TimeSource LocalNow = new TimeSource(() => LocalTime(DateTime.UtcNow));

		public delegate ICalendar FindCalendar(ulong persistentId);

		#endregion


		#region Resources

		/// <summary>
		/// A missing calendar gives an empty array rather than null, so callers can loop without a
		/// check.
		/// </summary>
		internal static ISchedule[] DaysForCalendar(ulong persistentId)
			=> CalendarLocator(persistentId)?.Days() ?? new ISchedule[0];

		/// <summary>
		/// Each helper looks the calendar up again and treats a missing one as false.
		/// </summary>
		internal static bool IsCalendarActive(ulong persistentId)
		{
			var calendar = CalendarLocator(persistentId);
			return calendar != null && calendar.IsActiveNow();
		}

		internal static bool IsCalendarEnabled(ulong persistentId)
		{
			var calendar = CalendarLocator(persistentId);
			return calendar != null && calendar.IsEnabled();
		}

		internal static bool IsCalendarOverridden(ulong persistentId)
		{
			var calendar = CalendarLocator(persistentId);
			return calendar != null && calendar.IsOverridden();
		}

		internal static ErrorLogger LogError = null;

		internal static LocalTimeConverter LocalTime = null;

		internal static FindCalendar CalendarLocator = null;

		#endregion
	}
}
