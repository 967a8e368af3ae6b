/*
 * Routes every logging call through explicit interface members to static extern methods that the
 * runtime implements (InternalCall), so the entries, buffer size and channel levels live on the
 * native side, not in managed fields. Each interface member passes its arguments on unchanged and
 * returns the native result. The debugger attributes keep stepping from entering the native stubs.
 */
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace FirmwareApi.Log {
    public class FirmwareLog : ILogImplementation {
        // //// Managed API Members //////
        void ILogImplementation.Add(LogEntry newEntry) { AddLog(newEntry); }
        /// <summary>
        /// The start index, item limit and out index pass straight through, so the native side
        /// alone decides what the indices mean.
        /// </summary>
        LogEntry[]ILogImplementation.Get(uint startIndex, uint maxItemsToRetrieve, out uint lastReturnedIndex) { return GetLogs(startIndex, maxItemsToRetrieve, out lastReturnedIndex); }
        void ILogImplementation.SetBufferSize(ushort size) { SetLogBufferSize(size); }
        ushort ILogImplementation.GetBufferSize() { return GetLogBufferSize(); }
        void ILogImplementation.SetChannel(string channel, LogLevel level) { SetChannelSetting(channel, level); }
        Channel[] ILogImplementation.GetChannels() { return GetChannelSettings(); }

        //// COMM INTERFACE ////

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DebuggerStepThrough]
        [DebuggerHidden]
        extern static private void AddLog(LogEntry log);
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DebuggerStepThrough]
        [DebuggerHidden]
        extern static private LogEntry[] GetLogs(uint startIndex, uint maxItemsToRetrieve, out uint lastReturnedIndex);
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DebuggerStepThrough]
        [DebuggerHidden]
        extern static private void SetLogBufferSize(ushort size);
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DebuggerStepThrough]
        [DebuggerHidden]
        extern static private ushort GetLogBufferSize();
        /// <summary>
        /// Unlike the other native methods, these two are public, so callers can use them directly
        /// without the interface.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DebuggerStepThrough]
        [DebuggerHidden]
        extern static public void SetChannelSetting(string channel, LogLevel level);
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DebuggerStepThrough]
        [DebuggerHidden]
        extern static public Channel[] GetChannelSettings();
    }
}
