/*
 * Wraps a WriteableElement record and exposes its name, id, persistent id and optionals as
 * read-only views. Prototype, extensions, parent, children and slots are set only from inside the
 * assembly. Actions merges the prototype's actions with those of its extensions.
 */
using System.Collections.Generic;
using Framework.Serialization;

namespace selraRen.Model
{
    using Extension = SerializableForm.StaticExtensionAnchor;

    public class Element
    {
        internal readonly WriteableElement data;
        public            ElementPrototype Prototype   { get; internal set; }
        public ElementPrototype[]             Extenstions { get; internal set; }
        public Element                        Parent      { get; internal set; }
        public List<Element>                  Children    { get; internal set; }

        public string Name => data.name;
        public ushort Id   => data.id;

        public ulong         PersistentId => data.persistentId;
        public OptionalData  Optional     => data.optionals;
        /// <summary>
        /// Builds a new list on each call, with the prototype's actions first and then each
        /// extension's actions in array order. Prototype and Extenstions must both be set, because
        /// neither is checked for null.
        /// </summary>
        public IReadOnlyList<NeeAction> Actions()
        {
            List<NeeAction> result = new List<NeeAction>();
            result.AddRange(Prototype.Actions);
            foreach (ElementPrototype extension in Extenstions)
            {
                result.AddRange(extension.Actions);
            }

            return result;
        }

        /// <summary>
        /// Returns a new WriteableElement built from data, so callers get a separate instance
        /// rather than the stored one.
        /// </summary>
        public WriteableElement CopyOfData() => new WriteableElement(data);

        public IReadOnlyList<NeeSlot> Slots { get; internal set; } = new List<NeeSlot>();

        internal Element(WriteableElement withData) { data = withData; }

        /// <summary>
        /// Example: id 3, name "Pump", parent "Line" and class "Motor" give "[3]Pump/Line
        /// &lt;Motor&gt;". A null parent or prototype leaves that part empty.
        /// </summary>
        public override string ToString() => $"[{Id}]{Name}/{Parent?.Name} <{Prototype?.ClassName}>";
    }
}
