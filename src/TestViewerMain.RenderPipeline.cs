/*
 * Builds the pieces of a stereo render pipeline as small F# function objects. Scene-graph wrappers
 * apply an adaptive depth-write flag, depth test, projection transform, diffuse texture or render
 * pass to a subtree. Camera mappers turn a CameraView into view transforms, and framebuffer
 * selectors expose a texture's color or depth-stencil aspect as an attachment. Effect thunks chain
 * through one shared SgEffectBuilder: each Bind nests the next thunk, so invoking BindTrafoThunk
 * composes trafo, simpleLighting and the pick shader in that order. CursorPickResource reads the
 * pick texture under the mouse each time it is evaluated, posts the hit as a SetCursor message,
 * and passes the color texture through.
 */
using Aardvark.Application.WinForms.GLFW;
using Aardvark.Base;
using Aardvark.Rendering;
using Aardvark.SceneGraph;
using Aardvark.UI;
using Velvilio.Volumes;
using FSharp.Data.Adaptive;
using FShade;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Quotations;
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using static Aardvark.UI.FShadeSceneGraph;

public static partial class TestViewerMain
{
    internal sealed partial class PickShaderFunction : FSharpFunc<Effects.Vertex, FSharpExpr<Shader.MyPick>>
    {
        /// <summary>
        /// Shared instance that BindPickThunk hands to the builder's Bind as the pick shader step.
        /// </summary>
        internal static readonly PickShaderFunction Instance = new PickShaderFunction();
    }

    /// <summary>
    /// Final continuation of the trafo, lighting and pick chain. Return with a null (unit) value
    /// closes the effect computation, so the list holds only the shaders bound before it.
    /// </summary>
    [Serializable]
    internal sealed class ReturnEffectThunk : FSharpFunc<Unit, FSharpList<Effect>>
    {
        /// <summary>
        /// Each thunk passes this same builder to the next one it creates, so every Bind in a chain
        /// runs on one builder.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public SgEffectBuilder<Object> Builder;

        [DebuggerNonUserCode]

        internal ReturnEffectThunk(SgEffectBuilder<Object> builder)
        {
            Builder = builder;
        }

        public override FSharpList<Effect> Invoke(Unit _arg22)
        {
            return ((EffectAPI.EffectBuilder)Builder).Return(null);
        }
    }

    /// <summary>
    /// Binds the pick shader (vertex in, MyPick out) and continues with ReturnEffectThunk, making
    /// it the last shader before the list closes.
    /// </summary>
    [Serializable]
    internal sealed class BindPickThunk : FSharpFunc<Unit, FSharpList<Effect>>
    {
        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        public SgEffectBuilder<Object> Builder;

        [DebuggerNonUserCode]

        internal BindPickThunk(SgEffectBuilder<Object> builder)
        {
            Builder = builder;
        }

        public override FSharpList<Effect> Invoke(Unit _arg21)
        {
            return ((EffectAPI.EffectBuilder)Builder).Bind<Effects.Vertex, Shader.MyPick>(PickShaderFunction.Instance, new ReturnEffectThunk(Builder));
        }
    }

    /// <summary>
    /// Binds DefaultSurfaces.simpleLighting, which maps a vertex to a V4d colour, then continues
    /// with BindPickThunk. Lighting therefore sits between trafo and pick.
    /// </summary>
    [Serializable]
    internal sealed class BindLightingThunk : FSharpFunc<Unit, FSharpList<Effect>>
    {
        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        public SgEffectBuilder<Object> Builder;

        [DebuggerNonUserCode]

        internal BindLightingThunk(SgEffectBuilder<Object> builder)
        {
            Builder = builder;
        }

        public override FSharpList<Effect> Invoke(Unit _arg20)
        {
            return ((EffectAPI.EffectBuilder)Builder).Bind<Effects.Vertex, V4d>(DefaultSurfaces.simpleLighting, new BindPickThunk(Builder));
        }
    }

