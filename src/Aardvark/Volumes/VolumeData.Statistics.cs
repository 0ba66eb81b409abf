namespace Aardvark.Volumes;

using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Aardvark.Base;
using Aardvark.Rendering;
using App.TextureAtlas;
using FSharp.Data.Adaptive;
using Microsoft.FSharp.Core;

public partial class VolumeData<a>
{
    /// <summary>
    /// A zeroed volume in native memory: x fastest, then y, then z, with the channels of format
    /// interleaved per voxel.
    /// </summary>
    public VolumeData(V3i size, Col.Format format)
    {
        this.size = size;
        this.format = format;
        voxelSize = V3d.One;
        channels = Math.Max(1, format.ChannelCount());
        pixFormat = new PixFormat(typeof(a), format);
        textureFormat = VolumeImporter.Helpers.toTextureFormat(pixFormat);
        sizeInBytes = (long)size.X * size.Y * size.Z * channels * Marshal.SizeOf(typeof(a));
        var ptr = VolumeDataDiagnostic.alloc(sizeInBytes);
        for (long o = 0; o < sizeInBytes; o += int.MaxValue)
            unsafe { new Span<byte>((void*)(ptr + (nint)o), (int)Math.Min(int.MaxValue, sizeInBytes - o)).Clear(); }
        pointer = ptr;
        tensor = new NativeTensor4<a>(ptr, Tensor4Info.Interleaved(new V4l(size.X, size.Y, size.Z, channels)));
        var bytes = sizeInBytes;
        free = FSharpFunc<Unit, Unit>.FromConverter(_ =>
        {
            Marshal.FreeHGlobal(ptr);
            VolumeDataCounters.volumeDataInstances.contents--;
            VolumeDataCounters.bytesAllocated.contents -= bytes;
            return null;
        });
        VolumeDataCounters.volumeDataInstances.contents++;
        VolumeDataCounters.bytesAllocated.contents += sizeInBytes;
    }

    /// <summary>Writes the voxels as they lie in memory: x fastest, channels interleaved.</summary>
    public override void SaveRawFile(string file)
    {
        using (var fs = new FileStream(file, FileMode.Create, FileAccess.Write))
        {
            var buffer = new byte[1 << 20];
            for (long o = 0; o < sizeInBytes; o += buffer.Length)
            {
                var n = (int)Math.Min(buffer.Length, sizeInBytes - o);
                Marshal.Copy(pointer + (nint)o, buffer, 0, n);
                fs.Write(buffer, 0, n);
            }
        }
    }

    /// <summary>Counts of the first channel over the bins of the element type; computed once.</summary>
    public override long[] GetHistogram()
    {
        if (histo != null) return histo.Value;
        var hist = new long[VolumeStoreUtils.Histo<a>.BinCount];
        var t = tensor;
        for (long z = 0; z < size.Z; z++)
            for (long y = 0; y < size.Y; y++)
                for (long x = 0; x < size.X; x++) hist[VolumeStoreUtils.Histo<a>.ToIndex(t[x, y, z, 0])]++;
        histo = FSharpOption<long[]>.Some(hist);
        return hist;
    }

    /// <summary>Otsu threshold of the histogram, as a fraction of the bin count; computed once.</summary>
    public override double GetOtsuThreshold()
    {
        if (otsu != null) return otsu.Value;
        var v = Otsu.compute(GetHistogram());
        otsu = FSharpOption<double>.Some(v);
        return v;
    }

    /// <summary>
    /// One slot per brick of brickSize (x fastest): its voxel region, that region in 0..1 volume
    /// coordinates, index, id, size, value statistics of the first channel and the box of voxels
    /// above the cut-off; computed once per brick size.
    /// </summary>
    public override TextureAtlasSlot[] GetTextureAtlasSlots(V3i brickSize)
    {
        if (slots != null && slots.Value.Item1.Equals(brickSize)) return slots.Value.Item2;
        var count = VolumeStoreUtils.ceilDiv3(size, brickSize);
        var ids = create3d(count);
        var result = new TextureAtlasSlot[ids.Length];
        for (int i = 0; i < ids.Length; i++)
        {
            var id = ids[i];
            var min = id * brickSize;
            var s = V3i.Min(brickSize, size - min);
            var stats = BrickClosures.VolumeStatistics<a>.Instance.Invoke(tensor.SubTensor4(new V4i(min, 0), new V4i(s, 1)));
            var content = stats.Item5.IsInvalid || stats.Item5.Min.X < 0 ? Box3d.Invalid : new Box3d(new V3d(stats.Item5.Min + min), new V3d(stats.Item5.Max + min + 1));
            var bounds = new Box3d(new V3d(min), new V3d(min + s));
            var vs = new V3d(size);
            result[i] = new TextureAtlasSlot(bounds, new Box3d(bounds.Min / vs, bounds.Max / vs), i, id, s, stats.Item1, stats.Item2, stats.Item3, stats.Item4, content);
        }
        slots = FSharpOption<Tuple<V3i, TextureAtlasSlot[]>>.Some(Tuple.Create(brickSize, result));
        return result;
    }

    /// <summary>Sets the cached statistics without computing them (for data whose statistics are known).</summary>
    public override void UnsafeSetStats(V3i brickSize, long[] hist, TextureAtlasSlot[] slots, double otsu)
    {
        histo = FSharpOption<long[]>.Some(hist);
        this.slots = FSharpOption<Tuple<V3i, TextureAtlasSlot[]>>.Some(Tuple.Create(brickSize, slots));
        this.otsu = FSharpOption<double>.Some(otsu);
    }
}

