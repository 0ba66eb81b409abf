// Replacement for Aardvark.Base's array and colour extensions (the members the project calls).
using System;

namespace Aardvark.Base
{
    public static partial class ArrayFun
    {
        public static TR[] Map<T, TR>(this T[] array, Func<T, TR> f)
        {
            var r = new TR[array.Length];
            for (int i = 0; i < array.Length; i++) r[i] = f(array[i]);
            return r;
        }
    }

    public partial struct C3f
    {
        public C3b ToC3b() => new C3b(ToByte(R), ToByte(G), ToByte(B));
        static byte ToByte(float v) => (byte)Math.Round(Math.Max(0.0f, Math.Min(1.0f, v)) * 255.0f);
    }
}
