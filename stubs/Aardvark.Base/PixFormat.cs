// Replacement for Aardvark.Base's PixFormat and more of PixImage: element type plus colour format, creating images, their volume and matrix views, conversions, and reading/writing image files through ImageSharp (16-bit grey TIFF written through LibTiff.NET).
using System;
using BitMiracle.LibTiff.Classic;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Formats.Tiff;
using SixLabors.ImageSharp.PixelFormats;

namespace Aardvark.Base
{
    [Serializable]
    public sealed partial class PixFormat : IEquatable<PixFormat>
    {
        public readonly Type Type;
        public readonly Col.Format Format;
        public PixFormat(Type type, Col.Format format) { Type = type; Format = format; }
        public int ChannelCount => Format.ChannelCount();

        public static readonly PixFormat ByteGray = new PixFormat(typeof(byte), Col.Format.Gray);
        public static readonly PixFormat ByteRGB = new PixFormat(typeof(byte), Col.Format.RGB);
        public static readonly PixFormat ByteBGR = new PixFormat(typeof(byte), Col.Format.BGR);
        public static readonly PixFormat ByteRGBA = new PixFormat(typeof(byte), Col.Format.RGBA);
        public static readonly PixFormat ByteBGRA = new PixFormat(typeof(byte), Col.Format.BGRA);
        public static readonly PixFormat UShortGray = new PixFormat(typeof(ushort), Col.Format.Gray);
        public static readonly PixFormat UShortRGB = new PixFormat(typeof(ushort), Col.Format.RGB);
        public static readonly PixFormat UShortRGBA = new PixFormat(typeof(ushort), Col.Format.RGBA);
        public static readonly PixFormat UIntGray = new PixFormat(typeof(uint), Col.Format.Gray);
        public static readonly PixFormat UIntRGB = new PixFormat(typeof(uint), Col.Format.RGB);
        public static readonly PixFormat UIntRGBA = new PixFormat(typeof(uint), Col.Format.RGBA);
        public static readonly PixFormat FloatGray = new PixFormat(typeof(float), Col.Format.Gray);
        public static readonly PixFormat FloatRGB = new PixFormat(typeof(float), Col.Format.RGB);
        public static readonly PixFormat FloatRGBA = new PixFormat(typeof(float), Col.Format.RGBA);

        public bool Equals(PixFormat o) => !(o is null) && Type == o.Type && Format == o.Format;
        public override bool Equals(object o) => Equals(o as PixFormat);
        public override int GetHashCode() => Type.GetHashCode() * 31 + (int)Format;
        public static bool operator ==(PixFormat a, PixFormat b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(PixFormat a, PixFormat b) => !(a == b);
        public override string ToString() => Type.Name + Format;
    }

    public abstract partial class PixImage
    {
        public abstract Type PixelType { get; }
        public PixFormat PixFormat => new PixFormat(PixelType, Format);

        public static PixImage Create(PixFormat format, long sx, long sy) =>
            (PixImage)Activator.CreateInstance(typeof(PixImage<>).MakeGenericType(format.Type), format.Format, new V2i((int)sx, (int)sy));

        public abstract void SaveAsImage(string path);

        /// <summary>Reads an image file in the element type and channels it was stored with (8 or 16 bit, gray, RGB or RGBA).</summary>
        public static PixImage Load(string path)
        {
            // ImageSharp decodes any TIFF to RGBA unless asked for a type: a grey one (8 or 16 bits
            // a pixel) is decoded to that type.
            var bits = Image.Identify(path, out var format)?.PixelType.BitsPerPixel;
            if (format is TiffFormat && bits == 16) using (var i = Image.Load<L16>(path)) return FromImage<L16, ushort>(i, Col.Format.Gray);
            if (format is TiffFormat && bits == 8) using (var i = Image.Load<L8>(path)) return FromImage<L8, byte>(i, Col.Format.Gray);
            using (var img = Image.Load(path))
            {
                switch (img)
                {
                    case Image<L8> i: return FromImage<L8, byte>(i, Col.Format.Gray);
                    case Image<L16> i: return FromImage<L16, ushort>(i, Col.Format.Gray);
                    case Image<Rgb24> i: return FromImage<Rgb24, byte>(i, Col.Format.RGB);
                    case Image<Rgb48> i: return FromImage<Rgb48, ushort>(i, Col.Format.RGB);
                    case Image<Rgba64> i: return FromImage<Rgba64, ushort>(i, Col.Format.RGBA);
                    case Image<Rgba32> i: return FromImage<Rgba32, byte>(i, Col.Format.RGBA);
                    default:
                        using (var c = img.CloneAs<Rgba32>()) return FromImage<Rgba32, byte>(c, Col.Format.RGBA);
                }
            }
        }

