/*
 * Holds a device's trends, schema and list of application elements, and provides first-match
 * lookups over them. FindElement searches the element list by prototype and an optional name.
 * FindPrototype searches the schema's libraries by class name and an optional library name. Code
 * elsewhere in the assembly fills the internal list, and Application exposes it read-only.
 */
using System;
using System.Collections.Generic;

namespace selraRen.Model
{
    public class DeviceCache
    {
        public TrendsCache Trends { get; } = new TrendsCache();

        /// <summary>
        /// AsReadOnly wraps the list rather than copying it, so callers see later additions but
        /// cannot modify it. A null field yields an empty sequence.
        /// </summary>
        public IEnumerable<Element> Application { get { return (_application ?? new List<Element>()).AsReadOnly(); } }

        public SchemaCache Schema { get; } = new SchemaCache();

        /// <summary>
        /// Returns the first match in list order. A null name accepts any element of the prototype,
        /// and found is null whenever false is returned.
        /// </summary>
        public bool FindElement(out Element found, ElementPrototype ofType, string name = null)
        {
            foreach (Element element in _application)
            {
                if (element.Prototype.Equals(ofType))
                {
                    if (name == null || element.Name == name)
                    {
                        found = element;
                        return true;
                    }
                }
            }
            found = null;
            return false;
        }

        /// <summary>
        /// Libraries are searched in schema order, so an earlier library wins when several define
        /// the same class name. A null libraryName searches every library.
        /// </summary>
        public bool FindPrototype(out ElementPrototype found, string className, string libraryName = null)
        {
            foreach (Library library in Schema.Libraries)
            {
                if (libraryName == null || libraryName == library.Name)
                {
                    foreach (ElementPrototype item in library.Content())
                    {
                        if (item.ClassName == className)
                        {
                            found = item;
                            return true;
                        }
                    }
                }
            }
            found = null;
            return false;
        }

        internal List<Element> _application = new List<Element>();
    }
}
