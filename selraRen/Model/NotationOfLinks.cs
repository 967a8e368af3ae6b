/*
 * Turns the raw collection of an element into link records and slot records. Both extractors catch
 * any exception, log it and return false with an empty array, so one malformed entry rejects the
 * whole set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Framework.Serialization;

namespace selraRen.Model
{
    internal static class NotationOfLink
    {
        public static bool ExtractLinksInfo(this SerializableCollection rawData, out WriteableLinkData[] result)
        {
            try
            {
                SerializableForm[] links = Helper.ToArray(rawData.Filter(DataMarker.PersistentLink));
                result = new WriteableLinkData[links.Length];
                for (int i = 0; i < result.Length; i++)
                {
                    result[i] = TryParseLink(links[i].data);
                }

                return true;
            }
            catch (Exception e)
            {
                result = new WriteableLinkData[0];
                Log.Error("Problem when parsing links data", e);
                return false;
            }
        }

        private static WriteableLinkData TryParseLink(object[] rawData)
        {
            // Record layout is source element id, source slot index, target element id, target
            // slot index. Each value must unbox to exactly ushort or byte.
            return new WriteableLinkData
            {
                sourceElementId = (ushort)rawData[0],
                sourceSlotIndex = (byte)rawData[1],
                targetElementId = (ushort)rawData[2],
                targetSlotIndex = (byte)rawData[3]
            };
        }
    }

    /// <summary>
    /// One slot of an element. The index is its position in the value list, and meta comes from the
    /// entry at the same position in the meta list.
    /// </summary>
    public struct WriteableSlotData
    {
        public int index;
        public object value;
        public uint meta;

        public WriteableSlotData(int withIndex, uint withMeta, object withValue)
        {
            index = withIndex;
            meta = withMeta;
            value = withValue;
        }
    }

    public static class NotationOfSlotValue
    {
        internal static bool ExtractSlotsInfo(this SerializableCollection rawData, out WriteableSlotData[] result)
        {
            try
            {
                // First throws when a marker is missing, which lands in the catch below. Values
                // and meta are paired by position, so a meta list shorter than the value list
                // throws, and extra meta entries are ignored.
                object[] slotValues = rawData.Filter(DataMarker.SlotsValuesData).First().data;
                object[] slotStatic = rawData.Filter(DataMarker.SlotsMetaData).First().data;

                List<WriteableSlotData> toReturn = new List<WriteableSlotData>();

                for (int i = 0; i < slotValues.Length; i++)
                {
                    toReturn.Add(new WriteableSlotData(i, (uint)slotStatic[i], slotValues[i]));
                }

                result = toReturn.ToArray();

                // Zero values give an empty array but still report false.
                return toReturn.Count > 0;
            }
            catch (Exception e)
            {
                Log.Error("Wrong data,failed to parse slots data", e);
                result = new WriteableSlotData[0];
                return false;
            }
        }
    }
}
