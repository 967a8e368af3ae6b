/*
 * Named timeout lengths; Long is 3 * 60000, that is 180000.
 */
namespace selraRen.Communication
{
  public static class Timeout
  {
    public const int Short = 3000;
    public const int Default = 20000;
    public const int Medium = 30000;
    public const int Long = 3 * 60000;
  }
}
