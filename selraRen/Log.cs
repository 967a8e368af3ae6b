/*
 * Turns log calls of five severity levels into OnNewEntry events, which run the subscribers
 * synchronously; without a subscriber nothing is recorded.
 */
using System;


namespace selraRen
{
	public static class Log
	{
		public enum Level
		{
			Debug = 0,
			Normal = 1,
			Important = 2,
			Warning = 3,
			Error = 4
		}

		public static event Action<string, Log.Level> OnNewEntry;

		public static void Spam(string message)
		{
			PropagateLog(message, Log.Level.Debug);
		}

		public static void Write(string message)
		{
			PropagateLog(message, Log.Level.Normal);
		}

		public static void Warn(string message)
		{
			PropagateLog(message, Log.Level.Warning);
		}

		public static void Highlight(string message)
		{
			PropagateLog(message, Log.Level.Important);
		}

		public static void Error(string message, Exception error = null)
		{
			PropagateLog(ErrorMessage(message, error), Log.Level.Error);
		}

		public static void NeeError(Model.NeeError neeError)
		{
			PropagateLog(ExceptionString(neeError.Message, neeError.ExceptionMessage), Log.Level.Error);
		}


		/// <summary>
		/// Without an exception the message passes unchanged. Example: "Save failed" with exception
		/// text "Disk full" becomes "Save failed. ", then CRLF, three spaces and "Error: Disk
		/// full".
		/// </summary>
		internal static string ErrorMessage(string message, Exception error) => error == null
			? message
			: ExceptionString(message, error.Message);

		private static string ExceptionString(string errorMsg, string exceptionMsg)
			=> $"{errorMsg}. \r\n   Error: {exceptionMsg}";

		private static void PropagateLog(string message, Log.Level level)
		{
			OnNewEntry?.Invoke(message, level);
		}
	}
}
