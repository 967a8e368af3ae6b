/*
 * Builds a small .pe image in memory for tests. String grows a zero-terminated UTF-8 pool and
 * returns offsets into it, and Add appends raw little-endian entries to one of sixteen per-table
 * streams. Build then writes the pool into the Strings table, joins all tables into a body and
 * fills the header. Build must run last, because it appends the name to the pool and fixes every
 * table start and checksum.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using PEUtilities;
using static PEUtilities.Constants.MetadataConstants;

namespace Tests
{
    /// <summary>
    /// Lays out a small .pe file byte by byte: the 124-byte header with its table starts and both
    /// checksums, then the tables in MetadataTables order, the string pool among them.
    /// </summary>
    internal class PeLayout
    {
        /// <summary>
        /// Opens with one zero byte, so the first string added gets offset 1.
        /// </summary>
        readonly List<byte> strings = new List<byte> { 0 };
        readonly MemoryStream[] tables = Enumerable.Range(0, 16).Select(_ => new MemoryStream()).ToArray();

        public ushort String(string value)
        {
            // The offset is the pool length before appending. On a fresh layout, String("ab")
            // returns 1 and the next offset becomes 4.
            var index = (ushort)strings.Count;
            strings.AddRange(Encoding.UTF8.GetBytes(value));
            strings.Add(0);
            return index;
        }

        /// <summary>Appends one entry: ushort, uint and byte values as they are, in order.</summary>
        public void Add(MetadataTables table, params object[] values)
        {
            var writer = new BinaryWriter(tables[(int)table]);
            foreach (var value in values)
                switch (value)
                {
                    case ushort u: writer.Write(u); break;
                    case uint u: writer.Write(u); break;
                    case byte b: writer.Write(b); break;
                    // Any other type, including a plain int literal, is refused, so callers must
                    // cast each value to its exact width.
                    default: throw new ArgumentException(value.GetType().Name);
                }
        }

        public byte[] Build(Version version, string name)
        {
            // The name goes into the pool before the pool is copied into the Strings table, so its
            // index is valid in the written image.
            var nameIndex = String(name);
            tables[(int)MetadataTables.Strings].Write(strings.ToArray());
            var body = new MemoryStream();
            var header = new byte[PeFileHeaderLength];
            Encoding.ASCII.GetBytes("NFMRK1").CopyTo(header, 0);
            for (int table = 0; table < tables.Length; table++)
            {
                // Each start is the header length plus the bytes of every earlier table. An empty
                // table shares its start with the table after it.
                BitConverter.GetBytes(PeFileHeaderLength + (int)body.Length).CopyTo(header, StartOfTablePosition + table * 4);
                tables[table].WriteTo(body);
            }
            new[] { version.Major, version.Minor, version.Build, version.Revision }
                .SelectMany(part => BitConverter.GetBytes((ushort)part)).ToArray().CopyTo(header, AssemblyVersionPosition);
            BitConverter.GetBytes(nameIndex).CopyTo(header, AssemblyNameIndexPosition);
            BitConverter.GetBytes(Crc32.Compute(body.ToArray(), 0)).CopyTo(header, AssemblyCrc32Position);
            // Computed last, over a header that already holds the body checksum and every other
            // field.
            BitConverter.GetBytes(Crc32.Compute(header, 0)).CopyTo(header, HeaderCrc32Position);
            return header.Concat(body.ToArray()).ToArray();
        }
    }
}
