using System;
using System.Collections.Generic;
using System.Linq;

namespace selraRen.Model
{
    public class TrendSample
    {
        public long SequenceNumber { get; set; }
        public DateTime TimeStamp { get; set; }
        public double Value { get; set; }
        public bool HasBacnetStatus { get; set; }
        public bool HasTimeChanged { get; set; }
        /// <summary>
        /// Equality rests on sequence number, time stamp and value only; the two status flags never
        /// take part.
        /// </summary>
        public override bool Equals(object obj)
        {
            var sample = obj as TrendSample;
            if (sample == null)
            {
                return false;
            }
            return SequenceNumber == sample.SequenceNumber && TimeStamp == sample.TimeStamp && Value.Equals(sample.Value);
        }

        public override int GetHashCode()
        {
            // The multiplier 397 spreads the fields apart before each XOR, so swapping values
            // between fields usually yields a different hash.
            return (SequenceNumber.GetHashCode() * 397 ^ TimeStamp.GetHashCode()) * 397 ^ Value.GetHashCode();
        }
    }

    public class TrendSeries
    {
        public TrendSeries(List<TrendSample> samples)
        {
            Samples = samples;
        }

        public List<TrendSample> Samples { get; }

        public void AddSample(TrendSample sample)
        {
            Samples.Add(sample);
        }

        /// <summary>
        /// Series equality compares their samples in order, so the same samples in another order
        /// count as a different series.
        /// </summary>
        public override bool Equals(object obj)
        {
            var series = obj as TrendSeries;
            if (series == null)
            {
                return false;
            }
            return Samples.SequenceEqual(series.Samples);
        }

        public override int GetHashCode()
        {
            // Unchecked lets the running product wrap around on overflow instead of throwing,
            // however many samples the series holds.
            unchecked
            {
                var hash = 17;
                foreach (var sample in Samples)
                {
                    hash = hash * 31 + sample.GetHashCode();
                }
                return hash;
            }
        }
    }
}
