/*
 * Drives the settings app through its update function the way serve runs it, and checks the model
 * it yields for opening stores, render settings, annotations, measurements, project files and the
 * import dialog. Each test gets its own temporary directory. WriteRaw writes a small 16-bit raw
 * volume there, and MakeStore turns that into a store. Page starts the app over the directory, and
 * Send feeds it a batch of messages and returns the model after the batch. The last test serves
 * the same app over HTTP on a free local port and posts browser events, which reach the same
 * update path.
 */
using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using Aardvark.Base;
using Aardvark.Volumes;
using FSharp.Data.Adaptive;
using Microsoft.FSharp.Core;
using Velvilio.Volumes.Api;
using VolumeBrowser;
using Xunit;

namespace VolumeViewer.Tests
{
    public class SettingsAppTests : IDisposable
    {
        /// <summary>
        /// Each test gets a fresh directory name, since xUnit creates one instance per test. The
        /// constructor creates the directory and Dispose deletes it recursively.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "page-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Volume extent in voxels, used by WriteRaw and MakeStore; the tests compare store sizes
        /// and physical positions against it.
        /// </summary>
        static readonly V3i Size = new V3i(16, 12, 8);

        public SettingsAppTests() { Directory.CreateDirectory(dir); }
        /// <summary>
        /// Any error while deleting is swallowed, so cleanup cannot fail a test.
        /// </summary>
        public void Dispose() { try { Directory.Delete(dir, true); } catch (Exception) { } }

        /// <summary>The settings app as serve starts it (emit feeds the running app), without the server.</summary>
        sealed class Page
        {
            readonly Aardvark.UI.MutableApp<Model, Message> app;
            public Page(string dir)
            {
                // The app takes the emit reference before the app exists, so the ref starts out
                // holding SettingsApp.IgnoreMessage.Instance. It is pointed at a MessageDispatcher
                // over the started app once startAndGetState has returned.
                var emit = new FSharpRef<FSharpFunc<Message, Unit>>(SettingsApp.IgnoreMessage.Instance);
                // This BellaRel has its last flag false, the same flag SyncTests clears for the
                // viewer whose UpdateState changes nothing. Item2 of the started state is the
                // MutableApp whose update and Model the tests use.
                app = SettingsApp.app(emit, new BellaRel(null, null, null, false), dir).startAndGetState().Item2;
                emit.contents = new SettingsApp.MessageDispatcher(app);
            }
            public Model Send(params Message[] messages)
            {
                // All messages go to update as one batch under Guid.Empty. The model is read back
                // right after, so the assertions rely on update having applied them when
                // InvokeFast returns.
                FSharpFunc<Guid, System.Collections.Generic.IEnumerable<Message>>.InvokeFast(app.update, Guid.Empty, messages);
                return app.Model;
            }
            public Model Model => app.Model;
            public Aardvark.UI.MutableApp<Model, Message> App => app;
        }

        string WriteRaw(string name)
        {
            // Two bytes per voxel: 16*12*8 voxels give 3072 bytes.
            var data = new byte[Size.X * Size.Y * Size.Z * 2];
            for (int i = 0; i < data.Length / 2; i++)
            {
                // Voxels whose x (i % Size.X) is below 8 hold 100, and the rest hold 3000 + 40 *
                // (i % 97). For example, i = 9 has x = 9 and holds 3360, the value the import test
                // reads back at (9,0,0).
                var v = (ushort)(i % Size.X < 8 ? 100 : 3000 + 40 * (i % 97));
                // Little-endian: the low byte comes first, then the high byte.
                data[2 * i] = (byte)v;
                data[2 * i + 1] = (byte)(v >> 8);
            }
            var path = Path.Combine(dir, name);
            File.WriteAllBytes(path, data);
            return path;
        }

        string MakeStore(string name)
        {
            // .Value fails the test if tryOfFileWithSize gives None, as it does for a wrong width
            // in StoreTests.
            var info = VolumeInfoModule.tryOfFileWithSize(Size, new FileInfo(WriteRaw(name + ".raw"))).Value;
            var file = Path.Combine(dir, name + ".store");
            // Bricks are 16 voxels on each axis. The store is disposed at once, so its file is not
            // held open when the app opens it.
            VolumeStore.Create(file, info, FSharpOption<bool>.Some(true), FSharpOption<V3i>.Some(new V3i(16, 16, 16)), FSharpOption<int>.Some(2),
                FSharpOption<bool>.Some(false), FSharpOption<bool>.Some(false), FSharpOption<bool>.Some(false), null).Dispose();
            return file;
        }

