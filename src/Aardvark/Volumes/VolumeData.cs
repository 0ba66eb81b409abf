/*
 * Holds a volume of element type a in native memory, viewed as a four-dimensional tensor indexed
 * by x, y, z and channel. Reading an intensity window, downsampling, cropping, slicing into images
 * and copying out all work on that tensor, and Downsample and Crop each return a fresh volume with
 * the same colour format. Release hands the memory back through the stored free callback. Brick<a>
 * pairs a block of tensor data with statistics that WithStats computes from the block's interior.
 * VolumeImportConfig bundles the import options behind lowercase read-only properties.
 */
namespace Aardvark.Volumes;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using Aardvark.Base;
using Aardvark.Rendering;
using App.TextureAtlas;
using FSharp.Data.Adaptive;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;

[Serializable]
public partial class VolumeData<a> : VolumeData
{
    internal V3d voxelSize;
    internal V3i size;
    internal nint pointer;
    internal FSharpFunc<Unit, Unit> free;
    internal Col.Format format;

    /// <summary>
    /// Static in a generic class, so one interpolation function is built lazily for each element
    /// type and shared by every Downsample call on that type.
    /// </summary>
    internal static Lazy<FSharpFunc<double, FSharpFunc<a, FSharpFunc<a, a>>>> lerp = LazyExtensions.Create(VolumeDataCounters.LerpFactory<a>.Instance);

    internal int channels;
    internal long sizeInBytes;
    internal PixFormat pixFormat;
    internal TextureFormat textureFormat;
    internal NativeTensor4<a> tensor;
    /// <summary>
    /// In F#, a null option is None.
    /// </summary>
    internal FSharpOption<long[]> histo = null;
    internal FSharpOption<Tuple<V3i, TextureAtlasSlot[]>> slots = null;
    internal FSharpOption<double> otsu = null;

    public override V3d VoxelSize => voxelSize;

    public override Range1d GetInterval(double percent)
    {
        var hist = this.GetHistogram();
        // The count starts from the voxel count, so the histogram is assumed to sum to
        // Size.X*Size.Y*Size.Z; the long cast keeps the product from overflowing int.
        var totalCount = (long)Size.X * Size.Y * Size.Z;
        var total = totalCount;
        var l = hist.Length - 1;
        var cutoff = percent * totalCount;
        var s = 0;
        // Trims bins from both ends, always dropping the end with fewer voxels (the upper end on a
        // tie), until at most percent of the voxels remain. Example: hist [5,1,1,3], percent 0.5
        // gives cutoff 5; the upper bins 3, 1 and 1 are dropped, total falls 10→7→6→5, and the
        // result is (0/4, 0/4).
        while (s <= l && total > cutoff)
        {
            var a = hist[s];
            var b = hist[l];

            if (a < b)
            {
                s += 1;
                total -= a;
            }
            else
            {
                l -= 1;
                total -= b;
            }
        }
        // Bin indices are divided by the bin count, giving bounds as fractions of the histogram
        // range in [0,1).
        return new Range1d((double)s / hist.Length, (double)l / hist.Length);
    }

    public NativeTensor4<a> Tensor => tensor;
    public override Type ValueType => typeof(a);
    public override V3i Size => size;
    public override PixFormat Format => pixFormat;
    public override TextureFormat TextureFormat => textureFormat;

    public override void Release() => free.Invoke(null);
    public override nint Pointer => pointer;
    public override long SizeInBytes => sizeInBytes;

