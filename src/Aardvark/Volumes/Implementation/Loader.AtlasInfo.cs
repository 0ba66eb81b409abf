using System;
using Aardvark.Base;
using Aardvark.Volumes.Implementation;
using FShade.Imperative;
using Microsoft.FSharp.Core;

namespace Aardvark.Volumes.Implementation {
    /// <summary>
    /// Packs brick data in the W components of the four vectors: ScaleAndLevel.W is the level, OffsetAndTexture.W the
    /// texture slot, Min.W and Max.W the value range. Min.XYZ and Max.XYZ are the box bounds.
    /// </summary>
    [ReflectedDefinition]
    public static class AtlasInfoModule {
        /// <summary>
        /// The level is stored as a double and truncated on read, so it must be written as a whole
        /// number.
        /// </summary>
        [Inline] public static int level(AtlasInfo info) { return (int)info.ScaleAndLevel.W; }
        [Inline] public static int textureIndex(AtlasInfo info) { return (int)info.OffsetAndTexture.W; }
        [Inline] public static V2d valueRange(AtlasInfo info) { return new V2d((double)info.Min.W, (double)info.Max.W); }
        [Inline] public static V3d rayDirFactor(AtlasInfo info) { return new V3d(info.ScaleAndLevel.XYZ); }
        [Inline] public static V3d originOffset(AtlasInfo info) { return new V3d(info.OffsetAndTexture.XYZ); }

        [Inline]
        public static bool contains(V3d tc, AtlasInfo info) {
            // Both bounds are inclusive, so a point on a face of the box counts as inside.
            return tc.X >= info.Min.X && tc.X <= info.Max.X &&
                   tc.Y >= info.Min.Y && tc.Y <= info.Max.Y &&
                   tc.Z >= info.Min.Z && tc.Z <= info.Max.Z;
        }

        [Inline]
        public static V3d boundsMin(AtlasInfo info) { return new V3d(info.Min.XYZ); }

        [Inline]
        public static V3d boundsMax(AtlasInfo info) { return new V3d(info.Max.XYZ); }

        // Method to determine if a ray intersects the axis-aligned box of a brick.
        public static bool intersectsRay(V3d origin, V3d invDirection, FSharpRef<double> tMin, FSharpRef<double> tMax, AtlasInfo info) {

            // Minimum and maximum box bounds.
            var min = new V3d(info.Min.XYZ);
            var max = new V3d(info.Max.XYZ);

            // Must be initialised before use because shader translation needs the local to be
            // defined.
            double swap = 0.0;

            // Calculate candidate t-values.
            var tNear = (min - origin) * invDirection;
            // invDirection is 1/dir per axis, so an axis with zero direction gives infinities
            // rather than a division inside the shader.
            var tFar = (max - origin) * invDirection;

            // If swapping needed, do it here.
            if (invDirection.X < 0.0) {
                // With a negative direction the far face is hit first, so the two t-values are
                // swapped to keep tNear <= tFar.
                swap = tNear.X;
                tNear.X = tFar.X;
                tFar.X = swap;
            }
            if (invDirection.Y < 0.0) {
                swap = tNear.Y;
                tNear.Y = tFar.Y;
                tFar.Y = swap;
            }

            // Check for ray miss in 2D space.
            if (tNear.X > tFar.Y + 0.01 || tNear.Y > tFar.X + 0.01) return false;

            // Swap in 3D space if needed.
            if (invDirection.Z < 0.0) {
                swap = tNear.Z;
                tNear.Z = tFar.Z;
                tFar.Z = swap;
            }

            // Combine t-values.
            tNear.X = Math.Max(tNear.X, tNear.Y);
            tFar.X = Math.Min(tFar.X, tFar.Y);

            // Check for ray miss in 3D space.
            if (tNear.X > tFar.Z + 0.01 || tNear.Z > tFar.X + 0.01) return false;

            // At this point we know there is an intersection in 3D space.

            // Compute intersection t-values.
            double t0 = Math.Max(tNear.X, Math.Max(tNear.Y, tNear.Z));
            double t1 = Math.Min(tFar.X, Math.Min(tFar.Y, tFar.Z));

            // Lastly, ensure the intersection is within the input t range.
            if (t1 < tMin.contents || t0 > tMax.contents) return false;

            // Narrows the caller's range in place. For example, [0, 10] against a box spanning [2,
            // 5] becomes [2, 5].
            tMin.contents = Math.Max(tMin.contents, t0);
            tMax.contents = Math.Min(tMax.contents, t1);
            return true;
        }
    }
}

namespace App.Volumes {
    internal static class TreeHolder {
        /// <summary>
        /// Zero-sized tree with empty arrays, used where no bricks are loaded.
        /// </summary>
        internal static readonly GPUTree EmptyTree =
            new GPUTree(0, Array.Empty<AtlasInfo>(), Array.Empty<int>(), Array.Empty<int>());

        internal static int SpareCounter;
    }
}
