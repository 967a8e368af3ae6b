/*
 * Serves as the base for schedules whose active days a subclass decides, holding one day's table
 * of event times and values that applies on each such day. Calculate asks the subclass for the
 * nearest relevant day and reads the table at the moment's time of day. It builds a ScheduleValue
 * of current value, time of the next change and next value, looking ahead to later relevant days
 * when nothing changes today. ApplyRawData and ExtractRawData move the table, name, priority and
 * the subclass's day record in and out through the three abstract raw-data methods.
 */
using System;
using System.Runtime.InteropServices;

namespace ScheduleLogic
{
	public abstract class IrregularDays : 
		ISchedule
	{
		public byte Priority { get; internal set; } = ScheduleValue.DefaultPriority;


		public string Name { get; internal set; }


		public EventsTable Values { get; } = new EventsTable(ScheduleValue.dayLength);


		protected IrregularDays()
		{
		}


		public abstract bool NearestRelevantDay(DateTime since, out DateTime nearestOccurence);


		ScheduleValue ISchedule.Calculate(DateTime forMoment)
		{
			CalculationContext context = default(CalculationContext);
			context.forMoment = forMoment;
			context.ev = this;

			// Nothing can be reported without table entries or a relevant day on or after the
			// moment.
			if (Values.IsEmpty || !NearestRelevantDay(context.forMoment, out context.startOfNearestDay))
				return ScheduleValue.Empty;

			TimeSpan todayGMT = context.forMoment.TimeOfDay;
			double nextValue;

			if (!Values.ValuesForTime(todayGMT, out context.actualValue, out context.time2next, out nextValue))
				return ScheduleValue.Empty;

			// actual value determined. It's a value of the given day of context.forMoment.
			// Also it's time (context.time2next) to next event, gotten from actual value, considering maximum of one day.

			bool isValueUntilStartOfNextDay = false;
			{
				// If the relevant day is still ahead, the value that matters next is the table's
				// value at midnight. time2next is cleared so no same-day change is reported.
				if (!HasRelevantDayStarted(ref context))
				{
					Values.ValuesForTime
					(
						TimeSpan.Zero,
						out nextValue,
						out _,
						out _
					);

					context.time2next = TimeSpan.Zero;
				}

				isValueUntilStartOfNextDay = IsValueKnownForToday(ref context);
			}

			// Today is relevant and the table changes again before the day ends, so that change is
			// reported.
			if (isValueUntilStartOfNextDay && HasNextEventToday(ref context))
			{
				DateTime timeOfNextEvent = context.forMoment + context.time2next;

				return
					new ScheduleValue
					(
						context.actualValue,
						timeOfNextEvent,
						nextValue
					);
			}

			TimeSpan time2wait;

			// When the table has no later change today, a run of consecutive relevant days
			// starting with the same value extends the current value to the end of that run.
			if (isValueUntilStartOfNextDay && AnomalousEventsWithin_onDateRange(context.forMoment, out time2wait, ref context))
			{
				if (time2wait == TimeSpan.MaxValue)
					return new ScheduleValue(context.actualValue, DateTime.MaxValue, context.actualValue);
				return new ScheduleValue(context.actualValue, context.startOfNearestDay + time2wait, double.NaN);
			}

			if (isValueUntilStartOfNextDay)
				return new ScheduleValue(context.actualValue, context.startOfNearestDay + ScheduleValue.dayLength, double.NaN);
			// Tasker will be back tomorrow with the previous value


			if (HasNextEventToday(ref context))
			{
				// No current value is known, so only the coming change is reported, with NaN as
				// the current value.
				DateTime nextEvent = context.startOfNearestDay + context.forMoment.TimeOfDay + context.time2next;

				return new ScheduleValue(double.NaN, nextEvent, nextValue);
			}
			// Event will take new value tomorrow.

			if (!NearestRelevantDay(context.forMoment.Date + ScheduleValue.dayLength, out DateTime nearestNextRelevantDay))
				return ScheduleValue.Empty;

			double valueAtDayStart;
			TimeSpan firstChangeInDay;
			double valueAfterFirstChange;
			Values.ValuesForTime(TimeSpan.Zero, out valueAtDayStart, out firstChangeInDay, out valueAfterFirstChange);

			if (IsValue(valueAtDayStart))
				return new ScheduleValue(double.NaN, nearestNextRelevantDay.Date, valueAtDayStart);
			// There is known value which started at the begining of nearestNextRelevantDay date and time

			if (IsValue(valueAfterFirstChange))
				return new ScheduleValue(double.NaN, nearestNextRelevantDay.Date + firstChangeInDay, valueAfterFirstChange);
			// There is known value which started at some time of nearestNextRelevantDay date

			return ScheduleValue.Empty;
			// no event will take place
		}


		bool ISchedule.ApplyRawData(RawIScheduleData compressed)
		{
			// Name, priority and the day record are overwritten only after both the record and the
			// table are accepted.
			if (!ValidateRawData(compressed.daysDefinition) || !Values.Set(compressed.eventsTimes, compressed.eventsValues))
				return false;
			
			Name = compressed.name;
			Priority = compressed.bacnetPriority;
			SetRawData(compressed.daysDefinition);
			
			return true;
		}


		RawIScheduleData ISchedule.ExtractRawData()
		{
			uint[] times;
			double[] values;

			Values.Get(out times, out values);

			// The type is recorded as its full name string alongside the raw data.
			return new RawIScheduleData(this.GetType().ToString(), times, values, RawData(), Name, Priority);
		}


		protected abstract bool ValidateRawData(object rawData);

		protected abstract void SetRawData(object rawData);

		protected abstract object RawData();


		bool HasRelevantDayStarted(ref CalculationContext context)
		{
			return
				context.startOfNearestDay.Date <= context.forMoment; // nearestRelevantDay can be DateTime.MaxValue. In this case this if is false.
		}


		/// <summary>
		/// NaN stands for no value throughout the table and the results.
		/// </summary>
		internal static bool IsValue(double value)
		{
			return !double.IsNaN(value);
		}


		bool IsValueKnownForToday(ref CalculationContext context)
		{
			return
				IsValue(context.actualValue) &&
				context.startOfNearestDay.Date == context.forMoment.Date;
		}


		/// <summary>
		/// The change must come before the end of the day as measured by ScheduleValue.dayLength.
		/// With a 24-hour day, a change 3 hours after 22:00 does not count as today.
		/// </summary>
		bool HasNextEventToday(ref CalculationContext context)
		{
			return
				context.time2next > TimeSpan.Zero &&
				context.time2next < ScheduleValue.dayLength - context.forMoment.TimeOfDay;
		}


		/// <summary>
		/// Reports whether the current value carries past midnight: the table must have no later
		/// change after the moment, tomorrow must be relevant, and the table's midnight value must
		/// equal the current one. The out span counts today plus each consecutive relevant day
		/// found, so today and two more relevant days give 3 days.
		/// </summary>
		bool AnomalousEventsWithin_onDateRange(DateTime afterMoment, out TimeSpan lengthOfValuePeriodAfterDayEnd, ref CalculationContext context)
		{
			double valueForTodayGMT;
			TimeSpan todayGMT = afterMoment.TimeOfDay;
			TimeSpan toNextEvent;

			Values.ValuesForTime
			(
				todayGMT,
				out valueForTodayGMT,
				out toNextEvent,
				out _
			);

			if (toNextEvent < TimeSpan.MaxValue)
			{
				lengthOfValuePeriodAfterDayEnd = TimeSpan.Zero;
				return false;
			}

			DateTime nearestDay;

			if (!NearestRelevantDay(afterMoment + ScheduleValue.dayLength, out nearestDay))
			{
				lengthOfValuePeriodAfterDayEnd = TimeSpan.Zero;
				return false;
			}

			if (nearestDay.Date != (afterMoment.Date + ScheduleValue.dayLength).Date)
			{
				lengthOfValuePeriodAfterDayEnd = TimeSpan.Zero;
				return false;
			}

			int daysCounter = 1;

			for (DateTime futureDayChecked = afterMoment.Date + ScheduleValue.dayLength; ; )
			{
				DateTime relevantDay;

				if (!NearestRelevantDay(futureDayChecked, out relevantDay))
					break;

				if (relevantDay.Date != futureDayChecked)
					break;

				// Stepping past DateTime.MaxValue throws. The count so far is kept and the error
				// is logged.
				try
				{
					futureDayChecked += ScheduleValue.dayLength;
					++daysCounter;
				}
				catch (Exception)
				{
					Dependencies.LogError("wild cards in date range not supported", null);
					break;
				}
			}

			double valueForNextDayGMT;

			Values.ValuesForTime(TimeSpan.Zero, out valueForNextDayGMT, out _, out _);

			lengthOfValuePeriodAfterDayEnd = new TimeSpan(daysCounter, 0, 0, 0);
			return DoubleComparer.IsEqualTo(valueForNextDayGMT, valueForTodayGMT);
       }


		/// <summary>
		/// Holds the per-call state passed by reference between Calculate and its helpers.
		/// </summary>
		[StructLayout(LayoutKind.Auto)]
		struct CalculationContext
		{
			public DateTime startOfNearestDay, forMoment;
			public double actualValue;
			public TimeSpan time2next;
			public IrregularDays ev;
		}
	}
}