    public override VolumeData Downsample(V3i dstSize)
    {
        // Only shrinking is supported; a target larger than the source on any axis throws.
        if (Vec.AnyGreater(dstSize, size))
        {
            throw new Exception("[Volume] upsampling not implemented");
        }
        var result = new VolumeData<a>(dstSize, this.format);
        var srcTensor = this.tensor;
        var dstTensor = result.tensor;
        FSharpFunc<double, FSharpFunc<a, FSharpFunc<a, a>>> interpolateFun = lerp.Value;
        // Blits the whole normalized range 0..1 of the source onto the destination and uses lerp
        // to interpolate between samples.
        srcTensor.BlitTo(dstTensor, V4d.Zero, V4d.One, interpolateFun);
        return result;
    }
    public override VolumeData Crop(V3i offset, V3i s)
    {
        // The region must start at or above zero and end at or within size on every axis.
        if (Vec.AnySmaller(offset, 0) || Vec.AnyGreater(offset + s, size))
        {
            // Builds a failwithf-style formatter that is applied to size, offset and s, so the
            // message reports the volume size and the requested region.
            var fail = PrintfModule.PrintFormatToStringThenFail<FSharpFunc<V3i, FSharpFunc<V3i, FSharpFunc<V3i, Unit>>>, Unit>(
                new PrintfFormat<FSharpFunc<V3i, FSharpFunc<V3i, FSharpFunc<V3i, Unit>>>, Unit, string, Unit, Tuple<V3i, V3i, V3i>>("[Volume] crop region out of bounds { size = %A; range = { offset = %A; size = %A } }"));
            FSharpFunc<V3i, V3i>.InvokeFast<V3i, Unit>(new VolumeDataCounters.CropErrorReporter(fail), size, offset, s);
        }
        var result = new VolumeData<a>(s, this.format);
        // Offset 0 and extent channels on the fourth axis keep every channel of the cropped
        // region.
        var sliceTensor = tensor.SubTensor4(new V4i(offset, 0), new V4i(s, channels));
        VolumeStoreUtils.NativeTensor4.copyFast<a>(sliceTensor, result.tensor);
        return result;
    }

    public override void ReadSliceX(int x, PixImage dst)
    {
        // The cast throws InvalidCastException if the image's element type is not a.
        var image = (PixImage<a>)dst;
        var volume = image.Volume;
        // The reader gets native access to the image's volume and copies slice x of this volume
        // into it; the Y and Z variants below work the same way on their axes.
        NativeVolume<a>.Using<Unit>(volume, new VolumeDataCounters.SliceXReader<a>(this, x));
    }

    public override void ReadSliceY(int y, PixImage dst)
    {
        var image = (PixImage<a>)dst;
        var volume = image.Volume;
        NativeVolume<a>.Using<Unit>(volume, new VolumeDataCounters.SliceYReader<a>(this, y));
    }

    public override void ReadSliceZ(int z, PixImage dst)
    {
        var image = (PixImage<a>)dst;
        var volume = image.Volume;
        NativeVolume<a>.Using<Unit>(volume, new VolumeDataCounters.SliceZReader<a>(this, z));
    }

    public override void CopyTo(nint dst, Tensor4Info info)
    {
        // Wraps foreign memory without checks, so the caller must make sure info describes a
        // region that dst really holds.
        var dstData = new NativeTensor4<a>(dst, info);
        VolumeStoreUtils.NativeTensor4.copyFast<a>(this.tensor, dstData);
    }

    internal static ProcList<msg, Unit> OpenProc<msg>(VolumeInfo info, FSharpFunc<VolumeData, object> fin, FSharpOption<FSharpFunc<double, object>> progress, FSharpFunc<Exception, object> error)
    {
        return ProcListModule.delay<msg, Unit>(new VolumeDataCounters.VolumeOpener2<a, msg>(info, fin, progress, error));
    }

    public void SetByCoord(FSharpFunc<V4d, a> value)
    {
        tensor.SetByCoord(value);
    }

    /// <summary>
    /// Integer division rounded up, e.g. ceilDiv(10, 4) = 3 and ceilDiv(8, 4) = 2; b = 0 throws
    /// DivideByZeroException.
    /// </summary>
    internal static int ceilDiv(int c, int b)
    {
        return (c % b == 0) ? c / b : 1 + (c / b);
    }

    /// <summary>
    /// Lists every cell of a count-sized grid with x varying fastest, e.g. count (2,1,2) gives
    /// (0,0,0), (1,0,0), (0,0,1), (1,0,1).
    /// </summary>
    internal static V3i[] create3d(V3i count)
    {
        var result = new V3i[count.X * count.Y * count.Z];
        var i = 0;
        for (int z = 0; z < count.Z; z++)
            for (int y = 0; y < count.Y; y++)
                for (int x = 0; x < count.X; x++)
                    result[i++] = new V3i(x, y, z);
        return result;
    }
}

