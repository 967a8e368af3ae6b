namespace Framework.Serialization {
public static class DataMarkerExtensions {
	/// <summary>
	/// True for a marker that opens a request: the Requests region but Response, which is a
	/// return, and the common structures; false for schemas, data, CustomUserData and DefaultValue.
	/// </summary>
	public static bool IsMarkingRequest(this DataMarker marker) {
		return (marker > DataMarker.Response && marker < DataMarker.ServiceSchema) ||
			(marker >= DataMarker.PersistentObject && marker < DataMarker.CustomUserData);
	}
}
}
