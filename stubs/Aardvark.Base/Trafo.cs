// Replacement for Aardvark.Base's matrices and transformations (M33d, M44d, Trafo3d, Mat, Ray3d,
// Conversion): row-major matrices acting on column vectors, Trafo3d = forward matrix plus its inverse.
using System;
using System.Globalization;

namespace Aardvark.Base
{
    [Serializable]
    public partial struct M33d : IEquatable<M33d>
    {
        public double M00, M01, M02, M10, M11, M12, M20, M21, M22;

        public M33d(double m00, double m01, double m02, double m10, double m11, double m12, double m20, double m21, double m22)
        {
            M00 = m00; M01 = m01; M02 = m02; M10 = m10; M11 = m11; M12 = m12; M20 = m20; M21 = m21; M22 = m22;
        }

        public static readonly M33d Identity = new M33d(1, 0, 0, 0, 1, 0, 0, 0, 1);

        public M33d Transposed => new M33d(M00, M10, M20, M01, M11, M21, M02, M12, M22);

        public static V3d operator *(M33d m, V3d v) =>
            new V3d(m.M00 * v.X + m.M01 * v.Y + m.M02 * v.Z, m.M10 * v.X + m.M11 * v.Y + m.M12 * v.Z, m.M20 * v.X + m.M21 * v.Y + m.M22 * v.Z);

        public bool Equals(M33d o) => M00 == o.M00 && M01 == o.M01 && M02 == o.M02 && M10 == o.M10 && M11 == o.M11 && M12 == o.M12 && M20 == o.M20 && M21 == o.M21 && M22 == o.M22;
        public override bool Equals(object o) => o is M33d m && Equals(m);
        /// <summary>
        /// This stub's hash mixes only M00, M11, M22, M01 and M12, while Aardvark's combines every
        /// element. Equal matrices still get equal hashes, because Equals compares all nine
        /// elements.
        /// </summary>
        public override int GetHashCode() => M00.GetHashCode() ^ (M11.GetHashCode() * 31) ^ (M22.GetHashCode() * 961) ^ (M01.GetHashCode() * 7) ^ (M12.GetHashCode() * 13);
        public static bool operator ==(M33d a, M33d b) => a.Equals(b);
        public static bool operator !=(M33d a, M33d b) => !a.Equals(b);
    }

    [Serializable]
    public partial struct M44d : IEquatable<M44d>
    {
        public double M00, M01, M02, M03, M10, M11, M12, M13, M20, M21, M22, M23, M30, M31, M32, M33;

        public M44d(double m00, double m01, double m02, double m03,
                    double m10, double m11, double m12, double m13,
                    double m20, double m21, double m22, double m23,
                    double m30, double m31, double m32, double m33)
        {
            M00 = m00; M01 = m01; M02 = m02; M03 = m03;
            M10 = m10; M11 = m11; M12 = m12; M13 = m13;
            M20 = m20; M21 = m21; M22 = m22; M23 = m23;
            M30 = m30; M31 = m31; M32 = m32; M33 = m33;
        }

        public static readonly M44d Identity = new M44d(1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1);
        public static readonly M44d Zero = new M44d();

        public V4d R0 => new V4d(M00, M01, M02, M03);
        public V4d R1 => new V4d(M10, M11, M12, M13);
        public V4d R2 => new V4d(M20, M21, M22, M23);
        public V4d R3 => new V4d(M30, M31, M32, M33);

        public M44d Transposed => new M44d(M00, M10, M20, M30, M01, M11, M21, M31, M02, M12, M22, M32, M03, M13, M23, M33);

        public M33d UpperLeftM33() => new M33d(M00, M01, M02, M10, M11, M12, M20, M21, M22);

