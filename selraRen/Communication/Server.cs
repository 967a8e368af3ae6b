/*
 * Client-side handle for one remote device at an IP and port. Connecting takes two calls in order.
 * EstablishConnection opens a new Session with a Connect request and reads the nonce, salt and
 * version. AuthorizeConnection then sends credentials on that session and sets its ID, which makes
 * it connected. Every request method goes through Perform, which sends on the current Session,
 * retries on 503 and unwraps the first response form. Session failures, seen in Perform or through
 * HttpImplementation.OnBadResponse, end in Disconnect, which kills the session and raises
 * OnConnectionChange.
 */
using Framework.Serialization;
using selraRen.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using static selraRen.Model.NotationOfHandshake;

namespace selraRen.Communication
{
  public class Server
  {
    /// <summary>
    /// Perform makes at most _maxRetryCount + 1 = 4 attempts; the delay is in milliseconds and also
    /// scales Retry-After seconds.
    /// </summary>
    private const int _maxRetryCount = 3;
    private const int _defaultRetryDelay = 1000;

    public readonly string ip;
    public readonly int port;
    private Session connection;
    public event Action<Server> OnConnectionChange;

    public Uri Address => new Uri($"http://{ip}:{port}/");

    public bool IsConnected => connection?.IsConnected ?? false;

    public Server(string atIP, int atPort)
    {
      ip = atIP;
      port = atPort;
      // OnBadResponse is static and fires for every session in the process; ProcessConnectionError
      // drops those that aren't this server's current session.
      HttpImplementation.OnBadResponse += this.ProcessConnectionError;
    }

    internal async Task<bool> EstablishConnection(RemoteDevice.ConnectionDetails details, SerializableForm identificationData)
    {
      Log.Write($"Connecting to device: {ip} at port {port}.");

      var newSession = new Session(this);
      // Session.Execute lets the Connect request through even though the new session has no ID
      // yet.
      var response = await newSession.Execute(Endpoint.Connect, identificationData);
      AppendErrors(response, details.errors);

      // Parameters are read only from a 200 reply with exactly one content form; otherwise details
      // keeps whatever nonce and salt it already held.
      if (IsConnectionSuccessful(response))
        response.content.ExtractConnectionParams(out details.nonce, out details.salt, out details.veltenoVersion);

      // Success needs a nonce other than Guid.Empty and a salt other than string.Empty; a failed
      // session is killed so its queue thread stops.
      var result = details.nonce != Guid.Empty && details.salt != string.Empty;

      if (result)
        connection = newSession;
      else
        newSession.Kill();

      return result;
    }

    private bool IsConnectionSuccessful(Response response)
    {
      return response != null && response.IsValid
        && response.content != null && response.content.Length == 1;
    }

    internal async Task<bool> AuthorizeConnection(RemoteDevice.ConnectionDetails details, SerializableForm authorizationData)
    {
      Log.Write("Authorizing connection with: " + ip + ".");

      // Needs a prior successful EstablishConnection, because connection is used here without a
      // null check.
      var response = await connection.Execute(Endpoint.Authorize, authorizationData);
      // A 401 or a lost request kills the session; connection still points to it, but with an
      // empty ID, so IsConnected is false.
      if (response == null || response.status == System.Net.HttpStatusCode.Unauthorized)
      {
        connection?.Kill(); return false;
      }

      AppendErrors(response, details.errors);

      // The returned id must be a Guid string; otherwise Guid.Parse throws FormatException, which
      // leaves this method.
      var responseParsed = response.content.ExtractAuthorizationResponse(
        out string id,
        out details.supportedEndpoints,
        out details.schemaChecksum);

      if (!responseParsed)
      {
        connection?.Kill(); return false;
      }

      connection.SetId(Guid.Parse(id));
      if (connection.ID == Guid.Empty)
      {
        connection?.Kill(); return false;
      }

      OnConnectionChange?.Invoke(this);

      return true;
    }

    private static void AppendErrors(Response fromResponse, List<SerializableForm> report)
    {
      var errors = fromResponse?.Errors().ToArray() ?? new SerializableForm[0];
      if (errors.Count() > 0)
        report.AddRange(errors);
    }

