/*
 * Schedule type names, Weekly and ExceptionalDays, kept as string constants.
 */
namespace selraRen.Model
{
  internal static class FrameworkScheduleTypes
  {
    public const string Weekly = "Weekly";
    public const string Exceptional = "ExceptionalDays";
  }
}
