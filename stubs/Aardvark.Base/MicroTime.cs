// Replacement for Aardvark.Base.MicroTime: a time span in nanoseconds, compared and hashed by value.
using System;
using System.Collections;

namespace Aardvark.Base
{
    [Serializable]
    public partial struct MicroTime : IEquatable<MicroTime>, IComparable<MicroTime>, IComparable, IStructuralEquatable, IStructuralComparable
    {
        public long TotalNanoseconds;
        public MicroTime(long nanoseconds) { TotalNanoseconds = nanoseconds; }
        public MicroTime(TimeSpan span) { TotalNanoseconds = span.Ticks * 100L; }

        public double TotalSeconds => TotalNanoseconds / 1.0e9;
        public static MicroTime FromSeconds(double s) => new MicroTime((long)(s * 1.0e9));
        public static MicroTime FromMilliseconds(double ms) => new MicroTime((long)(ms * 1.0e6));
        public static MicroTime Now => new MicroTime((long)(System.Diagnostics.Stopwatch.GetTimestamp() * (1.0e9 / System.Diagnostics.Stopwatch.Frequency)));
        public static readonly MicroTime Zero = new MicroTime(0L);

        public static MicroTime operator -(MicroTime a, MicroTime b) => new MicroTime(a.TotalNanoseconds - b.TotalNanoseconds);
        public static MicroTime operator +(MicroTime a, MicroTime b) => new MicroTime(a.TotalNanoseconds + b.TotalNanoseconds);
        public static double operator /(MicroTime a, MicroTime b) => (double)a.TotalNanoseconds / (double)b.TotalNanoseconds;
        public static bool operator <(MicroTime a, MicroTime b) => a.TotalNanoseconds < b.TotalNanoseconds;
        public static bool operator >(MicroTime a, MicroTime b) => a.TotalNanoseconds > b.TotalNanoseconds;

        public bool Equals(MicroTime o) => TotalNanoseconds == o.TotalNanoseconds;
        public override bool Equals(object o) => o is MicroTime m && Equals(m);
        public bool Equals(object o, IEqualityComparer comp) => Equals(o);
        public override int GetHashCode() => TotalNanoseconds.GetHashCode();
        public int GetHashCode(IEqualityComparer comp) => GetHashCode();
        public int CompareTo(MicroTime o) => TotalNanoseconds.CompareTo(o.TotalNanoseconds);
        public int CompareTo(object o) => CompareTo((MicroTime)o);
        public int CompareTo(object o, IComparer comp) => CompareTo((MicroTime)o);
        public override string ToString() => TotalSeconds + "s";
    }
}
