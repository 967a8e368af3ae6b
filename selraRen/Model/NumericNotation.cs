/*
 * Lists numeric notations numbered 0 to 6, with NotApplicable set apart at 0xff.
 */
namespace selraRen.Model
{
    public enum NumericNotation
    {
        Integral,
        Floating_1,
        Floating_2,
        Floating_3,
        Floating_5,
        Scientific,
        Hexadecimal,
        NotApplicable = 0xff
    }
}
