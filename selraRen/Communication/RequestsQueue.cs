/*
 * Runs one session's requests in order. Append packs an endpoint and its parameters into a Request
 * on a concurrent queue. A dedicated background thread dequeues them first in, first out, and
 * waits for each handler call before taking the next. Kill refuses new appends and ends the loop.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Framework.Serialization;

namespace selraRen.Communication
{
  internal delegate Task RequestExecutionImplementation(Request next);
  internal class RequestsQueue
  {
    private ConcurrentQueue<Request> pending;
    private readonly RequestExecutionImplementation requestHandling;
    private bool terminated;

    internal int Count => pending.Count;

    internal void Kill() { terminated = true; }

    internal bool Append(Endpoint request, Action<Response> callback, params SerializableForm[] parameters)
    {
      if (terminated)
        return false;

      pending.Enqueue(new Request()
      {
        endpoint = request,
        callback = callback,
        body = (parameters != null) ? Notation.RequestData(request.marker, parameters) : null
      });

      return true;
    }

    internal RequestsQueue(RequestExecutionImplementation implementation)
    {
      pending = new ConcurrentQueue<Request>();
      requestHandling = implementation;

      new Thread(CommunicationLoop) { Name = "communication" }.Start();
    }

    private void CommunicationLoop()
    {
      while (!terminated)
      {
        // Polls every 25 ms while idle instead of waiting on a signal.
        if (pending.Count == 0)
        {
          Thread.Sleep(25);
          continue;
        }

        Request next = null;

        try
        {
          pending.TryDequeue(out next);
          requestHandling(next).Wait();
        }
        catch (Exception e)
        {
          var message = e.IsTimeout() ? $"Timed out: {next?.endpoint}" : $"Failed to execute {next?.endpoint}:  {e}";
          Log.Error(message);

          if (next != null)
            next.callback?.Invoke(Response.Failed(next.endpoint, System.Net.HttpStatusCode.ExpectationFailed));
        }
      }

      // After Kill, leftover requests get a null answer so their waiters don't hang.
      if (pending.Any())
        while (pending.TryDequeue(out var request))
          request.callback?.Invoke(null);
    }
  }
}
