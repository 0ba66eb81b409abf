// Replacement for Aardvark.Base's Box2i, Matrix<T> and PixImageMipMap (minimal part needed by the
// renderer stand-in's downloads; owned by the store part, to be reconciled).
using System;

namespace Aardvark.Base
{
    [Serializable]
    public partial struct Box2i
    {
        public V2i Min, Max;
        public Box2i(V2i min, V2i max) { Min = min; Max = max; }
        /// <summary>The box from min with the given size (Max = Min + Size, exclusive).</summary>
        public static Box2i FromMinAndSize(V2i min, V2i size) => new Box2i(min, min + size);
        public V2i Size => Max - Min;
    }

    /// <summary>A 2D array of values, row by row.</summary>
    public partial class Matrix<T>
    {
        public T[] Data;
        public V2l Size;
        public Matrix(V2i size) { Size = new V2l(size.X, size.Y); Data = new T[(long)size.X * size.Y]; }
        public T this[V2i p] { get => Data[p.Y * Size.X + p.X]; set => Data[p.Y * Size.X + p.X] = value; }
    }

    public partial class PixImageMipMap
    {
        public PixImage[] ImageArray;
        public PixImageMipMap(PixImage[] images) { ImageArray = images; }
    }
}
