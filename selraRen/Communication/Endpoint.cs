/*
 * Defines a fixed catalog of device calls as static instances, each built through one private
 * constructor that pairs an HTTP verb, a request marker, a path, a timeout and an optional
 * response filter. The constructor puts the shared base in front of every path, and ToString
 * strips it again, which is how LegacyEndpoints gets its short names. Session.Execute reads marker
 * to decide what may be sent before authorization. HttpImplementation reads address, timeout and
 * isResponseDataExpected, and Server.Perform applies responseFilter to the first returned form.
 * Static initializers run in textual order, so LegacyEndpoints is built only after the instances
 * it reads.
 */
using System;
using System.Collections.Generic;
using Framework.Serialization;

namespace selraRen.Communication
{
  /// <summary>
  /// Describes one device call: its address under velteNo/, the request marker, the timeout in ms,
  /// and which response element types are kept.
  /// </summary>
  public class Endpoint
  {
    /// <summary>
    /// Every catalog entry uses Post; HttpImplementation turns the name into upper case, so Post
    /// becomes POST, when it builds the request.
    /// </summary>
    public enum Method
    {
      Get, Post, Put, Patch, Delete
    }

    /// <summary>
    /// Holds the full path with the base, such as "velteNo/FB/Add", which HttpImplementation
    /// appends to the server's Address to form the request URI.
    /// </summary>
    public readonly string address;
    public readonly Method method;
    /// <summary>
    /// Markers are not unique across entries, since two entries share one, so the marker cannot
    /// identify an endpoint; Session.Execute compares it with ConnectRequest and
    /// AuthorizationRequest to allow those calls before authorization.
    /// </summary>
    public readonly DataMarker? marker;

    /// <summary>
    /// Milliseconds for a CancellationTokenSource in HttpImplementation; on expiry the callback
    /// gets null, and Server.Perform then drops the connection instead of retrying.
    /// </summary>
    internal readonly int timeout;
    /// <summary>
    /// Null means Server.Perform returns the first form's elements unfiltered. Entries built with
    /// positional arguments pass an empty params array and so get null. GetTrend ends up with
    /// [TrendData, TrendSamples, ErrorData].
    /// </summary>
    internal readonly DataMarker[] responseFilter;
    /// <summary>
    /// The constructor always overwrites this initializer. When false, HttpImplementation skips
    /// reading the body, so a successful reply reaches Server.Perform with null content and yields
    /// an empty list.
    /// </summary>
    internal readonly bool isResponseDataExpected = true;

    /// <summary>
    /// Remove is sent with the Unlink marker.
    /// </summary>
    public static readonly Endpoint
      Authorize = new Endpoint(Method.Post, DataMarker.AuthorizationRequest, "Authorize", Timeout.Long),
      Connect = new Endpoint(Method.Post, DataMarker.ConnectRequest, "Connect"),

      Logs = new Endpoint(Method.Post, DataMarker.GetLogRequest, "Logs"),
      Poll = new Endpoint(Method.Post, DataMarker.PollRequest, "Poll"),

      Schema = new Endpoint(Method.Post, DataMarker.DeviceSchemaRequest, "Schema"),
      Subscribe = new Endpoint(Method.Post, DataMarker.SubscribeRequest, "Subscribe"),
      Unsubscribe = new Endpoint(Method.Post, DataMarker.UnsubscribeRequest, "Unsubscribe"),

      Invoke = new Endpoint(Method.Post, DataMarker.InvokeRequest, "Invoke"),

      Add = new Endpoint(Method.Post, DataMarker.AddRequest, "FB/Add", Timeout.Medium),
      AddPtfLog = new Endpoint(Method.Post, DataMarker.LogRequest, "PTFLog/Add", Timeout.Medium),
      Link = new Endpoint(Method.Post, DataMarker.LinkRequest, "FB/Link"),
      Remove = new Endpoint(Method.Post, DataMarker.Unlink, "FB/Remove"),
      Rename = new Endpoint(Method.Post, DataMarker.RenameRequest, "FB/Rename"),
      Reorder = new Endpoint(Method.Post, DataMarker.ReorderRequest, "FB/Reorder"),
      Move = new Endpoint(Method.Post, DataMarker.MoveRequest, "FB/Move"),
      Tree = new Endpoint(Method.Post, DataMarker.TreeRequest, "FB/Tree"),

      Unlink = new Endpoint(Method.Post, DataMarker.Unlink, "Links/Remove", Timeout.Medium),
      Write = new Endpoint(Method.Post, DataMarker.WriteRequest, "Slots/Write"),

      Extend = new Endpoint(Method.Post, DataMarker.AddExtensionRequest, "Extension/Add"),
      Shrink = new Endpoint(Method.Post, DataMarker.DeleteExtensionRequest, "Extension/Remove"),

      Libraries = new Endpoint(Method.Post, DataMarker.DeviceLibrariesRequest, "Libraries"),

      FileDelete  = new Endpoint(theMethod: Method.Post, withMarker: DataMarker.DeleteFileRequest, withId: "File/Delete", timeoutMilliseconds: Timeout.Default, isResponseBodyExpected: true, acceptedResponseData: DataMarker.ErrorData),
      FileGet     = new Endpoint(theMethod: Method.Post, withMarker: DataMarker.GetFileRequest, withId: "File/Get", timeoutMilliseconds: Timeout.Default, isResponseBodyExpected: true, acceptedResponseData: DataMarker.FileData),
      FilePut     = new Endpoint(theMethod: Method.Post, withMarker: DataMarker.PutFileRequest, withId: "File/Put", timeoutMilliseconds: Timeout.Default, isResponseBodyExpected: false, acceptedResponseData: DataMarker.ErrorData),
      Folder      = new Endpoint(theMethod: Method.Post, withMarker: DataMarker.GetFolderRequest, withId: "Folder/Folder", timeoutMilliseconds: Timeout.Medium, isResponseBodyExpected: true, acceptedResponseData: DataMarker.FolderItem),
      FolderDelete = new Endpoint(theMethod: Method.Post, withMarker: DataMarker.DeleteFolderRequest, withId: "Folder/Delete", timeoutMilliseconds: Timeout.Default, isResponseBodyExpected: false, acceptedResponseData: DataMarker.ErrorData),

