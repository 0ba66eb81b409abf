/*
 * Runs a ProjectServer on a free local port, rooted in a temporary directory, and checks project
 * sharing through it. A project saved under one key and user is fetched back only by that user,
 * and a fetched project changes a viewer's model only when its BellaRel flag is on. Viewer starts
 * the settings app as SettingsAppTests does, and Send applies one message and returns the model.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Aardvark.Base;
using Aardvark.Volumes;
using Microsoft.FSharp.Core;
using Velvilio.BellaRel;
using VolumeBrowser;
using Xunit;

namespace VolumeViewer.Tests
{
    public class SyncTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "sync-" + Guid.NewGuid().ToString("N"));
        readonly ProjectServer.Server server;

        public SyncTests()
        {
            Directory.CreateDirectory(dir);
            // Port 0 lets the OS choose a free port, which is released before the server binds it.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            var port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            server = new ProjectServer.Server(port, Path.Combine(dir, "server"));
        }

        public void Dispose()
        {
            // The server is disposed before its files under dir/server are deleted.
            server.Dispose();
            try { Directory.Delete(dir, true); } catch (Exception) { }
        }

        static Aardvark.UI.MutableApp<Model, Message> Viewer(BellaRel share, string dir)
        {
            var emit = new FSharpRef<FSharpFunc<Message, Unit>>(SettingsApp.IgnoreMessage.Instance);
            var app = SettingsApp.app(emit, share, dir).startAndGetState().Item2;
            emit.contents = new SettingsApp.MessageDispatcher(app);
            return app;
        }

        static Model Send(Aardvark.UI.MutableApp<Model, Message> app, Message m)
        {
            FSharpFunc<Guid, System.Collections.Generic.IEnumerable<Message>>.InvokeFast(app.update, Guid.Empty, new[] { m });
            return app.Model;
        }

        [Fact]
        public void ASavedProjectIsFetchedAndAppliedOnlyWhileSharing()
        {
            var raw = Path.Combine(dir, "vol.raw");
            // 16³ zero voxels at two bytes each. Only the first store option is given; the rest
            // are None.
            File.WriteAllBytes(raw, new byte[16 * 16 * 16 * 2]);
            var store = Path.Combine(dir, "vol.store");
            VolumeStore.Create(store, VolumeInfoModule.tryOfFileWithSize(new V3i(16, 16, 16), new FileInfo(raw)).Value,
                FSharpOption<bool>.Some(true), null, null, null, null, null, null).Dispose();
            var cti = Path.Combine(dir, "vol.cti");

            // The arguments are the server URL, a key, a user and the sharing flag; the saved file
            // lands under server/k1/home/ann.
            var sharing = new BellaRel(server.Url, "k1", "ann", true);
            var project = ProjectModule.tryOfStore(store).Value.project;
            // A copy of the default project with only the sixth field changed to 0.75, which
            // UpdateState later shows as thresholdValue.
            var edited = new Project(project.Version, project.Creation, project.StorePath, project.Name, project.DataInfo, 0.75, project.RenderMode,
                project.Skipping, project.Lighting, project.WorldBox, project.Slices, project.OrbitCenter, project.OrbitRadius, project.OrbitPhi,
                project.OrbitTheta, project.Annotations, project.SelectedAnnotation, project.TransferFunction);
            Synchronization.saveProject(sharing, cti, edited);
            Assert.True(File.Exists(Path.Combine(dir, "server", "k1", "home", "ann", "vol.cti")));
            // Another user under the same key gets nothing. ann gets the project back although the
            // local folder differs; only the file name matches.
            var fetched = Synchronization.fetchProject(new BellaRel(server.Url, "k1", "bob", true), Path.Combine("elsewhere", "vol.cti"));
            Assert.Null(fetched);
            fetched = Synchronization.fetchProject(sharing, Path.Combine("elsewhere", "vol.cti"));
            Assert.Equal(edited, fetched.Value);

            var on = Viewer(sharing, dir);
            var before = Send(on, Message.NewOpenFile(store));
            Assert.NotEqual(0.75, before.thresholdValue);
            // With sharing on, UpdateState applies the fetched project's threshold.
            Assert.Equal(0.75, Send(on, Message.NewUpdateState(fetched.Value)).thresholdValue);

            var off = Viewer(new BellaRel(server.Url, "k1", "ann", false), dir);
            var unchanged = Send(off, Message.NewOpenFile(store));
            // With the flag off, UpdateState returns the model unchanged, as the same reference.
            Assert.Same(unchanged, Send(off, Message.NewUpdateState(fetched.Value)));
            // a server that answers an error (an unknown route) gives no project
            Assert.Null(Synchronization.fetchProject(new BellaRel(server.Url + "/x", "k1", "ann", true), cti));
        }
    }
}
