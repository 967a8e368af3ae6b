/*
 * Converts schedules to and from the object-array notation. Weekly data is written as id, times,
 * values and output type name. Irregular days are written as type name, name, day definition,
 * times, values and priority, and lexicons as keys with their display names. Most readers catch
 * every failure and report it as false with an empty result. Irregular days are rebuilt by
 * choosing the class from the stored type name and giving it the raw data.
 */
using System;
using System.Collections;

namespace ScheduleLogic
{
	internal static class ScheduleData
	{
		internal static object[] WeeklyNotation(this WeeklySchedule weekly, UInt64 withPersistentId, Type withOutputType)
		{
			var data = ((ISchedule)weekly).ExtractRawData();
			return new object[]
			{
				withPersistentId,
				data.eventsTimes,
				data.eventsValues,
				withOutputType.Name
			};
		}

		/// <summary>
		/// The order of elements matters: ParseIrregularDay reads the type name at 0, the name at
		/// 1, the definition at 2, the times at 3, the values at 4 and the priority at 5.
		/// </summary>
		internal static object[] IrregularDaysNotation(this ISchedule eventData)
		{
			var data = eventData.ExtractRawData();
			return new object[]
			{
				eventData.GetType().Name,    // Type
				eventData.Name,               // 0
				data.daysDefinition,         // IntArray or name of calendar or other dynamic choice?
				data.eventsTimes,            // 1
				data.eventsValues,           // 2
				eventData.Priority
			};
		}

		internal static bool ExtractExceptionalDay(this RawIScheduleData compressedData, out ISchedule created)
		{
			ISchedule Create()
			{
				switch (compressedData.typeId)
				{
					case nameof(ExceptionalDays):
						return new ExceptionalDays();
					case nameof(DaysFromCalendar):
						return new DaysFromCalendar();
					default:
						throw new NotSupportedException("Not supported type of irregular day");
				}
			}

			try
			{
				created = Create();
				created.ApplyRawData(compressedData);
				return true;
			}
			catch
			{
				created = null;
				return false;
			}
		}

		/// <summary>
		/// Stops at the first entry that fails and returns false, leaving the later slots of the
		/// array null.
		/// </summary>
		internal static bool ExtractExceptionalDays(this RawIScheduleData[] exceptionalDaysData, out ISchedule[] instantiated)
		{
			instantiated = new ISchedule[exceptionalDaysData.Length];
			for (var i = 0; i < exceptionalDaysData.Length; ++i)
			{
				if (!ExtractExceptionalDay(exceptionalDaysData[i], out var exceptionalDay))
					return false; 
				instantiated[i] = exceptionalDay;
			}

			return true;
		}

		internal static bool ParseIrregularDay(this object[] data, out RawIScheduleData rawData)
		{
			try
			{
				// Each cast needs the exact boxed type. The priority must be a boxed byte, and
				// times and values must be object arrays of boxed uint and double, or the whole
				// parse fails.
				rawData = new RawIScheduleData((string)data[0], ExtractUints(data[3]), ExtractDoubles(data[4]),
					data[2], (string)data[1], (byte)data[5]);
				return true;
			}
			catch
			{
				rawData = null;
				return false;
			}
		}

		/// <summary>
		/// An unknown type name makes Create throw NotSupportedException, which the catch turns
		/// into false.
		/// </summary>
		internal static bool ExtractIrregularSchedule(this object[] data, out ISchedule extracted)
		{
			ISchedule Create() 
			{
				switch (data[0] as string)
				{
					case nameof(ExceptionalDays):
						return new ExceptionalDays();
					case nameof(DaysFromCalendar):
						return new DaysFromCalendar();
					default:
						throw new NotSupportedException("Not supported type of irregular day");
				}
			}

			try
			{
				ParseIrregularDay(data, out var rawData);
				extracted = Create();
				extracted.ApplyRawData(rawData);
				return true;
			}
			catch
			{
				extracted = null;
				return false;
			}
		}

		/// <summary>
		/// A wrapper that is not an object array makes the as cast give null, so reading Length
		/// throws; every caller catches this.
		/// </summary>
		private static uint[] ExtractUints(object wrapper)
		{
			var wrappedData = wrapper as Object[];
			var uints = new uint[wrappedData.Length];
			for (var s = 0; s < uints.Length; s++)
				uints[s] = (uint)wrappedData[s];

			return uints;
		}

		private static double[] ExtractDoubles(object wrapper)
		{
			var wrappedData = wrapper as Object[];
			var doubles = new double[wrappedData.Length];
			for (var s = 0; s < doubles.Length; s++)
				doubles[s] = (double)wrappedData[s];

			return doubles;
		}

		/// <summary>
		/// Builds a lexicon record in the layout that ExtractLexicon reads back: the id at 1, the
		/// keys at 3 and their display names at 4. Both arrays are filled in the Hashtable's
		/// enumeration order, so they stay paired by index.
		/// </summary>
		internal static Object[] ScheduleLexiconData(this Hashtable basicData, string lexiconId)
		{
			var length = basicData.Count;

			var values = new Object[length];
			var indexNames = new string[length];
			var i = 0;
			foreach (Object value in basicData.Keys)
			{
				values[i] = value;
				indexNames[i] = basicData[value].ToString();
				++i;
			}

			return new Object[]
			{
				(byte)255,
				lexiconId,
				"null",
				values,
				indexNames
			};
		}

		/// <summary>
		/// Only the times at index 1 and the values at index 2 are read, yet at least four elements
		/// are required; a shorter array is logged and reported as false.
		/// </summary>
		internal static bool ParseRegularWeek(object[] freshData, out RawIScheduleData parsed)
		{
			try
			{
				if (freshData.Length < 4)
				{
					Dependencies.LogError($"Wrong data size in schedule form: {freshData.Length}");
					throw new ArgumentException();
				}

				parsed = new RawIScheduleData(typeof(WeeklySchedule).ToString(), ExtractUints(freshData[1]),
					ExtractDoubles(freshData[2]), null, "Regular Week");
				return true;
			}
			catch
			{
				parsed = null;
				return false;
			}
		}

		/// <summary>
		/// Duplicate keys make Hashtable.Add throw, so a lexicon with repeated values fails as a
		/// whole and is logged.
		/// </summary>
		internal static bool ExtractLexicon(Object[] freshData, out Hashtable result, out string id)
		{
			try
			{
				var values = (Object[])freshData[3];
				var names = (string[])freshData[4];
				result = new Hashtable(values.Length);
				for (var i = 0; i < values.Length; ++i)
					result.Add(values[i], names[i]);
				id = freshData[1]?.ToString();
				return true;
			}
			catch
			{
				result = null;
				id = string.Empty;
				Dependencies.LogError("Wrong lexicon data");
				return false;
			}
		}
	}
}
