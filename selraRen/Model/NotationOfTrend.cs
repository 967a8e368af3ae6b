using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Framework.Serialization;

namespace selraRen.Model
{
    /// <summary>
    /// Serialized trend log samples is received as collection of raw data with three entries. Serialized object contains
    /// values sources meta data description, timestamps for datasamples (NOT supported now by AN115) and values entries.
    /// 
    /// Values are grouped - data consists of tuples where first value is <see cref="DataMarker"/>,
    /// second value is size of sample and latest value is sample itself.
    /// 
    /// Notation of the shared data structures reflects std::serialization approach each data sends
    /// marker (type of data), size (in bytes) and sample ynamic in size, which is determined by marker.
    /// 
    /// Sizes are determined by server not client.
    /// 
    /// All serialized timestamps data are measured in nanoseconds.
    /// </summary>
    public static class NotationOfTrend
    {
        // Reflects fms::log::sample::type
        private enum DataType : byte
        {
            /// <summary>
            /// These numbers must match the type byte sent by the server. Inserting or reordering
            /// members would shift every value after the change.
            /// </summary>
            statusFlag = 1,
            @null,
            @bool,
            @double,
            enumerated,
            unsigned,
            integer,
            bitstring,
            failure,
            timeChange,
            logStatus,
        }

        /// <summary>
        /// The first data byte of a logStatus sample is cast to this enum. Bytes above 4 give
        /// undefined values.
        /// </summary>
        public enum BacnetLogs
        {
            [Description("Trend log enabled")]
            LogEnabled = 0,
            [Description("Trend log disabled")]
            LogDisabled,
            [Description("Buffer purged")]
            BufferPurged,
            [Description("Buffer purged and trend log is disabled")]
            BufferPurgedAndDisabled,
            [Description("Trend log interrupted")]
            LogInterrupted
        }

        private class DataStructure
        {
            public readonly DataType type;
            public readonly short size;
            public readonly byte[] data;

            /// <summary>
            /// Layout: byte 0 is the type, and bytes 1–2 are the little-endian payload size,
            /// followed by the payload. For example, bytes 03 08 00 mean a double with 8 payload
            /// bytes. If the array is shorter than 3 + size, Array.Copy throws.
            /// </summary>
            private DataStructure(byte[] bytes)
            {
                if (bytes == null || bytes.Length < 3)
                {
                    throw new ArgumentException("Invalid byte array.");
                }

                type = (DataType)bytes[0];               
                // If the high bit is set, the size becomes negative and the allocation throws.
                size = (short)(bytes[1] | (bytes[2] << 8));
                data = new byte[size];
                Array.Copy(bytes, 3, data, 0, data.Length);
            }

            internal static DataStructure ConvertFromObject(object obj)
            {
                var bytes = obj as byte[];
                if (bytes != null)
                {
                    return new DataStructure(bytes);
                }
                throw new InvalidCastException("Cannot convert object to DataStructure.");
            }
        }

        /// <summary>
        /// Expects form 0 to be TrendData holding guid and first sequence number, and form 1 to
        /// hold the timestamp and sample arrays. Any failure is logged and null is returned.
        /// </summary>
        public static Trend ExtractTrend(this List<SerializableForm> dataForms)
        {
            try
            {
                if (dataForms[0]?.data == null || dataForms[0].marker != DataMarker.TrendData)
                {
                    throw new ArgumentException("wrong marker / empty data");
                }


                var firstSequenceNumber = Convert.ToInt64(dataForms[0].data[1]); //should be always zero
                // The timestamps are matched to samples by index, so this array needs at least as
                // many entries as the data array.
                var timestamps = ((IEnumerable)dataForms[1].data[0]).Cast<object>().Select(Convert.ToInt64).ToArray();
                var dataArray = ((IEnumerable)dataForms[1].data[1]).Cast<object>().Select(DataStructure.ConvertFromObject).ToArray();

                var trendSeries = CreateTrendSeries(firstSequenceNumber, timestamps, dataArray, out var lastSequenceNumber);
                return new Trend(trendSeries)
                {
                    Guid = dataForms[0].data[0].ToString(), //Client side guid
                    LastSequenceNumber = lastSequenceNumber //LastSequenceNumber can be determined by reading the timestamp array length, matching it with dataArray, and adding it to the firstSequenceNumber.
                };
            }
            catch (Exception parsingFailed)
            {
                Log.Error("failed to deserialize trend data", parsingFailed);
                return null;
            }
        }

