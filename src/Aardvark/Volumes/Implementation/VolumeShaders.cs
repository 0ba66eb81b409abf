/*
 * GPU-side helpers for rendering volumes stored as bricks in texture atlases, written in C# with
 * FShade's reflected definitions so they can be translated into shader code. Scalars are mapped to
 * colours through a palette lookup, and uniforms are read by name. Three storage buffers
 * (TreeFirst, TreeChildren, TreeInfos) encode a brick hierarchy whose node 0 is the root.
 * findIntersectingBrick and findBrickContaining first check TreeCount and the root box, then
 * descend the hierarchy: the first follows a ray using boxIntersectsRay, the second finds a point
 * using boxContainsPoint. Colour and compositing helpers, sampler definitions and sampleData
 * support the per-sample shading of the bricks found.
 */
using System;
using Aardvark.Base;
using Aardvark.Rendering;
using FShade;
using FShade.Imperative;
using Microsoft.FSharp.Core;
using App.Volumes;
using static FShade.UniformExtensions;

namespace Aardvark.Volumes.Implementation
{
    using Intervals = Aardvark.Base.Arrays.Arr<Aardvark.Base.S16<Aardvark.Base.Z>, Aardvark.Base.V3d>;


    [ReflectedDefinition]
    public static partial class VolumeShaders
    {
        #region constants

        /// <summary>
        /// Palette that heat interpolates; its length sets how many evenly spaced stops are mapped
        /// onto [0,1].
        /// </summary>
        public static V4d[] heatMapColors => SamplerResources.Palette;

        /// <summary>
        /// Unpacks an integer laid out as 0xRRGGBB into an opaque colour with channels in [0,1];
        /// the masks ignore any bits above 23. For example, 0xFF8000 gives about (1, 0.502, 0, 1).
        /// </summary>
        internal static V4d RgbToV4d(int i)
        {
            var color = new C4b((byte)((i >> 16) & 255), (byte)((i >> 8) & 255), (byte)(i & 255), (byte)255);
            return color.ToC4f().ToV4d();
        }

        internal static int[] IntData => SamplerResources.RgbColors;

        internal static V4d[] LodColorTable => SamplerResources.ColorSamples;

        /// <summary>
        /// Clamps c to [0,1] and linearly interpolates the palette, treating each entry as centred
        /// in an equal-width cell: index = c·N − 0.5. With N = 4 and c = 0.5, index = 1.5, so
        /// entries 1 and 2 are mixed half and half. c = 0 gives −0.5 and c = 1 gives 3.5, which
        /// fall through the two edge branches to the first and last entry.
        /// </summary>
        [Inline]
        public static V4d heat(double c)
        {
            c = Math.Max(0.0, c);
            c = Math.Min(1.0, c);
            var index = c * heatMapColors.Length - 0.5;
            var j = (int)Math.Floor(index);
            if (j < 0)
            {
                return heatMapColors[0];
            }
            else if (j >= heatMapColors.Length - 1)
            {
                return heatMapColors[heatMapColors.Length - 1];
            }
            else
            {
                var col1 = heatMapColors[j];
                var col2 = heatMapColors[j + 1];

                // Fraction between neighbouring entries, in [0,1) because j is the floor of index.
                var f = index - j;

                return col1 * (1.0 - f) + col2 * f;
            }
        }

        #endregion

        #region uniforms

