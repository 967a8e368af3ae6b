/*
 * Suggests entities for typed input. EntitySuggestions runs the delegate stored in settings over
 * the data set's entity list, can cache the result under the raw input, and can reorder it by hit
 * counters that Learn raises. The filtering algorithms are static and hold no state. The fuzzy
 * ones score each entity by the smallest Levenshtein distance between the input and any of its
 * keywords, its name or its display name. The data set and the settings are shared state: loading
 * a data set or changing the algorithm resets the cache, while adding or removing an entity
 * updates the cached lists in place.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Fastenshtein;
using Newtonsoft.Json;

namespace SearchFilter
{
    public class SearchFilter
    {
        #region JSON_CONVERSION

        internal DataSet dataSet;
        internal Settings settings;

        /// <summary>
        /// Replaces the whole data set, and the cached lists refer to entities of the old set, so
        /// they are dropped. settings must be non-null here, because its cacheResults flag is read.
        /// </summary>
        internal void LoadDataSetFromJson(string jsonContent)
        {
            dataSet = Newtonsoft.Json.JsonConvert.DeserializeObject<DataSet>(jsonContent);
            if (settings.cacheResults)
                ClearCachedResults();
        }

        internal void LoadDataSetFromJsonPath(string jsonPath)
        {
            LoadDataSetFromJson(File.ReadAllText(jsonPath));
        }

        /// <summary>
        /// Newtonsoft writes public fields, so each entity's hitCounter is saved along with its id,
        /// names and keywords.
        /// </summary>
        internal string SaveDataSetIntoJson()
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(dataSet);
        }

        internal void SaveDataSetIntoJsonPath(string jsonPath)
        {
            File.WriteAllText(jsonPath, SaveDataSetIntoJson());
        }

        /// <summary>
        /// Newtonsoft sets only public members, so the internal cache and algorithm keep the values
        /// given by the Settings constructor.
        /// </summary>
        internal void LoadSettingsFromJson(string jsonContent)
        {
            settings = Newtonsoft.Json.JsonConvert.DeserializeObject<Settings>(jsonContent);
        }

        internal void LoadSettingsFromJsonPath(string jsonPath)
        {
            LoadSettingsFromJson(File.ReadAllText(jsonPath));
        }

        internal string SaveSettingsIntoJson()
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(settings);
        }

        internal void SaveSettingsIntoJsonPath(string jsonPath)
        {
            File.WriteAllText(jsonPath, SaveSettingsIntoJson());
        }

        /// <summary>
        /// Writes the data set to a fixed path relative to the process's working directory and
        /// overwrites any existing file. Learn calls it after each counter update, so the counts
        /// persist.
        /// </summary>
        internal void HardcodedSaveOnEldalioTool()
        {
            string filePath = ".\\home\\unitsData.json";

            using (StreamWriter writer = new StreamWriter(filePath))
            {
                writer.Write(SaveDataSetIntoJson());
            }
        }

        #endregion

        #region LEARNING

        /// <summary>
        /// Pairs each entity's display name with its id, in data set order.
        /// </summary>
        public List<(string, uint)> ProvideAllEntitiesDisplayNamesAndIds() =>
            dataSet.entities.Select(x => (x.displayName, x.id)).ToList();

        internal void IncreaseHitCounter(Entity entity)
        {
            entity.hitCounter++;
        }

        /// <summary>
        /// Only the first entity with this id is counted, and an unknown id does nothing.
        /// </summary>
        internal void IncreaseHitCounter(uint id)
        {
            var entity = dataSet.entities.FirstOrDefault(entity => entity.id == id);
            if (entity != null)
                IncreaseHitCounter(entity);
        }

        /// <summary>
        /// Every entity that shares this display name is counted, because nothing keeps display
        /// names unique.
        /// </summary>
        internal void IncreaseHitCounter(string displayName)
        {
            dataSet.entities.Where(entity => entity.displayName == displayName).ToList()
                .ForEach(entity => IncreaseHitCounter(entity));
        }

        /// <summary>
        /// Raises the counter of every entity whose display name equals userChoice, then saves the
        /// data set so the counts survive a reload. With orderByHitCounters on, those entities move
        /// up in later suggestions.
        /// </summary>
        public void Learn(string userChoice, string forInput)
        {
            IncreaseHitCounter(userChoice);

            HardcodedSaveOnEldalioTool();
        }

        #endregion

        #region SETTINGS

        internal void ChangeEngineAlgorithm(FilteringEntitiesAlgorithm filteringEntitiesAlgorithm)
        {
            // The cache is reset even when caching is off, since lists stored under the old
            // algorithm would no longer match what the new one returns.
            settings.filteringEntitiesAlgorithm = filteringEntitiesAlgorithm;
            ClearCachedResults();
        }

        #endregion

        #region FILTERING

        /// <summary>
        /// Each algorithm takes the full entity list and the raw input and builds a new result
        /// list. EntitySuggestions and AddEntity call it through
        /// settings.filteringEntitiesAlgorithm.
        /// </summary>
        internal delegate List<Entity> FilteringEntitiesAlgorithm(List<Entity> entities, string userInput);


        #region ALGORITHMS

        /// <summary>
        /// An entity matches when its name, its display name or any keyword equals the input
        /// exactly, and the results keep data set order.
        /// </summary>
        internal static List<Entity> FilteringByExactMatch(List<Entity> entities, string userInput)
        {
            return entities.Where(entity =>
                (entity.name == userInput || entity.displayName == userInput) ||
                entity.keywords.Any(keyword => keyword == userInput)).ToList();
        }

        internal static List<Entity> FilteringByExactMatchCaseInsensitive(List<Entity> entities, string userInput)
        {
            // Both sides are lower-cased before comparing, so "Sword" matches an entity named
            // "sword".
            userInput = userInput.ToLower();

            return entities.Where(entity =>
                (entity.name.ToLower() == userInput || entity.displayName.ToLower() == userInput) ||
                entity.keywords.Any(keyword => keyword.ToLower() == userInput)).ToList();
        }

        /// <summary>
        /// Case-sensitive substring test against the keywords, name and display name, with results
        /// in data set order.
        /// </summary>
        internal static List<Entity> FilteringByContains(List<Entity> entities, string userInput)
        {
            return entities.Where(entity => FlattenEntityIntoStrings(entity).Any(keyword => keyword.Contains(userInput)))
                .ToList();
        }

        internal static List<Entity> FilteringByContainsCaseInsensitive(List<Entity> entities, string userInput)
        {
            userInput = userInput.ToLower();

            return entities.Where(entity =>
                FlattenEntityIntoStrings(entity).Any(keyword => keyword.ToLower().Contains(userInput))).ToList();
        }

        internal static List<Entity> FilteringByDamerauLevenshtein(List<Entity> entities, string userInput)
        {
            // The allowed distance grows with input length through integer division. For 3
            // letters, 75/100 = 0, plus 1 = 1. For 8 letters, 200/100 = 2, plus 1 = 3. Entities
            // within that distance come back nearest first.
            var distanceThreshold = userInput.Length * 25 / 100 + 1;
            var entitiesDictionary = GetDamerauLevenshteinDistancePerEntity(entities, userInput, false);
            return GetOrderedEntitiesBelowDistanceThreshold(entitiesDictionary, distanceThreshold);
        }

        internal static List<Entity> FilteringByDamerauLevenshteinCaseInsensitive(List<Entity> entities,
            string userInput)
        {
            var distanceThreshold = userInput.Length * 25 / 100 + 1;
            // Same threshold rule, but the input is lower-cased here, and the true flag makes the
            // helper lower-case each entity string before measuring.
            var entitiesDictionary =
                GetDamerauLevenshteinDistancePerEntity(entities, userInput.ToLower(), true);
            return GetOrderedEntitiesBelowDistanceThreshold(entitiesDictionary, distanceThreshold);
        }

        /// <summary>
        /// Joins substring hits with near misses, then ranks the union by distance without a
        /// threshold. A long keyword that contains the input still appears, only behind closer
        /// matches.
        /// </summary>
        internal static List<Entity> FilteringByContainsOrDamerauLevenshtein(List<Entity> entities, string userInput)
        {
            var containedEntities = FilteringByContains(entities, userInput);
            var damerauLevenshteinEntities = FilteringByDamerauLevenshtein(entities, userInput);
            // Distinct compares references, since Entity does not override equality, so an entity
            // found by both passes reaches ToDictionary only once.
            var mergedEntities = containedEntities.Concat(damerauLevenshteinEntities).Distinct();
            var damerauLevenshteinDistancePerEntity =
                GetDamerauLevenshteinDistancePerEntity(mergedEntities, userInput, false);
            return GetOrderedEntities(damerauLevenshteinDistancePerEntity);
        }

        /// <summary>
        /// Same as the case-sensitive version, except that both passes and the final ranking
        /// compare lower-cased text.
        /// </summary>
        internal static List<Entity> FilteringByContainsOrDamerauLevenshteinCaseInsensitive(List<Entity> entities,
            string userInput)
        {
            var containedEntities = FilteringByContainsCaseInsensitive(entities, userInput);
            var damerauLevenshteinEntities = FilteringByDamerauLevenshteinCaseInsensitive(entities, userInput);
            var mergedEntities = containedEntities.Concat(damerauLevenshteinEntities).Distinct();
            var damerauLevenshteinDistancePerEntity =
                GetDamerauLevenshteinDistancePerEntity(mergedEntities, userInput.ToLower(), true);
            return GetOrderedEntities(damerauLevenshteinDistancePerEntity);
        }

        internal static Dictionary<Entity, int> GetDamerauLevenshteinDistancePerEntity(
            IEnumerable<Entity> entities, string userInput, bool caseInsensitive)
        {
            // Each entity's score is the smallest distance over its keywords, name and display
            // name. For example, a keyword "sword" gives the input "swrd" a score of at most 1.
            // Min always has at least the name and display name to compare. A repeated entity
            // would make ToDictionary throw on a duplicate key.
            return entities.ToDictionary(entity => entity,
                entity => FlattenEntityIntoStrings(entity)
                    .Select(singleString =>
                        Levenshtein.Distance(caseInsensitive ? singleString.ToLower() : singleString, userInput))
                    .Min());
        }

        internal static List<Entity> GetOrderedEntitiesBelowDistanceThreshold(
            Dictionary<Entity, int> entities, int distanceThreshold)
        {
            // The threshold itself counts as a match, because the test is <=. OrderBy is stable,
            // so ties keep the dictionary's enumeration order.
            return entities.Where(x => x.Value <= distanceThreshold).OrderBy(x => x.Value).Select(x => x.Key).ToList();
        }

        internal static List<Entity> GetOrderedEntities(Dictionary<Entity, int> entities)
        {
            // Ranks every entity nearest first and drops none.
            return entities.OrderBy(x => x.Value).Select(x => x.Key).ToList();
        }

        #endregion

        #region UTILS FOR ALGORITHMS

        internal void ClearCachedResults()
        {
            // Replaces the dictionary instead of clearing it, so lists already handed out keep
            // their contents.
            settings.cachedResults = new Dictionary<string, List<Entity>>();
        }

        internal void SetDataSetName(string name)
        {
            dataSet.name = name;
        }

        internal int CountEntities()
        {
            return dataSet.entities.Count;
        }

        internal static IEnumerable<string> FlattenEntityIntoStrings(Entity entity)
        {
            // Keywords come first, then the name and the display name. Both the substring and the
            // distance algorithms search this sequence.
            return entity.keywords.Concat(new List<string>() { entity.name, entity.displayName });
        }

        #endregion

        #endregion

        #region CRUD

        internal void AddEntity(uint id, string name, string displayName, List<string> keywords)
        {
            // An id that is already present is ignored, which keeps ids unique for entities added
            // this way. The keywords list is stored without being copied.
            if (dataSet.entities.Any(entity => entity.id == id))
                return;

            AddEntity(new Entity(id, name, displayName, keywords));
        }

        internal void AddEntity(Entity entity)
        {
            // This only rejects the very same object, by reference, so an entity whose id is
            // already in use still gets added.
            if (dataSet.entities.Contains(entity))
                return;

            dataSet.entities.Add(entity);
            if (settings.cacheResults)
            {
                // Each cached list is worked out again by the current algorithm, so it holds what a
                // fresh search would, in the same order.
                foreach (var cachedResult in settings.cachedResults)
                {
                    // The list under each key is kept and refilled, so anyone holding it sees the
                    // new contents. Only the values change, never the dictionary, which keeps the
                    // foreach enumeration valid.
                    var refreshed = settings.filteringEntitiesAlgorithm(dataSet.entities, cachedResult.Key);
                    cachedResult.Value.Clear();
                    cachedResult.Value.AddRange(refreshed);
                }
            }
        }

        internal void RemoveEntity(Entity entity)
        {
            // Removes the first occurrence by reference and does nothing if the entity is absent.
            dataSet.entities.Remove(entity);
            // Every cached list that holds the entity lets it go too.
            if (settings.cacheResults)
            {
                foreach (var cachedResult in settings.cachedResults.Values)
                    cachedResult.Remove(entity);
            }
        }

        internal void RemoveEntity(uint id)
        {
            var foundEntity = dataSet.entities.FirstOrDefault(entity => entity.id == id);
            if (foundEntity != null)
                RemoveEntity(foundEntity);
        }

        internal void RemoveEntity(string name)
        {
            // The name is tried across all entities first, and only when none has that name is the
            // display name tried. Only the first match is removed.
            var entityToBeRemoved = dataSet.entities.FirstOrDefault(entity => entity.name == name);
            if (entityToBeRemoved == null)
                entityToBeRemoved = dataSet.entities.FirstOrDefault(entity => entity.displayName == name);
            if (entityToBeRemoved != null)
                RemoveEntity(entityToBeRemoved);
        }

        #endregion

        internal SearchFilter()
        {
            // Starts with an empty data set and default settings, so caching is off.
            dataSet = new DataSet();
            settings = new Settings();
        }

        internal SearchFilter(Settings settings)
        {
            dataSet = new DataSet();
            // The given settings object is used directly, so its cache and algorithm are shared
            // with anything else that holds it.
            this.settings = settings;
        }

        internal SearchFilter(DataSet dataSet)
        {
            this.dataSet = dataSet;
            settings = new Settings();
        }

        internal SearchFilter(DataSet dataSet, Settings settings)
        {
            this.dataSet = dataSet;
            this.settings = settings;
        }

        #region PUBLIC_UTILS

        public static SearchFilter GetFromJsonString(string jsonContent)
        {
            // Default settings are created before loading, because LoadDataSetFromJson reads
            // settings.cacheResults.
            SearchFilter searchFilter = new SearchFilter();
            searchFilter.LoadDataSetFromJson(jsonContent);
            return searchFilter;
        }

        internal static SearchFilter GetFromJsonPath(string jsonPath)
        {
            SearchFilter searchFilter = new SearchFilter();
            searchFilter.LoadDataSetFromJsonPath(jsonPath);
            return searchFilter;
        }

        public List<string> Suggestions(string userInput)
        {
            // Display names of EntitySuggestions, in the same order.
            return EntitySuggestions(userInput).Select(entity => entity.displayName).ToList();
        }

        internal List<Entity> EntitySuggestions(string userInput)
        {
            // With the default minimumLength of 1, the length branch never triggers, because input
            // that reaches it has at least one character. With minimumLength 3, the input "ab"
            // returns every entity. Cache keys are the raw input, so "Ab" and "ab" are stored
            // separately, even under a case-insensitive algorithm.
            List<Entity> returnList;
            // 1) it's logically useless to give results if there is no input
            if (string.IsNullOrEmpty(userInput))
                returnList = dataSet.entities;
            // 2) if the minimumLength of the userInput is not reached, the result returned is a list with all the entities
            else if (settings.minimumLength > 0 &&
                     userInput.Length < settings.minimumLength)
                returnList = dataSet.entities;
            // 3) if the cache is active and contains the searched userInput it means that a request for that term has already been done
            else if (settings.cacheResults && settings.cachedResults.ContainsKey(userInput))
                returnList = settings.cachedResults[userInput];
            // 4) Otherwise, compute the result from scratch
            else
            {
                // Only this branch fills the cache, and it stores the very list it returns, so
                // later AddEntity and RemoveEntity changes show up in it.
                returnList = settings.filteringEntitiesAlgorithm(dataSet.entities, userInput);
                if (settings.cacheResults)
                    settings.cachedResults.Add(userInput, returnList);
            }

            // OrderByDescending is stable, so entities with equal counters keep the algorithm's
            // ranking: two unused matches stay nearest first. Without this ordering the caller
            // gets the stored list itself, either the cache entry or dataSet.entities, and not a
            // copy.
            if (settings.orderByHitCounters)
                return returnList.OrderByDescending(entity => entity.hitCounter).ToList();
            return returnList;
        }


        internal List<string> GetAllDisplayNames()
        {
            // Display names in data set order, duplicates included.
            return dataSet.entities.Select(x => x.displayName).ToList();
        }

        #endregion
    }
}