        [Fact]
        public void OpenedStoreGetsItsDefaultProjectAndRenderSettingsChange()
        {
            var store = MakeStore("a");
            var page = new Page(dir);
            // A fresh app already has three transfer presets, compared by label after sorting.
            Assert.Equal(new[] { "bone", "ramp", "tissue" }, page.Model.transferLabels.Select(kv => kv.Item2).OrderBy(s => s));
            var m = page.Send(Message.NewOpenFile(store));
            Assert.Equal(Size, m.dataInfo.Value.storeInfo.Size);
            // storePath stays None after opening a bare store; it gets a project file's path only
            // after SaveAsCti or after loading a .cti, as the project test shows.
            Assert.Null(m.dataInfo.Value.storePath);
            var otsu = VolumeStoreInfo.TryOfFile(store).Value.GetOtsuThreshold();
            // The initial threshold is the store's Otsu threshold, compared to 9 decimal places.
            Assert.Equal(otsu, m.thresholdValue, 9);
            Assert.Equal(3, m.currentTransferCoords.Length);
            Assert.NotEmpty(m.rangesRef.Value.histogram);

            var mode = m.renderMode;
            // Seven settings are sent in one batch. SetTransfer(Some 1) selects preset 1, so
            // transferCoords must equal transferLists[1].
            m = page.Send(Message.NewSetThreshold(0.3, false), Message.ToggleMode, Message.NewSetEyeSeparation(0.02), Message.NewSetSubsampling(0.25),
                Message.NewSetClipping(Clipping.Plane), Message.NewSetClipdistance(0.7), Message.NewSetTransfer(FSharpOption<int>.Some(1)));
            Assert.Equal(0.3, m.thresholdValue);
            // ToggleMode flips between Dvr and Iso, whichever the start mode is, and the project's
            // RenderMode follows the model.
            Assert.Equal(mode == VolumeRenderMode.Dvr ? VolumeRenderMode.Iso : VolumeRenderMode.Dvr, m.renderMode);
            Assert.Equal(m.renderMode, m.dataInfo.Value.project.RenderMode);
            Assert.Equal(new[] { 0.02, 0.25, 0.7 }, new[] { m.eyeGap, m.sampleRate, m.clipOffset });
            // Tag 1 is the case that SetClipping(Clipping.Plane) leaves in clipState.
            Assert.Equal(1, m.clipState.Tag);
            Assert.Equal(m.transferLists[1], m.transferCoords);

            // the reset renders a peak at the threshold; the preset coordinates stay
            m = page.Send(Message.ResetTransferFunction);
            // Three points with opacities 0, 0.5, 0; the middle one sits at density 0.3, the
            // threshold set above.
            Assert.Equal(new[] { 0.0, 0.5, 0.0 }, m.currentTransferCoords.Select(c => c.opacity));
            Assert.Equal(0.3, m.currentTransferCoords[1].density);
            Assert.Equal(m.transferLists[1], m.transferCoords);
        }

        [Fact]
        public void AnnotationsAreAddedSelectedAndDeletedAndTwoClicksMeasure()
        {
            var page = new Page(dir);
            page.Send(Message.NewOpenFile(MakeStore("a")));
            // The cursor is set to normalized (0.5, 0.25, 0.1), and AddAnnotation records an
            // annotation there in both the list and the project.
            var m = page.Send(Message.NewSetCursor(FSharpOption<V3d>.Some(new V3d(0.5, 0.25, 0.1))), Message.AddAnnotation);
            // Each normalized coordinate is scaled by 16 here: 0.5 → 8, 0.25 → 4, 0.1 → 1.6.
            Assert.Equal(new V3d(8.0, 4.0, 1.6), m.cursorPosition.Value.physicalPosition);
            Assert.Equal(1, m.annotationList.Count);
            Assert.Equal(1, m.dataInfo.Value.project.Annotations.Length);
            // tryPick with a function that always returns Some gives the index of the first
            // annotation, here the only one.
            var index = IndexListModule.tryPick(FuncConvert.FromFunc<Index, Annotation, FSharpOption<Index>>((i, a) => FSharpOption<Index>.Some(i)), m.annotationList).Value;

            m = page.Send(Message.NewSelectAnnotation(FSharpOption<Index>.Some(index)));
            Assert.Equal(index, m.selectedIndex.Value);
            Assert.True(m.annotationList.TryGet(index).Value.selected);
            // Selecting an annotation also sets orbitState.centerAnimation.
            Assert.NotNull(m.orbitState.centerAnimation);

            // The same index is selected again in this batch, and after the delete nothing is
            // selected and the project's annotation list is empty too.
            m = page.Send(Message.NewSelectAnnotation(FSharpOption<Index>.Some(index)), Message.NewDeleteAnnotation(index));
            Assert.Null(m.selectedIndex);
            Assert.Equal(0, m.annotationList.Count);
            Assert.Equal(0, m.dataInfo.Value.project.Annotations.Length);

            // In measurement mode AddAnnotation adds no annotation. The first click starts at the
            // earlier cursor (z 0.1) and the second ends at z 0.4, so the distance is (0.4 − 0.1)
            // * 16 = 4.8 mm along z.
            m = page.Send(Message.NewSetInteraction(Interaction.NewMeasurements(true)), Message.AddAnnotation,
                Message.NewSetCursor(FSharpOption<V3d>.Some(new V3d(0.5, 0.25, 0.4))), Message.AddAnnotation);
            Assert.Equal(0, m.annotationList.Count);
            Assert.Equal("4.800mm", m.measurement.Value.message);
            Assert.Equal(new V3d(0.5, 0.25, 0.4), m.measurement.Value.end_.Value);
            // the second click ends it: cursor moves leave it, a third click starts a new one
            m = page.Send(Message.NewSetCursor(FSharpOption<V3d>.Some(new V3d(0.5, 0.25, 0.2))));
            Assert.True(m.measurement.Value.isMeasured);
            Assert.Equal("4.800mm", m.measurement.Value.message);
            m = page.Send(Message.AddAnnotation);
            // The third click starts over at cursor (0.5, 0.25, 0.2), physical (8, 4, 3.2), with
            // no end, message "-" and isMeasured false.
            Assert.Equal(new Measurement(new V3d(8.0, 4.0, 3.2), null, "-", false, new V3d(0.5, 0.25, 0.2)), m.measurement.Value);
            // CancelMeasurement clears the measurement to None.
            Assert.Null(page.Send(Message.CancelMeasurement).measurement);
        }

