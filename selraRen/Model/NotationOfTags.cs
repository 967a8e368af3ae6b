/*
 * Turns an element's tags into nested serializable forms and reads them back. An element form
 * holds the persistent id, each tag form holds namespace, name and flags, and each tag's single
 * child form holds a type name and the raw value. WithTags writes this layout, and ExtractTags
 * checks and rebuilds it, dropping single tags that fail the checks. The names in RemoteTypeIds
 * link the two sides, so renaming one stops older forms from being read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Framework.Serialization;

namespace selraRen.Model {
    public static class NotationOfTags {
        public static SerializableForm WithTags(this SerializableForm.StaticExtensionAnchor _,
            ulong elementPersistentId, params Tag[] tags) {
            SerializableForm ValueForm(IValue toBeSerialized) => new SerializableForm(
                Form.ValueMarker,
                new[] {
                    RemoteTypeId(toBeSerialized),
                    toBeSerialized.TheValueObject
                });

            // Any IValue type not listed falls back to Marker, and reading a Marker yields
            // Value.None, so such a value does not survive a round trip.
            static string RemoteTypeId(IValue ofValue) {
                return ofValue switch {
                    Value.Marker _ => RemoteTypeIds.Marker,
                    Value.Boolean _ => RemoteTypeIds.Boolean,
                    Value.Double _ => RemoteTypeIds.Double,
                    Value.Integer _ => RemoteTypeIds.Integer,
                    Value.Text _ => RemoteTypeIds.String,
                    Value.IdReference _ => RemoteTypeIds.IdReference,
                    Value.Enum _ => RemoteTypeIds.Enum,
                    _ => RemoteTypeIds.Marker
                };
            }

            // Its data holds only the persistent id, matching the single-entry check in
            // ExtractTags.
            SerializableForm stored = new(Form.ElementMarker, new object[] { elementPersistentId }, new SerializableCollection());

            foreach (var tag in tags) {
                // Tag form data holds namespace, name and uint flags, as ExtractSingleTag reads them.
                var formOfTag = new SerializableForm(Form.TagMarker, new object[] { tag.Namespace, tag.Name, (uint)tag.Properties });

                formOfTag.elements = new SerializableCollection(new[] {
                    ValueForm(tag.Content)
                });

                stored.elements.Add(formOfTag);
            }

            return stored;
        }

        private static class RemoteTypeIds {
            public const string String = "String";

            public const string Integer = "Integer";

            public const string Double = "Double";

            public const string Boolean = "Boolean";

            public const string Marker = "Marker";

            public const string IdReference = "IdReference";

            public const string Enum = "Enum";
        }

        /// <summary>
        /// These are the counts of data entries that a tag form (namespace, name, flags) and an
        /// element form (persistent id) must have.
        /// </summary>
        private const int amountOfIdsFields = 3;
        private const int amountOfData = 1;

        public static bool ExtractTags(this SerializableForm serializableForm, out Tag[] extracted) {
            extracted = null;
            if (serializableForm == null || serializableForm.data == null ||
                serializableForm.marker != Form.ElementMarker || serializableForm.data.Length != amountOfData) {
                return false;
            }

            // A non-ulong id, a null element collection or a child that is not a SerializableForm
            // throws, and the catch turns that into false for the whole element. A child that
            // merely fails ExtractSingleTag is only skipped.
            try {
                var persistentElementId = (ulong) serializableForm.data[0];
                List<Tag> tagItems = new List<Tag>();

                foreach (object item in serializableForm.elements) {
                    if (ExtractSingleTag((SerializableForm) item, persistentElementId, out var tag)) {
                        tagItems.Add(tag);
                    }
                }

                extracted = tagItems.ToArray();

                return true;
            }
            catch {
                return false;
            }
        }

        private static bool
            ExtractSingleTag(
                this SerializableForm anyForm, ulong persistentId,
                out Tag extracted)
        {
            extracted = null;

            // Checks run in order and stop at the first failure. The flags must be a boxed uint
            // exactly, so flags stored as an int are rejected.
            if (
                anyForm == null ||
                anyForm.marker != Form.TagMarker ||
                anyForm.data == null ||
                anyForm.data.Length != amountOfIdsFields ||
                anyForm.elements == null ||
                anyForm.elements.Count != 1 ||
                !anyForm.elements.First().ExtractValue(persistentId, out var value) ||
                anyForm.data[0] is not string @namespace ||
                anyForm.data[1] is not string id ||
                anyForm.data[2] is not uint flags ||
                string.IsNullOrEmpty(@namespace) ||
                string.IsNullOrEmpty(id)) {
                return false;
            }

            extracted = Tag.Create(@namespace, id, value, (TagProperties) flags);

            return true;
        }

        private static bool ExtractValue(this SerializableForm theForm, ulong persistentId, out IValue extracted) {
            extracted = null;
            if (theForm.marker != Form.ValueMarker) {
                return false;
            }

            // The casts unbox, so each value must have the exact type its case expects; an Integer
            // held as a boxed long throws here and the tag is rejected. An unknown type name gives
            // null and therefore false.
            try {
                var type = theForm.data[0] as string;
                extracted = type switch {
                    RemoteTypeIds.Boolean => new Value.Boolean((bool) theForm.data[1]),
                    RemoteTypeIds.Double => new Value.Double((double) theForm.data[1]),
                    RemoteTypeIds.Integer => new Value.Integer((int) theForm.data[1]),
                    RemoteTypeIds.String => new Value.Text((string) theForm.data[1]),
                    RemoteTypeIds.IdReference => new Value.IdReference((string) theForm.data[1]),
                    RemoteTypeIds.Enum => new Value.Enum((string) theForm.data[1]),
                    RemoteTypeIds.Marker => Value.None,
                    _ => null
                };
            }
            catch {
                extracted = null;
            }

            return extracted != null;
        }
    }
}
