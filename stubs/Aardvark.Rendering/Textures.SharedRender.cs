// Plain stand-in for Aardvark.Rendering's texture descriptions (minimal part needed by the renderer
// stand-in; owned by the store part, to be reconciled): TextureFormat (OpenGL numbers),
// TextureDimension, INativeTexture, INativeTextureData.
using System;
using Aardvark.Base;
using Microsoft.FSharp.Core;

namespace Aardvark.Rendering
{
    public enum TextureFormat
    {
        R8 = 33321, R16 = 33322, R32f = 33326, Rgb8 = 32849, Rgba8 = 32856, Rgba16 = 32859, Rgba32f = 34836,
        Depth24Stencil8 = 35056, DepthComponent32f = 36012,
    }

    public enum TextureDimension { Texture1D = 1, Texture2D = 2, Texture3D = 3, TextureCube = 4 }

    public partial interface INativeTextureData
    {
        V3i Size { get; }
        long SizeInBytes { get; }
        T Use<T>(FSharpFunc<IntPtr, T> action);
    }

    /// <summary>A texture in CPU memory, by slice and level.</summary>
    public partial interface INativeTexture : ITexture
    {
        TextureFormat Format { get; }
        TextureDimension Dimension { get; }
        int MipMapLevels { get; }
        int Count { get; }
        INativeTextureData this[int slice, int level] { get; }
    }
}
