/*
 * Models code libraries reported by a device and parses them from serialized forms. A
 * LibrarySchema form yields a new Library bound to the shared SchemaCache. A LibraryData form
 * either updates the version of a cached library with the same name or appends a new one. A
 * Library stores no element list of its own; it filters the cache's elements by its name on each
 * query.
 */
using Framework.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;

namespace selraRen.Model
{
    public class Library
    {
        readonly SchemaCache dataStore;
        /// <summary>
        /// Held by value and not readonly, so AdjustVersion changes this library's own copy of the
        /// struct.
        /// </summary>
        LibraryInfo writeable;

        public string Name => writeable.name;
        public string NameUsedInAddRequest => writeable.nameUsedInAddRequest;
        public Version Version => writeable.version;
        public bool ShouldBeVisible => writeable.shouldBeVisible;
        public bool IsDeliveredWithSystem => writeable.isPartOfMainPackage;

        Library()
        {
        }

        internal Library(LibraryInfo details, SchemaCache storage)
        {
            writeable = details;
            dataStore = storage;
        }

        internal void AdjustVersion(Version newInfo) => writeable.version = newInfo;

        /// <summary>
        /// Matches on AssemblyName, which the element parser sets to a known library's Name when it
        /// finds one, so elements from unmatched namespaces belong to no library.
        /// </summary>
        public IEnumerable<ElementPrototype> Content() => dataStore.Elements.Where(prototype => prototype.AssemblyName == Name);

        /// <summary>
        /// A prototype matches only if its category appears in ofCategory, so a call with no
        /// categories finds nothing; returns null when nothing matches.
        /// </summary>
        internal ElementPrototype FindPrototypeWithId(ushort id, params ElementPrototype.Kind[] ofCategory) => dataStore.Elements.FirstOrDefault(prototype => prototype.Id == id && ofCategory.Contains(prototype.Category));

        public override string ToString() => $"{Name}[visible: {ShouldBeVisible}]: {Version} ";
    }

    internal struct LibraryInfo
    {
        internal string name;
        internal Version version;
        internal bool shouldBeVisible;
        internal bool isPartOfMainPackage;
        internal string nameUsedInAddRequest;

        /// <summary>
        /// Lowercase names, checked against the lowercased library name to set isPartOfMainPackage.
        /// </summary>
        internal static readonly List<string> hardcoupledWithCore = new List<string>()
                                                                        {
                                                                            "framework.sdk",
                                                                            "framework.core",
                                                                            "library.core",
                                                                            "library.bacnet",
                                                                            "library.modbus",
                                                                            "library.schedules",
                                                                            "library.io"
                                                                        };
    }

    static class NotationOfLibrary
    {
        /// <summary>
        /// Any failure while parsing, including a wrong marker, gives false with extracted set to
        /// null.
        /// </summary>
        public static bool ExtractLibraryFromSchema(this SerializableForm dataForm, SchemaCache dataStore, out Library extracted)
        {
            try
            {
                LibraryInfo details = TryParseLibrary(dataForm);
                extracted = new Library(details, dataStore);
                return true;
            }
            catch (Exception)
            {
                extracted = null;
                return false;
            }
        }

        static LibraryInfo TryParseLibrary (SerializableForm data)
        {
            if (data.marker != DataMarker.LibrarySchema)
            {
                throw new ArgumentException($"Wrong data marker: {data?.marker}");
            }

            // For a first value such as "Lib.A, Version=1.2.0", names[0] gives the name "Lib.A"
            // and the text after the last '=' in names[1] gives version 1.2.0. A value with no
            // comma throws on names[1], and the extraction fails.
            string[] names = data.data[0].ToString().Split(',');
            LibraryInfo library = new LibraryInfo();
            
            // The whole unsplit first value is kept as the name used for add requests.
            library.nameUsedInAddRequest = data.data[0].ToString();
            library.shouldBeVisible = Convert.ToBoolean(data.data[1]);
            library.name = names[0].Trim();
            library.version = Version.Parse(names[1].Split('=').Last().Trim());
            library.isPartOfMainPackage = LibraryInfo.hardcoupledWithCore.Contains(library.name.ToLower());

            return library;
        }

        /// <summary>
        /// Returns false if parsing or applying the version throws.
        /// </summary>
        public static bool ExtractLibraryVersion (this SerializableForm dataForm, SchemaCache toBeUpdated)
        {
            try
            {
                var (name, version) = TryParseVersion(dataForm);
                ApplyLibraryVersion(name, version, toBeUpdated);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        static (string name, Version version) TryParseVersion (SerializableForm data)
        {
            if (data.marker != DataMarker.LibraryData)
            {
                throw new Exception("Wrong marker");
            }

            string name = data.data[0].ToString();
            // data[1] must be version text that Version.Parse accepts, such as "2.1"; otherwise
            // the exception makes ExtractLibraryVersion return false.
            Version version = Version.Parse(data.data[1].ToString());
            return (name, version);
        }

        static void ApplyLibraryVersion (string name, Version version, SchemaCache toBeUpdated)
        {
            // Names are compared exactly and case-sensitively, and the first library with that
            // name is updated.
            Library found = toBeUpdated.Libraries.FirstOrDefault(library => library.Name == name);
            if (found == null)
            {
                AddNewLibrary(name, version, toBeUpdated);
                return;
            }

            found.AdjustVersion(version);
        }

        static void AddNewLibrary (string name, Version version, SchemaCache toBeUpdated)
        {
            // Libraries known only from version data are marked visible and not part of the main
            // package, and they get no add-request name. The cast below needs the cache to expose
            // its libraries as a List<Library>; otherwise it throws and ExtractLibraryVersion
            // returns false.
            LibraryInfo library = new LibraryInfo
                                          {
                                              name = name,
                                              version = version,
                                              isPartOfMainPackage = false,
                                              shouldBeVisible = true
                                          };
            ((List<Library>) toBeUpdated.Libraries).Add(new Library(library, toBeUpdated));
        }
    }
}
