/*
 * Queued request: endpoint, serialized body, and a callback that receives the Response or null.
 */
using System;

namespace selraRen.Communication
{
  internal class Request
  {
    internal Action<Response> callback;
    internal Endpoint endpoint;
    internal byte[] body;
  }
}
