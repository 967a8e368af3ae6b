/*
 * Search options, which by default turn caching off, turn hit-counter ordering on, set a minimum
 * input length of 1 and pick the case-insensitive contains-or-distance algorithm. The cache and
 * the algorithm are internal, so they are not written to JSON.
 */
using System.Collections.Generic;

namespace SearchFilter
{
    internal class Settings
    {
        public bool cacheResults;
        internal Dictionary<string, List<Entity>> cachedResults;
        public bool orderByHitCounters;
        public int minimumLength;
        internal SearchFilter.FilteringEntitiesAlgorithm filteringEntitiesAlgorithm;

        public Settings()
        {
            cacheResults = false;
            cachedResults = new Dictionary<string, List<Entity>>();
            orderByHitCounters = true;
            minimumLength = 1;
            filteringEntitiesAlgorithm =
                SearchFilter.FilteringByContainsOrDamerauLevenshteinCaseInsensitive;
        }
    }
}
