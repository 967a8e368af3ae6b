using System;
using System.Reflection;
using System.Text;

namespace Framework.Serialization.Internal {
/// <summary>
/// Manipulates ASCII-level strings of characters into byte arrays for transmission
/// scenarios.
/// </summary>
internal static class StringCoder {
	/// <summary> Does the actual encoding of the string (called for the TargetFramework specific string) </summary>
	private delegate int Encoder(string stringToSerialize, byte[] buffer);

	/// <summary> Does the actual decoding of the byte-encoded string back to a string (called for the TargetFramework specific string) </summary>
	private delegate string Decoder(byte[] stringData, int howLong);

	/// <summary>
	/// Set only after both delegates are assigned; there is no lock, so concurrent first calls may
	/// each run the setup, which just assigns the same kind of delegates twice.
	/// </summary>
	private static bool isInitialized = false;

	private static Encoder encodingImplementation;
	private static Decoder decodingImplementation;

	/// <summary> Sets up renderer and de-renderer methods </summary>
	private static void EnsureInitialization() {
		if (isInitialized) {
			return;
		}

		// The assembly that defines Array is the core library of whichever runtime is loaded, so
		// its full name tells which platform the code runs on.
		Assembly coreLibrary = Assembly.GetAssembly(typeof(Array));
		string[] fullNameParts = coreLibrary.FullName.Split(new char[] { ',' });
		// A full assembly name splits on commas into name, version, culture and key token, so more
		// than two parts means the name carries a version.
		bool isCoreFramework = fullNameParts.Length > 2;
		bool isDotNetCoreFramework = false;
		if (isCoreFramework) {
			// Takes the text after '=' in the version part, which begins with a space, so [1] is
			// the first digit; the test is whether that digit's character code is at least '.'.
			isDotNetCoreFramework = fullNameParts[1].Split(new char[] { '=' })[1][1] >= '.';    // NOTE: Yes, "[1][1]" is correct here, because index 0 takes the "3" out of "3.0.0.0"
		}

		if (isDotNetCoreFramework) {            // .NET Core method
			// Resolved by name through reflection so the same binary does not bind to UTF8Encoding
			// members at compile time on either runtime.
			Type utf8EncoderType = coreLibrary.GetType("System.Text.UTF8Encoding");
			object coderInstance = utf8EncoderType.GetConstructor(new Type[] { }).Invoke(new object[] { });

			MethodInfo encodeMethod = utf8EncoderType.GetMethod(
				"GetBytes",
				new Type[] { typeof(string), typeof(int), typeof(int), typeof(byte[]), typeof(int) })
			;

			encodingImplementation = delegate (string textToEncode, byte[] targetBuffer) {
				if (textToEncode == null) {
					// Both branches reject null text; here the check is explicit because a null
					// passed through Invoke would surface wrapped in a reflection exception.
					throw new ArgumentNullException("textToEncode was null");
				}

				// Writes from buffer index 0 and returns the byte count; the buffer must be large
				// enough for the whole UTF-8 form, which can exceed the character count.
				return (int)encodeMethod.Invoke(
					coderInstance,
					new object[] { textToEncode, 0, textToEncode.Length, targetBuffer, 0 }
				);
			};

			MethodInfo decodeMethod = utf8EncoderType.GetMethod(
				"GetString",
				new Type[] { typeof(byte[]), typeof(int), typeof(int) })
			;

			decodingImplementation = delegate (byte[] sourceData, int length) {
				if (sourceData == null) {
					throw new ArgumentNullException("sourceData was null");
				}

				// Decodes only the first length bytes from index 0, so trailing buffer space is
				// ignored.
				return decodeMethod.Invoke(
					coderInstance,
					new object[] { sourceData, 0, length }
				) as string;
			};

		} else {							// .NET Framework method
			encodingImplementation = delegate (string textToEncode, byte[] targetBuffer) {
				return Encoding.UTF8.GetBytes(textToEncode, 0, textToEncode.Length, targetBuffer, 0);
			};

			decodingImplementation = delegate (byte[] sourceData, int length) {
				return Encoding.UTF8.GetString(sourceData, 0, length);
			};
		}

		isInitialized = true;
	}

	/// <summary>
	/// Encodes a string of ASCII characters into the TextTarget buffer.
	/// </summary>
	/// <param name="stringToEncode">Text from which encoded string is obtained.</param>
	/// <param name="targetBuffer">Buffer in which to place encoded string.</param>
	/// <returns>Number of bytes in encoded string stored in TextTarget.</returns>
	internal static int Encode(string stringToEncode, byte[] targetBuffer) {
		EnsureInitialization();
		return encodingImplementation(stringToEncode, targetBuffer);
	}

	/// <summary>
	/// Decodes a string of ASCII characters located in the given TextTarget buffer.
	/// </summary>
	/// <param name="encodedString">Byte array containing ASCII-encoded string.</param>
	/// <param name="howLong">Number of bytes from which string is decoded.</param>
	/// <returns>String built from TextTarget buffer.</returns>
	internal static string Decode(byte[] encodedString, int howLong) {
		EnsureInitialization();
		return decodingImplementation(encodedString, howLong);
	}
}
}
