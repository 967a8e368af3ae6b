/*
 * Reads an assembly image into memory, checks its header marker and header CRC, loads the
 * table-offset array, makes sure each offset lies within the file, and checks the assembly CRC.
 * Public getters then walk fixed-size rows of single tables and resolve each name index through
 * NanoStringsConstants.TryGetString, falling back to the string pool when that gives null. All
 * methods share fileContent and startOfTables. The getters do not check IsValid, so callers should
 * test it first.
 */
using PEUtilities.Constants;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace PEUtilities
{
    public class PEParser
    {
        #region Constructors
        /// <summary>
        /// Loads the whole file into fileContent with one Read call, closes it, and then runs the
        /// validity checks.
        /// </summary>
        public PEParser(string filePath)
        {
            var peFile = File.Open(filePath, FileMode.Open, FileAccess.Read);
            fileContent = new byte[peFile.Length];
            peFile.Read(fileContent, 0, (int)peFile.Length);
            peFile.Close();

            CheckFileContentValidity();
        }

        /// <summary>
        /// Keeps the caller's array itself, not a copy, so later changes to it are seen by the
        /// parser.
        /// </summary>
        public PEParser(byte[] data)
        {
            fileContent = data;
            CheckFileContentValidity();
        }
        #endregion

        #region Private methods
        /// <summary>
        /// The image must be at least 124 bytes long, start with the "NFMRK" marker, and carry a
        /// header CRC at offset 8 that matches one computed afresh.
        /// </summary>
        private bool IsHeaderValid()
        {
            if (fileContent == null) return false;
            if (fileContent.Length < MetadataConstants.PeFileHeaderLength) return false;

            // Only the text must start with the 5-character marker; the remaining marker bytes are
            // not compared.
            var fileMarker = Encoding.ASCII.GetString(fileContent.Take(MetadataConstants.PeFileMarkerLength).ToArray());
            if (!fileMarker.StartsWith("NFMRK"))
            {
                return false;
            }
            else
            {
                var headerCRC = BitConverter.ToUInt32(fileContent, MetadataConstants.HeaderCrc32Position);
                var headerCRCCalc = CalculateHeaderCRC();
                if (headerCRC != headerCRCCalc)
                {
                    return false;
                }
            }
            return true;
        }

        private bool CheckStartOfTables()
        {
            // Each offset must lie between 0 and the file length. An offset equal to the length is
            // allowed, so a table may end exactly at the end of the file.
            if (startOfTables.Any(x => x < 0 || x > fileContent.Length))
                return false;
            return true;
        }

        private uint CalculateHeaderCRC()
        {
            // The CRC is computed on a copy, so zeroing the CRC field does not change fileContent.
            // The field is zeroed because the stored value lies inside the range it covers.
            var headerData = new byte[MetadataConstants.PeFileHeaderLength];
            Array.Copy(fileContent, headerData, MetadataConstants.PeFileHeaderLength);
            BitConverter.GetBytes(0).CopyTo(headerData, MetadataConstants.HeaderCrc32Position);
            return Crc32.Compute(headerData, 0);
        }

        private uint CalculateAssemblyCRC()
        {
            // The assembly CRC covers the bytes after the header up to the EndOfAssembly offset.
            // If EndOfAssembly is 1000, for example, bytes 124 to 999 (876 bytes) are hashed.
            int startOfTableAssembly = startOfTables[(int)MetadataConstants.MetadataTables.EndOfAssembly] - MetadataConstants.PeFileHeaderLength;
            return Crc32.Compute(fileContent.Skip(MetadataConstants.PeFileHeaderLength).Take(startOfTableAssembly).ToArray(), 0);
        }

        /// <summary>
        /// The order matters. The header check proves the file holds at least 124 bytes before
        /// ParseStartOfTables reads offsets 40 to 103. The range check runs before the assembly
        /// CRC, which depends on the EndOfAssembly offset.
        /// </summary>
        private void CheckFileContentValidity()
        {
            isValid = IsHeaderValid();
            if (!isValid) return;
            ParseStartOfTables();
            isValid = CheckStartOfTables();
            if (!isValid) return;

            isValid = CheckAssemblyCRC();
        }

        private bool CheckAssemblyCRC()
        {
            // The stored assembly CRC is the UInt32 at header offset 12.
            var headerAssemblyCRC = BitConverter.ToUInt32(fileContent, MetadataConstants.AssemblyCrc32Position);
            var headerAssemblyCRCCalc = CalculateAssemblyCRC();
            if (headerAssemblyCRC != headerAssemblyCRCCalc)
            {
                return false;
            }
            return true;
        }

        private void ParseStartOfTables()
        {
            // Reads one Int32 per MetadataTables member, 4 bytes apart. For example, Strings has
            // ordinal 11, so its offset comes from 40 + 11 × 4 = 84.
            for (int startOfTableIndex = 0; startOfTableIndex < Enum.GetNames(typeof(MetadataConstants.MetadataTables)).Length; startOfTableIndex++)
            {
                startOfTables[startOfTableIndex] = BitConverter.ToInt32(fileContent, MetadataConstants.StartOfTablePosition + startOfTableIndex * 4);
            }
        }

        /// <summary>
        /// strPos is relative to the start of the Strings table. Bytes are collected up to a 0 byte
        /// or the end of the file and decoded as UTF-8 without the terminator. A 0 byte at the
        /// start gives an empty string.
        /// </summary>
        private string ExtractString(int strPos)
        {
            // string pool
            int poolPos = startOfTables[(int)MetadataConstants.MetadataTables.Strings];

            // read bytes until \0
            var pos = poolPos + strPos;
            var length = 0;
            while (pos + length < fileContent.Length && fileContent[pos + length] != 0)
            {
                length++;
            }
            return Encoding.UTF8.GetString(fileContent, pos, length);
        }

        /// <summary>
        /// Reads four consecutive UInt16 values (8 bytes) at pos as major, minor, build and
        /// revision.
        /// </summary>
        private Version ParseVersion(int pos)
        {
            return new Version(BitConverter.ToUInt16(fileContent, pos),
                                            BitConverter.ToUInt16(fileContent, pos + 2),
                                            BitConverter.ToUInt16(fileContent, pos + 4),
                                            BitConverter.ToUInt16(fileContent, pos + 6));
        }

        /// <summary>
        /// Joins the parts with a dot even when nameSpace is empty, which gives ".Name".
        /// </summary>
        private string ParseName(string name, string nameSpace)
        {
            return nameSpace + '.' + name;
        }

        /// <summary>
        /// typePosition is a row index, not a byte offset; row 3, for example, starts 72 bytes into
        /// the TypeDef table. Returns null for types outside the visibility filter, for types in an
        /// enclosing cycle, and for nested types whose encloser is excluded.
        /// </summary>
        private TypeDefinition GetTypeAtPos(int typePosition)
        {
            int tableTypeDef = startOfTables[(int)MetadataConstants.MetadataTables.TypeDef];
            int typeDefPosition = tableTypeDef + typePosition * (int)MetadataConstants.NanoFrameworkStructureTableSize.TypeDef;

            var flags = (nanoTypeDefinitionFlags)BitConverter.ToUInt16(fileContent, typeDefPosition + (int)MetadataTypesPositions.TypeDef.Flags);
            // The scope bits, masked with TD_Scope_NestedFamORAssem, must equal Public or
            // NestedPublic. Otherwise the type is kept only when its whole flag word equals
            // TD_BeforeFieldInit.
            if ((flags & nanoTypeDefinitionFlags.TD_Scope_NestedFamORAssem) != nanoTypeDefinitionFlags.TD_Scope_Public &&
                (flags & nanoTypeDefinitionFlags.TD_Scope_NestedFamORAssem) != nanoTypeDefinitionFlags.TD_Scope_NestedPublic &&
                flags != nanoTypeDefinitionFlags.TD_BeforeFieldInit)
            {
                return null;
            }

            var indexEncloser = BitConverter.ToUInt16(fileContent, typeDefPosition + (int)MetadataTypesPositions.TypeDef.EnclosingType);
            TypeDefinition encloser = null;
            // UInt16.MaxValue (0xFFFF) in the enclosing-type field marks a type that is not
            // nested.
            if (indexEncloser != UInt16.MaxValue)
            {
                // The cycle test runs before recursing, so a type that encloses itself, directly
                // or through others, yields null instead of endless recursion.
                if (HasEnclosingTypeCycle(typePosition)) return null;
                encloser = GetTypeAtPos(indexEncloser);
                if (encloser == null) return null;
            }

            var nameSpaceIndex = BitConverter.ToUInt16(fileContent, typeDefPosition + (int)MetadataTypesPositions.TypeDef.NameSpace);
            var nameIndex = BitConverter.ToUInt16(fileContent, typeDefPosition);
            var name = Constants.NanoStringsConstants.TryGetString(nameIndex) ?? ExtractString(nameIndex);
            var nameSpace = Constants.NanoStringsConstants.TryGetString(nameSpaceIndex) ?? ExtractString(nameSpaceIndex);
            string fullName;
            // A nested type takes its encloser's already-resolved full name, and its own namespace
            // index is ignored.
            if (encloser != null)
            {
                fullName = $"{encloser.Name}.{name}";
            }
            else
            {
                fullName = ParseName(name, nameSpace);
            }

            // Method rows are contiguous from firstMethodIndex: the virtual methods first, then
            // the instance methods, then the static ones, each count held in one byte.
            var firstMethodIndex = BitConverter.ToUInt16(fileContent, typeDefPosition + (int)MetadataTypesPositions.TypeDef.FirstMethod);
            var virtualMethodsCount = fileContent[typeDefPosition + (int)MetadataTypesPositions.TypeDef.VirtualMethodCount];
            var instanceMethodsCount = fileContent[typeDefPosition + (int)MetadataTypesPositions.TypeDef.InstanceMethodCount];
            var staticMethodsCount = fileContent[typeDefPosition + (int)MetadataTypesPositions.TypeDef.StaticMethodCount];
            GetMethods(firstMethodIndex, virtualMethodsCount, instanceMethodsCount, staticMethodsCount, out List<TypeDefinition.MethodDefinition> virtualMethods, out List<TypeDefinition.MethodDefinition> instanceMethods, out List<TypeDefinition.MethodDefinition> staticMethods);

            // Static and instance fields have separate starting rows, unlike methods.
            var firstStaticFieldIndex = BitConverter.ToUInt16(fileContent, typeDefPosition + (int)MetadataTypesPositions.TypeDef.FirstStaticField);
            var firstInstanceFieldIndex = BitConverter.ToUInt16(fileContent, typeDefPosition + (int)MetadataTypesPositions.TypeDef.FirstInstanceField);
            var staticFieldsCount = fileContent[typeDefPosition + (int)MetadataTypesPositions.TypeDef.StaticFieldsCount];
            var instanceFieldsCount = fileContent[typeDefPosition + (int)MetadataTypesPositions.TypeDef.InstanceFieldsCount];

            GetFields(firstStaticFieldIndex, staticFieldsCount, firstInstanceFieldIndex, instanceFieldsCount, out List<TypeDefinition.FieldDefinition> staticFields, out List<TypeDefinition.FieldDefinition> instanceFields);

            return new TypeDefinition(fullName, virtualMethods, instanceMethods, staticMethods, staticFields, instanceFields);
        }

        /// <summary>
        /// Follows the enclosing-type chain for at most rowCount + 1 steps. A chain with no cycle
        /// must reach 0xFFFF within rowCount steps, because more steps would revisit a row. For
        /// example, if row 3 is enclosed by 5 and row 5 by 3, the loop never meets 0xFFFF and
        /// returns true. A row that falls outside the file ends the search with false.
        /// </summary>
        private bool HasEnclosingTypeCycle(int typePosition)
        {
            int tableTypeDef = startOfTables[(int)MetadataConstants.MetadataTables.TypeDef];
            int typeDefSize = (int)MetadataConstants.NanoFrameworkStructureTableSize.TypeDef;
            int typesDefTableCount = (startOfTables[(int)MetadataConstants.MetadataTables.FieldDef] - tableTypeDef) / typeDefSize;
            int current = typePosition;
            for (int step = 0; step <= typesDefTableCount; step++)
            {
                // The position is computed as a long, so the bounds check compares values without
                // Int32 overflow.
                long position = tableTypeDef + (long)current * typeDefSize;
                if (position < 0 || position + typeDefSize > fileContent.Length) return false;
                var indexEncloser = BitConverter.ToUInt16(fileContent, (int)position + (int)MetadataTypesPositions.TypeDef.EnclosingType);
                if (indexEncloser == UInt16.MaxValue) return false;
                current = indexEncloser;
            }
            return true;
        }

        /// <summary>
        /// Static fields are kept only with Public scope, while instance fields are kept with
        /// Public or Assembly scope. Each FieldDef row is 8 bytes with UInt16 flags at offset 6, so
        /// firstStaticFieldIndex 3, for example, starts 24 bytes into the table.
        /// </summary>
        private void GetFields(ushort firstStaticFieldIndex, byte staticFieldsCount, ushort firstInstanceFieldIndex, byte instanceFieldsCount, out List<TypeDefinition.FieldDefinition> staticFields, out List<TypeDefinition.FieldDefinition> instanceFields)
        {
            staticFields = new List<TypeDefinition.FieldDefinition>();
            instanceFields = new List<TypeDefinition.FieldDefinition>();

            int fieldPosition = startOfTables[(int)MetadataConstants.MetadataTables.FieldDef] + firstStaticFieldIndex * (int)MetadataConstants.NanoFrameworkStructureTableSize.FieldDef;
            for (int staticFieldIndex = 0; staticFieldIndex < staticFieldsCount; staticFieldIndex++)
            {
                var nameIndex = BitConverter.ToUInt16(fileContent, fieldPosition);
                var name = NanoStringsConstants.TryGetString(nameIndex) ?? ExtractString(nameIndex);

                var flags = BitConverter.ToUInt16(fileContent, fieldPosition + (int)MetadataTypesPositions.FieldsDef.Flags);
                if ((flags & (ushort)nanoFieldsFlags.FD_ScopeMask) == (ushort)nanoFieldsFlags.FD_Scope_Public)
                {
                    staticFields.Add(new TypeDefinition.FieldDefinition(name));
                }
                // The position advances for every row, skipped or kept, so the next row stays
                // aligned.
                fieldPosition += (int)MetadataConstants.NanoFrameworkStructureTableSize.FieldDef;
            }


            fieldPosition = startOfTables[(int)MetadataConstants.MetadataTables.FieldDef] + firstInstanceFieldIndex * (int)MetadataConstants.NanoFrameworkStructureTableSize.FieldDef;
            for (int instanceFieldIndex = 0; instanceFieldIndex < instanceFieldsCount; instanceFieldIndex++)
            {
                var nameIndex = BitConverter.ToUInt16(fileContent, fieldPosition);
                var name = NanoStringsConstants.TryGetString(nameIndex) ?? ExtractString(nameIndex);

                var flags = (nanoFieldsFlags)(BitConverter.ToUInt16(fileContent, fieldPosition + (int)MetadataTypesPositions.FieldsDef.Flags) & (ushort)nanoFieldsFlags.FD_ScopeMask);
                if (flags == nanoFieldsFlags.FD_Scope_Public || flags == nanoFieldsFlags.FD_Scope_Assembly)
                {
                    instanceFields.Add(new TypeDefinition.FieldDefinition(name));
                }
                fieldPosition += (int)MetadataConstants.NanoFrameworkStructureTableSize.FieldDef;
            }
        }

        /// <summary>
        /// ExtractMethods returns the position just past its rows, so each group starts where the
        /// previous one ended. For example, with first index 2, one virtual and two instance
        /// methods, the static rows begin at row 5, that is, at table start + 5 × 16.
        /// </summary>
        private void GetMethods(ushort firstMethodIndex, byte virtualMethodCount, byte instanceMethodCount, byte staticMethodCount, out List<TypeDefinition.MethodDefinition> virtualMethods, out List<TypeDefinition.MethodDefinition> instanceMethods, out List<TypeDefinition.MethodDefinition> staticMethods)
        {
            virtualMethods = new List<TypeDefinition.MethodDefinition>();
            instanceMethods = new List<TypeDefinition.MethodDefinition>();
            staticMethods = new List<TypeDefinition.MethodDefinition>();
            int methodPosition = startOfTables[(int)MetadataConstants.MetadataTables.MethodDef] + firstMethodIndex * (int)MetadataConstants.NanoFrameworkStructureTableSize.MethodDef;

            methodPosition = ExtractMethods(virtualMethodCount, methodPosition, virtualMethods);
            methodPosition = ExtractMethods(instanceMethodCount, methodPosition, instanceMethods);
            ExtractMethods(staticMethodCount, methodPosition, staticMethods);
        }

        /// <summary>
        /// Each MethodDef row is 16 bytes, with UInt32 flags at offset 4 and a one-byte argument
        /// count at offset 9. Methods of Public, Family, Assem or FamORAssem scope are kept. The
        /// position advances past every row, including skipped ones, and is returned so the caller
        /// can continue from there.
        /// </summary>
        private int ExtractMethods(byte methodCount, int pos, List<TypeDefinition.MethodDefinition> methods)
        {
            for (int methodIndex = 0; methodIndex < methodCount; methodIndex++)
            {
                var nameIndex = BitConverter.ToUInt16(fileContent, pos);
                var name = NanoStringsConstants.TryGetString(nameIndex) ?? ExtractString(nameIndex);

                var flags = (nanoMethodsFlags)(BitConverter.ToUInt32(fileContent, pos + (int)MetadataTypesPositions.MethodsDef.Flags) & (uint)nanoMethodsFlags.MD_ScopeMask);
                if (flags == nanoMethodsFlags.MD_Scope_Public ||
                    flags == nanoMethodsFlags.MD_Scope_Family ||
                    flags == nanoMethodsFlags.MD_Scope_Assem ||
                    flags == nanoMethodsFlags.MD_Scope_FamORAssem)
                {
                    var argumentCount = fileContent[pos + (int)MetadataTypesPositions.MethodsDef.Arguments];
                    methods.Add(new TypeDefinition.MethodDefinition(name, argumentCount));
                }

                pos += (int)MetadataConstants.NanoFrameworkStructureTableSize.MethodDef;
            }
            return pos;
        }
        #endregion

        #region Public methods
        public Version GetAssemblyVersion()
        {
            // The assembly version is the 8 bytes at header offset 28.
            return ParseVersion(MetadataConstants.AssemblyVersionPosition);
        }

        public string GetAssemblyName()
        {
            // The assembly's own name is a UInt16 string index at header offset 36.
            var nameIndex = BitConverter.ToUInt16(fileContent, MetadataConstants.AssemblyNameIndexPosition);
            return Constants.NanoStringsConstants.TryGetString(nameIndex) ?? ExtractString(nameIndex);
        }

        public List<AssemblyReference> GetAssemblyReferences()
        {
            List<AssemblyReference> assemblyReferences = new List<AssemblyReference>();

            // AssemblyRef rows are 12 bytes each: a name index at offset 0 and an 8-byte version
            // at offset 4. They run from the AssemblyRef offset to the TypeRef offset.
            int pos = startOfTables[(int)MetadataConstants.MetadataTables.AssemblyRef];
            int endPos = startOfTables[(int)MetadataConstants.MetadataTables.TypeRef];

            while (pos < endPos)
            {
                var assemblyNameIndex = BitConverter.ToUInt16(fileContent, pos);
                var assemblyName = Constants.NanoStringsConstants.TryGetString(assemblyNameIndex) ?? ExtractString(assemblyNameIndex);
                var assemblyVersion = ParseVersion(pos + (int)MetadataTypesPositions.AssemblyRef.Version);

                assemblyReferences.Add(new AssemblyReference(assemblyName, assemblyVersion));
                pos += (int)MetadataConstants.NanoFrameworkStructureTableSize.AssemblyRef;
            }

            return assemblyReferences;
        }

        public List<TypeDefinition> GetTypeDefinitions()
        {
            int tableTypeDef = startOfTables[(int)MetadataConstants.MetadataTables.TypeDef];
            int endTableTypeDef = startOfTables[(int)MetadataConstants.MetadataTables.FieldDef];
            // The row count uses integer division of the span between the TypeDef and FieldDef
            // offsets. Excluded types are skipped, so positions in the returned list need not
            // match row indexes.
            int typesDefTableCount = (endTableTypeDef - tableTypeDef) / (int)MetadataConstants.NanoFrameworkStructureTableSize.TypeDef;

            List<TypeDefinition> typeDefinitions = new List<TypeDefinition>();
            for (int typeIndex = 0; typeIndex < typesDefTableCount; typeIndex++)
            {
                var typeDefinition = GetTypeAtPos(typeIndex);
                if (typeDefinition != null)
                    typeDefinitions.Add(typeDefinition);
            }

            return typeDefinitions;
        }

        public List<TypeReference> GetTypeReferences()
        {
            List<TypeReference> typeReferences = new List<TypeReference>();
            // TypeRef rows are 8 bytes: a name index at 0, a namespace index at 2 and a token at
            // 4. Every row is added, so list indexes equal row indexes, which the field and method
            // reference getters rely on.
            int typeRefPos = startOfTables[(int)MetadataConstants.MetadataTables.TypeRef];
            int endTypeRefPos = startOfTables[(int)MetadataConstants.MetadataTables.FieldRef];

            while (typeRefPos < endTypeRefPos)
            {
                var nameIndex = BitConverter.ToUInt16(fileContent, typeRefPos);
                var name = NanoStringsConstants.TryGetString(nameIndex) ?? ExtractString(nameIndex);

                var namespaceIndex = BitConverter.ToUInt16(fileContent, typeRefPos + (int)MetadataTypesPositions.TypeRef.NameSpace);
                var nameSpace = NanoStringsConstants.TryGetString(namespaceIndex) ?? ExtractString(namespaceIndex);

                var token = BitConverter.ToUInt16(fileContent, typeRefPos + (int)MetadataTypesPositions.TypeRef.Token);

                // When bit 0x8000 is set, the low 15 bits index an earlier entry of this list that
                // encloses the type. For example, 0x8002 refers to typeReferences[2], and the
                // namespace is ignored. The index is looked up in the list built so far, so the
                // encloser must come earlier in the table.
                if ((token & 0x8000) == 0x8000)
                {
                    int typeReferenceIndex = token & 0x7fff;

                    var typeReference = typeReferences[typeReferenceIndex];
                    // As for nested definitions, the encloser's full name and the name are joined by a dot.
                    typeReferences.Add(new TypeReference($"{typeReference.Name}.{name}"));
                }
                else
                {
                    string fullName = ParseName(name, nameSpace);
                    typeReferences.Add(new TypeReference(fullName));
                }

                typeRefPos += (int)MetadataConstants.NanoFrameworkStructureTableSize.TypeRef;
            }

            return typeReferences;
        }

        public List<FieldReference> GetFieldReferences()
        {
            List<FieldReference> fieldReferences = new List<FieldReference>();

            // Type references are rebuilt on each call so that the owner index of a row can be
            // resolved to a full type name.
            List<TypeReference> typeReferences = GetTypeReferences();

            int fieldRefPos = startOfTables[(int)MetadataConstants.MetadataTables.FieldRef];
            int endFieldRefPos = startOfTables[(int)MetadataConstants.MetadataTables.MethodRef];

            // Each 8-byte FieldRef row holds a name index at 0 and an owner TypeRef index at 2.
            // The result is the owner's full name plus "." plus the field name.
            while (fieldRefPos < endFieldRefPos)
            {
                var nameIndex = BitConverter.ToUInt16(fileContent, fieldRefPos);
                var name = NanoStringsConstants.TryGetString(nameIndex) ?? ExtractString(nameIndex);

                var enclosingTypeIndex = BitConverter.ToUInt16(fileContent, fieldRefPos + (int)MetadataTypesPositions.FieldRef.Owner);
                string enclosingTypeName = typeReferences[enclosingTypeIndex].Name;

                string fullFieldName = ParseName(name, enclosingTypeName);

                fieldReferences.Add(new FieldReference(fullFieldName));

                fieldRefPos += (int)MetadataConstants.NanoFrameworkStructureTableSize.FieldRef;
            }

            return fieldReferences;
        }

        public List<MethodReference> GetMethodReferences()
        {
            List<MethodReference> methodReferences = new List<MethodReference>();

            List<TypeReference> typeReferences = GetTypeReferences();

            int methodRefPos = startOfTables[(int)MetadataConstants.MetadataTables.MethodRef];
            // MethodRef rows end where the TypeDef table begins, following the enum order. Each
            // 8-byte row holds a name index at 0 and a container TypeRef index at 2.
            int methodRefEndTablePos = startOfTables[(int)MetadataConstants.MetadataTables.TypeDef];

            while (methodRefPos < methodRefEndTablePos)
            {
                var nameIndex = BitConverter.ToUInt16(fileContent, methodRefPos);
                var name = NanoStringsConstants.TryGetString(nameIndex) ?? ExtractString(nameIndex);

                var enclosingTypeIndex = BitConverter.ToUInt16(fileContent, methodRefPos + (int)MetadataTypesPositions.MethodRef.Container);
                string enclosingTypeName = typeReferences[enclosingTypeIndex].Name;

                string fullMethodName = ParseName(name, enclosingTypeName);

                methodReferences.Add(new MethodReference(fullMethodName));
                methodRefPos += (int)MetadataConstants.NanoFrameworkStructureTableSize.MethodRef;
            }

            return methodReferences;
        }
        #endregion

        #region Fields
        /// <summary>
        /// False when the header, the table-offset range check or the assembly CRC failed.
        /// </summary>
        public bool IsValid => isValid;
        private readonly byte[] fileContent;
        private bool isValid;

        /// <summary>
        /// One offset per MetadataTables member, in ordinal order. It is filled only after the
        /// header check passes; otherwise it keeps its default values.
        /// </summary>
        public int[] startOfTables = new int[Enum.GetNames(typeof(MetadataConstants.MetadataTables)).Length];
        #endregion
    }
}
