/*
 * Finds the leaf brick of a GPUTree that a ray enters first. intersectsRay clips the ray against
 * the root box on copies of the caller's interval, then FindClosestHit walks the tree depth first
 * with an explicit stack, keeping the leaf with the smallest entry distance. The result is the
 * leaf's node number or -1, and on a hit the caller's tmin and tmax are overwritten with that
 * leaf's interval.
 */
using Aardvark.Base;
using App.Volumes;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Aardvark.Volumes.Implementation
{
    public static partial class GPUTreeModule 
    {
        public static GPUTree empty => TreeHolder.EmptyTree;

        internal static int FindClosestHit(
            V3d origin, V3d invDir, FSharpRef<double> tmin,
            FSharpRef<double> tmax, GPUTree tree,
            FSharpRef<double> min, FSharpRef<double> max, Unit unitVar)
        {
            // Each entry packs the node number in X and the ray's entry and exit distances in Y
            // and Z; at most 32 entries can be pending, and one more push throws
            // IndexOutOfRangeException.
            var stack = ArrayModule.ZeroCreate<V3d>(32);
            stack[0] = new V3d(0, min.contents, max.contents);
            var stackPtr = 1;
            // Sentinels that make the first leaf reached win; from then on min and max hold the
            // best leaf's interval, e.g. leaves entered at 2.0 then 1.5 leave 1.5.
            min.contents = 99999999999.9;
            max.contents = -99999999999.9;
            var result = -1;
            while (stackPtr > 0)
            {
                var data = stack[stackPtr - 1];
                var id = (int)data.X;
                var minmax = data.YZ;
                --stackPtr;
                var start = tree.first[id];
                var end = tree.first[id + 1];
                var count = end - start;
                // A node with no children (first[id] equal to first[id + 1]) counts as a leaf.
                if (!(count != 0))
                {
                    // Strict comparison, so on equal entry distances the leaf popped first is
                    // kept.
                    if (minmax.X < min.contents)
                    {
                        min.contents = minmax.X;
                        max.contents = minmax.Y;
                        result = id;
                    }
                } else
                {
                    int i;
                    for (i = start; i <= end - 1; i++)
                    {
                        var slotid = tree.children[i];
                        // Each child test starts from the parent's entry distance and the caller's
                        // tmax, and whatever the test leaves in these refs is pushed as the
                        // child's interval.
                        var arg = new FSharpRef<double>(minmax.X);
                        var arg0 = new FSharpRef<double>(tmax.contents);
                        if (AtlasInfoModule.intersectsRay(
                          origin, invDir, arg, arg0, tree.infos[slotid]))
                        {
                            stack[stackPtr] = new V3d(slotid, arg.contents, arg0.contents);
                            ++stackPtr;
                        }
                    }
                }
            }

            if (result >= 0) {
                // The best leaf only counts if its interval overlaps the caller's; with tmin 0 and
                // tmax 10, a leaf spanning 12 to 15 gives -1 and leaves tmin and tmax untouched.
                if (max.contents >= tmin.contents && min.contents <= tmax.contents) {
                    tmin.contents = min.contents;
                    tmax.contents = max.contents;
                    return result;
                }
                return -1;
            }

            return -1;
        }

        /// <summary>
        /// Marks the five parameters as separate curried arguments for F# callers.
        /// </summary>
        [CompilationArgumentCounts(new int[] { 1, 1, 1, 1, 1})]
        public static int intersectsRay(V3d origin, V3d invDir, 
          FSharpRef<double> tmin, FSharpRef<double> tmax, GPUTree tree)
        {
            // A tree with count at zero or below is treated as empty and misses every ray.
            if (!(tree.count <= 0)) {
                // Copies, so a miss at the root leaves the caller's tmin and tmax unchanged; on a
                // hit they seed FindClosestHit's min and max.
                var tmin1 = new FSharpRef<double>(tmin.contents);
                var tmax1 = new FSharpRef<double>(tmax.contents);
                if (AtlasInfoModule.intersectsRay(origin, invDir, tmin1, tmax1, tree.infos[0])) {
                    return FindClosestHit(
                      origin, invDir, tmin, tmax, tree,
                      tmin1, tmax1, null);
                }
                return -1;
            }
            return -1;
        }
    }
}
