using System.Collections.Generic;
using System.Linq;

namespace selraRen.Model {
    public class Trend {
        public long LastSequenceNumber { get; set; }

        public string Guid { get; set; }

        public List<TrendSeries> TrendSeries { get; } = new List<TrendSeries>();

        public Trend(List<TrendSeries> trendSeries) {
            TrendSeries = trendSeries;
        }

        public static Trend EmptyTrend() {
            return new Trend(new List<TrendSeries>());
        }

        /// <summary>
        /// Two trends are equal only when their series match in order and their sequence number and
        /// Guid are the same.
        /// </summary>
        public override bool Equals(object something) {
            var otherTrend = something as Trend;
            return otherTrend != null &&
                TrendSeries.SequenceEqual(otherTrend.TrendSeries) &&
                LastSequenceNumber == otherTrend.LastSequenceNumber && Guid == otherTrend.Guid;
        }

        public override int GetHashCode() {
            // Multiplying by 397 before the XOR keeps sequence number and Guid from cancelling
            // each other.
            return LastSequenceNumber.GetHashCode() * 397 ^ (Guid != null ? Guid.GetHashCode() : 0);
        }
    }
}
