/*
 * Builds and runs the stereo volume viewer around one settings model and its update function.
 * Command-line options, pad, keyboard and mouse handlers, and cursor and resize callbacks all feed
 * that function. The volume scene renders offscreen into layered textures, and the window's own
 * render task composites that image with the browser overlay. After each frame, FlyWithPads turns
 * the pads' camera into orbit messages. WaitClosure and ResizeLoopClosure share a lock and a dirty
 * flag between the size callback and the resize thread, and the small Sg classes each wrap a scene
 * in one uniform or render state.
 */
using System;
using System.Linq;
using System.Threading;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Collections;
using FSharp.Data.Adaptive;
using Aardvark.Base;
using Aardvark.Rendering;
using Aardvark.Application;
using SgF = Aardvark.SceneGraph.SgFSharp.Sg;

public static partial class Program
{
    /// <summary>
    /// Starts the stereo viewer: window, settings page (localhost:4322), the file and transfer
    /// function of the command line, project sharing, game pads, the browser surface with its
    /// cursor, resizing, the volume with the solid scene, cursor picking, compositing; runs the
    /// window until it closes and returns 0. With --testViewer the test viewer runs instead.
    /// </summary>
    public static int runStereoViewer(string[] argv)
    {
        // The test viewer replaces everything below, including the window; its result is returned
        // as is.
        if (Array.IndexOf(argv, "--testViewer") >= 0) return TestViewerMain.runTestViewer(argv);
        killAardium();
        // parseArgs overrides these defaults from argv, passed as an F# list.
        Args args = parseArgs(new Args(null, null, true, null, null, null), ListModule.OfArray(argv));
        // The cleanup at the end of this block runs before the window is disposed, so
        // subscriptions end while it still exists.
        using (var win = new Aardvark.Application.WinForms.GLFW.VulkanStereoWindow(args.stereo))
        {
            var runtime = win.runtime;
            // Value maps absent options to null; the last flag is true only when a server was
            // given.
            var bellaRel = new VolumeViewer.BellaRel(Value(args.server), Value(args.key), Value(args.user), args.server != null);
            // The tuple gives the adaptive model, a disposable released at the end, and the update
            // function that every handler below sends messages to.
            var served = VolumeViewer.SettingsApp.serve(runtime, bellaRel, Environment.CurrentDirectory);
            VolumeViewer.AdaptiveModel settings = served.Item1;
            FSharpFunc<VolumeViewer.Message, Unit> update = served.Item3;

            // The command-line file and transfer function reach the model as ordinary messages
            // before the window runs.
            if (args.@file != null)
                update.Invoke(VolumeViewer.Message.NewOpenFile(args.@file));
            if (args.transfer != null)
            {
                // An unreadable transfer file gives None, and then nothing is sent.
                var tf = Aardvark.Volumes.TransferFunction.tryOfFile(args.transfer.Value);
                if (tf != null)
                    update.Invoke(VolumeViewer.Message.NewSetTransferFunction(PrintCoordsList.Instance.Invoke(tf.Value)));
            }
            // Started without waiting and with no cancellation token; it runs only when bellaRel
            // reports ready.
            if (bellaRel.ready)
                FSharpAsync.Start(ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(new SyncProjectLoop(update, settings)), null);

            // Game pads: A toggles the render mode, the sticks and triggers fly the camera.
            var toggle = new ButtonToggleHandler(update);
            // Ids of pads already given the toggle handler: HashSet.Add is false for a known id,
            // so a pad listed again in a later map is not hooked twice.
            var subscribed = new System.Collections.Generic.HashSet<int>();
            var connected = GamePads<XBoxPad, XBoxButton>.Connected;
            var padSubscription = connected.AddCallback(FSharpFunc<FSharpMap<int, XBoxPad>, Unit>.FromConverter(m =>
            {
                foreach (var kv in m)
                    if (subscribed.Add(kv.Key)) On(kv.Value.ButtonDown, toggle);
                return null;
            }));
            // The connected pads as an adaptive map of controllers, rebuilt whenever the connected
            // map changes.
            var pads = AMapModule.bind(FSharpFunc<FSharpMap<int, XBoxPad>, IAdaptiveHashMap<int, XBoxController>>.FromConverter(m =>
                AMapModule.ofList(ListModule.OfSeq(m.Select(kv => Tuple.Create(kv.Key, (XBoxController)kv.Value))))), connected);
            // One camera function for all pads, using the camera speed setting and driven by the
            // window clock.
            var padCamera = CameraController.allPads(settings._cameraSpeed_, win.win.Time, pads);

            // The browser surface shows the settings page; its cursor becomes the window's.
            var offler = new Offler.Offler(new Offler.OfflerConfig("http://localhost:4322/", 1024, 768, true));
            // Last cursor name, shared by both cursor handlers below, starting at default.
            var last = new FSharpRef<string>("default");
            // Cursor changes of the browser surface go to CursorChangedCallback with the window,
            // the model and the shared name.
            new AddCursorHandler(offler).Invoke(CursorHandlerFactory.Instance.Invoke(
                FuncConvert.FromFunc<object, string, Unit>((_, a) => new CursorChangedCallback(win, settings, last).Invoke(a))));
            // Changes of the model's cursor position go through CursorCallback, with the same
            // shared name.
            var cursorSubscription = ((IAdaptiveValue<FSharpOption<VolumeViewer.Position>>)settings._cursor_).AddCallback(new CursorCallback(win, settings, last));

            // The surface follows the render size on a thread of its own.
            var resizeLock = new object();
            // Shared by the size callback and the resize thread under resizeLock; it starts true,
            // so the initial size counts as not yet applied.
            var dirty = new FSharpRef<bool>(true);
            // A size change only sets the flag and pulses; the resizing itself happens on the
            // thread started next.
            var sizeSubscription = win.renderSize.AddCallback(FSharpFunc<V2i, Unit>.FromConverter(_ => new WaitClosure(resizeLock, dirty).Invoke(null)));
            // Background, so its endless loop does not keep the process alive after the window
            // closes.
            new Thread(() => new ResizeLoopClosure(win, offler, resizeLock, dirty).Invoke(null)) { IsBackground = true }.Start();

            // Stereo projections (right, left, mono) for the window's size (the physical screen,
            // whatever the resolution setting), eye separation and the orbit radius as
            // convergence distance; the render targets take the clamped, subsampled size.
            IAdaptiveValue<V2i> renderSize = AValModule.map2(RenderSizeClamp.Instance, win.renderSize, (IAdaptiveValue<double>)settings._subsampling_);
            // The radius is read from the current camera value, not tracked; the map depends only
            // on view, so convergence updates when the view changes.
            IAdaptiveValue<double> convergence = AValModule.map(FSharpFunc<CameraView, double>.FromConverter(_ => settings._camera_.__value.radius), settings._camera_.view);
            IAdaptiveValue<Trafo3d[]> projTrafos = AValModule.map3(new StereoTrafoFactory(0.0003), win.renderSize, (IAdaptiveValue<double>)settings._eyeSeparation_, convergence);

            // Input: frames advance the orbit camera, Shift picks the second surface, a double
            // click centers on the cursor, Ctrl+click adds an annotation.
            On(win.win.AfterRender, FSharpFunc<Unit, Unit>.FromConverter(_ => { FlyWithPads(padCamera, settings, update); return new RenderedMessageSender(update).Invoke(null); }));
            // Set by both Ctrl key handlers below.
            var ctrlDown = new FSharpRef<bool>(false);
            // Each Shift key sets the second-hit flag on press and clears it on release.
            foreach (var shift in new[] { Keys.LeftShift, Keys.RightShift })
            {
                On(win.win.Keyboard.KeyDown(shift), new SetSecondHitTrue(update));
                On(win.win.Keyboard.KeyUp(shift), new SetSecondHitFalse(update));
            }
            On(win.win.Keyboard.KeyDown(Keys.LeftCtrl), new CtrlDownSetter(ctrlDown));
            On(win.win.Keyboard.KeyDown(Keys.RightCtrl), new CtrlDownSetterB(ctrlDown));
            On(win.win.Mouse.DoubleClick, new CenterOnClick(update));
            On(win.win.Mouse.Click, new AddAnnotationOnClick(win, update));

            // The solid scene: measurement, annotations and the 3D cursor, lit.
            var effects = new Aardvark.UI.FShadeSceneGraph.SgEffectBuilder<object>();
            // Rebuilt whenever the current measurement changes.
            var measurement = SgF.dynamic(AValModule.map<FSharpOption<VolumeViewer.Measurement>, Aardvark.SceneGraph.ISg>(
                FSharpFunc<FSharpOption<VolumeViewer.Measurement>, Aardvark.SceneGraph.ISg>.FromConverter(m => new MeasurementSgMapper(settings).Invoke(m)),
                (IAdaptiveValue<FSharpOption<VolumeViewer.Measurement>>)settings._currentMeasurement_));
            // Each annotation gets its own dynamic node; an annotation whose binder gives None
            // draws nothing.
            var annotations = SgF.dynamic(AValModule.map(FSharpFunc<IndexList<VolumeBrowser.AdaptiveAnnotation>, Aardvark.SceneGraph.ISg>.FromConverter(list =>
                SgF.ofSeq(list.Select(a => SgF.dynamic(AValModule.map(FSharpFunc<FSharpOption<Aardvark.UI.ISg<object>>, Aardvark.SceneGraph.ISg>.FromConverter(o =>
                    o == null ? SgF.empty : o.Value), new AnnotationBinder(settings).Invoke(a)))).ToList())), settings._annotations_.Content));
            // A red sphere of radius 0.01, placed at the cursor position, or at
            // PositionOrDefault's fallback when there is no cursor.
            var cursor = Aardvark.UI.SceneGraphUi.SgFSharpHelpers.unboxed<object>(
                new TranslationSg(AValModule.map(PositionOrDefault.Instance, (IAdaptiveValue<FSharpOption<VolumeViewer.Position>>)settings._cursor_)),
                Aardvark.UI.SgPrimitives.Sg.constantSphere<object>(4, C4b.Red, 0.01));
            // Measurement, annotations and cursor are grouped, stripped of UI events and run
            // through the effects from TrafoEffects.
            var solid = effects.Run(new TrafoEffects(effects).Invoke(null)).Invoke(Aardvark.UI.SceneGraphUi.Sg.noEvents<object>(
                SgF.ofList(ListModule.OfArray(new Aardvark.SceneGraph.ISg[] { measurement, annotations, cursor }))));

            // Layered render targets: colour and depth layers, one layer per eye.
            var layers = args.stereo ? 2 : 1;
            // The same symbol instance names the attachment in both the signature and the
            // framebuffer, so the two match.
            var depthLayersSymbol = Symbol.Create("DepthLayers");
            // One sample, layers layers, and ProjTrafo and ViewTrafo as the per-layer names; the
            // attachment formats must match the texture arrays created below.
            var signature = runtime.CreateFramebufferSignature(
                new[] { Tuple.Create(DefaultSemantic.Colors, TextureFormat.Rgba8), Tuple.Create(depthLayersSymbol, TextureFormat.Rgba32f) },
                FSharpOption<TextureFormat>.Some(TextureFormat.Depth24Stencil8), 1, layers, new[] { "ProjTrafo", "ViewTrafo" });

            // The volume, with its settings as uniforms.
            var config = LodConfig;
            // True while the data option is Some.
            var hasVolume = AValModule.map(FSharpFunc<FSharpOption<VolumeViewer.VolumeInfo>, bool>.FromConverter(d => d != null), (IAdaptiveValue<FSharpOption<VolumeViewer.VolumeInfo>>)settings._data_);
            var view = settings._camera_.view;
            // The scene is rebuilt only when hasVolume flips, not on every settings change; the
            // settings reach it as the uniforms below.
            Aardvark.SceneGraph.ISg scene = SgF.dynamic(AValModule.map(FSharpFunc<bool, Aardvark.SceneGraph.ISg>.FromConverter(show =>
                new VolumeNodeFactory(settings, config, signature, solid).Invoke(show)), hasVolume));
            // Each wrapper encloses the scene built so far, so the last one applied is outermost.
            scene = new BlendModeSg(AValModule.constant(BlendMode.Blend)).Invoke(scene);
            scene = new BoolValueSg(AValModule.constant(args.stereo)).Invoke(scene);
            scene = new ViewportSizeSg(renderSize).Invoke(scene);
            // HighlightPos: CursorRadiusVector combines the cursor with the constant 500.0.
            scene = new ConstantColorSg(AValModule.map2(CursorRadiusVector.Instance, (IAdaptiveValue<FSharpOption<VolumeViewer.Position>>)settings._cursor_, AValModule.constant(500.0))).Invoke(scene);
            // MeasureDistance comes from the current measurement through MeasurementColor.
            scene = new ColorValueSg(AValModule.map(MeasurementColor.Instance, (IAdaptiveValue<FSharpOption<VolumeViewer.Measurement>>)settings._currentMeasurement_)).Invoke(scene);
            scene = SgF.uniform("Threshold", (IAdaptiveValue<double>)settings._threshold_, scene);
            scene = SgF.uniform("RenderMode", (IAdaptiveValue<Aardvark.Volumes.VolumeRenderMode>)settings._mode_, scene);
            scene = SgF.uniform("TransferFunction", (IAdaptiveValue<FSharpList<Aardvark.Volumes.Coord>>)settings._currentTranfer_, scene);
            scene = SgF.uniform("ClippingPlane0", AValModule.map2(ClipPlaneFactory.Instance, (IAdaptiveValue<VolumeViewer.Clipping>)settings._clipping_, (IAdaptiveValue<double>)settings._clipDistance_), scene);
            // The per-eye arrays ProjTrafos and ViewTrafos, plus a single ViewTrafo and a
            // ProjTrafo chosen by FirstTrafo.
            scene = new ProjTrafosSg(projTrafos).Invoke(scene);
            scene = new TrafoArraySg(AValModule.map(ViewTrafosArray.Instance, view)).Invoke(scene);
            scene = new TrafoSgA(AValModule.map(ViewTrafo.Instance, view)).Invoke(scene);
            scene = new ProjTrafoSg(AValModule.map(FirstTrafo.Instance, projTrafos)).Invoke(scene);

            // Compiled against the layered signature rather than the window's, so this scene
            // renders offscreen.
            var sceneTask = Aardvark.SceneGraph.SceneGraphRuntimeExtensions.CompileRender(runtime, signature, scene);
            // All three arrays follow renderSize and share the signature's layer count.
            var color = runtime.CreateTexture2DArray(renderSize, TextureFormat.Rgba8, 1, 1, layers);
            var depthLayers = runtime.CreateTexture2DArray(renderSize, TextureFormat.Rgba32f, 1, 1, layers);
            var depth = runtime.CreateTexture2DArray(renderSize, TextureFormat.Depth24Stencil8, 1, 1, layers);
            var framebuffer = runtime.CreateFramebuffer(signature, new[]
            {
                new System.Collections.Generic.KeyValuePair<Symbol, IAdaptiveValue<IFramebufferOutput>>(DefaultSemantic.Colors, AdaptiveResource.map(TextureOutputOne.Instance, color)),
                new System.Collections.Generic.KeyValuePair<Symbol, IAdaptiveValue<IFramebufferOutput>>(depthLayersSymbol, AdaptiveResource.map(TextureOutputTwo.Instance, depthLayers)),
                new System.Collections.Generic.KeyValuePair<Symbol, IAdaptiveValue<IFramebufferOutput>>(DefaultSemantic.DepthStencil, AdaptiveResource.map(TextureOutputThree.Instance, depth)),
            });
            // Renders the compiled scene into the framebuffer; the result goes to CursorResource
            // below.
            var renderResult = RenderTaskModule.renderTo(sceneTask, framebuffer);

            // The cursor is picked from the depth layers of each rendered frame.
            var stereoImage = new CursorResource { win = win, update = update, settings = settings, projTrafos = projTrafos, color = color, depthLayers = depthLayers, renderResult = renderResult };

            // Compositing: the stereo image on a full-screen quad, the browser overlay after it.
            var stereoQuad = new DiffuseTextureSg(stereoImage).Invoke(
                effects.Run(new BindStereoEffects(effects).Invoke(null)).Invoke(Aardvark.UI.SceneGraphUi.Sg.noEvents<object>(SgF.fullScreenQuad)));
            // A one-pixel RGBA image as the overlay's texture.
            var browserImage = new PixTexture2d(new PixImageMipMap(new PixImage[] { new PixImage<byte>(Col.Format.RGBA, V2i.II) }), TextureParamsModule.empty);
            Aardvark.SceneGraph.ISg overlay = new DiffuseTextureSg(AValModule.constant<ITexture>(browserImage)).Invoke(
                effects.Run(new BindBrowserEffects(effects).Invoke(null)).Invoke(Aardvark.UI.SceneGraphUi.Sg.noEvents<object>(SgF.fullScreenQuad)));
            // The overlay pass comes after the main pass, so it draws over the stereo quad;
            // blending and no depth test let the quad show through.
            overlay = new AfterMainSg(RenderPassModule.after("browser", RenderPassOrder.Arbitrary, RenderPassModule.main)).Invoke(overlay);
            overlay = new BlendModeSgB(AValModule.constant(BlendMode.Blend)).Invoke(overlay);
            overlay = new DepthTestSg(AValModule.constant(DepthTest.None)).Invoke(overlay);
            // Identity transforms keep the full-screen quad in screen space.
            overlay = new TrafoSgB(Trafo3d.Identity).Invoke(overlay);
            overlay = new TrafoSgC(Trafo3d.Identity).Invoke(overlay);
            overlay = new TrafoSgD(Trafo3d.Identity).Invoke(overlay);

            // The window draws only the two full-screen quads; the volume scene reaches it only
            // through stereoImage.
            win.RenderTask = Aardvark.SceneGraph.SceneGraphRuntimeExtensions.CompileRender(runtime, win.FramebufferSignature, SgF.ofList(ListModule.OfArray(new[] { stereoQuad, overlay })));
            // Blocks until the window closes.
            win.Run();

            // Cleanup order: callbacks first, then the browser surface, then the settings server's
            // disposable.
            padSubscription.Dispose();
            cursorSubscription.Dispose();
            sizeSubscription.Dispose();
            offler.Dispose();
            served.Item2.Dispose();
        }
        // Reached only when the test viewer was not requested, after the window has been disposed.
        return 0;
    }

