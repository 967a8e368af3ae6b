/*
 * Result of one request: HTTP status, headers, deserialized content forms and the endpoint it
 * answers. The OK and Failed factories build responses with Headers.Empty instead of real HTTP
 * headers.
 */
using Framework.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http.Headers;

namespace selraRen.Communication
{
  internal class Response
  {
    internal HttpStatusCode status;
    internal SerializableForm[] content;
    internal HttpHeaders headers;

    internal Endpoint endpoint;
    internal Response(Endpoint forRequest) { endpoint = forRequest; }

    internal Response(Endpoint request, HttpStatusCode code, byte[] data)
    {
      status = code;
      content = data != null ? data.ToSerializableForms() : null;
      headers = Headers.Empty;
      endpoint = request;
    }

    /// <summary>
    /// Only 200 counts as valid; Server.Perform disconnects on any other status except 503.
    /// </summary>
    internal bool IsValid => status == HttpStatusCode.OK;

    internal IEnumerable<SerializableForm> Errors()
    {
      // Null content yields an empty sequence, not null.
      return content?.Where(element => element.marker == DataMarker.ErrorData)
                    ?? new SerializableForm[0];
    }

    internal static Response OK(Endpoint request, byte[] data) => new Response(request, HttpStatusCode.OK, data);

    internal static Response Failed(Endpoint request, HttpStatusCode status) => new Response(request, status, null);
  }
}
