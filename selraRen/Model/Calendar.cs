/*
 * Holds a calendar's day schedules and three flags exactly as passed to the constructor, and the
 * ICalendar accessors return them unchanged, with the array itself returned by reference from
 * Days.
 */
using ScheduleLogic;

namespace selraRen.Model
{
    public class Calendar : ICalendar
    {
        ISchedule[] days;
        bool isActive, isEnabled, isOverridden;

        public Calendar(ISchedule[] days, bool isActive, bool isEnabled, bool isOverridden)
        {
            this.days = days;
            this.isActive = isActive;
            this.isEnabled = isEnabled;
            this.isOverridden = isOverridden;
        }
        public ISchedule[] Days()
        {
            return days;
        }

        public bool IsActiveNow()
        {
            return isActive;
        }
        public bool IsEnabled()
        {
            return isEnabled;
        }

        public bool IsOverridden()
        {
            return isOverridden;
        }
    }
}