    /// <summary>
    /// The volume's level of detail: only a brick of zeros (largest value below the smallest
    /// positive double) stays coarse; a brick with data is refined until a voxel spans 0.01 degrees.
    /// </summary>
    internal static readonly Aardvark.Volumes.VolumeLodConfig LodConfig = new Aardvark.Volumes.VolumeLodConfig(double.Epsilon, 0.01);

    /// <summary>
    /// F# None is null here, so absent options become null strings.
    /// </summary>
    static string Value(FSharpOption<string> o) => o == null ? null : o.Value;

    /// <summary>
    /// Adds f as a handler that ignores the sender; handlers added this way are never removed.
    /// </summary>
    internal static void On<T>(IEvent<FSharpHandler<T>, T> e, FSharpFunc<T, Unit> f) =>
        ((IDelegateEvent<FSharpHandler<T>>)e).AddHandler(new FSharpHandler<T>((_, a) => f.Invoke(a)));

    /// <summary>
    /// Applies the pads' fly camera to the orbit camera's view; a changed view becomes an orbit
    /// around the point the camera looks at, at the same radius.
    /// </summary>
    static void FlyWithPads(IAdaptiveValue<AdaptiveFunc<CameraView>> padCamera, VolumeViewer.AdaptiveModel settings, FSharpFunc<VolumeViewer.Message, Unit> update)
    {
        // Read with AdaptiveToken.Top, so this call adds no adaptive dependency.
        var current = settings._camera_.view.GetValue(AdaptiveToken.Top);
        var moved = padCamera.GetValue(AdaptiveToken.Top).Run(AdaptiveToken.Top, current);
        // No message when the pads left the view unchanged.
        if (moved.Equals(current)) return;
        var radius = settings._camera_.__value.radius;
        // Example: location (0, 0, 5), forward (0, 0, -1) and radius 5 give center (0, 0, 0), back
        // (0, 0, 1), azimuth atan2(0, 0) = 0 and elevation asin(1) = pi/2.
        var back = -moved.Forward;
        // back.Z is clamped to [-1, 1] because rounding can push it just outside, where Asin gives
        // NaN.
        update.Invoke(VolumeViewer.Message.NewCameraMessage(Velvilio.Volumes.Api.OrbitMessage.NewSet(
            moved.Location + moved.Forward * radius, radius, Math.Atan2(back.Y, back.X), Math.Asin(Math.Max(-1.0, Math.Min(1.0, back.Z))))));
    }

