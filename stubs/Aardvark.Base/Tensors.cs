// Replacement for Aardvark.Base's tensors: Volume/Tensor4/Vector/Matrix over managed arrays and NativeVolume/NativeTensor4/NativeVector over pinned or native memory (element access, sub-views, slices, copies, resampling blits).
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.FSharp.Core;

namespace Aardvark.Base
{
    /// <summary>Layout of a 3D tensor: element (x,y,z) sits at Origin + x*Delta.X + y*Delta.Y + z*Delta.Z.</summary>
    [Serializable]
    public partial struct VolumeInfo
    {
        public long Origin;
        public V3l Size, Delta;
        public VolumeInfo(long origin, V3l size, V3l delta) { Origin = origin; Size = size; Delta = delta; }
        public long SX => Size.X;
        public long SY => Size.Y;
        public long SZ => Size.Z;
        public long Index(long x, long y, long z) => Origin + x * Delta.X + y * Delta.Y + z * Delta.Z;
    }

    /// <summary>Layout of a 4D tensor: element (x,y,z,w) sits at Origin + dot((x,y,z,w), Delta).</summary>
    [Serializable]
    public partial struct Tensor4Info
    {
        public long Origin;
        public V4l Size, Delta;
        public Tensor4Info(long origin, V4l size, V4l delta) { Origin = origin; Size = size; Delta = delta; }
        public long Index(long x, long y, long z, long w) => Origin + x * Delta.X + y * Delta.Y + z * Delta.Z + w * Delta.W;
        public Tensor4Info SubInfo(V4l origin, V4l size) => new Tensor4Info(Index(origin.X, origin.Y, origin.Z, origin.W), size, Delta);

        /// <summary>Dense layout with W (channels) fastest, then X, Y, Z.</summary>
        public static Tensor4Info Interleaved(V4l size) => new Tensor4Info(0L, size, new V4l(size.W, size.W * size.X, size.W * size.X * size.Y, 1L));
    }

    [Serializable]
    public partial class Volume<T>
    {
        public T[] Data;
        public VolumeInfo Info;
        public Volume(T[] data, VolumeInfo info) { Data = data; Info = info; }
        public Volume(VolumeInfo info) : this(new T[info.Origin + info.SX * info.SY * info.SZ], info) { }
        public V3l Size => Info.Size;
        public T this[long x, long y, long z] { get => Data[Info.Index(x, y, z)]; set => Data[Info.Index(x, y, z)] = value; }
    }

    [Serializable]
    public partial class Tensor4<T>
    {
        public T[] Data;
        public Tensor4Info Info;
        public Tensor4(T[] data, Tensor4Info info) { Data = data; Info = info; }
        public Tensor4(V4l size) : this(new T[size.X * size.Y * size.Z * size.W], Tensor4Info.Interleaved(size)) { }
        public V4l Size => Info.Size;
        public Tensor4<T> SubTensor4(V4i origin, V4i size) => new Tensor4<T>(Data, Info.SubInfo(new V4l(origin), new V4l(size)));
        public T this[long x, long y, long z, long w] { get => Data[Info.Index(x, y, z, w)]; set => Data[Info.Index(x, y, z, w)] = value; }
    }

    [Serializable]
    public partial class Vector<T>
    {
        public T[] Data;
        public long Origin, Size, Delta;
        public Vector(T[] data) { Data = data; Origin = 0; Size = data.LongLength; Delta = 1; }
        public Vector(long size) : this(new T[size]) { }
    }

    /// <summary>2D view of an interleaved array whose elements are read and written as colours Tv (C4f, C4b, C3f, C3b).</summary>
    public partial class Matrix<Td, Tv>
    {
        public Td[] Data;
        public long Origin;
        public V2l Size, Delta;
        readonly long channels;
        public Matrix(Td[] data, long origin, V2l size, V2l delta, long channels) { Data = data; Origin = origin; Size = size; Delta = delta; this.channels = channels; }

        public Tv this[V2i c] { get => this[new V2l(c.X, c.Y)]; set => this[new V2l(c.X, c.Y)] = value; }
        public Tv this[V2l c]
        {
            get
            {
                var i = Origin + c.X * Delta.X + c.Y * Delta.Y;
                var v = new double[4] { 0, 0, 0, 1 };
                for (int k = 0; k < Math.Min(4, channels); k++) v[k] = ColorConv.ToUnit(Data[i + k]);
                if (channels == 1) v[1] = v[2] = v[0];
                return ColorConv.FromUnit<Tv>(v);
            }
            set
            {
                var i = Origin + c.X * Delta.X + c.Y * Delta.Y;
                var v = ColorConv.ColorToUnit(value);
                for (int k = 0; k < Math.Min(4, channels); k++) Data[i + k] = ColorConv.FromUnitScalar<Td>(v[k]);
            }
        }

