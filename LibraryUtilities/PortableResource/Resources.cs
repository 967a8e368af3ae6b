/*
 * Describes the fixed layout of a resource package header and the record kept for each entry of
 * its resource table.
 */
namespace LibraryUtilities.PortableResource
{
    /// <summary>
    /// Header fields are packed back to back: the 8-byte marker at 0x00, the CRC at 0x08, the
    /// header length at 0x0C, four UInt16 version parts at 0x10, and the NUL-terminated name from
    /// 0x18.
    /// </summary>
    internal static class PRConstants
    {
        internal static readonly byte[] ResourceMarker = [0x50, 0x52, 0x4D, 0x52, 0x4B, 0x31, 0x00, 0x00];

        internal const int HeaderMarkerPosition = 0x00;
        internal const int HeaderCrc32Position = 0x08;
        internal const int HeaderLengthPosition = 0x0C;
        internal const int HeaderVersionPosition = 0x10;
        internal const int HeaderNamePosition = 0x18;
    }

    /// <summary>
    /// An immutable entry that PRFile builds from one table row. Offset and Size are stored exactly
    /// as read.
    /// </summary>
    public class ResourceFile
    {
        public readonly string Name;
        public readonly uint Size;
        public readonly uint Offset;

        public readonly FileFlags FileFlags;

        public ResourceFile(string name, FileFlags flags, uint offset, uint size)
        {
            Name = name;
            FileFlags = flags;
            Offset = offset;
            Size = size;
        }

        public override string ToString()
        {
            return $"{Name} Flags: {FileFlags} Size: {Size} Offset: {Offset}";
        }
    }
}
