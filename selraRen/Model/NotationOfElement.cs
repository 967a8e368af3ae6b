/*
 * Holds the raw and parsed state of one device element while it is read from the tree, and turns
 * raw forms into that state. Element extraction runs inside a try, so any exception thrown while
 * parsing becomes a logged false with a null result. Each extension record is checked against its
 * position, and optional child forms are sorted into tags, schedule or dynamic choice.
 */
using System;
using System.Collections.Generic;
using Framework.Serialization;

namespace selraRen.Model
{
    /// <summary>
    /// Mutable record of one element as the device sends it. Its ids are used later to find the
    /// parent, children, prototype and link ends, and the instance is then wrapped into an Element.
    /// </summary>
    public class WriteableElement
    {
        // RAW DATA PROCESSING======================
        public ushort prototypeId;

        public string name;

        public ulong persistentId;

        public ushort id;

        public ushort parentId;

        public ushort[] childrenIds;

        public SerializableForm rawDataFull;

        public SerializableForm[] rawDataSlots;

        public List<SerializableForm> rawDataOptionals;
        // OPTIONALS ====

        public OptionalData optionals;

        public ushort[] extensionsTypesIds;
        // SLOTS PROESS==========================================

        public WriteableSlotData[] slots;
        // LINKS DATA PROCESS==========================================

        public WriteableLinkData[] links;

        public WriteableElement(SerializableForm withRawData)
        {
            rawDataFull = withRawData;
        }

        /// <summary>
        /// Raw forms go through Helper.Copy, and the id and link arrays are copied into new arrays.
        /// The optionals and slots fields are not assigned here and keep their defaults in the new
        /// instance.
        /// </summary>
        public WriteableElement(WriteableElement original)
        {
            rawDataFull = Helper.Copy(original.rawDataFull);
            rawDataSlots = Helper.Copy(original.rawDataSlots);
            rawDataOptionals = Helper.Copy(original.rawDataOptionals);

            prototypeId = original.prototypeId;
            name = original.name;
            persistentId = original.persistentId;
            id = original.id;
            parentId = original.parentId;
            // A null array in the source becomes an empty array, so these three fields are never
            // null in the copy.
            childrenIds = new List<ushort>(original.childrenIds ?? new ushort[0]).ToArray();
            extensionsTypesIds = new List<ushort>(original.extensionsTypesIds ?? new ushort[0]).ToArray();
            links = new List<WriteableLinkData>(original.links ?? new WriteableLinkData[0]).ToArray();
        }
    }

    internal static partial class NotationOfElement
    {
        internal static bool ExtractElementInfo(this SerializableForm form, out WriteableElement extracted)
        {
            try
            {
                extracted = TryParse(form);
                return true;
            }
            catch (Exception e)
            {
                Log.Error("failed to extract element data", e);
                extracted = null;
                return false;
            }
        }

        /// <summary>
        /// Each PersistentExtension entry must carry its own position as its index. For example,
        /// the third entry must hold index 2. An entry that does not match is logged and skipped,
        /// while the rest are still checked against their own positions.
        /// </summary>
        private static ushort[] ExtractAppliedExtensions(SerializableForm data)
        {
            SerializableForm[] extensions = Helper.ToArray(data.elements.Filter(DataMarker.PersistentExtension));
            List<ushort> toReturn = new List<ushort>();

            for (byte i = 0; i < extensions.Length; i++)
            {
                if (ParseExtensionInfo(extensions[i].data, i, out ushort prototypeId))
                {
                    toReturn.Add(prototypeId);
                }
            }

            return toReturn.ToArray();
        }

        /// <summary>
        /// Each child form is tried as tags, then as a schedule, then as a dynamic choice. The
        /// first match is added and children matching none are dropped, so the list mixes Tag[],
        /// Schedule and Choice values.
        /// </summary>
        private static List<object> ExtractOptionals(List<SerializableForm> customData)
        {
            List<object> optionals = new List<object>();
            foreach (SerializableForm untyped in customData)
            {
                foreach (SerializableForm untypedOptional in untyped.elements)
                {
                    if (NotationOfTags.ExtractTags(untypedOptional, out Tag[] tags))
                    {
                        optionals.Add(tags);
                        continue;
                    }

                    if (NotationOfSchedule.ExtractSchedule(untypedOptional, out Schedule schedule))
                    {
                        optionals.Add(schedule);
                        continue;
                    }

                    if (NotationOfDynamicChoice.ExtractDynamicChoice(untypedOptional, out Choice choice))
                    {
                        optionals.Add(choice);
                    }
                }
            }

            return optionals;
        }

        /// <summary>
        /// Expects the prototype id at position 0 as a boxed ushort and the index at position 1 as
        /// a boxed byte. Unboxing any other boxed type throws InvalidCastException.
        /// </summary>
        private static bool ParseExtensionInfo(object[] infoAboutExtension, byte expectedIndex, out ushort prototypeId)
        {
            if ((byte)infoAboutExtension[1] != expectedIndex)
            {
                Log.Error("Wrong index of extension");
                prototypeId = 0;
                return false;
            }

            prototypeId = (ushort)infoAboutExtension[0];
            return true;
        }
    }
}
