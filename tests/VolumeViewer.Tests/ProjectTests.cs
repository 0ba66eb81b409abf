using System;
using System.IO;
using System.Linq;
using Aardvark.Base;
using Aardvark.Volumes;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Velvilio.Importer;
using VolumeBrowser;
using Xunit;

namespace VolumeViewer.Tests
{
    public class ProjectTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "vv-project-" + Guid.NewGuid().ToString("N"));

        public ProjectTests() { Directory.CreateDirectory(dir); }
        public void Dispose() { try { Directory.Delete(dir, true); } catch (Exception) { } }

        /// <summary>A 32^3 ushort raw volume: 0 in the lower half of x, 3000 above, with its .vgi descriptor.</summary>
        string WriteRawWithDescriptor()
        {
            var raw = Path.Combine(dir, "vol.raw");
            var data = new ushort[32 * 32 * 32];
            for (int i = 0; i < data.Length; i++) data[i] = (ushort)(i % 32 < 16 ? 0 : 3000);
            var bytes = new byte[data.Length * 2];
            Buffer.BlockCopy(data, 0, bytes, 0, bytes.Length);
            File.WriteAllBytes(raw, bytes);
            File.WriteAllLines(Path.Combine(dir, "vol.vgi"), new[] { "[file1]", "size = 32 32 32", "bitsperelement = 16", "Name = vol.raw" });
            return raw;
        }

        [Fact]
        public void SerializedProjectReadsBackAndAnUnknownVersionIsRefused()
        {
            var annotations = ListModule.OfArray(new[] {
                new Annotation(AnnotationKind.NewPoint(new V3d(0.1, 0.2, 0.3)), new V3d(1.0, 2.0, 3.0), "tip", true, true, "a1"),
                new Annotation(AnnotationKind.NewLine(V3d.OOO, V3d.III), V3d.OOI, "3.2 mm", false, false, "a2") });
            var tf = ListModule.OfArray(new[] { new Coord(0.25, new C3f(1.0f, 0.5f, 0.0f), 0.75) });
            var p = new Project(4, new DateTime(2026, 1, 2, 3, 4, 5), "/data/vol.store", FSharpOption<string>.Some("vol"), FSharpOption<string>.Some("CT"),
                0.4, VolumeRenderMode.Dvr, true, false, FSharpOption<Box3d>.Some(new Box3d(V3d.OOO, new V3d(40.0, 30.0, 20.0))),
                new V3i(20, 15, 10), new V3d(0.5, 0.4, 0.3), 3.0, 0.5, 0.25, annotations, FSharpOption<string>.Some("a2"), FSharpOption<FSharpList<Coord>>.Some(tf));
            var json = ProjectModule.serialize(p);
            Assert.Equal(p, ProjectModule.tryDeserialize(json).Value);

            var noBounds = new Project(4, p.Creation, p.StorePath, null, null, 0.4, VolumeRenderMode.Iso, false, true, null,
                p.Slices, p.OrbitCenter, 3.0, 0.0, 0.0, FSharpList<Annotation>.Empty, null, null);
            Assert.Equal(noBounds, ProjectModule.tryDeserialize(ProjectModule.serialize(noBounds)).Value);

            Assert.Null(ProjectModule.tryDeserialize(json.Replace("\"version\": 4", "\"version\": 5")));
        }

        [Fact]
        public void ImportApiWritesAStoreAndItsDefaultProjectUsesTheOtsuThreshold()
        {
            var store = Path.Combine(dir, "vol.store");
            var progress = new System.Collections.Generic.List<double>();
            var result = VolumeImportApi.import(null, VolumeImportApi.VolumeSource.NewRawFile(WriteRawWithDescriptor()),
                VolumeImportApi.VolumeTarget.NewStoreFile(store), FSharpFunc<double, Unit>.FromConverter(p => { progress.Add(p); return null; }), new VolumeImportApi.Quota(1.0));
            Assert.True(result.IsSuccess);
            Assert.Equal(1.0, progress.Last(), 9);

            var ranged = ProjectModule.tryOfStore(store).Value;
            var info = VolumeStoreInfo.TryOfFile(store).Value;
            Assert.Equal(new V3i(32, 32, 32), ranged.project.Slices * 2);
            Assert.Equal(info.GetOtsuThreshold(), ranged.project.IsoThreshold);
            Assert.Equal(info.GetOtsuThreshold(), ranged.ranges.otsu);
            // the histogram has two occupied bins: 0 and the one of 3000
            var bins = info.Histogram;
            var last = Array.FindLastIndex(bins, c => c != 0);
            Assert.Equal(new Range1i(0, last), ranged.ranges.dataRange);
            Assert.Equal(last / (double)bins.Length, ranged.ranges.thresholdRange.Max, 9);
            Assert.Equal(3, ranged.project.TransferFunction.Value.Length);
            Assert.Null(ProjectModule.tryOfStore(Path.Combine(dir, "missing.store")));
        }

        [Fact]
        public void ImportApiTakesTheSlicesOfAFolderThatHoldsOtherFiles()
        {
            var slices = Directory.CreateDirectory(Path.Combine(dir, "slices")).FullName;
            for (int z = 0; z < 3; z++) VolumeDataTests.WriteGrey16Tiff(Path.Combine(slices, "s" + z + ".tif"), 5, 4, (x, y) => (ushort)(1000 * z + x));
            File.WriteAllText(Path.Combine(slices, "readme.txt"), "three slices");
            var store = Path.Combine(dir, "slices.store");
            var result = VolumeImportApi.import(null, VolumeImportApi.VolumeSource.NewSlices(slices),
                VolumeImportApi.VolumeTarget.NewStoreFile(store), FSharpFunc<double, Unit>.FromConverter(_ => null), new VolumeImportApi.Quota(1.0));
            Assert.True(result.IsSuccess);
            using (var opened = VolumeStore.Open(store))
            using (var vol = (VolumeData<ushort>)opened.GetVolumeData(0))
                Assert.Equal((ushort)2004, vol.Tensor[4, 1, 2, 0]);
        }
    }
}
