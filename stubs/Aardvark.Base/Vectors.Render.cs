// Replacement for Aardvark.Base: vector, colour and plane members that the renderer and shader code
// calls beyond the generated vector file.
using System;

namespace Aardvark.Base
{
    public partial struct V2i { public V2i(double x, double y) { X = (int)x; Y = (int)y; } }

    public partial struct V3d
    {
        public V3d(V3d v) { X = v.X; Y = v.Y; Z = v.Z; }
        /// <summary>All components are within 1e-9 of zero.</summary>
        public bool IsTiny => Math.Abs(X) < 1e-9 && Math.Abs(Y) < 1e-9 && Math.Abs(Z) < 1e-9;
    }

    public partial struct C4b { public C4f ToC4f() => new C4f(R / 255.0f, G / 255.0f, B / 255.0f, A / 255.0f); }

    public partial struct Plane3d
    {
        /// <summary>The plane with zero normal: no point is on either side of it.</summary>
        public static readonly Plane3d Invalid = new Plane3d(V3d.Zero, 0.0);
        /// <summary>(Normal, -Distance): its dot product with (p, 1) is the height of p.</summary>
        public V4d Coefficients => new V4d(Normal, -Distance);
    }
}