    /// <summary>
    /// Entry point of the effect chain. Invoking it with unit yields trafo, then simpleLighting,
    /// then the pick shader, because each Bind nests the next thunk as its continuation. Reordering
    /// the constructors here reorders the shaders.
    /// </summary>
    [Serializable]
    internal sealed class BindTrafoThunk : FSharpFunc<Unit, FSharpList<Effect>>
    {
        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        public SgEffectBuilder<Object> Builder;

        [DebuggerNonUserCode]

        internal BindTrafoThunk(SgEffectBuilder<Object> builder)
        {
            Builder = builder;
        }

        public override FSharpList<Effect> Invoke(Unit unitVar)
        {
            return ((EffectAPI.EffectBuilder)Builder).Bind<Effects.Vertex, Effects.Vertex>(DefaultSurfaces.trafo, new BindLightingThunk(Builder));
        }
    }

    /// <summary>
    /// Applies Sg.depthWrite with an adaptive flag, so toggling the flag changes depth writes
    /// without rebuilding the subtree.
    /// </summary>
    [Serializable]
    internal sealed class DepthWriteSg : FSharpFunc<ISg, ISg>
    {
        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        public IAdaptiveValue<bool> depthWriteEnabled;

        [DebuggerNonUserCode]

        internal DepthWriteSg(IAdaptiveValue<bool> depthWriteEnabled)
        {
            this.depthWriteEnabled = depthWriteEnabled;
        }

        public override ISg Invoke(ISg sg)
        {
            return SgFSharp.Sg.depthWrite(depthWriteEnabled, sg);
        }
    }

    /// <summary>
    /// Assigns the wrapped subtree to a fixed RenderPass; passes order draws relative to other
    /// passes.
    /// </summary>
    [Serializable]
    internal sealed class PassSg : FSharpFunc<ISg, ISg>
    {
        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        public RenderPass pass;

        [DebuggerNonUserCode]

        internal PassSg(RenderPass pass)
        {
            this.pass = pass;
        }

        public override ISg Invoke(ISg sg)
        {
            return SgFSharp.Sg.pass(pass, sg);
        }
    }

    /// <summary>
    /// Chooses the cursor geometry from the CursorStyle union case by tag.
    /// </summary>
    [Serializable]
    internal sealed class CursorSgSelector : FSharpFunc<TestViewer.CursorStyle, ISg<Object>>
    {
        public ISg<Object> coordinateCross;

        public ISg<Object> arrow;

        public ISg<Object> sphere;

        [DebuggerNonUserCode]

        internal CursorSgSelector(ISg<Object> coordinateCross, ISg<Object> arrow, ISg<Object> sphere)
        {
            this.coordinateCross = coordinateCross;
            this.arrow = arrow;
            this.sphere = sphere;
        }

        public override ISg<Object> Invoke(TestViewer.CursorStyle s)
        {
            // Tag 0 gives sphere and tag 2 gives arrow. Every other tag, for example 1, falls
            // through to coordinateCross.
            int tag = s.Tag;

            if (tag != 0)
            {
                if (tag != 2)
                {
                    return coordinateCross;
                }

                return arrow;
            }

            return sphere;
        }
    }

    /// <summary>
    /// Wraps a subtree with an adaptive depth test mode via Sg.depthTest.
    /// </summary>
    [Serializable]
    internal sealed class DepthTestSg : FSharpFunc<ISg, ISg>
    {
        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        public IAdaptiveValue<DepthTest> test;

        [DebuggerNonUserCode]

        internal DepthTestSg(IAdaptiveValue<DepthTest> test)
        {
            this.test = test;
        }

        public override ISg Invoke(ISg sg)
        {
            return SgFSharp.Sg.depthTest(test, sg);
        }
    }

    [Serializable]
    internal sealed partial class ProjTrafosSg : FSharpFunc<ISg, ISg>
    {
        /// <summary>
        /// Adaptive array of projection transforms held for the subtree this wrapper is applied to.
        /// </summary>
        public IAdaptiveValue<Trafo3d[]> projTrafos;

