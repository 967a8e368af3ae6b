/*
 * Implements the ISchedule contract by combining one weekly schedule with an ordered list of
 * special-event schedules. It also stores a default value as a double, readable either as a number
 * or as a boolean. Current lets special events override the weekly schedule. Next weighs two
 * candidates across all schedules: an event ending before the current one, and the soonest
 * upcoming event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ScheduleLogic;

namespace selraRen.Model {
    public class Schedule : ScheduleLogic.ISchedule {
        /// <summary>
        /// The lowest of BACnet's sixteen priority levels; the explicit ISchedule.Priority always
        /// reports it.
        /// </summary>
        public const byte DefaultBacnetPriority = 16;
        public WeeklySchedule Weekly { get; } = new WeeklySchedule();

        public List<ScheduleLogic.ISchedule> SpecialEvents { get; } = new List<ScheduleLogic.ISchedule>();

        public Choice AvailableCalendars = Choice.Empty(null, true);
        /// <summary>
        /// Shared backing value for both NumericDefault and BinaryDefault.
        /// </summary>
        private double defaultValue;
        public Choice ValueRestrictions;
        byte ISchedule.Priority { get { return DefaultBacnetPriority; } }

        string ISchedule.Name { get { return ""; } }

        public readonly Type outputType;

        /// <summary>
        /// The get-only auto-properties are reassigned here, replacing their initializer values.
        /// The special-event array is copied into a new list, and a null array gives an empty list.
        /// </summary>
        public Schedule(Type withOutputType, ScheduleEvent[] withWeeklyEvents, ScheduleLogic.ISchedule[] withSpecialEvents = null) {
            outputType = withOutputType;
            Weekly = WeeklyScheduleHelper.WithEvents(withWeeklyEvents);
            SpecialEvents = withSpecialEvents?.ToList() ?? new List<ISchedule>();
        }

        public double NumericDefault { get { return defaultValue; } set { defaultValue = value; } }

        public bool BinaryDefault {
            get {
                // Any non-zero value reads as true, including NaN.
                return defaultValue != 0;
            }

            set {
                // Stores true as 1 and false as 0, so a later NumericDefault read returns exactly
                // 1 or 0.
                defaultValue = value == true ? 1 : 0;
            }
        }

        public ScheduleEvent Current() {

            // Special events are checked in list order, and the first one reporting a current
            // event wins. Current is called a second time on it; the weekly schedule is used only
            // when no special event applies.
            var maybeSpecialEventFound = SpecialEvents.FirstOrDefault(schedule => schedule.Current() != null);
            return maybeSpecialEventFound?.Current() ?? WeeklyScheduleHelper.Current(Weekly);
        }

        public ScheduleEvent Next() {
            List<ISchedule> everyEvent = new List<ISchedule>(SpecialEvents) { Weekly };
            // With no current event, DateTime.MinValue is used, so no schedule can end before it.
            var endOfCurrent = Current()?.end ?? DateTime.MinValue;
            // Walks the special events and then the weekly schedule, and takes the current event
            // of the first one whose current event ends before the overall current event ends.
            var soonestNextEvent = everyEvent.FirstOrDefault(someSchedule=> (someSchedule.Current()?.end ??  DateTime.MinValue) < endOfCurrent
                )?.Current();
            // Left at MaxValue, so the filter below only drops schedules whose Next is null.
            var nearestDate = DateTime.MaxValue;
            // The schedule whose next event starts soonest is taken; on a tie, the earlier in the list.
            var nextEvent = everyEvent.OrderBy(someSchedule => someSchedule.Next()?.start ?? DateTime.MaxValue)
                .FirstOrDefault(someSchedule => (someSchedule.Next()?.start ?? DateTime.MaxValue) < nearestDate
                )?.Next();

            // An earlier-ending event is returned when there is no next event, or when that next
            // event starts after the current event ends.
            if (soonestNextEvent != null) {
                if (nextEvent == null || nextEvent.start > endOfCurrent) {
                    return soonestNextEvent; // "next" event is bogus so use the soon event instead
                }
            }
            // Without an earlier-ending event, the soonest next event is the answer.
            if (soonestNextEvent == null && nextEvent != null) {
                return nextEvent;
            }
            if (soonestNextEvent == null && nextEvent == null) {
                return null;
            }

            throw new NotImplementedException("need to implement checking priority once we have special events");

        }

        /// <summary>
        /// Only the weekly schedule contributes here; special events are not consulted.
        /// </summary>
        public ScheduleEvent[] All(DateTime since, DateTime until) => WeeklyScheduleHelper.All(Weekly, since, until);


        /// <summary>
        /// Clears and refills the same list instance, so holders of SpecialEvents see exactly the
        /// new events, in their given order.
        /// </summary>
        public void ReplaceAllSpecialEvents(ISchedule[] newEvents) {
            SpecialEvents.Clear();
            SpecialEvents.AddRange(newEvents);
        }

        public EventsTable Values { get; }


        public bool NearestRelevantDay(DateTime since, out DateTime nearestOccurence) { throw new NotImplementedException(); }
        public ScheduleValue Calculate(DateTime forMoment) { throw new NotImplementedException(); }

        bool ScheduleLogic.ISchedule.ApplyRawData(RawIScheduleData from) { throw new NotImplementedException(); }

        RawIScheduleData ScheduleLogic.ISchedule.ExtractRawData() { throw new NotImplementedException(); }
    }
}
