/*
 * Runs a regular weekly schedule on an EventsTable that covers seven days, with change times
 * counted in seconds from Monday 00:00 local time. Calculate converts the given time to local time
 * and finds its offset in the week. It then asks the table for the current value and the time to
 * the next change, and adds that span to the time as passed in.
 */
using System;


namespace ScheduleLogic
{
	public class WeeklySchedule : ISchedule
	{
		public readonly static TimeSpan LengthOfWeek = new TimeSpan(7, 0, 0, 0);

		public EventsTable Values { get; } = new EventsTable(ScheduleValue.weekLength);

		string ISchedule.Name => "Weekly";
		Byte ISchedule.Priority => ScheduleValue.DefaultPriority;

		/// <summary>
		/// Applies to every day as long as the table holds at least one change.
		/// </summary>
		public bool NearestRelevantDay(DateTime since, out DateTime nearestOccurence)
		{
			nearestOccurence = since.Date;
			return Values.Count > 0;
		}

		bool ISchedule.ApplyRawData(RawIScheduleData compressed) => Values.Set(compressed.eventsTimes, compressed.eventsValues);

		RawIScheduleData ISchedule.ExtractRawData()
		{
			Values.Get(out var eventsTimes, out var eventsValues);
			return new RawIScheduleData(typeof(WeeklySchedule).ToString(), eventsTimes, eventsValues, null, "Regular Week");
		}

		ScheduleValue ISchedule.Calculate(DateTime now)
		{
			// The time within the week is counted in local time, from the local week start.
			var localNow = Dependencies.LocalTime(now);
			var weekStart = StartOfTheWeek(localNow);
			var secondsSinceWeekStart = localNow - weekStart;

			// Elapsed time of one full week or more wraps back into the week.
			if (secondsSinceWeekStart >= ScheduleValue.weekLength)
				secondsSinceWeekStart -= ScheduleValue.weekLength;

			if (!Values.ValuesForTime(secondsSinceWeekStart,
				out var actualValue,
				out var durationOfActualValue,
				out var nextValue))
				return ScheduleValue.Empty;

			// A negative span means the next change lies in the next week. Example: Sunday 23:00
			// is 6 d 23 h into the week; a wrap to the change at second 0 gives −6 d 23 h, and
			// adding one week gives 1 h.
			if (durationOfActualValue < TimeSpan.Zero)
				durationOfActualValue += ScheduleValue.weekLength;
			// The span is added to the time as passed in, not to the local time, so nextChange
			// keeps the caller's time base.
			var nextChangeTime = now + durationOfActualValue;

			return new ScheduleValue(actualValue, nextChangeTime, nextValue);
		}

		/// <summary>
		/// Example: for a Sunday, (7 + 0 − 1) % 7 = 6 days back to Monday; a Monday gives 0. Date
		/// drops the time of day.
		/// </summary>
		public static DateTime StartOfTheWeek(DateTime someTime)
		{
			var days = (7 + ((int)someTime.DayOfWeek - 1)) % 7;
			return someTime.AddDays(-days).Date;
		}
	}
}
