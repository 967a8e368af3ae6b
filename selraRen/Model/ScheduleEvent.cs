/*
 * Defines an immutable time interval carrying a numeric value, where booleans are stored as 1 or
 * 0. Factories build events from time-of-day strings, placed on today or on a weekday of the
 * current Monday-based week. Equality compares start, end and value.
 */
using System;

namespace selraRen.Model {
    public class ScheduleEvent {
        public readonly DateTime start;

        public readonly DateTime end;

        /// <summary>
        /// Both ends are DateTime.MinValue and the value is NaN.
        /// </summary>
        public static ScheduleEvent Never = new ScheduleEvent(DateTime.MinValue, Double.NaN, DateTime.MinValue);

        public double NumericValue { get; private set; }

        public bool BinaryValue {
            // Any non-zero value reads as true, including NaN.
            get { return NumericValue != 0; }
            private set {
                NumericValue = value == true ? 1 : 0;
            }
        }

        public ScheduleEvent(DateTime from, double value, DateTime until) {
            start = from;
            end = until;
            NumericValue = value;
        }

        public static DateTime StartOfWeek(DateTime? forDate = null) {
            if (forDate == null) forDate = DateTime.Now.Date;

            // Days back to Monday. For Sunday (0), (7 + (0 - 1)) % 7 = 6. For Wednesday (3), (7 +
            // 2) % 7 = 2.
            int diff = (7 + (forDate.Value.DayOfWeek - DayOfWeek.Monday)) % 7;
            return forDate.Value.AddDays(-diff).Date;
        }

        /// <summary>
        /// Times such as "08:30" go through TimeSpan.Parse, which throws on malformed text. A null
        /// value becomes NaN, and an endTime earlier than startTime gives an end before the start.
        /// </summary>
        public static ScheduleEvent ForDay(string startTime, float? value, string endTime) {
            var startOfCurrentDay = DateTime.Now.Date;
            return new ScheduleEvent(startOfCurrentDay + TimeSpan.Parse(startTime), value ?? Double.NaN,
                startOfCurrentDay + TimeSpan.Parse(endTime));
        }

        public static ScheduleEvent ForWeek(DayOfWeek day, string startTime, float? value, string endTime) {
            DateTime startOfWeek = StartOfWeek();
            // Converts DayOfWeek to an offset from Monday. Sunday (0) maps to 6, Monday (1) to 0
            // and Friday (5) to 4.
            var forWeekday = startOfWeek.AddDays((int)day == 0 ? 6 : (int)day - 1);

            return new ScheduleEvent(
                forWeekday + TimeSpan.Parse(startTime),
                value ?? float.NaN,
                forWeekday + TimeSpan.Parse(endTime)
            );
        }

        /// <summary>
        /// Stores true as 1 and false as 0 through the numeric constructor.
        /// </summary>
        public ScheduleEvent(DateTime from, bool value, DateTime until) : this(from, value ? 1 : 0, until) {
        }

        /// <returns>New schedule event whose start and end are both shifted by the specified offset</returns>
        public ScheduleEvent MovedBy(TimeSpan offset) => new ScheduleEvent(start + offset, NumericValue, end + offset);


        /// <summary>
        /// double.Equals treats NaN as equal to NaN, unlike ==, so two events with NaN values and
        /// the same times compare equal.
        /// </summary>
        public override bool Equals(object obj) {
            var otherEvent = obj as ScheduleEvent;
            return otherEvent != null &&
                otherEvent.start == start &&
                otherEvent.end == end &&
                otherEvent.NumericValue.Equals(NumericValue);
        }

        /// <summary>
        /// Equal fields give equal sums, which keeps the hash consistent with Equals, NaN values
        /// included.
        /// </summary>
        public override int GetHashCode() {
            return start.GetHashCode() + end.GetHashCode() + NumericValue.GetHashCode();
        }

    }
}
