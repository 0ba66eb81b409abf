/*
 * Strips leading and trailing zero entries from a long array and returns the kept bounds together
 * with the trimmed copy.
 */
using System;
using Microsoft.FSharp.Collections;

namespace Velvilio.Volumes.Api
{
    public static class Array
    {
        public static Tuple<int, int, long[]> TrimZeros(long[] arr)
        {
            var startIndex = 0;
            var endIndex = arr.Length - 1;
            // Interior zeros are kept: for [0,5,0,7,0] start becomes 1 and end becomes 3, giving
            // (1, 3, [5,0,7]). An all-zero or empty array yields a count of zero and an empty
            // result.
            while (startIndex <= endIndex && arr[startIndex] == 0L)
            {
                startIndex = startIndex + 1;
            }

            while (endIndex >= startIndex && arr[endIndex] == 0L)
            {
                endIndex = endIndex - 1;
            }

            return new Tuple<int, int, long[]>(startIndex, endIndex, ArrayModule.GetSubArray(arr, startIndex, 1 + endIndex - startIndex));
        }
    }
}