        public double Determinant
        {
            get
            {
                double s0 = M00 * M11 - M10 * M01, s1 = M00 * M12 - M10 * M02, s2 = M00 * M13 - M10 * M03;
                double s3 = M01 * M12 - M11 * M02, s4 = M01 * M13 - M11 * M03, s5 = M02 * M13 - M12 * M03;
                double c5 = M22 * M33 - M32 * M23, c4 = M21 * M33 - M31 * M23, c3 = M21 * M32 - M31 * M22;
                double c2 = M20 * M33 - M30 * M23, c1 = M20 * M32 - M30 * M22, c0 = M20 * M31 - M30 * M21;
                return s0 * c5 - s1 * c4 + s2 * c3 + s3 * c2 - s4 * c1 + s5 * c0;
            }
        }

        /// <summary>The inverse by cofactors; a singular matrix gives M44d.Zero.</summary>
        public M44d Inverse
        {
            get
            {
                double s0 = M00 * M11 - M10 * M01, s1 = M00 * M12 - M10 * M02, s2 = M00 * M13 - M10 * M03;
                double s3 = M01 * M12 - M11 * M02, s4 = M01 * M13 - M11 * M03, s5 = M02 * M13 - M12 * M03;
                double c5 = M22 * M33 - M32 * M23, c4 = M21 * M33 - M31 * M23, c3 = M21 * M32 - M31 * M22;
                double c2 = M20 * M33 - M30 * M23, c1 = M20 * M32 - M30 * M22, c0 = M20 * M31 - M30 * M21;
                double det = s0 * c5 - s1 * c4 + s2 * c3 + s3 * c2 - s4 * c1 + s5 * c0;
                if (det == 0.0) return Zero;
                double i = 1.0 / det;
                return new M44d(
                    (M11 * c5 - M12 * c4 + M13 * c3) * i, (-M01 * c5 + M02 * c4 - M03 * c3) * i, (M31 * s5 - M32 * s4 + M33 * s3) * i, (-M21 * s5 + M22 * s4 - M23 * s3) * i,
                    (-M10 * c5 + M12 * c2 - M13 * c1) * i, (M00 * c5 - M02 * c2 + M03 * c1) * i, (-M30 * s5 + M32 * s2 - M33 * s1) * i, (M20 * s5 - M22 * s2 + M23 * s1) * i,
                    (M10 * c4 - M11 * c2 + M13 * c0) * i, (-M00 * c4 + M01 * c2 - M03 * c0) * i, (M30 * s4 - M31 * s2 + M33 * s0) * i, (-M20 * s4 + M21 * s2 - M23 * s0) * i,
                    (-M10 * c3 + M11 * c1 - M12 * c0) * i, (M00 * c3 - M01 * c1 + M02 * c0) * i, (-M30 * s3 + M31 * s1 - M32 * s0) * i, (M20 * s3 - M21 * s1 + M22 * s0) * i);
            }
        }

        public static M44d Translation(V3d t) => new M44d(1, 0, 0, t.X, 0, 1, 0, t.Y, 0, 0, 1, t.Z, 0, 0, 0, 1);
        public static M44d Scale(V3d s) => new M44d(s.X, 0, 0, 0, 0, s.Y, 0, 0, 0, 0, s.Z, 0, 0, 0, 0, 1);

        /// <summary>Right-handed rotation by angle (radians) about the (normalized) axis.</summary>
        public static M44d Rotation(V3d axis, double angle)
        {
            var a = axis.Normalized;
            double c = Math.Cos(angle), s = Math.Sin(angle), t = 1.0 - c;
            return new M44d(
                t * a.X * a.X + c, t * a.X * a.Y - s * a.Z, t * a.X * a.Z + s * a.Y, 0,
                t * a.X * a.Y + s * a.Z, t * a.Y * a.Y + c, t * a.Y * a.Z - s * a.X, 0,
                t * a.X * a.Z - s * a.Y, t * a.Y * a.Z + s * a.X, t * a.Z * a.Z + c, 0,
                0, 0, 0, 1);
        }

