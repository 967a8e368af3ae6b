using System;
using System.Collections.Generic;
using System.Linq;
using Framework.Serialization;

namespace DeviceStandIn
{
    /// <summary>The requests that change the device's state; the next read shows each change.</summary>
    internal partial class Device
    {
        private Guid currentSession;
        private readonly Dictionary<Guid, HashSet<ushort>> subscriptions = new();
        private readonly Dictionary<Guid, Dictionary<(ushort element, byte slot), object>> changes = new();
        private readonly Dictionary<string, List<(long sequence, long nanoseconds, byte[] sample)>> trends = new();
        private readonly Dictionary<string, long> nextSequence = new();

        partial void AddHandlers()
        {
            handlers["Device/Tag"] = Tag;
            handlers["Device/Untag"] = Untag;
            handlers["Device/DynamicChoice"] = Labels;
            handlers["Device/Schedule"] = Schedule;
            handlers["FB/Move"] = Move;
            handlers["Slots/Write"] = Write;
            handlers["Subscribe"] = parameters => Subscribe(parameters, true);
            handlers["Unsubscribe"] = parameters => Subscribe(parameters, false);
            handlers["Poll"] = _ => Poll();
            handlers["Device/TrendData"] = Trend;
            handlers["Device/TrendClearData"] = ClearTrend;
            handlers["Invoke"] = Invoke;
            handlers["File/Put"] = PutFile;
            handlers["File/Get"] = parameters => parameters.Select(path => new SerializableForm(DataMarker.FileData, new object[] { Path(path), files[Path(path)] }));
            handlers["File/Delete"] = parameters => parameters.Where(path => !files.Remove(Path(path))).Select(path => Error($"No such file: {Path(path)}"));
            handlers["Folder/Folder"] = parameters => parameters.SelectMany(folder => FilesIn(Path(folder)))
                .Select(file => new SerializableForm(DataMarker.FolderItem, new object[] { file, files[file].Length }));
            handlers["Folder/Delete"] = parameters => { foreach (var file in parameters.SelectMany(folder => FilesIn(Path(folder)))) files.Remove(file); return new SerializableForm[0]; };
            handlers["PTFLog/Add"] = parameters => { log.AddRange(parameters); return new SerializableForm[0]; };
            handlers["Logs"] = _ => log.ToArray();
            handlers["FB/Rename"] = Rename;
            foreach (var refused in new[] { "FB/Add", "FB/Link", "FB/Remove", "FB/Reorder", "Links/Remove", "Extension/Add", "Extension/Remove", "Extension/Transform", "Device/UpdateAttributesRequest" })
                handlers[refused] = _ => new[] { Error($"{refused} is not carried out by the device stand-in") };
        }

        private ElementData ByPersistentId(object persistentId) => state.elements.First(element => element.persistentId == (ulong)persistentId);

        /// <summary>SetOfTags (persistent id) holding Tag forms (namespace, name, flags) each with its value.</summary>
        private IEnumerable<SerializableForm> Tag(SerializableForm[] parameters)
        {
            // A tag already there under the same namespace and name is replaced.
            var element = ByPersistentId(parameters[0].data[0]);
            Untag(parameters);
            foreach (var tag in parameters[0].elements)
                element.tagForms.Add(TagForm((string)tag.data[0], (string)tag.data[1], (uint)tag.data[2], tag.elements.First()));
            return new SerializableForm[0];
        }

        private IEnumerable<SerializableForm> Untag(SerializableForm[] parameters)
        {
            var element = ByPersistentId(parameters[0].data[0]);
            foreach (var tag in parameters[0].elements)
                element.tagForms.RemoveAll(known => known.data[0].Equals(tag.data[0]) && known.data[1].Equals(tag.data[1]));
            return new SerializableForm[0];
        }

        /// <summary>DynamicChoice (slot byte, id, unknown name, values, names, persistent id).</summary>
        private IEnumerable<SerializableForm> Labels(SerializableForm[] parameters)
        {
            var labels = parameters[0];
            ByPersistentId(labels.data[5]).labels = labels;
            return new SerializableForm[0];
        }

        /// <summary>Schedule (persistent id, change times, values, output type) with its special events and value labels.</summary>
        private IEnumerable<SerializableForm> Schedule(SerializableForm[] parameters)
        {
            var schedule = parameters[0];
            ByPersistentId(schedule.data[0]).schedule = schedule;
            return new SerializableForm[0];
        }

        /// <summary>ObjectIdsData (new parent id, ids of the components to move).</summary>
        private IEnumerable<SerializableForm> Move(SerializableForm[] parameters)
        {
            var parent = state.Element((ushort)parameters[0].data[0]);
            foreach (ushort id in parameters[0].data.Skip(1))
                state.Element(id).parent = parent.id;
            return new SerializableForm[0];
        }

        /// <summary>
        /// Layout of a write: one WriteData form per slot, holding the element id (ushort), the slot
        /// index (byte) and the new value. A value of a trended slot is logged with its time.
        /// </summary>
        private IEnumerable<SerializableForm> Write(SerializableForm[] parameters)
        {
            foreach (var write in parameters)
            {
                var (id, slot, value) = ((ushort)write.data[0], (byte)write.data[1], write.data[2]);
                var element = state.Element(id);
                element.slotValues[slot] = value;
                foreach (var session in subscriptions.Where(subscription => subscription.Value.Contains(id)))
                    changes[session.Key][(id, slot)] = value;
                if (state.Slots(element)[slot].IsTrended())
                    LogSample($"{id}.{slot}", value);
            }
            return new SerializableForm[0];
        }

