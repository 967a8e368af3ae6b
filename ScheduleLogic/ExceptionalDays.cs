/*
 * Describes a set of exceptional days in an 11-byte record and finds, for a given moment, the
 * nearest day on or after it that belongs to the set. Factory methods fill the record as a date
 * pattern, a weekday within a week block of a month, or a start-to-end date range, and the
 * properties read the fields back out. NearestRelevantDay picks a finder by category. Patterns and
 * week-and-day rules push the moment forward field by field until weekday, week block, day, month
 * and year agree, while ranges are computed around the moment and tested for containment. A failed
 * attempt hands its candidate day to the next one, for at most eight attempts.
 */
using System;

namespace ScheduleLogic
{
	public class ExceptionalDays : IrregularDays
	{
		public enum Category
		{
			DatePattern,
			DateRange,
			WeekAndDay,
			Custom
		}

		/// <summary>
		/// Values 1 to 5 name fixed blocks of day numbers counted from the start of the month.
		/// Values 6 to 9 count the same blocks backwards from the month's last day, so
		/// Days1to7tillEnd is the last seven days.
		/// </summary>
		public enum WeekOfMonth
		{
			Days1to7 = 0x01,
			Days8to14 = 0x02,
			Days15to21 = 0x03,
			Days22to28 = 0x04,
			Days29to31 = 0x05,
			Days1to7tillEnd = 0x06,
			Days8to14tillEnd = 0x07,
			Days15to21tillEnd = 0x08,
			Days22to28tillEnd = 0x09,
			Any = Wildcard
		}

		/// <summary>
		/// Values 1 to 31 are literal day numbers compared directly with DateTime.Day. Last, Odd
		/// and Even are rules tested in IsDayOfMonthExactly and TillMatchForDayOfMonth.
		/// </summary>
		public enum DayOfMonth
		{
			Day1 = 0x01,	Day2 = 0x02,	Day3 = 0x03,	Day4 = 0x04,	Day5 = 0x05,
			Day6 = 0x06,	Day7 = 0x07,	Day8 = 0x08,	Day9 = 0x09,	Day10 = 0x0a,
			Day11 = 0x0b,	Day12 = 0x0c,	Day13 = 0x0d,	Day14 = 0x0e,	Day15 = 0x0f,
			Day16 = 0x10,	Day17 = 0x11,	Day18 = 0x12,	Day19 = 0x13,	Day20 = 0x14,
			Day21 = 0x15,	Day22 = 0x16,	Day23 = 0x17,	Day24 = 0x18,	Day25 = 0x19,
			Day26 = 0x1a,	Day27 = 0x1b,	Day28 = 0x1c,	Day29 = 0x1d,	Day30 = 0x1e,
			Day31 = 0x1f,	Last = 0x20,	Odd = 0x21,	Even = 0x22,	FirstDaysTillEnd = 0x23,	LastDaysFromStart = 0x24,	Any = Wildcard
		}

		/// <summary>
		/// Values 1 to 12 match DateTime.Month. Odd and Even match by the parity of the month
		/// number, and Any also uses the shared Wildcard byte.
		/// </summary>
		public enum Month
		{
			January = 0x01,		February = 0x02,	March = 0x03,	April = 0x04,	May = 0x05,	June = 0x06,
			July = 0x07,		August = 0x08,		September = 0x09,	
			October = 0x0A,	    November = 0x0B,	December = 0x0C,	Odd = 0x0D,	Even = 0x0E, Any = Wildcard
		}


		/// <summary>
		/// Wildcard value for use in <see cref="DayOfMonth"/> and <see cref="WeekOfMonth"/>.
		/// </summary>
		public const byte Wildcard = 0xFF;


        /// <summary>
        /// Wildcard value for use in <see cref="StartDateYear"/> and <see cref="EndDateYear"/>.
        /// </summary>
        public const ushort Wildcard16bit = 0xFFFF;


