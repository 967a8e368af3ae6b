/*
 * One searchable item: an id, a name, a display name and keywords that the filters match against,
 * plus a hit counter that starts at zero and can rank suggestions.
 */
using System.Collections.Generic;

namespace SearchFilter
{
    internal class Entity
    {
        public uint id;
        public string name;
        public string displayName;
        public List<string> keywords;
        public int hitCounter;

        public Entity(uint id, string name, string displayName, List<string> keywords)
        {
            this.id = id;
            this.name = name;
            this.displayName = displayName;
            this.keywords = keywords;
            hitCounter = 0;
        }
    }
}
