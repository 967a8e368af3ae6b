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
    public enum Method
    {
      Get, Post, Put, Patch, Delete
    }

    public readonly string address;
    public readonly Method method;
    public readonly DataMarker? marker;

    internal readonly int timeout;
    internal readonly DataMarker[] responseFilter;
    internal readonly bool isResponseDataExpected = true;

    /// <summary>
    /// Remove is sent with the Unlink marker, and Transform has its own endpoint even though
    /// Server.Transform does not use it.
    /// </summary>
    public static readonly Endpoint
      Authorize = new Endpoint(Method.Post, DataMarker.Authorize, "Authorize", Timeout.Long),
      Connect = new Endpoint(Method.Post, DataMarker.Connect, "Connect"),

      Logs = new Endpoint(Method.Post, DataMarker.GetLogRequest, "Logs"),
      Poll = new Endpoint(Method.Post, DataMarker.GetSubscriptions, "Poll"),

      Schema = new Endpoint(Method.Post, DataMarker.GetSchema, "Schema"),
      Subscribe = new Endpoint(Method.Post, DataMarker.SubscribeRequest, "Subscribe"),
      Unsubscribe = new Endpoint(Method.Post, DataMarker.UnsubscribeRequest, "Unsubscribe"),

      Invoke = new Endpoint(Method.Post, DataMarker.InvokeRequest, "Invoke"),

      Add = new Endpoint(Method.Post, DataMarker.AddCompound, "FB/Add", Timeout.Medium),
      AddPtfLog = new Endpoint(Method.Post, DataMarker.AddPtfLog, "PTFLog/Add", Timeout.Medium),
      Link = new Endpoint(Method.Post, DataMarker.Link, "FB/Link"),
      Remove = new Endpoint(Method.Post, DataMarker.Unlink, "FB/Remove"),
      Rename = new Endpoint(Method.Post, DataMarker.Rename, "FB/Rename"),
      Reorder = new Endpoint(Method.Post, DataMarker.Reorder, "FB/Reorder"),
      Move = new Endpoint(Method.Post, DataMarker.Move, "FB/Move"),
      Tree = new Endpoint(Method.Post, DataMarker.Tree, "FB/Tree"),

      Unlink = new Endpoint(Method.Post, DataMarker.Unlink, "Links/Remove", Timeout.Medium),
      Write = new Endpoint(Method.Post, DataMarker.WriteRequest, "Slots/Write"),

      Extend = new Endpoint(Method.Post, DataMarker.Extend, "Extension/Add"),
      Shrink = new Endpoint(Method.Post, DataMarker.Shrink, "Extension/Remove"),

      Libraries = new Endpoint(Method.Post, DataMarker.Libraries, "Libraries"),

      FileDelete  = new Endpoint(theMethod: Method.Post, withMarker: DataMarker.FileDelete, withId: "File/Delete", timeoutMilliseconds: Timeout.Default, isResponseBodyExpected: false, acceptedResponseData: DataMarker.Exception),
      FileGet     = new Endpoint(theMethod: Method.Post, withMarker: DataMarker.FileGet, withId: "File/Get", timeoutMilliseconds: Timeout.Default, isResponseBodyExpected: true, acceptedResponseData: DataMarker.Exception),
      FilePut     = new Endpoint(theMethod: Method.Post, withMarker: DataMarker.FilePut, withId: "File/Put", timeoutMilliseconds: Timeout.Default, isResponseBodyExpected: false, acceptedResponseData: DataMarker.Exception),
      Folder      = new Endpoint(theMethod: Method.Post, withMarker: DataMarker.Folder, withId: "Folder/Folder", timeoutMilliseconds: Timeout.Medium, isResponseBodyExpected: true, acceptedResponseData: DataMarker.Exception),
      FolderDelete = new Endpoint(theMethod: Method.Post, withMarker: DataMarker.FolderDelete, withId: "Folder/Delete", timeoutMilliseconds: Timeout.Default, isResponseBodyExpected: false, acceptedResponseData: DataMarker.Exception),

      UpdateAttr  = new Endpoint(theMethod: Method.Post, withMarker: DataMarker.Attributes, withId: "Device/" + DataMarker.Attributes, timeoutMilliseconds: Timeout.Default, isResponseBodyExpected: false, acceptedResponseData: DataMarker.Exception),
      //--------------------------

      Tag = new Endpoint(theMethod : Method.Post, withMarker: DataMarker.Tag, withId: "Device/" + DataMarker.Tag, timeoutMilliseconds: Timeout.Default, isResponseBodyExpected: true, acceptedResponseData: DataMarker.Exception),
      Untag = new Endpoint(theMethod : Method.Post, withMarker: DataMarker.Untag, withId: "Device/" + DataMarker.Untag, timeoutMilliseconds: Timeout.Default, isResponseBodyExpected: false, acceptedResponseData: DataMarker.Exception),
      Schedule = new Endpoint(theMethod : Method.Post, withMarker: DataMarker.Schedule, withId: "Device/" + DataMarker.Schedule, timeoutMilliseconds: Timeout.Medium, isResponseBodyExpected: true, acceptedResponseData: DataMarker.Exception),
      Labels = new Endpoint(theMethod : Method.Post, withMarker: DataMarker.Labels, withId: "Device/" + DataMarker.Labels, timeoutMilliseconds: Timeout.Medium, isResponseBodyExpected: true, acceptedResponseData: DataMarker.Exception),
      GetTrend = new Endpoint(theMethod : Method.Post, withMarker: DataMarker.GetTrendLog, withId: "Device/" + DataMarker.GetTrendLog, timeoutMilliseconds: Timeout.Medium, isResponseBodyExpected: true, acceptedResponseData: DataMarker.Exception),
      ClearTrend = new Endpoint(theMethod : Method.Post, withMarker: DataMarker.ClearTrendLog, withId: "Device/" + DataMarker.ClearTrendLog, timeoutMilliseconds: Timeout.Medium, isResponseBodyExpected: false, acceptedResponseData: DataMarker.Exception),

      Transform = new Endpoint(Method.Post, DataMarker.Transform, "Extension/Transform");

    /// <summary>
    /// Used when the device reports no endpoint list. The first entry is the number 3000, not an
    /// endpoint name.
    /// </summary>
    public readonly static string[] LegacyEndpoints = new string[]
    {
      Timeout.Short.ToString(),    Connect.ToString(),       Logs.ToString(),         Poll.ToString(),
      Schema.ToString(),           Subscribe.ToString(),     Unsubscribe.ToString(),  Invoke.ToString(),
      Add.ToString(),              Link.ToString(),          Remove.ToString(),       Rename.ToString(),
      Reorder.ToString(),          Move.ToString(),          Tree.ToString(),         Unlink.ToString(),
      Write.ToString(),            Extend.ToString(),        Shrink.ToString(),       FilePut.ToString(),
      Folder.ToString(),           FolderDelete.ToString(),  UpdateAttr.ToString()
    };

    internal const string VelteNoAddressBase = "velteNo/";

    private Endpoint() { }
    private Endpoint(Method theMethod, DataMarker? withMarker, string withId, int timeoutMilliseconds = Timeout.Default, bool isResponseBodyExpected = true, params DataMarker[] acceptedResponseData)
    {
      marker = withMarker;
      address = Address(withId);
      timeout = timeoutMilliseconds;
      method = theMethod;
      isResponseDataExpected = isResponseBodyExpected;

      //добавя се DataMarker.EXCEPTION винаги в списъка за избор - стойността в datamarker.exception трябва да се обработи като грешка, независимо от очаквания тип!!!
      if (acceptedResponseData != null && acceptedResponseData.Length > 0)
      {
        // Exception is always appended, so error forms survive filtering whatever the endpoint
        // expects. With no accepted types the filter stays null and nothing is filtered.
        var responseFilterList = new List<DataMarker>(acceptedResponseData);
        responseFilterList.Add(DataMarker.Exception);

        this.responseFilter = responseFilterList.ToArray();
      }
      else
        this.responseFilter = null;

      string Address(string requestName) => VelteNoAddressBase + requestName;
    }

    /// <summary>
    /// Removes the "velteNo/" prefix, so "velteNo/FB/Add" becomes "FB/Add".
    /// </summary>
    public override string ToString() => address.Substring(VelteNoAddressBase.Length);
  }
}
