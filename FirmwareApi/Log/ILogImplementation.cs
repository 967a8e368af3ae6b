/*
 * Sets out what a log backend provides: adding entries, ranged reads, buffer sizing and
 * per-channel levels.
 */
namespace FirmwareApi.Log {
    public interface ILogImplementation {
        void Add(LogEntry newEntry);
        LogEntry[] Get(uint startIndex, uint maxItemsToRetrieve, out uint lastReturnedIndex);
        void SetBufferSize(ushort size);
        ushort GetBufferSize();
        void SetChannel(string channel, LogLevel level);
        Channel[] GetChannels();
    }
}
