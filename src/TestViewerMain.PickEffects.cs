/*
 * Wraps callbacks as FSharpFunc subclasses so C# code can pass them to F# libraries. Some forward
 * messages to the viewer's update function. Some capture state for scene-graph rewrites. Three
 * build effect lists by chaining steps on one SgEffectBuilder. In each chain, Invoke binds one
 * shader stage and passes a newly built next step as the continuation, and the last step calls
 * Return. As a result, the effect order follows the order in which the steps nest. Stateless
 * closures expose one shared static Instance, while the others keep their captured values in
 * public fields.
 */
using Aardvark.Application;
using Aardvark.Base;
using Aardvark.Rendering;
using Velvilio.Volumes.Api;
using FShade;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Quotations;

using Vertex = Aardvark.Rendering.Effects.Vertex;


public static partial class TestViewerMain
{
    /// <summary>
    /// Turns a unit callback into an OrbitMessage.Rendered camera message for the update function,
    /// so a render hook can report a finished frame to the camera controller.
    /// </summary>
    internal sealed class RenderedCameraFunc : FSharpFunc<Unit, Unit>
    {
        public FSharpFunc<TestViewer.TestViewerApp.Message, Unit> update;

        internal RenderedCameraFunc(FSharpFunc<TestViewer.TestViewerApp.Message, Unit> update)
        {
            this.update = update;
        }

        public override Unit Invoke(Unit unit)
        {
            // The result is whatever update returns for the message, handed straight back to the
            // caller.
            return update.Invoke(TestViewer.TestViewerApp.Message.NewCameraMessage(OrbitMessage.Rendered));
        }
    }

    internal sealed partial class DirtyFlagCapture : FSharpFunc<Unit, Unit>
    {
        /// <summary>
        /// Captured model, kept as object so the closure does not depend on the model's concrete
        /// type.
        /// </summary>
        public object Model;
        /// <summary>
        /// F# ref cell: the cell is a shared reference object, so a write made by one holder is
        /// seen by every closure that captured the same cell.
        /// </summary>
        public FSharpRef<bool> dirty;

        internal DirtyFlagCapture(object model, FSharpRef<bool> dirty)
        {
            this.Model = model;
            this.dirty = dirty;
        }
    }

    internal sealed partial class StereoWindowUpdateFunc : FSharpFunc<Unit, Unit>
    {
        /// <summary>
        /// Window captured alongside the renderer, model and shared dirty cell.
        /// </summary>
        public Aardvark.Application.WinForms.GLFW.VulkanStereoWindow win;
        public Offler.Offler offler;
        public object Model;
        /// <summary>
        /// Same kind of shared ref cell as in DirtyFlagCapture; only code that shares the exact
        /// instance sees its changes.
        /// </summary>
        public FSharpRef<bool> dirty;

        internal StereoWindowUpdateFunc(Aardvark.Application.WinForms.GLFW.VulkanStereoWindow win, Offler.Offler offler, object model, FSharpRef<bool> dirty)
        {
            this.win = win;
            this.offler = offler;
            this.Model = model;
            this.dirty = dirty;
        }
    }

    /// <summary>
    /// Mouse handler that turns a right-button event into an AddAnnotation message.
    /// </summary>
    internal sealed class MouseAnnotationHandler : FSharpFunc<MouseButtons, Unit>
    {
        public FSharpFunc<TestViewer.TestViewerApp.Message, Unit> update;

        internal MouseAnnotationHandler(FSharpFunc<TestViewer.TestViewerApp.Message, Unit> update)
        {
            this.update = update;
        }

        public override Unit Invoke(MouseButtons button)
        {
            // Only MouseButtons.Right dispatches; left, middle and any other value fall through.
            if (button == MouseButtons.Right)
            {
                return update.Invoke(TestViewer.TestViewerApp.Message.AddAnnotation);
            }
            // Null is how F# unit appears in C#, so for other buttons nothing is sent and unit is
            // returned.
            return null;
        }
    }

    internal sealed partial class IdentitySgFunc : FSharpFunc<Aardvark.SceneGraph.ISg, Aardvark.SceneGraph.ISg>
    {
        internal IdentitySgFunc()
        {
        }

        internal static readonly IdentitySgFunc Instance = new IdentitySgFunc();
    }

    /// <summary>
    /// Adapts Shader.pickData into the shader function Bind expects. It has no state, so the single
    /// Instance is reused.
    /// </summary>
    internal sealed class PickDataSelector : FSharpFunc<Vertex, FSharpExpr<Shader.MyPick>>
    {
        internal PickDataSelector()
        {
        }

