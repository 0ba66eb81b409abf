// Replacement for Aardvark.Base: the vector, matrix, box, colour and image members the level-of-detail renderer calls.
using System;

namespace Aardvark.Base
{
    public partial struct V4i
    {
        public V4i(int x, V3i yzw) { X = x; Y = yzw.X; Z = yzw.Y; W = yzw.Z; }
        public V3i YZW => new V3i(Y, Z, W);
    }

    public partial struct V3d
    {
        public V3d XOO => new V3d(X, 0, 0);
        public V3d OYO => new V3d(0, Y, 0);
        public V3d OOZ => new V3d(0, 0, Z);

        /// <summary>The point of the box nearest to this one (itself when inside).</summary>
        public V3d GetClosestPointOn(Box3d box) => V3d.Min(V3d.Max(this, box.Min), box.Max);
    }

    public partial struct M44d
    {
        public V4d C3 => new V4d(M03, M13, M23, M33);
    }

    public partial struct Box3d
    {
        /// <summary>The box around the eight transformed corners.</summary>
        public Box3d Transformed(Trafo3d trafo)
        {
            var result = Invalid;
            for (var i = 0; i < 8; i++)
                result.ExtendBy(trafo.TransformPos(new V3d((i & 1) == 0 ? Min.X : Max.X, (i & 2) == 0 ? Min.Y : Max.Y, (i & 4) == 0 ? Min.Z : Max.Z)));
            return result;
        }
    }

    public partial struct C4b
    {
        /// <summary>Channels given as values 0..255 (clamped, fraction dropped), as the three-channel constructor.</summary>
        public C4b(double r, double g, double b, double a) : this(ToByte(r), ToByte(g), ToByte(b), ToByte(a)) { }
    }

    public abstract partial class PixImage
    {
        /// <summary>The same pixels in element type T1, values kept in unit range.</summary>
        public PixImage<T1> ToPixImage<T1>()
        {
            var data = (Array)GetType().GetField("Data").GetValue(this);
            var r = new PixImage<T1>(Format, Size);
            for (var i = 0; i < data.Length; i++) r.Data[i] = ColorConv.FromUnitScalar<T1>(ColorConv.ToUnit(data.GetValue(i)));
            return r;
        }
    }
}
