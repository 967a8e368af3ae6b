using System;
using System.Collections.Generic;
using System.Linq;

using Framework.Serialization;
using PEUtilities;

namespace selraRen.Model
{
    /// <summary>
    /// Server-Client protocol for structure of the node.
    /// Server begin sending the prototype whenever it accepts requests for /parameters.
    /// In case of error, prototype is empty - thus all slots and actions are removed.
    /// Note: std::serialization is simple but has poor versioning support. It expects all the data to be exact!
    /// Length and max length attributes are not sent because they do not matter for the parser.
    /// Only put is currently modeled and sent
    /// 
    /// + Collection<Collection>: Value[]   (array of param pairs, composite [pair] is with capacity of [2])     => max[slots, actions]
    /// 
    /// !!! It changed for version 0.0.6 - references are no longer used
    /// 
    /// + Value:  Data<DataMarker.prototype, string>   Name
    /// + Value:  Data<DataMarker.prototype, Type>     Type
    /// + Value:  Collection<Collection>                Attributes:  Value[]  (array of param-type-name-value composites, [composite] is with constant size = 4)
    ///        + 0. DataMarker.prototype,   Data<string>,  Data<Type>,  Data<any>
    /// 
    /// 
    /// Example of schema:
    /// 
    /// (prototypes
    ///     ('trendValues', Data<string> {constant: add, is: good})
    ///     ('hysterezis', Data<double> {constant: add, is: good})
    ///     ('gainFunction', Data<Library> {constant: add, is: good})
    ///     ('setpointComputation', Data<implementation> {constant: add, is: good})
    /// );
    /// 
    /// Now it becomes -->
    /// 
    /// (prototypes
    /// (
    /// ('trendValues', (
    /// (attributes, string, typeOf, SupportedValues.String),
    /// (constant, string,  typeOf, SupportedValues.String, ("add", SupportedValues.String), (DEPRECATED, bool, typeOf, SupportedValues.Boolean, false))), type string)
    /// 
    /// ('hysterezis', (
    /// attributes, string, typeOf, SupportedValues.Collection, ((is, string, typeOf, SupportedValues.String, ("false", SupportedValues.String), (constant, string, typeOf, SupportedValues.String, ("true", SupportedValues.String), (DEPRECATED, bool, typeOf, SupportedValues.Boolean, false))), type double)
    /// 
    /// ('gainFunction', (
    /// attributes, string, typeOf, SupportedValues.Collection, ((is, string, typeOf, SupportedValues.String, ("false", SupportedValues.String), (constant, string, typeOf, SupportedValues.String, ("true", SupportedValues.String), (DEPRECATED, bool, typeOf, SupportedValues.Boolean, false))), type Library ***            
    /// 
    /// ('setpointComputation', (
    /// (attributes, string, typeOf, SupportedValues.String),
    /// (constant, string, typeOf, SupportedValues.String, ("add", SupportedValues.String), (DEPRECATED, bool, typeOf, SupportedValues.Boolean, false))), type implementation)**            
    /// ))
    /// </summary>
    internal static class NotationOfSlotSchema
    {
        /// <summary>
        /// Splits the prototype entries into actions and slots. Any failure while parsing,
        /// including a bad cast or a short composite, is caught; both outputs are then set to empty
        /// arrays and false is returned, so callers never receive null arrays.
        /// </summary>
        public static bool ExtractSlotsPrototypes(this SerializableCollection rawData, out NeeSlot[] slots, out NeeAction[] actions)
        {
            try
            {
                // Only entries marked as SlotSchema are read. Every other marker in the collection
                // is skipped.
                var schemaData = rawData.Filter(DataMarker.SlotSchema).ToArray();
                var values = new List<NeeValue>();

                foreach (var schemaDatum in schemaData)
                {
                    // Each datum has to be an object array of at least three entries. If it is
                    // not, the cast or the indexing throws, and the whole extraction fails instead
                    // of just skipping that entry.
                    values.Add(TryParseValue(schemaDatum.data));
                }

                // A value that carries the Action facet becomes an action. Every other value
                // becomes a slot, so each prototype lands in exactly one of the two arrays.
                actions = values.Where(value => value.attributes.Contains(NeeFacet.Action)).Select(value => new NeeAction(value)).ToArray();
                slots = values.Where(value => !value.attributes.Contains(NeeFacet.Action)).Select(value => new NeeSlot(value)).ToArray();

                return true;
            }
            catch (Exception invalidData)
            {
                Log.Error("Failed to extract slots", invalidData);
                actions = new NeeAction[0];
                slots = new NeeSlot[0];
                return false;
            }
        }

        /// <summary>
        /// Positions are fixed: 0 is the name, 1 is the type and 2 is the attribute list. The "as"
        /// cast leaves type null when position 1 is not a Type, and it does not throw.
        /// </summary>
        private static NeeValue TryParseValue(object[] rawData)
        {
            return new NeeValue
            {
                name = rawData[0].ToString(),
                type = rawData[1] as Type,
                attributes = ParseSlotAttributes(rawData[2])
            };
        }

        /// <summary>
        /// Each attribute composite is read by position: 0 is the value type, 1 is the name and 2
        /// is the value. A null or non-array input throws inside the foreach, and the caller
        /// catches it.
        /// </summary>
        private static List<NeeAttribute> ParseSlotAttributes(object rawData)
        {
            var attributes = new List<NeeAttribute>();

            foreach (var data in rawData as object[])
            {
                var rawAttribute = data as object[];

                // A non-Type at position 0 yields a null typeOfValue and does not throw. A
                // composite with fewer than three entries throws.
                var writeable = new WriteableAttribute
                {
                    name = rawAttribute[1].ToString(),
                    value = rawAttribute[2],
                    typeOfValue = rawAttribute[0] as Type
                };

                attributes.Add(new NeeAttribute(writeable));
            }

            return attributes;
        }
    }
}