        [DebuggerNonUserCode]

        internal ProjTrafosSg(IAdaptiveValue<Trafo3d[]> projTrafos)
        {
            this.projTrafos = projTrafos;
        }
    }

    /// <summary>
    /// Maps a camera view to an array of three transforms.
    /// </summary>
    [Serializable]
    internal sealed class ProjViewTrafosFunc : FSharpFunc<CameraView, Trafo3d[]>
    {
        [DebuggerNonUserCode]

        internal ProjViewTrafosFunc()
        {
        }

        public override Trafo3d[] Invoke(CameraView x)
        {
            // ArrayModule.Create(3, v) fills every slot with the same view transform, giving [v;
            // v; v]. The length of 3 covers indices 0 to 2.
            return ArrayModule.Create<Trafo3d>(3, CameraViewModule.viewTrafo(x));
        }

        internal static readonly ProjViewTrafosFunc Instance = new ProjViewTrafosFunc();
    }

    [Serializable]
    internal sealed partial class TrafoArraySg : FSharpFunc<ISg, ISg>
    {
        /// <summary>
        /// Adaptive transform array held for the wrapped subtree.
        /// </summary>
        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        public IAdaptiveValue<Trafo3d[]> value;

        [DebuggerNonUserCode]

        internal TrafoArraySg(IAdaptiveValue<Trafo3d[]> value)
        {
            this.value = value;
        }
    }

    /// <summary>
    /// Maps a camera view to its single view transform; the array form with three copies is
    /// ProjViewTrafosFunc.
    /// </summary>
    [Serializable]
    internal sealed class ViewTrafoFunc : FSharpFunc<CameraView, Trafo3d>
    {
        [DebuggerNonUserCode]

        internal ViewTrafoFunc()
        {
        }

        public override Trafo3d Invoke(CameraView c)
        {
            return CameraViewModule.viewTrafo(c);
        }

        internal static readonly ViewTrafoFunc Instance = new ViewTrafoFunc();
    }

    [Serializable]
    internal sealed partial class TrafoSg : FSharpFunc<ISg, ISg>
    {
        /// <summary>
        /// Adaptive transform held for the wrapped subtree; the constructor's parameter name
        /// differs from the field.
        /// </summary>
        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        public IAdaptiveValue<Trafo3d> Trafo;

        [DebuggerNonUserCode]

        internal TrafoSg(IAdaptiveValue<Trafo3d> m)
        {
            this.Trafo = m;
        }
    }

    /// <summary>
    /// Reduces a transform array to its first element.
    /// </summary>
    [Serializable]
    internal sealed class FirstTrafoFunc : FSharpFunc<Trafo3d[], Trafo3d>
    {
        [DebuggerNonUserCode]

        internal FirstTrafoFunc()
        {
        }

        public override Trafo3d Invoke(Trafo3d[] a)
        {
            // An empty array throws IndexOutOfRangeException here, so callers need at least one
            // entry.
            return a[0];
        }

        internal static readonly FirstTrafoFunc Instance = new FirstTrafoFunc();
    }

    /// <summary>
    /// Sets the projection transform of the wrapped subtree through Sg.projTrafo, following the
    /// adaptive value.
    /// </summary>
    [Serializable]
    internal sealed class ProjTrafoSg : FSharpFunc<ISg, ISg>
    {
        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        public IAdaptiveValue<Trafo3d> Trafo;

        [DebuggerNonUserCode]

        internal ProjTrafoSg(IAdaptiveValue<Trafo3d> m)
        {
            this.Trafo = m;
        }

        public override ISg Invoke(ISg sg)
        {
            return SgFSharp.Sg.projTrafo(Trafo, sg);
        }
    }

    /// <summary>
    /// Exposes a texture as a framebuffer attachment on its color aspect at level 0. The trailing
    /// nulls pass no value for the remaining optional arguments.
    /// </summary>
    [Serializable]
    internal sealed class ColorFramebufferFunc : FSharpFunc<IBackendTexture, IFramebufferOutput>
    {
        [DebuggerNonUserCode]