        [Fact]
        public void SavedProjectReadsBackAndOpensWithItsMovedStore()
        {
            var store = MakeStore("a");
            var cti = Path.Combine(dir, "a.cti");
            var page = new Page(dir);
            page.Send(Message.NewOpenFile(store), Message.NewSetCursor(FSharpOption<V3d>.Some(new V3d(0.5, 0.5, 0.2))), Message.AddAnnotation);
            // SaveAsCti writes the project and makes that file the model's storePath.
            var m = page.Send(Message.NewSaveAsCti(cti));
            Assert.Equal(cti, m.dataInfo.Value.storePath.Value);
            // The saved project still points at the store file and holds the one annotation.
            var saved = ProjectModule.tryDeserialize(File.ReadAllText(cti)).Value;
            Assert.Equal(store, saved.StorePath);
            Assert.Equal(1, saved.Annotations.Length);

            // the store moves: the opened project has no store until it is located, then it loads
            var moved = Path.Combine(dir, "moved.store");
            File.Move(store, moved);
            // A new app is started, so nothing from the first one carries over.
            page = new Page(dir);
            m = page.Send(Message.NewOpenFile(cti), Message.LoadFile);
            Assert.Null(m.dataInfo);
            Assert.Null(m.fileOpenInfo.Value.storePath);
            // LocateStore supplies the new store path. LoadFile then opens the project with the
            // moved store and its saved annotation, and keeps the .cti as storePath.
            m = page.Send(Message.NewLocateStore(moved), Message.LoadFile);
            Assert.Equal(moved, m.dataInfo.Value.project.StorePath);
            Assert.Equal(cti, m.dataInfo.Value.storePath.Value);
            Assert.Equal(1, m.annotationList.Count);
            // a project file that is gone leaves the model as it is
            Assert.Same(m, page.Send(Message.NewOpenFile(Path.Combine(dir, "gone.cti"))));

            // Save writes the project file, not the store
            page.Send(Message.NewSetCursor(FSharpOption<V3d>.Some(new V3d(0.1, 0.1, 0.1))), Message.AddAnnotation, Message.SaveCti);
            // The batch above added a second annotation and sent SaveCti, which writes to the .cti
            // in storePath. The file now holds both annotations, and the moved store still opens.
            Assert.Equal(2, ProjectModule.tryDeserialize(File.ReadAllText(cti)).Value.Annotations.Length);
            Assert.NotNull(VolumeStoreInfo.TryOfFile(moved));
        }

