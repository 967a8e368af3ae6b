using System.Collections.Generic;
using System.Linq;

namespace selraRen.Model
{
    public class SchemaCache
    {
        public IEnumerable<ElementPrototype> Elements { get; internal set; }
        public IEnumerable<Library> Libraries { get; internal set; }
    }


    /// <summary>
    /// Data of trend logs are cached. Every time new sample data arrives cache record are expanded.
    ///
    /// Server sends all the data only at first request.
    /// Then only newly arrived data is sent.
    /// Thus cache record size is restricted.
    /// </summary>
    public class TrendsCache
    {
        /// <summary>
        /// Returns null when the id is not cached, and does not throw.
        /// </summary>
        public Trend this[string id] => CachedTrends.ContainsKey(id) ? CachedTrends[id] : null;

        public readonly Dictionary<string, Trend> CachedTrends = new();

        /// <summary>
        /// Follow if it is first request or update, guid is server side identifier the fetchId is client identification number,
        /// lookupable by clients known period.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="trend"></param>
        internal void AddOrUpdate(string id, Trend trend)
        {
            if (id == null || trend == null)
            {
                return;
            }

            if (CachedTrends.ContainsKey(id))
            {
                PatchTrend(id, trend);
                return;
            }

            AddTrend(id, trend);
        }

        internal void Delete(string id)
        {
            if (id == null || !CachedTrends.ContainsKey(id))
            {
                return;
            }
            RemoveTrend(id);
        }

        void PatchTrend(string id, Trend trend)
        {
            // An update with no series adds nothing but its LastSequenceNumber.
            if (trend.TrendSeries.Any())
            {
                var toPatch = CachedTrends[id];
                var lastSample = toPatch.TrendSeries.LastOrDefault()?.Samples.LastOrDefault();
                // If the cached trend ends with a time change or a status event, or has no series
                // at all, the arrived series start fresh. Otherwise the first arrived series
                // continues the last cached one.
                if (lastSample != null && (lastSample.HasTimeChanged || lastSample.HasBacnetStatus) ||
                    !toPatch.TrendSeries.Any())
                {
                    AppendSeries(toPatch, trend.TrendSeries);
                }
                else
                {
                    PatchOldestSeriesAndPopFromArrivedData(toPatch, trend.TrendSeries);
                    AppendRemainingSeries(toPatch, trend.TrendSeries);
                }
            }

            CachedTrends[id].LastSequenceNumber = trend.LastSequenceNumber; //in case arrived array is void of data, keep this updated
        }

        void AddTrend(string id, Trend trend)
        {
            CachedTrends.Add(id, trend);
        }

        void AppendSeries(Trend toPatch, List<TrendSeries> trendSeries)
        {
            toPatch.TrendSeries.AddRange(trendSeries);
        }


        void AppendRemainingSeries(Trend toPatch, List<TrendSeries> trendSeries)
        {
            AppendSeries(toPatch, trendSeries); //by default no extra step needed
        }

        /// <summary>
        /// Removes the first arrived series from the caller's list. That way, the later append adds
        /// only the rest.
        /// </summary>
        void PatchOldestSeriesAndPopFromArrivedData(Trend toPatch, List<TrendSeries> trendSeries)
        {
            var oldestArrivedSeries = trendSeries.First();
            trendSeries.RemoveAt(0);

            if (toPatch.TrendSeries.Any())
            {
                toPatch.TrendSeries.Last().Samples.AddRange(oldestArrivedSeries.Samples);
            }
            else
            {
                toPatch.TrendSeries.Add(oldestArrivedSeries);
            }
        }

        void RemoveTrend(string id)
        {
            CachedTrends.Remove(id);
        }
    }
}