    /// <summary>A game pad of the device provider as the program's controller type.</summary>
    public sealed class XBoxPad : GamePad<XBoxButton>, XBoxController
    {
        /// <summary>
        /// Each change of the pressed set rebuilds an adaptive set from it.
        /// </summary>
        public IAdaptiveHashSet<XBoxButton> Buttons =>
            ASetModule.bind(FSharpFunc<FSharpSet<XBoxButton>, IAdaptiveHashSet<XBoxButton>>.FromConverter(s => ASetModule.ofList(SetModule.ToList(s))), PressedButtons);
    }

    internal sealed partial class WaitClosure
    {
        /// <summary>Marks the surface size as out of date and wakes the resize loop.</summary>
        public override Unit Invoke(Unit unitVar)
        {
            lock (lockObject)
            {
                dirty.contents = true;
                // PulseAll needs the monitor held, hence inside the lock; it wakes any thread
                // waiting on lockObject.
                System.Threading.Monitor.PulseAll(lockObject);
            }
            return null;
        }
    }

    internal sealed partial class ResizeLoopClosure
    {
        /// <summary>Resizes the browser surface whenever the render size was marked, forever.</summary>
        public override Unit Invoke(Unit unitVar)
        {
            // Never exits; the thread is background, so it ends with the process.
            while (true)
            {
                lock (lockObject)
                {
                    // Each pass holds lockObject, the monitor WaitClosure pulses, while
                    // ResizeOnRender runs.
                    Program.ResizeOnRender(win, offler, lockObject, dirty, null);
                }
            }
        }
    }

