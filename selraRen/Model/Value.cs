using System;

namespace selraRen.Model
{
    /// <summary>
    /// Wrapper class for Value store. Store accepts only <see cref="object"/> types
    /// and wrapping is preventing implicit conversion errors.
    ///
    /// UI defines types explicit by data023 bytes that are use by AN115.
    /// </summary>
    [Serializable]
    public sealed class Value
    {
        /// <summary>
        /// It is threaded as empty value. Not sure about marker presents approach.
        /// </summary>
        public static AnyValue<Null> None => Marker.Self;

        /// <summary>
        /// This is the base for wrapped values. TheValueObject exposes the typed value as object,
        /// and ValueType reports which supported kind it is.
        /// </summary>
        [Serializable]
        public abstract class AnyValue<T> : IValue
        {
            public abstract T TheValue { get; }

            public abstract SupportedValues ValueType { get; }
            public object TheValueObject => TheValue;

            /// <summary>
            /// Triggerable by properties of values - e.g. any action that triggers update of value.
            /// </summary>
            public event Action OnChanged;

            /// <summary>
            /// Subscribers run synchronously on the thread that changes the value.
            /// </summary>
            protected void TriggerChangeEvent() => OnChanged?.Invoke();
        }

        [Serializable]
        public sealed class Null
        {
            /// <summary>
            /// A shared instance. Marker.TheValue returns null rather than this object.
            /// </summary>
            public static Null NULL = new();
        }

        [Serializable]
        public abstract class SimpleValue<T> : AnyValue<T>
        {
            /// <summary>
            /// Init with value parameter, default state of type can be reached by field initialization.
            /// </summary>
            protected T _value;

            public override T TheValue => _value;
            /// <summary>
            /// Every assignment raises OnChanged, even when the value is unchanged. Constructors
            /// call Set as well, but no handler can be attached at that point.
            /// </summary>
            protected void Set(T newValue)
            {
                _value = newValue;
                TriggerChangeEvent();
            }
        }

        [Serializable]
        public sealed class Double : SimpleValue<double?>
        {
            public override SupportedValues ValueType => SupportedValues.Double;

            public Double(double? initialValue)
            {
                Set(initialValue);
            }
        }

        [Serializable]
        public sealed class Integer : SimpleValue<int?>
        {
            public override SupportedValues ValueType => SupportedValues.Integer;

            public Integer(int? initialValue)
            {
                Set(initialValue);
            }
        }

        [Serializable]
        public sealed class Text : SimpleValue<string>
        {
            public override SupportedValues ValueType => SupportedValues.String;

            public Text(string initialValue)
            {
                Set(initialValue);
            }
        }

        [Serializable]
        public sealed class Enum : SimpleValue<string>
        {
            public override SupportedValues ValueType => SupportedValues.Enum;

            public Enum(string initialValue)
            {
                Set(initialValue);
            }
        }

        [Serializable]
        public sealed class Boolean : SimpleValue<bool?>
        {
            public override SupportedValues ValueType => SupportedValues.Boolean;
            public Boolean(bool? initialValue)
            {
                Set(initialValue);
            }
        }

        [Serializable]
        public sealed class IdReference : SimpleValue<string>
        {
            public override SupportedValues ValueType => SupportedValues.IdReference;

            public IdReference(string initialValue)
            {
                Set(initialValue);
            }
        }



        [Serializable] //serialization is used in the std::iFixUI
        public sealed class Marker : AnyValue<Null>
        {
            public override SupportedValues ValueType => SupportedValues.Marker;
            public override Null TheValue => null;

            /// <summary>
            /// The single Marker instance. The private constructor stops others from being created,
            /// so None always refers to this object.
            /// </summary>
            public static readonly Marker Self = new();

            private Marker() { }
        }
    }
}
