/*
 * Holds one referenced assembly's name and version, as read by PEParser.GetAssemblyReferences.
 */
using System;

namespace PEUtilities
{
    public class AssemblyReference
    {
        public string Name { get; set; }
        public Version Version { get; set; }

        public AssemblyReference(string name, Version version)
        {
            Name = name;
            Version = version;
        }
    }
}
