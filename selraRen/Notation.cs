/*
 * Serializes request parameters into bytes, inside a form tagged with the marker if one is given,
 * or as a bare collection otherwise.
 */
using Framework.Serialization;


namespace selraRen
{
	internal static class Notation
	{
		internal static byte[] RequestData(DataMarker? marker, params SerializableForm[] parameters)
		{
			// A marker that is not a request marker throws; null parameters give an empty
			// collection.
			if ((marker != null) && (!marker.Value.IsMarkingRequest()))
				throw new System.ArgumentException($"Request marker is wrong: {marker.Value}");

			var dataCollection = new SerializableCollection();
			if (parameters != null)
			foreach (var one in parameters)
				dataCollection.Add(one);

			return marker != null
				? new SerializableForm(marker.Value) { elements = dataCollection }.Serialize()
				: dataCollection.Serialize();
		}
	}
}
