using System;
using System.IO;
using System.Runtime.InteropServices;
using Aardvark.Base;
using Aardvark.Rendering;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Aardvark.Volumes
{
  public static partial class TransferFunction
  {
    /// <summary>
    /// Reads the whole text of a file that another program may hold open for writing.
    /// </summary>
    public static string readFileEvenIfLocked(string path)
    {
      using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
      using (var reader = new StreamReader(fs))
        return reader.ReadToEnd();
    }

    /// <summary>
    /// Sample i of a table of size entries: the points' colour and opacity at density i / size.
    /// </summary>
    internal static V4d tableSample(int size, TransferFunction.TransferPoint[] pts, int i)
    {
      return TransferFunction.transferNumeric(pts, (double) i / (double) size);
    }

    /// <summary>
    /// The pre-integrated table (size by size) of the sorted points.
    /// </summary>
    internal static PixImage<float> create2d(int size, TransferFunction.TransferPoint[] pts)
    {
      return TransferFunction.CreateOpacityTable(size, pts, null);
    }

    /// <summary>
    /// The pre-integrated table of the points (see toPixImage) as an RGBA float texture, size by
    /// size texels; the renderer samples it with (current value, 1 - previous value).
    /// </summary>
    public static ITexture toTexture(int size, FSharpList<Coord> points)
    {
      return new TableTexture(TransferFunction.toPixImage(size, points));
    }

    /// <summary>
    /// A 2D texture with one level whose texels are the pixels of an RGBA float image.
    /// </summary>
    [Serializable]
    internal sealed class TableTexture : INativeTexture, INativeTextureData
    {
      internal readonly PixImage<float> image;

      internal TableTexture(PixImage<float> image)
      {
        this.image = image;
      }

      public PixImage<float> Image => image;
      public bool WantMipMaps => false;
      public TextureFormat Format => TextureFormat.Rgba32f;
      public TextureDimension Dimension => TextureDimension.Texture2D;
      public int MipMapLevels => 1;
      public int Count => 1;
      public INativeTextureData this[int slice, int level] => this;
      public V3i Size => new V3i(image.Size.X, image.Size.Y, 1);
      public long SizeInBytes => 4L * image.Data.LongLength;

      public T Use<T>(FSharpFunc<nint, T> action)
      {
        var h = GCHandle.Alloc(image.Data, GCHandleType.Pinned);
        try { return action.Invoke(h.AddrOfPinnedObject()); }
        finally { h.Free(); }
      }
    }
  }
}