    private string[] Endpoints(SerializableCollection fromData)
    {
      // With no endpoint data the legacy list is used; otherwise the first data item of each node,
      // as a string, names one endpoint.
      if (fromData == null || fromData.Count == 0)
        return Endpoint.LegacyEndpoints;

      var endpoints = new string[fromData.Count];

      var nodes = fromData.ToArray();
      for (int i = 0; i < fromData.Count; i++)
        endpoints[i] = nodes[i].data[0].ToString();

      return endpoints;
    }

    /// <summary>
    /// Passing null gives Perform a null parameters array, so the request goes out with no body;
    /// each wrapper returns Perform's list, or null on failure.
    /// </summary>
    public async Task<List<SerializableForm>> Logs() => await Perform(Endpoint.Logs, null);

    public async Task<List<SerializableForm>> Schema() => await Perform(Endpoint.Schema, null);

    public async Task<List<SerializableForm>> Tree() => await Perform(Endpoint.Tree, null);

    public async Task<List<SerializableForm>> Subscribe(SerializableForm subscriptions) => await Perform(Endpoint.Subscribe, subscriptions);

    public async Task<List<SerializableForm>> Poll() => await Perform(Endpoint.Poll, null);

    public async Task<List<SerializableForm>> Unsubscribe(SerializableForm subscriptions) => await Perform(Endpoint.Unsubscribe, subscriptions);

    public async Task<List<SerializableForm>> Invoke(SerializableForm actionsData) => await Perform(Endpoint.Invoke, actionsData);

    public async Task<List<SerializableForm>> Add(params SerializableForm[] newComponentsData) => await Perform(Endpoint.Add, newComponentsData);

    public async Task<List<SerializableForm>> AddPtfLog(params SerializableForm[] logData) => await Perform(Endpoint.AddPtfLog, logData);

    public async Task<List<SerializableForm>> Link(params SerializableForm[] linksData) => await Perform(Endpoint.Link, linksData);

    public async Task<List<SerializableForm>> Remove(SerializableForm identifiersData) => await Perform(Endpoint.Remove, identifiersData);

    public async Task<List<SerializableForm>> Rename(params SerializableForm[] parameters) => await Perform(Endpoint.Rename, parameters);

    public async Task<List<SerializableForm>> Reorder(SerializableForm newOrderData) => await Perform(Endpoint.Reorder, newOrderData);

    public async Task<List<SerializableForm>> Move(SerializableForm moveData) => await Perform(Endpoint.Move, moveData);

    public async Task<List<SerializableForm>> Unlink(params SerializableForm[] linksData) => await Perform(Endpoint.Unlink, linksData);

    public async Task<List<SerializableForm>> Write(params SerializableForm[] slotsData) => await Perform(Endpoint.Write, slotsData);

    public async Task<List<SerializableForm>> AddExtension(params SerializableForm[] extensionData) => await Perform(Endpoint.Extend, extensionData);

    public async Task<List<SerializableForm>> RemoveExtension(params SerializableForm[] extensionData) => await Perform(Endpoint.Shrink, extensionData);

    public async Task<List<SerializableForm>> Transform(params SerializableForm[] newExtensionsOrder) => await Perform(Endpoint.Transform, newExtensionsOrder);

    public async Task<List<SerializableForm>> Libraries() => await Perform(Endpoint.Libraries, null);

    public async Task<List<SerializableForm>> UpdateAttributes(params SerializableForm[] attrData) => await Perform(Endpoint.UpdateAttr, attrData);

    public async Task<List<SerializableForm>> FileDelete(SerializableForm pathData) => await Perform(Endpoint.FileDelete, pathData);

    public async Task<List<SerializableForm>> FileGet(SerializableForm pathData) => await Perform(Endpoint.FileGet, pathData);

    public async Task<List<SerializableForm>> FilePut(SerializableForm fileData) => await Perform(Endpoint.FilePut, fileData);

    public async Task<List<SerializableForm>> Folder(params SerializableForm[] pathsData) => await Perform(Endpoint.Folder, pathsData);

    public async Task<List<SerializableForm>> FolderDelete(params SerializableForm[] pathsData) => await Perform(Endpoint.FolderDelete, pathsData);

    //--------------------------------

    internal async Task<List<SerializableForm>> Tag(params SerializableForm[] setsOfNewTags) => await Perform(Endpoint.Tag, setsOfNewTags);

    internal async Task<List<SerializableForm>> Untag(params SerializableForm[] setsOfRemovedTags) => await Perform(Endpoint.Untag, setsOfRemovedTags);

