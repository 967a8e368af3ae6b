/*
 * Converts between .NET types and the serializer's DataType.Type codes in both directions. GetCode
 * checks a type against a fixed list, and GetTypeFromCode switches over the same eighteen codes.
 * For each listed type t, GetTypeFromCode(t.GetCode()) returns t. Any other type maps to Undefined
 * in one direction, and unlisted codes map to null in the other.
 */
using System;

namespace Framework.Serialization.Internal {
internal static class TypeCoder {
/// <summary>
/// Matching uses exact type identity, not assignability. A subclass of SerializableForm falls
/// through to Undefined, and so does int[], because it is not typeof(Array) itself. As an extension
/// method, typeof(int).GetCode() gives Int32.
/// </summary>
internal static DataType.Type GetCode(this Type self) {
	if(self == typeof(bool)) {
		return DataType.Type.Boolean;
	} else if(self == typeof(double)) {
		return DataType.Type.Double;
	} else if(self == typeof(void)) {
		return DataType.Type.Void;
	} else if(self == typeof(ushort)) {
		return DataType.Type.UInt16;
	} else if(self == typeof(uint)) {
		return DataType.Type.UInt32;
	} else if(self == typeof(short)) {
		return DataType.Type.Int16;
	} else if(self == typeof(int)) {
		return DataType.Type.Int32;
	} else if(self == typeof(string)) {
		return DataType.Type.String;
	} else if(self == typeof(DateTime)) {
		return DataType.Type.Time;
	} else if(self == typeof(float)) {
		return DataType.Type.Float;
	} else if(self == typeof(object)) {
		return DataType.Type.Object;
	} else if(self == typeof(Array)) {
		return DataType.Type.Array;
	} else if(self == typeof(byte)) {
		return DataType.Type.Byte;
	} else if(self == typeof(ulong)) {
		return DataType.Type.UInt64;
	} else if(self == typeof(long)) {
		return DataType.Type.Int64;
	} else if(self == typeof(SerializableForm)) {
		return DataType.Type.Form;
	} else if(self == typeof(SerializableCollection)) {
		return DataType.Type.Collection;
	} else if(self == typeof(DataMarker)) {
		return DataType.Type.Marker;
	} else {
		return DataType.Type.Undefined;
	}
}

/// <summary>
/// Callers must check for null. It is returned for Undefined and for any code that is not listed.
/// </summary>
internal static Type GetTypeFromCode(DataType.Type value) {
	switch(value) {
		case DataType.Type.Boolean: 
			return typeof(bool);
		case DataType.Type.Double: 
			return typeof(double);
		case DataType.Type.Void: 
			return typeof(void);
		case DataType.Type.UInt16: 
			return typeof(ushort);
		case DataType.Type.UInt32: 
			return typeof(uint);
		case DataType.Type.Int16: 
			return typeof(short);
		case DataType.Type.Int32: 
			return typeof(int);
		case DataType.Type.String: 
			return typeof(string);
		case DataType.Type.Time: 
			return typeof(DateTime);
		case DataType.Type.Float: 
			return typeof(float);
		case DataType.Type.Object: 
			return typeof(object);
		case DataType.Type.Array: 
			return typeof(Array);
		case DataType.Type.Byte: 
			return typeof(byte);
		case DataType.Type.UInt64:
			return typeof(ulong);
		case DataType.Type.Int64: 
			return typeof(long);
		case DataType.Type.Form: 
			return typeof(SerializableForm);
		case DataType.Type.Collection: 
			return typeof(SerializableCollection);
		case DataType.Type.Marker: 
			return typeof(DataMarker);
		default: return null;
	}
}
}
}
