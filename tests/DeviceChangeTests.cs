/*
 * Tests the requests that change the device's state: tags, labels, schedules, moves, slot writes
 * with subscription polling, trends, and how error answers and a disconnected client fail. Each
 * change is checked by reading back from the device, usually after ReadApplication, because the
 * device applies every request to its state in place. Elements are named by id (4 Shoulder, 5
 * Elbow, 6 Shift, 3 Arm) or by persistent id (1004 Shoulder, 1005 Elbow, 1006 Shift).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Framework.Serialization;
using ScheduleLogic;
using selraRen;
using selraRen.Model;
using Xunit;

namespace Tests
{
    public class DeviceChangeTests
    {
        /// <summary>
        /// The array is inferred as object[] because value is an object, so the id and slot index
        /// are boxed as ushort and byte, which is what the Write handler unboxes them as.
        /// </summary>
        static SerializableForm WriteOf(ushort element, byte slot, object value) => new SerializableForm(DataMarker.WriteData, new[] { element, slot, value });

        [Fact]
        public async Task AddsAndRemovesTags()
        {
            var (_, client) = await DeviceStand.Connected();
            // The device first removes any tag with the same namespace and name and then appends
            // the new one, so the new tag ends up after the zone tag Shoulder already has.
            Assert.True(await client.AddTags(1004, Tag.Create("site", "speed", 5, TagProperties.Persistent)));
            Assert.True(await client.ReadApplication());
            Assert.True(client.Element("Shoulder").Optional.First(out Tag[] tags));
            Assert.Equal(new[] { ("zone", (object)"A", TagProperties.None), ("speed", 5, TagProperties.Persistent) },
                tags.Select(tag => (tag.Name, tag.TheValue, tag.Properties)));

            // A marker is enough here because removal matches tags by namespace and name only, not
            // by value.
            Assert.True(await client.RemoveTags(1004, Tag.Marker("site", "zone")));
            Assert.True(await client.ReadApplication());
            Assert.True(client.Element("Shoulder").Optional.First(out tags));
            Assert.Equal("speed", Assert.Single(tags).Name);
            client.Disconnect();
        }

        [Fact]
        public async Task AppendsLabelsAndSchedulesAndMovesComponents()
        {
            var (_, client) = await DeviceStand.Connected();
            var labels = new Choice(new Dictionary<object, string> { [0.0] = "Off", [1.0] = "On" }, "?", "labels");
            Assert.True(await client.AppendLabels(1005, labels));

            var today = DateTime.Now.Date;
            var weekly = new[] { ScheduleEvent.ForWeek(DayOfWeek.Tuesday, "06:00", 1, "18:00") };
            var special = new[]
            {
                DailyScheduleHelper.Adjust("Closed", 3, ExceptionalDays.DatePattern((DayOfWeek)ExceptionalDays.Wildcard, ExceptionalDays.DayOfMonth.Day1,
                    ExceptionalDays.Month.January, ExceptionalDays.Wildcard16bit), new[] { new ScheduleEvent(today, 0, today.AddHours(24)) }),
                DailyScheduleHelper.Adjust("Holidays", 4, new DaysFromCalendar(42), new[] { new ScheduleEvent(today.AddHours(9), 1, today.AddHours(12)) }),
            };
            // Only the weekly events, the names of the special events, the events of the second
            // special event and the value restrictions are compared after reading back.
            Assert.True(await client.AppendSchedule(1006, new Schedule(typeof(double), weekly, special) { ValueRestrictions = labels }));
            // Moves element 6 (Shift) under element 3 (Arm), which the check on Shift's parent
            // below confirms.
            Assert.True(await client.Move(3, 6));

            Assert.True(await client.ReadApplication());
            Assert.True(client.Element("Elbow").Optional.First(out Choice read));
            Assert.Equal(labels, read);
            var shift = client.Element("Shift");
            Assert.Equal("Arm", shift.Parent.Name);
            Assert.True(shift.Optional.First(out Schedule schedule));
            Assert.Equal(weekly, schedule.Weekly.Events());
            Assert.Equal(new[] { "Closed", "Holidays" }, schedule.SpecialEvents.Select(day => day.Name));
            Assert.Equal(special[1].Events(), schedule.SpecialEvents[1].Events());
            Assert.Equal(labels, schedule.ValueRestrictions);
            client.Disconnect();
        }

        [Fact]
        public async Task WritesSlotsAndPollsSubscribedChanges()
        {
            var (_, client) = await DeviceStand.Connected();
            Assert.True(await client.Subscribe(new SerializableForm(DataMarker.ObjectIdsData, new object[] { (ushort)4 })));
            // Both values are stored, but Write records a change only for sessions subscribed to
            // that element id, so Elbow's write is not reported by the poll.
            Assert.Empty(await client.Remote.Write(WriteOf(4, 0, 20.0), WriteOf(5, 3, 70.0)));

            var change = Assert.Single(await client.Poll());
            Assert.Equal(new object[] { (ushort)4, (byte)0, 20.0 }, change.data);
            // Poll clears the changes it has returned, so a second poll with no writes in between
            // comes back empty.
            Assert.Empty(await client.Poll());

            Assert.True(await client.ReadApplication());
            Assert.Equal(20.0, client.Element("Shoulder").Slots[0].Value);
            Assert.Equal(70.0, client.Element("Elbow").Slots[3].Value);
            client.Disconnect();
        }

        [Fact]
        public async Task PullsPatchesAndClearsTrends()
        {
            var (_, client) = await DeviceStand.Connected(read: false);
            // Each trend numbers its samples from 0, so 20 and 25 get sequences 0 and 1. The false
            // written to slot 2 goes to trend "4.2" if that slot is trended, never to "4.0".
            await client.Remote.Write(WriteOf(4, 0, 20.0), WriteOf(4, 0, 25.0), WriteOf(4, 2, false));
            Assert.True(client.GetTrend("4.0", 0, out var trend));
            Assert.Equal(new[] { 20.0, 25.0 }, trend.TrendSeries.Single().Samples.Select(sample => sample.Value));

            await client.Remote.Write(WriteOf(4, 0, 30.0));
            // LastSequenceNumber + 1 is 2 here, so the device sends only the 30 sample, and the
            // client appends it to the trend it already holds.
            Assert.True(await client.PullTrendData("4.0", trend.LastSequenceNumber + 1));
            Assert.Equal(new[] { 20.0, 25.0, 30.0 }, client.Cache.Trends["4.0"].TrendSeries.Single().Samples.Select(sample => sample.Value));

            // long.MaxValue as the time limit removes every sample with a time up to it, which
            // covers all the samples.
            Assert.True(client.ClearTrend("4.0", long.MaxValue, out _));
            Assert.Null(client.Cache.Trends["4.0"]);
            Assert.True(client.GetTrend("4.0", 0, out trend));
            // The trend has no samples left, so the device answers with sequence 0 and empty
            // sample arrays.
            Assert.Empty(trend.TrendSeries);
            client.Disconnect();
        }

        [Fact]
        public async Task ErrorFormsAndMissingAnswersFail()
        {
            var logged = new List<string>();
            // Only error-level entries are collected, and they are added under a lock in case log
            // events arrive on another thread.
            Action<string, Log.Level> listen = (message, level) => { if (level == Log.Level.Error) lock (logged) logged.Add(message); };
            Log.OnNewEntry += listen;
            var answer = new List<SerializableForm> { new SerializableForm(DataMarker.ErrorData, new object[] { "Disk full", "no space" }) };
            Assert.False(NeeError.ValidateResponse(Task.FromResult(answer)));
            Assert.True(NeeError.ValidateResponse(Task.FromResult(new List<SerializableForm>())));
            Log.OnNewEntry -= listen;
            // The logged text joins the error's two fields into one message.
            Assert.Contains("Disk full. \r\n   Error: no space", logged);

            var (_, client) = await DeviceStand.Connected(read: false);
            client.Disconnect();
            // After Disconnect these requests cannot get an answer, and each of them reports
            // failure.
            Assert.False(await client.AddTags(1004, Tag.Marker("site", "gone")));
            Assert.False(await client.Move(3, 6));
        }
    }
}
