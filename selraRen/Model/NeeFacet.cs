/*
 * Defines named attribute keys and reads their values from attribute lists. Lookups go by name,
 * ignoring case, and take the first match. The typed readers for notation and numeric bounds
 * return a fallback when the attribute is missing, so range checks can compare without testing for
 * absence.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace selraRen.Model
{
    public class NeeFacet
    {
        public readonly string name;
        public readonly Type type;

        /// <summary>
        /// Each facet pairs the attribute name used for lookup with the value type that attribute
        /// is expected to carry.
        /// </summary>
        public static readonly NeeFacet Nullable = new NeeFacet("Nullable", typeof(bool));
        public static readonly NeeFacet Notation = new NeeFacet("Notation", typeof(NumericNotation));
        public static readonly NeeFacet MaxValue = new NeeFacet("MaxValue", typeof(double));
        public static readonly NeeFacet MinValue = new NeeFacet("MinValue", typeof(double));
        public static readonly NeeFacet Action = new NeeFacet("Action", typeof(Type));

        public NeeFacet (string withName, Type withType)
        {
            name = withName;
            type = withType;
        }
    }





    static class ValueHelper
    {
        public static bool Contains(this IReadOnlyList<NeeAttribute> self, NeeFacet searched) => Contains(self, searched.name);

        /// <summary>
        /// Reads as object, so the cast never fails and only presence is tested.
        /// </summary>
        public static bool Contains(this IReadOnlyList<NeeAttribute> self, string withName) => self.Contains<object>(withName, out _);
        

        public static bool Contains<T> (this IReadOnlyList<NeeAttribute> self, NeeFacet searched, out T value) => Contains(self, searched.name, out value);


        /// <summary>
        /// With duplicate names the earliest attribute wins. When T is a value type the cast is an
        /// unboxing, so the stored object must be exactly T: a boxed int read as double throws
        /// InvalidCastException.
        /// </summary>
        public static bool Contains<T> (this IReadOnlyList<NeeAttribute> self, string withName, out T value)
        {
            NeeAttribute found = self.FirstOrDefault(attribute => attribute.Name.ToLower() == withName.ToLower());

            if (found == null)
            {
                value = default;
                return false;
            }

            value = (T) found.ValueObject;
            return true;
        }

        /// <summary>
        /// Only the presence of the Nullable attribute counts; its stored bool is not read, so a
        /// stored false still makes the value nullable.
        /// </summary>
        public static bool IsNullable(this NeeValue self) => self.attributes.Contains(NeeFacet.Nullable);


        public static bool Notation (this List<NeeAttribute> self, out NumericNotation notation)
        {
            // The Notation attribute must hold a boxed int for this unboxing to succeed.
            if (self.Contains(NeeFacet.Notation, out int encodedValue))
            {
                notation = ParseNotationEncoding(encodedValue);
                return true;
            }

            notation = NumericNotation.NotApplicable;
            return false;
        }

        /// <summary>
        /// Codes 0 to 6 map to the notations as listed; any other code, such as 7 or -1, gives
        /// NotApplicable.
        /// </summary>
        static NumericNotation ParseNotationEncoding (int encodedValue) => encodedValue switch
                                                                                    {
                                                                                            0 => NumericNotation.Integral,
                                                                                            1 => NumericNotation.Floating_1,
                                                                                            2 => NumericNotation.Floating_2,
                                                                                            3 => NumericNotation.Floating_3,
                                                                                            4 => NumericNotation.Floating_5,
                                                                                            5 => NumericNotation.Hexadecimal,
                                                                                            6 => NumericNotation.Scientific,
                                                                                            _ => NumericNotation.NotApplicable
                                                                                    };


        public static bool MaxValue (this List<NeeAttribute> self, out double maxValue)
        {
            if (self.Contains(NeeFacet.MaxValue, out double foundMax))
            {
                maxValue = foundMax;
                return true;
            }

            // Falling back to double.MaxValue means an unconditional comparison against the
            // maximum rejects nothing.
            maxValue = double.MaxValue;
            return false;
        }

        public static bool MinValue (this List<NeeAttribute> self, out double minValue)
        {
            if (self.Contains(NeeFacet.MinValue, out double foundMin))
            {
                minValue = foundMin;
                return true;
            }

            // double.MinValue is the lowest finite double, so no finite value falls below this
            // fallback.
            minValue = double.MinValue;
            return false;
        }
    }
}