        internal ColorFramebufferFunc()
        {
        }

        public override IFramebufferOutput Invoke(IBackendTexture color)
        {
            return FramebufferOutputs.GetOutputView(color, TextureAspect.Color, 0, null, null);
        }

        internal static readonly ColorFramebufferFunc Instance = new ColorFramebufferFunc();
    }

    /// <summary>
    /// Same as ColorFramebufferFunc but on the DepthStencil aspect, for the depth attachment.
    /// </summary>
    [Serializable]
    internal sealed class DepthStencilFramebufferFunc : FSharpFunc<IBackendTexture, IFramebufferOutput>
    {
        [DebuggerNonUserCode]

        internal DepthStencilFramebufferFunc()
        {
        }

        public override IFramebufferOutput Invoke(IBackendTexture d)
        {
            return FramebufferOutputs.GetOutputView(d, TextureAspect.DepthStencil, 0, null, null);
        }

        internal static readonly DepthStencilFramebufferFunc Instance = new DepthStencilFramebufferFunc();
    }

    /// <summary>
    /// Pick data goes through the color aspect too, so this produces the same view as
    /// ColorFramebufferFunc for a different texture.
    /// </summary>
    [Serializable]
    internal sealed class PickFramebufferFunc : FSharpFunc<IBackendTexture, IFramebufferOutput>
    {
        [DebuggerNonUserCode]

        internal PickFramebufferFunc()
        {
        }

        public override IFramebufferOutput Invoke(IBackendTexture d)
        {
            return FramebufferOutputs.GetOutputView(d, TextureAspect.Color, 0, null, null);
        }

        internal static readonly PickFramebufferFunc Instance = new PickFramebufferFunc();
    }

    /// <summary>
    /// Adaptive texture whose evaluation reads back the pick position under the mouse and sends it
    /// to the app as a side effect. The value it returns is the color texture itself.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto), SpecialName]
    [CompilationMapping(SourceConstructFlags.Closure)]
    internal sealed class CursorPickResource : AdaptiveResource<ITexture>
    {
        /// <summary>
        /// Window whose mouse position chooses the pixel to read back.
        /// </summary>
        public VulkanStereoWindow win;

        /// <summary>
        /// Application dispatch function that receives the SetCursor message.
        /// </summary>
        public FSharpFunc<TestViewer.TestViewerApp.Message, Unit> update;

        /// <summary>
        /// Model supplying the camera view and the readback selection.
        /// </summary>
        public TestViewer.AdaptiveModel settings;

        public IAdaptiveValue<Trafo3d[]> projTrafos;

        public IAdaptiveResource<IBackendTexture> color;

        public IAdaptiveResource<IBackendTexture> depth;

        public IAdaptiveResource<IBackendTexture> pickData;

        public IAdaptiveResource<IFramebuffer> renderResult;

        /// <summary>
        /// Acquire here and Release in Destroy must stay paired, so the reference counts of color
        /// and renderResult balance over this resource's lifetime.
        /// </summary>
        public override void Create()
        {
            color.Acquire();
            renderResult.Acquire();
        }

        public override void Destroy()
        {
            color.Release();
            renderResult.Release();
        }

