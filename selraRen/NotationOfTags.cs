/*
 * Converts tags with typed values to and from SerializableForm. WithTags writes a viewProperties
 * form holding the persistent id. It adds one viewElement child per tag, carrying the tag name and
 * a single value child made of a type id and the raw value. ExtractTags walks those children
 * through ExtractSingleTag and ExtractValue and skips malformed tags. Value type ids not known
 * here go to readers registered in CustomReaders, with Values.None as the fallback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Framework.Serialization;
using selraRen.Model;
using static selraRen.Model.Value;
using Values = selraRen.Model.Value;

namespace selraRen
{
    /// <summary>
    /// Translation between iFix tag objects and data exchange
    /// </summary>
    public static class NotationOfTags
    {
        #region producing SerializableForm

        /// <summary>
        /// These type ids go into slot 0 of a value form, and ExtractValue matches the same
        /// strings, so changing one stops forms written with the old string from being read.
        /// </summary>
        private static class RemoteTypeIds
        {
            public const string constNr 	= "NumericConst";
            public const string constBit 	= "BinaryConst";
            public const string constTime 	= "TimeConst";
            public const string constTxt	= "TextConst";
            public const string constId 	= "ReferenceConst";
            public const string nothing 	= "NoValue";
        }

        public static SerializableForm WithTags (this SerializableForm.StaticExtensionAnchor e, 
                                                 ulong elementPersistentId, params Model.Tag[] tags)
        {
            SerializableForm ValueForm(IValue toBeSerialized) 
            {
                // Slot 1 holds the raw value object, which ExtractValue later casts by its exact
                // type.
                return new SerializableForm(DataMarker.value,
                                            new object[]{ RemoteTypeId(toBeSerialized), toBeSerialized.TheValueObject });

            }
            string RemoteTypeId(IValue ofValue)
            {
                // Checked in order; a value that matches none of these types is written as NoValue
                // and read back as Values.None.
                return 
                    ofValue is Number     ? RemoteTypeIds.constNr :
                    ofValue is Text       ? RemoteTypeIds.constTxt :
                    ofValue is Values.Boolean ? RemoteTypeIds.constBit :
                    ofValue is Identifier ? RemoteTypeIds.constId :
                    ofValue is Date       ? RemoteTypeIds.constTime :
                    RemoteTypeIds.nothing;
            }
            SerializableForm serializableForm =
                new SerializableForm(DataMarker.viewProperties, new object[]{ elementPersistentId },
                    new SerializableCollection());
            
            foreach (Model.Tag tag in tags)
            {
                SerializableForm tagForm =
                    new SerializableForm(DataMarker.viewElement, new object[]{ tag.Name },
                        new SerializableCollection(ValueForm(tag.Content)));
                serializableForm.elements.Add(tagForm);
            }
            return serializableForm;
        }
        
        #region value notation through plugins

        public delegate Values.CustomReadonlyText.ValueDescriptionProvider
            ValueNotationReader (object[] valueData, ulong persistentId);
        
        /// <summary>
        /// Static and shared by all callers, keyed by value type id and filled from outside this
        /// class.
        /// </summary>
        public static readonly Dictionary<string, ValueNotationReader> CustomReaders =
            new Dictionary<string, ValueNotationReader>();
        
        public static IValue TryUseCustomReader (string typeIdentifier, ulong persistentId, object[] withData)
        {
            // An unknown id, a registered null delegate, or a reader that returns null all give
            // Values.None.
            if (!CustomReaders.ContainsKey(typeIdentifier))
                return Fallback();

            Values.CustomReadonlyText.ValueDescriptionProvider provider =
                CustomReaders[typeIdentifier]?.Invoke(withData, persistentId);
            return provider == null ? Fallback() : new Values.CustomReadonlyText(provider);

            IValue Fallback () => Values.None;
        }
        
        #endregion

        #endregion

        #region getting Tags from SerializableForm

        /// <summary>
        /// Extraction of tag objects from SerializableForm data container
        /// </summary>
        /// <remarks>
        /// Format of data form:
        /// [viewProperties, &lt;persistent ID>]
        /// -> viewElement, [&lt;tag label>], [value type info, &lt;value data>]
        /// </remarks>
        /// <param name="serializableForm">container where serialized tag data is stored</param>
        /// <param name="extracted">array of <see cref="Model.Tag"/>, or null if failed</param>
        /// <returns>true if something could be extracted from the given form</returns>
        public static bool ExtractTags (this SerializableForm serializableForm, out Model.Tag[] extracted)
        {
            extracted = null;
            // Exactly one data entry is required, so a form with extra slots is rejected whole.
            if (serializableForm == null || serializableForm.data == null ||
                serializableForm.marker != DataMarker.viewProperties ||
                serializableForm.data.Length != 1)
            {
                return false;
            }
            try 
            {
                // Must be a boxed ulong; any other numeric type throws and the method returns
                // false.
                ulong persistentId =(ulong)serializableForm.data[0];
                List<Model.Tag> found = new List<Model.Tag>();
                // A null element list throws and gives false. Children that fail ExtractSingleTag
                // are skipped, so a form holding only bad tags still returns true with an empty
                // array.
                foreach (object element in serializableForm.elements)
                {
                    if (ExtractSingleTag((SerializableForm)element, persistentId, out Model.Tag found1))
                    {
                        found.Add(found1);
                    }
                }
                extracted = found.ToArray();
                return true;
            }
            catch{}
            return false;
        }

        private static bool ExtractSingleTag (this SerializableForm anyForm, ulong persistentId,
                                              out Model.Tag extracted)
        {
            extracted = null;
            // The value is extracted before the label is checked, so a custom reader may run for a
            // tag whose label is then rejected. A tag needs exactly one data slot holding a
            // non-empty string and exactly one child.
            if (anyForm == null || anyForm.marker != DataMarker.viewElement ||
                anyForm.data == null || anyForm.data.Length != 1 ||
                anyForm.elements == null || anyForm.elements.Count != 1 ||
                !ExtractValue(anyForm.elements.First(), persistentId, out IValue theValue) ||
                !(anyForm.data[0] is string label) || string.IsNullOrEmpty(label))
            {
                return false;
            }
            extracted = Model.Tag.Create(label, theValue);
            return true;
        }

        private static bool ExtractValue (this SerializableForm theForm, ulong persistentId, 
                                          out IValue extracted)
        {
            extracted = null;
            if (theForm.marker != DataMarker.value)
                return false;

            try
            {
                // A missing or non-string id gives null and falls through to the custom reader
                // branch, where CustomReaders.ContainsKey(null) throws and the catch makes the
                // result false.
                string valueTypeId		= theForm.data[0] as string;
                extracted = valueTypeId switch 
                {
                    RemoteTypeIds.constBit  => new Values.Boolean((bool)theForm.data[1]),
                    RemoteTypeIds.constNr   => new Number((double)theForm.data[1]),
                    RemoteTypeIds.constTime => new Date((DateTime)theForm.data[1]),
                    RemoteTypeIds.constTxt  => new Text((string)theForm.data[1]),
                    RemoteTypeIds.constId   => new Identifier((string)theForm.data[1]),
                    RemoteTypeIds.nothing   => Values.None,
                    _ => TryUseCustomReader(valueTypeId, persistentId, (object[])theForm.data),
                };
            }
            catch{ extracted = null; }
            return extracted != null;
        }

        #endregion
    }
}
