using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Framework.Serialization.Internal;

namespace Framework.Serialization {
/// <summary> The forms of a form, in order. </summary>
public class SerializableCollection : IEnumerable<SerializableForm> {
	private readonly List<SerializableForm> forms;

	public SerializableCollection() {
		forms = new List<SerializableForm>();
	}

	public SerializableCollection(params SerializableForm[] forms) {
		this.forms = new List<SerializableForm>(forms);
	}

	public int Count => forms.Count;

	public void Add(SerializableForm form) {
		forms.Add(form);
	}

	/// <summary> A new collection of the forms whose marker is listed, in their order. </summary>
	public SerializableCollection Filter(params DataMarker[] markers) {
		return new SerializableCollection(forms.Where(form => markers.Contains(form.marker)).ToArray());
	}

	/// <summary> The forms one after another, so that the bytes of one form read back as a collection of it. </summary>
	public byte[] Serialize() {
		var stream = new MemoryStream();
		var writer = new BinaryWriter(stream);
		foreach (var form in forms) {
			ValueCoder.WriteForm(writer, form);
		}
		return stream.ToArray();
	}

	public IEnumerator<SerializableForm> GetEnumerator() => forms.GetEnumerator();

	IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
}
