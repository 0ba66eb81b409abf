/*
 * Defines abstract volume sources and the in-memory volume type used for rendering. VolumeStream
 * reads a volume one Z slice at a time and hands itself to a typed visitor, and VolumeStream<T>
 * turns raw-pointer slice reads into typed reads with an interleaved channel layout. VolumeData
 * holds a whole volume, derives histograms and axis slice images from it, and presents itself to
 * the renderer as a single-level 3D texture. Its Open and OpenProc pick a generic implementation
 * from the element type by reflection and cache it per key. VolumeReadError wraps a failure raised
 * while reading.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Reflection;
using System.Threading;
using Aardvark.Base;
using Aardvark.Rendering;
using FSharp.Data.Adaptive;
using Microsoft.FSharp.Core;

namespace Aardvark.Volumes
{
    [Serializable]
    public abstract partial class VolumeStream : IDisposable
    {
        public abstract VolumeInfo Info { get; }

        public abstract void ReadSlice(int index, nint dst);

        public abstract void ReadSlice<T>(int index, NativeVolume<T> dst) where T : unmanaged;

        public abstract TResult Visit<TResult>(VolumeStreamVisitor<TResult> visitor);

        public abstract void Destroy();

        /// <summary>
        /// Both public Dispose and the explicit IDisposable.Dispose route here with true. Unlike
        /// VolumeData, no flag is kept, so each call reaches Destroy again.
        /// </summary>
        internal void Dispose(bool disposing)
        {
            if (disposing) GC.SuppressFinalize(this);

            Destroy();
        }

        public void Dispose()
        {
            Dispose(true);
        }

        void IDisposable.Dispose()
        {
            Dispose(true);
        }
    }

    [Serializable]
    public abstract partial class VolumeStream<T> : VolumeStream where T : unmanaged
    {
        /// <summary>
        /// Static fields belong to each closed generic type, so every VolumeStream&lt;T&gt; with
        /// the same T shares these values.
        /// </summary>
        internal static int readAhead = 20;
        internal static int bufferSize = 20;

        internal bool cache;
        internal object syncRoot;
        internal MapExt<int, Volume<T>> buffer;
        internal BlockingCollection<Tuple<int, Volume<T>>> slices;
        internal Thread thread;

        public abstract void Read(int index, NativeVolume<T> dst);

        /// <summary>
        /// Order matters: buffer is emptied and the Release hook runs before Join. Join blocks
        /// until thread ends, and slices is disposed only after that, so the collection is not
        /// disposed while that thread is still running.
        /// </summary>
        public override void Destroy()
        {
            buffer = MapExt<int, Volume<T>>.Empty;
            Release();
            thread.Join();
            slices.Dispose();
        }

        public virtual void Release()
        {
        }

        /// <summary>
        /// Wraps the raw pointer as a NativeVolume&lt;T&gt; and defers to the typed ReadSlice. dst
        /// must hold X*Y*channelCount elements of T. The layout is interleaved: channels are
        /// adjacent (delta 1), a pixel step is channelCount and a row step is X*channelCount. For
        /// example, with X=4 and 3 channels, element x=1, y=2, c=0 sits at 1*3 + 2*12 = 27.
        /// </summary>
        public override void ReadSlice(int index, nint dst)
        {
            var size = Info.Size;
            var channelCount = Info.Format.ChannelCount;
            var info = new Aardvark.Base.VolumeInfo(0L, new V3l(size.X, size.Y, channelCount), new V3l(channelCount, size.X * channelCount, 1));
            var wrap = new NativeVolume<T>(dst, info);
            ReadSlice<T>(index, wrap);
        }

        /// <summary>
        /// Double dispatch: passing this as VolumeStream&lt;T&gt; lets the visitor run code that
        /// knows the element type T.
        /// </summary>
        public override TResult Visit<TResult>(VolumeStreamVisitor<TResult> v)
        {
            return v.Visit<T>(this);
        }

        // impl. detail
        internal Volume<T> getSlice(int z)
        {
            // Builds the same interleaved single-slice layout as ReadSlice(int, nint), but in a
            // newly allocated managed Volume<T>. That volume is pinned as a NativeVolume only for
            // the duration of the read and is then returned to the caller.
            var size = Info.Size.XY;
            var channelCount = Info.Format.ChannelCount;
            var info = new Aardvark.Base.VolumeInfo(0L, new V3l(size.X, size.Y, channelCount), new V3l(channelCount, size.X * channelCount, 1));
            var volume = new Volume<T>(info);
            NativeVolume<T>.Using(volume, FSharpFunc<NativeVolume<T>, Unit>.FromConverter(wrap =>
            {
                ReadSlice<T>(z, wrap);
                return null;
            }));
            return volume;
        }
    }

    [Serializable]
    public class VolumeReadError : Exception
    {
        /// <summary>
        /// Kept alongside the base InnerException; the parameterless constructor leaves it null.
        /// </summary>
        internal Exception innerError;

        public VolumeReadError(Exception inner) : base("VolumeReadError", inner)
        {
            innerError = inner;
        }

        public VolumeReadError()
        {
        }

        protected VolumeReadError(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }

        public Exception inner => innerError;

        /// <summary>
        /// Formats the wrapped exception's string form into the message.
        /// </summary>
        public override string Message => string.Format("VolumeReadError {0}", innerError);
    }

    [Serializable]
    public abstract partial class VolumeData : IDisposable, INativeTexture, INativeTextureData
    {
        /// <summary>
        /// Caches one open delegate per element type, so the reflection lookup in Open runs once
        /// per type. GetOrAdd may run the factory more than once under contention, but only one
        /// result is stored.
        /// </summary>
        internal static ConcurrentDictionary<Type, FSharpFunc<VolumeInfo, VolumeData>> creators =
            new ConcurrentDictionary<Type, FSharpFunc<VolumeInfo, VolumeData>>();
        /// <summary>
        /// Keyed by texture format and read by getCtor, which Create uses.
        /// </summary>
        internal static ConcurrentDictionary<Aardvark.Rendering.TextureFormat, FSharpFunc<V3i, VolumeData>> ctors =
            new ConcurrentDictionary<Aardvark.Rendering.TextureFormat, FSharpFunc<V3i, VolumeData>>();
        internal static ConcurrentDictionary<Tuple<Type, Type>, FSharpFunc<VolumeInfo, FSharpFunc<FSharpFunc<VolumeData, object>, FSharpFunc<FSharpOption<FSharpFunc<double, object>>, FSharpFunc<FSharpFunc<Exception, object>, object>>>>> creatorsProc =
            new ConcurrentDictionary<Tuple<Type, Type>, FSharpFunc<VolumeInfo, FSharpFunc<FSharpFunc<VolumeData, object>, FSharpFunc<FSharpOption<FSharpFunc<double, object>>, FSharpFunc<FSharpFunc<Exception, object>, object>>>>>();

        internal bool isDisposed;
        internal FSharpOption<object> otsu;

        public abstract V3d VoxelSize { get; }
        public abstract Type ValueType { get; }
        public abstract nint Pointer { get; }
        public abstract long SizeInBytes { get; }
        public abstract V3i Size { get; }
        public abstract PixFormat Format { get; }
        public abstract Aardvark.Rendering.TextureFormat TextureFormat { get; }
        public abstract void Release();
        public abstract VolumeData Downsample(V3i newSize);
        public abstract void SaveRawFile(string file);
        public abstract VolumeData Crop(V3i offset, V3i size);
        public abstract void ReadSliceX(int x, PixImage dst);
        public abstract void ReadSliceY(int y, PixImage dst);
        public abstract void ReadSliceZ(int z, PixImage dst);
        public abstract long[] GetHistogram();
        public abstract TextureAtlasSlot[] GetTextureAtlasSlots(V3i brickSize);
        public abstract void UnsafeSetStats(V3i brickSize, long[] hist, TextureAtlasSlot[] slots, double otsu);
        public abstract double GetOtsuThreshold();
        public abstract void CopyTo(nint dst, Tensor4Info info);

        public abstract Range1d GetInterval(double threshold);

        public bool IsDisposed => isDisposed;

        /// <summary>
        /// Divides each bin by the voxel count X*Y*Z, computed in long to avoid int overflow. For
        /// example, a 10x10x10 volume gives a count of 1000, so a bin of 250 becomes 0.25.
        /// </summary>
        public double[] GetRelativeHistogram()
        {
            var s = Size;
            long count = (long)s.X * (long)s.Y * s.Z;
            var hist = GetHistogram();
            if (hist == null) throw new ArgumentNullException("array");
            var res = new double[hist.Length];
            for (int i = 0; i < res.Length; i++) res[i] = (double)hist[i] / (double)count;

            return res;
        }

        /// <summary>
        /// Normalizes by the sum of the full histogram, not of the trimmed part, so the trimmed
        /// values stay fractions of all voxels. The sum is checked and throws OverflowException if
        /// it exceeds a long.
        /// </summary>
        public Tuple<double[], int, int, int> GetHistogram(int count)
        {
            var hist = GetHistogram();
            if (hist == null) throw new ArgumentNullException("array");
            long total = 0L;
            for (int i = 0; i < hist.Length; i++) total = checked(total + hist[i]);
            var trimmed = Velvilio.Volumes.Api.Array.TrimZeros(hist);
            var li = trimmed.Item1;
            var ri = trimmed.Item2;
            var values = trimmed.Item3;
            if (values == null) throw new ArgumentNullException("array");
            var relative = new double[values.Length];
            for (int i = 0; i < relative.Length; i++) relative[i] = (double)values[i] / (double)total;
            // Only shrinks: when count is at least the trimmed length, the values are returned
            // unchanged rather than upsampled. The last tuple item is always the untrimmed bin
            // count.
            if (count < relative.Length)
            {
                var downSampled = VolumeStoreUtils.Array.downSample(count, relative);
                return Tuple.Create(downSampled, li, ri, hist.Length);
            }
            else
            {
                return Tuple.Create(relative, li, ri, hist.Length);
            }
        }

        /// <summary>
        /// Writes one image per Z slice into folder. An explicit extension replaces the one in the
        /// format. Otherwise a format without an extension gets ".png", so "slice_{0}" becomes
        /// "slice_{0}.png".
        /// </summary>
        public void SaveSlices(string folder, [OptionalArgument] FSharpOption<string> format = null, [OptionalArgument] FSharpOption<string> extension = null)
        {
            var s = Size;
            var fmt = format != null ? format.Value : "{0}";
            string fileFormat;
            if (extension != null)
            {
                fileFormat = Path.ChangeExtension(fmt, extension.Value);
            }
            else
            {
                var ext = Path.GetExtension(fmt);
                if (string.Equals(ext, "")) fileFormat = Path.ChangeExtension(fmt, ".png");
                else fileFormat = fmt;
            }

            // Zero-padding width is ceil(log10(Z)): 100 slices give "00" (indices 00..99), 250
            // give "000". With Z = 1 (or no slices) the pad is empty and plain numbers are written.
            var pad = new string('0', s.Z > 0 ? (int)Math.Ceiling(Math.Log10((double)s.Z)) : 0);

            // A single image is reused for every slice, so ReadSliceZ must overwrite all of its
            // pixels each time.
            var dst = PixImage.Create(Format, (long)s.X, (long)s.Y);
            for (int i = 0; i < s.Z; i++)
            {
                ReadSliceZ(i, dst);
                // With pad "000" and i = 7, this writes "slice_007.png". An empty pad leaves the
                // default number format.
                var fileName = string.Format(fileFormat, i.ToString(pad));
                var path = Path.Combine(folder, fileName);
                dst.SaveAsImage(path);
            }
        }

        public PixImage GetSliceX(int x)
        {
            // An X slice spans Y by Z, so the image width is Size.Y and its height is Size.Z.
            // GetSliceY and GetSliceZ follow the same pattern with their remaining two axes.
            var img = PixImage.Create(Format, (long)Size.Y, (long)Size.Z);
            ReadSliceX(x, img);
            return img;
        }

        public PixImage GetSliceY(int y)
        {
            var img = PixImage.Create(Format, (long)Size.X, (long)Size.Z);
            ReadSliceY(y, img);
            return img;
        }

        public PixImage GetSliceZ(int z)
        {
            var img = PixImage.Create(Format, (long)Size.X, (long)Size.Y);
            ReadSliceZ(z, img);
            return img;
        }

        public static VolumeData Open(VolumeInfo info)
        {
            var creator = creators.GetOrAdd(info.Format.Type, t =>
            {
                // Looks up the non-public static generic method open0 by name. Renaming it, or
                // changing its signature away from VolumeInfo -> VolumeData, makes this fail at
                // run time instead of at compile time.
                var genericMethod = typeof(VolumeData).GetMethod("open0", BindingFlags.NonPublic | BindingFlags.Static);
                var m = genericMethod.MakeGenericMethod(t);
                var f = (Func<VolumeInfo, VolumeData>)m.CreateDelegate(typeof(Func<VolumeInfo, VolumeData>));
                return FuncConvert.FromFunc(f);
            });

            return creator.Invoke(info);
        }

        public static ProcList<TMsg, Unit> OpenProc<TMsg>(VolumeInfo info, FSharpFunc<VolumeData, TMsg> fin, FSharpFunc<Exception, TMsg> error,
                                                          [OptionalArgument] FSharpOption<FSharpFunc<double, TMsg>> progress = null)
        {
            // Keyed by message type and element type. The cached delegate works on boxed messages
            // so one generic instantiation serves any TMsg, and its messages are cast back to
            // TMsg.
            var creator = creatorsProc.GetOrAdd(Tuple.Create(typeof(TMsg), info.Format.Type), key =>
            {
                var genericMethod = typeof(VolumeData).GetMethod("openProcScheduler0", BindingFlags.NonPublic | BindingFlags.Static);
                var m = genericMethod.MakeGenericMethod(key.Item2);
                var f = (Func<VolumeInfo, FSharpFunc<VolumeData, object>, FSharpOption<FSharpFunc<double, object>>, FSharpFunc<Exception, object>, object>)
                    m.CreateDelegate(typeof(Func<VolumeInfo, FSharpFunc<VolumeData, object>, FSharpOption<FSharpFunc<double, object>>, FSharpFunc<Exception, object>, object>));
                return FuncConvert.FromFunc(f);
            });

            // The caller's callbacks are wrapped to return object so they match the boxed delegate
            // cached for any TMsg.
            var boxedFin = FSharpFunc<VolumeData, object>.FromConverter(v => (object)fin.Invoke(v));
            var boxedProgress =
                progress != null
                    ? FSharpOption<FSharpFunc<double, object>>.Some(FSharpFunc<double, object>.FromConverter(p => (object)progress.Value.Invoke(p)))
                    : null;
            var boxedError = FSharpFunc<Exception, object>.FromConverter(e => (object)error.Invoke(e));

            // The resulting boxed ProcList is mapped back to TMsg by a cast. This cast succeeds
            // because every boxed message came from one of the three wrappers above.
            return ProcListModule.map(FSharpFunc<object, TMsg>.FromConverter(o => (TMsg)o), (ProcList<object, Unit>)creator.Invoke(info).Invoke(boxedFin).Invoke(boxedProgress).Invoke(boxedError));
        }

        public static VolumeData Create(Aardvark.Rendering.TextureFormat fmt, V3i size)
        {
            return getCtor(fmt).Invoke(size);
        }

        /// <summary>
        /// With true, isDisposed makes Release run at most once, however often Dispose is called.
        /// With false, only a warning is logged and Release is not called.
        /// </summary>
        internal void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (!isDisposed)
                {
                    isDisposed = true;
                    Release();
                }

                GC.SuppressFinalize(this);
            }
            else
            {
                Log.Warn("[Volume] GC found leaking Volume");
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        // INativeTexture impl.
        T INativeTextureData.Use<T>(FSharpFunc<nint, T> action) => action.Invoke(Pointer);
        V3i INativeTextureData.Size => Size;
        long INativeTextureData.SizeInBytes => SizeInBytes;

        bool ITexture.WantMipMaps => false;

        int INativeTexture.Count => 1;
        int INativeTexture.MipMapLevels => 1;
        TextureDimension INativeTexture.Dimension => TextureDimension.Texture3D;
        Aardvark.Rendering.TextureFormat INativeTexture.Format => TextureFormat;

        /// <summary>
        /// The volume is its own only piece of data: with Count and MipMapLevels both 1, only slice
        /// 0 and level 0 exist, and any other index throws.
        /// </summary>
        INativeTextureData INativeTexture.this[int slice, int level]
        {
            get
            {
                if (slice != 0) throw new Exception(string.Format("[Volume] cannot access slice {0}", slice));
                if (level != 0) throw new Exception(string.Format("[Volume] cannot access level {0}", level));
                return this;
            }
        }

        void IDisposable.Dispose()
        {
            Dispose(true);
        }
    }
}
