/*
 * Declares the operations on a remote device: connecting with credentials and disconnecting,
 * reading its schema and application, tagging, labelling and scheduling elements by persistent id,
 * moving components, handling trend data, and polling or subscribing serializable forms.
 */
using Framework.Serialization;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace selraRen.Model
{
    public interface IRemoteDevice
    {
        DeviceCache Cache { get; }

        string veltenoVersion { get; }
        
        Task<bool> AddTags(ulong elementPersistentId, params Tag[] toBeAdded);

        Task<bool> AppendLabels(ulong elementPersistentId, Choice newLabels);

        Task<bool> AppendSchedule(ulong elementPersistentId, Schedule newSchedule);

        /// <summary>
        /// Unlike EraseAndFlushTrendData, this is synchronous and hands the trend back through the
        /// out parameter.
        /// </summary>
        bool ClearTrend(string id, long startedStampRemoving, out Trend trendData);

        Task<RemoteDevice.HandshakeResult> Connect(string withUsername, string withPassword);

        bool Enhance(object newClass);


        /// <summary>
        /// Constrained to reference types, while the matching Enhance takes any object.
        /// </summary>
        T Enhancement<T>()
            where T : class;

        Task<bool> EraseAndFlushTrendData(string id, long upToTimestamp);

        bool GetTrend(string id, long startSeq, out Trend trendData);

        bool IsSupported(string endpoint);

        Task<bool> Move(ushort newParent, params ushort[] componentToMove);

        Task<bool> PullTrendData(string id, long startSeq);

        Task<bool> ReadApplication();

        Task<bool> ReadSchema();

        Task<bool> RemoveTags(ulong elementPersistentId, params Tag[] toBeRemoved);

        ReadOnlyCollection<string> SupportedEndpoints();

        Task<List<SerializableForm>> Poll();

        Task<bool> Subscribe(SerializableForm serializableForm);

        void Disconnect();
    }
}
