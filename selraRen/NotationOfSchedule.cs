/*
 * Converts schedules to and from SerializableForm. WithSchedule writes the weekly events as
 * parallel arrays of values and second offsets from the start of the week. It adds each special
 * event as a child form with offsets from midnight, and appends value restrictions as a choice
 * child. ExtractSchedule reverses this: it rebuilds weekly events against the current week and
 * special events against today, and picks up choice children by id. SerializeEvents and
 * ParseEvents are the paired encoder and decoder, and a NaN value marks an interval with no event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Framework.Serialization;
using selraRen.Model;
using ScheduleLogic;

namespace selraRen
{
	/// <summary>
	/// Translation between iFix schedule objects and data exchange model
	/// </summary>
	public static class NotationOfSchedule
	{
		#region producing SerializableForm

		public const DataMarker ScheduleMarker = DataMarker.unityEvents;
		
		public static SerializableForm WithSchedule (this SerializableForm.StaticExtensionAnchor e,
													 ulong elementPersistentId, Model.Schedule toBeSerialized)
		{
			// Slots are 0 id, 1 change times, 2 values and 3 output type, "Bool" or "Double" as
			// ExtractSchedule requires.
			SerializableForm serializableForm = new SerializableForm(ScheduleMarker, new object[4]);
			serializableForm.data[0] = elementPersistentId;
			// Any output type other than bool is written as "Double".
			serializableForm.data[3] = toBeSerialized.outputType == typeof(bool) ? "Bool" : "Double";
			// Each offset counts from the start of the week that holds the event.
			SerializeEvents(toBeSerialized.Weekly.Events(), WeekStart, out uint[] changeTimesInSeconds, 
							out double[] weekdayValues);
			serializableForm.data[1] = changeTimesInSeconds;
			serializableForm.data[2] = weekdayValues;

			serializableForm.elements =  new SerializableCollection();
			foreach (ISchedule specialEvent in toBeSerialized.SpecialEvents)
			{
				serializableForm.elements.Add(SpecialEventForm(specialEvent));
			}

			// Skipped when there are no restrictions, so the child list may hold only special
			// event forms.
			if (toBeSerialized.ValueRestrictions is {} valueLabels)
			{
				SerializableForm restrictionsElement = NotationOfDynamicChoice.WithChoice(
					SerializableForm.Make, valueLabels, 0);
				serializableForm.elements.Add(restrictionsElement);
			}
		
			return serializableForm;
		}

		private static void SerializeEvents(List<ScheduleEvent> events, StartDateFunction periodStart, 
											out uint[] changeTimes, out double[] values)
		{
			List<(TimeSpan atTime, double toValue)> changes = new List<(TimeSpan atTime, double toValue)>();
			// Sorts the caller's list in place, because gaps are found by comparing neighbouring
			// events.
			events.Sort((some, other) => DateTime.Compare(some.start, other.start));
			for (int i = 0; i < events.Count; i++)
			{
				ScheduleEvent item = events[i];
				// Worked out for each event, so every event is placed relative to the period
				// holding its own start.
				DateTime startOfPeriod = periodStart(item.start);
				changes.Add((atTime: item.start - startOfPeriod, toValue: item.NumericValue));
				if (i >= events.Count - 1)
				{
					// A NaN value marks a return to the default value. A trailing NaN is only
					// written when the last event ends before the end of its period, a day or a week.
					if (item.end < startOfPeriod + TimeSpan.FromDays(periodStart == DayStart ? 1 : 7)) // special out of week -> revert value
						changes.Add((atTime: item.end - startOfPeriod, toValue: double.NaN));
					break;
				}

				// A gap between one event's end and the next one's start gets a NaN entry. Example
				// for a day: 08:00–12:00 at 5 and 13:00–17:00 at 7 give times [28800, 43200,
				// 46800, 61200] and values [5, NaN, 7, NaN].
				if (events[i + 1].start != item.end) // between -> revert value
				{
					changes.Add((atTime: item.end - startOfPeriod, toValue: double.NaN));
				}
			}
			
			// The cast drops fractions of a second, so 90.7 s becomes 90.
			changeTimes	= changes.Select(change => (uint)change.atTime.TotalSeconds).ToArray();
			values		= changes.Select(change => change.toValue).ToArray();
		}

		private static StartDateFunction WeekStart = (someTime) => 
			WeeklyScheduleHelper.StartOfWeek(someTime);
		/// <summary>
		/// SerializeEvents compares DayStart by reference to pick a one-day period, so callers must
		/// pass this same field.
		/// </summary>
		private static StartDateFunction DayStart = (someTime) => 
			someTime.Date;
		
		#endregion

		#region getting Schedule from SerializableForm
		
		/*----------------------------------------------------------------------------*/
		/// <summary>
		/// Extraction of a <see cref="Model.Schedule"/> object from a data container
		/// </summary>
		/// <param name="dataForm">container where serialized schedule data is stored</param>
		/// <param name="extracted">a new instance of <see cref="Model.Schedule"/> when successful</param>
		/// <returns>true if given data contained a valid schedule</returns>
		public static bool ExtractSchedule (this SerializableForm dataForm, out Model.Schedule extracted)
		{
			extracted = null;
			// The marker check runs before the try block, so a null form throws here instead of
			// returning false.
			if (dataForm.marker != ScheduleMarker)
				return false;
			try 
			{
				// Only the two strings written by WithSchedule are accepted; anything else throws
				// and the method returns false.
				Type dataType = ((string)dataForm.data[3]) switch 
				{ 
					"Bool" => typeof(bool),
					"Double" => typeof(double),
					_ => throw new ArgumentException(
						 $"Not supported output type for schedule: {dataForm.data[3]}") 
				};

				// Weekly offsets are laid onto the week containing DateTime.Now, so the resulting
				// dates depend on when extraction runs.
				ScheduleEvent[] weeklyEvents = TranslateToWeeklyEvents(dataForm.data[1], dataForm.data[2]);
				// Every child form is tried as a special event, and children that do not parse are
				// skipped.
				ISchedule[]		specials   = ExtractSpecialEvents();
				extracted = new Model.Schedule(dataType, weeklyEvents, specials);
				// Both lookups scan the same children and take the first choice with a matching
				// Id; if none is found, the property stays null.
				extracted.ValueRestrictions  = SearchChildElementForChoice("labels");
				extracted.AvailableCalendars = SearchChildElementForChoice("calendars");
				return true;
			} 
			catch (Exception exception) 
			{ 
				Log.Error("failed to deserialize schedule data", exception);
			}
			return false;
			
			Choice SearchChildElementForChoice (string withId)
			{
				if (dataForm.elements == null)
					return null;
				foreach (object element in dataForm.elements)
				{
					// A child that is not a SerializableForm throws on the cast, and the outer
					// catch turns that into false.
					if (NotationOfDynamicChoice.ExtractDynamicChoice((SerializableForm)element, out Choice found))
					{
						if (found.Id == withId)
							return found;
					}
				}
				return null;
			}
		
			ISchedule[] ExtractSpecialEvents ()
			{
				if (dataForm.elements == null)
					return new ISchedule[0];
				List<ISchedule> found = new List<ISchedule>();
				foreach (object element in dataForm.elements)
				{
					if (TryParseToSpecialEvent((SerializableForm)element, out ISchedule parsed)) 
						found.Add(parsed);
				}
				return found.ToArray();
			}

			ScheduleEvent[] TranslateToWeeklyEvents (object times, object values) =>
				ParseEvents(times, values, WeeklyScheduleHelper.StartOfWeek(DateTime.Now), WeeklySchedule.LengthOfWeek);
		}

		private static SerializableForm SpecialEventForm (ISchedule specialEvent)
		{
			// The array from IrregularDaysNotation needs at least five slots, because slots 3 and
			// 4 are overwritten with the day's change times and values.
			SerializableForm form = new SerializableForm(
				ScheduleMarker, ScheduleData.IrregularDaysNotation(specialEvent));
			SerializeEvents(specialEvent.Events(), DayStart, 
							out uint[] changeTimesInSeconds, out double[] values);
			form.data[3] = changeTimesInSeconds;
			form.data[4] = values;
			return form;
		}

		/*----------------------------------------------------------------------------*/
		private static bool TryParseToSpecialEvent (SerializableForm someData, out ISchedule found)
		{
			// Forms that are not irregular schedules return false without throwing, so a child
			// list of mixed forms can be scanned.
			if (someData == null || someData.data == null ||
				!ScheduleData.ExtractIrregularSchedule(someData.data, out ISchedule irregularSchedule))
			{
				found = null;
				return false;
			}
			try 
			{
				// Special events are rebuilt on today's date with a 24-hour period, reading the
				// same slots 3 and 4 that SpecialEventForm fills.
				ScheduleEvent[] dailyEvents = ParseEvents(someData.data[3], someData.data[4], 
														  DateTime.Now.Date, new TimeSpan(24, 0, 0));
				found = DailyScheduleHelper.Adjust(irregularSchedule.Name, irregularSchedule.Priority,
												   irregularSchedule, dailyEvents);
				return true;
			}
			catch
			{ 
				// Any parse error makes this child count as not a special event.
				found = null;
				return false;
			}
		}

		private static ScheduleEvent[] ParseEvents (object timesContainer, object valuesContainer, 
													DateTime periodStart, TimeSpan periodLength)
		{
			// values must be at least as long as changeTimes, or the indexing below throws.
			uint[] changeTimes  = co<uint>(timesContainer);
			double[] values		= co<double>(valuesContainer);
			List<ScheduleEvent> found = new List<ScheduleEvent>();
			for (int i = 0; i < changeTimes.Length; i++)
			{
				// A NaN entry produces no event, but through the lookahead below it still ends the
				// event before it.
				if (double.IsNaN(values[i]))
					continue;
				DateTime from = periodStart + TimeSpan.FromSeconds(changeTimes[i]);
				bool hasNextChange = changeTimes.Length > i + 1;
				// Each event runs to the next change time, or to the period end for the last
				// entry. Decoding the example above from midnight gives 08:00–12:00 at 5 and
				// 13:00–17:00 at 7.
				DateTime until = periodStart + (hasNextChange
					? TimeSpan.FromSeconds(changeTimes[i + 1])
					: periodLength);
				found.Add(new ScheduleEvent(from, values[i], until));
			}
			return found.ToArray();
		}
		
		private delegate DateTime StartDateFunction (DateTime insidePeriod);

		#endregion
		
		
		
		/// <summary>
		/// Unboxes each element of an object array. Unboxing needs the exact type, so a boxed int
		/// in a uint slot throws InvalidCastException, as does a container that is not object[].
		/// </summary>
		internal static T[] co<T>(object container)
		{
			object[] items = (object[])container;
			T[] found = new T[items.Length];
			for (int i = 0; i < items.Length; i++)
			{
				found[i] = (T)items[i];
			}
			return found;
		}
	}
}
