// Replacement for Aardvark.Base's vector types (V2i..V4d): component-wise maths as the project calls it.
using System;
using System.Globalization;

namespace Aardvark.Base
{

    [Serializable]
    public partial struct V2i : IEquatable<V2i>
    {
        public int X, Y;
        public V2i(int x, int y) { X = x; Y = y; }
        public V2i(int v) { X = v; Y = v; }
        public V2i(V2l v) { X = (int)v.X; Y = (int)v.Y; }
        public V2i(V2f v) { X = (int)v.X; Y = (int)v.Y; }
        public V2i(V2d v) { X = (int)v.X; Y = (int)v.Y; }
        public V2i(int[] a) { X = a[0]; Y = a[1]; }
        public int this[int i]
        {
            get { switch (i) { case 0: return X; case 1: return Y; default: throw new IndexOutOfRangeException(); } }
            set { switch (i) { case 0: X = value; break; case 1: Y = value; break; default: throw new IndexOutOfRangeException(); } }
        }
        public static readonly V2i OO = new V2i(0, 0);
        public static readonly V2i OI = new V2i(0, 1);
        public static readonly V2i IO = new V2i(1, 0);
        public static readonly V2i II = new V2i(1, 1);
        public static readonly V2i Zero = new V2i(0);
        public static readonly V2i One = new V2i(1);
        public static readonly V2i XAxis = new V2i(1, 0);
        public static readonly V2i YAxis = new V2i(0, 1);
        public static V2i MaxValue => new V2i(int.MaxValue);
        public static V2i MinValue => new V2i(int.MinValue);
        public static V2i operator +(V2i a, V2i b) => new V2i(a.X + b.X, a.Y + b.Y);
        public static V2i operator +(V2i a, int b) => new V2i(a.X + b, a.Y + b);
        public static V2i operator +(int a, V2i b) => new V2i(a + b.X, a + b.Y);
        public static V2i operator -(V2i a, V2i b) => new V2i(a.X - b.X, a.Y - b.Y);
        public static V2i operator -(V2i a, int b) => new V2i(a.X - b, a.Y - b);
        public static V2i operator -(int a, V2i b) => new V2i(a - b.X, a - b.Y);
        public static V2i operator *(V2i a, V2i b) => new V2i(a.X * b.X, a.Y * b.Y);
        public static V2i operator *(V2i a, int b) => new V2i(a.X * b, a.Y * b);
        public static V2i operator *(int a, V2i b) => new V2i(a * b.X, a * b.Y);
        public static V2i operator /(V2i a, V2i b) => new V2i(a.X / b.X, a.Y / b.Y);
        public static V2i operator /(V2i a, int b) => new V2i(a.X / b, a.Y / b);
        public static V2i operator /(int a, V2i b) => new V2i(a / b.X, a / b.Y);
        public static V2i operator %(V2i a, V2i b) => new V2i(a.X % b.X, a.Y % b.Y);
        public static V2i operator %(V2i a, int b) => new V2i(a.X % b, a.Y % b);
        public static V2i operator %(int a, V2i b) => new V2i(a % b.X, a % b.Y);
        public static V2i operator -(V2i a) => new V2i(-a.X, -a.Y);
        public static bool operator ==(V2i a, V2i b) => a.X == b.X && a.Y == b.Y;
        public static bool operator !=(V2i a, V2i b) => !(a == b);
        public bool Equals(V2i o) => X.Equals(o.X) && Y.Equals(o.Y);
        public override bool Equals(object o) => o is V2i v && Equals(v);
        public override int GetHashCode() { int h = 17; h = h * 31 + X.GetHashCode(); h = h * 31 + Y.GetHashCode(); return h; }
        public override string ToString() => "[" + X.ToString(CultureInfo.InvariantCulture) + ", " + Y.ToString(CultureInfo.InvariantCulture) + "]";
        public double LengthSquared => (double)X * X + (double)Y * Y;
        public double Length => Math.Sqrt(LengthSquared);
        public V2i Abs => new V2i(Math.Abs(X), Math.Abs(Y));
        public int MinorDim { get { int d = 0; for (int i = 1; i < 2; i++) if (this[i] < this[d]) d = i; return d; } }
        public int MajorDim { get { int d = 0; for (int i = 1; i < 2; i++) if (this[i] > this[d]) d = i; return d; } }
        public int MinElement => this[MinorDim];
        public int MaxElement => this[MajorDim];
        public static V2i Min(V2i a, V2i b) => new V2i(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y));
        public static V2i Max(V2i a, V2i b) => new V2i(Math.Max(a.X, b.X), Math.Max(a.Y, b.Y));
        public static int Dot(V2i a, V2i b) => a.X * b.X + a.Y * b.Y;
        public static double Distance(V2i a, V2i b) => (a - b).Length;
        public bool AllSmaller(V2i b) => X < b.X && Y < b.Y;
        public bool AllSmaller(int b) => X < b && Y < b;
        public bool AllGreater(V2i b) => X > b.X && Y > b.Y;
        public bool AllGreater(int b) => X > b && Y > b;
        public bool AllSmallerOrEqual(V2i b) => X <= b.X && Y <= b.Y;
        public bool AllSmallerOrEqual(int b) => X <= b && Y <= b;
        public bool AllGreaterOrEqual(V2i b) => X >= b.X && Y >= b.Y;
        public bool AllGreaterOrEqual(int b) => X >= b && Y >= b;
        public bool AnySmaller(V2i b) => X < b.X || Y < b.Y;
        public bool AnySmaller(int b) => X < b || Y < b;
        public bool AnyGreater(V2i b) => X > b.X || Y > b.Y;
        public bool AnyGreater(int b) => X > b || Y > b;
        public V2i ToV2i() => this;
        public V2l ToV2l() => new V2l(this);
        public V2f ToV2f() => new V2f(this);
        public V2d ToV2d() => new V2d(this);
        public int[] ToArray() => new int[] { X, Y };
    }

    [Serializable]
    public partial struct V2l : IEquatable<V2l>
    {
        public long X, Y;
        public V2l(long x, long y) { X = x; Y = y; }
        public V2l(long v) { X = v; Y = v; }
        public V2l(V2i v) { X = (long)v.X; Y = (long)v.Y; }
        public V2l(V2f v) { X = (long)v.X; Y = (long)v.Y; }
        public V2l(V2d v) { X = (long)v.X; Y = (long)v.Y; }
        public V2l(long[] a) { X = a[0]; Y = a[1]; }
        public long this[int i]
        {
            get { switch (i) { case 0: return X; case 1: return Y; default: throw new IndexOutOfRangeException(); } }
            set { switch (i) { case 0: X = value; break; case 1: Y = value; break; default: throw new IndexOutOfRangeException(); } }
        }
        public static readonly V2l OO = new V2l(0, 0);
        public static readonly V2l OI = new V2l(0, 1);
        public static readonly V2l IO = new V2l(1, 0);
        public static readonly V2l II = new V2l(1, 1);
        public static readonly V2l Zero = new V2l(0);
        public static readonly V2l One = new V2l(1);
        public static readonly V2l XAxis = new V2l(1, 0);
        public static readonly V2l YAxis = new V2l(0, 1);
        public static V2l MaxValue => new V2l(long.MaxValue);
        public static V2l MinValue => new V2l(long.MinValue);
        public static V2l operator +(V2l a, V2l b) => new V2l(a.X + b.X, a.Y + b.Y);
        public static V2l operator +(V2l a, long b) => new V2l(a.X + b, a.Y + b);
        public static V2l operator +(long a, V2l b) => new V2l(a + b.X, a + b.Y);
        public static V2l operator -(V2l a, V2l b) => new V2l(a.X - b.X, a.Y - b.Y);
        public static V2l operator -(V2l a, long b) => new V2l(a.X - b, a.Y - b);
        public static V2l operator -(long a, V2l b) => new V2l(a - b.X, a - b.Y);
        public static V2l operator *(V2l a, V2l b) => new V2l(a.X * b.X, a.Y * b.Y);
        public static V2l operator *(V2l a, long b) => new V2l(a.X * b, a.Y * b);
        public static V2l operator *(long a, V2l b) => new V2l(a * b.X, a * b.Y);
        public static V2l operator /(V2l a, V2l b) => new V2l(a.X / b.X, a.Y / b.Y);
        public static V2l operator /(V2l a, long b) => new V2l(a.X / b, a.Y / b);
        public static V2l operator /(long a, V2l b) => new V2l(a / b.X, a / b.Y);
        public static V2l operator %(V2l a, V2l b) => new V2l(a.X % b.X, a.Y % b.Y);
        public static V2l operator %(V2l a, long b) => new V2l(a.X % b, a.Y % b);
        public static V2l operator %(long a, V2l b) => new V2l(a % b.X, a % b.Y);
        public static V2l operator -(V2l a) => new V2l(-a.X, -a.Y);
        public static bool operator ==(V2l a, V2l b) => a.X == b.X && a.Y == b.Y;
        public static bool operator !=(V2l a, V2l b) => !(a == b);
        public bool Equals(V2l o) => X.Equals(o.X) && Y.Equals(o.Y);
        public override bool Equals(object o) => o is V2l v && Equals(v);
        public override int GetHashCode() { int h = 17; h = h * 31 + X.GetHashCode(); h = h * 31 + Y.GetHashCode(); return h; }
        public override string ToString() => "[" + X.ToString(CultureInfo.InvariantCulture) + ", " + Y.ToString(CultureInfo.InvariantCulture) + "]";
        public double LengthSquared => (double)X * X + (double)Y * Y;
        public double Length => Math.Sqrt(LengthSquared);
        public V2l Abs => new V2l(Math.Abs(X), Math.Abs(Y));
        public int MinorDim { get { int d = 0; for (int i = 1; i < 2; i++) if (this[i] < this[d]) d = i; return d; } }
        public int MajorDim { get { int d = 0; for (int i = 1; i < 2; i++) if (this[i] > this[d]) d = i; return d; } }
        public long MinElement => this[MinorDim];
        public long MaxElement => this[MajorDim];
        public static V2l Min(V2l a, V2l b) => new V2l(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y));
        public static V2l Max(V2l a, V2l b) => new V2l(Math.Max(a.X, b.X), Math.Max(a.Y, b.Y));
        public static long Dot(V2l a, V2l b) => a.X * b.X + a.Y * b.Y;
        public static double Distance(V2l a, V2l b) => (a - b).Length;
        public bool AllSmaller(V2l b) => X < b.X && Y < b.Y;
        public bool AllSmaller(long b) => X < b && Y < b;
        public bool AllGreater(V2l b) => X > b.X && Y > b.Y;
        public bool AllGreater(long b) => X > b && Y > b;
        public bool AllSmallerOrEqual(V2l b) => X <= b.X && Y <= b.Y;
        public bool AllSmallerOrEqual(long b) => X <= b && Y <= b;
        public bool AllGreaterOrEqual(V2l b) => X >= b.X && Y >= b.Y;
        public bool AllGreaterOrEqual(long b) => X >= b && Y >= b;
        public bool AnySmaller(V2l b) => X < b.X || Y < b.Y;
        public bool AnySmaller(long b) => X < b || Y < b;
        public bool AnyGreater(V2l b) => X > b.X || Y > b.Y;
        public bool AnyGreater(long b) => X > b || Y > b;
        public V2i ToV2i() => new V2i(this);
        public V2l ToV2l() => this;
        public V2f ToV2f() => new V2f(this);
        public V2d ToV2d() => new V2d(this);
        public long[] ToArray() => new long[] { X, Y };
    }

    [Serializable]
    public partial struct V2f : IEquatable<V2f>
    {
        public float X, Y;
        public V2f(float x, float y) { X = x; Y = y; }
        public V2f(float v) { X = v; Y = v; }
        public V2f(V2i v) { X = (float)v.X; Y = (float)v.Y; }
        public V2f(V2l v) { X = (float)v.X; Y = (float)v.Y; }
        public V2f(V2d v) { X = (float)v.X; Y = (float)v.Y; }
        public V2f(float[] a) { X = a[0]; Y = a[1]; }
        public float this[int i]
        {
            get { switch (i) { case 0: return X; case 1: return Y; default: throw new IndexOutOfRangeException(); } }
            set { switch (i) { case 0: X = value; break; case 1: Y = value; break; default: throw new IndexOutOfRangeException(); } }
        }
        public static readonly V2f OO = new V2f(0, 0);
        public static readonly V2f OI = new V2f(0, 1);
        public static readonly V2f IO = new V2f(1, 0);
        public static readonly V2f II = new V2f(1, 1);
        public static readonly V2f Zero = new V2f(0);
        public static readonly V2f One = new V2f(1);
        public static readonly V2f XAxis = new V2f(1, 0);
        public static readonly V2f YAxis = new V2f(0, 1);
        public static V2f MaxValue => new V2f(float.MaxValue);
        public static V2f MinValue => new V2f(float.MinValue);
        public static V2f operator +(V2f a, V2f b) => new V2f(a.X + b.X, a.Y + b.Y);
        public static V2f operator +(V2f a, float b) => new V2f(a.X + b, a.Y + b);
        public static V2f operator +(float a, V2f b) => new V2f(a + b.X, a + b.Y);
        public static V2f operator -(V2f a, V2f b) => new V2f(a.X - b.X, a.Y - b.Y);
        public static V2f operator -(V2f a, float b) => new V2f(a.X - b, a.Y - b);
        public static V2f operator -(float a, V2f b) => new V2f(a - b.X, a - b.Y);
        public static V2f operator *(V2f a, V2f b) => new V2f(a.X * b.X, a.Y * b.Y);
        public static V2f operator *(V2f a, float b) => new V2f(a.X * b, a.Y * b);
        public static V2f operator *(float a, V2f b) => new V2f(a * b.X, a * b.Y);
        public static V2f operator /(V2f a, V2f b) => new V2f(a.X / b.X, a.Y / b.Y);
        public static V2f operator /(V2f a, float b) => new V2f(a.X / b, a.Y / b);
        public static V2f operator /(float a, V2f b) => new V2f(a / b.X, a / b.Y);
        public static V2f operator %(V2f a, V2f b) => new V2f(a.X % b.X, a.Y % b.Y);
        public static V2f operator %(V2f a, float b) => new V2f(a.X % b, a.Y % b);
        public static V2f operator %(float a, V2f b) => new V2f(a % b.X, a % b.Y);
        public static V2f operator -(V2f a) => new V2f(-a.X, -a.Y);
        public static bool operator ==(V2f a, V2f b) => a.X == b.X && a.Y == b.Y;
        public static bool operator !=(V2f a, V2f b) => !(a == b);
        public bool Equals(V2f o) => X.Equals(o.X) && Y.Equals(o.Y);
        public override bool Equals(object o) => o is V2f v && Equals(v);
        public override int GetHashCode() { int h = 17; h = h * 31 + X.GetHashCode(); h = h * 31 + Y.GetHashCode(); return h; }
        public override string ToString() => "[" + X.ToString(CultureInfo.InvariantCulture) + ", " + Y.ToString(CultureInfo.InvariantCulture) + "]";
        public double LengthSquared => (double)X * X + (double)Y * Y;
        public double Length => Math.Sqrt(LengthSquared);
        public V2f Normalized => this / (float)Length;
        public bool AnyNaN => float.IsNaN(X) || float.IsNaN(Y);
        public V2f Abs => new V2f(Math.Abs(X), Math.Abs(Y));
        public int MinorDim { get { int d = 0; for (int i = 1; i < 2; i++) if (this[i] < this[d]) d = i; return d; } }
        public int MajorDim { get { int d = 0; for (int i = 1; i < 2; i++) if (this[i] > this[d]) d = i; return d; } }
        public float MinElement => this[MinorDim];
        public float MaxElement => this[MajorDim];
        public static V2f Min(V2f a, V2f b) => new V2f(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y));
        public static V2f Max(V2f a, V2f b) => new V2f(Math.Max(a.X, b.X), Math.Max(a.Y, b.Y));
        public static float Dot(V2f a, V2f b) => a.X * b.X + a.Y * b.Y;
        public static double Distance(V2f a, V2f b) => (a - b).Length;
        public static V2f Round(V2f v) => new V2f((float)Math.Round(v.X), (float)Math.Round(v.Y));
        public static V2f Lerp(float t, V2f a, V2f b) => a + (b - a) * t;
        public bool AllSmaller(V2f b) => X < b.X && Y < b.Y;
        public bool AllSmaller(float b) => X < b && Y < b;
        public bool AllGreater(V2f b) => X > b.X && Y > b.Y;
        public bool AllGreater(float b) => X > b && Y > b;
        public bool AllSmallerOrEqual(V2f b) => X <= b.X && Y <= b.Y;
        public bool AllSmallerOrEqual(float b) => X <= b && Y <= b;
        public bool AllGreaterOrEqual(V2f b) => X >= b.X && Y >= b.Y;
        public bool AllGreaterOrEqual(float b) => X >= b && Y >= b;
        public bool AnySmaller(V2f b) => X < b.X || Y < b.Y;
        public bool AnySmaller(float b) => X < b || Y < b;
        public bool AnyGreater(V2f b) => X > b.X || Y > b.Y;
        public bool AnyGreater(float b) => X > b || Y > b;
        public V2i ToV2i() => new V2i(this);
        public V2l ToV2l() => new V2l(this);
        public V2f ToV2f() => this;
        public V2d ToV2d() => new V2d(this);
        public float[] ToArray() => new float[] { X, Y };
    }

    [Serializable]
    public partial struct V2d : IEquatable<V2d>
    {
        public double X, Y;
        public V2d(double x, double y) { X = x; Y = y; }
        public V2d(double v) { X = v; Y = v; }
        public V2d(V2i v) { X = (double)v.X; Y = (double)v.Y; }
        public V2d(V2l v) { X = (double)v.X; Y = (double)v.Y; }
        public V2d(V2f v) { X = (double)v.X; Y = (double)v.Y; }
        public V2d(double[] a) { X = a[0]; Y = a[1]; }
        public double this[int i]
        {
            get { switch (i) { case 0: return X; case 1: return Y; default: throw new IndexOutOfRangeException(); } }
            set { switch (i) { case 0: X = value; break; case 1: Y = value; break; default: throw new IndexOutOfRangeException(); } }
        }
        public static readonly V2d OO = new V2d(0, 0);
        public static readonly V2d OI = new V2d(0, 1);
        public static readonly V2d IO = new V2d(1, 0);
        public static readonly V2d II = new V2d(1, 1);
        public static readonly V2d Zero = new V2d(0);
        public static readonly V2d One = new V2d(1);
        public static readonly V2d XAxis = new V2d(1, 0);
        public static readonly V2d YAxis = new V2d(0, 1);
        public static V2d MaxValue => new V2d(double.MaxValue);
        public static V2d MinValue => new V2d(double.MinValue);
        public static V2d operator +(V2d a, V2d b) => new V2d(a.X + b.X, a.Y + b.Y);
        public static V2d operator +(V2d a, double b) => new V2d(a.X + b, a.Y + b);
        public static V2d operator +(double a, V2d b) => new V2d(a + b.X, a + b.Y);
        public static V2d operator -(V2d a, V2d b) => new V2d(a.X - b.X, a.Y - b.Y);
        public static V2d operator -(V2d a, double b) => new V2d(a.X - b, a.Y - b);
        public static V2d operator -(double a, V2d b) => new V2d(a - b.X, a - b.Y);
        public static V2d operator *(V2d a, V2d b) => new V2d(a.X * b.X, a.Y * b.Y);
        public static V2d operator *(V2d a, double b) => new V2d(a.X * b, a.Y * b);
        public static V2d operator *(double a, V2d b) => new V2d(a * b.X, a * b.Y);
        public static V2d operator /(V2d a, V2d b) => new V2d(a.X / b.X, a.Y / b.Y);
        public static V2d operator /(V2d a, double b) => new V2d(a.X / b, a.Y / b);
        public static V2d operator /(double a, V2d b) => new V2d(a / b.X, a / b.Y);
        public static V2d operator %(V2d a, V2d b) => new V2d(a.X % b.X, a.Y % b.Y);
        public static V2d operator %(V2d a, double b) => new V2d(a.X % b, a.Y % b);
        public static V2d operator %(double a, V2d b) => new V2d(a % b.X, a % b.Y);
        public static V2d operator -(V2d a) => new V2d(-a.X, -a.Y);
        public static bool operator ==(V2d a, V2d b) => a.X == b.X && a.Y == b.Y;
        public static bool operator !=(V2d a, V2d b) => !(a == b);
        public bool Equals(V2d o) => X.Equals(o.X) && Y.Equals(o.Y);
        public override bool Equals(object o) => o is V2d v && Equals(v);
        public override int GetHashCode() { int h = 17; h = h * 31 + X.GetHashCode(); h = h * 31 + Y.GetHashCode(); return h; }
        public override string ToString() => "[" + X.ToString(CultureInfo.InvariantCulture) + ", " + Y.ToString(CultureInfo.InvariantCulture) + "]";
        public double LengthSquared => (double)X * X + (double)Y * Y;
        public double Length => Math.Sqrt(LengthSquared);
        public V2d Normalized => this / (double)Length;
        public bool AnyNaN => double.IsNaN(X) || double.IsNaN(Y);
        public V2d Abs => new V2d(Math.Abs(X), Math.Abs(Y));
        public int MinorDim { get { int d = 0; for (int i = 1; i < 2; i++) if (this[i] < this[d]) d = i; return d; } }
        public int MajorDim { get { int d = 0; for (int i = 1; i < 2; i++) if (this[i] > this[d]) d = i; return d; } }
        public double MinElement => this[MinorDim];
        public double MaxElement => this[MajorDim];
        public static V2d Min(V2d a, V2d b) => new V2d(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y));
        public static V2d Max(V2d a, V2d b) => new V2d(Math.Max(a.X, b.X), Math.Max(a.Y, b.Y));
        public static double Dot(V2d a, V2d b) => a.X * b.X + a.Y * b.Y;
        public static double Distance(V2d a, V2d b) => (a - b).Length;
        public static V2d Round(V2d v) => new V2d((double)Math.Round(v.X), (double)Math.Round(v.Y));
        public static V2d Lerp(double t, V2d a, V2d b) => a + (b - a) * t;
        public bool AllSmaller(V2d b) => X < b.X && Y < b.Y;
        public bool AllSmaller(double b) => X < b && Y < b;
        public bool AllGreater(V2d b) => X > b.X && Y > b.Y;
        public bool AllGreater(double b) => X > b && Y > b;
        public bool AllSmallerOrEqual(V2d b) => X <= b.X && Y <= b.Y;
        public bool AllSmallerOrEqual(double b) => X <= b && Y <= b;
        public bool AllGreaterOrEqual(V2d b) => X >= b.X && Y >= b.Y;
        public bool AllGreaterOrEqual(double b) => X >= b && Y >= b;
        public bool AnySmaller(V2d b) => X < b.X || Y < b.Y;
        public bool AnySmaller(double b) => X < b || Y < b;
        public bool AnyGreater(V2d b) => X > b.X || Y > b.Y;
        public bool AnyGreater(double b) => X > b || Y > b;
        public V2i ToV2i() => new V2i(this);
        public V2l ToV2l() => new V2l(this);
        public V2f ToV2f() => new V2f(this);
        public V2d ToV2d() => this;
        public double[] ToArray() => new double[] { X, Y };
    }

    [Serializable]
    public partial struct V3i : IEquatable<V3i>
    {
        public int X, Y, Z;
        public V3i(int x, int y, int z) { X = x; Y = y; Z = z; }
        public V3i(int v) { X = v; Y = v; Z = v; }
        public V3i(V3l v) { X = (int)v.X; Y = (int)v.Y; Z = (int)v.Z; }
        public V3i(V3f v) { X = (int)v.X; Y = (int)v.Y; Z = (int)v.Z; }
        public V3i(V3d v) { X = (int)v.X; Y = (int)v.Y; Z = (int)v.Z; }
        public V3i(V2i xy, int z) { X = xy.X; Y = xy.Y; Z = z; }
        public V3i(int x, V2i yz) { X = x; Y = yz.X; Z = yz.Y; }
        public V3i(int[] a) { X = a[0]; Y = a[1]; Z = a[2]; }
        public int this[int i]
        {
            get { switch (i) { case 0: return X; case 1: return Y; case 2: return Z; default: throw new IndexOutOfRangeException(); } }
            set { switch (i) { case 0: X = value; break; case 1: Y = value; break; case 2: Z = value; break; default: throw new IndexOutOfRangeException(); } }
        }
        public static readonly V3i OOO = new V3i(0, 0, 0);
        public static readonly V3i OOI = new V3i(0, 0, 1);
        public static readonly V3i OIO = new V3i(0, 1, 0);
        public static readonly V3i OII = new V3i(0, 1, 1);
        public static readonly V3i IOO = new V3i(1, 0, 0);
        public static readonly V3i IOI = new V3i(1, 0, 1);
        public static readonly V3i IIO = new V3i(1, 1, 0);
        public static readonly V3i III = new V3i(1, 1, 1);
        public static readonly V3i Zero = new V3i(0);
        public static readonly V3i One = new V3i(1);
        public static readonly V3i XAxis = new V3i(1, 0, 0);
        public static readonly V3i YAxis = new V3i(0, 1, 0);
        public static readonly V3i ZAxis = new V3i(0, 0, 1);
        public static V3i MaxValue => new V3i(int.MaxValue);
        public static V3i MinValue => new V3i(int.MinValue);
        public V2i XY { get => new V2i(X, Y); set { X = value.X; Y = value.Y; } }
        public V2i YZ { get => new V2i(Y, Z); set { Y = value.X; Z = value.Y; } }
        public V2i XZ { get => new V2i(X, Z); set { X = value.X; Z = value.Y; } }
        public static V3i operator +(V3i a, V3i b) => new V3i(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static V3i operator +(V3i a, int b) => new V3i(a.X + b, a.Y + b, a.Z + b);
        public static V3i operator +(int a, V3i b) => new V3i(a + b.X, a + b.Y, a + b.Z);
        public static V3i operator -(V3i a, V3i b) => new V3i(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static V3i operator -(V3i a, int b) => new V3i(a.X - b, a.Y - b, a.Z - b);
        public static V3i operator -(int a, V3i b) => new V3i(a - b.X, a - b.Y, a - b.Z);
        public static V3i operator *(V3i a, V3i b) => new V3i(a.X * b.X, a.Y * b.Y, a.Z * b.Z);
        public static V3i operator *(V3i a, int b) => new V3i(a.X * b, a.Y * b, a.Z * b);
        public static V3i operator *(int a, V3i b) => new V3i(a * b.X, a * b.Y, a * b.Z);
        public static V3i operator /(V3i a, V3i b) => new V3i(a.X / b.X, a.Y / b.Y, a.Z / b.Z);
        public static V3i operator /(V3i a, int b) => new V3i(a.X / b, a.Y / b, a.Z / b);
        public static V3i operator /(int a, V3i b) => new V3i(a / b.X, a / b.Y, a / b.Z);
        public static V3i operator %(V3i a, V3i b) => new V3i(a.X % b.X, a.Y % b.Y, a.Z % b.Z);
        public static V3i operator %(V3i a, int b) => new V3i(a.X % b, a.Y % b, a.Z % b);
        public static V3i operator %(int a, V3i b) => new V3i(a % b.X, a % b.Y, a % b.Z);
        public static V3i operator -(V3i a) => new V3i(-a.X, -a.Y, -a.Z);
        public static bool operator ==(V3i a, V3i b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z;
        public static bool operator !=(V3i a, V3i b) => !(a == b);
        public bool Equals(V3i o) => X.Equals(o.X) && Y.Equals(o.Y) && Z.Equals(o.Z);
        public override bool Equals(object o) => o is V3i v && Equals(v);
        public override int GetHashCode() { int h = 17; h = h * 31 + X.GetHashCode(); h = h * 31 + Y.GetHashCode(); h = h * 31 + Z.GetHashCode(); return h; }
        public override string ToString() => "[" + X.ToString(CultureInfo.InvariantCulture) + ", " + Y.ToString(CultureInfo.InvariantCulture) + ", " + Z.ToString(CultureInfo.InvariantCulture) + "]";
        public double LengthSquared => (double)X * X + (double)Y * Y + (double)Z * Z;
        public double Length => Math.Sqrt(LengthSquared);
        public V3i Abs => new V3i(Math.Abs(X), Math.Abs(Y), Math.Abs(Z));
        public int MinorDim { get { int d = 0; for (int i = 1; i < 3; i++) if (this[i] < this[d]) d = i; return d; } }
        public int MajorDim { get { int d = 0; for (int i = 1; i < 3; i++) if (this[i] > this[d]) d = i; return d; } }
        public int MinElement => this[MinorDim];
        public int MaxElement => this[MajorDim];
        public static V3i Min(V3i a, V3i b) => new V3i(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y), Math.Min(a.Z, b.Z));
        public static V3i Max(V3i a, V3i b) => new V3i(Math.Max(a.X, b.X), Math.Max(a.Y, b.Y), Math.Max(a.Z, b.Z));
        public static int Dot(V3i a, V3i b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;
        public static double Distance(V3i a, V3i b) => (a - b).Length;
        public static V3i Cross(V3i a, V3i b) => new V3i(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
        public bool AllSmaller(V3i b) => X < b.X && Y < b.Y && Z < b.Z;
        public bool AllSmaller(int b) => X < b && Y < b && Z < b;
        public bool AllGreater(V3i b) => X > b.X && Y > b.Y && Z > b.Z;
        public bool AllGreater(int b) => X > b && Y > b && Z > b;
        public bool AllSmallerOrEqual(V3i b) => X <= b.X && Y <= b.Y && Z <= b.Z;
        public bool AllSmallerOrEqual(int b) => X <= b && Y <= b && Z <= b;
        public bool AllGreaterOrEqual(V3i b) => X >= b.X && Y >= b.Y && Z >= b.Z;
        public bool AllGreaterOrEqual(int b) => X >= b && Y >= b && Z >= b;
        public bool AnySmaller(V3i b) => X < b.X || Y < b.Y || Z < b.Z;
        public bool AnySmaller(int b) => X < b || Y < b || Z < b;
        public bool AnyGreater(V3i b) => X > b.X || Y > b.Y || Z > b.Z;
        public bool AnyGreater(int b) => X > b || Y > b || Z > b;
        public V3i ToV3i() => this;
        public V3l ToV3l() => new V3l(this);
        public V3f ToV3f() => new V3f(this);
        public V3d ToV3d() => new V3d(this);
        public int[] ToArray() => new int[] { X, Y, Z };
    }

    [Serializable]
    public partial struct V3l : IEquatable<V3l>
    {
        public long X, Y, Z;
        public V3l(long x, long y, long z) { X = x; Y = y; Z = z; }
        public V3l(long v) { X = v; Y = v; Z = v; }
        public V3l(V3i v) { X = (long)v.X; Y = (long)v.Y; Z = (long)v.Z; }
        public V3l(V3f v) { X = (long)v.X; Y = (long)v.Y; Z = (long)v.Z; }
        public V3l(V3d v) { X = (long)v.X; Y = (long)v.Y; Z = (long)v.Z; }
        public V3l(V2l xy, long z) { X = xy.X; Y = xy.Y; Z = z; }
        public V3l(long x, V2l yz) { X = x; Y = yz.X; Z = yz.Y; }
        public V3l(long[] a) { X = a[0]; Y = a[1]; Z = a[2]; }
        public long this[int i]
        {
            get { switch (i) { case 0: return X; case 1: return Y; case 2: return Z; default: throw new IndexOutOfRangeException(); } }
            set { switch (i) { case 0: X = value; break; case 1: Y = value; break; case 2: Z = value; break; default: throw new IndexOutOfRangeException(); } }
        }
        public static readonly V3l OOO = new V3l(0, 0, 0);
        public static readonly V3l OOI = new V3l(0, 0, 1);
        public static readonly V3l OIO = new V3l(0, 1, 0);
        public static readonly V3l OII = new V3l(0, 1, 1);
        public static readonly V3l IOO = new V3l(1, 0, 0);
        public static readonly V3l IOI = new V3l(1, 0, 1);
        public static readonly V3l IIO = new V3l(1, 1, 0);
        public static readonly V3l III = new V3l(1, 1, 1);
        public static readonly V3l Zero = new V3l(0);
        public static readonly V3l One = new V3l(1);
        public static readonly V3l XAxis = new V3l(1, 0, 0);
        public static readonly V3l YAxis = new V3l(0, 1, 0);
        public static readonly V3l ZAxis = new V3l(0, 0, 1);
        public static V3l MaxValue => new V3l(long.MaxValue);
        public static V3l MinValue => new V3l(long.MinValue);
        public V2l XY { get => new V2l(X, Y); set { X = value.X; Y = value.Y; } }
        public V2l YZ { get => new V2l(Y, Z); set { Y = value.X; Z = value.Y; } }
        public V2l XZ { get => new V2l(X, Z); set { X = value.X; Z = value.Y; } }
        public static V3l operator +(V3l a, V3l b) => new V3l(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static V3l operator +(V3l a, long b) => new V3l(a.X + b, a.Y + b, a.Z + b);
        public static V3l operator +(long a, V3l b) => new V3l(a + b.X, a + b.Y, a + b.Z);
        public static V3l operator -(V3l a, V3l b) => new V3l(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static V3l operator -(V3l a, long b) => new V3l(a.X - b, a.Y - b, a.Z - b);
        public static V3l operator -(long a, V3l b) => new V3l(a - b.X, a - b.Y, a - b.Z);
        public static V3l operator *(V3l a, V3l b) => new V3l(a.X * b.X, a.Y * b.Y, a.Z * b.Z);
        public static V3l operator *(V3l a, long b) => new V3l(a.X * b, a.Y * b, a.Z * b);
        public static V3l operator *(long a, V3l b) => new V3l(a * b.X, a * b.Y, a * b.Z);
        public static V3l operator /(V3l a, V3l b) => new V3l(a.X / b.X, a.Y / b.Y, a.Z / b.Z);
        public static V3l operator /(V3l a, long b) => new V3l(a.X / b, a.Y / b, a.Z / b);
        public static V3l operator /(long a, V3l b) => new V3l(a / b.X, a / b.Y, a / b.Z);
        public static V3l operator %(V3l a, V3l b) => new V3l(a.X % b.X, a.Y % b.Y, a.Z % b.Z);
        public static V3l operator %(V3l a, long b) => new V3l(a.X % b, a.Y % b, a.Z % b);
        public static V3l operator %(long a, V3l b) => new V3l(a % b.X, a % b.Y, a % b.Z);
        public static V3l operator -(V3l a) => new V3l(-a.X, -a.Y, -a.Z);
        public static bool operator ==(V3l a, V3l b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z;
        public static bool operator !=(V3l a, V3l b) => !(a == b);
        public bool Equals(V3l o) => X.Equals(o.X) && Y.Equals(o.Y) && Z.Equals(o.Z);
        public override bool Equals(object o) => o is V3l v && Equals(v);
        public override int GetHashCode() { int h = 17; h = h * 31 + X.GetHashCode(); h = h * 31 + Y.GetHashCode(); h = h * 31 + Z.GetHashCode(); return h; }
        public override string ToString() => "[" + X.ToString(CultureInfo.InvariantCulture) + ", " + Y.ToString(CultureInfo.InvariantCulture) + ", " + Z.ToString(CultureInfo.InvariantCulture) + "]";
        public double LengthSquared => (double)X * X + (double)Y * Y + (double)Z * Z;
        public double Length => Math.Sqrt(LengthSquared);
        public V3l Abs => new V3l(Math.Abs(X), Math.Abs(Y), Math.Abs(Z));
        public int MinorDim { get { int d = 0; for (int i = 1; i < 3; i++) if (this[i] < this[d]) d = i; return d; } }
        public int MajorDim { get { int d = 0; for (int i = 1; i < 3; i++) if (this[i] > this[d]) d = i; return d; } }
        public long MinElement => this[MinorDim];
        public long MaxElement => this[MajorDim];
        public static V3l Min(V3l a, V3l b) => new V3l(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y), Math.Min(a.Z, b.Z));
        public static V3l Max(V3l a, V3l b) => new V3l(Math.Max(a.X, b.X), Math.Max(a.Y, b.Y), Math.Max(a.Z, b.Z));
        public static long Dot(V3l a, V3l b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;
        public static double Distance(V3l a, V3l b) => (a - b).Length;
        public static V3l Cross(V3l a, V3l b) => new V3l(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
        public bool AllSmaller(V3l b) => X < b.X && Y < b.Y && Z < b.Z;
        public bool AllSmaller(long b) => X < b && Y < b && Z < b;
        public bool AllGreater(V3l b) => X > b.X && Y > b.Y && Z > b.Z;
        public bool AllGreater(long b) => X > b && Y > b && Z > b;
        public bool AllSmallerOrEqual(V3l b) => X <= b.X && Y <= b.Y && Z <= b.Z;
        public bool AllSmallerOrEqual(long b) => X <= b && Y <= b && Z <= b;
        public bool AllGreaterOrEqual(V3l b) => X >= b.X && Y >= b.Y && Z >= b.Z;
        public bool AllGreaterOrEqual(long b) => X >= b && Y >= b && Z >= b;
        public bool AnySmaller(V3l b) => X < b.X || Y < b.Y || Z < b.Z;
        public bool AnySmaller(long b) => X < b || Y < b || Z < b;
        public bool AnyGreater(V3l b) => X > b.X || Y > b.Y || Z > b.Z;
        public bool AnyGreater(long b) => X > b || Y > b || Z > b;
        public V3i ToV3i() => new V3i(this);
        public V3l ToV3l() => this;
        public V3f ToV3f() => new V3f(this);
        public V3d ToV3d() => new V3d(this);
        public long[] ToArray() => new long[] { X, Y, Z };
    }

    [Serializable]
    public partial struct V3f : IEquatable<V3f>
    {
        public float X, Y, Z;
        public V3f(float x, float y, float z) { X = x; Y = y; Z = z; }
        public V3f(float v) { X = v; Y = v; Z = v; }
        public V3f(V3i v) { X = (float)v.X; Y = (float)v.Y; Z = (float)v.Z; }
        public V3f(V3l v) { X = (float)v.X; Y = (float)v.Y; Z = (float)v.Z; }
        public V3f(V3d v) { X = (float)v.X; Y = (float)v.Y; Z = (float)v.Z; }
        public V3f(V2f xy, float z) { X = xy.X; Y = xy.Y; Z = z; }
        public V3f(float x, V2f yz) { X = x; Y = yz.X; Z = yz.Y; }
        public V3f(float[] a) { X = a[0]; Y = a[1]; Z = a[2]; }
        public float this[int i]
        {
            get { switch (i) { case 0: return X; case 1: return Y; case 2: return Z; default: throw new IndexOutOfRangeException(); } }
            set { switch (i) { case 0: X = value; break; case 1: Y = value; break; case 2: Z = value; break; default: throw new IndexOutOfRangeException(); } }
        }
        public static readonly V3f OOO = new V3f(0, 0, 0);
        public static readonly V3f OOI = new V3f(0, 0, 1);
        public static readonly V3f OIO = new V3f(0, 1, 0);
        public static readonly V3f OII = new V3f(0, 1, 1);
        public static readonly V3f IOO = new V3f(1, 0, 0);
        public static readonly V3f IOI = new V3f(1, 0, 1);
        public static readonly V3f IIO = new V3f(1, 1, 0);
        public static readonly V3f III = new V3f(1, 1, 1);
        public static readonly V3f Zero = new V3f(0);
        public static readonly V3f One = new V3f(1);
        public static readonly V3f XAxis = new V3f(1, 0, 0);
        public static readonly V3f YAxis = new V3f(0, 1, 0);
        public static readonly V3f ZAxis = new V3f(0, 0, 1);
        public static V3f MaxValue => new V3f(float.MaxValue);
        public static V3f MinValue => new V3f(float.MinValue);
        public V2f XY { get => new V2f(X, Y); set { X = value.X; Y = value.Y; } }
        public V2f YZ { get => new V2f(Y, Z); set { Y = value.X; Z = value.Y; } }
        public V2f XZ { get => new V2f(X, Z); set { X = value.X; Z = value.Y; } }
        public static V3f operator +(V3f a, V3f b) => new V3f(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static V3f operator +(V3f a, float b) => new V3f(a.X + b, a.Y + b, a.Z + b);
        public static V3f operator +(float a, V3f b) => new V3f(a + b.X, a + b.Y, a + b.Z);
        public static V3f operator -(V3f a, V3f b) => new V3f(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static V3f operator -(V3f a, float b) => new V3f(a.X - b, a.Y - b, a.Z - b);
        public static V3f operator -(float a, V3f b) => new V3f(a - b.X, a - b.Y, a - b.Z);
        public static V3f operator *(V3f a, V3f b) => new V3f(a.X * b.X, a.Y * b.Y, a.Z * b.Z);
        public static V3f operator *(V3f a, float b) => new V3f(a.X * b, a.Y * b, a.Z * b);
        public static V3f operator *(float a, V3f b) => new V3f(a * b.X, a * b.Y, a * b.Z);
        public static V3f operator /(V3f a, V3f b) => new V3f(a.X / b.X, a.Y / b.Y, a.Z / b.Z);
        public static V3f operator /(V3f a, float b) => new V3f(a.X / b, a.Y / b, a.Z / b);
        public static V3f operator /(float a, V3f b) => new V3f(a / b.X, a / b.Y, a / b.Z);
        public static V3f operator %(V3f a, V3f b) => new V3f(a.X % b.X, a.Y % b.Y, a.Z % b.Z);
        public static V3f operator %(V3f a, float b) => new V3f(a.X % b, a.Y % b, a.Z % b);
        public static V3f operator %(float a, V3f b) => new V3f(a % b.X, a % b.Y, a % b.Z);
        public static V3f operator -(V3f a) => new V3f(-a.X, -a.Y, -a.Z);
        public static bool operator ==(V3f a, V3f b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z;
        public static bool operator !=(V3f a, V3f b) => !(a == b);
        public bool Equals(V3f o) => X.Equals(o.X) && Y.Equals(o.Y) && Z.Equals(o.Z);
        public override bool Equals(object o) => o is V3f v && Equals(v);
        public override int GetHashCode() { int h = 17; h = h * 31 + X.GetHashCode(); h = h * 31 + Y.GetHashCode(); h = h * 31 + Z.GetHashCode(); return h; }
        public override string ToString() => "[" + X.ToString(CultureInfo.InvariantCulture) + ", " + Y.ToString(CultureInfo.InvariantCulture) + ", " + Z.ToString(CultureInfo.InvariantCulture) + "]";
        public double LengthSquared => (double)X * X + (double)Y * Y + (double)Z * Z;
        public double Length => Math.Sqrt(LengthSquared);
        public V3f Normalized => this / (float)Length;
        public bool AnyNaN => float.IsNaN(X) || float.IsNaN(Y) || float.IsNaN(Z);
        public V3f Abs => new V3f(Math.Abs(X), Math.Abs(Y), Math.Abs(Z));
        public int MinorDim { get { int d = 0; for (int i = 1; i < 3; i++) if (this[i] < this[d]) d = i; return d; } }
        public int MajorDim { get { int d = 0; for (int i = 1; i < 3; i++) if (this[i] > this[d]) d = i; return d; } }
        public float MinElement => this[MinorDim];
        public float MaxElement => this[MajorDim];
        public static V3f Min(V3f a, V3f b) => new V3f(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y), Math.Min(a.Z, b.Z));
        public static V3f Max(V3f a, V3f b) => new V3f(Math.Max(a.X, b.X), Math.Max(a.Y, b.Y), Math.Max(a.Z, b.Z));
        public static float Dot(V3f a, V3f b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;
        public static double Distance(V3f a, V3f b) => (a - b).Length;
        public static V3f Round(V3f v) => new V3f((float)Math.Round(v.X), (float)Math.Round(v.Y), (float)Math.Round(v.Z));
        public static V3f Lerp(float t, V3f a, V3f b) => a + (b - a) * t;
        public static V3f Cross(V3f a, V3f b) => new V3f(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
        public bool AllSmaller(V3f b) => X < b.X && Y < b.Y && Z < b.Z;
        public bool AllSmaller(float b) => X < b && Y < b && Z < b;
        public bool AllGreater(V3f b) => X > b.X && Y > b.Y && Z > b.Z;
        public bool AllGreater(float b) => X > b && Y > b && Z > b;
        public bool AllSmallerOrEqual(V3f b) => X <= b.X && Y <= b.Y && Z <= b.Z;
        public bool AllSmallerOrEqual(float b) => X <= b && Y <= b && Z <= b;
        public bool AllGreaterOrEqual(V3f b) => X >= b.X && Y >= b.Y && Z >= b.Z;
        public bool AllGreaterOrEqual(float b) => X >= b && Y >= b && Z >= b;
        public bool AnySmaller(V3f b) => X < b.X || Y < b.Y || Z < b.Z;
        public bool AnySmaller(float b) => X < b || Y < b || Z < b;
        public bool AnyGreater(V3f b) => X > b.X || Y > b.Y || Z > b.Z;
        public bool AnyGreater(float b) => X > b || Y > b || Z > b;
        public V3i ToV3i() => new V3i(this);
        public V3l ToV3l() => new V3l(this);
        public V3f ToV3f() => this;
        public V3d ToV3d() => new V3d(this);
        public float[] ToArray() => new float[] { X, Y, Z };
    }

    [Serializable]
    public partial struct V3d : IEquatable<V3d>
    {
        public double X, Y, Z;
        public V3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public V3d(double v) { X = v; Y = v; Z = v; }
        public V3d(V3i v) { X = (double)v.X; Y = (double)v.Y; Z = (double)v.Z; }
        public V3d(V3l v) { X = (double)v.X; Y = (double)v.Y; Z = (double)v.Z; }
        public V3d(V3f v) { X = (double)v.X; Y = (double)v.Y; Z = (double)v.Z; }
        public V3d(V2d xy, double z) { X = xy.X; Y = xy.Y; Z = z; }
        public V3d(double x, V2d yz) { X = x; Y = yz.X; Z = yz.Y; }
        public V3d(double[] a) { X = a[0]; Y = a[1]; Z = a[2]; }
        public double this[int i]
        {
            get { switch (i) { case 0: return X; case 1: return Y; case 2: return Z; default: throw new IndexOutOfRangeException(); } }
            set { switch (i) { case 0: X = value; break; case 1: Y = value; break; case 2: Z = value; break; default: throw new IndexOutOfRangeException(); } }
        }
        public static readonly V3d OOO = new V3d(0, 0, 0);
        public static readonly V3d OOI = new V3d(0, 0, 1);
        public static readonly V3d OIO = new V3d(0, 1, 0);
        public static readonly V3d OII = new V3d(0, 1, 1);
        public static readonly V3d IOO = new V3d(1, 0, 0);
        public static readonly V3d IOI = new V3d(1, 0, 1);
        public static readonly V3d IIO = new V3d(1, 1, 0);
        public static readonly V3d III = new V3d(1, 1, 1);
        public static readonly V3d Zero = new V3d(0);
        public static readonly V3d One = new V3d(1);
        public static readonly V3d XAxis = new V3d(1, 0, 0);
        public static readonly V3d YAxis = new V3d(0, 1, 0);
        public static readonly V3d ZAxis = new V3d(0, 0, 1);
        public static V3d MaxValue => new V3d(double.MaxValue);
        public static V3d MinValue => new V3d(double.MinValue);
        public V2d XY { get => new V2d(X, Y); set { X = value.X; Y = value.Y; } }
        public V2d YZ { get => new V2d(Y, Z); set { Y = value.X; Z = value.Y; } }
        public V2d XZ { get => new V2d(X, Z); set { X = value.X; Z = value.Y; } }
        public static V3d operator +(V3d a, V3d b) => new V3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static V3d operator +(V3d a, double b) => new V3d(a.X + b, a.Y + b, a.Z + b);
        public static V3d operator +(double a, V3d b) => new V3d(a + b.X, a + b.Y, a + b.Z);
        public static V3d operator -(V3d a, V3d b) => new V3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static V3d operator -(V3d a, double b) => new V3d(a.X - b, a.Y - b, a.Z - b);
        public static V3d operator -(double a, V3d b) => new V3d(a - b.X, a - b.Y, a - b.Z);
        public static V3d operator *(V3d a, V3d b) => new V3d(a.X * b.X, a.Y * b.Y, a.Z * b.Z);
        public static V3d operator *(V3d a, double b) => new V3d(a.X * b, a.Y * b, a.Z * b);
        public static V3d operator *(double a, V3d b) => new V3d(a * b.X, a * b.Y, a * b.Z);
        public static V3d operator /(V3d a, V3d b) => new V3d(a.X / b.X, a.Y / b.Y, a.Z / b.Z);
        public static V3d operator /(V3d a, double b) => new V3d(a.X / b, a.Y / b, a.Z / b);
        public static V3d operator /(double a, V3d b) => new V3d(a / b.X, a / b.Y, a / b.Z);
        public static V3d operator %(V3d a, V3d b) => new V3d(a.X % b.X, a.Y % b.Y, a.Z % b.Z);
        public static V3d operator %(V3d a, double b) => new V3d(a.X % b, a.Y % b, a.Z % b);
        public static V3d operator %(double a, V3d b) => new V3d(a % b.X, a % b.Y, a % b.Z);
        public static V3d operator -(V3d a) => new V3d(-a.X, -a.Y, -a.Z);
        public static bool operator ==(V3d a, V3d b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z;
        public static bool operator !=(V3d a, V3d b) => !(a == b);
        public bool Equals(V3d o) => X.Equals(o.X) && Y.Equals(o.Y) && Z.Equals(o.Z);
        public override bool Equals(object o) => o is V3d v && Equals(v);
        public override int GetHashCode() { int h = 17; h = h * 31 + X.GetHashCode(); h = h * 31 + Y.GetHashCode(); h = h * 31 + Z.GetHashCode(); return h; }
        public override string ToString() => "[" + X.ToString(CultureInfo.InvariantCulture) + ", " + Y.ToString(CultureInfo.InvariantCulture) + ", " + Z.ToString(CultureInfo.InvariantCulture) + "]";
        public double LengthSquared => (double)X * X + (double)Y * Y + (double)Z * Z;
        public double Length => Math.Sqrt(LengthSquared);
        public V3d Normalized => this / (double)Length;
        public bool AnyNaN => double.IsNaN(X) || double.IsNaN(Y) || double.IsNaN(Z);
        public V3d Abs => new V3d(Math.Abs(X), Math.Abs(Y), Math.Abs(Z));
        public int MinorDim { get { int d = 0; for (int i = 1; i < 3; i++) if (this[i] < this[d]) d = i; return d; } }
        public int MajorDim { get { int d = 0; for (int i = 1; i < 3; i++) if (this[i] > this[d]) d = i; return d; } }
        public double MinElement => this[MinorDim];
        public double MaxElement => this[MajorDim];
        public static V3d Min(V3d a, V3d b) => new V3d(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y), Math.Min(a.Z, b.Z));
        public static V3d Max(V3d a, V3d b) => new V3d(Math.Max(a.X, b.X), Math.Max(a.Y, b.Y), Math.Max(a.Z, b.Z));
        public static double Dot(V3d a, V3d b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;
        public static double Distance(V3d a, V3d b) => (a - b).Length;
        public static V3d Round(V3d v) => new V3d((double)Math.Round(v.X), (double)Math.Round(v.Y), (double)Math.Round(v.Z));
        public static V3d Lerp(double t, V3d a, V3d b) => a + (b - a) * t;
        public static V3d Cross(V3d a, V3d b) => new V3d(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
        public bool AllSmaller(V3d b) => X < b.X && Y < b.Y && Z < b.Z;
        public bool AllSmaller(double b) => X < b && Y < b && Z < b;
        public bool AllGreater(V3d b) => X > b.X && Y > b.Y && Z > b.Z;
        public bool AllGreater(double b) => X > b && Y > b && Z > b;
        public bool AllSmallerOrEqual(V3d b) => X <= b.X && Y <= b.Y && Z <= b.Z;
        public bool AllSmallerOrEqual(double b) => X <= b && Y <= b && Z <= b;
        public bool AllGreaterOrEqual(V3d b) => X >= b.X && Y >= b.Y && Z >= b.Z;
        public bool AllGreaterOrEqual(double b) => X >= b && Y >= b && Z >= b;
        public bool AnySmaller(V3d b) => X < b.X || Y < b.Y || Z < b.Z;
        public bool AnySmaller(double b) => X < b || Y < b || Z < b;
        public bool AnyGreater(V3d b) => X > b.X || Y > b.Y || Z > b.Z;
        public bool AnyGreater(double b) => X > b || Y > b || Z > b;
        public V3i ToV3i() => new V3i(this);
        public V3l ToV3l() => new V3l(this);
        public V3f ToV3f() => new V3f(this);
        public V3d ToV3d() => this;
        public double[] ToArray() => new double[] { X, Y, Z };
    }

    [Serializable]
    public partial struct V4i : IEquatable<V4i>
    {
        public int X, Y, Z, W;
        public V4i(int x, int y, int z, int w) { X = x; Y = y; Z = z; W = w; }
        public V4i(int v) { X = v; Y = v; Z = v; W = v; }
        public V4i(V4l v) { X = (int)v.X; Y = (int)v.Y; Z = (int)v.Z; W = (int)v.W; }
        public V4i(V4f v) { X = (int)v.X; Y = (int)v.Y; Z = (int)v.Z; W = (int)v.W; }
        public V4i(V4d v) { X = (int)v.X; Y = (int)v.Y; Z = (int)v.Z; W = (int)v.W; }
        public V4i(V3i xyz, int w) { X = xyz.X; Y = xyz.Y; Z = xyz.Z; W = w; }
        public V4i(V2i xy, int z, int w) { X = xy.X; Y = xy.Y; Z = z; W = w; }
        public V4i(int[] a) { X = a[0]; Y = a[1]; Z = a[2]; W = a[3]; }
        public int this[int i]
        {
            get { switch (i) { case 0: return X; case 1: return Y; case 2: return Z; case 3: return W; default: throw new IndexOutOfRangeException(); } }
            set { switch (i) { case 0: X = value; break; case 1: Y = value; break; case 2: Z = value; break; case 3: W = value; break; default: throw new IndexOutOfRangeException(); } }
        }
        public static readonly V4i OOOO = new V4i(0, 0, 0, 0);
        public static readonly V4i OOOI = new V4i(0, 0, 0, 1);
        public static readonly V4i OOIO = new V4i(0, 0, 1, 0);
        public static readonly V4i OOII = new V4i(0, 0, 1, 1);
        public static readonly V4i OIOO = new V4i(0, 1, 0, 0);
        public static readonly V4i OIOI = new V4i(0, 1, 0, 1);
        public static readonly V4i OIIO = new V4i(0, 1, 1, 0);
        public static readonly V4i OIII = new V4i(0, 1, 1, 1);
        public static readonly V4i IOOO = new V4i(1, 0, 0, 0);
        public static readonly V4i IOOI = new V4i(1, 0, 0, 1);
        public static readonly V4i IOIO = new V4i(1, 0, 1, 0);
        public static readonly V4i IOII = new V4i(1, 0, 1, 1);
        public static readonly V4i IIOO = new V4i(1, 1, 0, 0);
        public static readonly V4i IIOI = new V4i(1, 1, 0, 1);
        public static readonly V4i IIIO = new V4i(1, 1, 1, 0);
        public static readonly V4i IIII = new V4i(1, 1, 1, 1);
        public static readonly V4i Zero = new V4i(0);
        public static readonly V4i One = new V4i(1);
        public static readonly V4i XAxis = new V4i(1, 0, 0, 0);
        public static readonly V4i YAxis = new V4i(0, 1, 0, 0);
        public static readonly V4i ZAxis = new V4i(0, 0, 1, 0);
        public static readonly V4i WAxis = new V4i(0, 0, 0, 1);
        public static V4i MaxValue => new V4i(int.MaxValue);
        public static V4i MinValue => new V4i(int.MinValue);
        public V2i XY { get => new V2i(X, Y); set { X = value.X; Y = value.Y; } }
        public V2i YZ { get => new V2i(Y, Z); set { Y = value.X; Z = value.Y; } }
        public V2i XZ { get => new V2i(X, Z); set { X = value.X; Z = value.Y; } }
        public V3i XYZ { get => new V3i(X, Y, Z); set { X = value.X; Y = value.Y; Z = value.Z; } }
        public static V4i operator +(V4i a, V4i b) => new V4i(a.X + b.X, a.Y + b.Y, a.Z + b.Z, a.W + b.W);
        public static V4i operator +(V4i a, int b) => new V4i(a.X + b, a.Y + b, a.Z + b, a.W + b);
        public static V4i operator +(int a, V4i b) => new V4i(a + b.X, a + b.Y, a + b.Z, a + b.W);
        public static V4i operator -(V4i a, V4i b) => new V4i(a.X - b.X, a.Y - b.Y, a.Z - b.Z, a.W - b.W);
        public static V4i operator -(V4i a, int b) => new V4i(a.X - b, a.Y - b, a.Z - b, a.W - b);
        public static V4i operator -(int a, V4i b) => new V4i(a - b.X, a - b.Y, a - b.Z, a - b.W);
        public static V4i operator *(V4i a, V4i b) => new V4i(a.X * b.X, a.Y * b.Y, a.Z * b.Z, a.W * b.W);
        public static V4i operator *(V4i a, int b) => new V4i(a.X * b, a.Y * b, a.Z * b, a.W * b);
        public static V4i operator *(int a, V4i b) => new V4i(a * b.X, a * b.Y, a * b.Z, a * b.W);
        public static V4i operator /(V4i a, V4i b) => new V4i(a.X / b.X, a.Y / b.Y, a.Z / b.Z, a.W / b.W);
        public static V4i operator /(V4i a, int b) => new V4i(a.X / b, a.Y / b, a.Z / b, a.W / b);
        public static V4i operator /(int a, V4i b) => new V4i(a / b.X, a / b.Y, a / b.Z, a / b.W);
        public static V4i operator %(V4i a, V4i b) => new V4i(a.X % b.X, a.Y % b.Y, a.Z % b.Z, a.W % b.W);
        public static V4i operator %(V4i a, int b) => new V4i(a.X % b, a.Y % b, a.Z % b, a.W % b);
        public static V4i operator %(int a, V4i b) => new V4i(a % b.X, a % b.Y, a % b.Z, a % b.W);
        public static V4i operator -(V4i a) => new V4i(-a.X, -a.Y, -a.Z, -a.W);
        public static bool operator ==(V4i a, V4i b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z && a.W == b.W;
        public static bool operator !=(V4i a, V4i b) => !(a == b);
        public bool Equals(V4i o) => X.Equals(o.X) && Y.Equals(o.Y) && Z.Equals(o.Z) && W.Equals(o.W);
        public override bool Equals(object o) => o is V4i v && Equals(v);
        public override int GetHashCode() { int h = 17; h = h * 31 + X.GetHashCode(); h = h * 31 + Y.GetHashCode(); h = h * 31 + Z.GetHashCode(); h = h * 31 + W.GetHashCode(); return h; }
        public override string ToString() => "[" + X.ToString(CultureInfo.InvariantCulture) + ", " + Y.ToString(CultureInfo.InvariantCulture) + ", " + Z.ToString(CultureInfo.InvariantCulture) + ", " + W.ToString(CultureInfo.InvariantCulture) + "]";
        public double LengthSquared => (double)X * X + (double)Y * Y + (double)Z * Z + (double)W * W;
        public double Length => Math.Sqrt(LengthSquared);
        public V4i Abs => new V4i(Math.Abs(X), Math.Abs(Y), Math.Abs(Z), Math.Abs(W));
        public int MinorDim { get { int d = 0; for (int i = 1; i < 4; i++) if (this[i] < this[d]) d = i; return d; } }
        public int MajorDim { get { int d = 0; for (int i = 1; i < 4; i++) if (this[i] > this[d]) d = i; return d; } }
        public int MinElement => this[MinorDim];
        public int MaxElement => this[MajorDim];
        public static V4i Min(V4i a, V4i b) => new V4i(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y), Math.Min(a.Z, b.Z), Math.Min(a.W, b.W));
        public static V4i Max(V4i a, V4i b) => new V4i(Math.Max(a.X, b.X), Math.Max(a.Y, b.Y), Math.Max(a.Z, b.Z), Math.Max(a.W, b.W));
        public static int Dot(V4i a, V4i b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z + a.W * b.W;
        public static double Distance(V4i a, V4i b) => (a - b).Length;
        public bool AllSmaller(V4i b) => X < b.X && Y < b.Y && Z < b.Z && W < b.W;
        public bool AllSmaller(int b) => X < b && Y < b && Z < b && W < b;
        public bool AllGreater(V4i b) => X > b.X && Y > b.Y && Z > b.Z && W > b.W;
        public bool AllGreater(int b) => X > b && Y > b && Z > b && W > b;
        public bool AllSmallerOrEqual(V4i b) => X <= b.X && Y <= b.Y && Z <= b.Z && W <= b.W;
        public bool AllSmallerOrEqual(int b) => X <= b && Y <= b && Z <= b && W <= b;
        public bool AllGreaterOrEqual(V4i b) => X >= b.X && Y >= b.Y && Z >= b.Z && W >= b.W;
        public bool AllGreaterOrEqual(int b) => X >= b && Y >= b && Z >= b && W >= b;
        public bool AnySmaller(V4i b) => X < b.X || Y < b.Y || Z < b.Z || W < b.W;
        public bool AnySmaller(int b) => X < b || Y < b || Z < b || W < b;
        public bool AnyGreater(V4i b) => X > b.X || Y > b.Y || Z > b.Z || W > b.W;
        public bool AnyGreater(int b) => X > b || Y > b || Z > b || W > b;
        public V4i ToV4i() => this;
        public V4l ToV4l() => new V4l(this);
        public V4f ToV4f() => new V4f(this);
        public V4d ToV4d() => new V4d(this);
        public int[] ToArray() => new int[] { X, Y, Z, W };
    }

    [Serializable]
    public partial struct V4l : IEquatable<V4l>
    {
        public long X, Y, Z, W;
        public V4l(long x, long y, long z, long w) { X = x; Y = y; Z = z; W = w; }
        public V4l(long v) { X = v; Y = v; Z = v; W = v; }
        public V4l(V4i v) { X = (long)v.X; Y = (long)v.Y; Z = (long)v.Z; W = (long)v.W; }
        public V4l(V4f v) { X = (long)v.X; Y = (long)v.Y; Z = (long)v.Z; W = (long)v.W; }
        public V4l(V4d v) { X = (long)v.X; Y = (long)v.Y; Z = (long)v.Z; W = (long)v.W; }
        public V4l(V3l xyz, long w) { X = xyz.X; Y = xyz.Y; Z = xyz.Z; W = w; }
        public V4l(V2l xy, long z, long w) { X = xy.X; Y = xy.Y; Z = z; W = w; }
        public V4l(long[] a) { X = a[0]; Y = a[1]; Z = a[2]; W = a[3]; }
        public long this[int i]
        {
            get { switch (i) { case 0: return X; case 1: return Y; case 2: return Z; case 3: return W; default: throw new IndexOutOfRangeException(); } }
            set { switch (i) { case 0: X = value; break; case 1: Y = value; break; case 2: Z = value; break; case 3: W = value; break; default: throw new IndexOutOfRangeException(); } }
        }
        public static readonly V4l OOOO = new V4l(0, 0, 0, 0);
        public static readonly V4l OOOI = new V4l(0, 0, 0, 1);
        public static readonly V4l OOIO = new V4l(0, 0, 1, 0);
        public static readonly V4l OOII = new V4l(0, 0, 1, 1);
        public static readonly V4l OIOO = new V4l(0, 1, 0, 0);
        public static readonly V4l OIOI = new V4l(0, 1, 0, 1);
        public static readonly V4l OIIO = new V4l(0, 1, 1, 0);
        public static readonly V4l OIII = new V4l(0, 1, 1, 1);
        public static readonly V4l IOOO = new V4l(1, 0, 0, 0);
        public static readonly V4l IOOI = new V4l(1, 0, 0, 1);
        public static readonly V4l IOIO = new V4l(1, 0, 1, 0);
        public static readonly V4l IOII = new V4l(1, 0, 1, 1);
        public static readonly V4l IIOO = new V4l(1, 1, 0, 0);
        public static readonly V4l IIOI = new V4l(1, 1, 0, 1);
        public static readonly V4l IIIO = new V4l(1, 1, 1, 0);
        public static readonly V4l IIII = new V4l(1, 1, 1, 1);
        public static readonly V4l Zero = new V4l(0);
        public static readonly V4l One = new V4l(1);
        public static readonly V4l XAxis = new V4l(1, 0, 0, 0);
        public static readonly V4l YAxis = new V4l(0, 1, 0, 0);
        public static readonly V4l ZAxis = new V4l(0, 0, 1, 0);
        public static readonly V4l WAxis = new V4l(0, 0, 0, 1);
        public static V4l MaxValue => new V4l(long.MaxValue);
        public static V4l MinValue => new V4l(long.MinValue);
        public V2l XY { get => new V2l(X, Y); set { X = value.X; Y = value.Y; } }
        public V2l YZ { get => new V2l(Y, Z); set { Y = value.X; Z = value.Y; } }
        public V2l XZ { get => new V2l(X, Z); set { X = value.X; Z = value.Y; } }
        public V3l XYZ { get => new V3l(X, Y, Z); set { X = value.X; Y = value.Y; Z = value.Z; } }
        public static V4l operator +(V4l a, V4l b) => new V4l(a.X + b.X, a.Y + b.Y, a.Z + b.Z, a.W + b.W);
        public static V4l operator +(V4l a, long b) => new V4l(a.X + b, a.Y + b, a.Z + b, a.W + b);
        public static V4l operator +(long a, V4l b) => new V4l(a + b.X, a + b.Y, a + b.Z, a + b.W);
        public static V4l operator -(V4l a, V4l b) => new V4l(a.X - b.X, a.Y - b.Y, a.Z - b.Z, a.W - b.W);
        public static V4l operator -(V4l a, long b) => new V4l(a.X - b, a.Y - b, a.Z - b, a.W - b);
        public static V4l operator -(long a, V4l b) => new V4l(a - b.X, a - b.Y, a - b.Z, a - b.W);
        public static V4l operator *(V4l a, V4l b) => new V4l(a.X * b.X, a.Y * b.Y, a.Z * b.Z, a.W * b.W);
        public static V4l operator *(V4l a, long b) => new V4l(a.X * b, a.Y * b, a.Z * b, a.W * b);
        public static V4l operator *(long a, V4l b) => new V4l(a * b.X, a * b.Y, a * b.Z, a * b.W);
        public static V4l operator /(V4l a, V4l b) => new V4l(a.X / b.X, a.Y / b.Y, a.Z / b.Z, a.W / b.W);
        public static V4l operator /(V4l a, long b) => new V4l(a.X / b, a.Y / b, a.Z / b, a.W / b);
        public static V4l operator /(long a, V4l b) => new V4l(a / b.X, a / b.Y, a / b.Z, a / b.W);
        public static V4l operator %(V4l a, V4l b) => new V4l(a.X % b.X, a.Y % b.Y, a.Z % b.Z, a.W % b.W);
        public static V4l operator %(V4l a, long b) => new V4l(a.X % b, a.Y % b, a.Z % b, a.W % b);
        public static V4l operator %(long a, V4l b) => new V4l(a % b.X, a % b.Y, a % b.Z, a % b.W);
        public static V4l operator -(V4l a) => new V4l(-a.X, -a.Y, -a.Z, -a.W);
        public static bool operator ==(V4l a, V4l b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z && a.W == b.W;
        public static bool operator !=(V4l a, V4l b) => !(a == b);
        public bool Equals(V4l o) => X.Equals(o.X) && Y.Equals(o.Y) && Z.Equals(o.Z) && W.Equals(o.W);
        public override bool Equals(object o) => o is V4l v && Equals(v);
        public override int GetHashCode() { int h = 17; h = h * 31 + X.GetHashCode(); h = h * 31 + Y.GetHashCode(); h = h * 31 + Z.GetHashCode(); h = h * 31 + W.GetHashCode(); return h; }
        public override string ToString() => "[" + X.ToString(CultureInfo.InvariantCulture) + ", " + Y.ToString(CultureInfo.InvariantCulture) + ", " + Z.ToString(CultureInfo.InvariantCulture) + ", " + W.ToString(CultureInfo.InvariantCulture) + "]";
        public double LengthSquared => (double)X * X + (double)Y * Y + (double)Z * Z + (double)W * W;
        public double Length => Math.Sqrt(LengthSquared);
        public V4l Abs => new V4l(Math.Abs(X), Math.Abs(Y), Math.Abs(Z), Math.Abs(W));
        public int MinorDim { get { int d = 0; for (int i = 1; i < 4; i++) if (this[i] < this[d]) d = i; return d; } }
        public int MajorDim { get { int d = 0; for (int i = 1; i < 4; i++) if (this[i] > this[d]) d = i; return d; } }
        public long MinElement => this[MinorDim];
        public long MaxElement => this[MajorDim];
        public static V4l Min(V4l a, V4l b) => new V4l(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y), Math.Min(a.Z, b.Z), Math.Min(a.W, b.W));
        public static V4l Max(V4l a, V4l b) => new V4l(Math.Max(a.X, b.X), Math.Max(a.Y, b.Y), Math.Max(a.Z, b.Z), Math.Max(a.W, b.W));
        public static long Dot(V4l a, V4l b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z + a.W * b.W;
        public static double Distance(V4l a, V4l b) => (a - b).Length;
        public bool AllSmaller(V4l b) => X < b.X && Y < b.Y && Z < b.Z && W < b.W;
        public bool AllSmaller(long b) => X < b && Y < b && Z < b && W < b;
        public bool AllGreater(V4l b) => X > b.X && Y > b.Y && Z > b.Z && W > b.W;
        public bool AllGreater(long b) => X > b && Y > b && Z > b && W > b;
        public bool AllSmallerOrEqual(V4l b) => X <= b.X && Y <= b.Y && Z <= b.Z && W <= b.W;
        public bool AllSmallerOrEqual(long b) => X <= b && Y <= b && Z <= b && W <= b;
        public bool AllGreaterOrEqual(V4l b) => X >= b.X && Y >= b.Y && Z >= b.Z && W >= b.W;
        public bool AllGreaterOrEqual(long b) => X >= b && Y >= b && Z >= b && W >= b;
        public bool AnySmaller(V4l b) => X < b.X || Y < b.Y || Z < b.Z || W < b.W;
        public bool AnySmaller(long b) => X < b || Y < b || Z < b || W < b;
        public bool AnyGreater(V4l b) => X > b.X || Y > b.Y || Z > b.Z || W > b.W;
        public bool AnyGreater(long b) => X > b || Y > b || Z > b || W > b;
        public V4i ToV4i() => new V4i(this);
        public V4l ToV4l() => this;
        public V4f ToV4f() => new V4f(this);
        public V4d ToV4d() => new V4d(this);
        public long[] ToArray() => new long[] { X, Y, Z, W };
    }

    [Serializable]
    public partial struct V4f : IEquatable<V4f>
    {
        public float X, Y, Z, W;
        public V4f(float x, float y, float z, float w) { X = x; Y = y; Z = z; W = w; }
        public V4f(float v) { X = v; Y = v; Z = v; W = v; }
        public V4f(V4i v) { X = (float)v.X; Y = (float)v.Y; Z = (float)v.Z; W = (float)v.W; }
        public V4f(V4l v) { X = (float)v.X; Y = (float)v.Y; Z = (float)v.Z; W = (float)v.W; }
        public V4f(V4d v) { X = (float)v.X; Y = (float)v.Y; Z = (float)v.Z; W = (float)v.W; }
        public V4f(V3f xyz, float w) { X = xyz.X; Y = xyz.Y; Z = xyz.Z; W = w; }
        public V4f(V2f xy, float z, float w) { X = xy.X; Y = xy.Y; Z = z; W = w; }
        public V4f(float[] a) { X = a[0]; Y = a[1]; Z = a[2]; W = a[3]; }
        public float this[int i]
        {
            get { switch (i) { case 0: return X; case 1: return Y; case 2: return Z; case 3: return W; default: throw new IndexOutOfRangeException(); } }
            set { switch (i) { case 0: X = value; break; case 1: Y = value; break; case 2: Z = value; break; case 3: W = value; break; default: throw new IndexOutOfRangeException(); } }
        }
        public static readonly V4f OOOO = new V4f(0, 0, 0, 0);
        public static readonly V4f OOOI = new V4f(0, 0, 0, 1);
        public static readonly V4f OOIO = new V4f(0, 0, 1, 0);
        public static readonly V4f OOII = new V4f(0, 0, 1, 1);
        public static readonly V4f OIOO = new V4f(0, 1, 0, 0);
        public static readonly V4f OIOI = new V4f(0, 1, 0, 1);
        public static readonly V4f OIIO = new V4f(0, 1, 1, 0);
        public static readonly V4f OIII = new V4f(0, 1, 1, 1);
        public static readonly V4f IOOO = new V4f(1, 0, 0, 0);
        public static readonly V4f IOOI = new V4f(1, 0, 0, 1);
        public static readonly V4f IOIO = new V4f(1, 0, 1, 0);
        public static readonly V4f IOII = new V4f(1, 0, 1, 1);
        public static readonly V4f IIOO = new V4f(1, 1, 0, 0);
        public static readonly V4f IIOI = new V4f(1, 1, 0, 1);
        public static readonly V4f IIIO = new V4f(1, 1, 1, 0);
        public static readonly V4f IIII = new V4f(1, 1, 1, 1);
        public static readonly V4f Zero = new V4f(0);
        public static readonly V4f One = new V4f(1);
        public static readonly V4f XAxis = new V4f(1, 0, 0, 0);
        public static readonly V4f YAxis = new V4f(0, 1, 0, 0);
        public static readonly V4f ZAxis = new V4f(0, 0, 1, 0);
        public static readonly V4f WAxis = new V4f(0, 0, 0, 1);
        public static V4f MaxValue => new V4f(float.MaxValue);
        public static V4f MinValue => new V4f(float.MinValue);
        public V2f XY { get => new V2f(X, Y); set { X = value.X; Y = value.Y; } }
        public V2f YZ { get => new V2f(Y, Z); set { Y = value.X; Z = value.Y; } }
        public V2f XZ { get => new V2f(X, Z); set { X = value.X; Z = value.Y; } }
        public V3f XYZ { get => new V3f(X, Y, Z); set { X = value.X; Y = value.Y; Z = value.Z; } }
        public static V4f operator +(V4f a, V4f b) => new V4f(a.X + b.X, a.Y + b.Y, a.Z + b.Z, a.W + b.W);
        public static V4f operator +(V4f a, float b) => new V4f(a.X + b, a.Y + b, a.Z + b, a.W + b);
        public static V4f operator +(float a, V4f b) => new V4f(a + b.X, a + b.Y, a + b.Z, a + b.W);
        public static V4f operator -(V4f a, V4f b) => new V4f(a.X - b.X, a.Y - b.Y, a.Z - b.Z, a.W - b.W);
        public static V4f operator -(V4f a, float b) => new V4f(a.X - b, a.Y - b, a.Z - b, a.W - b);
        public static V4f operator -(float a, V4f b) => new V4f(a - b.X, a - b.Y, a - b.Z, a - b.W);
        public static V4f operator *(V4f a, V4f b) => new V4f(a.X * b.X, a.Y * b.Y, a.Z * b.Z, a.W * b.W);
        public static V4f operator *(V4f a, float b) => new V4f(a.X * b, a.Y * b, a.Z * b, a.W * b);
        public static V4f operator *(float a, V4f b) => new V4f(a * b.X, a * b.Y, a * b.Z, a * b.W);
        public static V4f operator /(V4f a, V4f b) => new V4f(a.X / b.X, a.Y / b.Y, a.Z / b.Z, a.W / b.W);
        public static V4f operator /(V4f a, float b) => new V4f(a.X / b, a.Y / b, a.Z / b, a.W / b);
        public static V4f operator /(float a, V4f b) => new V4f(a / b.X, a / b.Y, a / b.Z, a / b.W);
        public static V4f operator %(V4f a, V4f b) => new V4f(a.X % b.X, a.Y % b.Y, a.Z % b.Z, a.W % b.W);
        public static V4f operator %(V4f a, float b) => new V4f(a.X % b, a.Y % b, a.Z % b, a.W % b);
        public static V4f operator %(float a, V4f b) => new V4f(a % b.X, a % b.Y, a % b.Z, a % b.W);
        public static V4f operator -(V4f a) => new V4f(-a.X, -a.Y, -a.Z, -a.W);
        public static bool operator ==(V4f a, V4f b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z && a.W == b.W;
        public static bool operator !=(V4f a, V4f b) => !(a == b);
        public bool Equals(V4f o) => X.Equals(o.X) && Y.Equals(o.Y) && Z.Equals(o.Z) && W.Equals(o.W);
        public override bool Equals(object o) => o is V4f v && Equals(v);
        public override int GetHashCode() { int h = 17; h = h * 31 + X.GetHashCode(); h = h * 31 + Y.GetHashCode(); h = h * 31 + Z.GetHashCode(); h = h * 31 + W.GetHashCode(); return h; }
        public override string ToString() => "[" + X.ToString(CultureInfo.InvariantCulture) + ", " + Y.ToString(CultureInfo.InvariantCulture) + ", " + Z.ToString(CultureInfo.InvariantCulture) + ", " + W.ToString(CultureInfo.InvariantCulture) + "]";
        public double LengthSquared => (double)X * X + (double)Y * Y + (double)Z * Z + (double)W * W;
        public double Length => Math.Sqrt(LengthSquared);
        public V4f Normalized => this / (float)Length;
        public bool AnyNaN => float.IsNaN(X) || float.IsNaN(Y) || float.IsNaN(Z) || float.IsNaN(W);
        public V4f Abs => new V4f(Math.Abs(X), Math.Abs(Y), Math.Abs(Z), Math.Abs(W));
        public int MinorDim { get { int d = 0; for (int i = 1; i < 4; i++) if (this[i] < this[d]) d = i; return d; } }
        public int MajorDim { get { int d = 0; for (int i = 1; i < 4; i++) if (this[i] > this[d]) d = i; return d; } }
        public float MinElement => this[MinorDim];
        public float MaxElement => this[MajorDim];
        public static V4f Min(V4f a, V4f b) => new V4f(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y), Math.Min(a.Z, b.Z), Math.Min(a.W, b.W));
        public static V4f Max(V4f a, V4f b) => new V4f(Math.Max(a.X, b.X), Math.Max(a.Y, b.Y), Math.Max(a.Z, b.Z), Math.Max(a.W, b.W));
        public static float Dot(V4f a, V4f b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z + a.W * b.W;
        public static double Distance(V4f a, V4f b) => (a - b).Length;
        public static V4f Round(V4f v) => new V4f((float)Math.Round(v.X), (float)Math.Round(v.Y), (float)Math.Round(v.Z), (float)Math.Round(v.W));
        public static V4f Lerp(float t, V4f a, V4f b) => a + (b - a) * t;
        public bool AllSmaller(V4f b) => X < b.X && Y < b.Y && Z < b.Z && W < b.W;
        public bool AllSmaller(float b) => X < b && Y < b && Z < b && W < b;
        public bool AllGreater(V4f b) => X > b.X && Y > b.Y && Z > b.Z && W > b.W;
        public bool AllGreater(float b) => X > b && Y > b && Z > b && W > b;
        public bool AllSmallerOrEqual(V4f b) => X <= b.X && Y <= b.Y && Z <= b.Z && W <= b.W;
        public bool AllSmallerOrEqual(float b) => X <= b && Y <= b && Z <= b && W <= b;
        public bool AllGreaterOrEqual(V4f b) => X >= b.X && Y >= b.Y && Z >= b.Z && W >= b.W;
        public bool AllGreaterOrEqual(float b) => X >= b && Y >= b && Z >= b && W >= b;
        public bool AnySmaller(V4f b) => X < b.X || Y < b.Y || Z < b.Z || W < b.W;
        public bool AnySmaller(float b) => X < b || Y < b || Z < b || W < b;
        public bool AnyGreater(V4f b) => X > b.X || Y > b.Y || Z > b.Z || W > b.W;
        public bool AnyGreater(float b) => X > b || Y > b || Z > b || W > b;
        public V4i ToV4i() => new V4i(this);
        public V4l ToV4l() => new V4l(this);
        public V4f ToV4f() => this;
        public V4d ToV4d() => new V4d(this);
        public float[] ToArray() => new float[] { X, Y, Z, W };
    }

    [Serializable]
    public partial struct V4d : IEquatable<V4d>
    {
        public double X, Y, Z, W;
        public V4d(double x, double y, double z, double w) { X = x; Y = y; Z = z; W = w; }
        public V4d(double v) { X = v; Y = v; Z = v; W = v; }
        public V4d(V4i v) { X = (double)v.X; Y = (double)v.Y; Z = (double)v.Z; W = (double)v.W; }
        public V4d(V4l v) { X = (double)v.X; Y = (double)v.Y; Z = (double)v.Z; W = (double)v.W; }
        public V4d(V4f v) { X = (double)v.X; Y = (double)v.Y; Z = (double)v.Z; W = (double)v.W; }
        public V4d(V3d xyz, double w) { X = xyz.X; Y = xyz.Y; Z = xyz.Z; W = w; }
        public V4d(V2d xy, double z, double w) { X = xy.X; Y = xy.Y; Z = z; W = w; }
        public V4d(double[] a) { X = a[0]; Y = a[1]; Z = a[2]; W = a[3]; }
        public double this[int i]
        {
            get { switch (i) { case 0: return X; case 1: return Y; case 2: return Z; case 3: return W; default: throw new IndexOutOfRangeException(); } }
            set { switch (i) { case 0: X = value; break; case 1: Y = value; break; case 2: Z = value; break; case 3: W = value; break; default: throw new IndexOutOfRangeException(); } }
        }
        public static readonly V4d OOOO = new V4d(0, 0, 0, 0);
        public static readonly V4d OOOI = new V4d(0, 0, 0, 1);
        public static readonly V4d OOIO = new V4d(0, 0, 1, 0);
        public static readonly V4d OOII = new V4d(0, 0, 1, 1);
        public static readonly V4d OIOO = new V4d(0, 1, 0, 0);
        public static readonly V4d OIOI = new V4d(0, 1, 0, 1);
        public static readonly V4d OIIO = new V4d(0, 1, 1, 0);
        public static readonly V4d OIII = new V4d(0, 1, 1, 1);
        public static readonly V4d IOOO = new V4d(1, 0, 0, 0);
        public static readonly V4d IOOI = new V4d(1, 0, 0, 1);
        public static readonly V4d IOIO = new V4d(1, 0, 1, 0);
        public static readonly V4d IOII = new V4d(1, 0, 1, 1);
        public static readonly V4d IIOO = new V4d(1, 1, 0, 0);
        public static readonly V4d IIOI = new V4d(1, 1, 0, 1);
        public static readonly V4d IIIO = new V4d(1, 1, 1, 0);
        public static readonly V4d IIII = new V4d(1, 1, 1, 1);
        public static readonly V4d Zero = new V4d(0);
        public static readonly V4d One = new V4d(1);
        public static readonly V4d XAxis = new V4d(1, 0, 0, 0);
        public static readonly V4d YAxis = new V4d(0, 1, 0, 0);
        public static readonly V4d ZAxis = new V4d(0, 0, 1, 0);
        public static readonly V4d WAxis = new V4d(0, 0, 0, 1);
        public static V4d MaxValue => new V4d(double.MaxValue);
        public static V4d MinValue => new V4d(double.MinValue);
        public V2d XY { get => new V2d(X, Y); set { X = value.X; Y = value.Y; } }
        public V2d YZ { get => new V2d(Y, Z); set { Y = value.X; Z = value.Y; } }
        public V2d XZ { get => new V2d(X, Z); set { X = value.X; Z = value.Y; } }
        public V3d XYZ { get => new V3d(X, Y, Z); set { X = value.X; Y = value.Y; Z = value.Z; } }
        public static V4d operator +(V4d a, V4d b) => new V4d(a.X + b.X, a.Y + b.Y, a.Z + b.Z, a.W + b.W);
        public static V4d operator +(V4d a, double b) => new V4d(a.X + b, a.Y + b, a.Z + b, a.W + b);
        public static V4d operator +(double a, V4d b) => new V4d(a + b.X, a + b.Y, a + b.Z, a + b.W);
        public static V4d operator -(V4d a, V4d b) => new V4d(a.X - b.X, a.Y - b.Y, a.Z - b.Z, a.W - b.W);
        public static V4d operator -(V4d a, double b) => new V4d(a.X - b, a.Y - b, a.Z - b, a.W - b);
        public static V4d operator -(double a, V4d b) => new V4d(a - b.X, a - b.Y, a - b.Z, a - b.W);
        public static V4d operator *(V4d a, V4d b) => new V4d(a.X * b.X, a.Y * b.Y, a.Z * b.Z, a.W * b.W);
        public static V4d operator *(V4d a, double b) => new V4d(a.X * b, a.Y * b, a.Z * b, a.W * b);
        public static V4d operator *(double a, V4d b) => new V4d(a * b.X, a * b.Y, a * b.Z, a * b.W);
        public static V4d operator /(V4d a, V4d b) => new V4d(a.X / b.X, a.Y / b.Y, a.Z / b.Z, a.W / b.W);
        public static V4d operator /(V4d a, double b) => new V4d(a.X / b, a.Y / b, a.Z / b, a.W / b);
        public static V4d operator /(double a, V4d b) => new V4d(a / b.X, a / b.Y, a / b.Z, a / b.W);
        public static V4d operator %(V4d a, V4d b) => new V4d(a.X % b.X, a.Y % b.Y, a.Z % b.Z, a.W % b.W);
        public static V4d operator %(V4d a, double b) => new V4d(a.X % b, a.Y % b, a.Z % b, a.W % b);
        public static V4d operator %(double a, V4d b) => new V4d(a % b.X, a % b.Y, a % b.Z, a % b.W);
        public static V4d operator -(V4d a) => new V4d(-a.X, -a.Y, -a.Z, -a.W);
        public static bool operator ==(V4d a, V4d b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z && a.W == b.W;
        public static bool operator !=(V4d a, V4d b) => !(a == b);
        public bool Equals(V4d o) => X.Equals(o.X) && Y.Equals(o.Y) && Z.Equals(o.Z) && W.Equals(o.W);
        public override bool Equals(object o) => o is V4d v && Equals(v);
        public override int GetHashCode() { int h = 17; h = h * 31 + X.GetHashCode(); h = h * 31 + Y.GetHashCode(); h = h * 31 + Z.GetHashCode(); h = h * 31 + W.GetHashCode(); return h; }
        public override string ToString() => "[" + X.ToString(CultureInfo.InvariantCulture) + ", " + Y.ToString(CultureInfo.InvariantCulture) + ", " + Z.ToString(CultureInfo.InvariantCulture) + ", " + W.ToString(CultureInfo.InvariantCulture) + "]";
        public double LengthSquared => (double)X * X + (double)Y * Y + (double)Z * Z + (double)W * W;
        public double Length => Math.Sqrt(LengthSquared);
        public V4d Normalized => this / (double)Length;
        public bool AnyNaN => double.IsNaN(X) || double.IsNaN(Y) || double.IsNaN(Z) || double.IsNaN(W);
        public V4d Abs => new V4d(Math.Abs(X), Math.Abs(Y), Math.Abs(Z), Math.Abs(W));
        public int MinorDim { get { int d = 0; for (int i = 1; i < 4; i++) if (this[i] < this[d]) d = i; return d; } }
        public int MajorDim { get { int d = 0; for (int i = 1; i < 4; i++) if (this[i] > this[d]) d = i; return d; } }
        public double MinElement => this[MinorDim];
        public double MaxElement => this[MajorDim];
        public static V4d Min(V4d a, V4d b) => new V4d(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y), Math.Min(a.Z, b.Z), Math.Min(a.W, b.W));
        public static V4d Max(V4d a, V4d b) => new V4d(Math.Max(a.X, b.X), Math.Max(a.Y, b.Y), Math.Max(a.Z, b.Z), Math.Max(a.W, b.W));
        public static double Dot(V4d a, V4d b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z + a.W * b.W;
        public static double Distance(V4d a, V4d b) => (a - b).Length;
        public static V4d Round(V4d v) => new V4d((double)Math.Round(v.X), (double)Math.Round(v.Y), (double)Math.Round(v.Z), (double)Math.Round(v.W));
        public static V4d Lerp(double t, V4d a, V4d b) => a + (b - a) * t;
        public bool AllSmaller(V4d b) => X < b.X && Y < b.Y && Z < b.Z && W < b.W;
        public bool AllSmaller(double b) => X < b && Y < b && Z < b && W < b;
        public bool AllGreater(V4d b) => X > b.X && Y > b.Y && Z > b.Z && W > b.W;
        public bool AllGreater(double b) => X > b && Y > b && Z > b && W > b;
        public bool AllSmallerOrEqual(V4d b) => X <= b.X && Y <= b.Y && Z <= b.Z && W <= b.W;
        public bool AllSmallerOrEqual(double b) => X <= b && Y <= b && Z <= b && W <= b;
        public bool AllGreaterOrEqual(V4d b) => X >= b.X && Y >= b.Y && Z >= b.Z && W >= b.W;
        public bool AllGreaterOrEqual(double b) => X >= b && Y >= b && Z >= b && W >= b;
        public bool AnySmaller(V4d b) => X < b.X || Y < b.Y || Z < b.Z || W < b.W;
        public bool AnySmaller(double b) => X < b || Y < b || Z < b || W < b;
        public bool AnyGreater(V4d b) => X > b.X || Y > b.Y || Z > b.Z || W > b.W;
        public bool AnyGreater(double b) => X > b || Y > b || Z > b || W > b;
        public V4i ToV4i() => new V4i(this);
        public V4l ToV4l() => new V4l(this);
        public V4f ToV4f() => new V4f(this);
        public V4d ToV4d() => this;
        public double[] ToArray() => new double[] { X, Y, Z, W };
    }

    public static partial class Vec
    {
        public static bool AllSmaller(V2i a, V2i b) => a.AllSmaller(b);
        public static bool AllSmaller(V2i a, int b) => a.AllSmaller(b);
        public static bool AllGreater(V2i a, V2i b) => a.AllGreater(b);
        public static bool AllGreater(V2i a, int b) => a.AllGreater(b);
        public static bool AllSmallerOrEqual(V2i a, V2i b) => a.AllSmallerOrEqual(b);
        public static bool AllSmallerOrEqual(V2i a, int b) => a.AllSmallerOrEqual(b);
        public static bool AllGreaterOrEqual(V2i a, V2i b) => a.AllGreaterOrEqual(b);
        public static bool AllGreaterOrEqual(V2i a, int b) => a.AllGreaterOrEqual(b);
        public static bool AnySmaller(V2i a, V2i b) => a.AnySmaller(b);
        public static bool AnySmaller(V2i a, int b) => a.AnySmaller(b);
        public static bool AnyGreater(V2i a, V2i b) => a.AnyGreater(b);
        public static bool AnyGreater(V2i a, int b) => a.AnyGreater(b);
        public static int Dot(V2i a, V2i b) => V2i.Dot(a, b);
        public static double Distance(V2i a, V2i b) => V2i.Distance(a, b);
        public static double Length(V2i a) => a.Length;
        public static bool AllSmaller(V2l a, V2l b) => a.AllSmaller(b);
        public static bool AllSmaller(V2l a, long b) => a.AllSmaller(b);
        public static bool AllGreater(V2l a, V2l b) => a.AllGreater(b);
        public static bool AllGreater(V2l a, long b) => a.AllGreater(b);
        public static bool AllSmallerOrEqual(V2l a, V2l b) => a.AllSmallerOrEqual(b);
        public static bool AllSmallerOrEqual(V2l a, long b) => a.AllSmallerOrEqual(b);
        public static bool AllGreaterOrEqual(V2l a, V2l b) => a.AllGreaterOrEqual(b);
        public static bool AllGreaterOrEqual(V2l a, long b) => a.AllGreaterOrEqual(b);
        public static bool AnySmaller(V2l a, V2l b) => a.AnySmaller(b);
        public static bool AnySmaller(V2l a, long b) => a.AnySmaller(b);
        public static bool AnyGreater(V2l a, V2l b) => a.AnyGreater(b);
        public static bool AnyGreater(V2l a, long b) => a.AnyGreater(b);
        public static long Dot(V2l a, V2l b) => V2l.Dot(a, b);
        public static double Distance(V2l a, V2l b) => V2l.Distance(a, b);
        public static double Length(V2l a) => a.Length;
        public static bool AllSmaller(V2f a, V2f b) => a.AllSmaller(b);
        public static bool AllSmaller(V2f a, float b) => a.AllSmaller(b);
        public static bool AllGreater(V2f a, V2f b) => a.AllGreater(b);
        public static bool AllGreater(V2f a, float b) => a.AllGreater(b);
        public static bool AllSmallerOrEqual(V2f a, V2f b) => a.AllSmallerOrEqual(b);
        public static bool AllSmallerOrEqual(V2f a, float b) => a.AllSmallerOrEqual(b);
        public static bool AllGreaterOrEqual(V2f a, V2f b) => a.AllGreaterOrEqual(b);
        public static bool AllGreaterOrEqual(V2f a, float b) => a.AllGreaterOrEqual(b);
        public static bool AnySmaller(V2f a, V2f b) => a.AnySmaller(b);
        public static bool AnySmaller(V2f a, float b) => a.AnySmaller(b);
        public static bool AnyGreater(V2f a, V2f b) => a.AnyGreater(b);
        public static bool AnyGreater(V2f a, float b) => a.AnyGreater(b);
        public static float Dot(V2f a, V2f b) => V2f.Dot(a, b);
        public static double Distance(V2f a, V2f b) => V2f.Distance(a, b);
        public static double Length(V2f a) => a.Length;
        public static V2f Normalized(V2f a) => a.Normalized;
        public static double AngleBetween(V2f a, V2f b) => Math.Acos(Math.Max(-1.0, Math.Min(1.0, V2f.Dot(a, b) / (a.Length * b.Length))));
        public static bool AllSmaller(V2d a, V2d b) => a.AllSmaller(b);
        public static bool AllSmaller(V2d a, double b) => a.AllSmaller(b);
        public static bool AllGreater(V2d a, V2d b) => a.AllGreater(b);
        public static bool AllGreater(V2d a, double b) => a.AllGreater(b);
        public static bool AllSmallerOrEqual(V2d a, V2d b) => a.AllSmallerOrEqual(b);
        public static bool AllSmallerOrEqual(V2d a, double b) => a.AllSmallerOrEqual(b);
        public static bool AllGreaterOrEqual(V2d a, V2d b) => a.AllGreaterOrEqual(b);
        public static bool AllGreaterOrEqual(V2d a, double b) => a.AllGreaterOrEqual(b);
        public static bool AnySmaller(V2d a, V2d b) => a.AnySmaller(b);
        public static bool AnySmaller(V2d a, double b) => a.AnySmaller(b);
        public static bool AnyGreater(V2d a, V2d b) => a.AnyGreater(b);
        public static bool AnyGreater(V2d a, double b) => a.AnyGreater(b);
        public static double Dot(V2d a, V2d b) => V2d.Dot(a, b);
        public static double Distance(V2d a, V2d b) => V2d.Distance(a, b);
        public static double Length(V2d a) => a.Length;
        public static V2d Normalized(V2d a) => a.Normalized;
        public static double AngleBetween(V2d a, V2d b) => Math.Acos(Math.Max(-1.0, Math.Min(1.0, V2d.Dot(a, b) / (a.Length * b.Length))));
        public static bool AllSmaller(V3i a, V3i b) => a.AllSmaller(b);
        public static bool AllSmaller(V3i a, int b) => a.AllSmaller(b);
        public static bool AllGreater(V3i a, V3i b) => a.AllGreater(b);
        public static bool AllGreater(V3i a, int b) => a.AllGreater(b);
        public static bool AllSmallerOrEqual(V3i a, V3i b) => a.AllSmallerOrEqual(b);
        public static bool AllSmallerOrEqual(V3i a, int b) => a.AllSmallerOrEqual(b);
        public static bool AllGreaterOrEqual(V3i a, V3i b) => a.AllGreaterOrEqual(b);
        public static bool AllGreaterOrEqual(V3i a, int b) => a.AllGreaterOrEqual(b);
        public static bool AnySmaller(V3i a, V3i b) => a.AnySmaller(b);
        public static bool AnySmaller(V3i a, int b) => a.AnySmaller(b);
        public static bool AnyGreater(V3i a, V3i b) => a.AnyGreater(b);
        public static bool AnyGreater(V3i a, int b) => a.AnyGreater(b);
        public static int Dot(V3i a, V3i b) => V3i.Dot(a, b);
        public static double Distance(V3i a, V3i b) => V3i.Distance(a, b);
        public static double Length(V3i a) => a.Length;
        public static V3i Cross(V3i a, V3i b) => V3i.Cross(a, b);
        public static bool AllSmaller(V3l a, V3l b) => a.AllSmaller(b);
        public static bool AllSmaller(V3l a, long b) => a.AllSmaller(b);
        public static bool AllGreater(V3l a, V3l b) => a.AllGreater(b);
        public static bool AllGreater(V3l a, long b) => a.AllGreater(b);
        public static bool AllSmallerOrEqual(V3l a, V3l b) => a.AllSmallerOrEqual(b);
        public static bool AllSmallerOrEqual(V3l a, long b) => a.AllSmallerOrEqual(b);
        public static bool AllGreaterOrEqual(V3l a, V3l b) => a.AllGreaterOrEqual(b);
        public static bool AllGreaterOrEqual(V3l a, long b) => a.AllGreaterOrEqual(b);
        public static bool AnySmaller(V3l a, V3l b) => a.AnySmaller(b);
        public static bool AnySmaller(V3l a, long b) => a.AnySmaller(b);
        public static bool AnyGreater(V3l a, V3l b) => a.AnyGreater(b);
        public static bool AnyGreater(V3l a, long b) => a.AnyGreater(b);
        public static long Dot(V3l a, V3l b) => V3l.Dot(a, b);
        public static double Distance(V3l a, V3l b) => V3l.Distance(a, b);
        public static double Length(V3l a) => a.Length;
        public static V3l Cross(V3l a, V3l b) => V3l.Cross(a, b);
        public static bool AllSmaller(V3f a, V3f b) => a.AllSmaller(b);
        public static bool AllSmaller(V3f a, float b) => a.AllSmaller(b);
        public static bool AllGreater(V3f a, V3f b) => a.AllGreater(b);
        public static bool AllGreater(V3f a, float b) => a.AllGreater(b);
        public static bool AllSmallerOrEqual(V3f a, V3f b) => a.AllSmallerOrEqual(b);
        public static bool AllSmallerOrEqual(V3f a, float b) => a.AllSmallerOrEqual(b);
        public static bool AllGreaterOrEqual(V3f a, V3f b) => a.AllGreaterOrEqual(b);
        public static bool AllGreaterOrEqual(V3f a, float b) => a.AllGreaterOrEqual(b);
        public static bool AnySmaller(V3f a, V3f b) => a.AnySmaller(b);
        public static bool AnySmaller(V3f a, float b) => a.AnySmaller(b);
        public static bool AnyGreater(V3f a, V3f b) => a.AnyGreater(b);
        public static bool AnyGreater(V3f a, float b) => a.AnyGreater(b);
        public static float Dot(V3f a, V3f b) => V3f.Dot(a, b);
        public static double Distance(V3f a, V3f b) => V3f.Distance(a, b);
        public static double Length(V3f a) => a.Length;
        public static V3f Normalized(V3f a) => a.Normalized;
        public static double AngleBetween(V3f a, V3f b) => Math.Acos(Math.Max(-1.0, Math.Min(1.0, V3f.Dot(a, b) / (a.Length * b.Length))));
        public static V3f Cross(V3f a, V3f b) => V3f.Cross(a, b);
        public static bool AllSmaller(V3d a, V3d b) => a.AllSmaller(b);
        public static bool AllSmaller(V3d a, double b) => a.AllSmaller(b);
        public static bool AllGreater(V3d a, V3d b) => a.AllGreater(b);
        public static bool AllGreater(V3d a, double b) => a.AllGreater(b);
        public static bool AllSmallerOrEqual(V3d a, V3d b) => a.AllSmallerOrEqual(b);
        public static bool AllSmallerOrEqual(V3d a, double b) => a.AllSmallerOrEqual(b);
        public static bool AllGreaterOrEqual(V3d a, V3d b) => a.AllGreaterOrEqual(b);
        public static bool AllGreaterOrEqual(V3d a, double b) => a.AllGreaterOrEqual(b);
        public static bool AnySmaller(V3d a, V3d b) => a.AnySmaller(b);
        public static bool AnySmaller(V3d a, double b) => a.AnySmaller(b);
        public static bool AnyGreater(V3d a, V3d b) => a.AnyGreater(b);
        public static bool AnyGreater(V3d a, double b) => a.AnyGreater(b);
        public static double Dot(V3d a, V3d b) => V3d.Dot(a, b);
        public static double Distance(V3d a, V3d b) => V3d.Distance(a, b);
        public static double Length(V3d a) => a.Length;
        public static V3d Normalized(V3d a) => a.Normalized;
        public static double AngleBetween(V3d a, V3d b) => Math.Acos(Math.Max(-1.0, Math.Min(1.0, V3d.Dot(a, b) / (a.Length * b.Length))));
        public static V3d Cross(V3d a, V3d b) => V3d.Cross(a, b);
        public static bool AllSmaller(V4i a, V4i b) => a.AllSmaller(b);
        public static bool AllSmaller(V4i a, int b) => a.AllSmaller(b);
        public static bool AllGreater(V4i a, V4i b) => a.AllGreater(b);
        public static bool AllGreater(V4i a, int b) => a.AllGreater(b);
        public static bool AllSmallerOrEqual(V4i a, V4i b) => a.AllSmallerOrEqual(b);
        public static bool AllSmallerOrEqual(V4i a, int b) => a.AllSmallerOrEqual(b);
        public static bool AllGreaterOrEqual(V4i a, V4i b) => a.AllGreaterOrEqual(b);
        public static bool AllGreaterOrEqual(V4i a, int b) => a.AllGreaterOrEqual(b);
        public static bool AnySmaller(V4i a, V4i b) => a.AnySmaller(b);
        public static bool AnySmaller(V4i a, int b) => a.AnySmaller(b);
        public static bool AnyGreater(V4i a, V4i b) => a.AnyGreater(b);
        public static bool AnyGreater(V4i a, int b) => a.AnyGreater(b);
        public static int Dot(V4i a, V4i b) => V4i.Dot(a, b);
        public static double Distance(V4i a, V4i b) => V4i.Distance(a, b);
        public static double Length(V4i a) => a.Length;
        public static bool AllSmaller(V4l a, V4l b) => a.AllSmaller(b);
        public static bool AllSmaller(V4l a, long b) => a.AllSmaller(b);
        public static bool AllGreater(V4l a, V4l b) => a.AllGreater(b);
        public static bool AllGreater(V4l a, long b) => a.AllGreater(b);
        public static bool AllSmallerOrEqual(V4l a, V4l b) => a.AllSmallerOrEqual(b);
        public static bool AllSmallerOrEqual(V4l a, long b) => a.AllSmallerOrEqual(b);
        public static bool AllGreaterOrEqual(V4l a, V4l b) => a.AllGreaterOrEqual(b);
        public static bool AllGreaterOrEqual(V4l a, long b) => a.AllGreaterOrEqual(b);
        public static bool AnySmaller(V4l a, V4l b) => a.AnySmaller(b);
        public static bool AnySmaller(V4l a, long b) => a.AnySmaller(b);
        public static bool AnyGreater(V4l a, V4l b) => a.AnyGreater(b);
        public static bool AnyGreater(V4l a, long b) => a.AnyGreater(b);
        public static long Dot(V4l a, V4l b) => V4l.Dot(a, b);
        public static double Distance(V4l a, V4l b) => V4l.Distance(a, b);
        public static double Length(V4l a) => a.Length;
        public static bool AllSmaller(V4f a, V4f b) => a.AllSmaller(b);
        public static bool AllSmaller(V4f a, float b) => a.AllSmaller(b);
        public static bool AllGreater(V4f a, V4f b) => a.AllGreater(b);
        public static bool AllGreater(V4f a, float b) => a.AllGreater(b);
        public static bool AllSmallerOrEqual(V4f a, V4f b) => a.AllSmallerOrEqual(b);
        public static bool AllSmallerOrEqual(V4f a, float b) => a.AllSmallerOrEqual(b);
        public static bool AllGreaterOrEqual(V4f a, V4f b) => a.AllGreaterOrEqual(b);
        public static bool AllGreaterOrEqual(V4f a, float b) => a.AllGreaterOrEqual(b);
        public static bool AnySmaller(V4f a, V4f b) => a.AnySmaller(b);
        public static bool AnySmaller(V4f a, float b) => a.AnySmaller(b);
        public static bool AnyGreater(V4f a, V4f b) => a.AnyGreater(b);
        public static bool AnyGreater(V4f a, float b) => a.AnyGreater(b);
        public static float Dot(V4f a, V4f b) => V4f.Dot(a, b);
        public static double Distance(V4f a, V4f b) => V4f.Distance(a, b);
        public static double Length(V4f a) => a.Length;
        public static V4f Normalized(V4f a) => a.Normalized;
        public static double AngleBetween(V4f a, V4f b) => Math.Acos(Math.Max(-1.0, Math.Min(1.0, V4f.Dot(a, b) / (a.Length * b.Length))));
        public static bool AllSmaller(V4d a, V4d b) => a.AllSmaller(b);
        public static bool AllSmaller(V4d a, double b) => a.AllSmaller(b);
        public static bool AllGreater(V4d a, V4d b) => a.AllGreater(b);
        public static bool AllGreater(V4d a, double b) => a.AllGreater(b);
        public static bool AllSmallerOrEqual(V4d a, V4d b) => a.AllSmallerOrEqual(b);
        public static bool AllSmallerOrEqual(V4d a, double b) => a.AllSmallerOrEqual(b);
        public static bool AllGreaterOrEqual(V4d a, V4d b) => a.AllGreaterOrEqual(b);
        public static bool AllGreaterOrEqual(V4d a, double b) => a.AllGreaterOrEqual(b);
        public static bool AnySmaller(V4d a, V4d b) => a.AnySmaller(b);
        public static bool AnySmaller(V4d a, double b) => a.AnySmaller(b);
        public static bool AnyGreater(V4d a, V4d b) => a.AnyGreater(b);
        public static bool AnyGreater(V4d a, double b) => a.AnyGreater(b);
        public static double Dot(V4d a, V4d b) => V4d.Dot(a, b);
        public static double Distance(V4d a, V4d b) => V4d.Distance(a, b);
        public static double Length(V4d a) => a.Length;
        public static V4d Normalized(V4d a) => a.Normalized;
        public static double AngleBetween(V4d a, V4d b) => Math.Acos(Math.Max(-1.0, Math.Min(1.0, V4d.Dot(a, b) / (a.Length * b.Length))));
    }

}