		/// <summary>
		/// Tries to find the nearest later moment starting from <paramref name="someTime"/>
		/// that matches particular <see cref="Category"/> of the current exception day <see cref="Kind"/>.
		/// </summary>
		/// <param name="someTime">The day we want to determine the exception rules for.</param>
		/// <param name="nearestRelevantDay">The nearest day from the given day onword which was matching the exception task requirements if any.</param>
		/// <returns>TRUE if such day was found, FALSE otherwise.</returns>
		public override bool NearestRelevantDay(DateTime someTime, out DateTime nearestRelevantDay)
		{
			// Each failed attempt moves someTime to the candidate day the finder returned, so a
			// finder that overshoots one field is retried from its own answer. After eight misses
			// the search gives up.
			for(byte attempt=0; attempt < 8; ++attempt)
			try
			{
				DayFinder method;

				// Date patterns share the week-and-day finder. Any other category, such as Custom,
				// throws, and the catch below turns that into a false result.
				switch (Kind())
				{
					case Category.WeekAndDay: method = IsOk4WeekAndDay; break;
					case Category.DatePattern: method = IsOk4WeekAndDay; break;
					case Category.DateRange: method = IsOk4DateRange; break;
					default: throw new NotSupportedException(string.Format("Scheduled event category not supported: {0}", Kind()));
				}

				if (method(someTime, out nearestRelevantDay))
					return true;

				someTime = nearestRelevantDay;
			}
			catch
			{
				// Any exception from a finder, including a DateTime built from stored fields the
				// calendar rejects, ends the search with no day.
				nearestRelevantDay = DateTime.MaxValue;
				return false;
			}

			nearestRelevantDay = DateTime.MaxValue;
			return false;
		}

		/// <summary>
		/// Gives the range start that applies to forMoment: MinValue when the start is fully
		/// wildcarded, a fixed date when a year is set, and otherwise this year's, next year's or
		/// last year's start. Example: a yearly range from 20 December to 10 January, asked on 5
		/// January 2024, crosses the year end. Because 10 January 2024 is not yet past, the start
		/// is 20 December 2023.
		/// </summary>
		DateTime StartDate
		(
			DateTime forMoment
		)
		{
			bool IsStartWildcard()
			{
				return StartDateDayOfMonth == DayOfMonth.Any && StartDateMonthOfYear == Month.Any && StartDateYear == Wildcard16bit;
			}


			bool DidFinishForThisYear
			(
				DateTime momentInYear
			)
			{
				return momentInYear.Date > RepeatableEndInYear(momentInYear.Year);
			}


			if (IsStartWildcard())
				return DateTime.MinValue;

			// The year fields are combined with bitwise AND, so this is false only when both years
			// are the wildcard. A range with a single fixed year is treated as non-repeating, and
			// its wildcard year is taken from the other bound.
			if (IsNotRepeatableEveryYear())
				return new DateTime(StartDateYear != Wildcard16bit ? StartDateYear : EndDateYear - (IsWholeEventInOneYear() ? 0 : 1), (byte)StartDateMonthOfYear, (byte)StartDateDayOfMonth);

			// A range inside one calendar year whose end has already passed this year starts again
			// next year. For example, 1 to 31 March asked on 15 May 2024 gives 1 March 2025.
			if (IsWholeEventInOneYear() && DidFinishForThisYear(forMoment))
				return RepeatableStartInYear(forMoment.Year + 1);

			if (!IsWholeEventInOneYear() && !DidFinishForThisYear(forMoment))
				return RepeatableStartInYear(forMoment.Year - 1);

			return RepeatableStartInYear(forMoment.Year);
		}


		/// <summary>
		/// Gives the end bound: MaxValue when fully wildcarded, a fixed date when a year is set,
		/// and otherwise this year's or next year's end. Example: for a yearly range from 20
		/// December to 10 January asked on 25 December 2023, this year's start has passed, so the
		/// end is 10 January 2024.
		/// </summary>
		DateTime EndDateForRange(DateTime forMoment)
		{
			bool IsEndWildcard()
			{
				return EndDateDayOfMonth == DayOfMonth.Any && EndDateMonthOfYear == Month.Any && EndDateYear == Wildcard16bit;
			}


			bool DidStartForThisYear(DateTime momentInYear)
			{
				return momentInYear.Date >= RepeatableStartInYear(momentInYear.Year);
			}


			if (IsEndWildcard())
				return DateTime.MaxValue;

			if (IsNotRepeatableEveryYear())
				return new DateTime(EndDateYear != Wildcard16bit ? EndDateYear : StartDateYear + (IsWholeEventInOneYear() ? 0 : 1), (byte)EndDateMonthOfYear, (byte)EndDateDayOfMonth);

			if (!IsWholeEventInOneYear() && DidStartForThisYear(forMoment))
				return RepeatableEndInYear(forMoment.Year + 1);

			return RepeatableEndInYear(forMoment.Year);
		}


