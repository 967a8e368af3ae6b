/*
 * Declares a calendar contract with its schedule entries, active, enabled and overridden checks,
 * and an error-logger delegate.
 */
using System;

namespace ScheduleLogic
{
  public delegate void ErrorLogger(string message, Exception exception = null);

  public interface ICalendar
  {
    ISchedule[] Days();

    bool IsActiveNow();

    bool IsEnabled();

    bool IsOverridden();
  }
}
