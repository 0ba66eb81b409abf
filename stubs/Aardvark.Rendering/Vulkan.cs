// Plain stand-in for Aardvark.Rendering.Vulkan (and the GL namespace): a runtime over a device whose
// images keep their size, format and the CPU data uploaded to them; a download returns that data or,
// where none was uploaded, the value the image was last cleared to.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Aardvark.Base;
using FSharp.Data.Adaptive;
using Microsoft.FSharp.Core;

namespace Aardvark.Rendering
{
    /// <summary>Texel layout of the texture formats (by their OpenGL numbers).</summary>
    public static partial class TextureFormats
    {
        /// <summary>Bytes per channel, channel count and whether channels are floats.</summary>
        public static Tuple<int, int, bool> Layout(TextureFormat f)
        {
            switch ((int)f)
            {
                case 33321: return Tuple.Create(1, 1, false);                 // R8
                case 33322: return Tuple.Create(2, 1, false);                 // R16
                case 33325: return Tuple.Create(2, 1, true);                  // R16f
                case 33326: case 36012: return Tuple.Create(4, 1, true);      // R32f, DepthComponent32f
                case 35056: return Tuple.Create(4, 1, false);                 // Depth24Stencil8
                case 33323: return Tuple.Create(1, 2, false);                 // Rg8
                case 33324: return Tuple.Create(2, 2, false);                 // Rg16
                case 33328: return Tuple.Create(4, 2, true);                  // Rg32f
                case 32849: case 1234: return Tuple.Create(1, 3, false);      // Rgb8, Bgr8
                case 32852: return Tuple.Create(2, 3, false);                 // Rgb16
                case 34837: return Tuple.Create(4, 3, true);                  // Rgb32f
                case 32859: return Tuple.Create(2, 4, false);                 // Rgba16
                case 34842: return Tuple.Create(2, 4, true);                  // Rgba16f
                case 34836: return Tuple.Create(4, 4, true);                  // Rgba32f
                default: return Tuple.Create(1, 4, false);                    // Rgba8, Bgra8 and others
            }
        }

        public static int TexelSize(TextureFormat f) { var l = Layout(f); return l.Item1 * l.Item2; }

        /// <summary>The format matching an image's element type and channel count.</summary>
        public static TextureFormat OfPixImage(Type element, int channels)
        {
            int size = Marshal.SizeOf(element);
            bool isFloat = element == typeof(float);
            foreach (TextureFormat f in Enum.GetValues(typeof(TextureFormat)))
            {
                var l = Layout(f);
                if (l.Item1 == size && l.Item2 == channels && l.Item3 == isFloat && (int)f != 35056) return f;
            }
            throw new NotSupportedException("no texture format for " + channels + " x " + element.Name);
        }

        static Col.Format ColFormat(int channels) =>
            channels == 1 ? Col.Format.Gray : channels == 2 ? Col.Format.GrayAlpha : channels == 3 ? Col.Format.RGB : Col.Format.RGBA;

        /// <summary>A new image for the format's texels.</summary>
        public static PixImage CreateImage(TextureFormat f, V2i size)
        {
            var l = Layout(f);
            var cf = ColFormat(l.Item2);
            if (l.Item3 && l.Item1 == 4) return new PixImage<float>(cf, size);
            if (l.Item1 == 2) return new PixImage<ushort>(cf, size);
            if (l.Item1 == 4) return new PixImage<uint>(cf, size);
            return new PixImage<byte>(cf, size);
        }

        /// <summary>Fills every texel channel c with value[c] (normalized for integer channels).</summary>
        public static void Fill(Array data, int channels, V4d value)
        {
            var t = data.GetType().GetElementType();
            for (int i = 0; i < data.Length; i++)
            {
                double v = value[Math.Min(3, i % channels)];
                object o;
                if (t == typeof(float)) o = (float)v;
                else if (t == typeof(double)) o = v;
                else if (t == typeof(byte)) o = (byte)Math.Round(Math.Max(0.0, Math.Min(1.0, v)) * 255.0);
                else if (t == typeof(ushort)) o = (ushort)Math.Round(Math.Max(0.0, Math.Min(1.0, v)) * 65535.0);
                else o = Convert.ChangeType(v, t);
                data.SetValue(o, i);
            }
        }
    }
}

namespace Aardvark.Rendering.Vulkan
{
    public sealed partial class Device : IDisposable
    {
        public string Name { get; }
        /// <summary>The runtime over this device (uploads and downloads go through it).</summary>
        public Runtime Runtime { get; internal set; }
        public Device(string name) { Name = name; }

        public Image CreateImage(V3i size, int levels, int count, int samples, TextureDimension dimension, TextureFormat format) =>
            new Image(Runtime, size, dimension, format, levels, samples, count);

        /// <summary>
        /// Disposing does nothing here, whereas Aardvark's Vulkan Device releases its native Vulkan
        /// device and the resources it owns.
        /// </summary>
        public void Dispose() { }
    }