        public Matrix<Td, Tv> SetByCoord(Func<V2l, Tv> f)
        {
            for (long y = 0; y < Size.Y; y++)
                for (long x = 0; x < Size.X; x++) { var c = new V2l(x, y); this[c] = f(c); }
            return this;
        }

        public Matrix<Td, Tv> SetByIndex(Func<long, Tv> f)
        {
            for (long y = 0; y < Size.Y; y++)
                for (long x = 0; x < Size.X; x++) this[new V2l(x, y)] = f(x + y * Size.X);
            return this;
        }
    }

    /// <summary>Colour and scalar conversions in unit range: bytes 0..255, ushorts 0..65535, floats as they are.</summary>
    internal static class ColorConv
    {
        public static double ToUnit<T>(T v)
        {
            switch (v)
            {
                case byte b: return b / 255.0;
                case ushort u: return u / 65535.0;
                case uint ui: return ui / 4294967295.0;
                case float f: return f;
                case double d: return d;
                default: return Convert.ToDouble(v);
            }
        }

        public static T FromUnitScalar<T>(double v)
        {
            object r;
            if (typeof(T) == typeof(byte)) r = (byte)Math.Round(Math.Max(0, Math.Min(1, v)) * 255.0);
            else if (typeof(T) == typeof(ushort)) r = (ushort)Math.Round(Math.Max(0, Math.Min(1, v)) * 65535.0);
            else if (typeof(T) == typeof(uint)) r = (uint)Math.Round(Math.Max(0, Math.Min(1, v)) * 4294967295.0);
            else if (typeof(T) == typeof(float)) r = (float)v;
            else r = Convert.ChangeType(v, typeof(T));
            return (T)r;
        }

        public static double[] ColorToUnit<Tv>(Tv c)
        {
            switch (c)
            {
                case C4f x: return new double[] { x.R, x.G, x.B, x.A };
                case C4b x: return new double[] { x.R / 255.0, x.G / 255.0, x.B / 255.0, x.A / 255.0 };
                case C3f x: return new double[] { x.R, x.G, x.B, 1 };
                case C3b x: return new double[] { x.R / 255.0, x.G / 255.0, x.B / 255.0, 1 };
                default: throw new NotSupportedException("colour type " + typeof(Tv));
            }
        }

        public static Tv FromUnit<Tv>(double[] v)
        {
            byte B(double d) => (byte)Math.Round(Math.Max(0, Math.Min(1, d)) * 255.0);
            object r;
            if (typeof(Tv) == typeof(C4f)) r = new C4f(v[0], v[1], v[2], v[3]);
            else if (typeof(Tv) == typeof(C4b)) r = new C4b(B(v[0]), B(v[1]), B(v[2]), B(v[3]));
            else if (typeof(Tv) == typeof(C3f)) r = new C3f(v[0], v[1], v[2]);
            else if (typeof(Tv) == typeof(C3b)) r = new C3b(B(v[0]), B(v[1]), B(v[2]));
            else throw new NotSupportedException("colour type " + typeof(Tv));
            return (Tv)r;
        }
    }

    /// <summary>Raw element access through a pointer for any unmanaged element type.</summary>
    internal static unsafe class NativeAccess
    {
        public static T Read<T>(nint baseAddress, long index) => Unsafe.Read<T>((byte*)baseAddress + index * Unsafe.SizeOf<T>());
        public static void Write<T>(nint baseAddress, long index, T value) => Unsafe.Write((byte*)baseAddress + index * Unsafe.SizeOf<T>(), value);

        public static R Pin<T, R>(T[] data, Func<nint, R> f)
        {
            var h = GCHandle.Alloc(data, GCHandleType.Pinned);
            try { return f(h.AddrOfPinnedObject()); }
            finally { h.Free(); }
        }

        /// <summary>Source coordinate of destination cell d when [min, max] of a source of size s is resampled to size n.</summary>
        public static void Sample(long d, long n, long s, double min, double max, out long i0, out long i1, out double t)
        {
            var c = (min + (d + 0.5) / n * (max - min)) * s - 0.5;
            if (c <= 0) { i0 = i1 = 0; t = 0; return; }
            if (c >= s - 1) { i0 = i1 = s - 1; t = 0; return; }
            i0 = (long)Math.Floor(c); i1 = i0 + 1; t = c - i0;
        }
    }

