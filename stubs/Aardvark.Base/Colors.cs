// Replacement for Aardvark.Base's colours (more of them): conversions between C3f and V3d and a C4b made from double channel values, as part 002 calls them.
namespace Aardvark.Base
{
    public partial struct C3f
    {
        public V3d ToV3d() => new V3d(R, G, B);
    }

    public partial struct V3d
    {
        public C3f ToC3f() => new C3f(X, Y, Z);
    }

    public partial struct C4b
    {
        /// <summary>Channels given as values 0..255 (clamped, fraction dropped); alpha 255.</summary>
        public C4b(double r, double g, double b) : this(ToByte(r), ToByte(g), ToByte(b), 255) { }
        static byte ToByte(double v) => (byte)(v < 0 ? 0 : v > 255 ? 255 : v);
    }
}
