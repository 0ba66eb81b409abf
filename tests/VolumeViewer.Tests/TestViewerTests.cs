/*
 * Tests the test viewer app: its update function message by message, its settings page served on
 * port 4322, argument parsing, and a full run of main. In that run, a window-opened hook writes a
 * point into the cursor pick image, moves the mouse, right-clicks and then closes the window.
 * TestViewerTests is in the "port 4322" collection, so its tests do not run alongside the
 * collection's other members.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Aardvark.Application;
using Aardvark.Application.WinForms;
using Aardvark.Base;
using Aardvark.Rendering;
using FSharp.Data.Adaptive;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using TestViewer;
using Xunit;
using Msg = TestViewer.TestViewerApp.Message;

namespace VolumeViewer.Tests
{
    /// <summary>Every test class that serves on the fixed port 4322 or counts the loaders alive is in this collection, so they run one after the other.</summary>
    [CollectionDefinition("port 4322")]
    public class Port4322 { }

    [Collection("port 4322")]
    public class TestViewerTests
    {
        [Fact]
        public void EachSettingsMessageSetsItsFieldOnly()
        {
            // Messages are folded through update starting from initial. Each sets one field, so
            // the end model holds every chosen value, while the camera stays the same object and
            // no annotations exist.
            var m0 = TestViewerApp.initial;
            var point = FSharpOption<V3d>.Some(new V3d(1.0, 2.0, 3.0));
            var m = new[] {
                Msg.NewSetScene(Scene.Empty), Msg.NewSetCursorKind(CursorKind.ReprojectWorld), Msg.NewSetReadback(Readback.Left),
                Msg.NewSetDisplayMode(DisplayMode.Stereo), Msg.NewSetCameraMode(FovMode.Physical), Msg.NewSetEyeSeparation(0.02),
                Msg.NewSetSystemCursor(SystemCursor.Show), Msg.NewSetCursorStyle(CursorStyle.Arrow), Msg.NewSetFadeBorder(FadeBorder.NoFading),
                Msg.NewSetCursor(point), Msg.Nop
            }.Aggregate(m0, TestViewerApp.update);

            Assert.Equal(new object[] { Scene.Empty, CursorKind.ReprojectWorld, Readback.Left, DisplayMode.Stereo, FovMode.Physical, 0.02, SystemCursor.Show, CursorStyle.Arrow, FadeBorder.NoFading, point },
                         new object[] { m.scene, m.cursorKind, m.readback, m.displayMode, m.cameraMode, m.eyeSeparation, m.systemCursor, m.cursorStyle, m.fadeBorder, m.cursor });
            Assert.Same(m0.camera, m.camera);
            Assert.Equal(0, m.annotations.Count);
            // The initial scene is Cube, so SetScene(Empty) is a real change.
            Assert.Equal(Scene.Cube, m0.scene);
        }

        [Fact]
        public void AddAnnotationStoresTheCursorAndIsIgnoredWithoutOne()
        {
            var m0 = TestViewerApp.initial;
            // Without a cursor, AddAnnotation returns the very same model.
            Assert.Same(m0, TestViewerApp.update(m0, Msg.AddAnnotation));

            var p = new V3d(0.5, -1.0, 2.0);
            var m = TestViewerApp.update(TestViewerApp.update(m0, Msg.NewSetCursor(FSharpOption<V3d>.Some(p))), Msg.AddAnnotation);
            Assert.Equal(new[] { p }, m.annotations.ToArray());
        }

        /// <summary>serve listens on the fixed port 4322, so the page is served once in this test run.</summary>
        [Fact]
        public void ServedPageListsTheSettingsAndAPostedChoiceReachesTheModel()
        {
            // serve returns a tuple: Item1 is the adaptive model, Item2 is what stops the server,
            // and Item3 is a function that sends a message to the app.
            var served = TestViewerApp.serve(null);
            try
            {
                using (var web = new WebClient())
                {
                    var page = web.DownloadString("http://localhost:4322/");
                    // The page has eight drop-downs.
                    Assert.Equal(8, Regex.Matches(page, "<select ").Count);
                    Assert.Contains(">CoordinateCross</", page);
                    // Singleline lets .*? cross lines, and the lazy match takes the first select
                    // after the Dataset label.
                    var id = Regex.Match(page, "Dataset</span>.*?<select id=\"(n\\d+)\"", RegexOptions.Singleline).Groups[1].Value;

                    // An onchange event with the option value as arg; the adaptive scene is read
                    // right after the POST returns.
                    web.UploadValues("http://localhost:4322/event", new NameValueCollection { { "id", id }, { "name", "onchange" }, { "arg", "Empty" } });
                    Assert.Equal(Scene.Empty, served.Item1._scene_.GetValue(AdaptiveToken.Top));

                    // A message sent directly through Item3 also reaches the model, and the next
                    // page marks both choices as selected.
                    served.Item3.Invoke(Msg.NewSetCursorStyle(CursorStyle.CoordinateCross));
                    Assert.Equal(CursorStyle.CoordinateCross, served.Item1.__value.cursorStyle);
                    page = web.DownloadString("http://localhost:4322/");
                    Assert.Contains("selected=\"selected\" value=\"Empty\"", page);
                    Assert.Contains("selected=\"selected\" value=\"CoordinateCross\"", page);
                }
            }
            finally
            {
                // Disposing in finally frees port 4322 even when an assertion fails.
                served.Item2.Dispose();
            }
        }

        [Fact]
        public void ParseArgsSkipsTestViewerAndTurnsStereoOff()
        {
            // --testViewer is skipped and --no-stereo clears stereo, which Args(true) starts out
            // set.
            Assert.False(TestViewerMain.parseArgs(new TestViewerMain.Args(true), ListModule.OfArray(new[] { "--testViewer", "--no-stereo" })).stereo);
            Assert.True(TestViewerMain.parseArgs(new TestViewerMain.Args(true), ListModule.OfArray(new[] { "--testViewer" })).stereo);
        }

        /// <summary>
        /// The test viewer started by main: once the pick layers hold a point under the mouse (as
        /// the renderer would write it), the next frame picks it as the cursor and a right click
        /// annotates it; closing the window ends main with 0.
        /// </summary>
        [Fact]
        public void TestViewerFromMainPicksTheCursorAndARightClickAnnotatesIt()
        {
            var p = new V3d(0.25, 0.5, -0.125);
            TestViewerMain.CursorPickResource picker = null;
            int frame = 0;
            Action<Window> opened = null;
            opened = w =>
            {
                // The handler removes itself first, so only the first window that opens gets the
                // render hook.
                Window.Opened -= opened;
                Program.On(w.AfterRender, FSharpFunc<Unit, Unit>.FromConverter(_ =>
                {
                    // Frame 1 finds the CursorPickResource among the render objects' uniforms,
                    // clears its pick image to (p, 1) and moves the mouse. Frame 2 right-clicks to
                    // annotate the picked point, and any later frame closes the window. First()
                    // throws if no such resource is found.
                    if (++frame == 1)
                    {
                        picker = ((RenderTask)w.RenderTask).RenderObjects.OfType<RenderObject>().SelectMany(o => o.Uniforms.Values)
                            .Select(kv => kv.Value).OfType<TestViewerMain.CursorPickResource>().First();
                        ((Aardvark.Rendering.Vulkan.Image)picker.pickData.GetValue(AdaptiveToken.Top, RenderToken.Empty)).Clear(new V4d(p, 1.0), 0, -1);
                        w.MoveMouse(new V2i(512, 384));
                    }
                    else if (frame == 2) w.Click(MouseButtons.Right);
                    else w.Close();
                    // null stands for F#'s unit return value.
                    return null;
                }));
            };
            Window.Opened += opened;
            // main returns only after the window is closed, and 0 is its exit code.
            Assert.Equal(0, Program.main(new[] { "--testViewer", "--no-stereo" }));
            // picker.settings holds the viewer's model, with one annotation at p and p as the
            // cursor.
            Assert.Equal(new[] { p }, picker.settings.__value.annotations.ToArray());
            Assert.Equal(p, picker.settings.__value.cursor.Value);
        }
    }
}
