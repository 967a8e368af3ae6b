/*
 * Sorts with a recursive merge sort over object arrays. SortChangeTimes pairs each change time
 * with its original index, sorts the pairs by time, then rewrites both caller arrays in place so
 * that each value stays with its time. SortByPriority orders schedules by ascending priority.
 * Compare decides the order for both kinds and throws for anything else.
 */
using System;

namespace ScheduleLogic
{
	internal static class Sorting
	{
		public static void SortChangeTimes(uint[] changeTimes, double[] values)
		{
			if ((changeTimes == null) || (values == null))
				return;

			// Each pair is {original index, time}; after sorting, the index picks the matching
			// value from the cloned copy.
			var objects = new uint[changeTimes.Length][];
			var unsortedValues = (double[])values.Clone();
			for (var i = 0; i < changeTimes.Length; ++i)
				objects[i] = new uint[] { (uint)i, changeTimes[i] };
			MergeSort(objects);
			for (var i = 0; i < changeTimes.Length; ++i)
			{
				changeTimes[i] = objects[i][1];
				values[i] = unsortedValues[objects[i][0]];
			}
		}

		public static void SortByPriority(this ISchedule[] exceptionalDays)
		{
			if (exceptionalDays == null)
				return;

			MergeSort(exceptionalDays);
		}

		private static void MergeSort(Object[] array)
		{
			int arr_length = array.Length;

			if (arr_length <= 1)
			{
				return;
			}

			int mid = arr_length / 2;
			var left = new Object[mid];
			var right = new Object[arr_length - mid];

			int right_index = 0;
			for (int index = 0; index < arr_length; index++)
			{
				if (index < mid)
				{
					left[index] = array[index];
				}
				else
				{
					right[right_index] = array[index];
					right_index++;
				}
			}

			MergeSort(left);
			MergeSort(right);
			Merge(left, right, array);
		}

		/// <summary>
		/// The sizes come from the target length, the same way MergeSort split it. Taking the left
		/// element on a tie keeps equal keys in their input order. Example: times 60, 0, 60 become
		/// 0, 60, 60, with the first 60's value still before the second's.
		/// </summary>
		private static void Merge(Object[] leftPart, Object[] rightPart, Object[] initialArray)
		{
			int leftSize = initialArray.Length / 2, rightSize = initialArray.Length - leftSize,
				leftIndex = 0, rightIndex = 0, arrayIndex = 0;

			void AddInOrder()
			{
				while (leftIndex < leftSize && rightIndex < rightSize)
				{
					if (Compare(leftPart[leftIndex], rightPart[rightIndex]))
					{
						initialArray[arrayIndex] = rightPart[rightIndex];
						rightIndex++;
					}
					else
					{
						initialArray[arrayIndex] = leftPart[leftIndex];
						leftIndex++;
					}

					arrayIndex++;
				}
			}

			void AppendSurplus()
			{
				while (leftIndex < leftSize)
				{
					initialArray[arrayIndex] = leftPart[leftIndex];
					leftIndex++;
					arrayIndex++;
				}

				while (rightIndex < rightSize)
				{
					initialArray[arrayIndex] = rightPart[rightIndex];
					rightIndex++;
					arrayIndex++;
				}
			}

			AddInOrder();
			AppendSurplus();
		}

		/// <summary>
		/// True means the left item is greater and must come after the right one.
		/// </summary>
		private static bool Compare(object someObject, object toCompareWith)
		{
			switch (someObject)
			{
				case ISchedule schedule:
					return schedule.Priority > (toCompareWith as ISchedule).Priority;
				case uint[] unsignedArray:
					return unsignedArray[1] > ((uint[])toCompareWith)[1];
				default:
					throw new NotSupportedException("Can't compare these objects");
			}
		}
	}
}