        public override FSharpExpr<Shader.MyPick> Invoke(Vertex v)
        {
            return Shader.pickData(v);
        }

        internal static readonly PickDataSelector Instance = new PickDataSelector();
    }

    /// <summary>
    /// Innermost step of the first chain; Return(null) ends the builder computation with unit after
    /// the binds above it.
    /// </summary>
    internal sealed class ReturnEffectFunc : FSharpFunc<Unit, FSharpList<Effect>>
    {
        public Aardvark.UI.FShadeSceneGraph.SgEffectBuilder<object> Builder;

        internal ReturnEffectFunc(Aardvark.UI.FShadeSceneGraph.SgEffectBuilder<object> builder)
        {
            Builder = builder;
        }

        public override FSharpList<Effect> Invoke(Unit unit)
        {
            return Builder.Return(null);
        }
    }

    /// <summary>
    /// Binds the pick-data stage and continues with ReturnEffectFunc on the same Builder, so
    /// pickData becomes the last effect in the list.
    /// </summary>
    internal sealed class BindPickEffectFunc : FSharpFunc<Unit, FSharpList<Effect>>
    {
        public Aardvark.UI.FShadeSceneGraph.SgEffectBuilder<object> Builder;

        internal BindPickEffectFunc(Aardvark.UI.FShadeSceneGraph.SgEffectBuilder<object> builder)
        {
            Builder = builder;
        }

        public override FSharpList<Effect> Invoke(Unit unit)
        {
            return Builder.Bind<Vertex, Shader.MyPick>(PickDataSelector.Instance, new ReturnEffectFunc(Builder));
        }
    }

    /// <summary>
    /// Binds simpleLighting, which yields V4d, and continues with the pick step, so lighting sits
    /// between trafo and pick.
    /// </summary>
    internal sealed class BindLightingPickEffectFunc : FSharpFunc<Unit, FSharpList<Effect>>
    {
        public Aardvark.UI.FShadeSceneGraph.SgEffectBuilder<object> Builder;

        internal BindLightingPickEffectFunc(Aardvark.UI.FShadeSceneGraph.SgEffectBuilder<object> builder)
        {
            Builder = builder;
        }

        public override FSharpList<Effect> Invoke(Unit unit)
        {
            return Builder.Bind<Vertex, V4d>(DefaultSurfaces.simpleLighting, new BindPickEffectFunc(Builder));
        }
    }

    /// <summary>
    /// Outer step of the first chain. Invoking it runs trafo, then simpleLighting, then pickData,
    /// then Return, giving the effect list [trafo; simpleLighting; pickData].
    /// </summary>
    internal sealed class BindTrafoEffectFunc : FSharpFunc<Unit, FSharpList<Effect>>
    {
        public Aardvark.UI.FShadeSceneGraph.SgEffectBuilder<object> Builder;

        internal BindTrafoEffectFunc(Aardvark.UI.FShadeSceneGraph.SgEffectBuilder<object> builder)
        {
            Builder = builder;
        }

        public override FSharpList<Effect> Invoke(Unit unit)
        {
            return Builder.Bind<Vertex, Vertex>(DefaultSurfaces.trafo, new BindLightingPickEffectFunc(Builder));
        }
    }

    /// <summary>
    /// Maps a Scene union value to a UI scene graph by its case tag.
    /// </summary>
    internal sealed class SceneToSgFunc : FSharpFunc<TestViewer.Scene, Aardvark.UI.ISg<object>>
    {
        /// <summary>
        /// Cube scene graph built elsewhere and reused for every non-empty case.
        /// </summary>
        public Aardvark.UI.ISg<object> cube;

        internal SceneToSgFunc(Aardvark.UI.ISg<object> cube)
        {
            this.cube = cube;
        }

        public override Aardvark.UI.ISg<object> Invoke(TestViewer.Scene s)
        {
            switch (s.Tag)
            {
                // Tag 0 is the first declared union case; it yields an empty scene graph with no
                // UI events attached.
                case 0:
                    return Aardvark.UI.SceneGraphUi.Sg.noEvents<object>(Aardvark.SceneGraph.SgFSharp.Sg.empty);
                // Every other tag returns the same cube instance, so all remaining cases render
                // identically.
                default:
                    return cube;
            }
        }
    }

