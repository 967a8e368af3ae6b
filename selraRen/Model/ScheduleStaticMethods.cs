/*
 * Adds ISchedule extension methods for listing events, finding the days that contain events, and
 * renaming or reprioritizing a schedule. The overloads that take a period forward to the overloads
 * that take a date range, with until = since + forPeriod. RelevantDays reduces the events that All
 * returns to their distinct start dates. Modify only changes the two concrete schedule types it
 * recognizes.
 */
using System.Collections.Generic;
using System.Linq;
using ScheduleLogic;

namespace selraRen.Model {
    public static class ScheduleStaticMethods {
        public static ScheduleEvent Current(this ISchedule self) {
            return null;
        }

        public static ScheduleEvent Next(this ISchedule self) {
            return null;
        }

        public static ScheduleEvent[] All(this ISchedule self, System.DateTime since, System.DateTime until) {
            return new ScheduleEvent[] { };
        }

        /// <summary>Shortcut method to All(self, since, since + forPeriod)</summary>
        public static ScheduleEvent[] All(this ISchedule self, System.DateTime since, System.TimeSpan forPeriod) {
            return All(self, since, since + forPeriod);
        }

        /// <summary>Shortcut method to RelevantDays(self, since, since + forPeriod)</summary>
        public static System.DateTime[] RelevantDays(this ISchedule self, System.DateTime since, System.TimeSpan forPeriod) {
            return RelevantDays(self, since, since + forPeriod);
        }

        /// <summary>Return relevant days within [since, until], i.e. days that have at least one schedule event on any
        /// of the days.</summary>
        public static System.DateTime[] RelevantDays(this ISchedule self, System.DateTime since, System.DateTime until) {
            var result = new List<System.DateTime>();
            // Widens the range to whole days. A since at 14:00 becomes that day's midnight, and
            // until becomes 23:59:59 on its own date.
            var events = self.All(since.Date, until.Date + new System.TimeSpan(days: 0, hours: 23, minutes: 59, seconds: 59));
            foreach (var schEvent in events) {
                var onlyTheDay = schEvent.start.Date;
                // Duplicate days are skipped, so the result lists each day once, in the order its
                // first event appears.
                if (result.Contains(onlyTheDay)) continue;
                result.Add(onlyTheDay);
            }
            return result.ToArray();
        }

        /// <summary>
        /// Any other ISchedule implementation is left unchanged.
        /// </summary>
        public static void Modify(this ISchedule self, string newName, byte newPriority) {
            if (self is ExceptionalDays) {
                (self as ExceptionalDays).Name = newName;
                (self as ExceptionalDays).Priority = newPriority;
            }

            if (self is DaysFromCalendar) { 
                (self as DaysFromCalendar).Name = newName;
                (self as DaysFromCalendar).Priority = newPriority;
            }
        }
    }
}
