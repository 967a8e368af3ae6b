/*
 * Compares doubles with CompareTo, so NaN counts as equal to NaN, which the == operator does not
 * do.
 */
using System;

namespace ScheduleLogic
{
	public static class DoubleComparer
	{
		public static bool IsEqualTo(this double some, double other)
		{
			return some.CompareTo(other) == 0;
		}

		public static bool IsDifferentThan(this double some, double other)
		{
			return some.CompareTo(other) != 0;
		}
	}
}