        /// <summary>
        /// Every adaptive read below uses the incoming token, so a change to the framebuffer,
        /// textures, mouse, camera, projections or readback setting marks this resource out of date
        /// and re-runs the pick.
        /// </summary>
        public override ITexture Compute(AdaptiveToken at, RenderToken rt)
        {
            // The framebuffer value itself is unused; fetching it makes this resource depend on
            // the render result.
            IFramebuffer framebuffer = renderResult.GetValue(at, rt);

            ITexture colorTexture = color.GetValue(at, rt);

            IBackendTexture depthTexture = depth.GetValue(at, rt);

            IBackendTexture pickTexture = pickData.GetValue(at, rt);

            PixelPosition pixelPosition = win.win.Mouse.Position.GetValue(at);

            Trafo3d viewTrafo = settings._camera_.view.GetValue(at).ViewTrafo;

            Trafo3d[] projections = projTrafos.GetValue(at);

            int channel;
            // Maps the readback setting's tag to a projection index: tag 1 selects 2, tag 2
            // selects 1, and any other tag selects 0. The same index is passed to readback2 as the
            // channel.
            switch (settings._readback_.GetValue(at).Tag)
            {
                case 1:
                    channel = 2;
                    break;
                case 2:
                    channel = 1;
                    break;
                default:
                    channel = 0;
                    break;
            }

            // Combines the camera view with the selected projection. With readback tag 1,
            // projections[2] is used, so projTrafos needs at least three entries.
            Trafo3d worldFromNdc = viewTrafo * projections[channel];

            // readback2 receives the pick texture, the channel, the combined transform and the
            // mouse position normalized to the window, and returns a list of points.
            FSharpList<V3d> hits = AppUtilities.readback2(pickTexture, channel, worldFromNdc, pixelPosition.NormalizedPosition);

            FSharpOption<V3d> cursor = null;
            // An F# list node has a null tail only when it is empty, so this tests for at least
            // one point.
            if (hits.TailOrNull != null)
            {
                V3d hit = hits.HeadOrDefault;
                // Only the head point is used. A near-zero vector (IsTiny) counts as no hit and
                // stays None, which is null in F#.
                cursor = hit.IsTiny ? null : FSharpOption<V3d>.Some(hit);
            }

            var format = new PrintfFormat<FSharpFunc<FSharpOption<V3d>, Unit>, Unit, string, Unit, FSharpOption<V3d>>("%A");

            // Formats the option with %A and writes it as one log line on every evaluation,
            // including when there is no hit.
            PrintfModule.PrintFormatToStringThen<Unit, FSharpFunc<FSharpOption<V3d>, Unit>>(FuncConvert.FromAction<string>(line => Log.WriteLine(line)), format).Invoke(cursor);

            // Sends the hit, or None, to the app as SetCursor.
            update.Invoke(TestViewer.TestViewerApp.Message.NewSetCursor(cursor));

            // The color texture goes out unchanged; the readback above only produces side effects.
            return colorTexture;
        }
    }

    /// <summary>
    /// Binds an adaptive texture as the diffuse texture of the wrapped subtree.
    /// </summary>
    [Serializable]
    internal sealed class TextureSg : FSharpFunc<ISg, ISg>
    {
        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        public IAdaptiveValue<ITexture> tex;

        [DebuggerNonUserCode]

        internal TextureSg(IAdaptiveValue<ITexture> tex)
        {
            this.tex = tex;
        }

        public override ISg Invoke(ISg sg)
        {
            return SgFSharp.Sg.diffuseTexture<ITexture>(tex, sg);
        }
    }

    /// <summary>
    /// Shared function that hands a vertex to Program.Shader.stereoTexture and returns its quoted
    /// colour expression.
    /// </summary>
    [Serializable]
    internal sealed class StereoTextureFunc : FSharpFunc<Program.Shader.Vertex, FSharpExpr<V4d>>
    {
        [DebuggerNonUserCode]

        internal StereoTextureFunc()
        {
        }

        public override FSharpExpr<V4d> Invoke(Program.Shader.Vertex v)
        {
            return Program.Shader.stereoTexture(v);
        }

        internal static readonly StereoTextureFunc Instance = new StereoTextureFunc();
    }

    /// <summary>
    /// Closes the stereo effect chain with Return(null), just as ReturnEffectThunk closes the trafo
    /// chain.
    /// </summary>
    [Serializable]
    internal sealed class ReturnSgEffectThunk : FSharpFunc<Unit, FSharpList<Effect>>
    {
        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        public SgEffectBuilder<Object> Builder;

        [DebuggerNonUserCode]

        internal ReturnSgEffectThunk(SgEffectBuilder<Object> builder)
        {
            Builder = builder;
        }

