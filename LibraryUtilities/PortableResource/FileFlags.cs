using System;

namespace LibraryUtilities.PortableResource
{
    /// <summary>
    /// The flags of one resource file entry, kept as stored.
    /// </summary>
    [Flags]
    public enum FileFlags : uint
    {
        None = 0,
    }
}
