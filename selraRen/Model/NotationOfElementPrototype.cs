/*
 * Parses element schema forms into ElementPrototype objects, with the marker choosing the layout.
 * Component and service forms keep the id and interfaces at data[4] and data[5]; extension forms
 * keep them at data[6] and data[7]. Both take the full class name from data[1], attributes from
 * data[3], and slots and actions from the nested elements. The class name's namespace is matched
 * against the known libraries to set the assembly name and the add-request name.
 */
using Framework.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;

namespace selraRen.Model
{
    static class NotationOfElementPrototype
    {
        /// <summary>
        /// Any exception thrown while parsing gives false and a null prototype.
        /// </summary>
        internal static bool ExtractElementSchema(this SerializableForm form, List<Library> knownLibraries, out ElementPrototype extracted)
        {
            try
            {
                extracted = new ElementPrototype(TryParse(form, knownLibraries));
                return true;
            }
            catch (Exception)
            {
                extracted = null;
                return false;
            }
        }

        static WriteablePrototype TryParse(SerializableForm rawData, List<Library> knownLibraries)
        {
            return rawData.marker switch 
                                      {
                                              DataMarker.ComponentSchema or DataMarker.ServiceSchema => TryParseElement(rawData, knownLibraries),
                                              DataMarker.ExtensionSchema => TryParseExtension(rawData, knownLibraries),
                                              _ => throw new ArgumentException($"Wrong marker for schema: {rawData.marker}")
                                      };
        }

        static WriteablePrototype TryParseElement (SerializableForm formToParse, List<Library> knownLibraries)
        {
            WriteablePrototype prototype = new WriteablePrototype();
            prototype.rawData = formToParse;
            (prototype.className, prototype.assemblyName, prototype.libraryNameUsedForAddRequest) = ParseClassAndNamespace(formToParse.data[1], knownLibraries);
            // Unboxing cast: data[4] must hold a boxed ushort, or parsing throws and extraction
            // fails.
            prototype.id = (ushort) formToParse.data[4];
            prototype.category = formToParse.marker switch 
                                 {
                                         DataMarker.ComponentSchema => ElementPrototype.Kind.Component,
                                         DataMarker.ServiceSchema => ElementPrototype.Kind.Service,
                                         _ => throw new ArgumentException()
                                 };

            prototype.attributes = NotationOfAttribute.ExtractAttributes(formToParse.data[3]);
            NotationOfSlotSchema.ExtractSlotsPrototypes(formToParse.elements, out prototype.slots, out prototype.actions);
            // A missing or non-array value gives an empty interface list instead of null.
            prototype.interfaces = formToParse.data[5] as string[] ?? new string[0];

            return prototype;
        }

        static WriteablePrototype TryParseExtension(SerializableForm formToParse, List<Library> knownLibraries)
        {
            WriteablePrototype prototype = new WriteablePrototype();
            prototype.rawData = formToParse;
            (prototype.className, prototype.assemblyName, prototype.libraryNameUsedForAddRequest) = ParseClassAndNamespace(formToParse.data[1], knownLibraries);
            
            prototype.category = ElementPrototype.Kind.Extension;
            // As for components, the id must be a boxed ushort.
            prototype.id = (ushort) formToParse.data[6];
            prototype.attributes = NotationOfAttribute.ExtractAttributes(formToParse.data[3]);
            prototype.interfaces = formToParse.data[7] as string[] ?? new string[0];

            NotationOfSlotSchema.ExtractSlotsPrototypes(formToParse.elements, out prototype.slots, out prototype.actions);
            return prototype;
        }

        static (string className, string assemblyName, string libraryNameUsedForAddRequest) ParseClassAndNamespace(object info, List<Library> knownLibraries)
        {
            string fullNamespaceWithClass = info.ToString();
            // For "A.B.Widget" the class is "Widget" and the namespace is the first 10 - 6 - 1 = 3
            // characters, "A.B". A name without a dot makes the length negative, so Substring
            // throws and the element is not extracted.
            string onlyClassName = fullNamespaceWithClass.Split('.').Last();
            string namespaceName = fullNamespaceWithClass.Substring(0, fullNamespaceWithClass.Length - onlyClassName.Length -1);

            // Substring match in list order: the first library whose Name occurs anywhere in the
            // namespace wins, so a shorter name contained in a longer one can match first.
            Library library = knownLibraries.FirstOrDefault(lib => namespaceName.Contains(lib.Name));
            string libraryNameUsedForAddRequest = "";
            if (library != null)
            {
                // The assembly name becomes the library's name rather than the namespace, which
                // Library.Content relies on to group elements.
                namespaceName = library.Name;
                libraryNameUsedForAddRequest = library.NameUsedInAddRequest;
            }
            else
            {
                // Unmatched elements keep the namespace as their assembly name and get an empty
                // add-request name.
                Console.WriteLine("unknown library: " + namespaceName);
            }

            return (onlyClassName, namespaceName, libraryNameUsedForAddRequest);
        }

    }
}