        /// <summary>
        /// A sample's sequence number is the first sequence number plus its position. A time change
        /// or a log status other than enabled or purged ends the current series after the event
        /// sample is added. An empty trailing series is dropped.
        /// </summary>
        private static List<TrendSeries> CreateTrendSeries(long firstSequenceNumber, long[] timestamps, DataStructure[] dataArray, out long lastKnownSequenceNumber)
        {
            var series = new List<TrendSeries>();
            var trendSeries = new TrendSeries(new List<TrendSample>());
            lastKnownSequenceNumber = firstSequenceNumber;

            int index;
            long sampleIndex = 0;

            for (index = 0; index < dataArray.Length; index++)
            {
                // After the loop, this holds the sequence number of the last sample. With no
                // samples, it stays at firstSequenceNumber.
                lastKnownSequenceNumber = firstSequenceNumber + index;
                sampleIndex = lastKnownSequenceNumber;

                switch (dataArray[index].type)
                {
                    case DataType.timeChange:
                        HandleTimeChange();
                        break;
                    case DataType.logStatus:
                        HandleLogStatus();
                        break;
                    default:
                        trendSeries.AddSample(GetTrendSample());
                        break;
                }
            }

            if (HasSamples())
            {
                series.Add(trendSeries);
            }

            return series;

            // Returns true for enabled, purged or undefined statuses, which all keep the current
            // series. Disabled and interrupted statuses return false, and those split the series.
            bool IsBufferPurgedOrLogDisabled()
            {
                var status = BacnetStatusConverter(dataArray[index].data);
                return status == BacnetLogs.LogEnabled
                       || status == BacnetLogs.BufferPurged
                       || !Enum.IsDefined(typeof(BacnetLogs), status);
            }

            void HandleTimeChange()
            {
                // The time-change sample stays at the end of the old series, and the next sample
                // starts a new one.
                trendSeries.AddSample(GetTrendSample(hasTimeChanged: true));
                InitializeNewTrendSeries();
            }

            void HandleLogStatus()
            {
                if (IsBufferPurgedOrLogDisabled())
                {
                    trendSeries.AddSample(GetTrendSample(hasBacnetEvent: true));
                }
                else
                {
                    trendSeries.AddSample(GetTrendSample(hasBacnetEvent: true));
                    InitializeNewTrendSeries();
                }
            }

            TrendSample GetTrendSample(bool hasTimeChanged = false, bool hasBacnetEvent = false)
            {
                return new TrendSample
                {
                    TimeStamp = ConvertTimeStamp(timestamps[index]),
                    SequenceNumber = sampleIndex,
                    Value = GetValue(),
                    HasBacnetStatus = hasBacnetEvent,
                    HasTimeChanged = hasTimeChanged
                };
            }

            void InitializeNewTrendSeries()
            {
                series.Add(trendSeries);
                trendSeries = new TrendSeries(new List<TrendSample>());
            }

            double GetValue()
            {
                double value;
                switch (dataArray[index].type)
                {
                    case DataType.@bool:
                        // The payload is decoded by type. Any type not listed here, such as null,
                        // unsigned, integer or failure, gives NaN, which means no value.
                        value = BitConverter.ToBoolean(dataArray[index].data, 0) ? 1 : 0;
                        break;
                    case DataType.timeChange:
                        value = BitConverter.ToDouble(dataArray[index].data, 0);
                        break;
                    case DataType.logStatus:
                        value = Convert.ToDouble(BacnetStatusConverter(dataArray[index].data));
                        break;
                    case DataType.@double:
                        value = BitConverter.ToDouble(dataArray[index].data, 0);
                        break;
                    case DataType.enumerated:
                        // Large enumerated values lose precision when converted to double.
                        value = BitConverter.ToUInt64(dataArray[index].data, 0);
                        break;
                    default:
                        value = double.NaN;
                        break;
                }
                return value;
            }

            bool HasSamples()
            {
                return trendSeries.Samples.Any();
            }
        }


        /// <summary>
        /// Nanoseconds are divided by 1,000,000 to get milliseconds. For example,
        /// 1,700,000,000,123,456,789 ns becomes 1,700,000,000,123 ms. The result is the UTC clock
        /// time, but its Kind is Unspecified.
        /// </summary>
        private static DateTime ConvertTimeStamp(long unixTimestamp)
        {
            return DateTimeOffset.FromUnixTimeMilliseconds(unixTimestamp / 1000000).DateTime;
        }

        private static BacnetLogs BacnetStatusConverter(byte[] dataArray)
        {
            return (BacnetLogs)dataArray.ElementAt(0);
        }
    }
}