    internal sealed partial class TranslationSgFunc : FSharpFunc<Aardvark.SceneGraph.ISg, Aardvark.SceneGraph.ISg>
    {
        public Trafo3d Transform;

        internal TranslationSgFunc(Trafo3d transform)
        {
            Transform = transform;
        }
    }

    /// <summary>
    /// Builds a small red marker sphere for a point. It has no state, so Instance is shared.
    /// </summary>
    internal sealed class TranslatedMarkerFactory : FSharpFunc<V3d, Aardvark.UI.ISg<object>>
    {
        internal TranslatedMarkerFactory()
        {
        }

        public override Aardvark.UI.ISg<object> Invoke(V3d center)
        {
            // A new sphere is made on each call (arguments 4 and 0.01), so markers do not share
            // one node.
            Aardvark.UI.ISg<object> sphere = Aardvark.UI.SgPrimitives.Sg.constantSphere<object>(4, C4b.Red, 0.01);
            Trafo3d translation = Trafo3d.Translation(center);
            // unboxed applies the plain ISg rewrite to the UI scene graph. With center (1,2,3),
            // the sphere is translated by (1,2,3).
            return Aardvark.UI.SceneGraphUi.SgFSharpHelpers.unboxed<object>(new TranslationSgFunc(translation), sphere);
        }

        internal static readonly TranslatedMarkerFactory Instance = new TranslatedMarkerFactory();
    }

    /// <summary>
    /// Same adaptation of Shader.pickData as PickDataSelector, used by the second chain.
    /// </summary>
    internal sealed class PickVertexSelector : FSharpFunc<Vertex, FSharpExpr<Shader.MyPick>>
    {
        internal PickVertexSelector()
        {
        }

        public override FSharpExpr<Shader.MyPick> Invoke(Vertex v)
        {
            return Shader.pickData(v);
        }

        internal static readonly PickVertexSelector Instance = new PickVertexSelector();
    }

    /// <summary>
    /// Final Return step of the second chain.
    /// </summary>
    internal sealed class ReturnVertexPickEffectFunc : FSharpFunc<Unit, FSharpList<Effect>>
    {
        public Aardvark.UI.FShadeSceneGraph.SgEffectBuilder<object> Builder;

        internal ReturnVertexPickEffectFunc(Aardvark.UI.FShadeSceneGraph.SgEffectBuilder<object> builder)
        {
            Builder = builder;
        }

        public override FSharpList<Effect> Invoke(Unit unit)
        {
            return Builder.Return(null);
        }
    }

    /// <summary>
    /// Binds pick data and then returns, as in the first chain.
    /// </summary>
    internal sealed class BindVertexPickEffectFunc : FSharpFunc<Unit, FSharpList<Effect>>
    {
        public Aardvark.UI.FShadeSceneGraph.SgEffectBuilder<object> Builder;

        internal BindVertexPickEffectFunc(Aardvark.UI.FShadeSceneGraph.SgEffectBuilder<object> builder)
        {
            Builder = builder;
        }

        public override FSharpList<Effect> Invoke(Unit unit)
        {
            return Builder.Bind<Vertex, Shader.MyPick>(PickVertexSelector.Instance, new ReturnVertexPickEffectFunc(Builder));
        }
    }

    /// <summary>
    /// Binds simpleLighting before the pick step of the second chain.
    /// </summary>
    internal sealed class BindSimpleLightingEffectFunc : FSharpFunc<Unit, FSharpList<Effect>>
    {
        public Aardvark.UI.FShadeSceneGraph.SgEffectBuilder<object> Builder;

        internal BindSimpleLightingEffectFunc(Aardvark.UI.FShadeSceneGraph.SgEffectBuilder<object> builder)
        {
            Builder = builder;
        }

        public override FSharpList<Effect> Invoke(Unit unit)
        {
            return Builder.Bind<Vertex, V4d>(DefaultSurfaces.simpleLighting, new BindVertexPickEffectFunc(Builder));
        }
    }

    /// <summary>
    /// Outer step of the second chain; the result is again [trafo; simpleLighting; pickData].
    /// </summary>
    internal sealed class BindTrafoVertexEffectFunc : FSharpFunc<Unit, FSharpList<Effect>>
    {
        public Aardvark.UI.FShadeSceneGraph.SgEffectBuilder<object> Builder;

        internal BindTrafoVertexEffectFunc(Aardvark.UI.FShadeSceneGraph.SgEffectBuilder<object> builder)
        {
            Builder = builder;
        }

