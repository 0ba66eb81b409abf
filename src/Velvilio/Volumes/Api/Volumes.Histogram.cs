/*
 * Builds DataRanges from a volume's histogram: the bin span returned by TrimZeros as indices and
 * as fractions of the bin count, a 4096-sample histogram scaled to 0..1, and the Otsu threshold.
 */
using System;
using System.Linq;
using Aardvark.Base;
using Aardvark.Volumes;

namespace Velvilio.Volumes.Api
{
    public static partial class Histogram
    {
        public static DataRanges computeHistogramAndRanges(VolumeStoreInfo data)
        {
            var threshold = data.GetOtsuThreshold();

            var arr = data.Histogram;
            // The number of bins, used to turn bin indices into fractions. With 65536 bins, a span
            // of 100..2000 becomes about 0.0015..0.0305.
            var maxVal = (double)arr.Length;

            var (newMin, newMax, trimmed) = Velvilio.Volumes.Api.Array.TrimZeros(arr);
            var nativeRange = new Range1i(newMin, newMax);
            var range = new Range1d(nativeRange.Min / maxVal, nativeRange.Max / maxVal);

            double[] normalize(long[] v)
            {
                // Each bin becomes its share of the trimmed total, so the values sum to 1.
                var sum = (double)v.Sum();
                return v.Select(vv => vv / sum).ToArray();
            }

            var nHistogram = normalize(trimmed);
            var nRange = range;

            double[] resizeHistogram(int size, double[] h) => downsample(h, size);

            (double, double, double[]) cleanup(double[] v)
            {
                var res = v.Select(x => cleanupValue(maxVal, x)).ToArray();
                return (res.Min(), res.Max(), res);
            }

            var (min, max, modHisto) = cleanup(resizeHistogram(4096, nHistogram));
            // Min-max scaling maps the smallest cleaned value to 0 and the largest to 1. The
            // result keeps the raw array, not the trimmed one.
            var normalizedHistogram = modHisto.Select(x => (x - min) / (max - min)).ToArray();

            return new DataRanges(nRange, nativeRange, arr, normalizedHistogram, maxVal, threshold);
        }

        public static DataRanges emptyDataRanges { get; } =
            new DataRanges(
                new Range1d(0.0, 1.0),
                new Range1i(0, 65535),
                System.Array.Empty<long>(),
                System.Array.Empty<double>(),
                65535.0,
                0.0);
    }
}
