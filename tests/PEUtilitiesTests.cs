/*
 * Checks PEParser and PRFile against several byte images. These are a small library laid out with
 * PeLayout, corrupted copies of it, a real core library image placed next to the tests, and a
 * resource package written by hand with its own checksum. The library image fixes table indexes
 * that later assertions rely on, such as which type encloses which and which members belong to
 * Arm. Adding or reordering rows therefore changes the expected names.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using LibraryUtilities;
using PEUtilities;
using Xunit;
using static PEUtilities.Constants.MetadataConstants;

namespace Tests
{
    public class PEUtilitiesTests
    {
        /// <summary>
        /// Marks a type that no other type encloses.
        /// </summary>
        const ushort None = ushort.MaxValue;

        /// <summary>
        /// Robot.Arm (public) with Robot.Arm.Grip nested in it; Hidden (not public) with a public
        /// type nested in it; two nested types that enclose each other.
        /// </summary>
        static byte[] RobotLibrary()
        {
            var pe = new PeLayout();
            // The robot string index is reused as the namespace of both top-level types.
            ushort empty = pe.String(""), robot = pe.String("Robot");
            pe.Add(MetadataTables.AssemblyRef, pe.String("mscorlib"), (ushort)0, (ushort)1, (ushort)17, (ushort)11, (ushort)0);
            pe.Add(MetadataTables.TypeRef, pe.String("Object"), pe.String("System"), (ushort)0, (ushort)0);
            // Inner is expected to come out nested under Object, as System.Object.Inner.
            pe.Add(MetadataTables.TypeRef, pe.String("Inner"), empty, (ushort)0x8000, (ushort)0);
            // The field's parent index 0 is the Object reference and the method's parent index 1
            // is Inner, giving System.Object.Length and System.Object.Inner.ToString.
            pe.Add(MetadataTables.FieldRef, pe.String("Length"), (ushort)0, 0u);
            pe.Add(MetadataTables.MethodRef, pe.String("ToString"), (ushort)1, 0u);

            // The five counts split the method and field rows, taken in row order, into virtual,
            // instance and static groups.
            void Type(string name, ushort nameSpace, ushort encloser, ushort flags, byte virtuals = 0, byte instances = 0,
                byte statics = 0, byte staticFields = 0, byte instanceFields = 0) =>
                pe.Add(MetadataTables.TypeDef, pe.String(name), nameSpace, (ushort)0, encloser, (ushort)0, (ushort)0,
                    virtuals, instances, statics, (byte)0, (ushort)0, (ushort)staticFields, staticFields, instanceFields, flags);
            // By these counts Arm takes Move as virtual, Stop as instance, Tick and Reset as
            // static, Speed and Count as static fields, and Limit and Secret as instance fields.
            Type("Arm", robot, None, 0x0001, 1, 1, 2, 2, 2);
            // The encloser is a row index: Grip sits in Arm at 0, InHidden in Hidden at 2, and
            // LoopA at 4 and LoopB at 5 enclose each other.
            Type("Grip", empty, 0, 0x0002);
            Type("Hidden", robot, None, 0x0000);
            Type("InHidden", empty, 2, 0x0002);
            Type("LoopA", empty, 5, 0x0002);
            Type("LoopB", empty, 4, 0x0002);

            void Method(string name, uint flags, byte arguments) =>
                pe.Add(MetadataTables.MethodDef, pe.String(name), (ushort)0, flags, (byte)0, arguments, 0u, (ushort)0);
            Method("Move", 6, 2);
            Method("Stop", 1, 0);
            Method("Tick", 4, 0);
            Method("Reset", 3, 1);
            // Of these four fields, the assertions expect only Speed and Limit to survive.
            foreach (var (name, flags) in new[] { ("Speed", 6), ("Count", 3), ("Limit", 3), ("Secret", 1) })
                pe.Add(MetadataTables.FieldDef, pe.String(name), (ushort)0, (ushort)0, (ushort)flags);
            return pe.Build(new Version(2, 1, 0, 7), "RobotLib");
        }

        [Fact]
        public void ParsesALibraryFile()
        {
            var path = Path.GetTempFileName();
            File.WriteAllBytes(path, RobotLibrary());
            // The file is deleted right after construction, so the parser must read everything it
            // needs up front.
            var parser = new PEParser(path);
            File.Delete(path);

            Assert.True(parser.IsValid);
            Assert.Equal("RobotLib", parser.GetAssemblyName());
            Assert.Equal(new Version(2, 1, 0, 7), parser.GetAssemblyVersion());
            var reference = Assert.Single(parser.GetAssemblyReferences());
            Assert.Equal(("mscorlib", new Version(1, 17, 11, 0)), (reference.Name, reference.Version));
            Assert.Equal(new[] { "System.Object", "System.Object.Inner" }, parser.GetTypeReferences().Select(t => t.Name));
            Assert.Equal("System.Object.Length", Assert.Single(parser.GetFieldReferences()).Name);
            Assert.Equal("System.Object.Inner.ToString", Assert.Single(parser.GetMethodReferences()).Name);

            var types = parser.GetTypeDefinitions();
            Assert.Contains(types, t => t.Name == "Robot.Arm.Grip");
            var arm = types.Single(t => t.Name == "Robot.Arm");
            Assert.Equal(("Move", (byte)2), (Assert.Single(arm.VirtualMethods).Name, arm.VirtualMethods[0].ArgumentsCount));
            Assert.Equal(new[] { "Tick", "Reset" }, arm.StaticMethods.Select(m => m.Name));
            Assert.Equal("Speed", Assert.Single(arm.StaticFields).Name);
            Assert.Equal("Limit", Assert.Single(arm.InstanceFields).Name);
        }

        [Fact]
        public void LeavesOutPrivateMembersHiddenTypesAndEnclosingCycles()
        {
            // Only Arm and Grip remain: Hidden is not public, InHidden sits inside it, and LoopA
            // and LoopB enclose each other.
            var types = new PEParser(RobotLibrary()).GetTypeDefinitions();
            Assert.Equal(new[] { "Robot.Arm", "Robot.Arm.Grip" }, types.Select(t => t.Name));
            // A group with no kept members is null rather than empty; Arm's only instance method,
            // Stop, is left out.
            Assert.Null(types[0].InstanceMethods);
            Assert.Null(types[1].VirtualMethods);
        }

        [Theory]
        [InlineData(0)]    // marker
        [InlineData(30)]   // header byte under the header checksum
        [InlineData(44)]   // a table start past the file end
        [InlineData(130)]  // assembly byte under the assembly checksum
        public void ABrokenFileIsInvalid(int offset)
        {
            var data = RobotLibrary();
            // The table start is checked only after the header checksum passes. This case
            // therefore writes a start one byte past the end, zeroes the checksum field, and
            // writes back a CRC computed with that field zeroed. Every other offset just flips all
            // bits of one byte.
            if (offset == StartOfTablePosition + 4)
            {
                BitConverter.GetBytes(data.Length + 1).CopyTo(data, offset);
                BitConverter.GetBytes(0).CopyTo(data, HeaderCrc32Position);
                BitConverter.GetBytes(Crc32.Compute(data.Take(PeFileHeaderLength).ToArray(), 0)).CopyTo(data, HeaderCrc32Position);
            }
            else
                data[offset] ^= 0xFF;
            Assert.False(new PEParser(data).IsValid);
        }

        [Fact]
        public void ReadsTheRealCoreLibrary()
        {
            // mscorlib.pe is read from the output folder next to the test assembly.
            var data = File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "mscorlib.pe"));
            var parser = new PEParser(data);
            Assert.True(parser.IsValid);
            Assert.Equal(new Version(1, 17, 11, 0), parser.GetAssemblyVersion());
            Assert.Equal("mscorlib", parser.GetAssemblyName());
            var types = parser.GetTypeDefinitions();
            Assert.Equal(127, types.Count);
            Assert.Contains(types, t => t.Name == "System.Object");
            Assert.Contains(types, t => t.Name == "System.String");
            Assert.Contains(types, t => t.Name == "System.IO.IOException.IOExceptionErrorCode");
            Assert.Contains(types.Single(t => t.Name == "System.Globalization.NumberFormatInfo").InstanceMethods, m => m.Name == "get_NegativeSign");
        }

        static byte[] ResourcePackage()
        {
            // The layout is an eight-byte marker, the CRC at 8, the header size at 12 and four
            // version parts. Then come the package name and, for each file, its name and three
            // values shown as flags, offset and size.
            var header = new MemoryStream();
            var writer = new BinaryWriter(header);
            writer.Write(Encoding.ASCII.GetBytes("PRMRK1\0\0"));
            writer.Write(0u);
            writer.Write(0u);
            foreach (ushort part in new ushort[] { 1, 2, 3, 4 })
                writer.Write(part);
            writer.Write(Encoding.UTF8.GetBytes("Sounds\0"));
            writer.Write(Encoding.UTF8.GetBytes("beep.wav\0"));
            foreach (var value in new[] { 1u, 100u, 20u })
                writer.Write(value);
            writer.Write(Encoding.UTF8.GetBytes("logo.bmp\0"));
            foreach (var value in new[] { 0u, 120u, 8u })
                writer.Write(value);
            var data = header.ToArray();
            // The size is written before the CRC, and the CRC is taken while its own field is
            // still zero.
            BitConverter.GetBytes(data.Length).CopyTo(data, 12);
            BitConverter.GetBytes(System.IO.Hashing.Crc32.HashToUInt32(data)).CopyTo(data, 8);
            return data.Concat(new byte[28]).ToArray();
        }

        static PRFile ReadPackage(byte[] data)
        {
            var path = Path.GetTempFileName();
            File.WriteAllBytes(path, data);
            // The temporary file is deleted whether or not the constructor throws.
            try { return new PRFile(path); }
            finally { File.Delete(path); }
        }

        [Fact]
        public void ParsesAResourcePackage()
        {
            var package = ReadPackage(ResourcePackage());
            Assert.True(package.IsValid);
            Assert.Equal(new Version(1, 2, 3, 4), package.Version);
            Assert.Equal("Sounds", package.Name);
            // Flags 0 prints as None; the values 1, 100, 20 print as Flags 1, Offset 100, Size 20.
            Assert.Equal(new[] { "beep.wav Flags: 1 Size: 20 Offset: 100", "logo.bmp Flags: None Size: 8 Offset: 120" },
                package.ResourceFiles.Select(file => file.ToString()));
        }

        [Theory]
        [InlineData(0, 0x01)]  // marker
        [InlineData(24, 0x01)] // name byte under the checksum
        [InlineData(13, 0x10)] // header size past the file end
        public void ABrokenResourcePackageIsInvalid(int offset, byte change)
        {
            var data = ResourcePackage();
            // Offset 24 is the first byte of the name, and flipping 0x10 at offset 13 adds 4096 to
            // the header size.
            data[offset] ^= change;
            var package = ReadPackage(data);
            Assert.False(package.IsValid);
            // A package that fails validation exposes no name and no files.
            Assert.Null(package.Name);
            Assert.Empty(package.ResourceFiles);
        }
    }
}
