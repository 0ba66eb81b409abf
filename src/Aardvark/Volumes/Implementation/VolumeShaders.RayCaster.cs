using System;
using Aardvark.Base;
using Aardvark.Base.Arrays;
using Aardvark.Rendering;
using App.Volumes;
using FShade;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Quotations;
using static FShade.UniformExtensions;

namespace Aardvark.Volumes.Implementation
{
    public static partial class VolumeShaders
    {
        /// <summary>The shader entry points: quotations of a call of their body (shader code below) with the stage input.</summary>
        public static FSharpExpr<Vertex> traceVertex(Vertex v) => Quote<Vertex>(nameof(traceVertexBody), v);

        public static FSharpExpr<Fragment> trace(Vertex v) => Quote<Fragment>(nameof(traceBody), v);

        public static FSharpExpr<Fragment> background(Effects.Vertex v) => Quote<Fragment>(nameof(backgroundBody), v);

        static FSharpExpr<T> Quote<T>(string body, object input) =>
            FSharpExpr.Cast<T>(FSharpExpr.Call(typeof(VolumeShaders).GetMethod(body), ListModule.OfArray(new[] { FSharpExpr.Value(input, input.GetType()) })));

        /// <summary>
        /// The box corner in volume coordinates ([0,1]^3, the model trafo holds the scale) goes to
        /// clip space; the camera and the ray direction are given in volume coordinates.
        /// </summary>
        public static Vertex traceVertexBody(Vertex v)
        {
            var perModel = op_Dynamic<UniformScope>(uniform, "PerModel");
            var camera = op_Dynamic<M44d>(perModel, "ModelViewTrafoInv") * new V4d(0.0, 0.0, 0.0, 1.0);
            var camPos = camera.XYZ / camera.W;
            return new Vertex(
                op_Dynamic<M44d>(perModel, "ModelViewProjTrafo") * v.Position,
                op_Dynamic<M44d>(perModel, "ModelViewTrafo") * v.Position,
                v.Position,
                camPos,
                (v.Position.XYZ - camPos).Normalized);
        }

