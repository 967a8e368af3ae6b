/*
 * Represents a named tag within a namespace, holding an optional value wrapper plus properties.
 * OnValueChanged fires when the wrapped value reports a change. Create maps common CLR values onto
 * value kinds, and Marker builds a tag with no value.
 */
using Framework.Serialization;
using System;

using PEUtilities;

namespace selraRen.Model {

    [Serializable]
    public class Tag {
        public string Namespace { get; }
        public string Name { get; }

        internal IValue Content { get; }
        /// <summary>
        /// Yields null when Content is null, instead of throwing.
        /// </summary>
        public object TheValue { get { return Content?.TheValueObject; } }
        public TagProperties Properties { get; }
        public event Action OnValueChanged;

        public SupportedValues ContentType => Content?.ValueType ?? SupportedValues.Marker;

        private Tag(string tagNs, string withName, IValue withValue, TagProperties tagProperties) {
            Namespace = tagNs;
            Name = withName;
            // A missing value is replaced with Value.None, but the early return skips subscribing.
            // Marker tags therefore never raise OnValueChanged.
            Content = withValue ?? Value.None;
            Properties = tagProperties;
            if (withValue == null) return;
            // The relay reads OnValueChanged at the moment the value changes, so handlers attached
            // after construction are still notified.
            withValue.OnChanged += () => { OnValueChanged?.Invoke(); };
        }

        public static Tag Marker(string tagNamespace, string withName) {
            return new Tag(tagNamespace, withName, null, TagProperties.None);
        }
        public static Tag Create(string tagNamespace, string withName, object withInitialValue = null, TagProperties tagProperties = TagProperties.None) {

            IValue value;
            // Integer types up to int become Integer values. uint, long and ulong become Double
            // values, as do float and double; a long 5, for example, is stored as a Double 5. An
            // IdReference is re-wrapped in a new instance, null or a Marker becomes Value.None,
            // and any other IValue is kept as-is. The specific patterns precede the general IValue
            // case because cases are tested in order.
            switch (withInitialValue) {
                case byte v: value = new Value.Integer(v); break;
                case short v: value = new Value.Integer(v); break;
                case ushort v: value = new Value.Integer(v); break;
                case int v: value = new Value.Integer(v); break;
                case uint v: value = new Value.Double(v); break;
                case long v: value = new Value.Double(v); break;
                case ulong v: value = new Value.Double(v); break;
                case float v: value = new Value.Double(v); break;
                case double v: value = new Value.Double(v); break;
                case string v: value = new Value.Text(v); break;
                case bool v: value = new Value.Boolean(v); break;
                case Value.IdReference v: value = new Value.IdReference(v.TheValue); break;
                case null: case Value.Marker _: value = Value.None; break;
                case IValue _: value = withInitialValue as IValue; break;
                default: value = null; break;
            }
            // Unsupported types produce null instead of a tag, so callers must check the result.
            if (value == null) return null;
            return new Tag(tagNamespace, withName, value, tagProperties);
        }
    }
}
