/*
 * Turns protocol forms into bytes and back with a BinaryWriter and BinaryReader, keeping no state
 * between calls. WriteForm and ReadForm recurse through WriteForms and ReadForms for child forms,
 * and through WriteValue and ReadValue for data values, which call back into the form methods for
 * Form and Collection values and into WriteArray and ReadArray for arrays. Every read method takes
 * the bytes in exactly the order its write method puts them, so a change to one side must be made
 * to the other.
 */
using System;
using System.IO;

namespace Framework.Serialization.Internal {
/// <summary>
/// Writes and reads the bytes of forms and values. A form is its marker, the count of its data
/// values and the values, then the count of its elements and the forms; a count of -1 stands for
/// null. A value is its TypeCoder code and then its content, strings through StringCoder.
/// </summary>
internal static class ValueCoder {
	private const int NullCount = -1;

	internal static void WriteForm(BinaryWriter writer, SerializableForm form) {
		writer.Write((byte)form.marker);
		// The count goes ahead of the values. Null data writes -1 and no values and reads back as
		// null, while an empty array writes 0 and reads back as an empty array.
		writer.Write(form.data?.Length ?? NullCount);
		if (form.data != null) {
			foreach (var value in form.data) {
				WriteValue(writer, value);
			}
		}
		WriteForms(writer, form.elements);
	}

	internal static SerializableForm ReadForm(BinaryReader reader) {
		var marker = (DataMarker)reader.ReadByte();
		var count = reader.ReadInt32();
		object[] data = null;
		if (count != NullCount) {
			// A count below -1 makes this array creation throw OverflowException.
			data = new object[count];
			for (int index = 0; index < count; index++) {
				data[index] = ReadValue(reader);
			}
		}
		// The child forms are read only after every data value, matching the write order: marker,
		// data, elements.
		return new SerializableForm(marker, data, ReadForms(reader));
	}

	private static void WriteForms(BinaryWriter writer, SerializableCollection forms) {
		// As with data, a null collection writes -1 and no forms, which ReadForms returns as null
		// rather than as an empty collection.
		writer.Write(forms?.Count ?? NullCount);
		if (forms != null) {
			foreach (var form in forms) {
				WriteForm(writer, form);
			}
		}
	}

	private static SerializableCollection ReadForms(BinaryReader reader) {
		var count = reader.ReadInt32();
		if (count == NullCount) {
			return null;
		}
		var forms = new SerializableCollection();
		for (int index = 0; index < count; index++) {
			forms.Add(ReadForm(reader));
		}
		return forms;
	}

	/// <summary> TypeCoder matches exact types only, so null, System.Type values and arrays are told apart first. </summary>
	private static DataType.Type CodeOf(object value) {
		if (value == null) {
			return DataType.Type.Void;
		} else if (value is Type) {
			return DataType.Type.SystemType;
		} else if (value is Array) {
			return DataType.Type.Array;
		}
		return value.GetType().GetCode();
	}

	private static void WriteValue(BinaryWriter writer, object value) {
		var code = CodeOf(value);
		// The code byte goes first so that ReadValue can choose its branch before it reads any
		// content.
		writer.Write((byte)code);
		switch (code) {
			case DataType.Type.Void: break;
			case DataType.Type.Boolean: writer.Write((bool)value); break;
			case DataType.Type.Byte: writer.Write((byte)value); break;
			case DataType.Type.Int16: writer.Write((short)value); break;
			case DataType.Type.UInt16: writer.Write((ushort)value); break;
			case DataType.Type.Int32: writer.Write((int)value); break;
			case DataType.Type.UInt32: writer.Write((uint)value); break;
			case DataType.Type.Int64: writer.Write((long)value); break;
			case DataType.Type.UInt64: writer.Write((ulong)value); break;
			case DataType.Type.Float: writer.Write((float)value); break;
			case DataType.Type.Double: writer.Write((double)value); break;
			case DataType.Type.String: WriteString(writer, (string)value); break;
			// ToBinary packs the ticks and the DateTimeKind into one Int64, which FromBinary
			// unpacks on reading.
			case DataType.Type.Time: writer.Write(((DateTime)value).ToBinary()); break;
			case DataType.Type.Marker: writer.Write((byte)(DataMarker)value); break;
			// The type travels as its own one-byte code, which ReadValue turns back into a type
			// through TypeCoder.GetTypeFromCode.
			case DataType.Type.SystemType: writer.Write((byte)((Type)value).GetCode()); break;
			case DataType.Type.Form: WriteForm(writer, (SerializableForm)value); break;
			case DataType.Type.Collection: WriteForms(writer, (SerializableCollection)value); break;
			case DataType.Type.Array: WriteArray(writer, (Array)value); break;
			// Undefined and Object have no case here, so a value with either code throws, after
			// its code byte has already been written.
			default: throw new ArgumentException($"No protocol type for {value.GetType()}");
		}
	}