        /// <summary>
        /// The ray caster. From the eye (or the near clipping plane) to the solid scene's depth it
        /// goes brick by brick through the tree (findIntersectingBrick), skips bricks whose value
        /// range cannot contribute (shouldSkipBrick) and samples the others with a step of half a
        /// voxel of their level: in Iso mode the first crossings of the threshold are shaded with
        /// the gradient, in Dvr mode the samples are classified with the pre-integrated transfer
        /// table and composed front to back, in the experimental mode they are composed as
        /// emission and absorption. DepthLayers gets the depths of the first four hits (1 = none).
        /// </summary>
        public static Fragment traceBody(Vertex v)
        {
            var storage = op_Dynamic<UniformScope>(uniform, "StorageBuffer");
            var origin = v.modelCamPos;
            var dir = v.modelCamDir;
            var invDir = 1.0 / dir;
            var mode = op_Dynamic<VolumeRenderMode>(uniform, "RenderMode");
            var threshold = op_Dynamic<double>(uniform, "Threshold");

            // The solid scene ends the ray.
            var fc = fragCoord();
            double solid;
            if (op_Dynamic<bool>(uniform, "IsStereo"))
                solid = backgroundDepthArr.SampleLevel(fc.XY / new V2d(backgroundDepthArr.Size), layer(), 0.0).X;
            else
                solid = backgroundDepth.SampleLevel(fc.XY / new V2d(backgroundDepth.Size), 0.0).X;
            var ndc = new V2d(2.0 * fc.X / backgroundDepth.Size.X - 1.0, 2.0 * fc.Y / backgroundDepth.Size.Y - 1.0);
            var tEnd = V3d.Dot(unproject(ndc, 2.0 * solid - 1.0) - origin, dir);
            var tStart = 0.0;

            // Clipping planes (normal, distance in volume coordinates) keep the side the normal points to.
            var plane0 = op_Dynamic<V4d>(uniform, "ClippingPlane0");
            var plane1 = op_Dynamic<V4d>(uniform, "ClippingPlane1");
            for (var i = 0; i < 2; i++)
            {
                var plane = i == 0 ? plane0 : plane1;
                var d = V3d.Dot(plane.XYZ, dir);
                var h = plane.W - V3d.Dot(plane.XYZ, origin);
                if (Math.Abs(d) > 1E-9)
                {
                    if (d > 0.0) tStart = Math.Max(tStart, h / d);
                    else tEnd = Math.Min(tEnd, h / d);
                }
                else if (h > 0.0) tEnd = -1.0;
            }

            var color = V4d.Zero;
            var depths = new V4d(1.0, 1.0, 1.0, 1.0);
            var hits = 0;
            var samples = 0;
            var lastT = tStart;
            var lastValue = -1.0;
            var lastSign = 0;
            var jitter = op_Dynamic<bool>(uniform, "StochasticJitter") ? randomV4d().X : 0.0;
            var searching = tEnd > tStart;

            while (searching && color.W < 0.99 && samples < maxSamples)
            {
                var tmin = new FSharpRef<double>(lastT);
                var tmax = new FSharpRef<double>(tEnd);
                var brick = findIntersectingBrick(origin, invDir, lastT, tmin, tmax);
                if (brick < 0)
                {
                    searching = false;
                }
                else
                {
                    var info = op_Dynamic<AtlasInfo[]>(storage, "TreeInfos")[brick];
                    var level = (int)info.ScaleAndLevel.W;
                    if (op_Dynamic<Skipping>(uniform, "AllowGpuSkipping") == Skipping.Allowed && shouldSkipBrick(new V2d(info.Min.W, info.Max.W)))
                    {
                        // A skipped brick breaks the run of samples.
                        lastValue = -1.0;
                        lastSign = 0;
                    }
                    else
                    {
                        var texIndex = (int)info.OffsetAndTexture.W;
                        var scale = info.ScaleAndLevel.XYZ;
                        var offset = info.OffsetAndTexture.XYZ;
                        var voxel = op_Dynamic<V3d>(uniform, "InvVirtualSize") * op_Dynamic<Arr<S16<Z>, V3d>>(uniform, "LevelScaleFactor")[level];
                        var step = 0.5 * Math.Min(voxel.X, Math.Min(voxel.Y, voxel.Z));
                        var relativeStep = step / (0.5 * Math.Min(op_Dynamic<V3d>(uniform, "InvVirtualSize").X, Math.Min(op_Dynamic<V3d>(uniform, "InvVirtualSize").Y, op_Dynamic<V3d>(uniform, "InvVirtualSize").Z)));
                        var t = tmin.contents + jitter * step;
                        jitter = 0.0;
                        while (t < tmax.contents && color.W < 0.99 && samples < maxSamples)
                        {
                            var p = origin + dir * t;
                            var value = sampleWithLast(brick, p, info.Min.XYZ, info.Max.XYZ, scale * p + offset, texIndex).X;
                            if (mode == VolumeRenderMode.Iso)
                            {
                                var sign = iso(value);
                                if (lastSign != 0 && sign != lastSign)
                                {
                                    // The crossing lies between the last sample and this one.
                                    var lo = t - step;
                                    var hi = t;
                                    for (var k = 0; k < 4; k++)
                                    {
                                        var mid = 0.5 * (lo + hi);
                                        var midValue = sampleGlobal(origin + dir * mid).X;
                                        if (iso(midValue) == lastSign) lo = mid; else hi = mid;
                                    }
                                    var hit = origin + dir * hi;
                                    var n = estimateViewSpaceNormal(hit, level, scale * hit + offset, info.Min.XYZ, info.Max.XYZ, texIndex);
                                    var shade = op_Dynamic<Lighting>(uniform, "Lighting") == Lighting.On
                                        ? op_Dynamic<double>(uniform, "Ambient") + (1.0 - op_Dynamic<double>(uniform, "Ambient")) * Math.Abs(n.Z)
                                        : 1.0;
                                    var surface = op_Dynamic<bool>(uniform, "LodColors") ? heat(level / 8.0) : classify1d(-1.0, threshold);
                                    color = compose(color, new V4d(surface.XYZ * shade, op_Dynamic<double>(uniform, "IsoAlpha")));
                                    if (hits == 0) depths.X = getDepth(hit);
                                    else if (hits == 1) depths.Y = getDepth(hit);
                                    else if (hits == 2) depths.Z = getDepth(hit);
                                    else if (hits == 3) depths.W = getDepth(hit);
                                    hits = hits + 1;
                                }
                                lastSign = sign;
                            }
                            else if (mode == VolumeRenderMode.Dvr)
                            {
                                var sample = alphaCorrection(relativeStep, classify1d(lastValue, value));
                                if (op_Dynamic<bool>(uniform, "LodColors")) sample = new V4d(heat(level / 8.0).XYZ, sample.W);
                                color = compose(color, sample);
                                if (hits == 0 && color.W > 0.5)
                                {
                                    depths.X = getDepth(p);
                                    hits = 1;
                                }
                            }
                            else
                            {
                                var sample = classify1d(-1.0, value);
                                color = compose(color, new V4d(sample.XYZ, 1.0 - Math.Exp(-sample.W * relativeStep)));
                            }
                            lastValue = value;
                            t = t + step;
                            samples = samples + 1;
                        }
                    }
                    lastT = tmax.contents;
                }
            }

            // Behind the volume's hits comes the solid surface.
            if (solid < 1.0)
            {
                var solidNdc = 2.0 * solid - 1.0;
                if (hits == 0) depths.X = solidNdc;
                else if (hits == 1) depths.Y = solidNdc;
                else if (hits == 2) depths.Z = solidNdc;
                else if (hits == 3) depths.W = solidNdc;
            }

            // compose accumulates premultiplied colour; the blend takes it with straight alpha.
            return new Fragment(color.W > 1E-5 ? new V4d(color.XYZ / color.W, color.W) : V4d.Zero, depths);
        }

        /// <summary>The solid scene behind the volume: its colour, and its depth as the first depth layer (1 where nothing was drawn).</summary>
        public static Fragment backgroundBody(Effects.Vertex v)
        {
            V4d c;
            double d;
            if (op_Dynamic<bool>(uniform, "IsStereo"))
            {
                c = solidColorArr.SampleLevel(v.tc, layer(), 0.0);
                d = backgroundDepthArr.SampleLevel(v.tc, layer(), 0.0).X;
            }
            else
            {
                c = solidColor.SampleLevel(v.tc, 0.0);
                d = backgroundDepth.SampleLevel(v.tc, 0.0).X;
            }
            return new Fragment(c, new V4d(d < 1.0 ? 2.0 * d - 1.0 : 1.0, 1.0, 1.0, 1.0));
        }
    }
}
