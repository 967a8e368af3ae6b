/*
 * Holds change times, in seconds from the start of a period, with the value that begins at each,
 * and answers which value holds at a given time, how long until it changes and what comes next.
 * Set sorts the incoming pairs and swaps both arrays under the lock, and ValuesForTime and Get
 * read under the same lock, so both see arrays from one Set call. Before the first change the
 * value is NaN unless a change sits at second zero.
 */
using System;

namespace ScheduleLogic
{
	public class EventsTable
	{
		public readonly TimeSpan coveredPeriod;
		/// <summary>
		/// Negative sentinels that IndexOfNearestChange returns in place of an index: the next
		/// change is at the start of the next period, there is no change at all, or no result was
		/// found.
		/// </summary>
		private const int DefaultValueAtStart = -1;
		private const int NoNextValue = -2; // value won't change at the end of period (shedule period: day, week etc.)
		private const int Error = -3;

		internal int Count => changeTimes.Length;
		internal bool IsEmpty => Count <= 0;

		public EventsTable(TimeSpan forPeriod)
		{
			coveredPeriod = forPeriod;
		}

		public bool ValuesForTime(TimeSpan timeInPeriod, out double actualValue, out TimeSpan toNextChange, out double nextValue)
		{
			// A DefaultValueAtStart index means the next change is at second zero.
			TimeSpan TimeOfNextChange(int indexOfNextChange) => indexOfNextChange == DefaultValueAtStart
				? TimeSpan.Zero
				: new TimeSpan(0, 0, (int)changeTimes[indexOfNextChange]);

			lock (access)
			{
				if (Count == 0)
				{
					actualValue = nextValue = double.NaN;
					toNextChange = new TimeSpan();
					return false;
				}

				// The extra second makes the >= searches treat a change at exactly this second as
				// already passed. Example: at 3600 s, with a change at 3600, secondsSinceStart is
				// 3601, so that change is current and the search moves on to the next one.
				var secondsSinceStart = (uint)timeInPeriod.TotalSeconds + 1;

				const int secondInDay = 1;

				actualValue = ActualValue(IndexOfActualValue(secondsSinceStart));

				var indexOfNextChange = IndexOfNearestChange(secondsSinceStart);
				if (indexOfNextChange == NoNextValue)
				{
					nextValue = actualValue;
					toNextChange = coveredPeriod;
					return true;
				}

				if (indexOfNextChange == Error)
				{
					Dependencies.LogError("failed to calculate weekly schedule");
					actualValue = nextValue = 0;
					toNextChange = new TimeSpan();
					return false;
				}

				// IndexOfNearestChange adds Count to mark a change that falls in the next period.
				// Folding it back gives the real index, and the time to it comes out negative;
				// WeeklySchedule then shifts it forward by one period.
				if (indexOfNextChange >= Count)
					indexOfNextChange -= Count;

				nextValue = indexOfNextChange == DefaultValueAtStart ? double.NaN : values[indexOfNextChange];
				// Example: changes at 3600 and 7200, time 5000 s. secondsSinceStart is 5001 and
				// the next index is 1, so toNextChange is 7200 − 5000 = 2200 s.
				toNextChange = TimeOfNextChange(indexOfNextChange) - new TimeSpan(0, 0, (int)secondsSinceStart - secondInDay);
			}
			return true;
		}

		private int IndexOfActualValue(uint secondsSinceStart)
		{
			for (var i = 0; i < Count; ++i)
				if (changeTimes[i] >= secondsSinceStart)
					return i - 1;
			return changeTimes.Length - 1;
		}

		/// <summary>
		/// When no change lies ahead, the fallbacks pick where to wrap. The period start is chosen
		/// if the first change is after zero and the end value is a number. Index 0 is chosen if a
		/// change at zero differs from the end value. NoNextValue is returned if nothing ever
		/// changes. Otherwise the result is the first entry whose value differs from the end value,
		/// offset by Count.
		/// </summary>
		private int IndexOfNearestChange(uint secondsSinceStartOfWeek)
		{
			for (var i = 0; i < Count; ++i)
				if (changeTimes[i] >= secondsSinceStartOfWeek)
					return i;

			var valueAtTheEndOfPeriod = values[Count - 1];
			if (changeTimes[0] > 0 && !double.IsNaN(valueAtTheEndOfPeriod))
				return DefaultValueAtStart;

			if (changeTimes[0] == 0 && valueAtTheEndOfPeriod.IsDifferentThan(values[0]))
				return 0;

			// if schedule is marked as enabled, I need to know nearest change (what if last change is at 6 pm, so next change should be 12 am just after midnight)
			// if schedule is marked as disabled, I need either the nearest event or 7 days from now.
			if (IsAllTheSame())
				return NoNextValue;

			for (var i = 0; i < Count - 1; ++i)
				if (!valueAtTheEndOfPeriod.IsEqualTo(values[i]))
					return i + Count;

			return Error;
		}

		private bool IsEndTheSameAsStart()
			=> Count == 0 || InitialValue().IsEqualTo(EndValue());
		private double InitialValue()
			=> changeTimes[0] == 0
				? values[0]
				: double.NaN;
		private double EndValue()
			=> values[values.Length - 1];

		/// <summary>
		/// The table counts as unchanging only when every value equals the first one and either a
		/// change sits at zero or the values are NaN, which matches the NaN held before the first
		/// change.
		/// </summary>
		private bool IsAllTheSame()
		{
			if (changeTimes.Length == 0)
				return true;

			if (changeTimes.Length == 1 && changeTimes[0] == 0)
				return true;

			for (var i = 0; i < values.Length; ++i)
				if (values[i].IsDifferentThan(values[0]))
				{
					return false;
				}
			return changeTimes[0] == 0 || values[0].IsEqualTo(double.NaN);
		}

		private double ActualValue(int index)
		{
			if (index < 0)
				return double.NaN;
			return values[index];
		}

		/// <summary>
		/// Returns copies, so callers cannot change the stored arrays.
		/// </summary>
		internal void Get(out uint[] secondsOfChange, out double[] scheduledValues)
		{
			lock (access)
			{
				secondsOfChange = new uint[changeTimes.Length];
				Array.Copy(changeTimes, secondsOfChange, changeTimes.Length);

				scheduledValues = new double[values.Length];
				Array.Copy(values, scheduledValues, values.Length);
			}
		}

		/// <summary>
		/// A null change-time array clears the table; otherwise both arrays must have the same
		/// length. Sorting reorders the caller's arrays in place, and the table keeps those same
		/// arrays.
		/// </summary>
		internal bool Set(uint[] newChangeTimes, double[] newValues)
		{
			bool Validate()
			{
				if (newChangeTimes == null)
					return true;
				return newChangeTimes.Length == newValues.Length;
			}

			if (!Validate())
			{
				Dependencies.LogError("Wrong data to set in EventsTable");
				return false;
			}

			Sorting.SortChangeTimes(newChangeTimes, newValues);

			lock (access)
			{
				changeTimes = newChangeTimes ?? new uint[0];
				values = newValues ?? new double[0];
				return true;
			}
		}

		private readonly object access = new object();
		private uint[] changeTimes = new uint[0];
		private double[] values = new double[0];
	}
}