        /// <summary>ObjectIdsData naming the elements whose changes the session polls.</summary>
        private IEnumerable<SerializableForm> Subscribe(SerializableForm[] parameters, bool subscribe)
        {
            if (!subscriptions.TryGetValue(currentSession, out var elements))
            {
                subscriptions[currentSession] = elements = new HashSet<ushort>();
                changes[currentSession] = new();
            }
            foreach (ushort id in parameters[0].data)
                _ = subscribe ? elements.Add(state.Element(id).id) : elements.Remove(id);
            return new SerializableForm[0];
        }

        /// <summary>PollData (element id, slot index, value) for each slot changed since the previous poll.</summary>
        private IEnumerable<SerializableForm> Poll()
        {
            if (!changes.TryGetValue(currentSession, out var changed))
                return new SerializableForm[0];
            var answer = changed.Select(change => new SerializableForm(DataMarker.PollData, new object[] { change.Key.element, change.Key.slot, change.Value })).ToArray();
            changed.Clear();
            return answer;
        }

        /// <summary>A sample as the trend reader takes it: its type (3 bool, 4 double), its size and its bytes.</summary>
        private void LogSample(string trend, object value)
        {
            var (type, payload) = value is bool bit ? ((byte)3, BitConverter.GetBytes(bit)) : ((byte)4, BitConverter.GetBytes(Convert.ToDouble(value)));
            if (!trends.TryGetValue(trend, out var samples))
                trends[trend] = samples = new();
            var nanoseconds = (DateTime.UtcNow - DateTime.UnixEpoch).Ticks * 100;
            var sequence = nextSequence.GetValueOrDefault(trend);
            nextSequence[trend] = sequence + 1;
            samples.Add((sequence, nanoseconds, new[] { type, (byte)payload.Length, (byte)0 }.Concat(payload).ToArray()));
        }

        /// <summary>TrendData (trend id "element.slot", first sequence) answered by TrendData and TrendSamples from that sequence on.</summary>
        private IEnumerable<SerializableForm> Trend(SerializableForm[] parameters)
        {
            var (id, from) = ((string)parameters[0].data[0], Convert.ToInt64(parameters[0].data[1]));
            var samples = trends.GetValueOrDefault(id, new()).Where(sample => sample.sequence >= from).ToArray();
            return new[]
            {
                new SerializableForm(DataMarker.TrendData, new object[] { id, samples.FirstOrDefault().sequence }),
                new SerializableForm(DataMarker.TrendSamples, new object[] { samples.Select(sample => sample.nanoseconds).ToArray(), samples.Select(sample => (object)sample.sample).ToArray() }),
            };
        }

        /// <summary>TrendClearData (trend id, time in nanoseconds): erases the samples up to that time.</summary>
        private IEnumerable<SerializableForm> ClearTrend(SerializableForm[] parameters)
        {
            if (trends.TryGetValue((string)parameters[0].data[0], out var samples))
                samples.RemoveAll(sample => sample.nanoseconds <= Convert.ToInt64(parameters[0].data[1]));
            return new SerializableForm[0];
        }
    
        private readonly List<SerializableForm> log = new();
        /// <summary>The device's files by path; each library it reports starts with its .pe file.</summary>
        internal readonly Dictionary<string, byte[]> files = new();

        private static string Path(SerializableForm form) => (string)form.data[0];

        private IEnumerable<string> FilesIn(string folder) => files.Keys.Where(file => file.StartsWith(folder)).ToArray();

        /// <summary>
        /// Method (element id, action name, value): runs the action and logs it. Restart on the
        /// DeviceService ends every session and answers 503 while the device restarts.
        /// </summary>
        private IEnumerable<SerializableForm> Invoke(SerializableForm[] parameters)
        {
            var (id, action, value) = ((ushort)parameters[0].data[0], (string)parameters[0].data[1], parameters[0].data[2]);
            var element = state.Element(id);
            var actions = element.extensions.Prepend(element.prototype).SelectMany(prototype => state.Prototype(prototype).slots).Where(slot => slot.IsAction());
            if (!actions.Any(slot => slot.name == action))
                return new[] { Error($"{element.name} has no action {action}") };

            log.Add(new SerializableForm(DataMarker.LogData, new object[] { $"{action} invoked on {element.name} with {value ?? "no value"}" }));
            if (action == "Restart" && state.Prototype(element.prototype).name.EndsWith(".DeviceService"))
            {
                sessions.Clear();
                restartingUntil = DateTime.Now.AddSeconds(2);
            }
            return new SerializableForm[0];
        }

        /// <summary>PutFileRequest (path, chunk, offset): writes the chunk into the file at its offset.</summary>
        private IEnumerable<SerializableForm> PutFile(SerializableForm[] parameters)
        {
            var (path, chunk, offset) = ((string)parameters[0].data[0], (byte[])parameters[0].data[1], (int)parameters[0].data[2]);
            var content = files.GetValueOrDefault(path, new byte[0]);
            if (content.Length < offset + chunk.Length)
                Array.Resize(ref content, offset + chunk.Length);
            chunk.CopyTo(content, offset);
            files[path] = content;
            return new SerializableForm[0];
        }

        /// <summary>RenameData (element id, new name).</summary>
        private IEnumerable<SerializableForm> Rename(SerializableForm[] parameters)
        {
            foreach (var rename in parameters)
                state.Element((ushort)rename.data[0]).name = (string)rename.data[1];
            return new SerializableForm[0];
        }
    }
}
