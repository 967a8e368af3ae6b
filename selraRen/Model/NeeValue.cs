/*
 * Describes a named, typed value with its attributes and checks candidate values against it.
 */
using System;
using System.Collections.Generic;

namespace selraRen.Model
{
    public struct NeeValue
    { 
        public string name;
        public System.Type type;
        public List<NeeAttribute> attributes;

        /// <summary>
        /// Only double, bool and string have a kind; any other type, including int or float, is
        /// Void.
        /// </summary>
        internal NeeValueType Kind => type == typeof(double) ? NeeValueType.Number :
                                      type == typeof(bool) ? NeeValueType.Bit :
                                      type == typeof(string) ? NeeValueType.Text :
                                      NeeValueType.Void;

        /// <summary>
        /// Null passes here for every kind, so nullability is decided in IsValueAllowed. Any of the
        /// listed numeric types passes for a Number, so an int 5 is accepted by a double-typed
        /// value.
        /// </summary>
        internal bool IsValueCorrectType(object value) => value == null ? true :
                                                          value is bool ? Kind == NeeValueType.Bit :
                                                          value is string ? Kind == NeeValueType.Text :
                                                          value is int ||
                                                          value is uint ||
                                                          value is ushort ||
                                                          value is byte ||
                                                          value is double ||
                                                          value is float ||
                                                          value is long ? Kind == NeeValueType.Number : false;


        internal bool IsValueAllowed (object value)
        {
            if (value == null && ! ValueHelper.IsNullable(this))
            {
                return false;
            }

            if (value == null)
            {
                return true;
            }
            
            // Bounds are inclusive: with MaxValue 100, a value of 100 passes and 100.5 fails.
            if (ValueHelper.MaxValue(attributes, out double max) && Convert.ToDouble(value) > max)
            {
                return false;
            }

            if (ValueHelper.MinValue(attributes, out double min) && Convert.ToDouble(value) < min)
            {
                return false;
            }

            return true;
        }
    }
}
