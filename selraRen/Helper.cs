/*
 * Extension helpers over the Framework.Serialization types. They turn byte buffers into form
 * arrays and collections into arrays or lists, make copies by a serialize and deserialize round
 * trip, and check whether an exception is a web call timeout.
 */
using System.Collections.Generic;
using System.Net;
using System.Linq;
using Framework.Serialization;


namespace selraRen
{
	public static class Helper
	{
		/// <summary>
		/// Null input, or a null deserialization result, gives an empty array.
		/// </summary>
		internal static SerializableForm[] ToSerializableForms(this byte[] source)
			=> source
				?.Deserialize()
				?.ToArray()
				?? new SerializableForm[0];

		public static SerializableForm[] ToArray(this SerializableCollection self)
		{
			var array = new SerializableForm[self.Count];
			var index = 0;
			foreach (SerializableForm form in self)
				array[index++] = form;
			return array;
		}

		public static List<SerializableForm> ToList(this SerializableCollection collection)
		{
			var result = new List<SerializableForm>(collection.Count);
			foreach (SerializableForm form in collection)
				result.Add(form);
			return result;
		}

		public static SerializableForm Copy (this SerializableForm original)
			=> Copy(new[] { original })[0];

		public static List<SerializableForm> Copy(this List<SerializableForm> original)
			=> Copy(original.ToArray()).ToList();

		/// <summary>
		/// Each copy is rebuilt from the serialized bytes of the input.
		/// </summary>
		public static SerializableForm[] Copy(this SerializableForm[] original)
			=> new SerializableCollection(original).Serialize().Deserialize().ToArray();

		/// <summary>
		/// A timeout is either a WebException with Timeout status or an HTTP response with status
		/// 408. Without an HTTP response the code falls back to 501, which never counts as a
		/// timeout.
		/// </summary>
		internal static bool IsTimeout(this System.Exception error)
		{
			var exceptionOfTheCall = error as WebException;
			var response = exceptionOfTheCall?.Response;
			var httpResponse = response as HttpWebResponse;
			var errorCode = httpResponse == null ? 501 : (int)httpResponse.StatusCode;
			var errorStatus = (HttpStatusCode)errorCode;
			return ((exceptionOfTheCall != null) && (exceptionOfTheCall.Status == WebExceptionStatus.Timeout)) ||
				(errorStatus == HttpStatusCode.RequestTimeout);
		}
	}
}
