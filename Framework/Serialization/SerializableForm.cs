namespace Framework.Serialization {
/// <summary>
/// One block of the protocol: its marker, its data values and its child forms; data and elements
/// may be null and travel as null.
/// </summary>
public class SerializableForm {
	/// <summary> The anchor that notation extension methods hang on, as SerializableForm.Make.With...(). </summary>
	public sealed class StaticExtensionAnchor {
		internal StaticExtensionAnchor() { }
	}

	public static readonly StaticExtensionAnchor Make = new StaticExtensionAnchor();

	public DataMarker marker;
	public object[] data;
	public SerializableCollection elements;

	public SerializableForm(DataMarker marker) : this(marker, null, null) { }

	public SerializableForm(DataMarker marker, object[] data) : this(marker, data, null) { }

	public SerializableForm(DataMarker marker, object[] data, SerializableCollection elements) {
		this.marker = marker;
		this.data = data;
		this.elements = elements;
	}

	/// <summary> The bytes of this form, which read back as a collection of this one form. </summary>
	public byte[] Serialize() => new SerializableCollection(this).Serialize();
}
}
