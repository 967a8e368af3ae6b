/*
 * Unit tests for model and schedule code that involve no device. They cover request markers on
 * endpoints, weekly and special schedules, date pattern matching, and the names used by the
 * schedule vocabulary. They also cover choice lists, slot write and visibility rules, and byte
 * round trips of schedules, choices, tags and trend data. Round trips go through ThroughBytes, and
 * the trend tests build their input with Sample and TrendForms.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Framework.Serialization;
using ScheduleLogic;
using selraRen;
using selraRen.Model;
using Xunit;
using static ScheduleLogic.ExceptionalDays;

namespace Tests
{
    public class ModelTests
    {
        /// <summary>
        /// Serialize then Deserialize must yield exactly one form; Assert.Single fails the test on
        /// zero or several.
        /// </summary>
        static SerializableForm ThroughBytes(SerializableForm form) => Assert.Single(form.Serialize().Deserialize());

        [Fact]
        public void EveryEndpointSendsARequestMarker()
        {
            // Reflection collects every public field of type Endpoint and reads each as a static
            // with a null target. A newly added endpoint therefore changes the expected count of
            // 34 and gets the same marker check.
            var endpoints = typeof(selraRen.Communication.Endpoint).GetFields().Where(field => field.FieldType == typeof(selraRen.Communication.Endpoint))
                .Select(field => (selraRen.Communication.Endpoint)field.GetValue(null)).ToArray();
            Assert.Equal(34, endpoints.Length);
            // The endpoint address is the failure message, naming the endpoint whose marker does
            // not mark a request.
            Assert.All(endpoints, endpoint => Assert.True(endpoint.marker.Value.IsMarkingRequest(), endpoint.address));
            // RequestData rejects TreeData with an ArgumentException.
            Assert.Throws<ArgumentException>(() => Notation.RequestData(DataMarker.TreeData));
        }

        [Fact]
        public void WeeklyHelperAppliesClearsAndLists()
        {
            // Hours count from the start of this week, so At(8, 1, 12) is Monday 08:00 to 12:00
            // with value 1.
            var monday = DateTime.Now.StartOfWeek();
            ScheduleEvent At(int from, double value, int until) => new ScheduleEvent(monday.AddHours(from), value, monday.AddHours(until));
            var weekly = new WeeklySchedule();
            weekly.Apply(At(8, 1, 12));
            weekly.Apply(At(10, 2, 14));
            // A later event wins where events overlap: applying 10–14 over 8–12 cuts the first
            // event back to 8–10.
            Assert.Equal(new[] { At(8, 1, 10), At(10, 2, 14) }, weekly.Events());

            weekly.Clear(At(9, double.NaN, 11));
            // Clearing 9–11 trims both neighbours, leaving 8–9 and 11–14.
            Assert.Equal(new[] { At(8, 1, 9), At(11, 2, 14) }, weekly.Events());
            // Over two weeks the second copy is shifted by 168 hours: 8–9 becomes 176–177 and
            // 11–14 becomes 179–182.
            Assert.Equal(new[] { At(8, 1, 9), At(11, 2, 14), At(176, 1, 177), At(179, 2, 182) }, weekly.All(monday, monday.AddDays(14)));

            // An event with no value is found like any other.
            weekly.Apply(At(15, double.NaN, 16));
            Assert.Contains(At(15, double.NaN, 16), weekly.Events());
        }

        [Fact]
        public void CurrentAndNextComeFromTheWeek()
        {
            var monday = DateTime.Now.StartOfWeek();
            var wholeWeek = new ScheduleEvent(monday, 4, monday.AddDays(7));
            var schedule = new Schedule(typeof(double), new[] { wholeWeek }, new ISchedule[] { DateRange(DayOfMonth.Day1, Month.January, 2020, DayOfMonth.Day2, Month.January, 2020) });
            Assert.Equal(wholeWeek, schedule.Weekly.Current());
            // Next is the same event moved one week on.
            Assert.Equal(wholeWeek.MovedBy(TimeSpan.FromDays(7)), schedule.Weekly.Next());
            // A special event has no current entry of its own, so the week's entry is current.
            Assert.Equal(wholeWeek, schedule.Current());
            // Events stored in an earlier week repeat in this one.
            Assert.Equal(wholeWeek, new Schedule(typeof(double), new[] { wholeWeek.MovedBy(TimeSpan.FromDays(-7)) }).Weekly.Current());
        }

        [Fact]
        public void DoesMatchFutureForEachPattern()
        {
            // The date is fixed at 13 December 2030 so that results do not depend on today.
            var now = new DateTime(2030, 12, 13);
            Assert.True(DailyScheduleHelper.DoesMatchFuture(now, DayOfWeek.Monday, WeekOfMonth.Days1to7, Month.January));
            // 25 December 2030 lies ahead of the fixed date and matches, while the 2029 date has
            // already passed.
            Assert.True(DailyScheduleHelper.DoesMatchFuture(now, (DayOfWeek)Wildcard, DayOfMonth.Day25, Month.December, 2030));
            Assert.False(DailyScheduleHelper.DoesMatchFuture(now, (DayOfWeek)Wildcard, DayOfMonth.Day25, Month.December, 2029));
            // A date range matches only if it lies ahead: the January 2031 range does, the January
            // 2030 range does not.
            Assert.True(DailyScheduleHelper.DoesMatchFuture(now, DayOfMonth.Day1, Month.January, 2031, DayOfMonth.Day10, Month.January, 2031));
            Assert.False(DailyScheduleHelper.DoesMatchFuture(now, DayOfMonth.Day1, Month.January, 2030, DayOfMonth.Day10, Month.January, 2030));
        }

        [Fact]
        public void VocabularyNamesAndValuesGoBothWays()
        {
            Assert.Equal("Odd Months", Month.Odd.Name());
            // Parsing ignores case and the leading space, so " odd MONTHS" gives Month.Odd.
            Assert.Equal(Month.Odd, Vocabulary.MonthOfYearValue(" odd MONTHS"));
            // Day numbers take English ordinal suffixes; 11th and 22nd show the teens and twenties
            // rules.
            Assert.Equal(new[] { "1st", "2nd", "3rd", "11th", "22nd", "Last Day", "FirstDaysTillEnd Days" },
                new[] { DayOfMonth.Day1, DayOfMonth.Day2, DayOfMonth.Day3, DayOfMonth.Day11, DayOfMonth.Day22, DayOfMonth.Last, DayOfMonth.FirstDaysTillEnd }.Select(day => day.Name()));
            Assert.Equal(DayOfMonth.LastDaysFromStart, Vocabulary.DayOfMonthValue("lastdaysfromstart days"));
            Assert.Equal(DayOfMonth.Day22, Vocabulary.DayOfMonthValue("22nd"));
            // The day-of-month list offers 37 entries in all.
            Assert.Equal(37, Vocabulary.DayOfMonthOptions().Length);
            Assert.Equal("Any Weekday", ((DayOfWeek)Wildcard).Name());
            Assert.Equal(DayOfWeek.Friday, Vocabulary.DayOfWeekValue("friday"));
            Assert.Equal("Days after 28th", WeekOfMonth.Days29to31.Name());
            Assert.Equal(WeekOfMonth.Days8to14, Vocabulary.WeekOfMonthValue("days 8-14"));

            // Unknown names fall back to Any.
            Assert.Equal(Month.Any, Vocabulary.MonthOfYearValue("Smarch"));
            Assert.Equal(DayOfMonth.Any, Vocabulary.DayOfMonthValue("32nd"));
        }

        [Fact]
        public void ChoicesMapValuesAndNames()
        {
            // Entries without a value count on from the previous one, so High after Low=5 gets 6.
            var choice = Choice.FromRangeAttribute("Off, Low=5, High");
            Assert.Equal(new[] { "Off", "Low", "High" }, choice.AllowedChoicesNames());
            Assert.Equal("Low", choice.DisplayNameForValue(5.0));
            Assert.Equal(6.0, choice.ValueForChoice("High"));
            Assert.Null(choice.ValueForChoice("Max"));
            // A value with no entry shows as an empty string, and so does null, while an Empty
            // choice shows the value itself as text.
            Assert.Equal("", choice.DisplayNameForValue(9.0));
            Assert.Equal("", choice.DisplayNameForValue(null));
            Assert.Equal("9", Choice.Empty().DisplayNameForValue(9));
            // Two names for the same value make the attribute text invalid.
            Assert.Throws<ArgumentException>(() => Choice.FromRangeAttribute("a=1, b=1"));
        }

        /// <summary>
        /// Builds a slot named speed of the given type, with its attributes wrapped as
        /// WriteableAttribute and the given metadata bits.
        /// </summary>
        static NeeSlot Slot(Type type, uint meta, params (string name, object value)[] attributes) => new NeeSlot(new NeeValue
        {
            name = "speed",
            type = type,
            attributes = attributes.Select(a => new NeeAttribute(new WriteableAttribute { name = a.name, value = a.value })).ToList(),
        }) { metaData = meta };

        [Fact]
        public void SlotValuesMustBeWriteableTypedInRangeAndNullableForNull()
        {
            var speed = Slot(typeof(double), 0, ("MinValue", 0.0), ("MaxValue", 10.0));
            // An int 5 is accepted on a double slot; it waits as PendingValue with no error while
            // Value stays null.
            Assert.True(speed.AppendValue(5, out var error));
            Assert.Equal((5, (string)null, (object)null), (speed.PendingValue, error, speed.Value));
            // 11 is above MaxValue 10 and -1 is below MinValue 0, so both are refused.
            Assert.False(speed.AppendValue(11.0, out error));
            Assert.Equal("Value: 11 not allowed on slot speed", error);
            Assert.False(speed.AppendValue(-1.0, out _));
            Assert.False(speed.AppendValue("fast", out error));
            Assert.Equal("Wrong type of value", error);
            // Null is refused unless the slot carries a true Nullable attribute.
            Assert.False(speed.AppendValue(null, out _));
            Assert.True(Slot(typeof(double), 0, ("Nullable", true)).AppendValue(null, out _));
            // Metadata bit 0b1000 makes the slot unwritable whatever the value.
            Assert.False(Slot(typeof(double), 0b1000).AppendValue(1.0, out error));
            Assert.Equal("Can't write to this slot", error);
        }

        [Fact]
        public void SlotVisibilityFollowsMetaThenAttribute()
        {
            // Metadata bit 0b10 hides the slot even when its Visibility attribute asks for
            // Everywhere.
            Assert.Equal(SlotVisibility.Hidden, Slot(typeof(bool), 0b10, ("Visibility", "Everywhere")).Visibility());
            // The attribute name matches regardless of case: Everywhere gives High, nowhere gives
            // Hidden, and no attribute gives Normal.
            Assert.Equal(SlotVisibility.High, Slot(typeof(bool), 0, ("visibility", "Everywhere")).Visibility());
            Assert.Equal(SlotVisibility.Hidden, Slot(typeof(bool), 0, ("Visibility", "nowhere")).Visibility());
            Assert.Equal(SlotVisibility.Normal, Slot(typeof(bool), 0).Visibility());
        }

        [Fact]
        public void SchedulesTravelThroughBytes()
        {
            var dayStart = DateTime.Now.Date;
            // Christmas uses a date pattern with any weekday and any year; Holidays refers to a
            // calendar by persistent id 42.
            var christmas = DailyScheduleHelper.Adjust("Christmas", 5, DatePattern((DayOfWeek)Wildcard, DayOfMonth.Day25, Month.December, Wildcard16bit),
                new[] { new ScheduleEvent(dayStart.AddHours(10), 3, dayStart.AddHours(11)) });
            var holidays = DailyScheduleHelper.Adjust("Holidays", 7, new DaysFromCalendar(42),
                new[] { new ScheduleEvent(dayStart.AddHours(6), 1, dayStart.AddHours(22)) });
            var weekly = new[] { ScheduleEvent.ForWeek(DayOfWeek.Monday, "08:00", 1, "12:00"), ScheduleEvent.ForWeek(DayOfWeek.Friday, "13:00", 2, "15:30") };
            var schedule = new Schedule(typeof(double), weekly, new[] { christmas, holidays })
            {
                ValueRestrictions = new Choice(new Dictionary<object, string> { [1.0] = "Low", [2.0] = "High" }, "?", "labels"),
            };

            // The id 99 and the schedule go into one form, which must come back through bytes
            // intact.
            var form = SerializableForm.Make.WithSchedule(99, schedule);
            Assert.True(ThroughBytes(form).ExtractSchedule(out var read));

            Assert.Equal(weekly, read.Weekly.Events());
            // Names, priorities and the concrete special-event types must all survive the round
            // trip.
            Assert.Equal(new[] { ("Christmas", (byte)5, typeof(ExceptionalDays)), ("Holidays", (byte)7, typeof(DaysFromCalendar)) },
                read.SpecialEvents.Select(special => (special.Name, special.Priority, special.GetType())));
            Assert.Equal(christmas.Events(), read.SpecialEvents[0].Events());
            Assert.Equal(42UL, ((DaysFromCalendar)read.SpecialEvents[1]).CalendarPersistentId);
            Assert.Equal(Month.December, ((ExceptionalDays)read.SpecialEvents[0]).StartDateMonthOfYear);
            Assert.Equal(schedule.ValueRestrictions, read.ValueRestrictions);

            // Putting text at index 3 breaks the expected layout, so extraction fails.
            form.data[3] = "Text";
            Assert.False(ThroughBytes(form).ExtractSchedule(out _));
        }

        [Fact]
        public void DynamicChoicesTravelThroughBytes()
        {
            var labels = new Choice(new Dictionary<object, string> { [0.0] = "Off", [1.0] = "On" }, "?", "labels");
            var form = SerializableForm.Make.WithChoice(labels, 9);
            Assert.True(ThroughBytes(form).ExtractDynamicChoice(out var read));
            // With no flag in the form, the choice comes back editable.
            Assert.Equal((labels, true), (read, read.isEditable));

            // A labels lexicon may carry its editable flag at index 6; the slot must be a byte.
            form.data = form.data.Append(false).ToArray();
            // The appended false comes back as isEditable false.
            Assert.True(ThroughBytes(form).ExtractDynamicChoice(out read));
            Assert.False(read.isEditable);
            // A first field of "2" is not accepted, so extraction fails.
            form.data[0] = "2";
            Assert.False(ThroughBytes(form).ExtractDynamicChoice(out read));
        }

        [Fact]
        public void TagsTravelThroughBytes()
        {
            // There is one tag per value kind, plus a persistent tag and a marker, so each content
            // type and property set is checked through bytes.
            var tags = new[] { Tag.Create("site", "count", 5), Tag.Create("site", "ratio", 0.5), Tag.Create("site", "label", "A"),
                Tag.Create("site", "on", true, TagProperties.Persistent), Tag.Marker("site", "flag") };
            var form = SerializableForm.Make.WithTags(77, tags);
            Assert.True(ThroughBytes(form).ExtractTags(out var read));
            Assert.Equal(tags.Select(tag => (tag.Namespace, tag.Name, tag.TheValue, tag.ContentType, tag.Properties)),
                read.Select(tag => (tag.Namespace, tag.Name, tag.TheValue, tag.ContentType, tag.Properties)));
        }

        /// <summary>A trend sample: its type byte, its size and its payload.</summary>
        internal static byte[] Sample(byte type, byte[] payload) => new[] { type, (byte)payload.Length, (byte)0 }.Concat(payload).ToArray();

        /// <summary>
        /// Builds the two forms a trend arrives in: a header with its id and first sequence number,
        /// then parallel arrays of nanosecond timestamps and sample bytes.
        /// </summary>
        internal static List<SerializableForm> TrendForms(long firstSequence, params (long nanoseconds, byte[] sample)[] samples) => new List<SerializableForm>
        {
            new SerializableForm(DataMarker.TrendData, new object[] { "trend-1", firstSequence }),
            new SerializableForm(DataMarker.TrendSamples, new object[] { samples.Select(s => s.nanoseconds).ToArray(), samples.Select(s => (object)s.sample).ToArray() }),
        };

        [Fact]
        public void TrendsSplitIntoSeriesAndPatchTheCache()
        {
            // Five samples starting at sequence 10 end at 14. Nanoseconds count from 1970, so
            // 5_000_000_000 becomes 00:00:05.
            var forms = TrendForms(10,
                (1_000_000_000, Sample(4, BitConverter.GetBytes(1.5))),
                (2_000_000_000, Sample(10, BitConverter.GetBytes(3600.0))),
                (3_000_000_000, Sample(4, BitConverter.GetBytes(2.5))),
                (4_000_000_000, Sample(11, new byte[] { 1 })),
                (5_000_000_000, Sample(3, BitConverter.GetBytes(true))));
            var trend = new SerializableCollection(forms.ToArray()).Serialize().Deserialize().ToList().ExtractTrend();

            Assert.Equal(("trend-1", 14L), (trend.Guid, trend.LastSequenceNumber));
            // The samples fall into three series: 1.5 then 3600, 2.5 then the byte 1, and the
            // boolean true read as 1.0.
            Assert.Equal(new[] { new[] { 1.5, 3600 }, new[] { 2.5, 1 }, new[] { 1.0 } },
                trend.TrendSeries.Select(series => series.Samples.Select(sample => sample.Value).ToArray()));
            // The 3600 sample marks its point as a time change.
            Assert.True(trend.TrendSeries[0].Samples[1].HasTimeChanged);
            Assert.Equal(new DateTime(1970, 1, 1, 0, 0, 5), trend.TrendSeries[2].Samples[0].TimeStamp);

            var cache = new TrendsCache();
            cache.AddOrUpdate("t", trend);
            // An update starting at 15 adds 7.0 to the last series and moves the sequence number
            // to 15.
            cache.AddOrUpdate("t", TrendForms(15, (6_000_000_000, Sample(4, BitConverter.GetBytes(7.0)))).ExtractTrend());
            Assert.Equal(new[] { 1.0, 7.0 }, cache["t"].TrendSeries.Last().Samples.Select(sample => sample.Value));
            Assert.Equal(15, cache["t"].LastSequenceNumber);
            // An update with no samples still moves the sequence number on.
            cache.AddOrUpdate("t", TrendForms(20).ExtractTrend());
            Assert.Equal(20, cache["t"].LastSequenceNumber);

            // A sample of a type with no numeric reading gives NaN, and the rest of the trend stays.
            var integer = TrendForms(0, (1, Sample(7, BitConverter.GetBytes(5)))).ExtractTrend();
            Assert.True(double.IsNaN(integer.TrendSeries.Single().Samples.Single().Value));

            // A list without trend data yields null.
            Assert.Null(new List<SerializableForm> { new SerializableForm(DataMarker.Tag, new object[0]) }.ExtractTrend());
        }
    }
}