		bool IsNotRepeatableEveryYear()
		{
			return (StartDateYear & EndDateYear) != Wildcard16bit;
		}


		// A bound on a day that this year's month lacks, such as 29 February in a non-leap year,
		// falls on the month's last day.
		DateTime RepeatableEndInYear(int year)
		{
			return new DateTime(year, (byte)EndDateMonthOfYear, Math.Min((byte)EndDateDayOfMonth, DateTime.DaysInMonth(year, (byte)EndDateMonthOfYear)));
		}


		DateTime RepeatableStartInYear(int year)
		{
			return new DateTime(year, (byte)StartDateMonthOfYear, Math.Min((byte)StartDateDayOfMonth, DateTime.DaysInMonth(year, (byte)StartDateMonthOfYear)));
		}


		bool IsWholeEventInOneYear()
		{
			// 2024 is only a reference year to compare month and day. Being a leap year, it also
			// accepts 29 February. A range that starts and ends on the same day lies in one year.
			return RepeatableStartInYear(2024) <= RepeatableEndInYear(2024);
		}


		/// <summary>
		/// Returns the span from someTime to midnight of the next day with the chosen weekday, or
		/// zero when the weekday is wildcarded or already matches. Example: Monday (1) chosen from
		/// a Friday (5) gives 1 − 5 = −4, and adding 7 gives 3 days.
		/// </summary>
		TimeSpan TillMatchForDayOfWeek(DateTime someTime)
		{
			if (ChosenDayOfWeek == (DayOfWeek)Wildcard)
				return TimeSpan.Zero;

			if (someTime.DayOfWeek == ChosenDayOfWeek)
				return TimeSpan.Zero;

			int days2add = (int)ChosenDayOfWeek - (int)someTime.DayOfWeek;

			if (days2add < 0)
				days2add += 7;

			return someTime.Date + new TimeSpan(days2add, 0, 0, 0) - someTime;
		}


		/// <summary>
		/// Returns the span from someTime's date to the first day of the next matching week block,
		/// or zero if the date is already inside one. If this month's block starts before someTime,
		/// the search begins at the first of the next month: for 20 January, 31 − 20 + 1 = 12 days
		/// lands on 1 February.
		/// </summary>
		TimeSpan TillMatchForWeekOfMonth(DateTime someTime)
		{
			if (ChosenWeekOfMonth == WeekOfMonth.Any || IsWeekOfMonthMatched(someTime.Date))
				return TimeSpan.Zero;

			DateTime startOfWeek = FirstDayOfChosenWeekOfMonth(someTime);

			if (startOfWeek < someTime)
			{
				int restOfDays = DateTime.DaysInMonth(someTime.Year, someTime.Month) - someTime.Day;
				startOfWeek = FirstDayOfChosenWeekOfMonth(someTime + new TimeSpan(restOfDays + 1, 0, 0, 0));
			}

			const int maxAttempts = 417; // enough time to run through all possible combinations.

			// Steps week by week from the block start until a date falls in the chosen block.
			// MaxValue reports that none was found.
			for (int i = 0; i < maxAttempts; ++i)
			{
				if (IsWeekOfMonthMatched(startOfWeek))
					return startOfWeek - someTime.Date;

				startOfWeek += ScheduleValue.weekLength;
			}

			return TimeSpan.MaxValue;
		}


		bool IsDayOfWeekMatched(DateTime atTime)
		{
			if (ChosenDayOfWeek != (DayOfWeek)Wildcard)
				return ChosenDayOfWeek == atTime.Date.DayOfWeek;

			return true;
		}


