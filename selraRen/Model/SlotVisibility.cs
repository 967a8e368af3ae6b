/*
 * Orders visibility levels from Hidden at 0 up to High at 3.
 */
namespace selraRen.Model
{
    public enum SlotVisibility
    {
        Hidden,
        Obscure,
        Normal = 2,
        High = 3,
    }
}