      UpdateAttr  = new Endpoint(theMethod: Method.Post, withMarker: DataMarker.UpdateAttributesRequest, withId: "Device/" + DataMarker.UpdateAttributesRequest, timeoutMilliseconds: Timeout.Default, isResponseBodyExpected: false, acceptedResponseData: DataMarker.ErrorData),
      //--------------------------

      Tag = new Endpoint(theMethod : Method.Post, withMarker: DataMarker.Tag, withId: "Device/" + DataMarker.Tag, timeoutMilliseconds: Timeout.Default, isResponseBodyExpected: true, acceptedResponseData: DataMarker.ErrorData),
      Untag = new Endpoint(theMethod : Method.Post, withMarker: DataMarker.Untag, withId: "Device/" + DataMarker.Untag, timeoutMilliseconds: Timeout.Default, isResponseBodyExpected: false, acceptedResponseData: DataMarker.ErrorData),
      Schedule = new Endpoint(theMethod : Method.Post, withMarker: DataMarker.Schedule, withId: "Device/" + DataMarker.Schedule, timeoutMilliseconds: Timeout.Medium, isResponseBodyExpected: true, acceptedResponseData: DataMarker.ErrorData),
      Labels = new Endpoint(theMethod : Method.Post, withMarker: DataMarker.DynamicChoice, withId: "Device/" + DataMarker.DynamicChoice, timeoutMilliseconds: Timeout.Medium, isResponseBodyExpected: true, acceptedResponseData: DataMarker.ErrorData),
      GetTrend = new Endpoint(theMethod : Method.Post, withMarker: DataMarker.TrendData, withId: "Device/" + DataMarker.TrendData, timeoutMilliseconds: Timeout.Medium, isResponseBodyExpected: true, acceptedResponseData: new[] { DataMarker.TrendData, DataMarker.TrendSamples }),
      ClearTrend = new Endpoint(theMethod : Method.Post, withMarker: DataMarker.TrendClearData, withId: "Device/" + DataMarker.TrendClearData, timeoutMilliseconds: Timeout.Medium, isResponseBodyExpected: false, acceptedResponseData: DataMarker.ErrorData),

      Transform = new Endpoint(Method.Post, DataMarker.ReorderExtensionRequest, "Extension/Transform");

    /// <summary>
    /// Used when the device reports no endpoint list.
    /// </summary>
    public readonly static string[] LegacyEndpoints = new string[]
    {
      Authorize.ToString(),        Connect.ToString(),       Logs.ToString(),         Poll.ToString(),
      Schema.ToString(),           Subscribe.ToString(),     Unsubscribe.ToString(),  Invoke.ToString(),
      Add.ToString(),              Link.ToString(),          Remove.ToString(),       Rename.ToString(),
      Reorder.ToString(),          Move.ToString(),          Tree.ToString(),         Unlink.ToString(),
      Write.ToString(),            Extend.ToString(),        Shrink.ToString(),       FilePut.ToString(),
      Folder.ToString(),           FolderDelete.ToString(),  UpdateAttr.ToString()
    };

    /// <summary>
    /// As a const it is fixed at compile time, so the static instances can use it even though it is
    /// declared after them; ToString strips exactly its length from each address.
    /// </summary>
    internal const string VelteNoAddressBase = "velteNo/";

    private Endpoint() { }
    /// <summary>
    /// The "Device/" entries build their path segment from the marker's string conversion, so
    /// changing that conversion changes their addresses.
    /// </summary>
    private Endpoint(Method theMethod, DataMarker? withMarker, string withId, int timeoutMilliseconds = Timeout.Default, bool isResponseBodyExpected = true, params DataMarker[] acceptedResponseData)
    {
      marker = withMarker;
      // Address is a local function declared at the end of the constructor; C# allows calling it
      // before its declaration.
      address = Address(withId);
      timeout = timeoutMilliseconds;
      method = theMethod;
      isResponseDataExpected = isResponseBodyExpected;

      //добавя се DataMarker.EXCEPTION винаги в списъка за избор - стойността в datamarker.exception трябва да се обработи като грешка, независимо от очаквания тип!!!
      if (acceptedResponseData != null && acceptedResponseData.Length > 0)
      {
        // ErrorData is always appended, so error forms survive filtering whatever the endpoint
        // expects. With no accepted types the filter stays null and nothing is filtered.
        var responseFilterList = new List<DataMarker>(acceptedResponseData);
        // An endpoint that already lists ErrorData gets it twice: FileDelete ends up with
        // [ErrorData, ErrorData].
        responseFilterList.Add(DataMarker.ErrorData);

        // The filter is a new array built from the list, so the caller's params array is not what
        // gets stored.
        this.responseFilter = responseFilterList.ToArray();
      }
      else
        this.responseFilter = null;

      // Turns "Slots/Write" into "velteNo/Slots/Write"; no slash is added, so each id must not
      // start with one.
      string Address(string requestName) => VelteNoAddressBase + requestName;
    }

    /// <summary>
    /// Removes the "velteNo/" prefix, so "velteNo/FB/Add" becomes "FB/Add".
    /// </summary>
    public override string ToString() => address.Substring(VelteNoAddressBase.Length);
  }
}