        /// <summary>
        /// Each reader returns the uniform of the given name from the global uniform scope; the
        /// tree buffers below are read from the nested StorageBuffer scope instead.
        /// </summary>
        public static bool ReadIsStereo(UniformScope a) => op_Dynamic<bool>(uniform, "IsStereo");
        public static bool ReadMinMax(UniformScope a) => op_Dynamic<bool>(uniform, "MinMax");
        public static double ReadAmbient(UniformScope a) => op_Dynamic<double>(uniform, "Ambient");
        public static double ReadIsoAlpha(UniformScope a) => op_Dynamic<double>(uniform, "IsoAlpha");
        public static bool ReadLodColors(UniformScope a) => op_Dynamic<bool>(uniform, "LodColors");
        public static V4d ReadHighlightPos(UniformScope a) => op_Dynamic<V4d>(uniform, "HighlightPos");
        public static V4d ReadMeasureDistance(UniformScope a) => op_Dynamic<V4d>(uniform, "MeasureDistance");
        public static V3i ReadVirtualSize(UniformScope a) => op_Dynamic<V3i>(uniform, "VirtualSize");
        public static V3d ReadInvVirtualSize(UniformScope a) => op_Dynamic<V3d>(uniform, "InvVirtualSize");
        /// <summary>
        /// Node boxes of the brick hierarchy, indexed by node; entry 0 is the root.
        /// </summary>
        public static AtlasInfo[] ReadTreeInfos(UniformScope a) => op_Dynamic<AtlasInfo[]>(op_Dynamic<UniformScope>(uniform, "StorageBuffer"), "TreeInfos");
        /// <summary>
        /// Per-node offsets into TreeChildren: node n's children run from TreeFirst[n] up to, but
        /// excluding, TreeFirst[n+1], so every node read needs a following entry.
        /// </summary>
        public static int[] ReadTreeFirst(UniformScope a) => op_Dynamic<int[]>(op_Dynamic<UniformScope>(uniform, "StorageBuffer"), "TreeFirst");
        /// <summary>
        /// Flat list of child node indices, grouped per parent as TreeFirst describes.
        /// </summary>
        public static int[] ReadTreeChildren(UniformScope a) => op_Dynamic<int[]>(op_Dynamic<UniformScope>(uniform, "StorageBuffer"), "TreeChildren");
        public static int ReadTreeCount(UniformScope a) => op_Dynamic<int>(uniform, "TreeCount");
        public static V3i ReadAtlasSize(UniformScope a) => op_Dynamic<V3i>(uniform, "AtlasSize");
        public static V3d ReadInvAtlasSize(UniformScope a) => op_Dynamic<V3d>(uniform, "InvAtlasSize");
        public static double ReadThreshold(UniformScope a) => op_Dynamic<double>(uniform, "Threshold");
        public static M33d ReadViewNormalMatrix(UniformScope a) => op_Dynamic<M33d>(uniform, "ViewNormalMatrix");
        public static Intervals ReadLevelScaleFactor(UniformScope a) => op_Dynamic<Intervals>(uniform, "LevelScaleFactor");
        public static VolumeRenderMode ReadRenderMode(UniformScope a) => op_Dynamic<VolumeRenderMode>(uniform, "RenderMode");
        public static Skipping ReadAllowGpuSkipping(UniformScope a) => op_Dynamic<Skipping>(uniform, "AllowGpuSkipping");

        public static Lighting ReadLighting(UniformScope a) => op_Dynamic<Lighting>(uniform, "Lighting");
        public static bool ReadStochasticJitter(UniformScope a) => op_Dynamic<bool>(uniform, "StochasticJitter");

        public static Sampling ReadSampling(UniformScope a) => op_Dynamic<Sampling>(uniform, "Sampling");

        #endregion

        #region clipping

        public static V4d ReadClippingPlane0(UniformScope a) => op_Dynamic<V4d>(uniform, "ClippingPlane0");
        public static V4d ReadClippingPlane1(UniformScope a) => op_Dynamic<V4d>(uniform, "ClippingPlane1");
        public static bool ReadDebug(UniformScope a) => op_Dynamic<bool>(uniform, "Debug");

        #endregion

        #region find brick functions

        /// <summary>
        /// Sentinel entry distance meaning no child has been chosen yet during ray traversal; any
        /// child entering before it replaces it.
        /// </summary>
        public static double Infinity => 1.0E30;

