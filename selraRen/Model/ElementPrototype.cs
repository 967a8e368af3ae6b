/*
 * Exposes a parsed element schema as a read-only view over a mutable record that the parsing code
 * fills in. The view only reads that record. Two prototypes count as equal when their assembly and
 * class names match, whatever their id, category or slots.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Framework.Serialization;


namespace selraRen.Model
{
    public class ElementPrototype
    {
        public string ClassName => data.className;
        public string LibraryNameForAddRequest => data.libraryNameUsedForAddRequest;
        public string AssemblyName => data.assemblyName;
        public Kind Category => data.category;

        internal ushort Id => data.id;
        public IReadOnlyCollection<NeeAttribute> Attributes => Array.AsReadOnly(data.attributes);
        /// <summary>
        /// Builds a new list from the slots array on every access, so callers can't alter the
        /// stored array, but each read makes a copy.
        /// </summary>
        public IReadOnlyList<NeeSlot> Slots => data.slots.ToList();
        public IReadOnlyList<string> Interfaces => data.interfaces;
        public IReadOnlyList<NeeAction> Actions => data.actions;

        public SerializableForm RawData => data.rawData;

        readonly WriteablePrototype data;
        public Dictionary<string, object> ExtendedData = new Dictionary<string, object>();

        internal ElementPrototype(WriteablePrototype withData) => data = withData;
        
        public override bool Equals(object obj)
        {
            var other = obj as ElementPrototype;

            return other is object &&
                   other.AssemblyName == AssemblyName &&
                   other.ClassName == ClassName;
        }

        /// <summary>
        /// Hashes the joined assembly and class names, the same two fields that Equals compares, so
        /// equal prototypes hash alike.
        /// </summary>
        public override int GetHashCode() => (AssemblyName + ClassName).GetHashCode();

        public override string ToString() => $"{ClassName} : {AssemblyName} [{Category}]";
        
        public enum Kind
        {
            Service,
            Component,
            Extension
        }
    }


    /// <summary>
    /// Mutable record that the schema parsers fill field by field before wrapping it in an
    /// ElementPrototype.
    /// </summary>
    class WriteablePrototype
    {
        public string className;
        public string assemblyName;
        public string libraryNameUsedForAddRequest;
        public ushort id;
        public ElementPrototype.Kind category;
        public SerializableForm rawData;

        public NeeAttribute[] attributes;
        public NeeSlot[] slots;
        public NeeAction[] actions;
        public string[] interfaces;
    }
}
