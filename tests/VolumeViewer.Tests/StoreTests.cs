/*
 * Builds volume stores from a synthetic 40×30×20 raw volume and from a folder of PNG slices, for
 * both plain and compressed stores. It checks what they read back: voxels, sub-blocks, slices,
 * bordered bricks, brick statistics, mip levels, histogram and Otsu threshold. Voxel defines every
 * sample so each check can recompute its expected value, WriteRaw writes the samples to vol.raw in
 * the test's temporary directory, and Import wraps VolumeStore.Create with 16³ bricks. The last
 * test checks that foreign, truncated or wrongly sized inputs are refused, and that a .vgi
 * descriptor is read.
 */
using System;
using System.IO;
using System.Linq;
using Aardvark.Base;
using Aardvark.Volumes;
using Microsoft.FSharp.Core;
using Xunit;

namespace VolumeViewer.Tests
{
    public class StoreTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "store-" + Guid.NewGuid().ToString("N"));
        static readonly V3i Size = new V3i(40, 30, 20);

        public StoreTests() { Directory.CreateDirectory(dir); }
        public void Dispose() { try { Directory.Delete(dir, true); } catch (Exception) { } }

        /// <summary>
        /// Half the volume (x &lt; 20) is 0, and the rest grows with every coordinate, up to 1000 +
        /// 1443 + 2929 + 133 = 5505 at the far corner. So any block has its minimum at its low
        /// corner and its maximum at its high corner.
        /// </summary>
        static ushort Voxel(int x, int y, int z) => (ushort)(x < 20 ? 0 : 1000 + 37 * x + 101 * y + 7 * z);

        string WriteRaw()
        {
            var path = Path.Combine(dir, "vol.raw");
            var data = new ushort[Size.X * Size.Y * Size.Z];
            // x varies fastest, then y, then z: the index is x + 40 * (y + 30 * z).
            for (int z = 0; z < Size.Z; z++) for (int y = 0; y < Size.Y; y++) for (int x = 0; x < Size.X; x++)
                data[x + Size.X * (y + Size.Y * z)] = Voxel(x, y, z);
            var bytes = new byte[data.Length * 2];
            // BlockCopy copies the ushorts in the machine's byte order: 48000 bytes for 24000
            // voxels.
            Buffer.BlockCopy(data, 0, bytes, 0, bytes.Length);
            File.WriteAllBytes(path, bytes);
            return path;
        }

        /// <summary>
        /// A null progress becomes a null option, which is F#'s None. The compress flag goes in the
        /// option just before progress.
        /// </summary>
        static VolumeStore Import(string file, Aardvark.Volumes.VolumeInfo info, bool compress, FSharpFunc<double, Unit> progress = null) =>
            VolumeStore.Create(file, info, FSharpOption<bool>.Some(true), FSharpOption<V3i>.Some(new V3i(16, 16, 16)), FSharpOption<int>.Some(2),
                FSharpOption<bool>.Some(false), FSharpOption<bool>.Some(false), FSharpOption<bool>.Some(compress),
                progress == null ? null : FSharpOption<FSharpFunc<double, Unit>>.Some(progress));

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void RawVolumeImportedIntoAStoreReadsBackTheSameVoxels(bool compress)
        {
            var info = VolumeInfoModule.tryOfFileWithSize(Size, new FileInfo(WriteRaw())).Value;
            Assert.Equal(PixFormat.UShortGray, info.Format);
            double last = -1;
            var file = Path.Combine(dir, "vol.store");
            // The progress callback asserts that each report is at least the previous one. last
            // keeps the final value, which must be 1.0.
            using (var store = Import(file, info, compress, FuncConvert.FromAction<double>(p => { Assert.True(p >= last); last = p; })))
            {
                Assert.Equal(1.0, last);
                // Compressed imports yield a SparseVolumeStore and plain ones a VolumeStore.
                Assert.Equal(compress ? "SparseVolumeStore`1" : "VolumeStore`1", store.GetType().Name);
                // The asserted sizes fit halving with rounding down per level: 40,30,20 → 5,3,2 at
                // level 3 and 1,1,1 at level 5, so six levels.
                Assert.Equal(6, store.Levels);
                // With 16-voxel bricks at level 0: ceil(40/16), ceil(30/16), ceil(20/16) = 3, 2,
                // 2.
                Assert.Equal(new V3i(3, 2, 2), store.GetBrickCount(0));
                Assert.Equal(new V3i(5, 3, 2), store.GetSize(3));

                using (var vol = store.GetVolumeData(0))
                {
                    var t = ((VolumeData<ushort>)vol).Tensor;
                    for (int z = 0; z < Size.Z; z++) for (int y = 0; y < Size.Y; y++) for (int x = 0; x < Size.X; x++)
                        Assert.Equal(Voxel(x, y, z), t[x, y, z, 0]);
                }

                // The block starts at (13,7,15) and has size (9,12,4), so local (8,11,3) is volume
                // (21,18,18).
                using (var part = store.GetVolumeData(0, new V3i(13, 7, 15), new V3i(9, 12, 4)))
                    Assert.Equal(Voxel(13 + 8, 7 + 11, 15 + 3), ((VolumeData<ushort>)part).Tensor[8, 11, 3, 0]);

                var slice = (PixImage<ushort>)store.GetZSlice(0, 17);
                // Slice pixels are row-major with width 40, so (33,25) is index 33 + 40*25.
                Assert.Equal(Voxel(33, 25, 17), slice.Data[33 + 40 * 25]);

                // brick (1,1,0) with its border: brick voxel (0,0,0) is volume voxel (14,14,-2), clamped to z 0
                using (var brick = store.GetBrickVolume(0, new V3i(1, 1, 0)))
                {
                    // 20 = 16 plus 2 on each side, which fits the (14,14,-2) origin. Brick voxel
                    // (5,3,0) is volume (19,17,0) after the clamp.
                    Assert.Equal(new V3i(20, 20, 20), brick.Size);
                    Assert.Equal(Voxel(14 + 5, 14 + 3, 0), ((VolumeData<ushort>)brick).Tensor[5, 3, 0, 0]);
                }
                // Brick (2,1,1) is cut by the volume edge: x 32..39, y 16..29, z 16..19, size
                // (8,14,4). Its statistics are over values divided by 65535.
                var bi = store.ReadBrickInfo(0, new V3i(2, 1, 1)).Result;
                var values = Enumerable.Range(32, 8).SelectMany(x => Enumerable.Range(16, 14).SelectMany(y => Enumerable.Range(16, 4).Select(z => Voxel(x, y, z) / 65535.0))).ToArray();
                var avg = values.Average();
                Assert.Equal(new V3i(8, 14, 4), bi.size);
                Assert.Equal(values.Min(), bi.min, 9);
                Assert.Equal(values.Max(), bi.max, 9);
                Assert.Equal(avg, bi.average, 9);
                // The expected deviation is the population one, sqrt(E[v²] − mean²), compared to 6
                // places.
                Assert.Equal(Math.Sqrt(values.Select(v => v * v).Average() - avg * avg), bi.stddev, 6);

                // the top level holds the volume's mean in one voxel
                using (var top = store.GetVolumeData(5))
                    Assert.Equal(new V3i(1, 1, 1), top.Size);

                // One bin per ushort value; bin 0 gets the 20*30*20 = 12000 voxels with x < 20.
                var expected = new long[65536];
                for (int z = 0; z < Size.Z; z++) for (int y = 0; y < Size.Y; y++) for (int x = 0; x < Size.X; x++) expected[Voxel(x, y, z)]++;
                Assert.Equal(expected, store.Histogram);
                Assert.Equal(Otsu.compute(expected), store.GetOtsuThreshold());
                // TryGetInfo reads the info back from the file, and it must carry the same size
                // and Otsu threshold.
                var storeInfo = VolumeStore.TryGetInfo(file).Value;
                Assert.Equal(Size, storeInfo.Size);
                Assert.Equal(Otsu.compute(expected), storeInfo.GetOtsuThreshold());
            }
        }

        [Fact]
        public void MinMaxStoreKeepsBlockMinimaAndMaximaThroughTheGeneratedLerps()
        {
            var info = VolumeInfoModule.tryOfFileWithSize(Size, new FileInfo(WriteRaw())).Value;
            var file = Path.Combine(dir, "minmax.store");
            // The fourth option is true here, which makes MinMaxMipMaps true; compression is on.
            using (var store = VolumeStore.Create(file, info, FSharpOption<bool>.Some(true), FSharpOption<V3i>.Some(new V3i(16, 16, 16)), FSharpOption<int>.Some(1),
                FSharpOption<bool>.Some(true), FSharpOption<bool>.Some(false), FSharpOption<bool>.Some(true), null))
            using (var level1 = store.GetVolumeData(1))
            {
                Assert.True(store.MinMaxMipMaps);
                // Level-1 voxels have three channels: 1 holds the block's minimum, 2 its maximum,
                // and 0 a value between them.
                var t = ((VolumeData<ushort>)level1).Tensor;
                // level-1 voxel (12,5,3) stands for the block (24..25, 10..11, 6..7)
                Assert.Equal(Voxel(24, 10, 6), t[12, 5, 3, 1]);
                // Voxel grows with x, y and z once x ≥ 20, so the block's minimum lies at
                // (24,10,6) and its maximum at (25,11,7).
                Assert.Equal(Voxel(25, 11, 7), t[12, 5, 3, 2]);
                Assert.InRange(t[12, 5, 3, 0], Voxel(24, 10, 6), Voxel(25, 11, 7));
            }
            // lerpFilterNan gives 7 when the first value is NaN. max and Min pick 200 and 3 at t =
            // 0.5, while Min at t = 0.01 gives the first value, 200.
            Assert.Equal(7.0f, VolumeStoreUtils.Lerp<float>.lerpFilterNan.Invoke(0.5).Invoke(float.NaN).Invoke(7.0f));
            Assert.Equal((byte)200, VolumeStoreUtils.Lerp<byte>.max.Invoke(0.5).Invoke(200).Invoke(3));
            Assert.Equal((byte)3, VolumeStoreUtils.Lerp<byte>.Min.Invoke(0.5).Invoke(200).Invoke(3));
            Assert.Equal((byte)200, VolumeStoreUtils.Lerp<byte>.Min.Invoke(0.01).Invoke(200).Invoke(3));
        }

        [Fact]
        public void FolderOfPngSlicesBecomesAStore()
        {
            var slices = Path.Combine(dir, "slices");
            Directory.CreateDirectory(slices);
            // Five 12×9 gray slices, with pixel (x,y) of slice z set to 10z + x + y, saved under
            // zero-padded names s00..s04.
            for (int z = 0; z < 5; z++)
            {
                var img = new PixImage<byte>(Col.Format.Gray, new V2i(12, 9));
                for (int y = 0; y < 9; y++) for (int x = 0; x < 12; x++) img.Data[x + 12 * y] = (byte)(10 * z + x + y);
                img.SaveAsImage(Path.Combine(slices, string.Format("s{0:00}.png", z)));
            }
            // A non-image file in the folder that the pattern given to tryOfFolder leaves out, so
            // the depth stays 5.
            File.WriteAllText(Path.Combine(slices, "notes.txt"), "not a slice");
            var info = VolumeInfoModule.tryOfFolder(slices, @".*\.(tiff|tif|jpg|jpeg|png|tga)$").Value;
            Assert.Equal(new V3i(12, 9, 5), info.Size);
            Assert.Equal(PixFormat.ByteGray, info.Format);
            foreach (var compress in new[] { false, true })
            {
                // bool.ToString names the files False.store and True.store.
                var file = Path.Combine(dir, compress + ".store");
                using (var store = Import(file, info, compress))
                {
                    var slice = (PixImage<byte>)store.GetZSlice(0, 3);
                    // Slice 3, pixel (11,8): 30 + 11 + 8 = 49.
                    Assert.Equal((byte)(30 + 11 + 8), slice.Data[11 + 12 * 8]);
                    // Byte data gives 256 bins, and the counts add up to all 12*9*5 = 540 voxels.
                    Assert.Equal(256, store.Histogram.Length);
                    Assert.Equal(12 * 9 * 5, store.Histogram.Sum());
                }
            }
        }

        [Fact]
        public void TruncatedOrForeignFilesAreRefused()
        {
            var foreign = Path.Combine(dir, "foreign.store");
            // 300 bytes counting up and wrapping at 256, a file that is not a store.
            File.WriteAllBytes(foreign, Enumerable.Range(0, 300).Select(i => (byte)i).ToArray());
            Assert.Equal("not a volume-store", Assert.ThrowsAny<Exception>(() => VolumeStore.Open(foreign)).Message);
            Assert.Null(VolumeStoreInfo.TryOfFile(foreign));

            var info = VolumeInfoModule.tryOfFileWithSize(Size, new FileInfo(WriteRaw())).Value;
            var file = Path.Combine(dir, "vol.store");
            Import(file, info, false).Dispose();
            var truncated = Path.Combine(dir, "truncated.store");
            // Only the first 100 bytes of a real store: Open throws StreamTooShort, while
            // TryOfFile gives null instead of throwing.
            File.WriteAllBytes(truncated, File.ReadAllBytes(file).Take(100).ToArray());
            Assert.IsType<VolumeStoreUtils.StreamTooShort>(Assert.ThrowsAny<Exception>(() => VolumeStore.Open(truncated)));
            Assert.Null(VolumeStoreInfo.TryOfFile(truncated));
            // A width of 41 does not match the 48000-byte raw file, so no info comes back.
            Assert.Null(VolumeInfoModule.tryOfFileWithSize(new V3i(41, 30, 20), new FileInfo(info.Source is VolumeDataSource.Raw r ? r.Item : "")));
            // a .vgi descriptor beside the raw file gives its size and element type
            Assert.Null(VolumeInfoModule.tryOfFileInfo(new FileInfo(Path.Combine(dir, "vol.raw"))));
            // The descriptor gives size 40 30 20 and 16 bits per element. The result equals the
            // info built with the explicit size, even though its Name entry names another path.
            File.WriteAllLines(Path.Combine(dir, "vol.vgi"), new[] { "[file1]", "size = 40 30 20", "bitsperelement = 16", "Name = C:/scans/vol.raw" });
            Assert.Equal(info, VolumeInfoModule.tryOfFileInfo(new FileInfo(Path.Combine(dir, "vol.raw"))).Value);
        }
    }
}