		/// <summary>
		/// Fixed blocks compare by day number and till-end blocks by days left in the month. Any
		/// other value, including Any, matches every date.
		/// </summary>
		bool IsWeekOfMonthMatched(DateTime someDate)
		{
			switch (ChosenWeekOfMonth)
			{
				case WeekOfMonth.Days1to7: 
				case WeekOfMonth.Days8to14:
				case WeekOfMonth.Days15to21:
				case WeekOfMonth.Days22to28:
				case WeekOfMonth.Days29to31:
					return ChosenWeekOfMonth == FullWeekOfMonth(someDate);

				case WeekOfMonth.Days1to7tillEnd:
				case WeekOfMonth.Days8to14tillEnd:
				case WeekOfMonth.Days15to21tillEnd:
				case WeekOfMonth.Days22to28tillEnd:
					return ChosenWeekOfMonth == ReversedWeekOfMonth(someDate);
			}

			return true;
		}


		/// <summary>
		/// Returns the first day of the chosen block in sometime's month, at midnight. Till-end
		/// blocks are counted back from the month's length: in a 31-day month Days1to7tillEnd
		/// starts on day 25 and Days8to14tillEnd on day 18. Values without a block keep sometime's
		/// own day.
		/// </summary>
		DateTime FirstDayOfChosenWeekOfMonth(DateTime sometime)
		{
			int year = sometime.Year;
			int month = sometime.Month;

			int day = 1;

			switch (ChosenWeekOfMonth)
			{
				case WeekOfMonth.Days1to7: day = 1; break;
				case WeekOfMonth.Days8to14: day = 8; break;
				case WeekOfMonth.Days15to21: day = 15; break;
				case WeekOfMonth.Days22to28: day = 22; break;
				case WeekOfMonth.Days29to31: day = 29; break;
				case WeekOfMonth.Days1to7tillEnd: day = DateTime.DaysInMonth(sometime.Year, sometime.Month) - 6; break;
				case WeekOfMonth.Days8to14tillEnd: day = DateTime.DaysInMonth(sometime.Year, sometime.Month) - 13; break;
				case WeekOfMonth.Days15to21tillEnd: day = DateTime.DaysInMonth(sometime.Year, sometime.Month) - 20; break;
				case WeekOfMonth.Days22to28tillEnd: day = DateTime.DaysInMonth(sometime.Year, sometime.Month) - 27; break;
				default: day = sometime.Day; break;
			}

			// Days 29 to 31 of a month that has fewer days begin on the first day of the next month.
			return new DateTime(year, month, 1).AddDays(day - 1);
		}


		/// <summary>
		/// Counts whole days from the date until the month changes, then subtracts the time of day.
		/// So the last day of a month at midnight gives one day, and 30 January gives two.
		/// </summary>
		TimeSpan TimeToEndOfMonth(DateTime someTime)
		{
			TimeSpan steps = new TimeSpan(1, 0, 0, 0);
			TimeSpan timeToEnd = TimeSpan.Zero;

			for (; (someTime.Date + timeToEnd).Month == someTime.Month ; )
				timeToEnd += steps;

			return timeToEnd - someTime.TimeOfDay;
		}


		/// <summary>
		/// Classifies a date by the days remaining, itself included: 1 to 7 is the last block, 8 to
		/// 14 the one before, and so on. For example, 25 January has 7 days left, giving
		/// Days1to7tillEnd. More than 28 days left gives Any, which no till-end choice equals.
		/// </summary>
		WeekOfMonth ReversedWeekOfMonth(DateTime forDate)
		{
			int daysToEnd = TimeToEndOfMonth(forDate).Days;

			if (daysToEnd <= 21)
			{
				if (daysToEnd <= 7) return WeekOfMonth.Days1to7tillEnd;
				if (daysToEnd <= 14) return WeekOfMonth.Days8to14tillEnd;
				return WeekOfMonth.Days15to21tillEnd;
			}

			if (daysToEnd <= 28)
				return WeekOfMonth.Days22to28tillEnd;

			return WeekOfMonth.Any;
		}


