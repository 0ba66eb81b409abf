// Replacement for Aardvark.Base's PixImage: an interleaved image of one element type; resizing goes through ImageSharp.
using System;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using SixLabors.ImageSharp.Processing;
using SixLabors.ImageSharp.Processing.Processors.Transforms;

namespace Aardvark.Base
{
    public static partial class Col
    {
        public enum Format { None, Gray, GrayAlpha, RGB, BGR, RGBA, BGRA, NormalUV }

        public static int ChannelCount(this Format f)
        {
            switch (f)
            {
                case Format.Gray: return 1;
                case Format.GrayAlpha: case Format.NormalUV: return 2;
                case Format.RGB: case Format.BGR: return 3;
                case Format.RGBA: case Format.BGRA: return 4;
                default: return 0;
            }
        }
    }

    public abstract partial class PixImage
    {
        public Col.Format Format { get; protected set; }
        public V2i Size { get; protected set; }
        public int ChannelCount => Format.ChannelCount();
    }

    public partial class PixImage<T> : PixImage
    {
        /// <summary>Pixels row by row, channels interleaved.</summary>
        public T[] Data;

        public PixImage(Col.Format format, V2i size)
        {
            Format = format;
            Size = size;
            Data = new T[(long)size.X * size.Y * format.ChannelCount()];
        }

        public PixImage(Col.Format format, V2i size, T[] data)
        {
            Format = format;
            Size = size;
            Data = data;
        }
    }

    public static partial class PixImageSharp
    {
        static PixImage<byte> Resize<TPixel>(PixImage<byte> img, V2i size, IResampler resampler) where TPixel : unmanaged, IPixel<TPixel>
        {
            using (var image = Image.LoadPixelData<TPixel>(img.Data, img.Size.X, img.Size.Y))
            {
                image.Mutate(x => x.Resize(size.X, size.Y, resampler));
                var result = new PixImage<byte>(img.Format, size);
                image.CopyPixelDataTo(result.Data);
                return result;
            }
        }

        public static PixImage<byte> ResizedImageSharp(this PixImage<byte> img, V2i size, IResampler resampler)
        {
            switch (img.ChannelCount)
            {
                case 1: return Resize<L8>(img, size, resampler);
                case 2: return Resize<La16>(img, size, resampler);
                case 3: return Resize<Rgb24>(img, size, resampler);
                case 4: return Resize<Rgba32>(img, size, resampler);
                default: throw new NotSupportedException("channels: " + img.ChannelCount);
            }
        }
    }
}
