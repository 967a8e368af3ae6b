/*
 * Holds one immutable log record: the constructor stamps the current UTC time and stores the
 * channel, level and message, and read-only properties expose them.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace FirmwareApi.Log {
    public class LogEntry {
        /// <summary>
        /// The backing fields are hidden from debugger views, so each value shows only once,
        /// through its property.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        readonly DateTime _timestamp;      // timestamp
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        readonly string _logChannel;    
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        readonly LogLevel _logLevel;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        readonly string _text;

        public DateTime Timestamp {
            get { return _timestamp; }
        }
        public string Channel {
            get { return _logChannel; }
        }
        public LogLevel Level {
            get { return _logLevel; }
        }
        public string Message {
            get { return _text; }
        }
        public LogEntry(string logChannel, LogLevel level, string message) {
            // The time is taken when the entry is built, in UTC, not when a backend stores it.
            _timestamp = DateTime.UtcNow;
            _logChannel = logChannel;
            _logLevel = level;
            _text = message;
        }
    }
}
