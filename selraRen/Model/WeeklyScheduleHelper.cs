/*
 * Stores a weekly schedule's events as one sample week and repeats that week on demand. The
 * reference week is the week of the first stored event, or the current week when there are none.
 * Apply and Clear move incoming events into that week before editing the list, All copies the week
 * forward over any span, and Current and Next search All's output around the present.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ScheduleLogic;

namespace selraRen.Model {
    public static class WeeklyScheduleHelper {
        /// <summary>
        /// Weeks start on Monday: Sunday gives (7 - 1) % 7 = 6 days back, and Wednesday gives 2.
        /// The .Date call then drops the time, so the result is Monday at midnight.
        /// </summary>
        public static DateTime StartOfWeek(this DateTime forDate) {
            int dayOfWeek = (7 + ((int) forDate.DayOfWeek - 1)) % 7;
            return forDate.AddDays(-dayOfWeek).Date;
        }

        private static Dictionary<WeeklySchedule, List<ScheduleEvent>> LocalData =
            new Dictionary<WeeklySchedule, List<ScheduleEvent>>();

        /// <summary>
        /// Read afresh on every access, so the several uses within Current or Next may see slightly
        /// different times.
        /// </summary>
        static DateTime Now => DateTime.Now;

        public static List<ScheduleEvent> Events(this WeeklySchedule self) {
            if (!LocalData.ContainsKey(self)) {
                LocalData.Add(self, new List<ScheduleEvent>());
            }

            return LocalData[self];
        }

        /// <summary>
        /// Returns null when no event covers the present instant.
        /// </summary>
        public static ScheduleEvent Current(this WeeklySchedule self) {
            return self.All(Now - WeeklySchedule.LengthOfWeek, Now)
                .FirstOrDefault(someEvent => someEvent.start <= Now && someEvent.end > Now);
        }

        public static ScheduleEvent Next(this WeeklySchedule self) {
            return self.All(Now, Now + WeeklySchedule.LengthOfWeek)
                .FirstOrDefault(someEvent => someEvent.start > Now);
        }

        /// <summary>
        /// Stored events share the week of the first one; each copy is moved by whole weeks from
        /// that week's start to the week being built, and is kept when it overlaps the requested span.
        /// </summary>
        public static ScheduleEvent[] All(this WeeklySchedule self, DateTime noEarlierThan, DateTime noLaterThan) {
            List<ScheduleEvent> thisWeek = new List<ScheduleEvent>();

            // If the request starts two weeks after the reference week, the first pass moves every
            // stored event by 14 days and the next by 21. This continues until a week start
            // reaches noLaterThan.
            var weekStart = StartOfWeek(noEarlierThan);
            var storedWeekStart = StartOfWeek(Events(self).Count > 0 ? Events(self)[0].start : Now);

            while (weekStart < noLaterThan) {
                var difference = weekStart - storedWeekStart;

                foreach (ScheduleEvent someEvent in Events(self)) {
                    var adjusted = someEvent.MovedBy(difference);
                    if (adjusted.end > noEarlierThan && adjusted.start < noLaterThan) {
                        thisWeek.Add(adjusted);
                    }
                }

                weekStart += WeeklySchedule.LengthOfWeek;
            }

            return thisWeek.ToArray();
        }

        public static void Apply(this WeeklySchedule self, ScheduleEvent newEvent) {
            // Returning early on null matters because Clear passes missing pre or post parts here.
            if (newEvent == null) {
                return;
            }

            newEvent = AdjustWeek(self, newEvent);

            Clear(self,
                newEvent);

            // Inserting before the first event that starts at or after the new end keeps the list
            // in start order, provided it was already ordered.
            ScheduleEvent next = Events(self).FirstOrDefault(someEvent => someEvent.start >= newEvent.end);
            if (next == null) {
                Events(self).Add(newEvent);
                return;
            }

            var position = Events(self).IndexOf(next);
            Events(self).Insert(position, newEvent);
        }

        private static ScheduleEvent AdjustWeek(this WeeklySchedule self, ScheduleEvent outsider) {
            var difference = StartOfWeek(Events(self).Count > 0 ? Events(self)[0].start : Now) -
                             StartOfWeek(outsider.start);

            return outsider.MovedBy(difference);
        }

        public static void
            Clear(this WeeklySchedule self, ScheduleEvent unplannedTime)
        {
            // Aligning here as well lets Clear be called directly with an event from any week.
            unplannedTime = AdjustWeek(self, unplannedTime);

            // The overlaps are copied with ToArray because the loop removes from and adds to the
            // same list. Example: a stored 08:00–17:00 event cleared by 12:00–13:00 is removed,
            // and 08:00–12:00 and 13:00–17:00 are re-applied with its value.
            foreach (ScheduleEvent affected in Events(self).Where(someEvent =>
                         unplannedTime.start < someEvent.end && unplannedTime.end > someEvent.start).ToArray()) {
                var pre = affected.start < unplannedTime.start
                    ? new ScheduleEvent(affected.start, affected.NumericValue, unplannedTime.start)
                    : null;

                var post = affected.end > unplannedTime.end
                    ? new ScheduleEvent(unplannedTime.end, affected.NumericValue, affected.end)
                    : null;

                Events(self).Remove(affected);
                Apply(self, pre);
                Apply(self, post);
            }
        }

        /// <summary>
        /// Events are stored as given, without week alignment or ordering, so the first entry of
        /// newData sets the reference week.
        /// </summary>
        public static void ReplaceAll(this WeeklySchedule self, ScheduleEvent[] newData) {
            Events(self).Clear();
            Events(self).AddRange(newData);
        }

        public static WeeklySchedule WithEvents(ScheduleEvent[] theEvents) {
            var result = new WeeklySchedule();
            Events(result).AddRange(theEvents);
            return result;
        }
    }
}
