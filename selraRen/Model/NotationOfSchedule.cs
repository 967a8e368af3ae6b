/*
 * Converts a Schedule to and from its SerializableForm notation. The weekly events and each
 * special event are flattened by SerializeEvents into parallel arrays of second offsets from the
 * start of their week or day, where a NaN value marks the point at which an event ends and no
 * other starts. ParseEvents rebuilds events from such arrays. On reading, the offsets are laid
 * onto the current week or the current day, so only the time within the period survives a round
 * trip. Reading failures are logged and reported through the bool result instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ScheduleLogic;
using Framework.Serialization;

namespace selraRen.Model
{
    /// <summary>
    /// Schedule notation is using std::serializable and is assuming fixed date of the events that arrives
    /// within the bacnet serialized variants. Normal, special events and exceptions.
    /// </summary>
    public static class NotationOfSchedule
    {
        private delegate DateTime StartDateFunction(DateTime insidePeriod);

        static StartDateFunction WeekStart = someTime => WeeklyScheduleHelper.StartOfWeek(someTime);
        /// <summary>
        /// SerializeEvents checks delegate equality with this field to choose a one-day period
        /// instead of a seven-day one, so special events must be passed this exact field.
        /// </summary>
        static StartDateFunction DayStart = someTime => someTime.Date;

        public static SerializableForm WithSchedule(this SerializableForm.StaticExtensionAnchor _, ulong elementPersistentId, Schedule toBeSerialized)
        {
            // Slots: 0 is the element id, 1 is the change times, 2 is the values and 3 is the
            // output type name that ExtractSchedule reads.
            var scheduleForm = new SerializableForm(DataMarker.Schedule, new object[4]);
            scheduleForm.data[0] = elementPersistentId;
            // Any output type other than bool is written as "Double".
            scheduleForm.data[3] = toBeSerialized.outputType == typeof(bool) ? "Bool" : "Double";
            SerializeEvents(toBeSerialized.Weekly.Events(), WeekStart, out uint[] changeTimes, out double[] values);

            scheduleForm.data[1] = changeTimes;
            scheduleForm.data[2] = values;

            scheduleForm.elements = new SerializableCollection();

            // Each special event becomes its own child form, in the order of SpecialEvents,
            // followed by one choice form when ValueRestrictions is set.
            foreach (var specialEvent in toBeSerialized.SpecialEvents)
            {
                scheduleForm.elements.Add(SpecialEventForm(specialEvent));
            }

            var valueRestrictions = toBeSerialized.ValueRestrictions;
            if (valueRestrictions != null)
            {
                scheduleForm.elements.Add(SerializableForm.Make.WithChoice(valueRestrictions, 0));
            }

            return scheduleForm;
        }

        /// <summary>
        /// Example: on the first day of the week, events 08:00-12:00 with value 1 and 13:00-17:00
        /// with value 0 give changeTimes [28800, 43200, 46800, 61200] and values [1, NaN, 0, NaN].
        /// </summary>
        static void SerializeEvents(List<ScheduleEvent> events, StartDateFunction periodStart, out uint[] changeTimes, out double[] values)
        {
            var changeValues = new List<(TimeSpan, double)>(); //timeSpan since the period start / time-button value

            // The list is sorted in place so that gaps can be found by comparing neighbours, which
            // reorders the caller's list.
            events.Sort((some, other) => DateTime.Compare(some.start, other.start));

            for (int index = 0; index < events.Count; index++)
            {
                var scheduleEvent = events[index];
                // Each event is measured from the start of its own week or day, not from the first
                // event's.
                var periodStartTime = periodStart(scheduleEvent.start);

                changeValues.Add((scheduleEvent.start - periodStartTime, scheduleEvent.NumericValue));

                // For the last event, an end marker is written only if it ends before the end of
                // the period. An event that runs to the period end gets no marker, and ParseEvents
                // then extends it to periodLength.
                if (index >= events.Count - 1)
                {
                    // The end is compared with the end of the period: a day for special events, a
                    // week otherwise.
                    if (scheduleEvent.end < periodStartTime + TimeSpan.FromDays(periodStart == DayStart ? 1 : 7))
                    {
                        changeValues.Add((scheduleEvent.end - periodStartTime, double.NaN));
                    }

                    break;
                }

                // When the next event starts exactly at this one's end, its start offset already
                // closes this event.
                if (events[index + 1].start != scheduleEvent.end)
                {
                    //event valid periods are not continuous, thus add an entry for the event that is to take place after this one
                    changeValues.Add((scheduleEvent.end - periodStartTime, double.NaN));
                }
            }

            // Offsets are truncated to whole seconds.
            changeTimes = changeValues.Select(change => (uint)change.Item1.TotalSeconds).ToArray();
            values = changeValues.Select(change => change.Item2).ToArray();
        }


        /// <summary>
        /// Translate the serialized form which is designed to represents
        /// weekly schedule of values logic. Event entries are built of the
        /// whole bacnet application. Several hardcoded on-off values are considered when all
        /// the different values are evaluated.
        /// </summary>
        /// <param name="dataForm"></param>
        /// <param name="extracted"></param>
        /// <returns></returns>
        public static bool ExtractSchedule(this SerializableForm dataForm, out Schedule extracted)
        {
            // Returns the first child whose dynamic choice has the given Id, or null when there
            // are no children or none matches.
            Choice SearchChildElementForChoice(string withId)
            {
                if (dataForm.elements == null)
                {
                    return null;
                }

                foreach (SerializableForm dataFormElement in dataForm.elements)
                {
                    if (dataFormElement.ExtractDynamicChoice(out Choice choice))
                    {
                        //evaluate only if it is a "ChoiceOf"
                        if (choice.Id == withId)
                        {
                            return choice;
                        }
                    }
                }

                return null;
            }

            // Children that do not parse as special events, such as the choice forms, are skipped.
            ISchedule[] ExtractSpecialEvents()
            {
                if (dataForm.elements == null)
                {
                    return new ISchedule[0];
                }

                var specials = new List<ISchedule>();
                foreach (SerializableForm dataFormElement in dataForm.elements)
                {
                    if (TryParseToSpecialEvent(dataFormElement, out var found))
                    {
                        specials.Add(found);
                    }
                }

                return specials.ToArray();
            }

            // Weekly offsets are anchored to the start of the current week.
            ScheduleEvent[] TranslateToWeeklyEvents(object times, object values) => ParseEvents(times, values, WeeklyScheduleHelper.StartOfWeek(DateTime.Now), WeeklySchedule.LengthOfWeek);

            extracted = null;

            // A wrong marker returns false without logging.
            if (dataForm.marker != DataMarker.Schedule)
            {
                return false;
            }

            try
            {
                Type valuesType;

                // A type name other than these two, or a value that is not a string, throws, and
                // the catch below turns this into a false result.
                switch ((string)dataForm.data[3])
                {
                    case "Bool":
                        valuesType = typeof(bool);
                        break;
                    case "Double":
                        valuesType = typeof(double);
                        break;
                    default:
                        throw new ArgumentException(String.Format("Not supported output type for schedule: {0}", dataForm.data[3]));
                }

                var weeklyEvents = TranslateToWeeklyEvents(dataForm.data[1], dataForm.data[2]);
                var specialEvents = ExtractSpecialEvents();
                extracted = new Schedule(valuesType, weeklyEvents, specialEvents);

                // Either property is left null when no child choice has that Id.
                extracted.ValueRestrictions = SearchChildElementForChoice("labels");
                extracted.AvailableCalendars = SearchChildElementForChoice("calendars");

                return true;
            }
            catch (Exception parsingFailed)
            {
                Log.Error("failed to deserialize schedule data", parsingFailed);
                return false;
            }
        }

        static SerializableForm SpecialEventForm(ISchedule specialEvent)
        {
            // Slots 3 and 4 hold the times and values, so the array from IrregularDaysNotation
            // must have at least five slots.
            var specialEventForm = new SerializableForm(DataMarker.Schedule, ScheduleData.IrregularDaysNotation(specialEvent));

            SerializeEvents(specialEvent.Events(), DayStart, out uint[] changeTimes, out double[] values);

            specialEventForm.data[3] = changeTimes;
            specialEventForm.data[4] = values;
            return specialEventForm;
        }

        static bool TryParseToSpecialEvent(SerializableForm someData, out ISchedule found)
        {
            if (someData == null || someData.data == null || !ScheduleData.ExtractIrregularSchedule(someData.data, out var emptySpecialEvent))
            {
                found = null;
                return false;
            }

            try
            {
                // Offsets are laid onto today's date with a 24-hour period.
                found = DailyScheduleHelper.Adjust(
                    emptySpecialEvent.Name,
                    emptySpecialEvent.Priority,
                    emptySpecialEvent,
                    ParseEvents(someData.data[3], someData.data[4], DateTime.Now.Date, new TimeSpan(24, 00, 00))
                );
                return true;
            }
            catch
            {
                // A malformed special event is dropped without logging, and the rest of the
                // schedule still loads.
                found = null;
                return false;
            }
        }

        /// <summary>
        /// Entries whose value is NaN only close the previous event. Example: times [28800, 43200,
        /// 46800, 61200] and values [1, NaN, 0, NaN] give events 08:00-12:00 with value 1 and
        /// 13:00-17:00 with value 0. The values array must be at least as long as times.
        /// </summary>
        static ScheduleEvent[] ParseEvents(object timesContainer, object valuesContainer, DateTime periodStart, TimeSpan periodLength)
        {
            var times = ContainerToArrayOf<uint>(timesContainer);
            var values = ContainerToArrayOf<double>(valuesContainer);
            var scheduleEvents = new List<ScheduleEvent>();

            for (int index = 0; index < times.Length; index++)
            {
                if (!double.IsNaN(values[index]))
                {
                    //ignore events end mark(for the time events are not continuous)
                    var eventStart = periodStart + TimeSpan.FromSeconds(times[index]);
                    var hasNextPeriod = times.Length > index + 1;
                    // The final entry has no following time, so its event runs to periodStart +
                    // periodLength.
                    var eventEnd = periodStart + (hasNextPeriod ? TimeSpan.FromSeconds(times[index + 1]) : periodLength);

                    scheduleEvents.Add(new ScheduleEvent(eventStart, values[index], eventEnd));
                }
            }

            return scheduleEvents.ToArray();
        }

        internal static T[] ContainerToArrayOf<T>(object container)
        {
            // The container must be an object[]. Each element is unboxed with an exact-type cast,
            // so a boxed int read as uint throws InvalidCastException.
            var unknownArray = ((object[])container);
            var typeArray = new T[unknownArray.Length];

            for (int unpack = 0; unpack < unknownArray.Length; unpack++)
            {
                typeArray[unpack] = (T)unknownArray[unpack];
            }
            return typeArray;
        }
    }
}
