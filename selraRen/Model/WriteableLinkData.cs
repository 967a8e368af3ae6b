/*
 * Holds one link between element slots: the source element id and slot index, then those of the
 * target.
 */
namespace selraRen.Model
{
    public struct WriteableLinkData
    {
        public ushort sourceElementId;
        public byte sourceSlotIndex;
        public ushort targetElementId;
        public byte targetSlotIndex;
    }
}