		WeekOfMonth FullWeekOfMonth(DateTime forDate)
		{
			int day = forDate.Day;

			if (day <= 21)
			{
				if (day <= 7) return WeekOfMonth.Days1to7;
				if (day <= 14) return WeekOfMonth.Days8to14;
				return WeekOfMonth.Days15to21;
			}

			if (day <= 28)
				return WeekOfMonth.Days22to28;

			return WeekOfMonth.Days29to31;
		}


		/// <summary>
		/// A day matches if it satisfies either bound's rule or lies between the start and end day
		/// numbers. For a date pattern both bounds are the same rule.
		/// </summary>
		bool IsDayOfMonthMatched(DateTime atTime)
		{
			return
				IsDayOfMonthExactly(StartDateDayOfMonth, atTime) || 
				IsDayOfMonthExactly(EndDateDayOfMonth, atTime) || 
				IsDayOfMonthBetweenStartAndEnd(atTime);
		}


		private bool IsDayOfMonthExactly(DayOfMonth day, DateTime atTime)
		{
			if (day == DayOfMonth.Any || day == DayOfMonth.Even && atTime.Day % 2 == 0 || day == DayOfMonth.Odd && atTime.Day % 2 != 0)
				return true;

			if ((day == DayOfMonth.Last) && DateTime.DaysInMonth(atTime.Year, atTime.Month).Equals(atTime.Day))
				return true;

			return (byte)atTime.Day == (byte)day;
		}


		/// <summary>
		/// Compares raw enum values, so the special values above 31 act as large numbers here. With
		/// equal bounds, only that one day lies between them.
		/// </summary>
		private bool IsDayOfMonthBetweenStartAndEnd(DateTime atTime)
		{
			if (StartDateDayOfMonth > EndDateDayOfMonth)
				return atTime.Day >= (byte)EndDateDayOfMonth || atTime.Day <= (byte)StartDateDayOfMonth;
			else
				return atTime.Day >= (byte)StartDateDayOfMonth && atTime.Day <= (byte)EndDateDayOfMonth;
		}


		bool IsMonthOfYearMatched(DateTime atTime)
		{
			return
				IsMonthOfYearExactly(StartDateMonthOfYear, atTime) || 
				IsMonthOfYearExactly(EndDateMonthOfYear, atTime) || 
				IsMonthOfYearBetween(atTime);
		}


		/// <summary>
		/// A bound of Odd makes the range test fail outright. Any on one side leaves the range open
		/// on that side, because only the other bound is then checked.
		/// </summary>
		bool IsMonthOfYearBetween(DateTime atTime)
		{
			if (StartDateMonthOfYear == Month.Odd || EndDateMonthOfYear == Month.Odd)
				return false;

			if
			(
				StartDateMonthOfYear == Month.Any && EndDateMonthOfYear >= (Month)atTime.Month ||
				StartDateMonthOfYear <= (Month)atTime.Month && EndDateMonthOfYear == Month.Any ||
				StartDateMonthOfYear <= (Month)atTime.Month && EndDateMonthOfYear >= (Month)atTime.Month
			)
				return true;

			return false;
		}


		bool IsMonthOfYearExactly(Month month, DateTime atTime)
		{
			if (month == Month.Any || atTime.Month == (byte)month || month == Month.Even && atTime.Month % 2 == 0	|| month == Month.Odd && atTime.Month % 2 == 1)
				return true;

			return false;
		}


