/*
 * One connection to a Server, owning an HttpClient and a RequestsQueue whose thread runs requests
 * one at a time. Execute queues a request and blocks the caller until the queue thread answers.
 * The ID set after authorization decides IsConnected, and Kill stops the queue, disposes the
 * client and clears the ID.
 */
using Framework.Serialization;
using System;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace selraRen.Communication
{
  public class Session
  {
    internal readonly Server target;
    internal readonly HttpClient sharedHttpClient;
    private RequestsQueue pending;

    public bool IsConnected { get; private set; }
    public bool IsDisposed { get; private set; }
    public Guid ID { get; private set; } = Guid.Empty;

    internal int PendingRequests => pending.Count;

    internal void SetId(Guid newValue)
    {
      ID = newValue;
      IsConnected = newValue != Guid.Empty;
    }

    private Session() { }

    internal Session(Server withDevice)
    {
      target = withDevice;

      // These ServicePointManager settings are process-wide, so each new Session sets them for all
      // connections.
      System.Net.ServicePointManager.UseNagleAlgorithm = true;
      System.Net.ServicePointManager.Expect100Continue = false;

      sharedHttpClient = new HttpClient();
      sharedHttpClient.Timeout = System.Threading.Timeout.InfiniteTimeSpan;
      pending = new RequestsQueue(this.HttpProcessing);
    }

    private async Task HttpProcessing(Request next)
    {
      await HttpImplementation.Execute(this, next);
    }

    internal void Kill()
    {
      pending.Kill();

      sharedHttpClient.Dispose();
      // Clearing the ID clears IsConnected too.
      SetId(Guid.Empty);

      IsDisposed = true;
    }

    internal async Task<Response> Execute(Endpoint endpoint, params SerializableForm[] data)
    {
      // Connect and authorization requests have to pass before any ID exists; every other endpoint
      // needs IsConnected.
      if (!IsConnected && !(endpoint.marker == DataMarker.ConnectRequest || endpoint.marker == DataMarker.AuthorizationRequest))
      {
        Log.Error($"Can't execute {endpoint} when not connected.");
        return null;
      }

      Response answer = null;
      var completionEvent = new ManualResetEvent(initialState: false);
      // Execute has no await, so the calling thread waits here and the returned task is already
      // complete; if the queue was killed, Append returns false and the answer stays null.
      if (pending.Append(endpoint, withAnswer =>
          {
            answer = withAnswer;
            completionEvent.Set();
          }, data))
      {
        completionEvent.WaitOne();
      }

      SerializableCollection response = answer?.content?.FirstOrDefault()?.elements;
      Debug.SendLog?.Invoke(endpoint, data, response);

      return answer;
    }
  }
}