        public override FSharpList<Effect> Invoke(Unit _arg23)
        {
            return ((EffectAPI.EffectBuilder)Builder).Return(null);
        }
    }

    /// <summary>
    /// Binds stereoTexture and then returns, so invoking it yields a one-shader effect list.
    /// </summary>
    [Serializable]
    internal sealed class BindStereoThunk : FSharpFunc<Unit, FSharpList<Effect>>
    {
        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        public SgEffectBuilder<Object> Builder;

        [DebuggerNonUserCode]

        internal BindStereoThunk(SgEffectBuilder<Object> builder)
        {
            Builder = builder;
        }

        public override FSharpList<Effect> Invoke(Unit unitVar)
        {
            return ((EffectAPI.EffectBuilder)Builder).Bind<Program.Shader.Vertex, V4d>(StereoTextureFunc.Instance, new ReturnSgEffectThunk(Builder));
        }
    }

    [Serializable]
    internal sealed partial class DisplayModeSg : FSharpFunc<ISg, ISg>
    {
        /// <summary>
        /// Adaptive display mode held for the wrapped subtree.
        /// </summary>
        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        public IAdaptiveValue<TestViewer.DisplayMode> value;

        [DebuggerNonUserCode]

        internal DisplayModeSg(IAdaptiveValue<TestViewer.DisplayMode> value)
        {
            this.value = value;
        }
    }

    [Serializable]
    internal sealed partial class SceneSg : FSharpFunc<ISg, ISg>
    {
        /// <summary>
        /// Adaptive scene selection held for the wrapped subtree.
        /// </summary>
        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        public IAdaptiveValue<TestViewer.Scene> value;

        [DebuggerNonUserCode]

        internal SceneSg(IAdaptiveValue<TestViewer.Scene> value)
        {
            this.value = value;
        }
    }

    [Serializable]
    internal sealed partial class FadeBorderSg : FSharpFunc<ISg, ISg>
    {
        /// <summary>
        /// Adaptive fade border setting held for the wrapped subtree.
        /// </summary>
        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        public IAdaptiveValue<TestViewer.FadeBorder> value;

        [DebuggerNonUserCode]

        internal FadeBorderSg(IAdaptiveValue<TestViewer.FadeBorder> value)
        {
            this.value = value;
        }
    }

    [Serializable]
    internal sealed partial class AfterMainPassSg : FSharpFunc<ISg, ISg>
    {
        /// <summary>
        /// Render pass held for the subtree this wrapper is applied to.
        /// </summary>
        public RenderPass afterMain;

        [DebuggerNonUserCode]

        internal AfterMainPassSg(RenderPass afterMain)
        {
            this.afterMain = afterMain;
        }
    }

    /// <summary>
    /// Shared function that hands a vertex to Program.Shader.browserTexture and returns its quoted
    /// colour expression.
    /// </summary>
    [Serializable]
    internal sealed class BrowserTextureFunc : FSharpFunc<Program.Shader.Vertex, FSharpExpr<V4d>>
    {
        [DebuggerNonUserCode]

        internal BrowserTextureFunc()
        {
        }

        public override FSharpExpr<V4d> Invoke(Program.Shader.Vertex v)
        {
            return Program.Shader.browserTexture(v);
        }

        internal static readonly BrowserTextureFunc Instance = new BrowserTextureFunc();
    }

    /// <summary>
    /// Continuation that ends an effect computation with Return(null), leaving the effect list with
    /// only the shaders bound before it.
    /// </summary>
    [Serializable]
    internal sealed class ReturnUnitThunk : FSharpFunc<Unit, FSharpList<Effect>>
    {
        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        public SgEffectBuilder<Object> Builder;

        [DebuggerNonUserCode]

        internal ReturnUnitThunk(SgEffectBuilder<Object> builder)
        {
            Builder = builder;
        }

        public override FSharpList<Effect> Invoke(Unit _arg24)
        {
            return ((EffectAPI.EffectBuilder)Builder).Return(null);
        }
    }
}