        /// <summary>
        /// Slab test. Per axis, (bMin − origin)·invDir and (bMax − origin)·invDir give the ray
        /// parameters at the two planes; after swapping for negative directions, divInvDir holds
        /// the entry and minInvDir the exit values. The ray hits when the latest entry is not past
        /// the earliest exit (with 1e-6 tolerance) and that span overlaps [tMin, tMax], which is
        /// then narrowed in place; on false both refs keep their values. Example: origin 0, invDir
        /// (1,1,1), box [1,2]³, tMin 0, tMax 10 gives tMin 1, tMax 2.
        /// </summary>
        public static bool boxIntersectsRay(V3d origin, V3d invDirection, FSharpRef<double> tMin, FSharpRef<double> tMax, V3d bMin, V3d bMax)
        {
            var temp = 0.0;
            var divInvDir = (bMin - origin) * invDirection;
            var minInvDir = (bMax - origin) * invDirection;

            if (invDirection.X < 0.0)
            {
                // swap min and max
                temp = divInvDir.X;
                divInvDir.X = minInvDir.X;
                minInvDir.X = temp;
            }

            if (invDirection.Y < 0.0)
            {
                // swap min and max
                temp = divInvDir.Y;
                divInvDir.Y = minInvDir.Y;
                minInvDir.Y = temp;
            }

            // The X and Y spans are already disjoint, so the ray passes beside the box in the XY
            // projection and the Z axis needs no check.
            if (divInvDir.X > minInvDir.Y + 1E-6 || divInvDir.Y > minInvDir.X + 1E-6)
            {
                return false;
            }

            if (invDirection.Z < 0.0)
            {
                // swap min and max
                temp = divInvDir.Z;
                divInvDir.Z = minInvDir.Z;
                minInvDir.Z = temp;
            }

            // Folds X and Y into the X component (latest entry, earliest exit), so the Z test
            // below compares against the combined XY span.
            temp = divInvDir.X;

            divInvDir.X = Math.Max(temp, divInvDir.Y);
            temp = minInvDir.X;
            minInvDir.X = Math.Min(temp, minInvDir.Y);

            if (divInvDir.X > minInvDir.Z + 1E-6 || divInvDir.Z > minInvDir.X + 1E-6)
            {
                return false;
            }

            temp = Math.Max(divInvDir.X, Math.Max(divInvDir.Y, divInvDir.Z));
            var temp1 = Math.Min(minInvDir.X, Math.Min(minInvDir.Y, minInvDir.Z));

            // Rejects when the box lies wholly before tMin or wholly after tMax along the ray.
            if (temp1 < tMin.contents || temp > tMax.contents)
            {
                return false;
            }

            tMin.contents = Math.Max(tMin.contents, temp);
            tMax.contents = Math.Min(tMax.contents, temp1);
            return true;
        }

        [Inline]
        public static bool boxContainsPoint(V3d point, V3d bMin, V3d bMax)
        {
            return point.X >= bMin.X &&
                   point.X <= bMax.X &&
                   point.Y >= bMin.Y &&
                   point.Y <= bMax.Y &&
                   point.Z >= bMin.Z &&
                   point.Z <= bMax.Z;
        }

