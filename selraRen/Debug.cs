/*
 * Optional hook that Session.Execute calls with each endpoint, its sent forms and the first
 * response form's elements.
 */
using Framework.Serialization;
using selraRen.Communication;

namespace selraRen
{
  public static class Debug
  {
    public delegate void SendLogOutside(Endpoint endpoint, SerializableForm[] data, SerializableCollection responseData);

    public static SendLogOutside SendLog;
  }
}
