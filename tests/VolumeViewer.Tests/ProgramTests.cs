/*
 * Tests the viewer program: argument parsing, whole runs of `main` that open a real window, the
 * click handler for annotations, gamepad flight and stereo projections. The full runs hook
 * `Window.Opened` and `AfterRender` to count frames, read the cursor resource, send app messages
 * through its update, press keys and close the window. They end when `main` returns 0. The `"port
 * 4322"` collection keeps this class from running in parallel with `LodTests`, and one run fetches
 * the page served at localhost:4322.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Aardvark.Application;
using Aardvark.Application.WinForms;
using Aardvark.Base;
using Aardvark.Rendering;
using Aardvark.Volumes;
using FSharp.Data.Adaptive;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Xunit;

namespace VolumeViewer.Tests
{
    [Collection("port 4322")]
    public class ProgramTests : IDisposable
    {
        /// <summary>
        /// A separate folder per test instance, removed in `Dispose`.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "program-" + Guid.NewGuid().ToString("N"));

        public ProgramTests() { Directory.CreateDirectory(dir); }
        public void Dispose() { try { Directory.Delete(dir, true); } catch (Exception) { } }

        [Fact]
        public void ParseArgsReadsEveryOptionAndSkipsUnknownOnes()
        {
            // Positional arguments fill the second field and the last one wins, so "last.cti"
            // replaces "vol.store". `--what` is skipped without taking "last.cti" as its value,
            // and `--no-stereo` clears the stereo flag.
            var a = Program.parseArgs(new Program.Args(null, null, true, null, null, null),
                ListModule.OfArray(new[] { "vol.store", "-t", "bone.tf2", "--no-stereo", "--server", "http://localhost:1", "--key", "k", "--user", "u", "--what", "last.cti" }));
            Assert.Equal(new Program.Args(FSharpOption<string>.Some("bone.tf2"), "last.cti", false, FSharpOption<string>.Some("http://localhost:1"),
                FSharpOption<string>.Some("k"), FSharpOption<string>.Some("u")), a);
            // a trailing option without its value is an unknown option, not a value
            Assert.Null(Program.parseArgs(new Program.Args(null, null, true, null, null, null), ListModule.OfArray(new[] { "--server" })).server);
        }

        [Fact]
        public void TheViewerStartsWithAStoreServesThePageLoadsTheVolumeAndEnds()
        {
            var store = MakeStore("vol");
            int frames = 0, loaders = 0;
            string page = null;
            // Counts frames, keeps the highest loader count seen, and on the fifth frame fetches
            // the page the viewer serves.
            Action<Window> opened = w => ((IDelegateEvent<FSharpHandler<Unit>>)w.AfterRender).AddHandler(new FSharpHandler<Unit>((s, u) =>
            {
                frames++;
                loaders = Math.Max(loaders, Aardvark.Volumes.Implementation.Diagnose.loaderCount.contents);
                if (frames == 5) using (var c = new WebClient()) page = c.DownloadString("http://localhost:4322/");
            }));
            Window.Opened += opened;
            // The run is expected to stop by itself after this many frames, as the check of 40
            // frames below relies on.
            Environment.SetEnvironmentVariable("VOLUMEVIEWER_FRAMES", "40");
            try
            {
                Assert.Equal(0, Program.main(new[] { store, "--no-stereo" }));
            }
            finally
            {
                // Both the handler and the variable are undone in `finally`, so a failed run does
                // not leak them into later tests.
                Window.Opened -= opened;
                Environment.SetEnvironmentVariable("VOLUMEVIEWER_FRAMES", null);
            }
            Assert.Equal(40, frames);
            Assert.True(loaders > 0);
            Assert.Contains("Open CT File", page);
        }

        /// <summary>
        /// Builds a store from an all-zero 32×24×20 raw file with default options.
        /// </summary>
        string MakeStore(string name)
        {
            var raw = Path.Combine(dir, name + ".raw");
            File.WriteAllBytes(raw, new byte[32 * 24 * 20 * 2]);
            var store = Path.Combine(dir, name + ".store");
            VolumeStore.Create(store, VolumeInfoModule.tryOfFileWithSize(new V3i(32, 24, 20), new FileInfo(raw)).Value,
                FSharpOption<bool>.Some(true), null, null, null, null, null, null).Dispose();
            return store;
        }

        /// <summary>The cursor texture of the viewer's window: it holds the app's settings and update.</summary>
        static Program.CursorResource CursorOf(Window w) =>
            ((RenderTask)w.RenderTask).RenderObjects.OfType<RenderObject>().SelectMany(o => o.Uniforms.Values)
                .Select(kv => kv.Value).OfType<Program.CursorResource>().First();

        /// <summary>
        /// Settings changes keep the open volume's one loader; opening another store disposes it
        /// (its log line) and leaves the new store's loader alone.
        /// </summary>
        [Fact]
        public void SettingsChangesKeepTheLoaderAndAnotherStoreReplacesIt()
        {
            var first = MakeStore("first");
            var second = MakeStore("second");
            var counts = new System.Collections.Generic.List<int>();
            var log = new StringWriter();
            var console = Console.Out;
            int frame = 0;
            Action<Window> opened = null;
            // The handler unsubscribes itself, so only the first window opened gets it. It is
            // declared as null first so the lambda can refer to itself.
            opened = w =>
            {
                Window.Opened -= opened;
                Program.On(w.AfterRender, FSharpFunc<Unit, Unit>.FromConverter(_ =>
                {
                    counts.Add(Aardvark.Volumes.Implementation.Diagnose.loaderCount.contents);
                    var update = CursorOf(w).update;
                    // Frame 2 toggles the mode, frame 3 sets a threshold, frame 4 opens the second
                    // store and frame 6 closes the window, so six loader counts are recorded.
                    if (++frame == 2) update.Invoke(Message.ToggleMode);
                    else if (frame == 3) update.Invoke(Message.NewSetThreshold(0.25, false));
                    else if (frame == 4) update.Invoke(Message.NewOpenFile(second));
                    else if (frame == 6) w.Close();
                    return null;
                }));
            };
            Window.Opened += opened;
            // A synchronized writer, because log lines may be written from other threads while the
            // test thread owns the console.
            Console.SetOut(TextWriter.Synchronized(log));
            try { Assert.Equal(0, Program.main(new[] { first, "--no-stereo" })); }
            finally { Console.SetOut(console); }
            Assert.Equal(new[] { 1, 1, 1, 1, 1, 1 }, counts);
            // Exactly one loader disposal is logged, the one for the first store when the second
            // replaces it.
            Assert.Single(log.ToString().Split('\n'), l => l.Contains("[Loader] Dispoed loader, remaining: 1"));
        }

        [Fact]
        public void CtrlLeftClickAddsAnAnnotationAndOtherClicksDoNot()
        {
            var sent = new System.Collections.Generic.List<Message>();
            using (var win = new Aardvark.Application.WinForms.GLFW.VulkanStereoWindow(false))
            {
                // Ctrl is still held for the last two clicks. The right click sends nothing and
                // the left click sends `AddAnnotation`, while the earlier left click without Ctrl
                // sends nothing.
                var handler = new Program.AddAnnotationOnClick(win, FSharpFunc<Message, Unit>.FromConverter(m => { sent.Add(m); return null; }));
                ((IDelegateEvent<FSharpHandler<MouseButtons>>)win.win.Mouse.Click).AddHandler(new FSharpHandler<MouseButtons>((s, b) => handler.Invoke(b)));
                win.win.Click(MouseButtons.Left);
                win.win.PressKey(Keys.LeftCtrl);
                win.win.Click(MouseButtons.Right);
                win.win.Click(MouseButtons.Left);
            }
            Assert.Equal(new[] { Message.AddAnnotation }, sent);
        }

        /// <summary>
        /// The viewer started by main: Shift, not Ctrl, picks the second surface while it is held,
        /// and the eye projections take the window's size, not the subsampled render size.
        /// </summary>
        [Fact]
        public void ShiftPicksTheSecondSurfaceAndTheEyesFollowTheWindowSize()
        {
            Program.CursorResource cursor = null;
            Trafo3d[] expected = null;
            var secondHit = new System.Collections.Generic.List<bool>();
            int frame = 0;
            Action<Window> opened = null;
            opened = w =>
            {
                Window.Opened -= opened;
                Program.On(w.AfterRender, FSharpFunc<Unit, Unit>.FromConverter(_ =>
                {
                    // Frame 1 records the cursor and the projections expected from the render
                    // size, eye separation and camera radius, and presses Ctrl. The following
                    // frames read `secondHit`: false with Ctrl, true with Shift, false after
                    // release, then the window closes.
                    if (++frame == 1)
                    {
                        cursor = CursorOf(w);
                        expected = new Program.StereoTrafoFactory(0.0003).Invoke(cursor.win.renderSize.GetValue(AdaptiveToken.Top),
                            ((IAdaptiveValue<double>)cursor.settings._eyeSeparation_).GetValue(AdaptiveToken.Top), cursor.settings._camera_.__value.radius);
                        w.PressKey(Keys.LeftCtrl);
                        return null;
                    }
                    secondHit.Add(((IAdaptiveValue<bool>)cursor.settings._secondHit_).GetValue(AdaptiveToken.Top));
                    if (frame == 2) { w.ReleaseKey(Keys.LeftCtrl); w.PressKey(Keys.LeftShift); }
                    else if (frame == 3) w.ReleaseKey(Keys.LeftShift);
                    else w.Close();
                    return null;
                }));
            };
            Window.Opened += opened;
            // Started without a store path.
            Assert.Equal(0, Program.main(new[] { "--no-stereo" }));
            Assert.Equal(new[] { false, true, false }, secondHit);
            Assert.Equal(expected.Select(t => t.Forward), cursor.projTrafos.GetValue(AdaptiveToken.Top).Select(t => t.Forward));
        }

        [Fact]
        public void APadStickFliesTheCamera()
        {
            // A virtual pad and a changeable clock let the test choose the stick position and the
            // elapsed time.
            var pad = GamePads<Program.XBoxPad, XBoxButton>.Connect("pad");
            var pads = AMapModule.ofList(ListModule.OfArray(new[] { Tuple.Create(pad.Id, (XBoxController)pad) }));
            var time = new ChangeableValue<DateTime>(new DateTime(2026, 1, 1));
            var controller = Program.CameraController.allPads(new ChangeableValue<double>(2.0), time, pads);
            var cam = CameraView.LookAt(V3d.OOO, V3d.IOO, V3d.OOI);
            pad.SetSticks(new V2d(1.0, 0.0), V2d.Zero);
            // The first run sets the start time. The clock is then advanced inside a transaction
            // so the adaptive controller sees the change.
            cam = controller.GetValue(AdaptiveToken.Top).Run(AdaptiveToken.Top, cam);
            TransactionModule.transact(FuncConvert.FromAction(() => time.Value = time.Value.AddSeconds(0.5)));
            var moved = controller.GetValue(AdaptiveToken.Top).Run(AdaptiveToken.Top, cam);
            // With 2.0 as the first argument, full right stick for 0.5 s moves the camera 2.0 ·
            // 0.5 = 1.0 along its right vector.
            Assert.Equal(1.0, (moved.Location - cam.Location).Length, 9);
            Assert.Equal(1.0, V3d.Dot(moved.Location - cam.Location, cam.Right), 9);
        }

        [Fact]
        public void StereoProjectionsAgreeAtTheConvergenceDistanceOnly()
        {
            // Three projections for a 1920×1080 view, eye separation 0.065 and convergence
            // distance 2.0.
            var trafos = new Program.StereoTrafoFactory(0.0003).Invoke(new V2i(1920, 1080), 0.065, 2.0);
            Assert.Equal(3, trafos.Length);
            V3d Ndc(Trafo3d t, V3d p) => Mat.TransformPosProj(t.Forward, p);
            var atConvergence = new V3d(0.1, 0.0, -2.0);
            // A point at the convergence distance lands at the same NDC x in both eyes. A nearer
            // point lands further right in the first eye, and the third projection lies midway
            // between the two.
            Assert.Equal(Ndc(trafos[0], atConvergence).X, Ndc(trafos[1], atConvergence).X, 9);
            var nearer = new V3d(0.1, 0.0, -1.0);
            Assert.True(Ndc(trafos[0], nearer).X > Ndc(trafos[1], nearer).X);
            Assert.Equal(Ndc(trafos[2], nearer).X, (Ndc(trafos[0], nearer).X + Ndc(trafos[1], nearer).X) / 2.0, 9);
        }
    }
}
