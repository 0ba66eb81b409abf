// Replacement for Aardvark.Base's fixed-size arrays of shader code: Arr<N, T> with N a type-level number (Z, S<N>, S16<N>).
using System;

namespace Aardvark.Base
{
    /// <summary>Type-level zero.</summary>
    public sealed partial class Z { }
    /// <summary>Type-level N + 1.</summary>
    public sealed partial class S<N> { }
    /// <summary>Type-level N + 16.</summary>
    public sealed partial class S16<N> { }

    public static partial class Peano
    {
        public static int Value(Type n)
        {
            if (n == typeof(Z)) return 0;
            if (n.IsGenericType && n.GetGenericTypeDefinition() == typeof(S<>)) return 1 + Value(n.GetGenericArguments()[0]);
            if (n.IsGenericType && n.GetGenericTypeDefinition() == typeof(S16<>)) return 16 + Value(n.GetGenericArguments()[0]);
            throw new ArgumentException("not a type-level number: " + n);
        }
    }
}

namespace Aardvark.Base.Arrays
{
    /// <summary>An array of Peano.Value(N) elements.</summary>
    [Serializable]
    public sealed partial class Arr<N, T>
    {
        public static readonly int Length = Peano.Value(typeof(N));
        public readonly T[] Data = new T[Length];
        public Arr() { }
        public T this[int i] { get => Data[i]; set => Data[i] = value; }
    }
}
