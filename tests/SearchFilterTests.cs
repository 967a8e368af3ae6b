/*
 * Checks the search filter over a three-entity JSON data set. It covers default suggestions, each
 * matching algorithm alone and merged, the minimum input length, result caching across add and
 * remove, hit-counter ordering, and Learn writing the data set to disk. Each test parses the JSON
 * afresh, so counters and cache start clean. The class joins a collection with parallel runs
 * turned off because the Learn test changes the process-wide current directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SearchFilter;
using Xunit;
using Filter = SearchFilter.SearchFilter;

namespace Tests
{
    [CollectionDefinition("WorkingDirectory", DisableParallelization = true)]
    public class WorkingDirectoryCollection { }

    [Collection("WorkingDirectory")]
    public class SearchFilterTests
    {
        const string Json = @"{""name"":""units"",""entities"":[
            {""id"":1,""name"":""motor"",""displayName"":""Motor"",""keywords"":[""engine"",""drive""]},
            {""id"":2,""name"":""sensor"",""displayName"":""Sensor"",""keywords"":[""probe"",""detector""]},
            {""id"":3,""name"":""valve"",""displayName"":""Valve"",""keywords"":[""tap""]}]}";

        /// <summary>
        /// Parsed again on each read, so no test sees entities changed by another.
        /// </summary>
        static List<Entity> Entities => Filter.GetFromJsonString(Json).dataSet.entities;

        static List<string> Names(List<Entity> entities) => entities.Select(e => e.displayName).ToList();

        [Fact]
        public void LoadsDataSetAndListsDisplayNamesWithIds()
        {
            var filter = Filter.GetFromJsonString(Json);
            Assert.Equal(new List<(string, uint)> { ("Motor", 1), ("Sensor", 2), ("Valve", 3) },
                filter.ProvideAllEntitiesDisplayNamesAndIds());
        }

        [Fact]
        public void SuggestsWithDefaultSettings()
        {
            var filter = Filter.GetFromJsonString(Json);
            // The defaults ignore case and look inside keywords ("etect" in "detector"). They also
            // accept "vlave", which has two letters of "valve" swapped. Empty input returns every
            // entity in data-set order.
            Assert.Equal(new[] { "Motor" }, filter.Suggestions("MOTOR"));
            Assert.Equal(new[] { "Sensor" }, filter.Suggestions("etect"));
            Assert.Equal(new[] { "Valve" }, filter.Suggestions("vlave"));
            Assert.Equal(new[] { "Motor", "Sensor", "Valve" }, filter.Suggestions(""));
        }

        [Fact]
        public void LearnCountsTheChoiceAndWritesTheDataSet()
        {
            var previous = Directory.GetCurrentDirectory();
            var folder = Directory.CreateTempSubdirectory().FullName;
            try
            {
                // Learn writes relative to the current directory, so the test moves into a fresh
                // temporary folder and creates the home folder there first.
                Directory.SetCurrentDirectory(folder);
                Directory.CreateDirectory("home");
                var filter = Filter.GetFromJsonString(Json);
                filter.Learn("Valve", "va");
                Assert.Equal("Valve", filter.Suggestions("").First());
                // The saved file is named after the data set, "units", followed by Data.json,
                // under home.
                var saved = Filter.GetFromJsonString(File.ReadAllText(".\\home\\unitsData.json"));
                // Only Valve's counter rose, which is also why Valve came first in the suggestions
                // above.
                Assert.Equal(new[] { 0, 0, 1 }, saved.dataSet.entities.Select(e => e.hitCounter));
            }
            finally
            {
                // Restoring the directory before deleting the folder leaves later tests working
                // from where they started.
                Directory.SetCurrentDirectory(previous);
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void ExactAndContainsAlgorithmsFollowCase()
        {
            // Exact match needs a whole keyword with the same case, and "driv" is only a prefix.
            Assert.Equal(new[] { "Motor" }, Names(Filter.FilteringByExactMatch(Entities, "drive")));
            Assert.Empty(Filter.FilteringByExactMatch(Entities, "Drive"));
            Assert.Empty(Filter.FilteringByExactMatch(Entities, "driv"));
            Assert.Equal(new[] { "Motor" }, Names(Filter.FilteringByExactMatchCaseInsensitive(Entities, "DRIVE")));
            // "o" occurs in motor and in sensor, probe and detector, but in neither valve nor tap.
            Assert.Equal(new[] { "Motor", "Sensor" }, Names(Filter.FilteringByContains(Entities, "o")));
            Assert.Empty(Filter.FilteringByContains(Entities, "O"));
            Assert.Equal(new[] { "Motor", "Sensor" }, Names(Filter.FilteringByContainsCaseInsensitive(Entities, "O")));
            // An empty input is contained in every keyword, so all three entities pass.
            Assert.Equal(3, Filter.FilteringByContains(Entities, "").Count);
        }

        [Fact]
        public void DistanceThresholdIsAQuarterOfTheInputPlusOne()
        {
            // A quarter of three, plus one, allows only distance 1. "tbp" is one substitution from
            // "tap", "tbb" is two, and "TAP" is three when case counts.
            Assert.Equal(new[] { "Valve" }, Names(Filter.FilteringByDamerauLevenshtein(Entities, "tbp")));
            Assert.Empty(Filter.FilteringByDamerauLevenshtein(Entities, "tbb"));
            Assert.Empty(Filter.FilteringByDamerauLevenshtein(Entities, "TAP"));
            Assert.Equal(new[] { "Valve" }, Names(Filter.FilteringByDamerauLevenshteinCaseInsensitive(Entities, "TAX")));
        }

        [Fact]
        public void MergeListsEachEntityOnceClosestFirst()
        {
            // "ector" is contained in Sensor's "detector" (distance 3) and within distance 2 of "motor".
            Assert.Equal(new[] { "Motor", "Sensor" },
                Names(Filter.FilteringByContainsOrDamerauLevenshtein(Entities, "ector")));
            // "rive" lies inside Motor's "drive", and the merged list still names Motor only once.
            Assert.Equal(new[] { "Motor" }, Names(Filter.FilteringByContainsOrDamerauLevenshtein(Entities, "rive")));
        }

        [Fact]
        public void ShortInputGivesEverything()
        {
            var settings = new Settings { minimumLength = 3 };
            var filter = new Filter(Filter.GetFromJsonString(Json).dataSet, settings);
            // Input shorter than minimumLength skips filtering and returns all three entities.
            Assert.Equal(3, filter.Suggestions("mo").Count);
            Assert.Single(filter.Suggestions("mot"));
        }

        [Fact]
        public void CachedResultsAreReusedAndPatched()
        {
            // Hit-counter ordering is off so that cached lists keep data-set order.
            var settings = new Settings { cacheResults = true, orderByHitCounters = false };
            var filter = new Filter(Filter.GetFromJsonString(Json).dataSet, settings);
            var first = filter.EntitySuggestions("mot");
            filter.dataSet.entities.Add(new Entity(4, "motorbike", "Motorbike", new List<string>()));
            // Adding straight to the entity list bypasses the cache, so the same list object comes
            // back still without Motorbike.
            Assert.Same(first, filter.EntitySuggestions("mot"));
            Assert.Equal(new[] { "Motor" }, Names(first));

            // Adding or removing an entity leaves each cached list as a fresh search would give it.
            filter.EntitySuggestions("MOT");
            filter.AddEntity(5, "motorboat", "Motorboat", new List<string>());
            // After AddEntity, the "mot" list also holds Motorbike, the entity that was put into
            // the list directly before.
            Assert.Equal(new[] { "Motor", "Motorbike", "Motorboat" }, Names(filter.EntitySuggestions("mot")));
            Assert.Equal(new[] { "Motor", "Motorbike", "Motorboat" }, Names(filter.EntitySuggestions("MOT")));
            filter.RemoveEntity("Motor");
            Assert.Equal(new[] { "Motorbike", "Motorboat" }, Names(filter.EntitySuggestions("MOT")));
            // The uint overload removes by id.
            filter.RemoveEntity(5u);
            Assert.Equal(new[] { "Motorbike" }, Names(filter.EntitySuggestions("mot")));
        }

        [Fact]
        public void HitCountersOrderSuggestionsWhenEnabled()
        {
            var filter = Filter.GetFromJsonString(Json);
            filter.IncreaseHitCounter(3u);
            // Valve's single hit moves it ahead of the two unhit entities, which keep their
            // data-set order.
            Assert.Equal(new[] { "Valve", "Motor", "Sensor" }, filter.Suggestions(""));
            filter.settings.orderByHitCounters = false;
            Assert.Equal(new[] { "Motor", "Sensor", "Valve" }, filter.Suggestions(""));
        }
    }
}