	private static object ReadValue(BinaryReader reader) {
		var code = (DataType.Type)reader.ReadByte();
		switch (code) {
			case DataType.Type.Void: return null;
			case DataType.Type.Boolean: return reader.ReadBoolean();
			case DataType.Type.Byte: return reader.ReadByte();
			case DataType.Type.Int16: return reader.ReadInt16();
			case DataType.Type.UInt16: return reader.ReadUInt16();
			case DataType.Type.Int32: return reader.ReadInt32();
			case DataType.Type.UInt32: return reader.ReadUInt32();
			case DataType.Type.Int64: return reader.ReadInt64();
			case DataType.Type.UInt64: return reader.ReadUInt64();
			case DataType.Type.Float: return reader.ReadSingle();
			case DataType.Type.Double: return reader.ReadDouble();
			case DataType.Type.String: return ReadString(reader);
			case DataType.Type.Time: return DateTime.FromBinary(reader.ReadInt64());
			case DataType.Type.Marker: return (DataMarker)reader.ReadByte();
			case DataType.Type.SystemType: return TypeCoder.GetTypeFromCode((DataType.Type)reader.ReadByte());
			case DataType.Type.Form: return ReadForm(reader);
			case DataType.Type.Collection: return ReadForms(reader);
			case DataType.Type.Array: return ReadArray(reader);
			// An unknown code byte stops the read, since the length of the content that follows
			// cannot be known.
			default: throw new InvalidDataException($"Unknown type code {code}");
		}
	}

	private static void WriteString(BinaryWriter writer, string value) {
		// A UTF-16 unit takes at most three UTF-8 bytes.
		var buffer = new byte[value.Length * 3];
		// Only the number of bytes that Encode returns is sent. For example, a surrogate pair is
		// two units, so the buffer has six bytes, but only four of them travel.
		var length = StringCoder.Encode(value, buffer);
		// The length is a fixed four-byte Int32, not the 7-bit encoded prefix of
		// BinaryWriter.Write(string).
		writer.Write(length);
		writer.Write(buffer, 0, length);
	}

	private static string ReadString(BinaryReader reader) {
		var length = reader.ReadInt32();
		return StringCoder.Decode(ReadBytes(reader, length), length);
	}

	private static byte[] ReadBytes(BinaryReader reader, int count) {
		// At the end of the stream BinaryReader.ReadBytes returns fewer bytes instead of throwing,
		// so this check turns a short read into EndOfStreamException, as the other reads do.
		var bytes = reader.ReadBytes(count);
		if (bytes.Length != count) {
			throw new EndOfStreamException();
		}
		return bytes;
	}

	/// <summary>
	/// An array is its item code (Byte, String or Object), its length and its items: byte[] as raw
	/// bytes, string[] and every other array item by item as values, read back as object[].
	/// </summary>
	private static void WriteArray(BinaryWriter writer, Array array) {
		// For example, an int[] of 1 and 2 writes Object, the length 2 and then two Int32 values,
		// each with its code, and reads back as an object[] of boxed ints.
		var itemCode = array is byte[] ? DataType.Type.Byte : array is string[] ? DataType.Type.String : DataType.Type.Object;
		writer.Write((byte)itemCode);
		writer.Write(array.Length);
		if (array is byte[] bytes) {
			// Write(byte[]) adds no length prefix of its own; the length was written above.
			writer.Write(bytes);
			return;
		}
		foreach (var item in array) {
			// Each item carries its own code, so null items and nested arrays are written too.
			WriteValue(writer, item);
		}
	}

	private static Array ReadArray(BinaryReader reader) {
		var itemCode = (DataType.Type)reader.ReadByte();
		var length = reader.ReadInt32();
		if (itemCode == DataType.Type.Byte) {
			return ReadBytes(reader, length);
		}
		// String items fill a string[], where a non-string item that is read makes SetValue throw
		// InvalidCastException; null items are allowed.
		var array = itemCode == DataType.Type.String ? (Array)new string[length] : new object[length];
		for (int index = 0; index < length; index++) {
			array.SetValue(ReadValue(reader), index);
		}
		return array;
	}
}
}
