/*
 * Keeps an event list for each schedule object in one static dictionary shared by every caller. It
 * also offers helpers that list matching days or test whether a day pattern still lies ahead.
 * Events creates a schedule's list on first use and hands back the live list, and Adjust changes
 * the schedule and then overwrites that list. The DoesMatchFuture family builds an ExceptionalDays
 * pattern and reports only whether a matching day exists from the device time on.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using ScheduleLogic;

namespace selraRen.Model {
    public static class DailyScheduleHelper {
        /// <summary>
        /// Steps one day at a time from since up to, but not including, until, keeping since's time
        /// of day. Each successful lookup adds its returned date as is, with no check for repeats.
        /// For since 1 March and until 4 March, lookups run for 1, 2 and 3 March; a since at or
        /// after until gives an empty array.
        /// </summary>
        public static DateTime[] ActiveDays(this DaysFromCalendar self, DateTime since, DateTime until) {
            List<DateTime> result = new List<DateTime>();
            while (since < until) {
                if (self.NearestRelevantDay(since, out DateTime date)) {
                    result.Add(date);
                }

                since += TimeSpan.FromDays(1);
            }

            return result.ToArray();
        }

        /// <summary>
        /// Entries are added by Events and Adjust and never removed, so every schedule ever passed
        /// in stays referenced here.
        /// </summary>
        private static Dictionary<ISchedule, List<ScheduleEvent>> AllEvents = new Dictionary<ISchedule, List<ScheduleEvent>>();

        public static List<ScheduleEvent> Events(this ISchedule self) {
            if (!AllEvents.ContainsKey(self)) {
                AllEvents.Add(self, new List<ScheduleEvent>());
            }

            return AllEvents[self];
        }

        public static ISchedule Adjust(string withName, byte withPriority, ISchedule original,
            ScheduleEvent[] withEvents = null) {
            ScheduleStaticMethods.Modify(original, withName, withPriority);

            // A null withEvents becomes an empty list, so calling Adjust without events clears the
            // stored events. The new List copies the array, so later changes to withEvents do not
            // reach the stored list.
            if (withEvents == null) {
                withEvents = new ScheduleEvent[0];
            }

            if (AllEvents.ContainsKey(original)) {
                AllEvents[original] = new List<ScheduleEvent>(withEvents);
            }
            else {
                AllEvents.Add(original, new List<ScheduleEvent>(
                    withEvents));
            }

            return original;
        }

        /// <summary>
        /// Always passes ScheduleValue.DefaultPriority, so this overload overwrites a priority set
        /// earlier by the four-argument Adjust.
        /// </summary>
        public static ISchedule Adjust(this ISchedule toBeAdjusted, string withName, ScheduleEvent[] withEvents)
            => Adjust(
                withName,
                ScheduleValue.DefaultPriority,
                toBeAdjusted,
                withEvents);

        #region Workaround for assembly reference

        public static bool NearestMatchingDay(this ExceptionalDays relevance, DateTime noEarlierThan,
            out DateTime nearestRelevantDay) {
            return relevance.NearestRelevantDay(noEarlierThan, out nearestRelevantDay);
        }

        public static bool DoesMatchFuture(DateTime deviceTime, DayOfWeek dayOfWeek, ExceptionalDays.WeekOfMonth week,
            ExceptionalDays.Month month) {
            return IsToHappenInTheFuture(deviceTime, ExceptionalDays.DayAndWeek(dayOfWeek, week, month));
        }

        public static bool DoesMatchFuture(DateTime deviceTime, DayOfWeek dayOfWeek,
            ExceptionalDays.DayOfMonth dayOfMonth, ExceptionalDays.Month month, ushort year) {
            return IsToHappenInTheFuture(deviceTime,
                ExceptionalDays.DatePattern(dayOfWeek, dayOfMonth, month, year));
        }

        public static bool DoesMatchFuture(DateTime deviceTime,
            ExceptionalDays.DayOfMonth startDayOfMonth, ExceptionalDays.Month startMonth, ushort startYear,
            ExceptionalDays.DayOfMonth endDayOfMonth, ExceptionalDays.Month endMonth, ushort endYear) {
            return IsToHappenInTheFuture(deviceTime,
                ExceptionalDays.DateRange(
                    startDayOfMonth, startMonth, startYear,
                    endDayOfMonth, endMonth, endYear));
        }

        public static bool DoesMatchFutureUntil(DateTime deviceTime,
            ExceptionalDays.DayOfMonth endDayOfMonth, ExceptionalDays.Month endMonth, ushort endYear) {
            // The start is given as Any day, Any month and year ushort.MaxValue, the same values
            // DoesMatchFutureSince passes as its end.
            return IsToHappenInTheFuture(deviceTime,
                ExceptionalDays.DateRange(
                    ExceptionalDays.DayOfMonth.Any, ExceptionalDays.Month.Any, ushort.MaxValue,
                    endDayOfMonth, endMonth, endYear));
        }

        public static bool DoesMatchFutureSince(DateTime deviceTime,
            ExceptionalDays.DayOfMonth startDayOfMonth, ExceptionalDays.Month startMonth, ushort startYear) {
            return IsToHappenInTheFuture(deviceTime,
                ExceptionalDays.DateRange(
                    startDayOfMonth, startMonth, startYear,
                    ExceptionalDays.DayOfMonth.Any, ExceptionalDays.Month.Any, ushort.MaxValue));
        }

        /// <summary>
        /// The found date is discarded; the caller learns only whether one exists from deviceTime
        /// onward.
        /// </summary>
        private static bool IsToHappenInTheFuture(DateTime deviceTime, ExceptionalDays irregularDay) {
            return NearestMatchingDay(irregularDay, deviceTime, out DateTime _);
        }

        #endregion
    }
}