    internal sealed partial class BlendModeSg { public override Aardvark.SceneGraph.ISg Invoke(Aardvark.SceneGraph.ISg sg) => SgF.blendMode(mode, sg); }
    internal sealed partial class BoolValueSg { public override Aardvark.SceneGraph.ISg Invoke(Aardvark.SceneGraph.ISg sg) => SgF.uniform("IsStereo", value, sg); }
    internal sealed partial class ViewportSizeSg { public override Aardvark.SceneGraph.ISg Invoke(Aardvark.SceneGraph.ISg sg) => SgF.uniform("ViewportSize", value, sg); }
    internal sealed partial class ConstantColorSg { public override Aardvark.SceneGraph.ISg Invoke(Aardvark.SceneGraph.ISg sg) => SgF.uniform("HighlightPos", value, sg); }
    internal sealed partial class ColorValueSg { public override Aardvark.SceneGraph.ISg Invoke(Aardvark.SceneGraph.ISg sg) => SgF.uniform("MeasureDistance", value, sg); }
    internal sealed partial class ProjTrafosSg { public override Aardvark.SceneGraph.ISg Invoke(Aardvark.SceneGraph.ISg sg) => SgF.uniform("ProjTrafos", projTrafos, sg); }
    internal sealed partial class TrafoArraySg { public override Aardvark.SceneGraph.ISg Invoke(Aardvark.SceneGraph.ISg sg) => SgF.uniform("ViewTrafos", value, sg); }
    internal sealed partial class TrafoSgA { public override Aardvark.SceneGraph.ISg Invoke(Aardvark.SceneGraph.ISg sg) => SgF.viewTrafo(m, sg); }
    internal sealed partial class AfterMainSg { public override Aardvark.SceneGraph.ISg Invoke(Aardvark.SceneGraph.ISg sg) => SgF.pass(afterMain, sg); }
    internal sealed partial class BlendModeSgB { public override Aardvark.SceneGraph.ISg Invoke(Aardvark.SceneGraph.ISg sg) => SgF.blendMode(mode, sg); }
    internal sealed partial class DepthTestSg { public override Aardvark.SceneGraph.ISg Invoke(Aardvark.SceneGraph.ISg sg) => SgF.depthTest(test, sg); }
    internal sealed partial class TrafoSgB { public override Aardvark.SceneGraph.ISg Invoke(Aardvark.SceneGraph.ISg sg) => SgF.viewTrafo(m, sg); }
    internal sealed partial class TrafoSgC { public override Aardvark.SceneGraph.ISg Invoke(Aardvark.SceneGraph.ISg sg) => SgF.projTrafo(m, sg); }
}
