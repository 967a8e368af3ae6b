/*
 * Serializes an action call on an element as a method form that holds the element's id, the
 * action's name and its invoke value.
 */
using Framework.Serialization;

namespace selraRen.Model
{
    using Extension = SerializableForm.StaticExtensionAnchor;

    internal static class NotationOfAction
    {
        internal static SerializableForm Action(this Extension _, NeeAction toBeSerialized, Element target)
        {
            return new SerializableForm(DataMarker.Method, new object[] { target.Id, toBeSerialized.Name, toBeSerialized.ValueForInvoke }, null);
        }
    }
}
