using System;
using System.IO;
using System.Linq;
using Aardvark.Base;
using Aardvark.Volumes;
using MBrace.FsPickler;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Xunit;

namespace VolumeViewer.Tests
{
    public class VolumeDataTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "vdata-" + Guid.NewGuid().ToString("N"));
        public VolumeDataTests() { Directory.CreateDirectory(dir); }
        public void Dispose() { try { Directory.Delete(dir, true); } catch (Exception) { } }

        static readonly FSharpList<Coord> Ramp = ListModule.OfArray(new[] { new Coord(0.0, new C3f(1.0f, 1.0f, 1.0f), 0.0), new Coord(1.0, new C3f(1.0f, 1.0f, 1.0f), 1.0) });

        [Fact]
        public void TransferFunctionFileReadsBackAndTf2IsRemapped()
        {
            var tf = ListModule.OfArray(new[] { new Coord(0.1, new C3f(1.0f, 0.5f, 0.25f), 0.9), new Coord(0.6, new C3f(0.0f, 1.0f, 0.0f), 0.05) });
            var text = ((FsPicklerTextSerializer)App.TextureAtlas.SerializationSetup.Serializer).PickleToString(tf, null, null);
            Assert.Contains("\"opacity\"", text);
            File.WriteAllText(Path.Combine(dir, "a.tf"), text);
            File.WriteAllText(Path.Combine(dir, "a.tf2"), text);
            File.WriteAllText(Path.Combine(dir, "bad.tf"), "{ not json");
            Assert.Equal(tf, TransferFunction.tryOfFile(Path.Combine(dir, "a.tf")).Value);
            var remapped = TransferFunction.tryOfFile(Path.Combine(dir, "a.tf2")).Value;
            Assert.Equal(new[] { 0.98, 0.0 }, remapped.Select(c => Math.Round(c.opacity, 9)));
            Assert.Null(TransferFunction.tryOfFile(Path.Combine(dir, "bad.tf")));
        }

        [Fact]
        public void InterpolationAndPreIntegratedTableOfARamp()
        {
            var mid = TransferFunction.interpolate(ListModule.Reverse(Ramp), 0.25);
            Assert.Equal(new V4d(1.0, 1.0, 1.0, 0.25), mid);
            var table = TransferFunction.toPixImage(4, Ramp).GetMatrix<C4f>();
            // diagonal: the sample itself, colour times opacity; off the diagonal: the mean over the segment
            Assert.Equal(new C4f(0.5f, 0.5f, 0.5f, (float)(1.0 - Math.Exp(-0.5))), table[new V2i(2, 2)]);
            Assert.Equal(new C4f(0.25f, 0.25f, 0.25f, (float)(1.0 - Math.Exp(-0.25))), table[new V2i(0, 2)]);
            var tex = (Aardvark.Rendering.INativeTexture)TransferFunction.toTexture(4, Ramp);
            Assert.Equal(new V3i(4, 4, 1), tex[0, 0].Size);
        }

        [Fact]
        public void RawVolumeOpensDownsamplesCropsAndSavesSlices()
        {
            var size = new V3i(8, 6, 4);
            var raw = Path.Combine(dir, "v.raw");
            File.WriteAllBytes(raw, Enumerable.Range(0, 8 * 6 * 4).Select(i => (byte)i).ToArray());
            var info = VolumeInfoModule.tryOfFileWithSize(size, new FileInfo(raw)).Value;
            var messages = new System.Collections.Generic.List<string>();
            var proc = VolumeData.OpenProc(info, FuncConvert.FromFunc<VolumeData, string>(v => { v.Dispose(); return "done"; }),
                FuncConvert.FromFunc<Exception, string>(e => "error"), FSharpOption<FSharpFunc<double, string>>.Some(FuncConvert.FromFunc<double, string>(p => "p" + p)));
            Assert.True(proc.Start(messages.Add, System.Threading.CancellationToken.None).Wait(10000));
            Assert.Equal(new[] { "p0.25", "p0.5", "p0.75", "p1", "done" }, messages);

            using (var vol = (VolumeData<byte>)VolumeData.Open(info))
            {
                Assert.Equal((byte)(3 + 8 * (2 + 6 * 1)), vol.Tensor[3, 2, 1, 0]);
                using (var half = (VolumeData<byte>)vol.Downsample(new V3i(4, 3, 2)))
                {
                    // mean of the 2x2x2 block starting at (2,2,0), rounded down by the byte lerp
                    var block = new[] { 0, 1 }.SelectMany(z => new[] { 0, 1 }.SelectMany(y => new[] { 0, 1 }.Select(x => (2 + x) + 8 * ((2 + y) + 6 * z)))).Average();
                    Assert.InRange(half.Tensor[1, 1, 0, 0], Math.Floor(block) - 1, Math.Floor(block));
                }
                // slots that differ in their bounds alone are not structurally equal
                var slot = vol.GetTextureAtlasSlots(new V3i(4, 3, 2))[0];
                var moved = new TextureAtlasSlot(Box3d.Unit, slot.TextureBounds, slot.Index, slot.Id, slot.Size, slot.Min, slot.Max, slot.Average, slot.StdDev, slot.Content);
                Assert.False(((System.Collections.IStructuralEquatable)slot).Equals(moved, LanguagePrimitives.GenericEqualityComparer));
                using (var crop = (VolumeData<byte>)vol.Crop(new V3i(2, 1, 1), new V3i(3, 3, 3)))
                    Assert.Equal(vol.Tensor[4, 3, 3, 0], crop.Tensor[2, 2, 2, 0]);
                Assert.ThrowsAny<Exception>(() => vol.Crop(new V3i(6, 0, 0), new V3i(3, 1, 1)));

                var x = (PixImage<byte>)vol.GetSliceX(5);
                Assert.Equal(vol.Tensor[5, 4, 3, 0], x.Data[4 + 6 * 3]);
                vol.SaveSlices(dir, FSharpOption<string>.Some("slice{0}"), FSharpOption<string>.Some(".png"));
                var back = (PixImage<byte>)PixImage.Load(Path.Combine(dir, "slice2.png"));
                Assert.Equal(((PixImage<byte>)vol.GetSliceZ(2)).Data, back.Data);
                using (var stream = VolumeStream.Open(info))
                {
                    Assert.Equal(((PixImage<byte>)vol.GetSliceZ(3)).Data, ((VolumeStream<byte>)stream).getSlice(3).Data);
                    Assert.Equal(((PixImage<byte>)vol.GetSliceZ(1)).Data, ((VolumeStream<byte>)stream).getSlice(1).Data);
                }
                vol.SaveRawFile(Path.Combine(dir, "copy.raw"));
                Assert.Equal(File.ReadAllBytes(raw), File.ReadAllBytes(Path.Combine(dir, "copy.raw")));
                Assert.Equal(1L, vol.GetHistogram()[77]);
                // values 0..191 once each: resampled to 96 bins, each interpolates two of the 192
                var resampled = vol.GetHistogram(96);
                Assert.Equal(Tuple.Create(0, 191, 256), Tuple.Create(resampled.Item2, resampled.Item3, resampled.Item4));
                Assert.All(resampled.Item1, p => Assert.Equal(1.0 / 192.0, p, 12));
                Assert.Equal(new Range1d(0.0, 95.0 / 256.0), vol.GetInterval(0.5));
            }
        }

        /// <summary>A 16-bit grey TIFF slice.</summary>
        internal static void WriteGrey16Tiff(string path, int w, int h, Func<int, int, ushort> value) =>
            new PixImage<ushort>(Col.Format.Gray, new V2i(w, h), Enumerable.Range(0, w * h).Select(i => value(i % w, i / w)).ToArray()).SaveAsImage(path);

        [Fact]
        public void GreyTiffSlicesKeepTheirElementType()
        {
            var size = new V3i(6, 5, 3);
            var raw = Path.Combine(dir, "v.raw");
            File.WriteAllBytes(raw, Enumerable.Range(0, size.X * size.Y * size.Z).Select(i => (byte)(3 * i)).ToArray());
            var tifs = Directory.CreateDirectory(Path.Combine(dir, "tif8")).FullName;
            using (var vol = (VolumeData<byte>)VolumeData.Open(VolumeInfoModule.tryOfFileWithSize(size, new FileInfo(raw)).Value))
            {
                vol.SaveSlices(tifs, FSharpOption<string>.Some("s{0}"), FSharpOption<string>.Some(".tif"));
                var info = VolumeInfoModule.tryOfFolder(tifs, ".*").Value;
                Assert.Equal(PixFormat.ByteGray, info.Format);
                using (var back = (VolumeData<byte>)VolumeData.Open(info))
                    Assert.Equal(vol.Tensor[4, 3, 2, 0], back.Tensor[4, 3, 2, 0]);
            }

            var size16 = new V3i(40, 30, 20);
            var raw16 = Path.Combine(dir, "v16.raw");
            File.WriteAllBytes(raw16, Enumerable.Range(0, size16.X * size16.Y * size16.Z).SelectMany(i => BitConverter.GetBytes((ushort)(2731 * i))).ToArray());
            var tifs16 = Directory.CreateDirectory(Path.Combine(dir, "tif16")).FullName;
            using (var vol16 = (VolumeData<ushort>)VolumeData.Open(VolumeInfoModule.tryOfFileWithSize(size16, new FileInfo(raw16)).Value))
            {
                vol16.SaveSlices(tifs16, FSharpOption<string>.Some("t{0}"), FSharpOption<string>.Some(".tif"));
                Assert.Equal(20, Directory.GetFiles(tifs16).Length);
                var info16 = VolumeInfoModule.tryOfFolder(tifs16, ".*").Value;
                Assert.Equal(PixFormat.UShortGray, info16.Format);
                using (var back = (VolumeData<ushort>)VolumeData.Open(info16))
                    for (int z = 0; z < size16.Z; z++) for (int y = 0; y < size16.Y; y++) for (int x = 0; x < size16.X; x++)
                        Assert.Equal(vol16.Tensor[x, y, z, 0], back.Tensor[x, y, z, 0]);
            }
        }

        [Fact]
        public void MappedFilesAreWrittenFlushedAndReadBack()
        {
            var data = Enumerable.Range(0, 5000).Select(i => (byte)(i * 7)).ToArray();
            var path = Path.Combine(dir, "new.bin");
            var f = new MappedFileNew(path, 8192);
            System.Runtime.InteropServices.Marshal.Copy(data, 0, f.Pointer + 100, data.Length);
            Assert.True(f.Enqueue.Invoke(f.Pointer + 100).Invoke((IntPtr)data.Length).Wait(10000));
            using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                var back = new byte[8192];
                fs.Read(back, 0, back.Length);
                Assert.Equal(data, back.Skip(100).Take(data.Length));
            }
            f.Dispose();

            var old = new MappedFile(Path.Combine(dir, "old.bin"), 6000);
            System.Runtime.InteropServices.Marshal.Copy(data, 0, old.Pointer, data.Length);
            Assert.True(old.Flush(0, data.Length).Wait(10000));
            old.Dispose();
            Assert.Equal(data, File.ReadAllBytes(Path.Combine(dir, "old.bin")).Take(data.Length));
        }
    }
}
