/*
 * Reads a volume through VolumeData, builds its whole mip chain in memory, and writes one store
 * file. The file holds a header, the level-0 histogram, an offset table (compressed stores only)
 * and then every brick, level by level in z, y, x order. Level 0 copies the source values into
 * each channel group. Each coarser level is resampled from the previous one, with lerp for the
 * value group and Min and max for the two extra groups. Every brick gets a clamped border and a
 * header of statistics, and its voxels are written either raw or LZ4-encoded.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Aardvark.Base;
using Aardvark.Rendering;
using App.TextureAtlas;
using K4os.Compression.LZ4;
using Microsoft.FSharp.Core;

namespace Aardvark.Volumes
{
    /// <summary>
    /// Writes bricked stores: every mip level (each axis halved, at least 1) cut into bricks of the
    /// real brick size plus a border on each side, with per-brick statistics and the level-0
    /// histogram.
    /// </summary>
    public static class VolumeImporter
    {
        /// <summary>Only its declaring type is used, to find createSparseStore by reflection.</summary>
        public sealed class Marker { }

        public static class Helpers
        {
            /// <summary>Interior brick size; with the default border a stored brick is 128 voxels a side.</summary>
            public static readonly V3i defaultRealBrickSize = new V3i(124, 124, 124);
            public static readonly int defaultBorderSize = 2;
            /// <summary>"Volume" in ASCII, little endian.</summary>
            public const ulong StoreMagic = 111520795881302ul;
            /// <summary>"Brick" in ASCII, little endian.</summary>
            public const ulong BrickMagic = 0x6B63697242ul;

            /// <summary>The texture format of a pixel format: the first format (by number) that the store's table maps to it.</summary>
            public static TextureFormat toTextureFormat(PixFormat f)
            {
                foreach (TextureFormat t in Enum.GetValues(typeof(TextureFormat)))
                {
                    PixFormat p;
                    // A format for which the map throws is skipped, so one unmapped format does
                    // not end the search.
                    try { p = TextureAtlasSlotUtils.FormatMap.Invoke(t); } catch (Exception) { continue; }
                    if (p == f) return t;
                }
                // createSparseStore calls this while filling the header, after the mips are built
                // but before the FileStream is opened, so an unmapped format fails without
                // creating the file.
                throw new Exception(string.Format("[VolumeStore] no texture format for {0}", f));
            }
        }

        /// <summary>
        /// Imports info into file: a sparse LZ4 store (version 2) when config.compress, else a dense
        /// one (version 1). Progress goes from 0 to 1 through config.progress.
        /// </summary>
        internal static Unit createSparseStore<T>(string file, VolumeImportConfig config)
        {
            var info = config.info;
            var progress = config.progress;
            progress.Invoke(0.0);
            var realBrickSize = config.brickSize != null ? config.brickSize.Value : Helpers.defaultRealBrickSize;
            // Only the X component of a configured border is used; the same width goes on all
            // three axes.
            var border = config.border != null ? config.border.Value.X : Helpers.defaultBorderSize;
            var channels = info.Format.ChannelCount;
            // Min/max stores keep three groups of channels per voxel (values, minimum, maximum),
            // so storeChannels / channels is 1 or 3; for example, 2 input channels give 6 store
            // channels.
            var storeChannels = config.minMax ? 3 * channels : channels;
            var levels = VolumeStoreUtils.mipMapLevels(info.Size);

            // The NaN-filtering choice only affects the value group; the min and max groups always
            // use Lerp<T>.Min and Lerp<T>.max.
            var lerp = config.filterNan ? VolumeStoreUtils.Lerp<T>.lerpFilterNan : VolumeStoreUtils.Lerp<T>.lerp;
            Tensor4<T>[] mips = new Tensor4<T>[levels];
            // The source is disposed once level 0 is copied; every later step works on the
            // in-memory tensors in mips.
            using (var src = (VolumeData<T>)VolumeData.Open(info))
            {
                var s = info.Size;
                var level0 = new Tensor4<T>(new V4l(s.X, s.Y, s.Z, storeChannels));
                NativeTensor4<T>.Using(level0, FSharpFunc<NativeTensor4<T>, Unit>.FromConverter(dst =>
                {
                    // value channels, then (min/max stores) the same values as minimum and maximum
                    for (int g = 0; g < storeChannels / channels; g++)
                        VolumeStoreUtils.NativeTensor4.copyFast(src.tensor, dst.SubTensor4(new V4i(0, 0, 0, g * channels), new V4i(s, channels)));
                    return null;
                }));
                mips[0] = level0;
            }
            progress.Invoke(0.2);

            var size = info.Size;
            for (int l = 1; l < levels; l++)
            {
                // Each axis is halved with integer division and kept at least 1; for example, 5
                // becomes 2, then 1, then stays 1.
                size = new V3i(Math.Max(1, size.X / 2), Math.Max(1, size.Y / 2), Math.Max(1, size.Z / 2));
                var prev = mips[l - 1];
                var next = new Tensor4<T>(new V4l(size.X, size.Y, size.Z, storeChannels));
                // groups[g] picks the filter for channel group g; plain stores only loop over g =
                // 0, so only lerp is used.
                var groups = new[] { lerp, VolumeStoreUtils.Lerp<T>.Min, VolumeStoreUtils.Lerp<T>.max };
                NativeTensor4<T>.Using(prev, FSharpFunc<NativeTensor4<T>, Unit>.FromConverter(pSrc =>
                    NativeTensor4<T>.Using(next, FSharpFunc<NativeTensor4<T>, Unit>.FromConverter(pDst =>
                    {
                        for (int g = 0; g < storeChannels / channels; g++)
                        {
                            var a = pSrc.SubTensor4(new V4l(0, 0, 0, g * channels), new V4l(prev.Size.X, prev.Size.Y, prev.Size.Z, channels));
                            var b = pDst.SubTensor4(new V4l(0, 0, 0, g * channels), new V4l(size.X, size.Y, size.Z, channels));
                            // Each group is resampled only from the same group of the previous
                            // level, so min and max levels are built from the coarser min and max,
                            // not from the values.
                            a.BlitTo(b, V4d.Zero, V4d.One, groups[g]);
                        }
                        return null;
                    }))));
                mips[l] = next;
            }
            progress.Invoke(0.3);

            // The histogram comes from level 0 alone, reading voxels storeChannels values apart.
            var histogram = HistogramOf(mips[0], storeChannels);
            var header = new VolumeStoreUtils.VolumeStoreHeader
            {
                Magic = Helpers.StoreMagic,
                Version = config.compress ? 2 : 1,
                Size = info.Size,
                Format = Helpers.toTextureFormat(info.Format),
                Levels = levels,
                BrickSize = realBrickSize,
                Border = new V3i(border, border, border),
                HistogramCnt = histogram.Length,
                InputChannels = channels,
                StoreChannels = storeChannels,
                Compression = config.compress ? VolumeCompression.LZ4 : VolumeCompression.None
            };

            // counts[l] is the brick grid of level l, computed with ceilDiv3 from the level size
            // and the real brick size; CutBrick shrinks RealSize for bricks at the far edge.
            var counts = new V3i[levels];
            var totalBricks = 0L;
            for (int l = 0; l < levels; l++)
            {
                var m = mips[l].Size;
                counts[l] = VolumeStoreUtils.ceilDiv3(new V3i((int)m.X, (int)m.Y, (int)m.Z), realBrickSize);
                // Widened to long before multiplying so large grids do not overflow; totalBricks
                // sizes the offset table and scales progress.
                totalBricks += (long)counts[l].X * counts[l].Y * counts[l].Z;
            }

            using (var fs = new FileStream(file, FileMode.Create, FileAccess.ReadWrite, FileShare.None))
            {
                VolumeStoreUtils.WriteStruct(fs, header);
                // Eight bytes per histogram bin, copied straight from the long array.
                var hb = new byte[8 * histogram.Length];
                Buffer.BlockCopy(histogram, 0, hb, 0, hb.Length);
                fs.Write(hb, 0, hb.Length);
                var tablePos = fs.Position;
                var table = new long[totalBricks];
                // Compressed stores leave 8 bytes per brick for the offset table here and fill it
                // once every brick's position is known; dense stores write no table, and the
                // bricks follow the histogram directly.
                if (config.compress) fs.Position = tablePos + 8 * totalBricks;

                var done = 0L;
                for (int l = 0; l < levels; l++)
                {
                    var c = counts[l];
                    for (int z = 0; z < c.Z; z++)
                        for (int y = 0; y < c.Y; y++)
                            for (int x = 0; x < c.X; x++)
                            {
                                var brick = CutBrick(mips[l], new V3i(x, y, z), realBrickSize, border, storeChannels);
                                var bh = new VolumeStoreUtils.BrickHeader
                                {
                                    Magic = Helpers.BrickMagic, RealSize = brick.size, Min = brick.vmin, Max = brick.vmax,
                                    Average = brick.avg, StdDev = brick.stddev, Box = brick.box
                                };
                                // The byte length is the element count times the marshalled size
                                // of T.
                                var raw = new byte[brick.Data.Data.Length * Marshal.SizeOf(typeof(T))];
                                Buffer.BlockCopy(brick.Data.Data, 0, raw, 0, raw.Length);
                                // The position of every brick header is recorded, but the table is
                                // only written for compressed stores.
                                table[done] = fs.Position;
                                VolumeStoreUtils.WriteStruct(fs, bh);
                                if (config.compress)
                                {
                                    // A brick whose bytes are all zero gets a length of 0 and no
                                    // payload.
                                    var empty = System.Array.TrueForAll(raw, v => v == 0);
                                    var block = empty ? new byte[0] : new byte[LZ4Codec.MaximumOutputSize(raw.Length)];
                                    var length = empty ? 0 : LZ4Codec.Encode(raw, 0, raw.Length, block, 0, block.Length);
                                    // Each compressed brick is its header, a 4-byte length, and
                                    // then that many LZ4 bytes.
                                    fs.Write(BitConverter.GetBytes(length), 0, 4);
                                    fs.Write(block, 0, length);
                                }
                                else fs.Write(raw, 0, raw.Length);
                                done++;
                                // Progress runs linearly from 0.3 to 1.0 over the bricks; for
                                // example, 50 of 100 bricks gives 0.65.
                                progress.Invoke(0.3 + 0.7 * done / totalBricks);
                            }
                }

                if (config.compress)
                {
                    var tb = new byte[8 * table.Length];
                    Buffer.BlockCopy(table, 0, tb, 0, tb.Length);
                    // Seeks back to the reserved slot; the file already reaches past it, so this
                    // only overwrites the zero gap.
                    fs.Position = tablePos;
                    fs.Write(tb, 0, tb.Length);
                }
            }
            // Null stands for F#'s unit.
            return null;
        }

        /// <summary>Counts of the first channel's values over the histogram bins of T.</summary>
        internal static long[] HistogramOf<T>(Tensor4<T> t, int storeChannels)
        {
            var hist = new long[VolumeStoreUtils.Histo<T>.BinCount];
            var d = t.Data;
            for (long i = 0; i < d.LongLength; i += storeChannels) hist[VolumeStoreUtils.Histo<T>.ToIndex(d[i])]++;
            return hist;
        }

        /// <summary>
        /// Brick id of a level with its border: the stored voxels repeat the level's edge where the
        /// brick reaches past it. Statistics cover the interior that lies inside the level.
        /// </summary>
        internal static Brick<T> CutBrick<T>(Tensor4<T> level, V3i id, V3i realBrickSize, int border, int storeChannels)
        {
            // For example, 124 plus a border of 2 on each side gives 128 stored voxels per axis.
            var stored = realBrickSize + 2 * border;
            var ls = level.Size;
            // The origin lies border voxels before the brick's interior, so brick 0 starts at -2
            // with the default border.
            var origin = id * realBrickSize - border;
            var t = new Tensor4<T>(new V4l(stored.X, stored.Y, stored.Z, storeChannels));
            for (int z = 0; z < stored.Z; z++)
            {
                // Coordinates are clamped into the level, so voxels outside it repeat the nearest
                // edge voxel; with origin -2, z = 0, 1 and 2 all read slice 0.
                var sz = Math.Min(Math.Max(origin.Z + z, 0), (int)ls.Z - 1);
                for (int y = 0; y < stored.Y; y++)
                {
                    var sy = Math.Min(Math.Max(origin.Y + y, 0), (int)ls.Y - 1);
                    for (int x = 0; x < stored.X; x++)
                    {
                        var sx = Math.Min(Math.Max(origin.X + x, 0), (int)ls.X - 1);
                        for (int w = 0; w < storeChannels; w++) t[x, y, z, w] = level[sx, sy, sz, w];
                    }
                }
            }
            var begin = id * realBrickSize;
            // Bricks at the far edge are only partly inside the level; for example, with a level
            // 300 wide and brick 2, begin is 248 and the real size is min(124, 52) = 52.
            var realSize = new V3i(Math.Min(realBrickSize.X, (int)ls.X - begin.X), Math.Min(realBrickSize.Y, (int)ls.Y - begin.Y), Math.Min(realBrickSize.Z, (int)ls.Z - begin.Z));
            // WithStats gets the border as an offset so its statistics skip the border shell and
            // start at the interior.
            return new Brick<T>(t, realSize, 0, 0, 0, 0, Box3i.Invalid).WithStats(new V3i(border, border, border));
        }
    }
}