        static PixImage<T> FromImage<TPixel, T>(Image<TPixel> img, Col.Format format) where TPixel : unmanaged, IPixel<TPixel> where T : unmanaged
        {
            var result = new PixImage<T>(format, new V2i(img.Width, img.Height));
            img.CopyPixelDataTo(System.Runtime.InteropServices.MemoryMarshal.AsBytes(result.Data.AsSpan()));
            return result;
        }
    }

    public partial class PixImage<T>
    {
        public override Type PixelType => typeof(T);

        /// <summary>The pixels as a volume: x, y and channel, channels interleaved.</summary>
        public Volume<T> Volume => new Volume<T>(Data, new VolumeInfo(0L, new V3l(Size.X, Size.Y, ChannelCount), new V3l(ChannelCount, (long)Size.X * ChannelCount, 1L)));

        public Matrix<T, Tv> GetMatrix<Tv>() => new Matrix<T, Tv>(Data, 0L, new V2l(Size.X, Size.Y), new V2l(ChannelCount, (long)Size.X * ChannelCount), ChannelCount);

        /// <summary>The same pixels in element type T1, values kept in unit range (e.g. byte 255 becomes float 1).</summary>
        public PixImage<T1> ToPixImage<T1>()
        {
            var r = new PixImage<T1>(Format, Size);
            for (long i = 0; i < Data.LongLength; i++) r.Data[i] = ColorConv.FromUnitScalar<T1>(ColorConv.ToUnit(Data[i]));
            return r;
        }

        public override void SaveAsImage(string path)
        {
            var bytes = new byte[Data.Length * System.Runtime.InteropServices.Marshal.SizeOf(typeof(T))];
            Buffer.BlockCopy(Data, 0, bytes, 0, bytes.Length);
            // ImageSharp's TIFF encoder writes grey at 8 bits only (16-bit grey would become 8-bit
            // RGB): LibTiff.NET writes 16-bit grey TIFF.
            if (typeof(T) == typeof(ushort) && Format == Col.Format.Gray &&
                Configuration.Default.ImageFormatsManager.FindFormatByFileExtension(System.IO.Path.GetExtension(path).TrimStart('.')) is TiffFormat)
            {
                using (var tif = Tiff.Open(path, "w"))
                {
                    tif.SetField(TiffTag.IMAGEWIDTH, Size.X);
                    tif.SetField(TiffTag.IMAGELENGTH, Size.Y);
                    tif.SetField(TiffTag.BITSPERSAMPLE, 16);
                    tif.SetField(TiffTag.SAMPLESPERPIXEL, 1);
                    tif.SetField(TiffTag.PHOTOMETRIC, Photometric.MINISBLACK);
                    tif.SetField(TiffTag.ROWSPERSTRIP, Size.Y);
                    for (int y = 0; y < Size.Y; y++) tif.WriteScanline(bytes, 2 * Size.X * y, y, 0);
                }
                return;
            }
            Image img;
            if (typeof(T) == typeof(byte) && Format == Col.Format.Gray) img = Image.LoadPixelData<L8>(bytes, Size.X, Size.Y);
            else if (typeof(T) == typeof(ushort) && Format == Col.Format.Gray) img = Image.LoadPixelData<L16>(bytes, Size.X, Size.Y);
            else if (typeof(T) == typeof(byte) && Format == Col.Format.RGB) img = Image.LoadPixelData<Rgb24>(bytes, Size.X, Size.Y);
            else if (typeof(T) == typeof(byte) && Format == Col.Format.RGBA) img = Image.LoadPixelData<Rgba32>(bytes, Size.X, Size.Y);
            else if (typeof(T) == typeof(ushort) && Format == Col.Format.RGB) img = Image.LoadPixelData<Rgb48>(bytes, Size.X, Size.Y);
            else if (typeof(T) == typeof(ushort) && Format == Col.Format.RGBA) img = Image.LoadPixelData<Rgba64>(bytes, Size.X, Size.Y);
            else throw new NotSupportedException("cannot save " + typeof(T).Name + " " + Format);
            using (img) img.Save(path);
        }
    }
}
