/*
 * Builds a move form whose data is the new parent id followed by each id to move, in the order
 * given; Move(5, 7, 9) gives data {5, 7, 9}.
 */
using Framework.Serialization;

namespace selraRen.Model {
    internal static class MoveNotation {
        public static SerializableForm Move(this SerializableForm.StaticExtensionAnchor _, ushort newParent, params ushort[] componentToMove) {
            object[] parameter = new object[1+componentToMove.Length];
            parameter[0] = newParent;

            int parameterPosition = 1;
            foreach(ushort element in componentToMove) {
                parameter[parameterPosition] = element;
                parameterPosition++;
            }

            return new SerializableForm(Form.MoveMarker, parameter);
        }
    }
}
