/*
 * Opens and reads volume store files, which begin with a header and a 64-bit histogram followed by
 * brick records. VolumeStore<T> uses a dense layout where each brick's offset is computed from its
 * index. SparseVolumeStore<T> instead reads a table holding one offset per brick. Both check that
 * the header's pixel format has element type T, cache the header fields, and answer brick, region
 * and z-slice reads with tasks. The dense store reads each brick on the thread pool under a lock
 * on the stream. The sparse store queues requests for two reader threads that call back completion
 * functions. VolumeStoreInfo reads just the header and histogram and closes the file again.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Aardvark.Base;
using App.TextureAtlas;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;

namespace Aardvark.Volumes
{
    public abstract partial class VolumeStore
    {
        /// <summary>Opener of dense stores (version 1) for element type t, built once per type.</summary>
        internal static FSharpFunc<FileStream, VolumeStore> getCreator(Type t) =>
            creators.GetOrAdd(t, BrickClosures.VolumeStoreEmitter.Invoke);

        /// <summary>Opener of sparse stores (versions 2 to 4) for element type t, built once per type.</summary>
        internal static FSharpFunc<FileStream, VolumeStore> getCompressedCreator(Type t) =>
            compresseCcreators.GetOrAdd(t, BrickClosures.SparseVolumeStoreEmitter.Invoke);

        /// <summary>Importer (file, config) for element type t, built once per type; config.compress picks the store kind.</summary>
        internal static FSharpFunc<string, FSharpFunc<VolumeImportConfig, Unit>> getCompressedImporter(Type t) =>
            compressedImporters.GetOrAdd(t, BrickClosures.SparseStoreFactory.Invoke);

        /// <summary>Blocks until the brick, with its border, is read. A failed read surfaces as an AggregateException.</summary>
        public VolumeData GetBrickVolume(int level, V3i id) => GetBrickVolumeAsync(level, id).Result;

        public double GetOtsuThreshold() => BrickClosures.GetOtsuThreshold(this, null);

        /// <summary>
        /// Colour format of volumes read from a store: the input's, or for min/max stores the one
        /// with the store's channel count (value, minimum, maximum), so whole bricks fit.
        /// </summary>
        internal static Col.Format StoreFormat(PixFormat input, int storeChannels, int channels)
        {
            // Example: a one-channel input stored with three channels (value, minimum, maximum)
            // skips this line and asks for a three-channel format, so a whole brick fits in one
            // VolumeData.
            if (storeChannels == channels) return input.Format;
            var f = VglParser.tryGetFormat(storeChannels);
            // A null option is F#'s None, meaning no colour format exists for that channel count.
            if (f == null) throw new Exception(string.Format("[VolumeStore] no colour format with {0} channels", storeChannels));
            return f.Value;
        }

        /// <summary>Store header, histogram and where the data begins, read from an open stream.</summary>
        internal static Tuple<VolumeStoreUtils.VolumeStoreHeader, long[]> ReadHeader(Stream s)
        {
            // Rewinds first, so the header is read from the start whatever the stream's position
            // was. The stream is left just after the histogram, which the sparse constructor
            // relies on when it reads its offset table.
            s.Position = 0L;
            var header = VolumeStoreUtils.ReadStruct<VolumeStoreUtils.VolumeStoreHeader>(s);
            if (header.Magic != VolumeImporter.Helpers.StoreMagic) throw new Exception("not a volume-store");
            // Eight bytes per 64-bit bin; for example 256 bins take 2048 bytes, and a count of
            // zero gives an empty histogram.
            var bytes = new byte[8 * header.HistogramCnt];
            var read = 0;
            // Read may return fewer bytes than asked, so the loop repeats until every byte has
            // arrived, and a return of zero or less means the file ended early.
            while (read < bytes.Length)
            {
                var n = s.Read(bytes, read, bytes.Length - read);
                if (n <= 0) throw new VolumeStoreUtils.StreamTooShort();
                read += n;
            }
            var hist = new long[header.HistogramCnt];
            // Copies the raw bytes into the long array, so bins are taken in the machine's byte
            // order.
            Buffer.BlockCopy(bytes, 0, hist, 0, bytes.Length);
            return Tuple.Create(header, hist);
        }

        /// <summary>Reads exactly count bytes at offset under the stream lock.</summary>
        internal static byte[] ReadAt(FileStream s, long offset, int count)
        {
            var buffer = new byte[count];
            // Setting the position and reading must happen together: the dense store reads bricks
            // from thread-pool tasks that share this stream, and without the lock two reads could
            // move each other's position.
            lock (s)
            {
                s.Position = offset;
                var read = 0;
                while (read < count)
                {
                    var n = s.Read(buffer, read, count - read);
                    if (n <= 0) throw new VolumeStoreUtils.StreamTooShort();
                    read += n;
                }
            }
            return buffer;
        }

        /// <summary>
        /// Pins the array so PtrToStructure can read from offset; bytes must hold a full marshalled
        /// BrickHeader from offset on. The handle is freed even when marshalling throws.
        /// </summary>
        internal static VolumeStoreUtils.BrickHeader ToBrickHeader(byte[] bytes, int offset)
        {
            var h = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            try { return (VolumeStoreUtils.BrickHeader)Marshal.PtrToStructure(h.AddrOfPinnedObject() + offset, typeof(VolumeStoreUtils.BrickHeader)); }
            finally { h.Free(); }
        }
    }

    /// <summary>
    /// Dense store (version 1): header, histogram, then for each level from 0 up and each brick (x
    /// fastest) a BrickHeader followed by the raw brick with its border and all store channels.
    /// </summary>
    [Serializable]
    public class VolumeStore<T> : VolumeStore
    {
        internal FileStream store;
        internal VolumeStoreUtils.VolumeStoreHeader header;
        internal long[] histogram;
        internal PixFormat format;
        internal V3i realBrickSize;
        internal int border;
        internal int channels;
        internal int storeChannels;
        internal V3i[] levelBrickCount;
        internal long[] levelOffsets;
        /// <summary>
        /// Every dense record has this same length, which is what lets getBrickOffset compute a
        /// position without a table.
        /// </summary>
        internal int brickSizeInBytes;

        internal VolumeStore(FileStream fs)
        {
            store = fs;
            var hh = ReadHeader(fs);
            header = hh.Item1;
            histogram = hh.Item2;
            format = TextureAtlasSlotUtils.FormatMap.Invoke(header.Format);
            // A store whose pixel type differs from T is rejected through failf, which closes the
            // stream and throws with both type names.
            if (format.Type != typeof(T))
            {
                var fail = new BrickClosures.FailfFormatter<T> { @this = this }.Invoke(
                    new PrintfFormat<FSharpFunc<Type, FSharpFunc<Type, Unit>>, Unit, string, Unit, Tuple<Type, Type>>("[VolumeStore] store of %A opened as %A"));
                FSharpFunc<Type, Type>.InvokeFast(fail, format.Type, typeof(T));
            }
            realBrickSize = header.BrickSize;
            // Only the X component is read, so the same border width is used on all three axes.
            border = header.Border.X;
            channels = header.InputChannels;
            storeChannels = header.StoreChannels;
            var stored = realBrickSize + 2 * border;
            // Example: bricks of 32³ with border 1 are stored as 34³ = 39304 voxels. With three
            // store channels of 4-byte floats, that gives 471648 data bytes plus the header size.
            brickSizeInBytes = Marshal.SizeOf(typeof(VolumeStoreUtils.BrickHeader)) + stored.X * stored.Y * stored.Z * storeChannels * Marshal.SizeOf(typeof(T));
            new BrickClosures.VolumeBrickInvoker<T> { @this = this, brickSize = realBrickSize }.Invoke();
        }

        /// <summary>Formats a message and fails: the store's stream is closed and an exception with the message thrown.</summary>
        internal a failf<a, r>(PrintfFormat<a, Unit, string, r> format) =>
            PrintfModule.PrintFormatToStringThen(new BrickClosures.StoreFailFunc<T, r> { @this = this }, format);

        internal long getBrickOffset(int level, V3i id)
        {
            var c = levelBrickCount[level];
            // Linear index with x fastest, in long arithmetic so large stores don't overflow int.
            // Example: counts (4,4,2) and id (1,2,1) give 1 + 4·(2 + 4·1) = 25, so the record is
            // at levelOffsets[level] + 25·brickSizeInBytes.
            return levelOffsets[level] + ((long)id.X + (long)c.X * ((long)id.Y + (long)c.Y * id.Z)) * brickSizeInBytes;
        }

        /// <summary>Reads the brick record at offset: its header and data (border included).</summary>
        internal Task<Brick<T>> readBrick(long offset) => Task.Run(() =>
        {
            // The whole record, header and data, is fetched in one locked read.
            var bytes = ReadAt(store, offset, brickSizeInBytes);
            var bh = ToBrickHeader(bytes, 0);
            var stored = realBrickSize + 2 * border;
            var data = new T[(long)stored.X * stored.Y * stored.Z * storeChannels];
            var hs = Marshal.SizeOf(typeof(VolumeStoreUtils.BrickHeader));
            // Everything after the header is voxel data; Buffer.BlockCopy accepts only arrays of
            // primitive types, so T must be one.
            Buffer.BlockCopy(bytes, hs, data, 0, bytes.Length - hs);
            // The interleaved layout matches the file, with all store channels of a voxel stored
            // next to each other.
            var tensor = new Tensor4<T>(data, Tensor4Info.Interleaved(new V4l(stored.X, stored.Y, stored.Z, storeChannels)));
            return new Brick<T>(tensor, bh.RealSize, bh.Min, bh.Max, bh.Average, bh.StdDev, bh.Box);
        });

        public override int Levels => header.Levels;
        public override V3i Size => header.Size;
        public override V3i BrickSize => realBrickSize;
        public override int Border => border;
        public override PixFormat Format => format;
        public override Aardvark.Rendering.TextureFormat TextureFormat => header.Format;
        public override long[] Histogram => histogram;
        public override int InputChannels => channels;
        public override int StoreChannels => storeChannels;
        public override Type ValueType => typeof(T);
        public override void Release() => store.Dispose();
        public override V3i GetBrickCount(int level) => levelBrickCount[level];
        public override VolumeData CreateVolumeData(V3i size) => new VolumeData<T>(size, StoreFormat(format, storeChannels, channels));

        /// <summary>
        /// The tensor is cast through object, so T1 must be T, or the cast throws
        /// InvalidCastException.
        /// </summary>
        public override Task<BrickInfo> ReadBrickAsync<T1>(int level, V3i id, NativeTensor4<T1> dst) =>
            TaskModule.map(new BrickClosures.BrickInfoFunc<T>(this, level, id, (NativeTensor4<T>)(object)dst), readBrick(getBrickOffset(level, id)));

        public override Task<BrickInfo> ReadBrickInfo(int level, V3i id) =>
            TaskModule.map(new BrickClosures.BrickInfoFactory<T>(this, level, id), readBrick(getBrickOffset(level, id)));

        public override Task<BrickInfo> ReadBrickVolumeDataAsync(int level, V3i id, VolumeData dst) =>
            ReadBrickAsync(level, id, ((VolumeData<T>)dst).tensor);

        public override Task ReadVolumeDataAsync(CancellationToken ct, int level, V3i srcOffset, VolumeData dst, V3i dstOffset, V3i dstSize)
        {
            // Lists the bricks that overlap the region, starting at the brick that holds srcOffset
            // and ending at srcOffset + dstSize, each mapped to its source and destination window.
            var bricks = BrickClosures.RegionBricks(realBrickSize, srcOffset, dstSize, new BrickClosures.BrickRegionMapper<T>(this, srcOffset, dstOffset, srcOffset / realBrickSize, srcOffset + dstSize));
            var loop = new BrickClosures.BrickLoopAsync<T>(this, level, (VolumeData<T>)dst, bricks);
            // The copy loop runs as an F# async started with ct, so cancelling the token stops the
            // reads still to come.
            return FSharpAsync.StartAsTask(ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(loop), null, FSharpOption<CancellationToken>.Some(ct));
        }

        public override Task ReadZSliceAsync(int level, int z, PixImage dst)
        {
            var count = levelBrickCount[level];
            // Splits z into a brick layer and a slice inside it; for example z = 70 with brick
            // depth 32 gives layer 2, slice 6.
            var load = new BrickClosures.BrickLoadFunc<T>(this, level, (PixImage<T>)dst, z / realBrickSize.Z, z % realBrickSize.Z);
            // Loads the slice from every brick in that layer at once; the task ends when all of
            // them have.
            return Task.WhenAll(BrickClosures.XYIds(count).Select(id => load.Invoke(id)));
        }
    }

    /// <summary>
    /// Sparse store (versions 2 to 4): header, histogram, a table with the file offset of every
    /// brick record (levels from 0 up, x fastest), then the records: a BrickHeader, the byte length
    /// of the LZ4 block and the block itself. A brick that holds only zeros has length 0 and no block.
    /// Bricks are read by background threads.
    /// </summary>
    [Serializable]
    public class SparseVolumeStore<T> : VolumeStore
    {
        internal FileStream store;
        internal VolumeStoreUtils.VolumeStoreHeader header;
        internal long[] histogram;
        internal PixFormat format;
        internal V3i realBrickSize;
        internal int border;
        internal int channels;
        internal int storeChannels;
        internal V3i[] levelBrickCount;
        internal long[][] brickOffsets;
        /// <summary>
        /// Each request carries a level, a brick id and a completion that gets either the brick
        /// with its tensor or the exception of the read.
        /// </summary>
        internal BlockingCollection<Tuple<int, V3i, FSharpFunc<FSharpResult<Tuple<Brick<T>, NativeTensor4<T>>, Exception>, Unit>>> requests;
        internal Thread[] threads;

        internal SparseVolumeStore(FileStream fs)
        {
            store = fs;
            var hh = ReadHeader(fs);
            header = hh.Item1;
            histogram = hh.Item2;
            format = TextureAtlasSlotUtils.FormatMap.Invoke(header.Format);
            if (format.Type != typeof(T))
            {
                var fail = new BrickClosures.SparseFailfFunc<T> { @this = this }.Invoke(
                    new PrintfFormat<FSharpFunc<Type, FSharpFunc<Type, Unit>>, Unit, string, Unit, Tuple<Type, Type>>("[VolumeStore] store of %A opened as %A"));
                FSharpFunc<Type, Type>.InvokeFast(fail, format.Type, typeof(T));
            }
            realBrickSize = header.BrickSize;
            border = header.Border.X;
            channels = header.InputChannels;
            storeChannels = header.StoreChannels;
            // Brick counts per level, from the halving level sizes.
            var size = new FSharpRef<V3i>(header.Size);
            // The shared ref cell carries the level-0 size, from which HalveSizeClamped derives
            // the size of each level l before the brick counts are taken.
            levelBrickCount = Enumerable.Range(0, header.Levels).Select(l => BrickClosures.SparseBrickCountFor(this, BrickClosures.HalveSizeClamped(size, l))).ToArray();
            // The offset table holds one entry for every brick of every level, and starts where
            // ReadHeader left the stream.
            var total = levelBrickCount.Sum(c => (int)BrickClosures.VoxelCount(c));
            var table = new long[total];
            var bytes = ReadAt(fs, fs.Position, 8 * total);
            Buffer.BlockCopy(bytes, 0, table, 0, bytes.Length);
            brickOffsets = new long[header.Levels][];
            var start = 0;
            // Cuts the flat table into per-level arrays in level order, which must match the order
            // the file was written in.
            for (int l = 0; l < header.Levels; l++)
            {
                var n = (int)BrickClosures.VoxelCount(levelBrickCount[l]);
                brickOffsets[l] = new long[n];
                System.Array.Copy(table, start, brickOffsets[l], 0, n);
                start += n;
            }
            requests = new BlockingCollection<Tuple<int, V3i, FSharpFunc<FSharpResult<Tuple<Brick<T>, NativeTensor4<T>>, Exception>, Unit>>>();
            // Two reader threads start here and take requests from the queue until Release ends
            // it.
            threads = Enumerable.Range(0, 2).Select(i => BrickClosures.StartReadThread(this, realBrickSize, i)).ToArray();
        }

        internal a failf<a, r>(PrintfFormat<a, Unit, string, r> format) =>
            PrintfModule.PrintFormatToStringThen(new BrickClosures.StoreFailureHandler<T, r> { @this = this }, format);

        /// <summary>
        /// After Release has called CompleteAdding, Add throws InvalidOperationException, so no
        /// read can start once the store is released.
        /// </summary>
        internal void enqueue(int level, V3i id, FSharpFunc<FSharpResult<Tuple<Brick<T>, NativeTensor4<T>>, Exception>, Unit> completion) =>
            requests.Add(Tuple.Create(level, id, completion));

        /// <summary>A copy of the brick (data with border, statistics).</summary>
        internal Task<Brick<T>> readBrick(int level, V3i id)
        {
            // The task is completed on a reader thread, when the completion is called with the
            // brick or with the failure.
            var tcs = new TaskCompletionSource<Brick<T>>();
            enqueue(level, id, new BrickClosures.BrickCompletionSetter<T>(tcs));
            return tcs.Task;
        }

        /// <summary>The brick as the read thread made it, without copying.</summary>
        internal Task<Brick<T>> readBrickInfo(int level, V3i id)
        {
            var tcs = new TaskCompletionSource<Brick<T>>();
            enqueue(level, id, new BrickClosures.BrickResultWarningHandler<T>(tcs));
            return tcs.Task;
        }

        /// <summary>Runs action on the brick's data while the read thread holds it.</summary>
        internal Task<R> withBrick<R>(FSharpFunc<NativeTensor4<T>, R> action, int level, V3i id)
        {
            var tcs = new TaskCompletionSource<R>();
            enqueue(level, id, new BrickClosures.TensorActionCompletion<T, R>(action, tcs));
            return tcs.Task;
        }

        public override int Levels => header.Levels;
        public override V3i Size => header.Size;
        public override V3i BrickSize => realBrickSize;
        public override int Border => border;
        public override PixFormat Format => format;
        public override Aardvark.Rendering.TextureFormat TextureFormat => header.Format;
        public override long[] Histogram => histogram;
        public override int InputChannels => channels;
        public override int StoreChannels => storeChannels;
        public override Type ValueType => typeof(T);
        public override V3i GetBrickCount(int level) => levelBrickCount[level];
        public override VolumeData CreateVolumeData(V3i size) => new VolumeData<T>(size, StoreFormat(format, storeChannels, channels));

        /// <summary>Ends the read threads after the queued reads and closes the file.</summary>
        public override void Release()
        {
            // CompleteAdding lets the threads finish the queued reads and exit; joining them
            // before Dispose keeps them from reading a closed stream.
            requests.CompleteAdding();
            foreach (var t in threads) t.Join();
            store.Dispose();
        }

        /// <summary>
        /// Uses readBrickInfo rather than readBrick, so the brick is taken as the reader thread
        /// built it and is not copied first.
        /// </summary>
        public override Task<BrickInfo> ReadBrickAsync<T1>(int level, V3i id, NativeTensor4<T1> dst) =>
            TaskModule.map(new BrickClosures.BrickTensorMapper<T>(this, level, id, (NativeTensor4<T>)(object)dst), readBrickInfo(level, id));

        public override Task<BrickInfo> ReadBrickInfo(int level, V3i id) =>
            TaskModule.map(new BrickClosures.BrickInfoMapper<T>(this, level, id), readBrickInfo(level, id));

        public override Task<BrickInfo> ReadBrickVolumeDataAsync(int level, V3i id, VolumeData dst) =>
            ReadBrickAsync(level, id, ((VolumeData<T>)dst).tensor);

        public override Task ReadVolumeDataAsync(CancellationToken ct, int level, V3i srcOffset, VolumeData dst, V3i dstOffset, V3i dstSize)
        {
            var pDst = ((VolumeData<T>)dst).tensor;
            var bricks = BrickClosures.RegionBricks(realBrickSize, srcOffset, dstSize, new BrickClosures.BrickCopyRegionMapper<T>(this, srcOffset, dstOffset, srcOffset / realBrickSize, srcOffset + dstSize));
            // Every brick overlapping the region is copied by its own task straight into the
            // destination tensor, and the returned task ends when all of them have.
            return Task.WhenAll(bricks.Select(r => BrickClosures.CopyBrickAsync(this, level, pDst, r.Item1, r.Item2, r.Item3, r.Item4)));
        }

        public override Task ReadZSliceAsync(int level, int z, PixImage dst)
        {
            var count = levelBrickCount[level];
            var load = new BrickClosures.ReadBrickTask<T>(this, level, (PixImage<T>)dst, z / realBrickSize.Z, z % realBrickSize.Z);
            return Task.WhenAll(BrickClosures.XYIds(count).Select(id => load.Invoke(id)));
        }
    }

    /// <summary>
    /// What a store file says about itself without opening its bricks: size, brick size and the
    /// histogram, with the Otsu threshold and relative histogram computed once on demand.
    /// </summary>
    [Serializable]
    public sealed class VolumeStoreInfo
    {
        internal string path;
        internal V3i size;
        internal V3i realBrickSize;
        internal int levels;
        internal PixFormat format;
        internal long[] histogram;
        /// <summary>
        /// Both caches stay None until the first call that needs them, so the histogram is not
        /// reworked on every call.
        /// </summary>
        internal FSharpOption<double> otsuThreshold;
        internal FSharpOption<double[]> relativeHistogram;

        internal VolumeStoreInfo(string path, VolumeStoreUtils.VolumeStoreHeader header, long[] histogram)
        {
            this.path = path;
            size = header.Size;
            realBrickSize = header.BrickSize;
            levels = header.Levels;
            format = TextureAtlasSlotUtils.FormatMap.Invoke(header.Format);
            this.histogram = histogram;
        }

        public string Path => path;
        public V3i Size => size;
        public V3i BrickSize => realBrickSize;
        public int Levels => levels;
        public PixFormat Format => format;
        public long[] Histogram => histogram;
        public double[] HistogramRelative => BrickClosures.GetRelativeHistogram(this, null);
        public double GetOtsuThreshold() => BrickClosures.GetOtsuThresholdInfo(this, null);
        public V3i GetBrickCount(V3i levelSize) => BrickClosures.BrickCountForInfo(this, levelSize);
        /// <summary>
        /// Reopens the file by path, so the file must still be there when Open is called.
        /// </summary>
        public VolumeStore Open() => VolumeStore.Open(path);

        /// <summary>The info of a store file; None when the file is missing, too short or not a store.</summary>
        public static FSharpOption<VolumeStoreInfo> TryOfFile(string path)
        {
            try
            {
                // FileShare.ReadWrite lets the header be read while another process has the file
                // open for writing; the using block closes it again.
                using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    var hh = VolumeStore.ReadHeader(fs);
                    return FSharpOption<VolumeStoreInfo>.Some(new VolumeStoreInfo(path, hh.Item1, hh.Item2));
                }
            }
            catch (Exception)
            {
                // Any failure, including the magic check in ReadHeader, becomes null, which is
                // F#'s None.
                return null;
            }
        }
    }
}
