/*
 * Keeps trends in memory keyed by id. AddOrUpdate stores a new trend; for a known id it appends
 * the incoming samples to the stored trend and moves its LastSequenceNumber to the last appended
 * sample. Delete drops an entry, and the indexer reads one back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
/// <summary>
/// Classes for management of trend data caches
/// </summary>
using Trend = selraRen.Model.Trend;

namespace selraRen.Model.CacheModels {
    /// <summary>
    /// Encapuslates storage and management of some trends
    /// </summary>
    public class TrendsCache
    {
        public Trend this[string id]
        {
            // Returns null for an unknown id; a null id throws, as Dictionary lookups do.
            get => CachedTrends.ContainsKey(id) ? CachedTrends[id] : null;
        }

        internal void AddOrUpdate(string id, Trend trend)
        {
            // A null id or trend is ignored silently rather than thrown.
            if (id == null || trend == null)
                return;
            if (CachedTrends.ContainsKey(id))
            {
                // For a known id only the incoming samples are used; its Guid and
                // LastSequenceNumber are not taken over, and samples already held are not
                // compared, so the same batch sent twice is appended twice.
                PatchTrend(id, trend.TrendSamples);
            } else {
                AddTrend(id, trend);
            }
        }

        internal void Delete(string id)
        {
            if (id == null)
                return;
            if (CachedTrends.ContainsKey(id))
            {
                RemoveTrend(id);
            }
        }

        /// <summary>
        /// Public and mutable, so entries can also change without going through AddOrUpdate or
        /// Delete.
        /// </summary>
        public Dictionary<string, Trend> CachedTrends = new Dictionary<string, Trend>();

        private void PatchTrend(string id, List<TrendSample> samples)
        {
            if (samples.Count == 0)
                return;
            Trend toPatch = CachedTrends[id];
            toPatch.TrendSamples.AddRange(samples);
            // Takes the sequence number of the last appended sample, so samples 10 to 12 set it to
            // 12. The empty-batch return above keeps Last() from throwing.
            toPatch.LastSequenceNumber = samples.Last().SequenceNumber;
        }
        
        private void AddTrend(string id, Trend trend)
        {
            CachedTrends.Add(id, trend);
        }

        private void RemoveTrend(string id)
        {
            CachedTrends.Remove(id);
        }
        
        private void RemoveTrendData(string id, (DateTime, DateTime) dateRange)
        {
        }
    }
}