		/// <summary>
		/// Returns the span to the next day accepted by the start day rule, or zero if the day
		/// already matches either bound or lies in the range.
		/// </summary>
		TimeSpan TillMatchForDayOfMonth(DateTime someTime)
		{
			if (IsDayOfMonthMatched(someTime))
				return TimeSpan.Zero;

			DateTime result=new DateTime();

			switch (StartDateDayOfMonth)
			{
				case DayOfMonth.Last:
				case DayOfMonth.Even:
				case DayOfMonth.Odd:
						int lastDayOfMonth=DateTime.DaysInMonth(someTime.Year, someTime.Month);
						
						// Last jumps to this month's last day. Odd and Even step to tomorrow,
						// which has the other parity, or from the month's last day to day 1 (Odd)
						// or day 2 (Even) of the next month. Example: Even from 31 January gives 1
						// January plus 32 days, which is 2 February.
						int newAddition = StartDateDayOfMonth==DayOfMonth.Last ? lastDayOfMonth-1 :												
											someTime.Day < lastDayOfMonth ? someTime.Day :											
												StartDateDayOfMonth==DayOfMonth.Odd ? lastDayOfMonth : lastDayOfMonth+1;

						result = new DateTime(someTime.Year, someTime.Month,1) + new TimeSpan(newAddition,0,0,0);
						break;

				default:
					// A fixed day is tried in this month if it is still ahead, then in the
					// following months. IsDateValid turns a missing day or a month number past 12
					// into a miss.
					if (IsDateValid(someTime.Year, (byte)someTime.Month, StartDateDayOfMonth, out result))
					{
						if (result > someTime)
							break;
					}

					if (someTime.Month == 12 && IsDateValid(someTime.Year + 1, 1, StartDateDayOfMonth, out result))
						break;

					if (IsDateValid(someTime.Year, (byte)(someTime.Month + 1), StartDateDayOfMonth, out result))
						break;

					// A day that the next month lacks, such as 30 in February, is found in the month
					// after it.
					if (IsDateValid(someTime.Year, (byte)(someTime.Month + 2), StartDateDayOfMonth, out result))
						break;

					// When no nearby month has the day, the search restarts at 1 January of next
					// year and leaves the rest to the retries in NearestRelevantDay.
					result = new DateTime(someTime.Year + 1, 1, 1);
					break;
			}

			return result - someTime;
		}


		/// <summary>
		/// Returns the span to the first day of the next month the start month rule accepts, or
		/// zero if the month already matches. Odd and Even simply move to next month, which has the
		/// other parity. A fixed month already past this year moves to next year: March asked on 10
		/// May 2023 gives 1 March 2024.
		/// </summary>
		TimeSpan TillMatchForMonth(DateTime someTime)
		{
			if (IsMonthOfYearMatched(someTime))
				return TimeSpan.Zero;

			DateTime waitingFor;

			switch (StartDateMonthOfYear)
			{
				case Month.Odd:
				case Month.Even:
					if (someTime.Month == 12)
						waitingFor = new DateTime(someTime.Year + 1, 1, 1);
					else
						waitingFor = new DateTime(someTime.Year, (byte)someTime.Month + 1, 1);
					break;

				default:
					waitingFor = new DateTime(someTime.Year, (byte)StartDateMonthOfYear, 1);
					break;
			}

			if (waitingFor < someTime)
				waitingFor = new DateTime(someTime.Year + 1, (byte)StartDateMonthOfYear, 1);

			return waitingFor - someTime;
		}


		/// <summary>
		/// A fixed year in the future gives the span to its 1 January. A fixed year already past
		/// gives MaxValue, meaning no match can come.
		/// </summary>
		TimeSpan TillMatchForYear(DateTime someTime)
		{
			if (StartDateYear == Wildcard16bit || someTime.Year == StartDateYear)
				return TimeSpan.Zero;

			DateTime waitingFor = new DateTime(StartDateYear, 1, 1);

			if (waitingFor < someTime)
				return TimeSpan.MaxValue;

			return waitingFor - someTime;
		}


		/// <summary>
		/// Builds the date if the calendar allows it, and otherwise returns false with MaxValue.
		/// Callers use it to probe month numbers that may run past 12 and days a month lacks.
		/// </summary>
		bool IsDateValid
		(
			int year,
			byte month,
			DayOfMonth day,
			out DateTime date
		)
		{
			try
			{
				date = new DateTime(year, month, (byte)day);
				return true;
			}
			catch
			{
				date = DateTime.MaxValue;
				return false;
			}
		}

		
		/// <summary>
		/// Stores the same day, month and year as both start and end, so the day and month tests
		/// reduce to that single rule. No week block is set.
		/// </summary>
		public static ExceptionalDays DatePattern
		(
			DayOfWeek weekday,
			DayOfMonth monthday,
			Month month,
			ushort year
		)
		{
			return new ExceptionalDays(Category.DatePattern, weekday, WeekOfMonth.Any, monthday, month, year, monthday, month, year);
		}


