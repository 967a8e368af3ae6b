/*
 * Opens a resource package file, checks it by an 8-byte marker and a CRC-32 over its header, then
 * reads the header's version and name and its table of resources. The constructor does all the
 * work, in a fixed order: CheckIsValid, then ReadVersion, the header length, the name, and finally
 * ReadResourceTable. When the check fails, the constructor returns early, so Name and Version stay
 * null and ResourceFiles stays empty.
 */
using LibraryUtilities.PortableResource;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;

namespace LibraryUtilities
{
    public class PRFile
    {
        public string Name { get; private set; }
        public Version? Version { get; private set; }
        public bool IsValid { get; private set; }
        /// <summary>
        /// Each read wraps the live list in a new read-only view instead of copying it.
        /// </summary>
        public ReadOnlyCollection<ResourceFile> ResourceFiles { get { return resourceFiles.AsReadOnly(); } }

        private readonly List<ResourceFile> resourceFiles = [];

        public PRFile(string filePath)
        {
            using FileStream resourceStream = new(filePath, FileMode.Open, FileAccess.Read);
            using BinaryReader reader = new(resourceStream, Encoding.UTF8, false);
            IsValid = CheckIsValid(reader);
            if (!IsValid) return;

            Version = ReadVersion(reader);
            reader.BaseStream.Seek(PRConstants.HeaderLengthPosition, SeekOrigin.Begin);
            uint headerLen = reader.ReadUInt32();

            reader.BaseStream.Seek(PRConstants.HeaderNamePosition, SeekOrigin.Begin);
            // The name must be the last thing read before the table, because table entries start
            // right after the name's NUL and ReadResourceTable reads from the current stream
            // position.
            Name = ReadString(reader);

            ReadResourceTable(reader, headerLen);
        }

        private static bool CheckIsValid(BinaryReader reader)
        {
            reader.BaseStream.Seek(PRConstants.HeaderMarkerPosition, SeekOrigin.Begin);
            byte[] marker = reader.ReadBytes(PRConstants.ResourceMarker.Length);
            if (!marker.SequenceEqual(PRConstants.ResourceMarker)) return false;

            reader.BaseStream.Seek(PRConstants.HeaderCrc32Position, SeekOrigin.Begin);
            uint headerCRC32 = reader.ReadUInt32();
            uint headerSize = reader.ReadUInt32();
            // The declared header size must reach past the CRC field (8 + 4 = 12 bytes) and may
            // not exceed the stream, so the ReadBytes below covers the whole checked region.
            if (headerSize < PRConstants.HeaderCrc32Position + sizeof(uint) || headerSize > reader.BaseStream.Length) return false;
            reader.BaseStream.Seek(PRConstants.HeaderMarkerPosition, SeekOrigin.Begin);
            byte[] header = reader.ReadBytes((int)headerSize);
            uint calculatedHeaderCRC32 = CalculateHeaderCRC(header);

            return headerCRC32 == calculatedHeaderCRC32;
        }
        private static uint CalculateHeaderCRC(byte[] header)
        {
            // The stored CRC lies inside the bytes it covers, so its four bytes are zeroed in the
            // buffer before hashing, and the stored value is compared against that hash.
            static void ClearHeaderCRC(byte[] header)
            {
                BitConverter.GetBytes(0).CopyTo(header, PRConstants.HeaderCrc32Position);
            }

            ClearHeaderCRC(header);
            System.IO.Hashing.Crc32 crc = new();
            crc.Append(header);
            return crc.GetCurrentHashAsUInt32();
        }
        private static Version ReadVersion(BinaryReader reader)
        {
            reader.BaseStream.Seek(PRConstants.HeaderVersionPosition, SeekOrigin.Begin);
            // Four consecutive UInt16 values from 0x10 to 0x17 become major, minor, build and
            // revision.
            return new Version(reader.ReadUInt16(), reader.ReadUInt16(), reader.ReadUInt16(), reader.ReadUInt16());
        }
        /// <summary>
        /// Reads UTF-8 characters one at a time until a NUL, which is consumed but not returned. If
        /// the stream ends first, ReadChar throws EndOfStreamException and the loop does not end
        /// normally.
        /// </summary>
        private static string ReadString(BinaryReader reader)
        {
            StringBuilder sb = new();
            while (true)
            {
                char c = reader.ReadChar();
                if (c == 0) break;

                sb.Append(c);
            }

            return sb.ToString();
        }
        /// <summary>
        /// headerLen is used as an absolute stream position, and entries are read until the stream
        /// reaches it. Each entry has a variable length: a NUL-terminated name followed by UInt32
        /// flags, offset and size. For example, the name "a.txt" takes 6 bytes, plus 12, so the
        /// entry is 18 bytes.
        /// </summary>
        private void ReadResourceTable(BinaryReader reader, uint headerLen)
        {
            while (reader.BaseStream.Position < headerLen)
            {
                string name = ReadString(reader);
                var flags = (FileFlags)reader.ReadUInt32();
                uint offset = reader.ReadUInt32();
                uint size = reader.ReadUInt32();

                resourceFiles.Add(new ResourceFile(name, flags, offset, size));
            }
        }
    }
}
