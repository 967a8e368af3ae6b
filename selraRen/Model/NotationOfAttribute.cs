/*
 * Turns raw deserialized data, an object array of three-item arrays, into NeeAttribute objects by
 * way of WriteableAttribute records. ExtractAttributes is the entry point, and any parsing failure
 * gives an empty array instead of a partial one.
 */
using System;
using System.Collections.Generic;
using Framework.Serialization;

namespace selraRen.Model
{
    using Extension = SerializableForm.StaticExtensionAnchor;

    public class WriteableAttribute
    {
        public string name;
        public object value;
        public Type   typeOfValue;
    }

    internal static class NotationOfAttribute
    {
        internal static NeeAttribute[] ExtractAttributes(object data)
        {
            // One malformed entry discards the whole result. For example, two good entries plus
            // one two-item array raise IndexOutOfRangeException, which is caught here. Null or
            // non-array data also ends here.
            try { return TryParse(data); }
            catch (Exception)
            {
                return new NeeAttribute[0];
            }
        }

        private static NeeAttribute[] TryParse(object data)
        {
            List<NeeAttribute> attributes = new List<NeeAttribute>();
            foreach (object attribute in data as object[])
            {
                attributes.Add(Extract(attribute));
            }

            return attributes.ToArray();
        }

        private static NeeAttribute Extract(object info)
        {
            // object[] { type, name, value }
            object[] part = (object[])info;
            return new NeeAttribute(new WriteableAttribute
                                    {
                                        typeOfValue = part[0] as Type,
                                        name        = part[1].ToString(),
                                        value       = part[2],
                                    });
        }
    }
}