		/// <summary>
		/// Day of month and years are wildcards, so only the weekday, week block and month
		/// constrain the result.
		/// </summary>
		public static ExceptionalDays DayAndWeek
		(
			DayOfWeek weekday,
			WeekOfMonth week,
			Month month
		)
		{
			return
				new ExceptionalDays
				(
					Category.WeekAndDay,
					weekday,
					week,
					DayOfMonth.Any,
					month,
					Wildcard16bit,
					DayOfMonth.Any,
					month,
					Wildcard16bit
				);
		}


		/// <summary>
		/// The weekday and week block are wildcards. Either bound may still carry a wildcard year,
		/// which StartDate and EndDateForRange fill in from the other bound.
		/// </summary>
		public static ExceptionalDays DateRange
		(
			DayOfMonth startMonthday,
			Month startMonth,
			ushort startYear,
			DayOfMonth endMonthday,
			Month endMonth,
			ushort endYear
		)
		{
			return
				new ExceptionalDays
				(
					Category.DateRange,
					(DayOfWeek)Wildcard,
					WeekOfMonth.Any,
					startMonthday,
					startMonth,
					startYear,
					endMonthday,
					endMonth,
					endYear
				);
		}


		/// <summary>
		/// Wildcard years on both bounds make the range recur every year.
		/// </summary>
		public static ExceptionalDays RepeatableDateRange
		(
			DayOfMonth startMonthday,
			Month startMonth,
			DayOfMonth endMonthday,
			Month endMonth
		)
		{
			return
				new ExceptionalDays
				(
					Category.DateRange,
					(DayOfWeek)Wildcard,
					WeekOfMonth.Any,
					startMonthday,
					startMonth,
					Wildcard16bit,
					endMonthday,
					endMonth,
					Wildcard16bit
				);
		}


		public Category Kind()
		{
			return (Category)daysData[0];
		}


		public DayOfWeek ChosenDayOfWeek
		{
			get { return (DayOfWeek)daysData[1]; }
		}


		public WeekOfMonth ChosenWeekOfMonth
		{
			get { return (WeekOfMonth)daysData[2]; }
		}

		
		public DayOfMonth StartDateDayOfMonth
		{
			get { return (DayOfMonth)daysData[3]; }
		}


		public Month StartDateMonthOfYear
		{
			get { return (Month)daysData[4]; }
		}


		public ushort StartDateYear
		{
			get { return ReadUshortAtOffset(5); }
		}


		public DayOfMonth EndDateDayOfMonth
		{
			get { return (DayOfMonth)daysData[7]; }
		}


		public Month EndDateMonthOfYear
		{
			get { return (Month)daysData[8]; }
		}


		public ushort EndDateYear
		{
			get { return ReadUshortAtOffset(9); }
		}


		/// <summary>
		/// Years are stored little-endian: the low byte at offset and the high byte after it.
		/// </summary>
		ushort ReadUshortAtOffset(int offset)
		{
			return (ushort)((daysData[offset+1] << 8) + daysData[offset]);
		}


		/// <summary>
		/// Layout: 0 category, 1 weekday, 2 week block, 3 and 4 start day and month, 5 to 6 start
		/// year, 7 and 8 end day and month, 9 to 10 end year.
		/// </summary>
		readonly byte[] daysData = new byte[11];

		/// <summary>
		/// Leaves all 11 bytes zero until SetRawData copies a record in. A zero category reads as
		/// DatePattern.
		/// </summary>
		internal ExceptionalDays()
		{}


