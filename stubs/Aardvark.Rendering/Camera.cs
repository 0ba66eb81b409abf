// Replacement for Aardvark.Rendering's camera maths: Frustum/FrustumModule (OpenGL-style projection,
// clip z in [-1, 1]), CameraViewModule (view trafo), Camera, and more members of CameraView.
using System;
using Aardvark.Base;
using Microsoft.FSharp.Core;

namespace Aardvark.Rendering
{
    public sealed partial class CameraView
    {
        /// <summary>World to view space: the camera looks down -Z with Up as +Y and Right as +X.</summary>
        public Trafo3d ViewTrafo => CameraViewModule.viewTrafo(this);

        public CameraView WithLocation(V3d location) => new CameraView(Sky, location, Forward, Up, Right);

        /// <summary>Turns the camera to the new forward direction, keeping the sky as reference.</summary>
        public CameraView WithForward(V3d forward)
        {
            var right = V3d.Cross(forward, Sky).Normalized;
            var up = V3d.Cross(right, forward);
            return new CameraView(Sky, Location, forward, up, right);
        }
    }

    [CompilationMapping(SourceConstructFlags.Module)]
    public static partial class CameraViewModule
    {
        public static Trafo3d viewTrafo(CameraView view)
        {
            var r = view.Right; var u = view.Up; var b = view.Backward; var l = view.Location;
            var fw = new M44d(
                r.X, r.Y, r.Z, -V3d.Dot(r, l),
                u.X, u.Y, u.Z, -V3d.Dot(u, l),
                b.X, b.Y, b.Z, -V3d.Dot(b, l),
                0, 0, 0, 1);
            var bw = new M44d(
                r.X, u.X, b.X, l.X,
                r.Y, u.Y, b.Y, l.Y,
                r.Z, u.Z, b.Z, l.Z,
                0, 0, 0, 1);
            return new Trafo3d(fw, bw);
        }

        public static CameraView lookAt(V3d location, V3d center, V3d sky) => CameraView.LookAt(location, center, sky);
    }

    [Serializable]
    public sealed partial class Frustum : IEquatable<Frustum>
    {
        public double left { get; }
        public double right { get; }
        public double bottom { get; }
        public double top { get; }
        public double near { get; }
        public double far { get; }
        public bool isOrtho { get; }

        public Frustum(double left, double right, double bottom, double top, double near, double far, bool isOrtho)
        {
            this.left = left; this.right = right; this.bottom = bottom; this.top = top; this.near = near; this.far = far; this.isOrtho = isOrtho;
        }

        public bool Equals(Frustum o) => !(o is null) && left == o.left && right == o.right && bottom == o.bottom && top == o.top && near == o.near && far == o.far && isOrtho == o.isOrtho;
        public override bool Equals(object o) => Equals(o as Frustum);
        /// <summary>
        /// The hash mixes only left, top, near and far, unlike the F# record in Aardvark.Rendering,
        /// whose hash covers every field. Equal frusta still hash alike, but frusta that differ
        /// only in right, bottom or isOrtho collide.
        /// </summary>
        public override int GetHashCode() => left.GetHashCode() ^ (top.GetHashCode() * 31) ^ (near.GetHashCode() * 961) ^ (far.GetHashCode() * 29791);
    }

    [CompilationMapping(SourceConstructFlags.Module)]
    public static partial class FrustumModule
    {
        /// <summary>Symmetric perspective frustum from the horizontal field of view in degrees and the aspect ratio width / height.</summary>
        public static Frustum perspective(double horizontalFieldOfViewInDegrees, double near, double far, double aspect)
        {
            double d = Math.Tan(Conversion.RadiansFromDegrees(horizontalFieldOfViewInDegrees) * 0.5) * near;
            return new Frustum(-d, d, -d / aspect, d / aspect, near, far, false);
        }

        /// <summary>View space (looking down -Z) to clip space; NDC z is -1 at near and +1 at far.</summary>
        public static Trafo3d projTrafo(Frustum f)
        {
            double l = f.left, r = f.right, b = f.bottom, t = f.top, n = f.near, fa = f.far;
            if (f.isOrtho)
            {
                var o = new M44d(
                    2.0 / (r - l), 0, 0, -(r + l) / (r - l),
                    0, 2.0 / (t - b), 0, -(t + b) / (t - b),
                    0, 0, -2.0 / (fa - n), -(fa + n) / (fa - n),
                    0, 0, 0, 1);
                return new Trafo3d(o);
            }
            var p = new M44d(
                2.0 * n / (r - l), 0, (r + l) / (r - l), 0,
                0, 2.0 * n / (t - b), (t + b) / (t - b), 0,
                0, 0, -(fa + n) / (fa - n), -2.0 * fa * n / (fa - n),
                0, 0, -1, 0);
            var pi = new M44d(
                (r - l) / (2.0 * n), 0, 0, (r + l) / (2.0 * n),
                0, (t - b) / (2.0 * n), 0, (t + b) / (2.0 * n),
                0, 0, 0, -1,
                0, 0, -(fa - n) / (2.0 * fa * n), (fa + n) / (2.0 * fa * n));
            return new Trafo3d(p, pi);
        }
    }

    [Serializable]
    public sealed partial class Camera : IEquatable<Camera>
    {
        public CameraView cameraView { get; }
        public Frustum frustum { get; }
        public Camera(CameraView cameraView, Frustum frustum) { this.cameraView = cameraView; this.frustum = frustum; }

        public bool Equals(Camera o) => !(o is null) && Equals(cameraView, o.cameraView) && Equals(frustum, o.frustum);
        public override bool Equals(object o) => Equals(o as Camera);
        public override int GetHashCode() => (cameraView?.GetHashCode() ?? 0) ^ ((frustum?.GetHashCode() ?? 0) * 31);
    }
}
