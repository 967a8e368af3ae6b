/*
 * Represents one slot of an element with its definition, current value and a staged new value.
 * AppendValue checks a candidate for writeability, type and allowed range in that order, and only
 * then stages it as PendingValue. Value itself can be set only from inside the assembly.
 */
using System;
using System.Collections.Generic;


namespace selraRen.Model
{
    public class NeeSlot
    {
        internal uint metaData;
        internal NeeValue definition;

        public string Name => definition.name;
        public int Index { get; internal set; }
        public Type ValueType => definition.type;
        public IReadOnlyList<NeeAttribute> Attributes => definition.attributes;
        public NeeValueType Kind => definition.Kind;

        public NeeSlot IngoingLink { get; internal set; }

        public NeeSlot (NeeValue withDefinition) => definition = withDefinition;

        /// <summary>
        /// Copies the definition, value, index and metadata bits, but not IngoingLink or
        /// PendingValue, so the copy starts unlinked with nothing staged.
        /// </summary>
        public NeeSlot(NeeSlot toBeCopied)
        {
            definition = toBeCopied.definition;
            Value = toBeCopied.Value;
            Index = toBeCopied.Index;
            metaData = toBeCopied.metaData;
        }

        public object Value { get; internal set; }

        public object PendingValue { get; private set; }

        public bool AppendValue(object newValue, out string error)
        {
            if (! IsWriteable())
            {
                error = "Can't write to this slot";
                return false;
            }

            if ( ! definition.IsValueCorrectType(newValue))
            {
                error = "Wrong type of value";
                return false;
            }

            if ( ! definition.IsValueAllowed(newValue))
            {
                error = $"Value: {newValue} not allowed on slot {Name}";
                return false;
            }

            // Stages the value without touching Value. The first failing check sets error and
            // leaves PendingValue unchanged.
            PendingValue = newValue;
            error = null;
            return true;
        }

        /// <summary>
        /// Writes are accepted only when the Readonly metadata flag is off and there is no linked
        /// input.
        /// </summary>
        public bool IsWriteable() => ! (SlotAttributes.IsReadonly(this) || HasLinkedInput());

        public bool HasLinkedInput() => false;

        public override string ToString() => $"{IngoingLinkSign}{Name}[{Kind}]: {Value?.ToString() ?? "null"}";

        string IngoingLinkSign => IngoingLink != null ? "•" : " ";
    }
}
