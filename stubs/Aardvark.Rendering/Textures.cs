// Plain stand-in for Aardvark.Rendering's texture descriptions: TextureFormat (OpenGL internal-format numbers), TextureDimension, ITexture and the native-texture interfaces whose data a renderer would upload.
using System;
using Aardvark.Base;
using Microsoft.FSharp.Core;

namespace Aardvark.Rendering
{
    public enum TextureFormat
    {
        Bgr8 = 1234, Bgra8 = 1235,
        Rgb8 = 32849, Rgb16 = 32852, Rgba8 = 32856, Rgba16 = 32859,
        R8 = 33321, R16 = 33322, Rg8 = 33323, Rg16 = 33324, R32f = 33326, Rg32f = 33328,
        R8i = 33329, R8ui = 33330, R16i = 33331, R16ui = 33332, R32i = 33333, R32ui = 33334,
        Rg8i = 33335, Rg8ui = 33336, Rg16i = 33337, Rg16ui = 33338, Rg32i = 33339, Rg32ui = 33340,
        Rgba32f = 34836, Rgb32f = 34837,
        Rgba32ui = 36208, Rgb32ui = 36209, Rgba16ui = 36214, Rgb16ui = 36215, Rgba8ui = 36220, Rgb8ui = 36221,
        Rgba32i = 36226, Rgb32i = 36227, Rgba16i = 36232, Rgb16i = 36233, Rgba8i = 36238, Rgb8i = 36239,
        R8Snorm = 36756, Rg8Snorm = 36757, Rgb8Snorm = 36758, Rgba8Snorm = 36759,
        R16Snorm = 36760, Rg16Snorm = 36761, Rgb16Snorm = 36762, Rgba16Snorm = 36763,
        Depth24Stencil8 = 35056,
    }

    public enum TextureDimension { Texture1D = 1, Texture2D = 2, Texture3D = 3, TextureCube = 4 }

    /// <summary>One level of one slice: its size and a way to reach its bytes.</summary>
    public partial interface INativeTextureData
    {
        V3i Size { get; }
        long SizeInBytes { get; }
        T Use<T>(FSharpFunc<nint, T> action);
    }

    /// <summary>Texture whose data lies in memory, level by level and slice by slice.</summary>
    public partial interface INativeTexture : ITexture
    {
        TextureFormat Format { get; }
        TextureDimension Dimension { get; }
        int MipMapLevels { get; }
        int Count { get; }
        INativeTextureData this[int slice, int level] { get; }
    }
}
