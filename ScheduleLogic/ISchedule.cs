/*
 * Declares a schedule: its events table, name and priority, value calculation for a moment,
 * nearest relevant day search, and internal raw-data import and export.
 */
using System;

namespace ScheduleLogic
{
  public interface ISchedule
  {
    EventsTable Values { get; }

    bool NearestRelevantDay(DateTime since, out DateTime nearestOccurence);

    ScheduleValue Calculate(DateTime forMoment);

    string Name { get;  }

    byte Priority { get; }

    internal bool ApplyRawData(RawIScheduleData compressedData);

    internal RawIScheduleData ExtractRawData();
  }
}
