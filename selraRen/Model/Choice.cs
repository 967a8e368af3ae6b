/*
 * Maps raw values to display names for a selectable field, keeping the options sorted by key.
 * DisplayNameForValue turns a value into its label and ValueForChoice turns a label back into a
 * value. FromRangeAttribute builds an instance from comma-separated "name=value" text, numbering
 * entries that lack a value by counting up from the previous entry. Equality and hashing compare
 * Id, the default name and the ordered option pairs, but not the per-instance number that ToString
 * shows.
 */
using System.Collections.Generic;
using System.Linq;

namespace selraRen.Model
{
    public class Choice : System.IEquatable<Choice>
    {
        private readonly SortedDictionary<object, string> definedChoices;
        private string displayNameForUnknownValue;
        public bool isEditable;

        public override string ToString()
        {
            return string.Format("{0}:{1}", Id, instanceNr);
        }

        public string Id { get; }

        public Choice(Dictionary<object, string> withOptions, string withDefaultName, string withId, bool isEditable = true)
        {
            // Keys are ordered by the default comparer, so keys of mixed types such as double and
            // string cannot be compared and the copy throws.
            definedChoices = new SortedDictionary<object, string>(withOptions);
            displayNameForUnknownValue = withDefaultName;
            Id = withId;
            // Each construction takes the next number from the shared static counter, so instances
            // get 1, 2, 3 in creation order.
            instanceNr = createdInstances++;
            this.isEditable = isEditable;
        }

        public static Choice Empty(string withId = null, bool isEditable = true)
        {
            return new Choice(new Dictionary<object, string>(), string.Empty, withId ?? string.Empty, isEditable);
        }

        private static int createdInstances = 1;
        private int instanceNr = 1;


        public string[] AllowedChoicesNames()
        {
            return definedChoices.Values.ToArray();
        }

        public string DisplayNameForValue(object value)
        {
            if(value == null)
            {
                return displayNameForUnknownValue;
            }

            if (definedChoices.ContainsKey(value))
            {
                return definedChoices[value];
            }

            // A restricted choice shows the default name for an unlisted value, while one with no
            // options shows the value's own text.
            if (Count() > 0)
            {
                return displayNameForUnknownValue;
            }

            return value.ToString();
        }

        public string DisplayNameForUnknownValue()
        {
            return displayNameForUnknownValue;
        }

        public object ValueForChoice(string chosenDisplayName)
        {
            if (definedChoices.ContainsValue(chosenDisplayName))
            {
                // When several keys share the label, the lowest key in sort order wins.
                return definedChoices.FirstOrDefault(kvp => kvp.Value == chosenDisplayName).Key;
            }
            return null;
        }

        public int Count()
        {
            return definedChoices.Count;
        }

        public static Choice FromRangeAttribute(string attributeData)
        {
            // Starting at -1 makes the first entry without an explicit value get 0.
            double currentValue = -1;
            var definedChoices = new Dictionary<object, string>();

            var entries = attributeData.Split(',');

            foreach (var singleEntry in entries)
            {
                var (valueOfEntry, displayNameOfEntry) = ParseSingleRangeEntry(singleEntry, ref currentValue);
                // Add throws on a repeated value, e.g. "a=2,b=2"; "a=1,b" is accepted, with b
                // getting 2.
                definedChoices.Add(valueOfEntry, displayNameOfEntry.Trim());
            }

            return new Choice(definedChoices, string.Empty, "range_attribute");
        }


        private static (double value, string displayName) ParseSingleRangeEntry(string singleRangeEntry,ref double currentValue)
        {
            // The counter advances before parsing, so "low,mid=5,high" yields 0, 5 and 6.
            currentValue++;
            var singleEntryData = singleRangeEntry.Split('=');
            currentValue = ParseDoubleValueOfSingleRangeEntry(singleEntryData, ref currentValue);
            // The display name is the text before the first '=', while the value comes from the
            // last segment.
            return (currentValue, singleEntryData.First());
        }

        private static double ParseDoubleValueOfSingleRangeEntry(string[] singleEntryData, ref double currentValue)
        {
            // The number is parsed with the current culture; missing or unparseable text keeps the
            // counted value.
            if (singleEntryData.Length > 1 && double.TryParse(singleEntryData.Last(), out var valueToBeParsed))
            {
                return valueToBeParsed;
            }
            return currentValue;
        }

        public bool IsRestricted()
        {
            return Count() > 0;
        }

        public bool IsUnrestricted()
        {
            return Count() == 0;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Choice);
        }


        public override int GetHashCode()
        {
            unchecked
            {
                int hashCode = (Id != null ? Id.GetHashCode() : 0);
                // unchecked lets the multiply-and-xor chain wrap on overflow instead of throwing.
                hashCode = (hashCode * 397) ^ (displayNameForUnknownValue != null ? displayNameForUnknownValue.GetHashCode() : 0);
                foreach (var choice in definedChoices)
                {
                    hashCode = (hashCode * 397) ^ (choice.Key != null ? choice.Key.GetHashCode() : 0);
                    hashCode = (hashCode * 397) ^ (choice.Value != null ? choice.Value.GetHashCode() : 0);
                }
                return hashCode;
            }
        }

        public bool Equals(Choice other)
        {
            if (other == null)
            {
                return false;
            }

            // SequenceEqual on the sorted dictionaries compares key/value pairs in key order, so
            // insertion order does not matter; isEditable and instanceNr are ignored.
            return (ReferenceEquals(Id, other.Id) || (Id != null && Id.Equals(other.Id)))
                   && (ReferenceEquals(displayNameForUnknownValue, other.displayNameForUnknownValue) ||
                       (displayNameForUnknownValue != null && displayNameForUnknownValue.Equals(other.displayNameForUnknownValue)))
                   && (ReferenceEquals(definedChoices, other.definedChoices) ||
                       (definedChoices != null && definedChoices.SequenceEqual(other.definedChoices)));
        }
    }
}