public abstract partial class VolumeData
{
    /// <summary>Reads info's voxels (raw file or slice images) into a new volume of element type T.</summary>
    internal static VolumeData open0<T>(VolumeInfo info) => openWithProgress<T>(info, null);

    /// <summary>Like open0, reporting the fraction of slices read after each slice.</summary>
    internal static VolumeData openWithProgress<T>(VolumeInfo info, Action<double> progress)
    {
        var size = info.Size;
        var result = new VolumeData<T>(size, info.Format.Format);
        try
        {
            var sliceBytes = (long)size.X * size.Y * result.channels * Marshal.SizeOf(typeof(T));
            if (info.Source is VolumeDataSource.Raw raw)
            {
                using (var fs = new FileStream(raw.Item, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    var buffer = new byte[sliceBytes];
                    for (int z = 0; z < size.Z; z++)
                    {
                        var read = 0;
                        while (read < buffer.Length)
                        {
                            var n = fs.Read(buffer, read, buffer.Length - read);
                            if (n <= 0) throw new VolumeStoreUtils.StreamTooShort();
                            read += n;
                        }
                        Marshal.Copy(buffer, 0, result.pointer + (nint)(z * sliceBytes), buffer.Length);
                        progress?.Invoke((z + 1.0) / size.Z);
                    }
                }
            }
            else
            {
                var files = ((VolumeDataSource.Slices)info.Source).Item;
                for (int z = 0; z < size.Z; z++)
                {
                    var img = PixImage.Load(files[z]);
                    var typed = img as PixImage<T> ?? (PixImage<T>)img.GetType().GetMethod("ToPixImage").MakeGenericMethod(typeof(T)).Invoke(img, null);
                    if (typed.Size.X != size.X || typed.Size.Y != size.Y || typed.ChannelCount != result.channels)
                        throw new Exception(string.Format("[Volume] slice {0} does not match the volume", files[z]));
                    var h = GCHandle.Alloc(typed.Data, GCHandleType.Pinned);
                    try
                    {
                        unsafe { Buffer.MemoryCopy((void*)h.AddrOfPinnedObject(), (void*)(result.pointer + (nint)(z * sliceBytes)), sliceBytes, sliceBytes); }
                    }
                    finally { h.Free(); }
                    progress?.Invoke((z + 1.0) / size.Z);
                }
            }
        }
        catch (Exception)
        {
            result.Dispose();
            throw;
        }
        return result;
    }

    /// <summary>The boxed OpenProc of element type T, for OpenProc's cache.</summary>
    internal static object openProcScheduler0<T>(VolumeInfo info, FSharpFunc<VolumeData, object> fin, FSharpOption<FSharpFunc<double, object>> progress, FSharpFunc<Exception, object> error) =>
        VolumeData<T>.OpenProc<object>(info, fin, progress, error);

    /// <summary>Constructor of volumes of texture format fmt, built once per format.</summary>
    internal static FSharpFunc<V3i, VolumeData> getCtor(TextureFormat fmt) =>
        ctors.GetOrAdd(fmt, f =>
        {
            var pf = TextureAtlasSlotUtils.FormatMap.Invoke(f);
            var ctor = typeof(VolumeData<>).MakeGenericType(pf.Type).GetConstructor(new[] { typeof(V3i), typeof(Col.Format) });
            return FSharpFunc<V3i, VolumeData>.FromConverter(s => (VolumeData)ctor.Invoke(new object[] { s, pf.Format }));
        });
}

/// <summary>
/// One brick of a volume as the texture atlas sees it: its voxel region, that region in 0..1
/// volume coordinates, index, id, size, value statistics and the box of its visible content.
/// </summary>
[Serializable]
[CompilationMapping(SourceConstructFlags.RecordType)]
public sealed class TextureAtlasSlot : IEquatable<TextureAtlasSlot>, IStructuralEquatable
{
    internal Box3d bounds;
    internal Box3d textureBounds;
    internal int index;
    internal V3i id;
    internal V3i size;
    internal double min;
    internal double max;
    internal double average;
    internal double stdDev;
    internal Box3d content;

    public TextureAtlasSlot(Box3d bounds, Box3d textureBounds, int index, V3i id, V3i size, double min, double max, double average, double stdDev, Box3d content)
    {
        this.bounds = bounds;
        this.textureBounds = textureBounds;
        this.index = index;
        this.id = id;
        this.size = size;
        this.min = min;
        this.max = max;
        this.average = average;
        this.stdDev = stdDev;
        this.content = content;
    }

    public Box3d Bounds => bounds;
    public Box3d TextureBounds => textureBounds;
    public int Index => index;
    public V3i Id => id;
    public V3i Size => size;
    public double Min => min;
    public double Max => max;
    public double Average => average;
    public double StdDev => stdDev;
    public Box3d Content => content;

    public int GetHashCode(IEqualityComparer comp) => TextureAtlasSlotUtils.HashSlot(comp, this, null);
    public override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);
    public bool Equals(object obj, IEqualityComparer comp) => obj is TextureAtlasSlot o && TextureAtlasSlotUtils.EqualSlots(this, o, comp, null);
    public bool Equals(TextureAtlasSlot obj) => !(obj is null) && TextureAtlasSlotUtils.AreSlotsEquivalent(this, obj, null);
    public override bool Equals(object obj) => Equals(obj as TextureAtlasSlot);
}
