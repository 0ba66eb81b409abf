// Replacement for Aardvark.Base's boxes and ranges (Box2i, Box2d, Box3i, Box3d, Range1i, Range1l, Range1d): the members the project calls.
using System;
using System.Globalization;

namespace Aardvark.Base
{
    /// <summary>Integer rectangle, Max inclusive.</summary>
    [Serializable]
    public partial struct Box2i : IEquatable<Box2i>
    {
        public V2i Min, Max;
        public Box2i(V2i min, V2i max) { Min = min; Max = max; }
        public Box2i(int minX, int minY, int maxX, int maxY) { Min = new V2i(minX, minY); Max = new V2i(maxX, maxY); }
        public static Box2i FromMinAndSize(V2i min, V2i size) => new Box2i(min, min + size);
        public V2i Size => Max - Min;
        public bool IsInvalid => Min.X > Max.X || Min.Y > Max.Y;
        public bool IsValid => !IsInvalid;
        public bool IsEmpty => IsInvalid;
        public bool Contains(V2i p) => p.X >= Min.X && p.X <= Max.X && p.Y >= Min.Y && p.Y <= Max.Y;
        public bool Equals(Box2i o) => Min.Equals(o.Min) && Max.Equals(o.Max);
        public override bool Equals(object o) => o is Box2i b && Equals(b);
        public override int GetHashCode() => Min.GetHashCode() * 31 + Max.GetHashCode();
        public static bool operator ==(Box2i a, Box2i b) => a.Equals(b);
        public static bool operator !=(Box2i a, Box2i b) => !a.Equals(b);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "[{0}, {1}]", Min, Max);
    }

    [Serializable]
    public partial struct Box2d : IEquatable<Box2d>
    {
        public V2d Min, Max;
        public Box2d(V2d min, V2d max) { Min = min; Max = max; }
        public static readonly Box2d Invalid = new Box2d(new V2d(double.MaxValue), new V2d(double.MinValue));
        public static readonly Box2d Unit = new Box2d(V2d.Zero, V2d.One);
        public static Box2d FromMinAndSize(V2d min, V2d size) => new Box2d(min, min + size);
        public V2d Size => Max - Min;
        public V2d Center => (Min + Max) * 0.5;
        public bool IsInvalid => Min.X > Max.X || Min.Y > Max.Y;
        public bool IsValid => !IsInvalid;
        public bool IsEmpty => IsInvalid;
        public bool Contains(V2d p) => p.X >= Min.X && p.X <= Max.X && p.Y >= Min.Y && p.Y <= Max.Y;
        public bool Equals(Box2d o) => Min.Equals(o.Min) && Max.Equals(o.Max);
        public override bool Equals(object o) => o is Box2d b && Equals(b);
        public override int GetHashCode() => Min.GetHashCode() * 31 + Max.GetHashCode();
        public static bool operator ==(Box2d a, Box2d b) => a.Equals(b);
        public static bool operator !=(Box2d a, Box2d b) => !a.Equals(b);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "[{0}, {1}]", Min, Max);
    }

    /// <summary>Integer box, Max inclusive; Invalid is the empty box that ExtendBy grows from.</summary>
    [Serializable]
    public partial struct Box3i : IEquatable<Box3i>
    {
        public V3i Min, Max;
        public Box3i(V3i min, V3i max) { Min = min; Max = max; }
        public static readonly Box3i Invalid = new Box3i(new V3i(int.MaxValue), new V3i(int.MinValue));
        public static Box3i FromMinAndSize(V3i min, V3i size) => new Box3i(min, min + size);
        public V3i Size => Max - Min;
        public bool IsInvalid => Min.X > Max.X || Min.Y > Max.Y || Min.Z > Max.Z;
        public bool IsValid => !IsInvalid;
        public bool IsEmpty => IsInvalid;
        public bool Contains(V3i p) => p.X >= Min.X && p.X <= Max.X && p.Y >= Min.Y && p.Y <= Max.Y && p.Z >= Min.Z && p.Z <= Max.Z;
        public void ExtendBy(V3i p) { Min = V3i.Min(Min, p); Max = V3i.Max(Max, p); }
        public bool Equals(Box3i o) => Min.Equals(o.Min) && Max.Equals(o.Max);
        public override bool Equals(object o) => o is Box3i b && Equals(b);
        public override int GetHashCode() => Min.GetHashCode() * 31 + Max.GetHashCode();
        public static bool operator ==(Box3i a, Box3i b) => a.Equals(b);
        public static bool operator !=(Box3i a, Box3i b) => !a.Equals(b);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "[{0}, {1}]", Min, Max);
    }

    [Serializable]
    public partial struct Box3d : IEquatable<Box3d>
    {
        public V3d Min, Max;
        public Box3d(V3d min, V3d max) { Min = min; Max = max; }
        public static readonly Box3d Invalid = new Box3d(new V3d(double.MaxValue), new V3d(double.MinValue));
        public static readonly Box3d Unit = new Box3d(V3d.Zero, V3d.One);
        public static Box3d FromMinAndSize(V3d min, V3d size) => new Box3d(min, min + size);
        public static Box3d FromCenterAndSize(V3d center, V3d size) => new Box3d(center - size * 0.5, center + size * 0.5);
        public V3d Size => Max - Min;
        public V3d Center => (Min + Max) * 0.5;
        public bool IsInvalid => Min.X > Max.X || Min.Y > Max.Y || Min.Z > Max.Z;
        public bool IsValid => !IsInvalid;
        public bool IsEmpty => IsInvalid;
        public bool Contains(V3d p) => p.X >= Min.X && p.X <= Max.X && p.Y >= Min.Y && p.Y <= Max.Y && p.Z >= Min.Z && p.Z <= Max.Z;
        public void ExtendBy(V3d p) { Min = V3d.Min(Min, p); Max = V3d.Max(Max, p); }
        public bool Equals(Box3d o) => Min.Equals(o.Min) && Max.Equals(o.Max);
        public override bool Equals(object o) => o is Box3d b && Equals(b);
        public override int GetHashCode() => Min.GetHashCode() * 31 + Max.GetHashCode();
        public static bool operator ==(Box3d a, Box3d b) => a.Equals(b);
        public static bool operator !=(Box3d a, Box3d b) => !a.Equals(b);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "[{0}, {1}]", Min, Max);
    }

    [Serializable]
    public partial struct Range1i : IEquatable<Range1i>
    {
        public int Min, Max;
        public Range1i(int min, int max) { Min = min; Max = max; }
        public int Size => Max - Min;
        public int Center => (Min + Max) / 2;
        public bool IsEmpty => Min > Max;
        public bool Contains(int v) => v >= Min && v <= Max;
        public int Clamp(int v) => v < Min ? Min : (v > Max ? Max : v);
        public bool Equals(Range1i o) => Min == o.Min && Max == o.Max;
        public override bool Equals(object o) => o is Range1i r && Equals(r);
        public override int GetHashCode() => Min * 31 + Max;
        public static bool operator ==(Range1i a, Range1i b) => a.Equals(b);
        public static bool operator !=(Range1i a, Range1i b) => !a.Equals(b);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "[{0}, {1}]", Min, Max);
    }

    [Serializable]
    public partial struct Range1l : IEquatable<Range1l>
    {
        public long Min, Max;
        public Range1l(long min, long max) { Min = min; Max = max; }
        public long Size => Max - Min;
        public bool IsEmpty => Min > Max;
        public bool Contains(long v) => v >= Min && v <= Max;
        public bool Equals(Range1l o) => Min == o.Min && Max == o.Max;
        public override bool Equals(object o) => o is Range1l r && Equals(r);
        public override int GetHashCode() => Min.GetHashCode() * 31 + Max.GetHashCode();
        public static bool operator ==(Range1l a, Range1l b) => a.Equals(b);
        public static bool operator !=(Range1l a, Range1l b) => !a.Equals(b);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "[{0}, {1}]", Min, Max);
    }

    [Serializable]
    public partial struct Range1d : IEquatable<Range1d>
    {
        public double Min, Max;
        public Range1d(double min, double max) { Min = min; Max = max; }
        public static readonly Range1d Unit = new Range1d(0.0, 1.0);
        public static readonly Range1d Invalid = new Range1d(double.MaxValue, double.MinValue);
        public double Size => Max - Min;
        public double Center => (Min + Max) * 0.5;
        public bool IsEmpty => Min > Max;
        public bool IsValid => Min <= Max;
        public bool IsInvalid => Min > Max;
        public bool Contains(double v) => v >= Min && v <= Max;
        public double Clamp(double v) => v < Min ? Min : (v > Max ? Max : v);
        public double Lerp(double t) => Min + t * (Max - Min);
        public double InvLerp(double v) => (v - Min) / (Max - Min);
        public bool Equals(Range1d o) => Min.Equals(o.Min) && Max.Equals(o.Max);
        public override bool Equals(object o) => o is Range1d r && Equals(r);
        public override int GetHashCode() => Min.GetHashCode() * 31 + Max.GetHashCode();
        public static bool operator ==(Range1d a, Range1d b) => a.Equals(b);
        public static bool operator !=(Range1d a, Range1d b) => !a.Equals(b);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "[{0}, {1}]", Min, Max);
    }
}