    public partial class NativeVector<T>
    {
        public nint Address;
        public long Origin, Size, Delta;
        public NativeVector(nint address, long origin, long size, long delta) { Address = address; Origin = origin; Size = size; Delta = delta; }
        public T this[long i] { get => NativeAccess.Read<T>(Address, Origin + i * Delta); set => NativeAccess.Write(Address, Origin + i * Delta, value); }

        public static R Using<R>(Vector<T> v, FSharpFunc<NativeVector<T>, R> f) =>
            NativeAccess.Pin(v.Data, p => f.Invoke(new NativeVector<T>(p, v.Origin, v.Size, v.Delta)));

        /// <summary>Resamples the part [srcMin, srcMax] (0..1) of this vector into dst, interpolating with lerp(t, a, b).</summary>
        public void BlitTo(NativeVector<T> dst, double srcMin, double srcMax, FSharpFunc<double, FSharpFunc<T, FSharpFunc<T, T>>> lerp)
        {
            for (long d = 0; d < dst.Size; d++)
            {
                NativeAccess.Sample(d, dst.Size, Size, srcMin, srcMax, out var i0, out var i1, out var t);
                dst[d] = FSharpFunc<double, T>.InvokeFast(lerp, t, this[i0], this[i1]);
            }
        }
    }

    public partial class NativeVolume<T>
    {
        public nint Address;
        public VolumeInfo Info;
        public NativeVolume(nint address, VolumeInfo info) { Address = address; Info = info; }
        public long SX => Info.SX;
        public long SY => Info.SY;
        public long SZ => Info.SZ;
        public V3l Size => Info.Size;
        public T this[long x, long y, long z] { get => NativeAccess.Read<T>(Address, Info.Index(x, y, z)); set => NativeAccess.Write(Address, Info.Index(x, y, z), value); }

        public static R Using<R>(Volume<T> v, FSharpFunc<NativeVolume<T>, R> f) =>
            NativeAccess.Pin(v.Data, p => f.Invoke(new NativeVolume<T>(p, v.Info)));

        public NativeVolume<T> SubVolume(V3i origin, V3i size) =>
            new NativeVolume<T>(Address, new VolumeInfo(Info.Index(origin.X, origin.Y, origin.Z), new V3l(size), Info.Delta));

        /// <summary>Copies element by element (whole rows at once where both sides are dense along X); sizes must match.</summary>
        public unsafe void CopyTo(NativeVolume<T> dst)
        {
            // This stub never compares the two sizes, while Aardvark.Base's CopyTo fails when the
            // source and destination sizes differ.
            var es = Unsafe.SizeOf<T>();
            var rows = Info.Delta.X == 1 && dst.Info.Delta.X == 1;
            for (long z = 0; z < SZ; z++)
                for (long y = 0; y < SY; y++)
                {
                    if (rows)
                    {
                        var bytes = SX * es;
                        Buffer.MemoryCopy((byte*)Address + Info.Index(0, y, z) * es, (byte*)dst.Address + dst.Info.Index(0, y, z) * es, bytes, bytes);
                    }
                    else
                        for (long x = 0; x < SX; x++) dst[x, y, z] = this[x, y, z];
                }
        }
    }

    public partial class NativeTensor4<T>
    {
        public nint Address;
        public Tensor4Info Info;
        public NativeTensor4(nint address, Tensor4Info info) { Address = address; Info = info; }
        public V4l Size => Info.Size;
        public long SX => Info.Size.X;
        public long SY => Info.Size.Y;
        public long SZ => Info.Size.Z;
        public long SW => Info.Size.W;
        public T this[long x, long y, long z, long w] { get => NativeAccess.Read<T>(Address, Info.Index(x, y, z, w)); set => NativeAccess.Write(Address, Info.Index(x, y, z, w), value); }

        public static R Using<R>(Tensor4<T> t, FSharpFunc<NativeTensor4<T>, R> f) =>
            NativeAccess.Pin(t.Data, p => f.Invoke(new NativeTensor4<T>(p, t.Info)));

        public NativeTensor4<T> SubTensor4(V4i origin, V4i size) => new NativeTensor4<T>(Address, Info.SubInfo(new V4l(origin), new V4l(size)));
        public NativeTensor4<T> SubTensor4(V4l origin, V4l size) => new NativeTensor4<T>(Address, Info.SubInfo(origin, size));

