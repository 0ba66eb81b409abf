// Replacement for Aardvark.Base's colours, ranges, boxes, planes, hulls and lines: the members the project calls.
using System;
using System.Globalization;

namespace Aardvark.Base
{
    [Serializable]
    public partial struct C3b : IEquatable<C3b>
    {
        public byte R, G, B;
        public C3b(byte r, byte g, byte b) { R = r; G = g; B = b; }
        public C3f ToC3f() => new C3f(R / 255.0f, G / 255.0f, B / 255.0f);
        public bool Equals(C3b o) => R == o.R && G == o.G && B == o.B;
        public override bool Equals(object o) => o is C3b c && Equals(c);
        public override int GetHashCode() => (R << 16) | (G << 8) | B;
    }

    [Serializable]
    public partial struct C4b : IEquatable<C4b>
    {
        public byte R, G, B, A;
        public C4b(byte r, byte g, byte b, byte a) { R = r; G = g; B = b; A = a; }
        public C4b(byte r, byte g, byte b) : this(r, g, b, 255) { }
        public static readonly C4b Red = new C4b(255, 0, 0);
        public bool Equals(C4b o) => R == o.R && G == o.G && B == o.B && A == o.A;
        public override bool Equals(object o) => o is C4b c && Equals(c);
        public override int GetHashCode() => (R << 24) | (G << 16) | (B << 8) | A;
    }

    [Serializable]
    public partial struct C3f : IEquatable<C3f>
    {
        public float R, G, B;
        public C3f(float r, float g, float b) { R = r; G = g; B = b; }
        public C3f(double r, double g, double b) : this((float)r, (float)g, (float)b) { }
        public static readonly C3f White = new C3f(1.0f, 1.0f, 1.0f);
        public static readonly C3f Black = new C3f(0.0f, 0.0f, 0.0f);
        public bool Equals(C3f o) => R == o.R && G == o.G && B == o.B;
        public override bool Equals(object o) => o is C3f c && Equals(c);
        public override int GetHashCode() => R.GetHashCode() ^ (G.GetHashCode() * 31) ^ (B.GetHashCode() * 961);
        public static bool operator ==(C3f a, C3f b) => a.Equals(b);
        public static bool operator !=(C3f a, C3f b) => !a.Equals(b);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "[{0}, {1}, {2}]", R, G, B);
    }

    [Serializable]
    public partial struct C4f : IEquatable<C4f>
    {
        public float R, G, B, A;
        public C4f(float r, float g, float b, float a) { R = r; G = g; B = b; A = a; }
        public C4f(double r, double g, double b, double a) : this((float)r, (float)g, (float)b, (float)a) { }
        public bool Equals(C4f o) => R == o.R && G == o.G && B == o.B && A == o.A;
        public override bool Equals(object o) => o is C4f c && Equals(c);
        public override int GetHashCode() => R.GetHashCode() ^ (G.GetHashCode() * 31) ^ (B.GetHashCode() * 961) ^ (A.GetHashCode() * 29791);
    }

    /// <summary>Oriented plane: points p with Dot(Normal, p) = Distance; Height is positive on the normal's side.</summary>
    [Serializable]
    public partial struct Plane3d
    {
        public V3d Normal;
        public double Distance;
        public Plane3d(V3d normal, double distance) { Normal = normal; Distance = distance; }
        public Plane3d(V3d normal, V3d point) { Normal = normal; Distance = V3d.Dot(normal, point); }
        public double Height(V3d p) => V3d.Dot(Normal, p) - Distance;
    }

    /// <summary>Convex hull as the intersection of the planes' negative half-spaces.</summary>
    [Serializable]
    public partial struct Hull3d
    {
        public Plane3d[] PlaneArray;
        public Hull3d(Plane3d[] planes) { PlaneArray = planes; }
    }

    [Serializable]
    public partial struct Line3d
    {
        public V3d P0, P1;
        public Line3d(V3d p0, V3d p1) { P0 = p0; P1 = p1; }
    }
}