[Serializable]
public struct Brick<a> : IEquatable<Brick<a>>
{
    /// <summary>
    /// Brick data may include a border around the size-sized interior, which WithStats skips.
    /// </summary>
    internal Tensor4<a> Data;
    internal V3i size;
    internal double vmin;
    internal double vmax;
    internal double avg;
    internal double stddev;
    internal Box3i box;

    public Brick(
        Tensor4<a> t,
        V3i size,
        double vmin,
        double vmax,
        double avg,
        double stddev,
        Box3i box
    )
    {
        this.Data = t;
        this.size = size;
        this.vmin = vmin;
        this.vmax = vmax;
        this.avg = avg;
        this.stddev = stddev;
        this.box = box;
    }

    public double Min => this.vmin;
    public double Max => this.vmax;
    public double Average => this.avg;
    public double StdDev => this.stddev;
    public Tensor4<a> Tensor => this.Data;
    public V3i Size => this.size;
    public Box3i Box => this.box;

    public Brick<a> WithStats(V3i border)
    {
        var size = this.size;
        // Takes only channel 0 of the interior, starting at border in each axis and spanning size.
        var dstTensor = this.Data.SubTensor4(new V4i(border, 0), new V4i(size, 1));
        // The statistics tuple comes back ordered min, max, average, standard deviation, box.
        var tup = NativeTensor4<a>.Using<Tuple<double, double, double, double, Box3i>>(dstTensor, BrickClosures.VolumeStatistics<a>.Instance);
        var box = tup.Item5;
        var stddev = tup.Item4;
        var avg = tup.Item3;
        var vmax = tup.Item2;
        var vmin = tup.Item1;
        // Returns a new brick sharing the same Data; only the statistics change.
        return new Brick<a>(this.Data, size, vmin, vmax, avg, stddev, box);
    }

    public bool Equals(Brick<a> obj)
    {
        // Equality, and the hash code below, cover the tensor together with all statistics and the
        // box.
        return EqualityComparer<Tensor4<a>>.Default.Equals(this.Data, obj.Data)
            && this.size.Equals(obj.size)
            && this.vmin.Equals(obj.vmin)
            && this.vmax.Equals(obj.vmax)
            && this.avg.Equals(obj.avg)
            && this.stddev.Equals(obj.stddev)
            && this.box.Equals(obj.box);
    }

    public override bool Equals(object obj)
    {
        return obj is Brick<a> other && Equals(other);
    }

    public override int GetHashCode()
    {
        return HashCode.Combine(Data, size, vmin, vmax, avg, stddev, box);
    }
}

[Serializable]
public sealed class VolumeImportConfig
{
    /// <summary>
    /// The public lowercase properties read through to the hidden fields below, which the debugger
    /// view hides.
    /// </summary>
    public VolumeInfo info => Source;
    public FSharpOption<V3i> brickSize => BrickSizeValue;
    public FSharpOption<V3i> border => BorderValue;
    public bool minMax => ComputeMinMax;
    public bool filterNan => FilterNaNs;
    public bool compress => CompressData;
    public FSharpFunc<double, Unit> progress => ProgressCallback;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal VolumeInfo Source;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal FSharpOption<V3i> BrickSizeValue;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal FSharpOption<V3i> BorderValue;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal bool ComputeMinMax;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal bool FilterNaNs;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal bool CompressData;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal FSharpFunc<double, Unit> ProgressCallback;

    public VolumeImportConfig(VolumeInfo info, FSharpOption<V3i> brickSize, FSharpOption<V3i> border, bool minMax, bool filterNan, bool compress, FSharpFunc<double, Unit> progress)
    {
        Source = info;
        BrickSizeValue = brickSize;
        BorderValue = border;
        ComputeMinMax = minMax;
        FilterNaNs = filterNan;
        CompressData = compress;
        ProgressCallback = progress;
    }

    public override string ToString()
    {
        // The %+A format prints the object in F# structured form, including field names.
        return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<VolumeImportConfig, string>>(new PrintfFormat<FSharpFunc<VolumeImportConfig, string>, Unit, string, string, VolumeImportConfig>("%+A")).Invoke(this);
    }
}