    internal async Task<List<SerializableForm>> Schedule(params SerializableForm[] schedulesForms) => await Perform(Endpoint.Schedule, schedulesForms);

    internal async Task<List<SerializableForm>> Labels(params SerializableForm[] labelsForm) => await Perform(Endpoint.Labels, labelsForm);

    internal async Task<List<SerializableForm>> GetTrend(params SerializableForm[] trend) => await Perform(Endpoint.GetTrend, trend);

    internal async Task<List<SerializableForm>> ClearTrend(params SerializableForm[] trend) => await Perform(Endpoint.ClearTrend, trend);

    //--------------------------------

    private async Task<List<SerializableForm>> Perform(Endpoint target, params SerializableForm[] parameters)
    {
      // Returns null without sending when there is no authorized session.
      if (!IsConnected)
      {
        Log.Error("Can't perform request. Not connected.");
        return null;
      }

      try
      {
        var retry = 0;

        // retry runs from 1 to 4 before each attempt, so there are up to four sends; after four
        // 503 replies the loop ends and returns null without disconnecting.
        while (retry <= _maxRetryCount)
        {
          ++retry;

          var response = await connection.Execute(target, parameters);

          // Null means a timeout, a transport error, a killed queue, or a refusal by
          // Session.Execute because the session isn't connected.
          if (response is null)
          {
            Log.Error($"Null answer for {target}. Connection timed out.");

            Disconnect();
            return null;
          }

          if (response.status == System.Net.HttpStatusCode.ServiceUnavailable)
          {
            // Retry-After is read as whole seconds, so "2" waits 2 * 1000 = 2000 ms; a missing or
            // non-integer value waits 1000 ms. The wait blocks the thread.
            if (response.headers.TryGetValues("Retry-After", out var retryValues) && retryValues.Count() > 0 && int.TryParse(retryValues.First(), out var retrySecondsHint))
              Task.Delay(retrySecondsHint * _defaultRetryDelay).Wait();
            else
              Task.Delay(_defaultRetryDelay).Wait();

            continue;
          }

          // Any other non-200 status drops the connection, including the 417 the queue reports for
          // handler failures. For 401 and timeout statuses OnBadResponse has already disconnected
          // the current session, so this call only logs.
          if (!response.IsValid)
          {
            Log.Error($"Invalid answer for {target}");

            Disconnect();
            return null;
          }

          // Only the first content form is used; its elements, filtered by the endpoint's
          // responseFilter when one is set, become the result, or an empty list when absent.
          var bodyCollection = response.content?.FirstOrDefault()?.elements;

          if (target.responseFilter != null)
            bodyCollection = bodyCollection?.Filter(target.responseFilter);

          return bodyCollection?.ToList() ?? new List<SerializableForm>();
        }

        return null;
      }
      catch (Exception e)
      {
        // Exceptions from sending, waiting or unwrapping are logged and turned into null, like
        // other failures.
        Log.Error($"Failed to parse response for: {target}", e);
        return null;
      }
    }

    public void Disconnect()
    {
      // A repeated call finds connection null and only logs.
      if (connection == null)
      {
        Log.Write("Unnecessary call for disconnect with already disconnected velteno server.");
        return;
      }

      // Kill stops the queue thread and disposes the HttpClient; listeners of OnConnectionChange
      // then see IsConnected as false.
      connection.Kill();
      connection = null;

      OnConnectionChange?.Invoke(this);
    }

    private void ProcessConnectionError(Session problematicSession, System.Net.HttpStatusCode responseStatus)
    {
      // Reports from sessions other than the current one, such as an earlier killed session, are
      // ignored.
      if (problematicSession != connection)
        return; //ignore error on closed connection

      switch (responseStatus)
      {
        // Only 401 and the two timeout statuses disconnect; other statuses, such as a 503 before a
        // retry, are only logged.
        case System.Net.HttpStatusCode.Unauthorized:
          Log.Error($"Unauthorized request.");
          Disconnect(); break;

        case System.Net.HttpStatusCode.RequestTimeout:
        case System.Net.HttpStatusCode.GatewayTimeout:
          Log.Error("Connection timed out.");
          Disconnect(); break;

        default:
          var body = responseStatus == System.Net.HttpStatusCode.OK ? "no body" : $"wrong response status {responseStatus}";
          Log.Error($"Bad response: {body}"); break;
      }
    }

    public override string ToString() => $"{ip}:{port}";
  }
}
