using System;
using System.Linq;
using Aardvark.Base;
using Microsoft.FSharp.Core;

namespace Velvilio.Volumes.Api
{
    /// <summary>
    /// What the histogram of a volume says about its values: the occupied range of the value space
    /// (normalized and in bins), the full histogram, a cleaned-up small one for display, the
    /// number of bins and the Otsu threshold.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class DataRanges
    {
        public Range1d thresholdRange { get; }
        public Range1i dataRange { get; }
        public long[] histogram { get; }
        public double[] smallHistogram { get; }
        public double maxValue { get; }
        public double otsu { get; }

        public DataRanges(Range1d thresholdRange, Range1i dataRange, long[] histogram, double[] smallHistogram, double maxValue, double otsu)
        {
            this.thresholdRange = thresholdRange;
            this.dataRange = dataRange;
            this.histogram = histogram;
            this.smallHistogram = smallHistogram;
            this.maxValue = maxValue;
            this.otsu = otsu;
        }
    }

    public static partial class Histogram
    {
        /// <summary>Resamples h to size bins: each bin averages the source bins it covers (or takes the nearest one).</summary>
        public static double[] downsample(double[] h, int size)
        {
            var res = new double[size];
            if (h.Length == 0) return res;
            for (int i = 0; i < size; i++)
            {
                int a = (int)((long)i * h.Length / size);
                int b = Math.Max(a + 1, (int)((long)(i + 1) * h.Length / size));
                res[i] = h.Skip(a).Take(b - a).Average();
            }
            return res;
        }

        /// <summary>Log scale for display (a bin's count relative to the bin count); NaN and infinities give 0.</summary>
        public static double cleanupValue(double maxVal, double v)
        {
            var r = Math.Log(1.0 + v * maxVal);
            return double.IsNaN(r) || double.IsInfinity(r) ? 0.0 : r;
        }
    }

    public static partial class UI
    {
        /// <summary>A histogram value as the page draws it: within 0..1, NaN as 0.</summary>
        internal static double ToHistogramValue(double d) => double.IsNaN(d) ? 0.0 : Math.Max(0.0, Math.Min(1.0, d));

        /// <summary>The iso value that the page sends (invariant number text).</summary>
        internal static double ParseIso(string s) => double.Parse(s, System.Globalization.CultureInfo.InvariantCulture);
    }
}
