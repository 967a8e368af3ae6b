/*
 * Finds the next active day of a calendar looked up by its persistent id, as an irregular-days
 * schedule. NearestRelevantDay calls NearestActiveDay, which reads the calendar's state and day
 * schedules through Dependencies, so Dependencies.SetUp must run first. DateTime.MaxValue stands
 * for no active day and turns into a false result. The id is the whole raw data saved and loaded.
 */
using System;


namespace ScheduleLogic
{
	public class DaysFromCalendar : IrregularDays
	{
		public ulong CalendarPersistentId { get; private set; }

		public DaysFromCalendar()
		{ }

		public DaysFromCalendar(ulong persistentId)
		{
			CalendarPersistentId = persistentId;
		}

		/// <summary>
		/// A disabled calendar, or one overridden to inactive, gives no day. If since is today and
		/// the calendar is active now, today's date returns at once; if it is not active, the
		/// search starts one day later, keeping the time of day. The earliest candidate from the
		/// calendar's days wins, and a candidate on the search date ends the loop early.
		/// </summary>
		private DateTime NearestActiveDay(DateTime since)
		{
			if (CalendarDisabled() || CalendarOverriddenToInactive())
				return DateTime.MaxValue;

			if (since.Date == Dependencies.LocalNow().Date)
			{
				if (Dependencies.IsCalendarActive(CalendarPersistentId))
					return since.Date;

				since += ScheduleValue.dayLength;
			}

			var result = DateTime.MaxValue;
			foreach (var day in Dependencies.DaysForCalendar(CalendarPersistentId))
			{
				if (!day.NearestRelevantDay(since, out var candidate))
					continue;

				if (candidate >= result)
					continue;

				if (candidate.Date == since.Date)
					return candidate;

				result = candidate;
			}
			return result;
		}

		private bool CalendarDisabled() => !Dependencies.IsCalendarEnabled(CalendarPersistentId);

		private bool CalendarOverriddenToInactive()
			=> Dependencies.IsCalendarOverridden(CalendarPersistentId) && !Dependencies.IsCalendarActive(CalendarPersistentId);


		#region IrregularDays

		public override bool NearestRelevantDay(DateTime since, out DateTime nearestOccurence)
		{
			nearestOccurence = NearestActiveDay(since);
			return nearestOccurence < DateTime.MaxValue;
		}

		protected override void SetRawData(object rawData)
		{
			CalendarPersistentId = (ulong)rawData;
		}

		protected override object RawData()
		{
			return CalendarPersistentId;
		}

		/// <summary>
		/// Only a boxed ulong passes; null or any other boxed type, even another integer type,
		/// makes the unboxing throw and gives false.
		/// </summary>
		protected override bool ValidateRawData(object rawData)
		{
			try
			{
				var _ = (ulong)rawData;
				return true;
			}
			catch
			{
				return false;
			}
		}

		#endregion


		public delegate ISchedule[] CalendarData();
	}
}