        public static M44d operator *(M44d a, M44d b)
        {
            var r = new M44d();
            r.M00 = a.M00 * b.M00 + a.M01 * b.M10 + a.M02 * b.M20 + a.M03 * b.M30;
            r.M01 = a.M00 * b.M01 + a.M01 * b.M11 + a.M02 * b.M21 + a.M03 * b.M31;
            r.M02 = a.M00 * b.M02 + a.M01 * b.M12 + a.M02 * b.M22 + a.M03 * b.M32;
            r.M03 = a.M00 * b.M03 + a.M01 * b.M13 + a.M02 * b.M23 + a.M03 * b.M33;
            r.M10 = a.M10 * b.M00 + a.M11 * b.M10 + a.M12 * b.M20 + a.M13 * b.M30;
            r.M11 = a.M10 * b.M01 + a.M11 * b.M11 + a.M12 * b.M21 + a.M13 * b.M31;
            r.M12 = a.M10 * b.M02 + a.M11 * b.M12 + a.M12 * b.M22 + a.M13 * b.M32;
            r.M13 = a.M10 * b.M03 + a.M11 * b.M13 + a.M12 * b.M23 + a.M13 * b.M33;
            r.M20 = a.M20 * b.M00 + a.M21 * b.M10 + a.M22 * b.M20 + a.M23 * b.M30;
            r.M21 = a.M20 * b.M01 + a.M21 * b.M11 + a.M22 * b.M21 + a.M23 * b.M31;
            r.M22 = a.M20 * b.M02 + a.M21 * b.M12 + a.M22 * b.M22 + a.M23 * b.M32;
            r.M23 = a.M20 * b.M03 + a.M21 * b.M13 + a.M22 * b.M23 + a.M23 * b.M33;
            r.M30 = a.M30 * b.M00 + a.M31 * b.M10 + a.M32 * b.M20 + a.M33 * b.M30;
            r.M31 = a.M30 * b.M01 + a.M31 * b.M11 + a.M32 * b.M21 + a.M33 * b.M31;
            r.M32 = a.M30 * b.M02 + a.M31 * b.M12 + a.M32 * b.M22 + a.M33 * b.M32;
            r.M33 = a.M30 * b.M03 + a.M31 * b.M13 + a.M32 * b.M23 + a.M33 * b.M33;
            return r;
        }

        public static V4d operator *(M44d m, V4d v) => new V4d(
            m.M00 * v.X + m.M01 * v.Y + m.M02 * v.Z + m.M03 * v.W,
            m.M10 * v.X + m.M11 * v.Y + m.M12 * v.Z + m.M13 * v.W,
            m.M20 * v.X + m.M21 * v.Y + m.M22 * v.Z + m.M23 * v.W,
            m.M30 * v.X + m.M31 * v.Y + m.M32 * v.Z + m.M33 * v.W);

        public V3d TransformPos(V3d p) => Mat.TransformPos(this, p);
        public V3d TransformDir(V3d d) => Mat.TransformDir(this, d);
        public V3d TransformPosProj(V3d p) => Mat.TransformPosProj(this, p);

        public bool Equals(M44d o) =>
            M00 == o.M00 && M01 == o.M01 && M02 == o.M02 && M03 == o.M03 && M10 == o.M10 && M11 == o.M11 && M12 == o.M12 && M13 == o.M13 &&
            M20 == o.M20 && M21 == o.M21 && M22 == o.M22 && M23 == o.M23 && M30 == o.M30 && M31 == o.M31 && M32 == o.M32 && M33 == o.M33;
        public override bool Equals(object o) => o is M44d m && Equals(m);
        public override int GetHashCode() => R0.GetHashCode() ^ (R1.GetHashCode() * 31) ^ (R2.GetHashCode() * 961) ^ (R3.GetHashCode() * 29791);
        public static bool operator ==(M44d a, M44d b) => a.Equals(b);
        public static bool operator !=(M44d a, M44d b) => !a.Equals(b);
        public override string ToString() => "[" + R0 + ", " + R1 + ", " + R2 + ", " + R3 + "]";
    }

    public static partial class Mat
    {
        public static V3d TransformPos(M44d m, V3d p) => new V3d(
            m.M00 * p.X + m.M01 * p.Y + m.M02 * p.Z + m.M03,
            m.M10 * p.X + m.M11 * p.Y + m.M12 * p.Z + m.M13,
            m.M20 * p.X + m.M21 * p.Y + m.M22 * p.Z + m.M23);