        [Fact]
        public void RawVolumeImportedThroughTheDialogOpens()
        {
            var raw = WriteRaw("b.raw");
            var output = Path.Combine(dir, "b.store");
            var page = new Page(dir);
            // The dialog messages name the raw file, its three extents and the output file; once
            // all are set, importSource.volumeInfo carries the full size.
            var m = page.Send(Message.NewImportMessage(ImportMessage.NewOpenFile(FSharpOption<string>.Some(raw))),
                Message.NewImportMessage(ImportMessage.NewSetSizeX(Size.X)), Message.NewImportMessage(ImportMessage.NewSetSizeY(Size.Y)),
                Message.NewImportMessage(ImportMessage.NewSetSizeZ(Size.Z)), Message.NewImportMessage(ImportMessage.NewSetOutputFile(FSharpOption<string>.Some(output))));
            Assert.Equal(Size, m.importSource.volumeInfo.Value.Size);
            // After StartImport the loop waits for imported, polling every 50 ms for at most 60 s.
            // On a timeout, the progress check below fails.
            page.Send(Message.NewImportMessage(ImportMessage.StartImport));
            var watch = Stopwatch.StartNew();
            while (!page.Model.importSource.imported && watch.Elapsed < TimeSpan.FromSeconds(60)) Thread.Sleep(50);
            Assert.Equal(1.0, page.Model.importSource.progress.Value);
            // ActivateImportedFile opens the store just written as the current data.
            m = page.Send(Message.ActivateImportedFile);
            Assert.Equal(Size, m.dataInfo.Value.storeInfo.Size);
            // Voxel (9,0,0) is i = 9 in WriteRaw: 3000 + 40 * 9.
            using (var store = VolumeStore.Open(output))
            using (var vol = store.GetVolumeData(0))
                Assert.Equal((ushort)(3000 + 40 * 9), ((VolumeData<ushort>)vol).Tensor[9, 0, 0, 0]);
        }

        [Fact]
        public void ServedPageListsItsControlsAndPostedEventsReachUpdate()
        {
            // served as serve does (the app's web part and the embedded resources), on a free port
            var listener = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            // Binding to port 0 makes the OS pick a free port. The listener is stopped at once so
            // the server can take that port.
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var page = new Page(dir);
            var url = "http://localhost:" + port + "/";
            // Two web parts are served: the resources embedded in the app's assembly, such as
            // tfStuff.js, and the app's own page and event routes.
            using (Suave.WebPart.startServerLocalhost(port, Microsoft.FSharp.Collections.ListModule.OfArray(new[] {
                Suave.Reflection.assemblyWebPart(typeof(SettingsApp).Assembly), Aardvark.UI.MutableApp.toWebPart(null, false, page.App) })))
            using (var web = new WebClient())
            {
                var html = web.DownloadString(url);
                foreach (var label in new[] { "Open CT File", "Eye Separation", "Clipping", "Resolution", "Import CT Data", "<select" })
                    Assert.Contains(label, html);
                // the green mode button is the current mode; clicking it toggles the mode
                Assert.Equal(VolumeRenderMode.Iso, page.Model.renderMode);
                Assert.Matches("class=\"ui tiny button green\"[^>]*><span[^>]*>ISO<", html);
                // Node ids have the form n followed by digits; the ISO button's id is the target
                // of the posted click.
                var iso = Regex.Match(html, "<button id=\"(n\\d+)\"[^>]*><span[^>]*>ISO<").Groups[1].Value;
                // Events are posted as form fields id, name and arg. The model is read right
                // after, so the event must have been applied when the POST returns.
                web.UploadValues(url + "event", new NameValueCollection { { "id", iso }, { "name", "onclick" }, { "arg", "" } });
                Assert.Equal(VolumeRenderMode.Dvr, page.Model.renderMode);
                Assert.Matches("class=\"ui tiny button green\"[^>]*><span[^>]*>DVR<", web.DownloadString(url));
                Assert.Contains("createTransfer", web.DownloadString(url + "tfStuff.js"));

                // The eye-separation input is the one whose max is 0.05; its onchange carries the
                // new value as text.
                var eye = Regex.Match(html, "<input id=\"(n\\d+)\" max=\"0.05\"").Groups[1].Value;
                web.UploadValues(url + "event", new NameValueCollection { { "id", eye }, { "name", "onchange" }, { "arg", "0.02" } });
                Assert.Equal(0.02, page.Model.eyeGap);

                // The transfer-function editor is served as a separate page, and its div's id is
                // passed to createTransfer from tfStuff.js.
                var tfPage = web.DownloadString(url + "?page=transferFunction");
                var editor = Regex.Match(tfPage, "<div id=\"(n\\d+)\" onchange=").Groups[1].Value;
                Assert.Contains("createTransfer('" + editor + "'", tfPage);
                // The arg is a JSON array of points with density, opacity and a hex RGB colour;
                // 00FF00 becomes C3f(0, 1, 0).
                web.UploadValues(url + "event", new NameValueCollection { { "id", editor }, { "name", "onchange" },
                    { "arg", "[{\"density\":0.2,\"opacity\":0.0,\"color\":\"FF0000\"},{\"density\":0.8,\"opacity\":0.75,\"color\":\"00FF00\"}]" } });
                Assert.Equal(new[] { 0.0, 0.75 }, page.Model.currentTransferCoords.Select(c => c.opacity));
                Assert.Equal(new C3f(0.0f, 1.0f, 0.0f), page.Model.currentTransferCoords[1].color);
            }
        }
    }
}