        public override FSharpList<Effect> Invoke(Unit unit)
        {
            return Builder.Bind<Vertex, Vertex>(DefaultSurfaces.trafo, new BindSimpleLightingEffectFunc(Builder));
        }
    }

    /// <summary>
    /// Turns an optional position into a translation.
    /// </summary>
    internal sealed class OptionalTranslationFunc : FSharpFunc<FSharpOption<V3d>, Trafo3d>
    {
        internal OptionalTranslationFunc()
        {
        }

        public override Trafo3d Invoke(FSharpOption<V3d> position)
        {
            // F# None appears as null in C#, so a missing position is checked by reference.
            if (position == null)
            {
                // V3d.III is (1,1,1); scaling by -1000 moves the object to (-1000,-1000,-1000)
                // instead of removing it from the scene.
                return Trafo3d.Translation(-V3d.III * 1000.0);
            }
            // Some p gives a plain translation by p. For example, Some (0.5,0,2) becomes a
            // translation by (0.5,0,2).
            return Trafo3d.Translation(position.Value);
        }

        internal static readonly OptionalTranslationFunc Instance = new OptionalTranslationFunc();
    }

    internal sealed partial class TrafoSgFunc : FSharpFunc<Aardvark.SceneGraph.ISg, Aardvark.SceneGraph.ISg>
    {
        /// <summary>
        /// Unlike the fixed Trafo3d in TranslationSgFunc, this holds an adaptive value whose
        /// current content can change after the closure is built.
        /// </summary>
        public FSharp.Data.Adaptive.IAdaptiveValue<Trafo3d> Transform;

        internal TrafoSgFunc(FSharp.Data.Adaptive.IAdaptiveValue<Trafo3d> transform)
        {
            Transform = transform;
        }
    }

    /// <summary>
    /// Pick-data adapter for the third chain, which omits lighting.
    /// </summary>
    internal sealed class PickSurfaceSelector : FSharpFunc<Vertex, FSharpExpr<Shader.MyPick>>
    {
        internal PickSurfaceSelector()
        {
        }

        public override FSharpExpr<Shader.MyPick> Invoke(Vertex v)
        {
            return Shader.pickData(v);
        }

        internal static readonly PickSurfaceSelector Instance = new PickSurfaceSelector();
    }

    /// <summary>
    /// Final Return step of the third chain.
    /// </summary>
    internal sealed class ReturnPickSurfaceEffectFunc : FSharpFunc<Unit, FSharpList<Effect>>
    {
        public Aardvark.UI.FShadeSceneGraph.SgEffectBuilder<object> Builder;

        internal ReturnPickSurfaceEffectFunc(Aardvark.UI.FShadeSceneGraph.SgEffectBuilder<object> builder)
        {
            Builder = builder;
        }

        public override FSharpList<Effect> Invoke(Unit unit)
        {
            return Builder.Return(null);
        }
    }

    /// <summary>
    /// Binds pick data directly after trafo, with no lighting stage in between.
    /// </summary>
    internal sealed class BindPickSurfaceEffectFunc : FSharpFunc<Unit, FSharpList<Effect>>
    {
        public Aardvark.UI.FShadeSceneGraph.SgEffectBuilder<object> Builder;

        internal BindPickSurfaceEffectFunc(Aardvark.UI.FShadeSceneGraph.SgEffectBuilder<object> builder)
        {
            Builder = builder;
        }

        public override FSharpList<Effect> Invoke(Unit unit)
        {
            return Builder.Bind<Vertex, Shader.MyPick>(PickSurfaceSelector.Instance, new ReturnPickSurfaceEffectFunc(Builder));
        }
    }

    /// <summary>
    /// Outer step of the third chain; the result is [trafo; pickData], two effects instead of
    /// three.
    /// </summary>
    internal sealed class BindTrafoSurfaceEffectFunc : FSharpFunc<Unit, FSharpList<Effect>>
    {
        public Aardvark.UI.FShadeSceneGraph.SgEffectBuilder<object> Builder;

        internal BindTrafoSurfaceEffectFunc(Aardvark.UI.FShadeSceneGraph.SgEffectBuilder<object> builder)
        {
            Builder = builder;
        }

        public override FSharpList<Effect> Invoke(Unit unit)
        {
            return Builder.Bind<Vertex, Vertex>(DefaultSurfaces.trafo, new BindPickSurfaceEffectFunc(Builder));
        }
    }

