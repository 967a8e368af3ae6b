using System.IO;
using Framework.Serialization.Internal;

namespace Framework.Serialization {
public static class Deserialization {
	/// <summary>
	/// Reads forms up to the end of the bytes; bytes that end inside a form throw
	/// EndOfStreamException rather than read as data.
	/// </summary>
	public static SerializableCollection Deserialize(this byte[] bytes) {
		var stream = new MemoryStream(bytes);
		var reader = new BinaryReader(stream);
		var collection = new SerializableCollection();
		while (stream.Position < stream.Length) {
			collection.Add(ValueCoder.ReadForm(reader));
		}
		return collection;
	}
}
}
