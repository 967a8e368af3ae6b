/*
 * Holds the byte offsets and row sizes that PEParser uses to find header fields, table rows and
 * the fields inside each row of an assembly image.
 */
namespace PEUtilities.Constants
{
    public class MetadataConstants
    {
        #region Fields

        // Metadata offsets
        public const int HeaderCrc32Position = 8;
        /// <summary>
        /// The header takes the first PeFileHeaderLength bytes. The table-offset array at
        /// StartOfTablePosition holds one Int32 per MetadataTables member and ends at 40 + 16 × 4 =
        /// 104, still inside the header.
        /// </summary>
        public const int AssemblyCrc32Position = 12;
        public const int AssemblyVersionPosition = 28;
        public const int AssemblyNameIndexPosition = 36;
        public const int StartOfTablePosition = 40;
        public const int PeFileMarkerLength = 8;
        public const int PeFileHeaderLength = 124;

        #endregion Fields

        #region Enums

        /// <summary>
        /// The byte size of one row of each table. The parser moves from row to row by these
        /// amounts and divides table spans by them to count rows.
        /// </summary>
        public enum NanoFrameworkStructureTableSize
        {
            AssemblyRef = 12,
            TypeDef = 24,
            TypeRef = 8,
            FieldDef = 8,
            MethodDef = 16,
            FieldRef = 8,
            MethodRef = 8,
        }

        /// <summary>
        /// Member ordinals index the table-offset array, so this order must match the file. Each
        /// table's span is taken to end where the next listed table begins.
        /// </summary>
        public enum MetadataTables
        {
            AssemblyRef,
            TypeRef,
            FieldRef,
            MethodRef,
            TypeDef,
            FieldDef,
            MethodDef,
            Attributes,
            TypeSpec,
            Resources,
            ResourcesData,
            Strings,
            Signatures,
            ByteCode,
            ResourcesFiles,
            EndOfAssembly
        }

        #endregion Enums
    }

    /// <summary>
    /// Byte offsets of fields inside a row; every row keeps its name string index as a UInt16 at
    /// offset 0. In a 24-byte TypeDef row, for example, Flags at 22 is the last UInt16.
    /// </summary>
    internal class MetadataTypesPositions
    {
        #region Enums
        public enum AssemblyRef
        {
            Version = 4
        }

        public enum TypeRef
        {
            NameSpace = 2,
            Token = 4,
        }

        public enum TypeDef
        {
            NameSpace = 2,
            EnclosingType = 6,
            FirstMethod = 10,
            VirtualMethodCount = 12,
            InstanceMethodCount = 13,
            StaticMethodCount = 14,
            FirstStaticField = 16,
            FirstInstanceField = 18,
            StaticFieldsCount = 20,
            InstanceFieldsCount = 21,
            Flags = 22,
        }

        public enum FieldsDef
        {
            Flags = 6
        }

        public enum MethodsDef
        {
            Flags = 4,
            Arguments = 9
        }

        public enum FieldRef
        {
            Owner = 2
        }

        public enum MethodRef
        {
            Container = 2
        }
        #endregion
    }
}
