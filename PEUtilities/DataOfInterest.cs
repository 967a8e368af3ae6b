/*
 * Plain data holders that PEParser fills with an assembly's visible types and their methods and
 * fields. JsonInformations groups an assembly name and version with such a list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PEUtilities
{
    public class TypeDefinition
    {
        public class MethodDefinition
        {
            public string Name { get; set; }
            /// <summary>
            /// Copied from the byte at the Arguments offset of a method row, so its value is 0 to
            /// 255.
            /// </summary>
            public byte ArgumentsCount { get; set; }

            public MethodDefinition(string withName, byte withArgumentsCount)
            {
                Name = withName;
                ArgumentsCount = withArgumentsCount;
            }
        }

        public class FieldDefinition
        {
            public string Name { get; set; }

            public FieldDefinition(string name)
            {
                Name = name;
            }
        }

        /// <summary>
        /// Holds a full name: the namespace plus the name, or, for a nested type, the encloser's
        /// full name plus the name.
        /// </summary>
        public string Name { get; set; }
        public List<MethodDefinition> VirtualMethods { get; set; }
        public List<MethodDefinition> InstanceMethods { get; set; }
        public List<MethodDefinition> StaticMethods { get; set; }
        public List<FieldDefinition> StaticFields { get; set; }
        public List<FieldDefinition> InstanceFields { get; set; }

        /// <summary>
        /// A list argument that is null or empty leaves its property null, so consumers see null
        /// and never an empty list. Non-empty lists are stored by reference, not copied.
        /// </summary>
        public TypeDefinition(string name, List<MethodDefinition> virtualMethods, List<MethodDefinition> instanceMethods, List<MethodDefinition> staticMethods, List<FieldDefinition> staticFields, List<FieldDefinition> instanceFields)
        {
            Name = name;
            if (virtualMethods != null && virtualMethods.Count() > 0)
                VirtualMethods = virtualMethods;
            if (instanceMethods != null && instanceMethods.Count() > 0)
                InstanceMethods = instanceMethods;
            if (staticMethods != null && staticMethods.Count() > 0)
                StaticMethods = staticMethods;
            if (staticFields != null && staticFields.Count() > 0)
                StaticFields = staticFields;
            if (instanceFields != null && instanceFields.Count() > 0)
                InstanceFields = instanceFields;
        }
    }

    public class JsonInformations
    {
        public string Name { get; }
        public Version Version { get; }
        public List<TypeDefinition> TypeDefinitions { get; }

        public JsonInformations(string name, Version version, List<TypeDefinition> typeDefinitions)
        {
            Name = name;
            Version = version;
            TypeDefinitions = typeDefinitions;
        }
    }
}
