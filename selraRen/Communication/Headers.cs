/*
 * Header name constants, plus a shared empty HttpHeaders instance for responses built without any
 * HTTP headers.
 */
namespace selraRen.Communication
{
  internal class Headers
  {
    internal const string sessionId = "Session-Id";
    internal const string bodySize = "";

    internal static readonly System.Net.Http.Headers.HttpHeaders Empty = new EmptyHeaders();
    private class EmptyHeaders : System.Net.Http.Headers.HttpHeaders { internal EmptyHeaders() { } }
  }
}