    /// <summary>A texture of the runtime with reference counting; its data per (level, slice).</summary>
    public sealed partial class Image : IBackendTexture
    {
        /// <summary>
        /// Texel bytes are kept in managed arrays keyed by (level, slice), unlike Aardvark's Vulkan
        /// images, whose texels live in device memory. An entry exists only after a Write; until
        /// then, reads give the recorded clear value.
        /// </summary>
        readonly Dictionary<Tuple<int, int>, byte[]> data = new Dictionary<Tuple<int, int>, byte[]>();
        readonly Dictionary<Tuple<int, int>, V4d> clear = new Dictionary<Tuple<int, int>, V4d>();
        int refCount = 1;

        public Runtime Runtime { get; }
        IRuntime IBackendTexture.Runtime => Runtime;
        public Device Device => Runtime.Device;
        public V3i Size { get; }
        public TextureFormat Format { get; }
        public TextureDimension Dimension { get; }
        public int Count { get; }
        public int MipMapLevels { get; }
        public int Samples { get; }
        public bool WantMipMaps => MipMapLevels > 1;

        public Image(Runtime runtime, V3i size, TextureDimension dimension, TextureFormat format, int levels, int samples, int count)
        {
            Runtime = runtime; Size = size; Dimension = dimension; Format = format; MipMapLevels = Math.Max(1, levels); Samples = Math.Max(1, samples); Count = Math.Max(1, count);
        }

        public bool IsValid => Volatile.Read(ref refCount) > 0;
        public void AddReference() => Interlocked.Increment(ref refCount);
        public void Dispose() { if (Interlocked.Decrement(ref refCount) == 0) lock (data) { data.Clear(); clear.Clear(); } }

        public int TexelSize => TextureFormats.TexelSize(Format);
        public V3i LevelSize(int level) => new V3i(Math.Max(1, Size.X >> level), Math.Max(1, Size.Y >> level), Dimension == TextureDimension.Texture3D ? Math.Max(1, Size.Z >> level) : 1);

        IEnumerable<int> Slices(int slice) => slice < 0 ? Enumerable.Range(0, Count) : new[] { slice };

        /// <summary>Sets a level's slice (or all slices for -1) to the value; uploaded data there is dropped.</summary>
        public void Clear(V4d value, int level, int slice)
        {
            // Clearing only records the value per (level, slice) and drops any uploaded bytes. No
            // device command runs, unlike a Vulkan clear, which writes the image's memory.
            lock (data) foreach (var s in Slices(slice)) { var k = Tuple.Create(level, s); data.Remove(k); clear[k] = value; }
        }

        /// <summary>The value a level's slice was last cleared to (zero if never).</summary>
        public V4d ClearValue(int level, int slice) { lock (data) return clear.TryGetValue(Tuple.Create(level, slice), out var v) ? v : V4d.Zero; }

        /// <summary>Copies a box of texels (tightly packed at src) into the level's slice at offset (3D images: slice 0).</summary>
        public void Write(int level, int slice, V3i offset, V3i size, IntPtr src)
        {
            if (Dimension == TextureDimension.Texture3D) slice = 0;
            var ls = LevelSize(level); int ts = TexelSize;
            lock (data)
            {
                var k = Tuple.Create(level, slice);
                if (!data.TryGetValue(k, out var bytes)) { bytes = new byte[(long)ls.X * ls.Y * ls.Z * ts]; data[k] = bytes; FillClear(bytes, ClearValue(level, slice)); }
                int row = size.X * ts;
                for (int z = 0; z < size.Z; z++)
                    for (int y = 0; y < size.Y; y++)
                        Marshal.Copy(src + (z * size.Y + y) * row, bytes, (((offset.Z + z) * ls.Y + offset.Y + y) * ls.X + offset.X) * ts, row);
            }
        }

        void FillClear(byte[] bytes, V4d value)
        {
            if (value == V4d.Zero) return;
            var l = TextureFormats.Layout(Format);
            var img = TextureFormats.CreateImage(Format, new V2i(1, 1));
            var arr = img.GetType().GetField("Data").GetValue(img) as Array;
            TextureFormats.Fill(arr, l.Item2, value);
            var texel = new byte[TexelSize];
            Buffer.BlockCopy(arr, 0, texel, 0, Math.Min(texel.Length, Buffer.ByteLength(arr)));
            for (int i = 0; i + texel.Length <= bytes.Length; i += texel.Length) Buffer.BlockCopy(texel, 0, bytes, i, texel.Length);
        }

        /// <summary>
        /// Copies a 2D region of a level's slice (of 3D images: the z-slice) into target (texel layout
        /// of the format), or the clear value where nothing was uploaded.
        /// </summary>
        public void Read(int level, int slice, V2i offset, V2i size, Array target, int channels)
        {
            int z = 0;
            if (Dimension == TextureDimension.Texture3D) { z = slice; slice = 0; }
            lock (data)
            {
                if (!data.TryGetValue(Tuple.Create(level, slice), out var bytes)) { TextureFormats.Fill(target, channels, ClearValue(level, slice)); return; }
                var ls = LevelSize(level); int ts = TexelSize; int row = size.X * ts;
                if (Buffer.ByteLength(target) < row * size.Y) throw new ArgumentException("target too small for " + Format);
                for (int y = 0; y < size.Y; y++)
                    Buffer.BlockCopy(bytes, ((z * ls.Y + offset.Y + y) * ls.X + offset.X) * ts, target, y * row, row);
            }
        }
    }

