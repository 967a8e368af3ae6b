using System.Linq;
using Framework.Serialization;

namespace selraRen.Model
{
    internal static partial class NotationOfElement
    {
        /// <summary>
        /// Builds an element from one element form of the application tree. Layout of the form:
        /// data: 0 prototype id (ushort), 1 name (string), 2 persistent id (ulong), 3 id (ushort),
        /// 4 parent id (ushort), 5 children ids (array of ushort);
        /// elements: a PersistentExtension form (prototype id ushort, index byte) per applied
        /// extension in order, a PersistentLink form (source id ushort, source slot byte, target id
        /// ushort, target slot byte) per ingoing link, a SlotsValuesData form with the slot values,
        /// a SlotsMetaData form with one uint of meta flags per slot, and CustomUserData forms whose
        /// elements are the optionals (tags, a schedule, choices). A missing or mistyped field of
        /// the data throws.
        /// </summary>
        private static WriteableElement TryParse(SerializableForm form)
        {
            var element = new WriteableElement(form)
            {
                prototypeId = (ushort)form.data[0],
                name = (string)form.data[1],
                persistentId = (ulong)form.data[2],
                id = (ushort)form.data[3],
                parentId = (ushort)form.data[4],
                childrenIds = ((object[])form.data[5]).Select(child => (ushort)child).ToArray(),
                rawDataSlots = form.elements.Filter(DataMarker.SlotsValuesData, DataMarker.SlotsMetaData).ToArray(),
                rawDataOptionals = form.elements.Filter(DataMarker.CustomUserData).ToList(),
                extensionsTypesIds = ExtractAppliedExtensions(form),
            };

            element.optionals = new OptionalData(ExtractOptionals(element.rawDataOptionals));
            form.elements.ExtractSlotsInfo(out element.slots);
            form.elements.ExtractLinksInfo(out element.links);
            return element;
        }
    }
}
