using System;

namespace selraRen.Model
{
    /// <summary>
    /// Flags combine bitwise; Description holds the short code for each flag.
    /// </summary>
    [Flags]
    public enum TagProperties
    {
        None = 0,
        [System.ComponentModel.Description("A")]
        AutoTag = 0x1,
        [System.ComponentModel.Description("RO")]
        ReadOnly = 0x2,
        [System.ComponentModel.Description("P")]
        Persistent = 0x4,
    }

    /// <summary>
    /// Link endpoints pair a ushort element id with a byte slot index, so each element has at most
    /// 256 slots.
    /// </summary>
    public struct WriteableLinkData
    {
        public ushort sourceElementId;
        public byte sourceSlotIndex;
        public ushort targetElementId;
        public byte targetSlotIndex;
    }
}
