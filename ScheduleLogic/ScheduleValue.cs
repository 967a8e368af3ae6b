/*
 * Defines the value a schedule reports at a moment and when it next changes, with shared
 * constants. Also defines the raw record that carries a schedule's times, values, day definition,
 * name, priority and type name between the notation and the schedule classes. Empty uses NaN and
 * DateTime.MaxValue to mean no value and no change.
 */
using System;


namespace ScheduleLogic
{
	public struct ScheduleValue
	{
		public readonly double current;
		public readonly DateTime nextChange;

		public ScheduleValue(double theValue, DateTime change, double nextValue)
		{
			current = theValue;
			nextChange = change;
		}

		public static ScheduleValue Empty => new ScheduleValue(double.NaN, DateTime.MaxValue, double.NaN);

		public static readonly TimeSpan weekLength = new TimeSpan(7, 0, 0, 0);
		public static readonly TimeSpan dayLength = new TimeSpan(1, 0, 0, 0);

		/// <summary>
		/// Used wherever no priority is given, such as for the weekly schedule and for records
		/// built without one.
		/// </summary>
		public const byte DefaultPriority = 16;

		public const double Default = double.NaN;
	}


	public class RawIScheduleData
	{
		public readonly uint[] eventsTimes;
		public readonly double[] eventsValues;
		public readonly object daysDefinition;
		public readonly string name;
		public readonly byte bacnetPriority;
		public readonly string typeId;

		/// <param name="definition">null for weekly scheduling</param>
		public RawIScheduleData(string ofType, uint[] times, double[] values, object definition, string withName,
			byte withPriority = ScheduleValue.DefaultPriority)
		{
			typeId = ofType;
			eventsTimes = times;
			eventsValues = values;
			daysDefinition = definition;
			name = withName;
			bacnetPriority = withPriority;
		}

		public static RawIScheduleData Empty = new RawIScheduleData("Empty", new uint[0], new double[0], new object[0], "", ScheduleValue.DefaultPriority);
	}
}
