/*
 * Sets up and runs a stereo test viewer in which a settings model, shown on a browser surface,
 * drives an orbit camera, a scene of cube, annotation markers and 3D cursor, and the final
 * presentation. The scene graph renders into three-layer colour, depth and pick textures, one
 * layer per projection. The window's own render task then draws those layers on a full-screen quad
 * and blends the browser image over it. Settings reach the graph as adaptive values, and input and
 * frame events go back as messages through the served update function. A background thread and the
 * render-size callback share a lock and a dirty flag to keep the browser surface sized, and
 * everything subscribed or served is disposed after the window's run loop returns.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Aardvark.Application.WinForms.GLFW;
using Aardvark.Base;
using Aardvark.Rendering;
using Aardvark.SceneGraph;
using FSharp.Data.Adaptive;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Quotations;
using SgF = Aardvark.SceneGraph.SgFSharp.Sg;
using UiSg = Aardvark.UI.SceneGraphUi.Sg;

public static partial class TestViewerMain
{
    /// <summary>
    /// Starts the test viewer: window, its settings page (localhost:4322) on the browser surface
    /// with its cursor, resizing, the projections for the FOV mode, the orbit camera per frame,
    /// double click to centre and right click to annotate, the test scene with the annotation
    /// markers and the 3D cursor rendered into colour, depth and pick layers (left, right,
    /// centre), the cursor picked from them, and the compositing; runs the window until it closes
    /// and returns 0.
    /// </summary>
    public static int runTestViewer(string[] argv)
    {
        killAardium();
        Args args = parseArgs(new Args(true), ListModule.OfArray(argv));
        // The window is disposed when this using block ends, which happens only after Run has
        // returned and the cleanup below has run.
        using (var win = new VulkanStereoWindow(args.stereo))
        {
            var runtime = win.runtime;
            // serve returns a triple: Item1 is the adaptive settings model read throughout, Item3
            // the update function that input and frame handlers send messages to, and Item2 a
            // disposable released at the end.
            var served = TestViewer.TestViewerApp.serve(runtime);
            TestViewer.AdaptiveModel settings = served.Item1;
            FSharpFunc<TestViewer.TestViewerApp.Message, Unit> update = served.Item3;

            // The browser surface shows the settings page; its cursor becomes the window's.
            var offler = new Offler.Offler(new Offler.OfflerConfig("http://localhost:4322/", 1024, 768, true));
            // One mutable cursor name, starting at "default", is handed to both the name handler
            // and the position handler, so both work on the same value.
            var last = new FSharpRef<string>("default");
            new CursorChangedSubscriber(offler).Invoke(StringHandlerFactory.Instance.Invoke(
                FuncConvert.FromFunc<object, string, Unit>((_, a) => new CursorNameHandler(win, settings, last).Invoke(a))));
            // The subscription is kept so it can be disposed after Run, which stops the handler
            // once the window is gone.
            var cursorSubscription = settings._cursor_.AddCallback(new CursorPositionHandler(win, settings, last));

            // The surface follows the render size on a thread of its own.
            var resizeLock = new object();
            // Starts true, so the surface counts as out of date from the start.
            var dirty = new FSharpRef<bool>(true);
            // Each render-size change only sets the flag and pulses the lock; the resize itself
            // runs on the thread below, not inside this callback.
            var sizeSubscription = win.renderSize.AddCallback(FSharpFunc<V2i, Unit>.FromConverter(_ => new DirtyFlagCapture(resizeLock, dirty).Invoke(null)));
            // A background thread does not keep the process alive, so its endless loop ends with
            // the process after Run returns.
            new Thread(() => new StereoWindowUpdateFunc(win, offler, resizeLock, dirty).Invoke(null)) { IsBackground = true }.Start();

            // Projections (one eye, the other, centre) for the screen size, the eye separation, the
            // orbit radius as convergence distance and the FOV mode.
            var view = settings._camera_.view;
            // Mapped over the view so it re-evaluates on every camera change, but the radius is
            // read from the camera's current state rather than from the mapped view value.
            var convergence = AValModule.map(FSharpFunc<CameraView, double>.FromConverter(_ => settings._camera_.__value.radius), view);
            // Recomputed whenever the render size, the eye separation or the (convergence, camera
            // mode) pair changes; the resulting array feeds ProjTrafos, and its first element
            // becomes ProjTrafo below.
            IAdaptiveValue<Trafo3d[]> projTrafos = AValModule.map3(new PerspectiveTrafoBuilder(0.0003), win.renderSize, settings._eyeSeparation_,
                AValModule.map2(FovTupleCreator.Instance, convergence, settings._cameraMode_));

            // Frames advance the orbit camera; a double click centres on the cursor, a right click
            // annotates it.
            new AfterRenderSubscriber(win).Invoke(UnitHandlerFactory.Instance.Invoke(
                FuncConvert.FromFunc<object, Unit, Unit>((_, u) => new RenderedCameraFunc(update).Invoke(u))));
            // Mouse input comes from the native window, and both handlers send their messages
            // through update.
            Program.On(win.win.Mouse.DoubleClick, new MouseCenterHandler(update));
            Program.On(win.win.Mouse.Click, new MouseAnnotationHandler(update));

            // The test scene: the cube (or nothing), a marker per annotation and the cursor in the
            // chosen style at the picked point, all writing pick data.
            var effects = new Aardvark.UI.FShadeSceneGraph.SgEffectBuilder<object>();
            // A grey box of edge 1 centred at the origin (from -0.5 to 0.5 on each axis), built
            // once and handed to SceneToSgFunc for each scene value.
            var cube = effects.Run(new BindTrafoEffectFunc(effects).Invoke(null)).Invoke(
                Aardvark.UI.SgPrimitives.Sg.box<object>(AValModule.constant(new C4b(200, 200, 200)), AValModule.constant(Box3d.FromCenterAndSize(V3d.Zero, V3d.III))));
            // The scene node is rebuilt each time the settings scene changes, while the cube node
            // is shared across rebuilds.
            var scene = SgF.dynamic(AValModule.map(FSharpFunc<TestViewer.Scene, ISg>.FromConverter(s => new SceneToSgFunc(cube).Invoke(s)), settings._scene_));
            // The whole marker list is rebuilt from the annotation list on any change, with one
            // translated marker per point.
            var markers = effects.Run(new BindTrafoVertexEffectFunc(effects).Invoke(null)).Invoke(UiSg.noEvents<object>(SgF.dynamic(AValModule.map(
                FSharpFunc<IndexList<V3d>, ISg>.FromConverter(list => SgF.ofSeq(list.Select(p => (ISg)TranslatedMarkerFactory.Instance.Invoke(p)).ToList())),
                settings._annotations_))));
            var shapes = new CursorSgSelector(
                UiSg.noEvents<object>(SgF.vertexAttribute(Aardvark.Rendering.DefaultSemantic.Positions, AValModule.constant(new[] {
                    new V3f(-0.05f, 0, 0), new V3f(0.05f, 0, 0), new V3f(0, -0.05f, 0), new V3f(0, 0.05f, 0), new V3f(0, 0, -0.05f), new V3f(0, 0, 0.05f) }),
                    SgF.render(IndexedGeometryMode.LineList, new DrawCallInfo(6)))),
                Velvilio.Volumes.Api.Rendering.mkMeasurementArrow<object>(view, new V3d(0, 0, 0.1), V3d.Zero, ""),
                Aardvark.UI.SgPrimitives.Sg.constantSphere<object>(4, C4b.Red, 0.01));
            // The chosen shape is translated by the optional cursor position, so this graph
            // changes when either the style or the position changes.
            ISg cursor = new TrafoSgFunc(AValModule.map(OptionalTranslationFunc.Instance, settings._cursor_)).Invoke(
                SgF.dynamic(AValModule.map(FSharpFunc<TestViewer.CursorStyle, ISg>.FromConverter(s => shapes.Invoke(s)), settings._cursorStyle_)));
            cursor = effects.Run(new BindTrafoThunk(effects).Invoke(null)).Invoke(UiSg.noEvents<object>(cursor));
            // The cursor writes no depth, gets its own pass after the main pass and skips the
            // depth test, so it is drawn over the scene and never hides what lies behind it.
            cursor = new DepthWriteSg(AValModule.constant(false)).Invoke(cursor);
            cursor = new PassSg(RenderPassModule.after("cursor", RenderPassOrder.Arbitrary, RenderPassModule.main)).Invoke(cursor);
            cursor = new DepthTestSg(AValModule.constant(DepthTest.None)).Invoke(cursor);

            // Scene, markers and cursor share the same uniforms: the projection array, the view
            // array derived from the camera, the view itself, and the first projection as the
            // single ProjTrafo.
            ISg sg = SgF.ofList(ListModule.OfArray(new[] { scene, markers, cursor }));
            sg = new ProjTrafosSg(projTrafos).Invoke(sg);
            sg = new TrafoArraySg(AValModule.map(ProjViewTrafosFunc.Instance, view)).Invoke(sg);
            sg = new TrafoSg(AValModule.map(ViewTrafoFunc.Instance, view)).Invoke(sg);
            sg = new ProjTrafoSg(AValModule.map(FirstTrafoFunc.Instance, projTrafos)).Invoke(sg);

            // Colour, depth and pick layers, one layer per projection; the cursor is read back
            // from the pick layer of the chosen projection after each render.
            const int layers = 3;
            // Colour as Rgba8 and pick data as Rgba32f, a 24/8 depth-stencil, one sample and three
            // layers, with ProjTrafo and ViewTrafo named as the layered uniforms.
            var signature = runtime.CreateFramebufferSignature(
                new[] { Tuple.Create(Aardvark.Rendering.DefaultSemantic.Colors, TextureFormat.Rgba8), Tuple.Create(DefaultSemantic.PickData, TextureFormat.Rgba32f) },
                FSharpOption<TextureFormat>.Some(TextureFormat.Depth24Stencil8), 1, layers, new[] { "ProjTrafo", "ViewTrafo" });
            var sceneTask = SceneGraphRuntimeExtensions.CompileRender(runtime, signature, sg);
            // These three texture arrays follow renderSize and must have the same layer count as
            // the signature, so changing layers affects the signature and all three arrays.
            var color = runtime.CreateTexture2DArray(win.renderSize, TextureFormat.Rgba8, 1, 1, layers);
            var depth = runtime.CreateTexture2DArray(win.renderSize, TextureFormat.Depth24Stencil8, 1, 1, layers);
            var pick = runtime.CreateTexture2DArray(win.renderSize, TextureFormat.Rgba32f, 1, 1, layers);
            var framebuffer = runtime.CreateFramebuffer(signature, new[]
            {
                new KeyValuePair<Symbol, IAdaptiveValue<IFramebufferOutput>>(Aardvark.Rendering.DefaultSemantic.Colors, AdaptiveResource.map(ColorFramebufferFunc.Instance, color)),
                new KeyValuePair<Symbol, IAdaptiveValue<IFramebufferOutput>>(Aardvark.Rendering.DefaultSemantic.DepthStencil, AdaptiveResource.map(DepthStencilFramebufferFunc.Instance, depth)),
                new KeyValuePair<Symbol, IAdaptiveValue<IFramebufferOutput>>(DefaultSemantic.PickData, AdaptiveResource.map(PickFramebufferFunc.Instance, pick)),
            });
            // Holds the render result and the layer textures together with the model, update and
            // projections, so the cursor can be picked from the pick layer after each render.
            var stereoImage = new CursorPickResource
            {
                win = win, update = update, settings = settings, projTrafos = projTrafos,
                color = color, depth = depth, pickData = pick, renderResult = RenderTaskModule.renderTo(sceneTask, framebuffer)
            };

            // Compositing: the layers on a full-screen quad (display mode, scene and fade border as
            // uniforms), the browser overlay after it.
            ISg stereoQuad = new TextureSg(stereoImage).Invoke(
                effects.Run(new BindStereoThunk(effects).Invoke(null)).Invoke(UiSg.noEvents<object>(SgF.fullScreenQuad)));
            // Display mode, scene and fade border are set as uniforms on the compositing quad
            // only, not on the scene graph above.
            stereoQuad = new DisplayModeSg(settings._displayMode_).Invoke(stereoQuad);
            stereoQuad = new SceneSg(settings._scene_).Invoke(stereoQuad);
            stereoQuad = new FadeBorderSg(settings._fadeBorder_).Invoke(stereoQuad);
            // A 1×1 RGBA image serves as the overlay texture.
            var browserImage = new PixTexture2d(new PixImageMipMap(new PixImage[] { new PixImage<byte>(Col.Format.RGBA, V2i.II) }), TextureParamsModule.empty);
            ISg overlay = new TextureSg(AValModule.constant<ITexture>(browserImage)).Invoke(
                effects.Run(new EffectListProvider(effects).Invoke(null)).Invoke(UiSg.noEvents<object>(SgF.fullScreenQuad)));
            // The overlay runs in a pass after the main one, blends over the composited image,
            // ignores depth and draws with identity transforms so the full-screen quad covers the
            // window.
            overlay = new AfterMainPassSg(RenderPassModule.after("browser", RenderPassOrder.Arbitrary, RenderPassModule.main)).Invoke(overlay);
            overlay = new BlendModeSg(AValModule.constant(BlendMode.Blend)).Invoke(overlay);
            overlay = new DepthTestSg2(AValModule.constant(DepthTest.None)).Invoke(overlay);
            overlay = new ModelTrafoSg(Trafo3d.Identity).Invoke(overlay);
            overlay = new ViewTrafoSg(Trafo3d.Identity).Invoke(overlay);
            overlay = new TrafoSgTransform(Trafo3d.Identity).Invoke(overlay);

            // The window's own task draws only the composited quad and the overlay; the scene
            // reaches it through stereoImage.
            win.RenderTask = SceneGraphRuntimeExtensions.CompileRender(runtime, win.FramebufferSignature, SgF.ofList(ListModule.OfArray(new[] { stereoQuad, overlay })));
            // Blocks until the window closes; the cleanup below runs only after that.
            win.Run();

            // Subscriptions, the browser surface and the served app are released before the window
            // itself, which the using block disposes.
            cursorSubscription.Dispose();
            sizeSubscription.Dispose();
            offler.Dispose();
            served.Item2.Dispose();
        }
        return 0;
    }

    internal sealed partial class DirtyFlagCapture
    {
        /// <summary>Marks the surface size as out of date and wakes the resize loop (Model is the lock).</summary>
        public override Unit Invoke(Unit unitVar)
        {
            // Model is the lock object shared with the resize thread; setting the flag and pulsing
            // inside the lock keeps the flag change and the wake-up together.
            lock (Model)
            {
                dirty.contents = true;
                // Wakes every thread waiting on Model, so a waiting resize loop can re-check the
                // flag.
                Monitor.PulseAll(Model);
            }
            return null;
        }
    }

    internal sealed partial class StereoWindowUpdateFunc
    {
        /// <summary>Resizes the browser surface whenever the render size was marked, forever.</summary>
        public override Unit Invoke(Unit unitVar)
        {
            // Runs until the process ends; on each pass it hands the window, the surface, the lock
            // and the flag to ResizeOfflerWhenDirty while holding the lock.
            while (true)
            {
                lock (Model)
                {
                    ResizeOfflerWhenDirty(win, offler, Model, dirty, null);
                }
            }
        }
    }

    internal sealed partial class PickShaderFunction { public override FSharpExpr<Shader.MyPick> Invoke(Effects.Vertex v) => Shader.pickData(v); }

    internal sealed partial class TranslationSgFunc { public override ISg Invoke(ISg sg) => SgF.transform(Transform, sg); }
    internal sealed partial class TrafoSgFunc { public override ISg Invoke(ISg sg) => SgF.trafo(Transform, sg); }
    internal sealed partial class DepthWriteSgFunc { public override ISg Invoke(ISg sg) => SgF.depthWrite(depthWriteEnabled, sg); }
    internal sealed partial class TrafoSgWrapper { public override ISg Invoke(ISg sg) => SgF.transform(Transform, sg); }
    internal sealed partial class ModelTrafoSgFunc { public override ISg Invoke(ISg sg) => SgF.transform(Transform, sg); }
    internal sealed partial class IdentitySgFunc { public override ISg Invoke(ISg sg) => sg; }
    internal sealed partial class NoopSgFunc { public override ISg Invoke(ISg sg) => sg; }
    internal sealed partial class PassThroughSgFunc { public override ISg Invoke(ISg sg) => sg; }
    internal sealed partial class SharedSgFunc { public override ISg Invoke(ISg sg) => sg; }
    internal sealed partial class EmptyTransformSgFunc { public override ISg Invoke(ISg sg) => SgF.transform(Trafo3d.Identity, sg); }
    /// <summary>Resets the view to the identity.</summary>
    internal sealed partial class ResetSgFunc { public override ISg Invoke(ISg sg) => SgF.viewTrafo(Trafo3d.Identity, sg); }
    /// <summary>Mirrors the graph through the origin.</summary>
    internal sealed partial class InvertSgFunc { public override ISg Invoke(ISg sg) => SgF.scale(-1.0, sg); }
    /// <summary>Culls front faces instead of none, so the graph's back faces show.</summary>
    internal sealed partial class ReverseSgFunc { public override ISg Invoke(ISg sg) => SgF.cullMode(AValModule.constant(CullMode.Front), sg); }

    internal sealed partial class ProjTrafosSg { public override ISg Invoke(ISg sg) => SgF.uniform("ProjTrafos", projTrafos, sg); }
    internal sealed partial class TrafoArraySg { public override ISg Invoke(ISg sg) => SgF.uniform("ViewTrafos", value, sg); }
    internal sealed partial class TrafoSg { public override ISg Invoke(ISg sg) => SgF.viewTrafo(Trafo, sg); }
    internal sealed partial class DisplayModeSg { public override ISg Invoke(ISg sg) => SgF.uniform("DisplayMode", value, sg); }
    internal sealed partial class SceneSg { public override ISg Invoke(ISg sg) => SgF.uniform("Scene", value, sg); }
    internal sealed partial class FadeBorderSg { public override ISg Invoke(ISg sg) => SgF.uniform("FadeBorder", value, sg); }
    internal sealed partial class AfterMainPassSg { public override ISg Invoke(ISg sg) => SgF.pass(afterMain, sg); }
    internal sealed partial class BlendModeSg { public override ISg Invoke(ISg sg) => SgF.blendMode(mode, sg); }
    internal sealed partial class DepthTestSg2 { public override ISg Invoke(ISg sg) => SgF.depthTest(test, sg); }
    internal sealed partial class ModelTrafoSg { public override ISg Invoke(ISg sg) => SgF.transform(Trafo, sg); }
    internal sealed partial class ViewTrafoSg { public override ISg Invoke(ISg sg) => SgF.viewTrafo(Trafo, sg); }

    public static partial class Shader
    {
        public sealed partial class MyPick
        {
            /// <summary>
            /// Hashing uses F#'s generic equality comparer, matching the structural equality below.
            /// </summary>
            [DebuggerNonUserCode]
            public sealed override int GetHashCode()
            {
                return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Structural equality with a supplied comparer: the result is true only for another
            /// MyPick whose pickDepth compares equal under comp, and any other object gives false.
            /// </summary>
            [DebuggerNonUserCode]
            public bool Equals(object obj, IEqualityComparer comp)
            {
                if (this != null)
                {
                    if (!(obj is MyPick pick))
                        return false;
                    return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<V4d>(comp, this.pickDepth, pick.pickDepth);
                }
                return obj == null;
            }

            /// <summary>
            /// Typed equality compares pickDepth alone with F#'s ER semantics, and a null argument
            /// gives false.
            /// </summary>
            [DebuggerNonUserCode]
            public bool Equals(MyPick obj)
            {
                if (this != null)
                {
                    if (obj != null)
                        return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<V4d>(this.pickDepth, obj.pickDepth);
                    return false;
                }
                return obj == null;
            }

            /// <summary>
            /// Object equality goes to the typed overload, where anything that is not a MyPick
            /// becomes null and compares false.
            /// </summary>
            [DebuggerNonUserCode]
            public sealed override bool Equals(object obj) => this.Equals(obj as MyPick);
        }
    }
}
