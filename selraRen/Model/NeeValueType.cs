/*
 * Enumerates four value kinds, numbered implicitly from Bit at 0 to Void at 3.
 */
namespace selraRen.Model
{
    public enum NeeValueType
    {
        Bit,
        Number,
        Text,
        Void
    }
}
