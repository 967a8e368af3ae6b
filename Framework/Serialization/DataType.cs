namespace Framework.Serialization {
/// <summary> Protocol type codes; each value travels as its code and then its content. </summary>
public static class DataType {
	public enum Type : byte {
		/// <summary> Any type that has no code of its own; such a value cannot be sent. </summary>
		Undefined = 0,
		/// <summary> Also marks a null value, which has no content. </summary>
		Void = 1,
		Boolean = 2,
		Byte = 3,
		Int16 = 4,
		UInt16 = 5,
		Int32 = 6,
		UInt32 = 7,
		Int64 = 8,
		UInt64 = 9,
		Float = 10,
		Double = 11,
		String = 12,
		Time = 13,
		Object = 14,
		Array = 15,
		Form = 16,
		Collection = 17,
		Marker = 18,
		/// <summary> A value that is itself a System.Type, sent as that type's code. </summary>
		SystemType = 19,
	}
}
}
