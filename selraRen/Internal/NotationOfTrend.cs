/*
 * Decodes a trend from a list of serialized forms into a Trend model of numeric samples.
 * ExtractTrend reads the id and starting sequence number from the first form. From the second form
 * it reads a timestamp array and a parallel array of byte-encoded samples, and unpacks each sample
 * through DataStructure. Only boolean and double samples become TrendSample entries, but every
 * sample uses up a sequence number. Any failure along the way is logged and the method returns
 * null instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using selraRen.Model;
using Framework.Serialization;

namespace selraRen.Internal {
    
    /// <summary>
    /// Struktur zur Darstellung von Daten eines Trends
    /// </summary>
    /// <remarks>
    /// [0] x1 marker trendData
    /// -> value trendGuid [string] guid
    /// -> value lastSequenceNumer [int64] guid
    /// 
    ///
    /// [1] x1 marker trendSamples
    /// -> 2x2 array of objects [byte[], int64[]]
    /// </remarks>
    public static class NotationOfTrend
    {
        /// <summary>
        /// The first form must carry this marker; ExtractTrend rejects any other.
        /// </summary>
        public const DataMarker TrendData = DataMarker.trendData;
        public const DataMarker TrendSamples = DataMarker.trendSamples;
        public const DataMarker TrendRemoving = DataMarker.trendRemoving;

        #region Parse object to Trend model object


        private enum DataType: byte // Internal
        {
            statusFlag = 1,
            @null = 2,
            @bool = 3,
            @double = 4,
            enumerated = 5,
            unsigned = 6,
            integer = 7,
            bitstring = 8,
            failure = 9,
            timeChange = 10,
            logStatus = 11,
        }
        /// <summary>
        /// Unpacks one sample byte array laid out as a type byte, a two-byte size and a payload.
        /// </summary>
        private class DataStructure // Internal
        {
            public DataType type;
            public short size;
            public byte[] data;

            private DataStructure(byte[] bytes)
            {
                if (bytes == null || bytes.Length < 3)
                {
                    throw new ArgumentException("Invalid byte array.");
                }

                this.type = (DataType)bytes[0];
                // The size is big-endian: bytes 0x01, 0x02 give 258.
                this.size = (short)((bytes[1] << 8) | bytes[2]);
                // Arrays shorter than three bytes are rejected above, so exactly three bytes give
                // an empty payload, and BitConverter then throws when ExtractTrend reads it.
                this.data = new byte[bytes.Length - 3];

                int index = 3;
                // Copies the payload in reverse order: input {type, s1, s2, A, B, C} gives data
                // {C, B, A}, so BitConverter reads the bytes opposite to their incoming order.
                for (int i = bytes.Length - 1; i >= 3; i--)
                {
                    this.data[i - 3] = bytes[index];
                    index++;
                }
            }

            internal static DataStructure ConvertFromObject(object obj)
            {
                // Any element that is not a byte array throws, which ends the whole trend
                // extraction with null.
                if (obj is byte[] bytes)
                {
                    return new DataStructure(bytes);
                }
                throw new InvalidCastException("Cannot convert object to DataStructure.");
            }
        }
        
        public static Model.Trend ExtractTrend(this List<SerializableForm> dataForms)
        {
            try
            {
                // An empty list throws on the index, and the catch below turns that into null.
                if (dataForms[0]?.data == null || dataForms[0].marker != TrendData)
                        throw new ArgumentException("wrong marker / empty data");
                
                // data[0] holds the trend id and data[1] the sequence number that the first sample
                // receives.
                long lastSequenceConvert = Convert.ToInt64(dataForms[0].data[1]);
                // In the second form, data[0] holds timestamps and data[1] the encoded samples,
                // matched by index; if there are fewer timestamps than samples, the loop throws
                // and the method returns null.
                long[] timeSamples =
                    ((object[])dataForms[1].data[0]).Cast<object>().Select(Convert.ToInt64).ToArray();
                
                // Convert to DataStructure to be safe on types
                DataStructure[] valueSamples =
                    ((object[])dataForms[1].data[1]).Cast<object>().Select(e => 
                        DataStructure.ConvertFromObject(e)).ToArray();
                
                // Get data from structures
                List<TrendSample> samples = new List<TrendSample>();
                for (int i = 0; i < valueSamples.Length; i++)
                {
                    // The counter rises for every sample, skipped types included, so each sample
                    // gets its pre-increment value. Example: start 10 with samples bool,
                    // logStatus, double gives sequence numbers 10 and 12, and LastSequenceNumber
                    // 13.
                    lastSequenceConvert++;
                    if (valueSamples[i].type == DataType.@bool 
                      || valueSamples[i].type == DataType.@double)
                    {
                        // A boolean becomes 1 or 0 depending on whether the first payload byte is
                        // nonzero; a double needs at least eight payload bytes.
                        double value = valueSamples[i].type switch
                        {
                            DataType.@bool => BitConverter.ToBoolean(valueSamples[i].data, 0) ? 1 : 0,
                            DataType.@double => BitConverter.ToDouble(valueSamples[i].data, 0),
                            _ => throw new InvalidCastException("Unsupported type")
                        };
                        
                        TrendSample newTrendSample = new TrendSample()
                        {
                            TimeStamp = ConvertTimeStamp(timeSamples[i]),
                            SequenceNumber = lastSequenceConvert - 1,
                            Value = value,
                        };
                        
                        samples.Add(newTrendSample);
                    }
                }
                
                // Get data from first marker

                return new Trend(samples)
                {
                    Guid = dataForms[0].data[0].ToString(),
                    LastSequenceNumber = lastSequenceConvert
                };
            }
            catch (Exception exception)
            {
                Log.Error("failed to deserialize trend data", exception);
            }
            // Callers get null for any malformed input, with the cause only in the log.
            return null;
        }

        /// <summary>
        /// Treats the input as nanoseconds since the Unix epoch: integer division turns
        /// 1,500,999,999 into 1500 ms, which is then given in the machine's local time.
        /// </summary>
        private static DateTime ConvertTimeStamp(long unixTimestamp)
        {
            long milliseconds = unixTimestamp / 1000000;
            var localDateTime = DateTimeOffset.FromUnixTimeMilliseconds(milliseconds).LocalDateTime;
            return localDateTime;
        }
        #endregion
    }
}