    /// <summary>The runtime: creates images and framebuffers, uploads and downloads data, compiles tasks.</summary>
    public sealed partial class Runtime : IRuntime, IDisposable
    {
        public Device Device { get; }
        public Runtime(Device device) { Device = device; device.Runtime = this; }

        public IFramebufferSignature CreateFramebufferSignature(IEnumerable<Tuple<Symbol, TextureFormat>> colorAttachments, FSharpOption<TextureFormat> depthStencil, int samples, int layers, IEnumerable<string> perLayerUniforms) =>
            new FramebufferSignature(this, colorAttachments, depthStencil, samples, layers, perLayerUniforms);

        public IBackendTexture CreateTexture(V3i size, TextureDimension dimension, TextureFormat format, int levels, int samples, int count) =>
            new Image(this, size, dimension, format, levels, samples, count);
        public IBackendTexture CreateTexture2D(V2i size, TextureFormat format, int levels, int samples) =>
            CreateTexture(new V3i(size.X, size.Y, 1), TextureDimension.Texture2D, format, levels, samples, 1);
        public IBackendTexture CreateTexture2DArray(V2i size, TextureFormat format, int levels, int samples, int count) =>
            CreateTexture(new V3i(size.X, size.Y, 1), TextureDimension.Texture2D, format, levels, samples, count);
        public IBackendTexture CreateTexture3D(V3i size, TextureFormat format, int levels) =>
            CreateTexture(size, TextureDimension.Texture3D, format, levels, 1, 1);

        public IBackendTexture PrepareTexture(ITexture texture)
        {
            switch (texture)
            {
                case IBackendTexture b: return b;
                case PixTexture2d p:
                    {
                        var images = p.PixImageMipMap.ImageArray;
                        var first = images[0];
                        var element = first.GetType().GetGenericArguments()[0];
                        var img = (Image)CreateTexture2D(first.Size, TextureFormats.OfPixImage(element, first.ChannelCount), images.Length, 1);
                        for (int l = 0; l < images.Length; l++)
                        {
                            var arr = (Array)images[l].GetType().GetField("Data").GetValue(images[l]);
                            var h = GCHandle.Alloc(arr, GCHandleType.Pinned);
                            try { img.Write(l, 0, V3i.Zero, new V3i(images[l].Size.X, images[l].Size.Y, 1), h.AddrOfPinnedObject()); }
                            finally { h.Free(); }
                        }
                        return img;
                    }
                case INativeTexture n:
                    {
                        var s0 = n[0, 0].Size;
                        var img = (Image)CreateTexture(s0, n.Dimension, n.Format, n.MipMapLevels, 1, n.Count);
                        for (int s = 0; s < n.Count; s++)
                            for (int l = 0; l < n.MipMapLevels; l++)
                                Upload(img, l, s, V3i.Zero, n[s, l]);
                        return img;
                    }
                default: throw new NotSupportedException("cannot prepare texture " + texture?.GetType());
            }
        }

        public void Upload(IBackendTexture texture, int level, int slice, V3i offset, INativeTextureData data) =>
            data.Use(FuncConvert.FromFunc<IntPtr, Unit>(ptr => { ((Image)texture).Write(level, slice, offset, data.Size, ptr); return null; }));

        public void Download(IBackendTexture texture, PixImage target, int level, int slice, V2i offset, V2i size) =>
            ((Image)texture).Read(level, slice, offset, size, (Array)target.GetType().GetField("Data").GetValue(target), target.ChannelCount);

        public PixImage Download(IBackendTexture texture, int level, int slice, Box2i region)
        {
            var img = TextureFormats.CreateImage(texture.Format, region.Size);
            Download(texture, img, level, slice, region.Min, region.Size);
            return img;
        }

        public Matrix<float> DownloadDepth(IBackendTexture texture, int level, int slice, Box2i region)
        {
            var m = new Matrix<float>(region.Size);
            ((Image)texture).Read(level, slice, region.Min, region.Size, m.Data, 1);
            return m;
        }

        public IFramebuffer CreateFramebuffer(IFramebufferSignature signature, IEnumerable<KeyValuePair<Symbol, IFramebufferOutput>> attachments) =>
            new Framebuffer(signature, attachments);

        public IRenderTask CompileClear(IFramebufferSignature signature, IAdaptiveValue<ClearValues> values) => new ClearTask(this, signature, values);

        public IRenderTask CompileRender(IFramebufferSignature signature, IEnumerable<IRenderObject> objects)
        {
            // The render objects are only captured in a list. Nothing is compiled into draw
            // commands as the Vulkan runtime does, so running the task draws nothing into the
            // framebuffer.
            var list = objects.Cast<object>().ToList();
            return new RenderTask(this, signature, () => list);
        }

        public void Dispose() => Device.Dispose();
    }
}

namespace Aardvark.Rendering.GL
{
    /// <summary>The OpenGL backend is not used; the namespace is opened by the test viewer.</summary>
    public static partial class RuntimeConfig { }
}