    internal sealed partial class DepthWriteSgFunc : FSharpFunc<Aardvark.SceneGraph.ISg, Aardvark.SceneGraph.ISg>
    {
        /// <summary>
        /// Adaptive flag captured for the depth-write rewrite.
        /// </summary>
        public FSharp.Data.Adaptive.IAdaptiveValue<bool> depthWriteEnabled;

        internal DepthWriteSgFunc(FSharp.Data.Adaptive.IAdaptiveValue<bool> depthWriteEnabled)
        {
            this.depthWriteEnabled = depthWriteEnabled;
        }
    }

    /// <summary>
    /// Wraps a scene graph in a depth-test node driven by an adaptive value.
    /// </summary>
    internal sealed class DepthTestSgFunc : FSharpFunc<Aardvark.SceneGraph.ISg, Aardvark.SceneGraph.ISg>
    {
        public FSharp.Data.Adaptive.IAdaptiveValue<DepthTest> test;

        internal DepthTestSgFunc(FSharp.Data.Adaptive.IAdaptiveValue<DepthTest> test)
        {
            this.test = test;
        }

        public override Aardvark.SceneGraph.ISg Invoke(Aardvark.SceneGraph.ISg sg)
        {
            // The adaptive value itself is passed, so the test can change later without rebuilding
            // this closure.
            return Aardvark.SceneGraph.SgFSharp.Sg.depthTest(test, sg);
        }
    }

    internal sealed partial class NoopSgFunc : FSharpFunc<Aardvark.SceneGraph.ISg, Aardvark.SceneGraph.ISg>
    {
        internal NoopSgFunc()
        {
        }

        /// <summary>
        /// The type has no fields, so one shared instance serves every use.
        /// </summary>
        internal static readonly NoopSgFunc Instance = new NoopSgFunc();
    }

    internal sealed partial class PassThroughSgFunc : FSharpFunc<Aardvark.SceneGraph.ISg, Aardvark.SceneGraph.ISg>
    {
        internal PassThroughSgFunc()
        {
        }

        internal static readonly PassThroughSgFunc Instance = new PassThroughSgFunc();
    }

    internal sealed partial class ResetSgFunc : FSharpFunc<Aardvark.SceneGraph.ISg, Aardvark.SceneGraph.ISg>
    {
        internal ResetSgFunc()
        {
        }

        internal static readonly ResetSgFunc Instance = new ResetSgFunc();
    }

    internal sealed partial class TrafoSgWrapper : FSharpFunc<Aardvark.SceneGraph.ISg, Aardvark.SceneGraph.ISg>
    {
        /// <summary>
        /// Fixed transform captured when the closure is built; later changes to the source value
        /// are not seen.
        /// </summary>
        public Trafo3d Transform;

        internal TrafoSgWrapper(Trafo3d transform)
        {
            Transform = transform;
        }
    }

    internal sealed partial class EmptyTransformSgFunc : FSharpFunc<Aardvark.SceneGraph.ISg, Aardvark.SceneGraph.ISg>
    {
        internal EmptyTransformSgFunc()
        {
        }

        internal static readonly EmptyTransformSgFunc Instance = new EmptyTransformSgFunc();
    }

    internal sealed partial class InvertSgFunc : FSharpFunc<Aardvark.SceneGraph.ISg, Aardvark.SceneGraph.ISg>
    {
        internal InvertSgFunc()
        {
        }

        internal static readonly InvertSgFunc Instance = new InvertSgFunc();
    }

    internal sealed partial class ModelTrafoSgFunc : FSharpFunc<Aardvark.SceneGraph.ISg, Aardvark.SceneGraph.ISg>
    {
        /// <summary>
        /// Fixed transform captured at construction, like TrafoSgWrapper.
        /// </summary>
        public Trafo3d Transform;

        internal ModelTrafoSgFunc(Trafo3d transform)
        {
            Transform = transform;
        }
    }

    internal sealed partial class ReverseSgFunc : FSharpFunc<Aardvark.SceneGraph.ISg, Aardvark.SceneGraph.ISg>
    {
        internal ReverseSgFunc()
        {
        }

        internal static readonly ReverseSgFunc Instance = new ReverseSgFunc();
    }

    internal sealed partial class SharedSgFunc : FSharpFunc<Aardvark.SceneGraph.ISg, Aardvark.SceneGraph.ISg>
    {
        internal SharedSgFunc()
        {
        }

        /// <summary>
        /// Stateless, so one shared instance serves every use.
        /// </summary>
        internal static readonly SharedSgFunc Instance = new SharedSgFunc();
    }
}
