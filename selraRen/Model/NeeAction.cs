/*
 * Describes an invokable action from a value definition and holds the argument to send with it;
 * SetValueForInvoke stores any object without checks.
 */
using System;

namespace selraRen.Model
{
    public class NeeAction
    {
        NeeValue info;

        public string Name => info.name;
        public Type ValueType => info.type;
        public NeeValueType Kind => info.Kind;

        public NeeAction(NeeValue valueDefinition) => info = valueDefinition;

        public object ValueForInvoke { get; private set; }

        public bool SetValueForInvoke(object toBeInvoked)
        {
            ValueForInvoke = toBeInvoked;
            return true;
        }

        public override string ToString() => $"Action: {Name}[{Kind}]";
    }
}
