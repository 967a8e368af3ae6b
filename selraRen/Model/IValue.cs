/*
 * Exposes a value as an object, its SupportedValues kind and a change event.
 */
using System;

namespace selraRen.Model
{
    public interface IValue
    {
        object TheValueObject { get; }

        SupportedValues ValueType { get; }

        event Action OnChanged;
    }
}
