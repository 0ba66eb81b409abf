using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Aardvark.Base;
using FSharp.Data.Adaptive;
using Microsoft.FSharp.Core;
using TestViewer;
using Xunit;
using Msg = TestViewer.TestViewerApp.Message;

namespace VolumeViewer.Tests
{
    [Collection("port 4322")]
    public class TestViewerTests
    {
        [Fact]
        public void EachSettingsMessageSetsItsFieldOnly()
        {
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
            Assert.Equal(Scene.Cube, m0.scene);
        }

        [Fact]
        public void AddAnnotationStoresTheCursorAndIsIgnoredWithoutOne()
        {
            var m0 = TestViewerApp.initial;
            Assert.Same(m0, TestViewerApp.update(m0, Msg.AddAnnotation));

            var p = new V3d(0.5, -1.0, 2.0);
            var m = TestViewerApp.update(TestViewerApp.update(m0, Msg.NewSetCursor(FSharpOption<V3d>.Some(p))), Msg.AddAnnotation);
            Assert.Equal(new[] { p }, m.annotations.ToArray());
        }

        /// <summary>serve listens on the fixed port 4322, so the page is served once in this test run.</summary>
        [Fact]
        public void ServedPageListsTheSettingsAndAPostedChoiceReachesTheModel()
        {
            var served = TestViewerApp.serve(null);
            try
            {
                using (var web = new WebClient())
                {
                    var page = web.DownloadString("http://localhost:4322/");
                    Assert.Equal(8, Regex.Matches(page, "<select ").Count);
                    Assert.Contains(">CoordinateCross</", page);
                    var id = Regex.Match(page, "Dataset</span>.*?<select id=\"(n\\d+)\"", RegexOptions.Singleline).Groups[1].Value;

                    web.UploadValues("http://localhost:4322/event", new NameValueCollection { { "id", id }, { "name", "onchange" }, { "arg", "Empty" } });
                    Assert.Equal(Scene.Empty, served.Item1._scene_.GetValue(AdaptiveToken.Top));

                    served.Item3.Invoke(Msg.NewSetCursorStyle(CursorStyle.CoordinateCross));
                    Assert.Equal(CursorStyle.CoordinateCross, served.Item1.__value.cursorStyle);
                    page = web.DownloadString("http://localhost:4322/");
                    Assert.Contains("selected=\"selected\" value=\"Empty\"", page);
                    Assert.Contains("selected=\"selected\" value=\"CoordinateCross\"", page);
                }
            }
            finally
            {
                served.Item2.Dispose();
            }
        }
    }
}
