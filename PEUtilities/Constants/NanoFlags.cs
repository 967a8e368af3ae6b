using System;

namespace PEUtilities.Constants
{
    /// <summary>
    /// Type definition flags; the scope takes the low three bits, as ECMA-335's visibility mask.
    /// </summary>
    [Flags]
    public enum nanoTypeDefinitionFlags : ushort
    {
        TD_Scope_Public = 0x0001,
        TD_Scope_NestedPublic = 0x0002,
        /// <summary>
        /// The highest scope value, all three scope bits, so also the scope mask.
        /// </summary>
        TD_Scope_NestedFamORAssem = 0x0007,
        TD_BeforeFieldInit = 0x1000,
    }

    /// <summary>
    /// Field definition flags; the access takes the low three bits, as in ECMA-335.
    /// </summary>
    [Flags]
    public enum nanoFieldsFlags : ushort
    {
        FD_ScopeMask = 0x0007,
        FD_Scope_Assembly = 0x0003,
        FD_Scope_Public = 0x0006,
    }

    /// <summary>
    /// Method definition flags; the access takes the low three bits, as in ECMA-335.
    /// </summary>
    [Flags]
    public enum nanoMethodsFlags : uint
    {
        MD_ScopeMask = 0x00000007,
        MD_Scope_Assem = 0x00000003,
        MD_Scope_Family = 0x00000004,
        MD_Scope_FamORAssem = 0x00000005,
        MD_Scope_Public = 0x00000006,
    }
}
