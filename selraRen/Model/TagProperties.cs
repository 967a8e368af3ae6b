/*
 * Combinable tag property flags, each with a short Description code, so AutoTag | Persistent
 * equals 0x5.
 */
using System;

namespace selraRen.Model
{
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
}
