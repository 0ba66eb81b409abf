/*
 * Shrinks images and builds data URLs, and clips a segment to a convex hull whose inside is where
 * every plane's height is zero or below.
 */
using System;
using Aardvark.Base;
using Microsoft.FSharp.Core;
using SixLabors.ImageSharp.Processing;

namespace Velvilio.Volumes.Api
{
    public static class Utilities
    {
        public static PixImage<byte> downsample(V2i maxSize, PixImage<byte> img)
        {
            // The smaller per-axis ratio keeps the aspect ratio: 2048x1024 into 512x512 gives
            // ratios 0.25 and 0.5, so the result is 512x256. Smaller images get enlarged.
            var f = new V2d(maxSize) / new V2d(img.Size);
            var factor = f[f.MinorDim];
            var n = new V2i(V2d.Round(new V2d(img.Size) * factor));
            return img.ResizedImageSharp(n, KnownResamplers.Bicubic);
        }

        public static string toDataURL(byte[] img)
        {
            return "data:image/jpeg;base64," + Convert.ToBase64String(img);
        }
    }

    public static class GeoemtryExtensions
    {
        internal static bool IsInsideHull(Plane3d[] planes, int pi, int i, V3d pt)
        {
            // Checks every plane except pi, the plane the point was computed on.
            if (i >= planes.Length)
                return true;
            else if (i == pi)
                return IsInsideHull(planes, pi, i + 1, pt);
            else if (planes[i].Height(pt) <= 0.0)
                return IsInsideHull(planes, pi, i + 1, pt);
            else
                return false;
        }

        public static FSharpOption<Line3d> clipLine(Line3d line, Hull3d hull)
        {
            var planes = hull.PlaneArray;

            var p0 = line.P0;
            var p1 = line.P1;

            var inside = true;
            var i = 0;
            while (i < planes.Length)
            {
                var plane = planes[i];
                var h0 = plane.Height(p0);
                var h1 = plane.Height(p1);

                if (h0 < 0.0 && h1 > 0.0)
                {
                    // Interpolates to zero height: h0 = -1 and h1 = 3 give (3*p0 + p1)/4, a
                    // quarter of the way from p0.
                    var pt = (p0 * h1 - p1 * h0) / (h1 - h0);
                    // The outside endpoint moves only if the cut lies within all other planes.
                    if (IsInsideHull(planes, i, 0, pt))
                        p1 = pt;
                }
                else if (h1 < 0.0 && h0 > 0.0)
                {
                    var pt = (p0 * h1 - p1 * h0) / (h1 - h0);
                    if (IsInsideHull(planes, i, 0, pt))
                        p0 = pt;
                }
                else if (h0 > 0.0 && h1 > 0.0)
                {
                    inside = false;
                    // Both ends are outside this plane, so no part is inside. Together with the
                    // increment below, this ends the loop.
                    i = planes.Length;
                }

                i = i + 1;
            }

            if (inside) return FSharpOption<Line3d>.Some(new Line3d(p0, p1));
            else return null;
        }
    }
}
