/*
 * Converts schedule enum values (month, day of month, day of week, week of month) to display names
 * and back. Extension methods on an anchor type list the option names and parse a chosen name back
 * to its value. Name overloads render single values, falling back to the enum identifier. Parsing
 * ignores case and surrounding whitespace. Unknown month and day-of-month names are logged and
 * mapped to Any; unknown weekday and week-of-month names silently give the enum's zero value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ScheduleLogic;

namespace selraRen.Model {
    public static class SchedulesVocabulary {
        #region Month of Year

        /// <summary>
        /// The parameter only anchors the extension and is never read. Names come back in the
        /// enum's value order.
        /// </summary>
        public static string[] MonthOfYearOptions(this ExceptionalDays.AnchorForVocabulary _) {
            var names = new List<string>();
            foreach (ExceptionalDays.Month value in Enum.GetValues(typeof(ExceptionalDays.Month))) {
                names.Add(value.Name());
            }
            return names.ToArray();
        }

        /// <summary>
        /// Besides the twelve months, this covers the Odd, Even and Any groupings; any unlisted
        /// value renders as its identifier.
        /// </summary>
        public static string Name(this ExceptionalDays.Month monthOfYear) {
            switch (monthOfYear) {
                case ExceptionalDays.Month.January: return "January";
                case ExceptionalDays.Month.February: return "February";
                case ExceptionalDays.Month.March: return "March";
                case ExceptionalDays.Month.April: return "April";
                case ExceptionalDays.Month.May: return "May";
                case ExceptionalDays.Month.June: return "June";
                case ExceptionalDays.Month.July: return "July";
                case ExceptionalDays.Month.August: return "August";
                case ExceptionalDays.Month.September: return "September";
                case ExceptionalDays.Month.October: return "October";
                case ExceptionalDays.Month.November: return "November";
                case ExceptionalDays.Month.December: return "December";
                case ExceptionalDays.Month.Odd: return "Odd Months";
                case ExceptionalDays.Month.Even: return "Even Months";
                case ExceptionalDays.Month.Any: return "Any Month";
                default: return monthOfYear.ToString();
            }
        }

        /// <summary>
        /// Compares trimmed, lowercased names, so " odd months " matches Odd. A null forName throws
        /// on ToLower.
        /// </summary>
        public static ExceptionalDays.Month MonthOfYearValue(this ExceptionalDays.AnchorForVocabulary _, string forName) {

            foreach (ExceptionalDays.Month value in Enum.GetValues(typeof(ExceptionalDays.Month))) {
                if (value.Name().Trim().ToLower() == forName.ToLower().Trim())
                    return value;
            }

            Log.Error($"Invalid MonthOfYear: {forName}");
            return ExceptionalDays.Month.Any;
        }
        #endregion

        #region Day of Month       

        public static string[] DayOfMonthOptions(this ExceptionalDays.AnchorForVocabulary _) {            
            var names = new List<string>();
            foreach (ExceptionalDays.DayOfMonth value in Enum.GetValues(typeof(ExceptionalDays.DayOfMonth))) {
                names.Add(value.Name());
            }
            return names.ToArray();
        }

        /// <summary>
        /// Identifiers containing digits render as ordinals. Other identifiers render as the
        /// identifier followed by "Day", or "Days" for the two span-type members.
        /// </summary>
        public static string Name(this ExceptionalDays.DayOfMonth dayOfMonth) {            
            int dayNumber;
            // An identifier containing 15, for example, renders as "15th".
            if (ContainsNumber(dayOfMonth.ToString(), out dayNumber)) {
                return Format(dayNumber);
            } else {
                return $"{dayOfMonth} {(dayOfMonth == ExceptionalDays.DayOfMonth.FirstDaysTillEnd || dayOfMonth == ExceptionalDays.DayOfMonth.LastDaysFromStart ? "Days" : "Day")}";
            }
        }

        private static bool ContainsNumber(string fromString, out int extractedNumber) {
            // Collects every digit in the identifier, in order, and parses them as one number.
            string justNumbers = new string(fromString.Where(Char.IsDigit).ToArray());
            if (string.IsNullOrEmpty(justNumbers)) {
                extractedNumber = 0;
                return false;
            }
            extractedNumber = int.Parse(justNumbers);
            return true;
        }

        private static string Format(int number) {
            // Examples: 11, 12 and 13 fall in 4–20 and get "th"; 21 gives "21st", 22 gives "22nd",
            // 23 gives "23rd" and 31 gives "31st".
            if ((number >= 4 && number <= 20) ||
                (number >= 24 && number <= 30)) {
                return number + "th";
            } else {
                switch (number % 10) {
                    case 1: return number + "st";
                    case 2: return number + "nd";
                    default: return number + "rd";
                }
            }
        }        

        /// <summary>
        /// Matching works as in MonthOfYearValue: trimmed, case-insensitive, and logging before
        /// falling back to Any.
        /// </summary>
        public static ExceptionalDays.DayOfMonth DayOfMonthValue(this ExceptionalDays.AnchorForVocabulary _, string forName) {
            
            foreach (ExceptionalDays.DayOfMonth value in Enum.GetValues(typeof(ExceptionalDays.DayOfMonth))) {
                if (value.Name().Trim().ToLower() == forName.ToLower().Trim())
                    return value;
            }

            Log.Error($"Invalid DayOfMonth: {forName}");
            return ExceptionalDays.DayOfMonth.Any;
        }
        #endregion

        #region Day of Week

        /// <summary>
        /// The Wildcard value is cast to DayOfWeek so that "Any Weekday" can share the table with
        /// the real days.
        /// </summary>
        private static readonly Dictionary<DayOfWeek, string> daysOfWeek = new Dictionary<DayOfWeek, string>() {
            { (DayOfWeek)ExceptionalDays.Wildcard, "Any Weekday" },
            { DayOfWeek.Monday, "Monday" },
            { DayOfWeek.Tuesday, "Tuesday" },
            { DayOfWeek.Wednesday, "Wednesday" },
            { DayOfWeek.Thursday, "Thursday" },
            { DayOfWeek.Friday, "Friday" },
            { DayOfWeek.Saturday, "Saturday" },
            { DayOfWeek.Sunday, "Sunday" },
        };

        public static string[] DayOfWeekOptions(this ExceptionalDays.AnchorForVocabulary _) {
            return daysOfWeek.Values.ToArray();
        }

        public static string Name(this DayOfWeek value) {
            // Values absent from the table, such as other cast integers, fall back to the enum
            // identifier.
            if (!daysOfWeek.ContainsKey(value))
                return value.ToString();
            return daysOfWeek[value];
        }
        public static DayOfWeek DayOfWeekValue(this ExceptionalDays.AnchorForVocabulary _, string fromName) {
            // With no match, FirstOrDefault returns a default pair whose Key is
            // default(DayOfWeek), which is Sunday. An unknown name therefore parses as Sunday,
            // with nothing logged.
            return daysOfWeek.FirstOrDefault((kvp) => kvp.Value.Trim().ToLower() == fromName.Trim().ToLower()).Key;
        }
        #endregion

        #region Week of Month

        /// <summary>
        /// Days29to31 is labelled "Days after 28th". The four tillEnd members count weeks back from
        /// the end of the month.
        /// </summary>
        private static readonly Dictionary<ExceptionalDays.WeekOfMonth, string> weeksOfMonth = new Dictionary<ExceptionalDays.WeekOfMonth, string>() {
            { ExceptionalDays.WeekOfMonth.Any, "Any Week" },
            { ExceptionalDays.WeekOfMonth.Days1to7, "Days 1-7" },
            { ExceptionalDays.WeekOfMonth.Days8to14, "Days 8-14" },
            { ExceptionalDays.WeekOfMonth.Days15to21, "Days 15-21" },
            { ExceptionalDays.WeekOfMonth.Days22to28, "Days 22-28" },
            { ExceptionalDays.WeekOfMonth.Days29to31, "Days after 28th" },
            { ExceptionalDays.WeekOfMonth.Days1to7tillEnd, "1-7 days till end" },
            { ExceptionalDays.WeekOfMonth.Days8to14tillEnd, "8-14 days till end" },
            { ExceptionalDays.WeekOfMonth.Days15to21tillEnd, "15-21 days till end" },
            { ExceptionalDays.WeekOfMonth.Days22to28tillEnd, "22-28 days till end" },
        };

        public static string[] WeekOfMonthOptions(this ExceptionalDays.AnchorForVocabulary _) {
            return weeksOfMonth.Values.ToArray();
        }

        public static string Name(this ExceptionalDays.WeekOfMonth value) {
            if (!weeksOfMonth.ContainsKey(value))
                return value.ToString();
            return weeksOfMonth[value];
        }

        public static ExceptionalDays.WeekOfMonth WeekOfMonthValue(this ExceptionalDays.AnchorForVocabulary _, string name) {
            // An unknown name returns the enum's zero value through the default pair, with nothing
            // logged.
            return weeksOfMonth.FirstOrDefault((kvp) => kvp.Value.Trim().ToLower() == name.Trim().ToLower()).Key;
        }

        #endregion WeekOfMonth
    }
}