        public static V3d TransformDir(M44d m, V3d d) => new V3d(
            m.M00 * d.X + m.M01 * d.Y + m.M02 * d.Z,
            m.M10 * d.X + m.M11 * d.Y + m.M12 * d.Z,
            m.M20 * d.X + m.M21 * d.Y + m.M22 * d.Z);

        /// <summary>Transforms the point with w = 1 and divides by the resulting w.</summary>
        public static V3d TransformPosProj(M44d m, V3d p)
        {
            double w = m.M30 * p.X + m.M31 * p.Y + m.M32 * p.Z + m.M33;
            return TransformPos(m, p) / w;
        }
    }

    /// <summary>A transformation as its forward matrix and the inverse (backward) matrix.</summary>
    [Serializable]
    public partial struct Trafo3d : IEquatable<Trafo3d>
    {
        public M44d Forward;
        public M44d Backward;

        public Trafo3d(M44d forward, M44d backward) { Forward = forward; Backward = backward; }
        public Trafo3d(M44d forward) : this(forward, forward.Inverse) { }

        public static readonly Trafo3d Identity = new Trafo3d(M44d.Identity, M44d.Identity);

        public Trafo3d Inverse => new Trafo3d(Backward, Forward);

        public static Trafo3d Translation(V3d t) => new Trafo3d(M44d.Translation(t), M44d.Translation(-t));
        public static Trafo3d Translation(double x, double y, double z) => Translation(new V3d(x, y, z));
        public static Trafo3d Scale(V3d s) => new Trafo3d(M44d.Scale(s), M44d.Scale(new V3d(1.0 / s.X, 1.0 / s.Y, 1.0 / s.Z)));
        public static Trafo3d Scale(double s) => Scale(new V3d(s));
        public static Trafo3d Scale(double x, double y, double z) => Scale(new V3d(x, y, z));
        public static Trafo3d Rotation(V3d axis, double angle) => new Trafo3d(M44d.Rotation(axis, angle), M44d.Rotation(axis, -angle));
        public static Trafo3d RotationX(double angle) => Rotation(V3d.XAxis, angle);
        public static Trafo3d RotationY(double angle) => Rotation(V3d.YAxis, angle);
        public static Trafo3d RotationZ(double angle) => Rotation(V3d.ZAxis, angle);

        /// <summary>a * b applies a first, then b.</summary>
        public static Trafo3d operator *(Trafo3d a, Trafo3d b) => new Trafo3d(b.Forward * a.Forward, a.Backward * b.Backward);

        public V3d TransformPos(V3d p) => Mat.TransformPos(Forward, p);
        public V3d TransformDir(V3d d) => Mat.TransformDir(Forward, d);
        public V3d TransformPosProj(V3d p) => Mat.TransformPosProj(Forward, p);

        public bool Equals(Trafo3d o) => Forward.Equals(o.Forward) && Backward.Equals(o.Backward);
        public override bool Equals(object o) => o is Trafo3d t && Equals(t);
        public override int GetHashCode() => Forward.GetHashCode() ^ (Backward.GetHashCode() * 31);
        public static bool operator ==(Trafo3d a, Trafo3d b) => a.Equals(b);
        public static bool operator !=(Trafo3d a, Trafo3d b) => !a.Equals(b);
        public override string ToString() => "[" + Forward + ", " + Backward + "]";
    }

    [Serializable]
    public partial struct Ray3d
    {
        public V3d Origin, Direction;
        public Ray3d(V3d origin, V3d direction) { Origin = origin; Direction = direction; }
        public V3d GetPointOnRay(double t) => Origin + Direction * t;
    }

    public static partial class Conversion
    {
        public static double DegreesFromRadians(double radians) => radians * (180.0 / Math.PI);
        public static double RadiansFromDegrees(double degrees) => degrees * (Math.PI / 180.0);
    }
}