		private ExceptionalDays
		(
			Category ofCategory,
			DayOfWeek dayOfWeek = (DayOfWeek)Wildcard,
			WeekOfMonth weekOfMonth = WeekOfMonth.Any,
			DayOfMonth dayOfMonthForStartDate = DayOfMonth.Any,
			Month monthForStartDate = Month.Any,
			ushort yearForStartDate = Wildcard16bit,
			DayOfMonth dayOfMonthForEndDate = DayOfMonth.Any,
			Month monthForEndDate = Month.Any,
			ushort yearForEndDate = Wildcard16bit
		)
		{
			// Writes the fields in the same order the properties read them, each year low byte
			// first.
			byte index = 0;

			daysData[index++] = (byte)ofCategory;
			daysData[index++] = (byte)dayOfWeek;
			daysData[index++] = (byte)weekOfMonth;
			daysData[index++] = (byte)dayOfMonthForStartDate;
			daysData[index++] = (byte)monthForStartDate;
			daysData[index++] = (byte)(yearForStartDate);
			daysData[index++] = (byte)(yearForStartDate >> 8);
			daysData[index++] = (byte)dayOfMonthForEndDate;
			daysData[index++] = (byte)monthForEndDate;
			daysData[index++] = (byte)yearForEndDate;
			daysData[index] = (byte)(yearForEndDate >> 8);
		}


		/// <summary>
		/// Returns this instance's own array rather than a copy.
		/// </summary>
		protected override object RawData()
		{
			return daysData;
		}

		protected override bool ValidateRawData(object rawData)
		{
			// Checks only the type and the 11-byte length, not the byte values.
			return rawData is byte[] && daysData.Length == ((byte[])rawData).Length;
		}

		protected override void SetRawData(object rawData)
		{
			// Copies byte by byte into the readonly array, so the caller's array is not kept.
			byte[] arr = (byte[])rawData;

			for (int i = 0; i < daysData.Length; ++i)
				daysData[i] = arr[i];
		}


		public class AnchorForVocabulary
		{
			internal AnchorForVocabulary()
			{ }
		}
							

		public static readonly AnchorForVocabulary Vocabulary = new AnchorForVocabulary();

		/// <summary>
		/// Advances from midnight of atSomeTime one field at a time, each step measured from where
		/// the previous one landed. A later step can move off a day that an earlier step had
		/// matched, so the result is checked against every field again. On false, the caller
		/// retries from nearestSimilarDay.
		/// </summary>
		private bool IsOk4WeekAndDay(DateTime atSomeTime, out DateTime nearestSimilarDay)
		{
			atSomeTime = atSomeTime.Date;

			TimeSpan timeGap = TillMatchForDayOfWeek(atSomeTime);
			timeGap += TillMatchForWeekOfMonth(atSomeTime + timeGap);
			timeGap += TillMatchForDayOfMonth(atSomeTime + timeGap);
			timeGap += TillMatchForMonth(atSomeTime + timeGap);
			timeGap += TillMatchForYear(atSomeTime + timeGap);

			if (timeGap == TimeSpan.MaxValue)
			{
				nearestSimilarDay = DateTime.MaxValue;
				return false;
			}

			nearestSimilarDay = (atSomeTime + timeGap).Date;

			return
                timeGap < TimeSpan.MaxValue &&
                IsDayOfWeekMatched(nearestSimilarDay) &&
				IsWeekOfMonthMatched(nearestSimilarDay) &&
				IsDayOfMonthMatched(nearestSimilarDay) &&
				IsMonthOfYearMatched(nearestSimilarDay);
		}
			

		/// <summary>
		/// Returns true when the moment's date lies within the bounds. Otherwise nearestSimilarDay
		/// is the start if it is still ahead, so the next attempt matches there. If the start has
		/// passed, it is the moment's own date, so the caller repeats the same attempt until its
		/// limit.
		/// </summary>
		private bool IsOk4DateRange(DateTime atSomeTime, out DateTime nearestSimilarDay)
		{
			DateTime startDate = StartDate(atSomeTime);
			DateTime endDate = EndDateForRange(atSomeTime);

			nearestSimilarDay = (startDate < atSomeTime) ? atSomeTime.Date : startDate;

			return (endDate >= atSomeTime.Date) & (startDate <= atSomeTime.Date);
		}


		/// <summary>
		/// Shared signature of both finders: true when nearestSimilarDay matches, and otherwise
		/// nearestSimilarDay is where the next attempt starts.
		/// </summary>
		internal delegate bool DayFinder(DateTime atSomeTime, out DateTime nearestSimilarDay);
	}
}