        /// <summary>
        /// Descends from the root. At each inner node it tests the children whose boxes the ray
        /// hits within the parent's span, skips those whose exit is not beyond minTMax, and picks
        /// the one with the smallest entry distance. It stops at a node without children and
        /// returns its TreeInfos index, writing its clipped span to tmin/tmax. It returns −1 if an
        /// inner node has no acceptable child or the leaf span misses the incoming [tmin, tmax].
        /// min and max must hold the root span on entry and are overwritten.
        /// </summary>
        internal static int TraverseBrickTree(V3d origin, V3d invDir, double minTMax, FSharpRef<double> tmin, FSharpRef<double> tmax, FSharpRef<double> min, FSharpRef<double> max)
        {
            var currentNode = 0;
            var candidateInterval = new V2d(min.contents, max.contents);
            // Sentinels describing an empty span, replaced once a leaf is reached.
            min.contents = 9.99999999999E10;
            max.contents = -9.99999999999E10;

            var continiue = true;
            while (continiue && currentNode >= 0)
            {
                var curchiIdx = op_Dynamic<int[]>(op_Dynamic<UniformScope>(uniform, "StorageBuffer"), "TreeFirst")[currentNode];
                var last = op_Dynamic<int[]>(op_Dynamic<UniformScope>(uniform, "StorageBuffer"), "TreeFirst")[currentNode + 1];

                // Equal offsets mean no children, so the current node is a leaf and its span is
                // the result.
                if (curchiIdx == last)
                {
                    min.contents = candidateInterval.X;
                    max.contents = candidateInterval.Y;
                    continiue = false;
                }
                else
                {
                    var parentInterval = candidateInterval;
                    // Stays −1 unless a child qualifies; otherwise the outer loop ends and the
                    // method returns −1.
                    currentNode = -1;
                    candidateInterval = new V2d(Infinity, Infinity);

                    while (curchiIdx != last)
                    {
                        var idx = op_Dynamic<int[]>(op_Dynamic<UniformScope>(uniform, "StorageBuffer"), "TreeChildren")[curchiIdx];

                        // Each child starts from the parent span, so its span is always clipped to
                        // the parent's.
                        var tempTMin = new FSharpRef<double>(parentInterval.X);
                        var tempTMax = new FSharpRef<double>(parentInterval.Y);
                        var info = op_Dynamic<AtlasInfo[]>(op_Dynamic<UniformScope>(uniform, "StorageBuffer"), "TreeInfos")[idx];
                        if (boxIntersectsRay(origin, invDir, tempTMin, tempTMax, info.Min.XYZ, info.Max.XYZ))
                        {
                            // The comparisons are strict, so among children with equal entry
                            // distance the first listed wins, and a child ending exactly at
                            // minTMax is skipped.
                            if (tempTMin.contents < candidateInterval.X && tempTMax.contents > minTMax)
                            {
                                currentNode = idx;
                                candidateInterval = new V2d(tempTMin.contents, tempTMax.contents);
                            }
                        }
                        curchiIdx = curchiIdx + 1;
                    }
                }
            }

            if (currentNode >= 0)
            {
                // Final check of the leaf span against the caller's range before it is written
                // back; when −1 is returned, tmin and tmax keep their input values.
                if (max.contents < tmin.contents || min.contents > tmax.contents)
                {
                    return -1;
                }
                else
                {
                    tmin.contents = min.contents;
                    tmax.contents = max.contents;
                    return currentNode;
                }
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// Returns the first leaf brick hit along the ray, considering only bricks whose exit lies
        /// past minTMax. It returns −1 when the tree is empty, the root is missed within [tmin,
        /// tmax], or the root span ends at or before minTMax. The root test clips copies, so tmin
        /// and tmax change only on success, where they receive the leaf's span.
        /// </summary>
        public static int findIntersectingBrick(V3d origin, V3d invDir, double minTMax, FSharpRef<double> tmin, FSharpRef<double> tmax)
        {
            if (op_Dynamic<int>(uniform, "TreeCount") > 0)
            {
                var min = new FSharpRef<double>(tmin.contents);
                var max = new FSharpRef<double>(tmax.contents);
                var root = op_Dynamic<AtlasInfo[]>(op_Dynamic<UniformScope>(uniform, "StorageBuffer"), "TreeInfos")[0];

                if (boxIntersectsRay(origin, invDir, min, max, root.Min.XYZ, root.Max.XYZ) &&
                    max.contents > minTMax)
                {
                    return TraverseBrickTree(origin, invDir, minTMax, tmin, tmax, min, max);
                }
                else
                {
                    return -1;
                }
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// Descends from the root into the first listed child whose box contains the point, until
        /// reaching a node without children, whose index is returned. Box faces are inclusive, so a
        /// point on a shared face goes to the earlier child. If an inner node has no child
        /// containing the point, the fragment is discarded and −1 is returned.
        /// </summary>
        internal static int TraverseBricksAt(V3d point)
        {
            var currentIdx = 0;
            var search = true;
            var targetNode = -1;

            while (search)
            {
                var curchiIdx = op_Dynamic<int[]>(op_Dynamic<UniformScope>(uniform, "StorageBuffer"), "TreeFirst")[currentIdx];
                var length = op_Dynamic<int[]>(op_Dynamic<UniformScope>(uniform, "StorageBuffer"), "TreeFirst")[currentIdx + 1] - curchiIdx;

                if (length == 0)
                {
                    targetNode = currentIdx;
                    search = false;
                }
                else
                {
                    var found = false;
                    var i = 0;

                    while (!found && i < length)
                    {
                        var cur = op_Dynamic<int[]>(op_Dynamic<UniformScope>(uniform, "StorageBuffer"), "TreeChildren")[curchiIdx + i];
                        var info = op_Dynamic<AtlasInfo[]>(op_Dynamic<UniformScope>(uniform, "StorageBuffer"), "TreeInfos")[cur];
                        if (boxContainsPoint(point, info.Min.XYZ, info.Max.XYZ))
                        {
                            currentIdx = cur;
                            found = true;
                        }
                        else
                        {
                            i = i + 1;
                        }
                    }

                    if (!found)
                    {
                        Primitives.discard();
                        targetNode = -1;
                        search = false;
                    }
                }
            }

            return targetNode;
        }

        /// <summary>
        /// Leaf lookup for a point: −1 when the tree is empty or the point lies outside the root
        /// box, otherwise the result of TraverseBricksAt.
        /// </summary>
        public static int findBrickContaining(V3d point)
        {
            if (op_Dynamic<int>(uniform, "TreeCount") > 0)
            {
                var root = op_Dynamic<AtlasInfo[]>(op_Dynamic<UniformScope>(uniform, "StorageBuffer"), "TreeInfos")[0];
                if (boxContainsPoint(point, root.Min.XYZ, root.Max.XYZ))
                {
                    return TraverseBricksAt(point);
                }
                else
                {
                    return -1;
                }
            }
            else
            {
                return -1;
            }
        }

        #endregion

        #region useful functions

        /// <summary>
        /// Converts HSV to RGB using the six-sector scheme, where hi is the sector 0..5 and f the
        /// position inside it. Hue is wrapped into [0,1), so 1.25 and −0.75 both become 0.25;
        /// saturation and value are clamped to [0,1].
        /// </summary>
        public static V3d hsv2rgb(double h, double s, double v)
        {
            s = Math.Min(1.0, Math.Max(0.0, s));
            v = Math.Min(1.0, Math.Max(0.0, v));
            var hh = h % 1.0;
            hh = hh < 0.0 ? hh + 1.0 : hh;

            var hi = (int)Math.Floor(hh * 6.0);
            var f = hh * 6.0 - hi;
            var p = v * (1.0 - s);
            var q = v * (1.0 - s * f);
            var t = v * (1.0 - s * (1.0 - f));

            // The switch is on hi − 1, so sector 0 lands in default and sectors 1–5 in cases 0–4.
            // Example: h = 0.5, s = v = 1 gives hi = 3, f = 0, p = 0, q = 1, hence case 2 and (0,
            // 1, 1).
            switch (hi - 1)
            {
                case 0: return new V3d(q, v, p);
                case 1: return new V3d(p, v, t);
                case 2: return new V3d(p, q, v);
                case 3: return new V3d(t, p, v);
                case 4: return new V3d(v, p, q);
                default: return new V3d(v, t, p);
            }
        }

        /// <summary>
        /// Rescales opacity for a step length relative to a reference step: α' = 1 − (1 −
        /// α)^relativeStep. So α = 0.5 at relativeStep 2 becomes 0.75, and relativeStep 1 leaves it
        /// unchanged. Nearly transparent colours (α below 1e-5) are returned as they are.
        /// </summary>
        public static V4d alphaCorrection(double relativeStep, V4d color)
        {
            if (color.W < 1E-5) return color;
            else return new V4d(color.XYZ, 1.0 - Fun.Power(1.0 - color.W, relativeStep));
        }

        /// <summary>
        /// Front-to-back compositing. a is the accumulated result, its colour already weighted by
        /// opacity; b is a new sample whose colour is weighted by its own alpha here. b contributes
        /// only through the transparency 1 − a.W that a leaves, so a.W = 0.6 and b.W = 0.5 give
        /// alpha 0.8.
        /// </summary>
        [Inline]
        public static V4d compose(V4d a, V4d b)
        {
            return new V4d(a.XYZ + (1.0 - a.W) * b.W * b.XYZ, a.W + (1.0 - a.W) * b.W);
        }

        /// <summary>
        /// Rounds value away from zero to a multiple of align, using the remainder of the magnitude
        /// so both signs are handled alike. Values within 1e-9 of a multiple are returned
        /// unchanged. Example with align 1: 2.3 becomes 3.0 and −2.5 becomes −3.0.
        /// </summary>
        public static double nextMultiple(double align, double value)
        {
            var left = Math.Abs(value) % align;

            if (left < 1E-9) return value;
            else if (value < 0.0) return value - align + left;
            else return value + align - left;
        }

        /// <summary>
        /// Subtracts the remainder, so for positive values the result is the multiple of align at
        /// or below value: 2.7 with align 1 gives 2.0. A remainder within 1e-8 of zero leaves value
        /// unchanged.
        /// </summary>
        public static double prevMultiple(double align, double value)
        {
            var left = value % align;

            if (Math.Abs(left) < 1E-8) return value;
            else return value - left;
        }

        #endregion

        #region Samplers

        /// <summary>
        /// Linear-filtered atlas samplers that sampleData reads through indices 0 to 3.
        /// </summary>
        public static Sampler3d[] atlas => SamplerResources.ForwardVolumeSamplers;

        /// <summary>
        /// Builds a clamp-to-edge, linearly filtered 3D sampler bound to the texture uniform named
        /// "Data" followed by i; coordinates outside [0,1] read the border texels.
        /// </summary>
        internal static Sampler3d CreateDataSampler(int i)
        {
            var builder = SamplerBuilders.sampler3d;
            return builder.Run(
                builder.Filter(
                    builder.AddressW(
                        builder.AddressV(
                            builder.AddressU(
                                builder.Texture(TextureMustBeSpecified.TextureMustBeSpecified, op_Dynamic<ShaderTextureHandle>(uniform, "Data" + i)),
                                WrapMode.Clamp),
                            WrapMode.Clamp),
                        WrapMode.Clamp),
                    Filter.MinMagLinear));
        }

        internal static Sampler3d[] AtlasSamplers => SamplerResources.ForwardVolumeSamplerSlots;

        /// <summary>
        /// Point-filtered counterparts of atlas.
        /// </summary>
        public static Sampler3d[] atlasNearest => SamplerResources.BackwardVolumeSamplers;

        /// <summary>
        /// Same as CreateDataSampler but with point filtering, so each sample returns a single
        /// texel value without interpolation.
        /// </summary>
        internal static Sampler3d CreateNearestDataSampler(int i)
        {
            var builder = SamplerBuilders.sampler3d;
            return builder.Run(
                builder.Filter(
                    builder.AddressW(
                        builder.AddressV(
                            builder.AddressU(
                                builder.Texture(TextureMustBeSpecified.TextureMustBeSpecified, op_Dynamic<ShaderTextureHandle>(uniform, "Data" + i)),
                                WrapMode.Clamp),
                            WrapMode.Clamp),
                        WrapMode.Clamp),
                    Filter.MinMagPoint));
        }

        internal static Sampler3d[] AtlasSamplersAlt => SamplerResources.BackwardVolumeSamplerSlots;

        #endregion

        #region Sample data

        /// <summary>
        /// Reads one atlas texture at mip level 0. Each branch indexes atlas with a constant, and
        /// any texIndex other than 0–2 reads atlas[3]. With the MinMax uniform set, the first three
        /// channels are returned; otherwise the first channel is repeated in all three components.
        /// </summary>
        [Inline]
        public static V3d sampleData(int texIndex, V3d atlasCoord)
        {
            V4d sampled;
            switch (texIndex)
            {
                case 0: sampled = atlas[0].SampleLevel(atlasCoord, 0.0); break;
                case 1: sampled = atlas[1].SampleLevel(atlasCoord, 0.0); break;
                case 2: sampled = atlas[2].SampleLevel(atlasCoord, 0.0); break;
                default: sampled = atlas[3].SampleLevel(atlasCoord, 0.0); break;
            }

            if (op_Dynamic<bool>(uniform, "MinMax")) return sampled.XYZ;
            else return new V3d(sampled.X, sampled.X, sampled.X);
        }
        #endregion
    }
}