        /// <summary>
        /// The volume at one z (the F# slice t.[x0..x1, y0..y1, z, w0..w1]): its axes are x, y and w.
        /// A missing bound means the whole axis.
        /// </summary>
        public NativeVolume<T> GetSlice(FSharpOption<int> x0, FSharpOption<int> x1, FSharpOption<int> y0, FSharpOption<int> y1, FSharpOption<int> z, FSharpOption<int> w0, FSharpOption<int> w1)
        {
            long Lo(FSharpOption<int> o) => o == null ? 0 : o.Value;
            long Hi(FSharpOption<int> o, long s) => o == null ? s - 1 : o.Value;
            long xa = Lo(x0), ya = Lo(y0), wa = Lo(w0), zz = z == null ? 0 : z.Value;
            var size = new V3l(Hi(x1, SX) - xa + 1, Hi(y1, SY) - ya + 1, Hi(w1, SW) - wa + 1);
            return new NativeVolume<T>(Address, new VolumeInfo(Info.Index(xa, ya, zz, wa), size, new V3l(Info.Delta.X, Info.Delta.Y, Info.Delta.W)));
        }

        /// <summary>Copies element by element (contiguous runs at once); sizes must match.</summary>
        public unsafe void CopyTo(NativeTensor4<T> dst)
        {
            // This stub never compares the two sizes, while Aardvark.Base's CopyTo fails when the
            // source and destination sizes differ.
            var es = Unsafe.SizeOf<T>();
            var s = Info.Size;
            // Channels innermost and dense on both sides: copy X*W runs when X follows W densely.
            bool wDense = Info.Delta.W == 1 && dst.Info.Delta.W == 1;
            bool xwDense = wDense && Info.Delta.X == s.W && dst.Info.Delta.X == s.W;
            for (long z = 0; z < s.Z; z++)
                for (long y = 0; y < s.Y; y++)
                {
                    if (xwDense)
                    {
                        var bytes = s.X * s.W * es;
                        Buffer.MemoryCopy((byte*)Address + Info.Index(0, y, z, 0) * es, (byte*)dst.Address + dst.Info.Index(0, y, z, 0) * es, bytes, bytes);
                    }
                    else
                        for (long x = 0; x < s.X; x++)
                            for (long w = 0; w < s.W; w++) dst[x, y, z, w] = this[x, y, z, w];
                }
        }

        /// <summary>Sets every element from its normalised cell-centre coordinate.</summary>
        public void SetByCoord(FSharpFunc<V4d, T> f)
        {
            var s = Info.Size;
            for (long w = 0; w < s.W; w++)
                for (long z = 0; z < s.Z; z++)
                    for (long y = 0; y < s.Y; y++)
                        for (long x = 0; x < s.X; x++)
                            this[x, y, z, w] = f.Invoke(new V4d((x + 0.5) / s.X, (y + 0.5) / s.Y, (z + 0.5) / s.Z, (w + 0.5) / s.W));
        }

        /// <summary>
        /// Resamples the part [srcMin, srcMax] (normalised per axis) of this tensor into dst, multilinear
        /// with lerp(t, a, b) along each axis that falls between two cells.
        /// </summary>
        public void BlitTo(NativeTensor4<T> dst, V4d srcMin, V4d srcMax, FSharpFunc<double, FSharpFunc<T, FSharpFunc<T, T>>> lerp)
        {
            var s = Info.Size; var n = dst.Info.Size;
            var i0 = new long[4]; var i1 = new long[4]; var t = new double[4];
            var mins = new[] { srcMin.X, srcMin.Y, srcMin.Z, srcMin.W };
            var maxs = new[] { srcMax.X, srcMax.Y, srcMax.Z, srcMax.W };
            var ss = new[] { s.X, s.Y, s.Z, s.W };
            var ns = new[] { n.X, n.Y, n.Z, n.W };
            var idx = new long[4];
            T Tap(int axis)
            {
                if (axis < 0) return this[idx[0], idx[1], idx[2], idx[3]];
                idx[axis] = i0[axis];
                var a = Tap(axis - 1);
                if (t[axis] == 0.0) return a;
                idx[axis] = i1[axis];
                var b = Tap(axis - 1);
                return FSharpFunc<double, T>.InvokeFast(lerp, t[axis], a, b);
            }
            for (long w = 0; w < n.W; w++)
                for (long z = 0; z < n.Z; z++)
                    for (long y = 0; y < n.Y; y++)
                        for (long x = 0; x < n.X; x++)
                        {
                            var d = new[] { x, y, z, w };
                            for (int k = 0; k < 4; k++) NativeAccess.Sample(d[k], ns[k], ss[k], mins[k], maxs[k], out i0[k], out i1[k], out t[k]);
                            dst[x, y, z, w] = Tap(3);
                        }
        }
    }
}
