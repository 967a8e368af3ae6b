/*
 * Delegate that takes a UTC DateTime and returns the converted DateTime.
 */
using System;

namespace ScheduleLogic
{
  public delegate DateTime LocalTimeConverter(DateTime utcTime);
}
