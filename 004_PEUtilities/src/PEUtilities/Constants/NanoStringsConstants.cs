using System.Collections.Generic;

namespace PEUtilities.Constants
{
    /// <summary>
    /// The fixed list of well-known names that a .pe file may name by index instead of through its
    /// own string pool. The list holds no entries yet, so every index falls through to the file's
    /// string pool.
    /// </summary>
    public static class NanoStringsConstants
    {
        private static readonly Dictionary<ushort, string> wellKnownStrings = new Dictionary<ushort, string>();

        /// <summary>
        /// Returns the well-known name at this index, or null when the list has none.
        /// </summary>
        public static string TryGetString(ushort index)
        {
            return wellKnownStrings.TryGetValue(index, out var name) ? name : null;
        }
    }
}
