/*
 * Exercises the schedule logic against fixed dates. It covers nearest-relevant-day searches for
 * each kind of exceptional day, value and next-change results for weekly, exceptional-day and
 * calendar schedules, and the refusal of malformed raw data. The static constructor wires the
 * shared Dependencies once, before any test runs. Errors go into Errors, local time is the given
 * time plus one hour, and calendar ids resolve through Calendars. The expected values in the tests
 * depend on that setup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ScheduleLogic;
using selraRen.Model;
using Xunit;
using static ScheduleLogic.ExceptionalDays;

namespace Tests
{
    public class ScheduleTests
    {
        /// <summary>
        /// Additions are locked because the callback can be reached from more than one test.
        /// </summary>
        internal static readonly List<string> Errors = new List<string>();
        /// <summary>
        /// Both calendars hold only 25 December and differ only in the second constructor flag. A
        /// schedule bound to 42 yields its value, while one bound to 43 yields NaN.
        /// </summary>
        internal static readonly Dictionary<ulong, Calendar> Calendars = new Dictionary<ulong, Calendar>
        {
            [42] = new Calendar(new ISchedule[] { DatePattern((DayOfWeek)Wildcard, DayOfMonth.Day25, Month.December, Wildcard16bit) }, false, true, false),
            [43] = new Calendar(new ISchedule[] { DatePattern((DayOfWeek)Wildcard, DayOfMonth.Day25, Month.December, Wildcard16bit) }, false, false, false),
        };

        static ScheduleTests()
        {
            // Local time runs an hour ahead of the times that schedules are given.
            Dependencies.SetUp((message, _) => { lock (Errors) Errors.Add(message); }, utc => utc.AddHours(1),
                id => Calendars.TryGetValue(id, out var calendar) ? calendar : null);
        }

        static DateTime Day(int year, int month, int day) => new DateTime(year, month, day);

        /// <summary>
        /// Turns the out-parameter search into a nullable date, which is null when no relevant day
        /// is found.
        /// </summary>
        static DateTime? Nearest(ISchedule days, DateTime since) => days.NearestRelevantDay(since, out var day) ? day : null;

        [Fact]
        public void FindsTheNearestRelevantDayOfEachKind()
        {
            var christmas = DatePattern((DayOfWeek)Wildcard, DayOfMonth.Day25, Month.December, Wildcard16bit);
            Assert.Equal(Day(2030, 12, 25), Nearest(christmas, Day(2030, 12, 13)));
            // A day past 25 December rolls over to the next year's date.
            Assert.Equal(Day(2031, 12, 25), Nearest(christmas, Day(2030, 12, 26)));

            var firstMonday = DayAndWeek(DayOfWeek.Monday, WeekOfMonth.Days1to7, Month.Any);
            // The first Monday of December 2030 has already passed, so the search moves on to 6
            // January 2031.
            Assert.Equal(Day(2031, 1, 6), Nearest(firstMonday, Day(2030, 12, 13)));

            var range = DateRange(DayOfMonth.Day1, Month.January, 2031, DayOfMonth.Day10, Month.January, 2031);
            // A fixed range gives its first day before it starts, the asked day inside it, and
            // null once it has ended.
            Assert.Equal(Day(2031, 1, 1), Nearest(range, Day(2030, 12, 13)));
            Assert.Equal(Day(2031, 1, 5), Nearest(range, Day(2031, 1, 5)));
            Assert.Null(Nearest(range, Day(2031, 1, 11)));

            var winter = RepeatableDateRange(DayOfMonth.Day20, Month.December, DayOfMonth.Day5, Month.January);
            // A repeatable range may cross the year end, here from 20 December to 5 January.
            Assert.Equal(Day(2030, 12, 20), Nearest(winter, Day(2030, 12, 13)));
            Assert.Equal(Day(2031, 1, 2), Nearest(winter, Day(2031, 1, 2)));

            // A one-day range lies in one year; a bound of 29 February falls on the 28th in other years.
            Assert.Equal(Day(2031, 3, 5), Nearest(RepeatableDateRange(DayOfMonth.Day5, Month.March, DayOfMonth.Day5, Month.March), Day(2030, 12, 13)));
            Assert.Equal(Day(2031, 2, 28), Nearest(RepeatableDateRange(DayOfMonth.Day29, Month.February, DayOfMonth.Day10, Month.March), Day(2031, 2, 20)));
            // Days that February lacks are looked for in the months after it.
            Assert.Equal(Day(2027, 3, 29), Nearest(DayAndWeek(DayOfWeek.Monday, WeekOfMonth.Days29to31, Month.Any), Day(2027, 2, 10)));
            Assert.Equal(Day(2027, 3, 30), Nearest(DatePattern((DayOfWeek)Wildcard, DayOfMonth.Day30, Month.Any, Wildcard16bit), Day(2027, 1, 31)));
        }

        static T WithRawData<T>(T schedule, uint[] times, double[] values, object days) where T : ISchedule
        {
            // Every raw record carries the type name, the name "Holiday" and priority 3, and must
            // be accepted.
            Assert.True(schedule.ApplyRawData(new RawIScheduleData(typeof(T).Name, times, values, days, "Holiday", 3)));
            return schedule;
        }

        [Fact]
        public void CalculatesWeeklyExceptionalAndCalendarSchedules()
        {
            // Weekly: Monday 08:00 on at 1, off at 17:00 local time; 2030-12-16 is a Monday.
            ISchedule weekly = WithRawData(new WeeklySchedule(), new uint[] { 61200, 28800 }, new[] { double.NaN, 1.0 }, null);
            // At 10:00, which is 11:00 local, the Monday value 1 holds. The 17:00 local switch-off
            // (61200 seconds) is expected back as 16:00.
            var value = weekly.Calculate(Day(2030, 12, 16).AddHours(10));
            Assert.Equal((1.0, Day(2030, 12, 16).AddHours(16)), (value.current, value.nextChange));
            // A change one second ahead is the next one.
            ISchedule steps = WithRawData(new WeeklySchedule(), new uint[] { 28800, 28801 }, new[] { 1.0, 2.0 }, null);
            value = steps.Calculate(Day(2030, 12, 16).AddHours(7));
            Assert.Equal((1.0, Day(2030, 12, 16).AddHours(7).AddSeconds(1)), (value.current, value.nextChange));

            // The days definition is taken from a date pattern's own raw data, so these
            // exceptional days are 25 December.
            ISchedule christmas = WithRawData(new ExceptionalDays(), new uint[] { 28800, 43200 }, new[] { 5.0, double.NaN },
                ((ISchedule)DatePattern((DayOfWeek)Wildcard, DayOfMonth.Day25, Month.December, Wildcard16bit)).ExtractRawData().daysDefinition);
            value = christmas.Calculate(Day(2030, 12, 25).AddHours(9));
            // The 43200-second end is expected as 12:00 itself, without the hour taken off as in
            // the weekly case.
            Assert.Equal((5.0, Day(2030, 12, 25).AddHours(12)), (value.current, value.nextChange));
            Assert.Equal(("Holiday", (byte)3), (christmas.Name, christmas.Priority));

            // Calendar 42 supplies 25 December, so this schedule gives the same shape of result as
            // the exceptional one.
            ISchedule calendar = WithRawData(new DaysFromCalendar(), new uint[] { 28800, 43200 }, new[] { 7.0, double.NaN }, 42UL);
            value = calendar.Calculate(Day(2030, 12, 25).AddHours(9));
            Assert.Equal((7.0, Day(2030, 12, 25).AddHours(12)), (value.current, value.nextChange));
        }

        [Fact]
        public void ScheduleRulesRefuseBadDataAndDisabledCalendars()
        {
            ISchedule calendar = WithRawData(new DaysFromCalendar(), new uint[] { 28800 }, new[] { 7.0 }, 43UL);
            // Calendar 43 resolves, but the schedule still gives NaN for that day.
            Assert.True(double.IsNaN(calendar.Calculate(Day(2030, 12, 25).AddHours(9)).current));
            // A calendar id must be a ulong, exceptional days eleven bytes, and times and values pair up.
            Assert.False(((ISchedule)new DaysFromCalendar()).ApplyRawData(new RawIScheduleData("x", new uint[0], new double[0], 42, "", 1)));
            Assert.False(((ISchedule)new ExceptionalDays()).ApplyRawData(new RawIScheduleData("x", new uint[0], new double[0], new byte[3], "", 1)));
            Assert.False(((ISchedule)new WeeklySchedule()).ApplyRawData(new RawIScheduleData("x", new uint[] { 1 }, new double[0], null, "", 1)));
            // At least one of the refusals above reports this message through the error callback.
            Assert.Contains("Wrong data to set in EventsTable", Errors);
        }
    }
}
