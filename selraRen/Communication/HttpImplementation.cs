/*
 * Sends one queued Request over the session's shared HttpClient and hands the resulting Response
 * to the request's callback. Execute builds the message and sends it under a per-endpoint timeout;
 * createResponse then fills in status, headers and, when expected, deserialized content. Non-200
 * statuses are also raised through the static OnBadResponse event. Timeouts and transport errors
 * give the callback null, and other exceptions propagate to the queue.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace selraRen.Communication
{
  internal static class HttpImplementation
  {
    internal static event Action<Session, HttpStatusCode> OnBadResponse;

    internal static async Task Execute(Session session, Request next)
    {
      var httpRequest = createRequest();

      try
      {
        // The token is the only time limit, because Session sets HttpClient.Timeout to infinite;
        // endpoint.timeout is read as milliseconds.
        using (var tokenSource = new CancellationTokenSource(TimeSpan.FromMilliseconds(next.endpoint.timeout)))
        {
          var start = DateTime.Now;

          // The continuation runs only after a completed send; after a fault or cancellation it is
          // cancelled itself, so awaiting it throws TaskCanceledException into the catch below.
          await session.sharedHttpClient.SendAsync(httpRequest, tokenSource.Token)
                  .ContinueWith(createResponse, TaskContinuationOptions.OnlyOnRanToCompletion);

          var requestTime = DateTime.Now - start;

          Log.Write($"[{session.target.ip}:{session.target.port}] Processed {next.endpoint.address} in {requestTime.TotalMilliseconds}ms");
        }
      }
      catch (Exception ex) when (ex is TaskCanceledException || ex is HttpRequestException)
      {
        Log.Error($"Failed to execute request: {next.endpoint.address} - {ex}");
        next.callback?.Invoke(null);
      }

      //------------------------

      HttpRequestMessage createRequest()
      {
        var httpWebRequest = WebRequest.Create(new Uri(session.target.Address?.ToString() + next.endpoint.address)) as HttpWebRequest;
        httpWebRequest.Method = next.endpoint.method.ToString().ToUpper();

        if (session.ID != Guid.Empty)
          httpWebRequest.Headers.Add(selraRen.Communication.Headers.sessionId, session.ID.ToString());

        HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, httpWebRequest.RequestUri.ToString());
        request.Headers.Add(selraRen.Communication.Headers.sessionId, session.ID.ToString());

        // A null body gives -1 and an empty one gives 0; neither case gets content or a length
        // header.
        var bodySize = next.body?.Length ?? -1;
        if (bodySize > 0)
        {
          request.Headers.Add(HttpRequestHeader.ContentLength.ToString(), bodySize.ToString());
          request.Content = new ByteArrayContent(next.body);
        }

        return request;
      }

      void createResponse(Task<HttpResponseMessage> task)
      {
        Response response = new Response(next.endpoint);
        response.status = task.Result.StatusCode;
        response.headers = task.Result.Headers;

        if (task.Result.IsSuccessStatusCode && next.endpoint.isResponseDataExpected)
        {
          var bytes = task.Result.Content.ReadAsByteArrayAsync().Result;
          response.content = bytes?.ToSerializableForms() ?? new Framework.Serialization.SerializableForm[0];
        }

        // OnBadResponse runs before the callback, so Server listeners react before the waiting
        // caller resumes.
        if (response.status != HttpStatusCode.OK)
          OnBadResponse?.Invoke(session, response.status);

        next.callback?.Invoke(response);
      }
    }
  }
}
