/*
 * Three connection states: Valid, Unauthorized and Invalid.
 */
namespace selraRen.Communication
{
  public enum ConnectionStatus
  {
    Valid,
    Unauthorized,
    Invalid
  }
}
