using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Aardvark.Base;
using Aardvark.Volumes;
using K4os.Compression.LZ4;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;

namespace App.TextureAtlas
{
    internal static partial class BrickClosures
    {
        /// <summary>
        /// Sums the bins of arr into count bins of (nearly) equal width: bin i of arr goes to bin
        /// i * count / arr.Length. For example 8 bins into 2 gives the sums of bins 0-3 and 4-7.
        /// </summary>
        internal static double[] SumBins(double[] arr, double[] src, int count)
        {
            var result = new double[count];
            for (int i = 0; i < src.Length; i++) result[(int)((long)i * count / src.Length)] += src[i];
            return result;
        }

        /// <summary>All XY brick ids of a level.</summary>
        internal static IEnumerable<V2i> XYIds(V3i count)
        {
            for (int y = 0; y < count.Y; y++)
                for (int x = 0; x < count.X; x++) yield return new V2i(x, y);
        }

        /// <summary>
        /// The bricks that a region (srcOffset, size) touches, each mapped to (brick id, read offset,
        /// write offset, extent) by mapper.
        /// </summary>
        internal static Tuple<V3i, V3i, V3i, V3i>[] RegionBricks(V3i realBrickSize, V3i srcOffset, V3i size, FSharpFunc<V3i, Tuple<V3i, V3i, V3i, V3i>> mapper)
        {
            var first = srcOffset / realBrickSize;
            var end = VolumeStoreUtils.ceilDiv3(srcOffset + size, realBrickSize);
            var n = end - first;
            var result = new List<Tuple<V3i, V3i, V3i, V3i>>();
            for (int z = 0; z < n.Z; z++)
                for (int y = 0; y < n.Y; y++)
                    for (int x = 0; x < n.X; x++) result.Add(mapper.Invoke(new V3i(x, y, z)));
            return result.ToArray();
        }

        /// <summary>
        /// Brick counts and level offsets of a dense store. Levels follow the histogram, each
        /// holding all its bricks.
        /// </summary>
        internal static void InitializeBricks<T>(VolumeStore<T> @this, V3i brickSize, Unit unitVar)
        {
            var levels = @this.header.Levels;
            var size = new FSharpRef<V3i>(@this.header.Size);
            @this.levelBrickCount = new V3i[levels];
            for (int l = 0; l < levels; l++) @this.levelBrickCount[l] = BrickCountFor(@this, HalveSizeRef(size, l));
            var offset = new FSharpRef<long>(Marshal.SizeOf(typeof(VolumeStoreUtils.VolumeStoreHeader)) + 8L * @this.header.HistogramCnt);
            @this.levelOffsets = new long[levels];
            for (int l = 0; l < levels; l++) @this.levelOffsets[l] = AdvanceLevelOffset(@this, offset, l);
        }

        /// <summary>
        /// Read loop of a sparse store: takes requests until the queue is completed, reads and
        /// decompresses each brick and hands it, pinned, to the request's completion.
        /// </summary>
        internal static void ReadThread<a>(SparseVolumeStore<a> @this, V3i brickSize, Unit unitVar)
        {
            var hs = Marshal.SizeOf(typeof(VolumeStoreUtils.BrickHeader));
            var stored = brickSize + 2 * @this.border;
            var dataBytes = stored.X * stored.Y * stored.Z * @this.storeChannels * Marshal.SizeOf(typeof(a));
            foreach (var request in @this.requests.GetConsumingEnumerable())
            {
                var completion = request.Item3;
                Brick<a> brick;
                a[] data;
                try
                {
                    var level = request.Item1;
                    var id = request.Item2;
                    var count = @this.levelBrickCount[level];
                    var offset = @this.brickOffsets[level][id.X + count.X * (id.Y + count.Y * id.Z)];
                    var head = VolumeStore.ReadAt(@this.store, offset, hs + 4);
                    var bh = VolumeStore.ToBrickHeader(head, 0);
                    var length = BitConverter.ToInt32(head, hs);
                    data = new a[(long)stored.X * stored.Y * stored.Z * @this.storeChannels];
                    if (length > 0)
                    {
                        var block = VolumeStore.ReadAt(@this.store, offset + hs + 4, length);
                        var raw = new byte[dataBytes];
                        LZ4Codec.Decode(block, 0, length, raw, 0, dataBytes);
                        Buffer.BlockCopy(raw, 0, data, 0, dataBytes);
                    }
                    var tensor = new Tensor4<a>(data, Tensor4Info.Interleaved(new V4l(stored.X, stored.Y, stored.Z, @this.storeChannels)));
                    brick = new Brick<a>(tensor, bh.RealSize, bh.Min, bh.Max, bh.Average, bh.StdDev, bh.Box);
                    if (length > 0)
                        NativeTensor4<a>.Using(tensor, new TensorOkReporter<a>(completion, brick));
                    else
                        NativeTensor4<a>.Using(tensor, new TensorOkReporterAlt<a>(completion, brick));
                }
                catch (Exception e)
                {
                    completion.Invoke(FSharpResult<Tuple<Brick<a>, NativeTensor4<a>>, Exception>.NewError(e));
                }
            }
        }

        internal sealed partial class ReadThreadCrashLogger<a>
        {
            internal ReadThreadCrashLogger(SparseVolumeStore<a> store, V3i brickSize)
            {
                this.@this = store;
                this.brickSize = brickSize;
            }
        }

        [Serializable]
        internal sealed class VolumeDataReader : FSharpFunc<Unit, FSharpAsync<VolumeData>>
        {
            public VolumeStore x;
            public int level;
            public V3i srcOff;
            public VolumeData dst;

            internal VolumeDataReader(VolumeStore x, int level, V3i srcOff, VolumeData dst)
            {
                this.x = x;
                this.level = level;
                this.srcOff = srcOff;
                this.dst = dst;
            }

            /// <summary>Reads the region at srcOff, of dst's size, into dst, then returns dst.</summary>
            public override FSharpAsync<VolumeData> Invoke(Unit unitVar)
            {
                FSharpAsync<Unit> computation = FSharpAsync.AwaitTask(x.ReadVolumeDataAsync(CancellationToken.None, level, srcOff, dst, V3i.Zero, dst.Size));
                return AsyncPrimitives.MakeAsync(new BindVolumeDataStep(computation, new DeferredReturnVolumeDataStep(dst)));
            }
        }

        /// <summary>Continuation of a brick read: gives the filled volume, or rethrows the read's fault.</summary>
        [Serializable]
        internal sealed class DestinationSelector
        {
            public VolumeData vol;

            internal DestinationSelector(VolumeData vol)
            {
                this.vol = vol;
            }

            internal VolumeData Invoke(Task<BrickInfo> t)
            {
                var info = t.Result;
                return vol;
            }
        }
    }
}
