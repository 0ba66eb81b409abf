// Replacement for Aardvark.Base's Matrix<T> (one value per element) and PixImageMipMap: what the
// renderer stand-in's downloads and textures need.
using System;

namespace Aardvark.Base
{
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
