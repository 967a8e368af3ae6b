/*
 * Loads the device's state from a JSON data file whose field names may differ in case from the
 * fields here. Elements and prototypes are then looked up by id, and a lookup with no match
 * throws. An element's slots are those of its prototype followed by those of each of its
 * extensions, in list order, with action slots left out. A stored value is converted by turning
 * its type name into a System type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace DeviceStandIn
{
    /// <summary>
    /// The device's state as read from its data file (device.json); requests change it in place.
    /// </summary>
    internal class DeviceData
    {
        public string user, password, version;
        public List<LibraryData> libraries = new();
        public List<PrototypeData> prototypes = new();
        public List<ElementData> elements = new();

        static readonly JsonSerializerOptions options = new() { IncludeFields = true, PropertyNameCaseInsensitive = true };

        public static DeviceData Read(string path) => JsonSerializer.Deserialize<DeviceData>(System.IO.File.ReadAllText(path), options);

        public PrototypeData Prototype(ushort id) => prototypes.First(prototype => prototype.id == id);

        public ElementData Element(ushort id) => elements.First(element => element.id == id);

        /// <summary>Slots of the element's prototype and then of each applied extension, actions left out.</summary>
        public List<SlotData> Slots(ElementData element) => Prototype(element.prototype).Slots()
            .Concat(element.extensions.SelectMany(extension => Prototype(extension).Slots())).ToList();

        /// <summary>A JSON value as the given type name ("Double", "Boolean", "String" …); null stays null.</summary>
        public static object Convert(JsonElement json, string type)
        {
            if (json.ValueKind == JsonValueKind.Null || json.ValueKind == JsonValueKind.Undefined)
                return null;
            var target = TypeOf(type);
            return target == typeof(string) ? json.GetString()
                : target == typeof(bool) ? json.GetBoolean()
                : System.Convert.ChangeType(json.GetDouble(), target);
        }

        public static Type TypeOf(string type) => Type.GetType("System." + type);
    }

    internal class LibraryData
    {
        public string name, version;
        public bool visible;
    }

    internal class AttributeData
    {
        public string name, type;
        public JsonElement value;

        public object Value() => DeviceData.Convert(value, type);
    }

    internal class SlotData
    {
        public string name, type;
        public List<AttributeData> attributes = new();

        public bool IsAction() => attributes.Any(attribute => attribute.name == "Action");

        public bool IsTrended() => attributes.Any(attribute => attribute.name == "Trend");
    }

    internal class PrototypeData
    {
        public string kind, name;
        public ushort id;
        public string[] interfaces = new string[0];
        public List<AttributeData> attributes = new();
        public List<SlotData> slots = new();

        public IEnumerable<SlotData> Slots() => slots.Where(slot => !slot.IsAction());
    }

    internal class TagData
    {
        public string @namespace, name, type;
        public JsonElement value;
        public uint flags;
    }

    internal class LinkData
    {
        public ushort source;
        public byte sourceSlot, targetSlot;
    }

    internal class ElementData
    {
        public ushort id, parent, prototype;
        public ulong persistentId;
        public string name;
        public List<ushort> extensions = new();
        public List<JsonElement> values = new();
        public List<uint> meta = new();
        public List<TagData> tags = new();
        public List<LinkData> links = new();

        // State while the device runs, filled from the fields above at start.
        public object[] slotValues;
        public List<Framework.Serialization.SerializableForm> tagForms = new();
        public Framework.Serialization.SerializableForm labels, schedule;
    }
}
