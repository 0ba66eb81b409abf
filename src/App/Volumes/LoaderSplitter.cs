/*
 * Sets up and supports a level-of-detail volume renderer. A static constructor fills a shared
 * random-colour texture. Monitor-based helpers pass a dirty flag, a target tree and a version
 * counter between threads, and a recursive walk queues loader nodes for splitting, keyed by
 * quality. The many small FSharpFunc subclasses each wrap one operation (a transform product,
 * shader binding, clear values, texture lookup) so it can be passed where F# expects a function
 * value. VolumeRenderObjectSetFactory opens a store only when info is present, builds the renderer
 * only when a reader is requested, and ties disposal of both to the first render object's
 * activation.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Aardvark.Base;
using Aardvark.Base.Ag;
using Aardvark.Rendering;
using Aardvark.SceneGraph;
using Aardvark.Volumes;
using Aardvark.Volumes.Implementation;
using FSharp.Data.Adaptive;
using FSharp.Data.Traceable;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Quotations;
using VolumeNode = Aardvark.Volumes.Sg.VolumeNode;

namespace App.Volumes
{
    internal static partial class LoaderSplitter
    {
        /// <summary>
        /// Assigned once in the static constructor; holders reuse this instance instead of calling
        /// Symbol.Create("DepthLayers") each time.
        /// </summary>
        internal static readonly Symbol DepthLayersSymbol;

        internal static int LayerCounter;

        /// <summary>
        /// Runs once, before the first use of LoaderSplitter. Besides the symbol, it writes the
        /// static VolumeLodRenderer.randomTex, so that texture is set only after this class has
        /// been touched.
        /// </summary>
        static LoaderSplitter()
        {
            DepthLayersSymbol = Symbol.Create("DepthLayers");

            // The noise image is 1024 by 1024 RGBA bytes and becomes the single level of the mip
            // map built below.
            var image = new PixImage<byte>(Col.Format.RGBA, new V2i(1024, 1024));
            var rand = new RandomSystem();
            // SetByIndex calls the generator once per pixel index. The generator ignores the index
            // and draws four uniform doubles from the shared RandomSystem, so every channel, alpha
            // included, is random and the pixel order fixes the sequence.
            image.GetMatrix<C4b>().SetByIndex(new Func<long, C4b>(new RandomColorGenerator(rand).Invoke));
            VolumeLodRenderer.randomTex = new PixTexture2d(new PixImageMipMap(new PixImage[] { image }), TextureParamsModule.empty);
        }

        /// <summary>
        /// Blocks until another thread sets renderer.dirty, then clears it, so each raise is
        /// consumed once. Two raises before this thread wakes collapse into one. The caller must
        /// hold renderer.dirtyLock, because Monitor.Wait throws SynchronizationLockException
        /// otherwise. The loop re-tests the flag after every wake, since a pulse does not prove the
        /// flag is set.
        /// </summary>
        internal static void WaitUntilDirty(VolumeLodRenderer renderer, Unit unused)
        {
            while (!renderer.dirty)
            {
                Monitor.Wait(renderer.dirtyLock);
            }
            // Clearing while the lock is still held means a raise that comes after this point is
            // seen by the next call rather than lost.
            renderer.dirty = false;
        }

        /// <summary>
        /// Replaces the target and bumps the version under renderer.targetLock, which the caller
        /// must hold. Waiters compare versions, not nodes, so publishing the same node again still
        /// wakes them.
        /// </summary>
        internal static void PublishTarget(VolumeLodRenderer renderer, FilteredVolmeStoreNode node, Unit unused)
        {
            renderer.target = node;
            // Only inequality with the waiter's stored version matters. An unchecked wrap from
            // int.MaxValue to int.MinValue still differs from the old value, so wakeups keep
            // working.
            renderer.targetVersion = renderer.targetVersion + 1;
            Monitor.PulseAll(renderer.targetLock);
        }

        /// <summary>
        /// Sleeps while targetVersion equals the version the caller last saw, then returns the
        /// target and version as a pair read under the same lock. It does not write currentVersion
        /// itself, so the caller must store the returned version or the next call returns at once.
        /// Example: stored 3, current 3, so it waits; PublishTarget makes 4, so it returns (node,
        /// 4). The caller must hold targetLock.
        /// </summary>
        internal static Tuple<FilteredVolmeStoreNode, int> WaitForTargetChange(VolumeLodRenderer renderer, FSharpRef<int> currentVersion, Unit unused)
        {
            while (renderer.targetVersion == currentVersion.contents)
            {
                Monitor.Wait(renderer.targetLock);
            }
            return new Tuple<FilteredVolmeStoreNode, int>(renderer.target, renderer.targetVersion);
        }

        /// <summary>
        /// Walks the target tree and the loader tree in step. At a target leaf, any loader children
        /// are collapsed. If the loader already has a children task, it recurses only once that
        /// task has completed successfully; a pending or faulted task skips the subtree this round.
        /// A loader without children under a target with children is enqueued for splitting.
        /// </summary>
        internal static void QueueLoaderSplit(List<Tuple<double, LoaderNode>> splits, FilteredVolmeStoreNode target, LoaderNode loader)
        {
            FSharpList<FilteredVolmeStoreNode> targetChildren = target.children;
            // An empty target child list means the wanted detail ends here, so finer loader levels
            // are dropped.
            if (targetChildren.IsEmpty)
            {
                // Compiled F# represents None as null, so non-null means the loader has Some
                // children task.
                if (loader.children != null)
                {
                    loader.Collapse();
                }
                return;
            }

            FSharpOption<Task<FSharpList<LoaderNode>>> loaderChildren = loader.children;
            if (loaderChildren != null)
            {
                if (loaderChildren.Value.IsCompletedSuccessfully)
                {
                    // List.iter2 throws ArgumentException when the lists differ in length. The
                    // loader's child list must therefore match the target's children one to one,
                    // in the same order.
                    ListModule.Iterate2(
                        FuncConvert.FromAction<FilteredVolmeStoreNode, LoaderNode>((child, childLoader) => QueueLoaderSplit(splits, child, childLoader)),
                        targetChildren,
                        loaderChildren.Value.Result);
                }
                return;
            }

            // Heap entries are ordered by target.quality alone through FirstItemComparer. Loaders
            // with equal quality have no defined relative order.
            ListFun.HeapEnqueue(splits, FirstItemComparer<double, LoaderNode, LoaderNode>.Invoke, new Tuple<double, LoaderNode>(target.quality, loader));
        }

        /// <summary>
        /// Wakes WaitForTargetChange callers without replacing the target, so they re-read the same
        /// node with a new version. The caller must hold renderer.targetLock.
        /// </summary>
        internal static void NotifyTargetChanged(VolumeLodRenderer renderer, Unit unused)
        {
            renderer.targetVersion = renderer.targetVersion + 1;
            Monitor.PulseAll(renderer.targetLock);
        }

        /// <summary>
        /// Exposes the Trafo3d product as a two-argument F# closure. Argument order is kept as
        /// given, because the product is not commutative.
        /// </summary>
        internal sealed class TrafoMultiplier : OptimizedClosures.FSharpFunc<Trafo3d, Trafo3d, Trafo3d>
        {
            internal static readonly TrafoMultiplier Instance = new TrafoMultiplier();

            internal TrafoMultiplier()
            {
            }

            public override Trafo3d Invoke(Trafo3d x, Trafo3d y)
            {
                return x * y;
            }
        }

        /// <summary>
        /// Builds a VolumeLodInfo per adaptive evaluation. Reading modelView and proj with token t
        /// records them as dependencies, so the info is recomputed when either changes.
        /// loader.Scale is read directly and is not tracked.
        /// </summary>
        internal sealed class LodInfoFactory : FSharpFunc<AdaptiveToken, VolumeLodInfo>
        {
            public VolumeLodRenderer @this;
            public VolumeLodConfig config;
            public IAdaptiveValue<Trafo3d> proj;
            public IAdaptiveValue<Trafo3d> modelView;

            public override VolumeLodInfo Invoke(AdaptiveToken t)
            {
                return new VolumeLodInfo(config, modelView.GetValue(t), proj.GetValue(t), @this.loader.Scale);
            }
        }

        /// <summary>
        /// Adapts unblockTargetThread to an F# unit function; the null it returns is the compiled
        /// form of unit.
        /// </summary>
        internal sealed class UnblockTargetAction : FSharpFunc<Unit, Unit>
        {
            public VolumeLodRenderer @this;

            public override Unit Invoke(Unit unused)
            {
                @this.unblockTargetThread();
                return null;
            }
        }

        /// <summary>
        /// Captures a target cell and the value to store, so the write can be run later as a unit
        /// function, for example inside a transaction.
        /// </summary>
        internal sealed class SetQualityAction : FSharpFunc<Unit, Unit>
        {
            public ChangeableValue<double> lastQuality;
            public double quality;

            internal SetQualityAction(ChangeableValue<double> lastQuality, double quality)
            {
                this.lastQuality = lastQuality;
                this.quality = quality;
            }

            public override Unit Invoke(Unit unused)
            {
                lastQuality.Value = quality;
                return null;
            }
        }

        /// <summary>
        /// Orders tuples by Item1 only, using F# generic comparison. Item2 is ignored, so TLeft and
        /// TRight may differ and need not be comparable.
        /// </summary>
        internal static class FirstItemComparer<TKey, TLeft, TRight>
        {
            internal static int Invoke(Tuple<TKey, TLeft> left, Tuple<TKey, TRight> right)
            {
                return LanguagePrimitives.HashCompare.GenericComparisonIntrinsic(left.Item1, right.Item1);
            }
        }

        /// <summary>
        /// Same shape as SetQualityAction, but for the GPU tree cell.
        /// </summary>
        internal sealed class SetGpuTreeAction : FSharpFunc<Unit, Unit>
        {
            public ChangeableValue<GPUTree> gpuTree;
            public GPUTree newTree;

            internal SetGpuTreeAction(ChangeableValue<GPUTree> gpuTree, GPUTree newTree)
            {
                this.gpuTree = gpuTree;
                this.newTree = newTree;
            }

            public override Unit Invoke(Unit unused)
            {
                gpuTree.Value = newTree;
                return null;
            }
        }

        /// <summary>
        /// Wraps SetGpuTreeAction in TransactionModule.transact, so the new tree is set within one
        /// transaction and dependents of gpuTree see the change when it ends.
        /// </summary>
        internal sealed class TransactSetGpuTree
        {
            public ChangeableValue<GPUTree> gpuTree;
            public GPUTree newTree;

            public TransactSetGpuTree(ChangeableValue<GPUTree> gpuTree, GPUTree newTree)
            {
                this.gpuTree = gpuTree;
                this.newTree = newTree;
            }

            internal void Invoke()
            {
                TransactionModule.transact(new SetGpuTreeAction(gpuTree, newTree));
            }
        }

        /// <summary>
        /// A shared unit function that does nothing, for slots that require a callback.
        /// </summary>
        internal sealed class NoOpUnitFunction : FSharpFunc<Unit, Unit>
        {
            internal static readonly NoOpUnitFunction Instance = new NoOpUnitFunction();

            internal NoOpUnitFunction()
            {
            }

            public override Unit Invoke(Unit unused)
            {
                return null;
            }
        }

        /// <summary>
        /// Builds the normal matrix for the scaled model-view. loader.Scale is applied before mv,
        /// and the inverse transpose (Backward.Transposed) keeps normals perpendicular under
        /// non-uniform scale. Example: scale 2 and identity mv give Backward as scale 0.5, so the
        /// result is 0.5 times the identity.
        /// </summary>
        internal sealed class NormalMatrixFunction : FSharpFunc<Trafo3d, M33d>
        {
            public VolumeLodRenderer @this;

            public override M33d Invoke(Trafo3d mv)
            {
                Trafo3d scaled = Trafo3d.Scale(@this.loader.Scale) * mv;
                return scaled.Backward.Transposed.UpperLeftM33();
            }
        }

        /// <summary>
        /// A transform with a negative determinant mirrors geometry and flips triangle winding, so
        /// the culled face is swapped. A positive determinant gives Front; zero or negative gives
        /// Back. Example: Scale(-1, 1, 1) has determinant -1, which gives Back.
        /// </summary>
        internal sealed class CullModeFromDeterminant : FSharpFunc<Trafo3d, CullMode>
        {
            internal static readonly CullModeFromDeterminant Instance = new CullModeFromDeterminant();

            internal CullModeFromDeterminant()
            {
            }

            public override CullMode Invoke(Trafo3d t)
            {
                if (t.Forward.Determinant > 0.0)
                {
                    return CullMode.Front;
                }
                return CullMode.Back;
            }
        }

        /// <summary>
        /// Samples the transfer-function control points into a texture 1024 entries wide.
        /// </summary>
        internal sealed class TransferTextureFactory : FSharpFunc<FSharpList<Coord>, ITexture>
        {
            internal static readonly TransferTextureFactory Instance = new TransferTextureFactory();

            internal TransferTextureFactory()
            {
            }

            public override ITexture Invoke(FSharpList<Coord> tr)
            {
                return TransferFunction.toTexture(1024, tr);
            }
        }

        /// <summary>
        /// Lifts VolumeShaders.traceVertex into the closure form that Sg.shader.Bind expects.
        /// </summary>
        internal sealed class TraceVertexExpr : FSharpFunc<VolumeShaders.Vertex, FSharpExpr<VolumeShaders.Vertex>>
        {
            internal static readonly TraceVertexExpr Instance = new TraceVertexExpr();

            internal TraceVertexExpr()
            {
            }

            public override FSharpExpr<VolumeShaders.Vertex> Invoke(VolumeShaders.Vertex v)
            {
                return VolumeShaders.traceVertex(v);
            }
        }

        /// <summary>
        /// Lifts the VolumeShaders.trace fragment stage into closure form, like TraceVertexExpr.
        /// </summary>
        internal sealed class TraceFragmentExpr : FSharpFunc<VolumeShaders.Vertex, FSharpExpr<VolumeShaders.Fragment>>
        {
            internal static readonly TraceFragmentExpr Instance = new TraceFragmentExpr();

            internal TraceFragmentExpr()
            {
            }

            public override FSharpExpr<VolumeShaders.Fragment> Invoke(VolumeShaders.Vertex v)
            {
                return VolumeShaders.trace(v);
            }
        }

        /// <summary>
        /// Ends a shader builder chain. Return(null) returns unit, so no further effects are
        /// appended.
        /// </summary>
        internal sealed class EmptyEffectsReturn : FSharpFunc<Unit, FSharpList<FShade.Effect>>
        {
            internal static readonly EmptyEffectsReturn Instance = new EmptyEffectsReturn();

            internal EmptyEffectsReturn()
            {
            }

            public override FSharpList<FShade.Effect> Invoke(Unit unused)
            {
                return SgFSharp.Sg.shader.Return(null);
            }
        }

        /// <summary>
        /// Binds the trace fragment stage and then ends the chain with EmptyEffectsReturn.
        /// </summary>
        internal sealed class BindTraceEffects : FSharpFunc<Unit, FSharpList<FShade.Effect>>
        {
            internal static readonly BindTraceEffects Instance = new BindTraceEffects();

            internal BindTraceEffects()
            {
            }

            public override FSharpList<FShade.Effect> Invoke(Unit unused)
            {
                return SgFSharp.Sg.shader.Bind<VolumeShaders.Vertex, VolumeShaders.Fragment>(TraceFragmentExpr.Instance, EmptyEffectsReturn.Instance);
            }
        }

        /// <summary>
        /// Entry of the trace effect chain: the vertex stage is bound first and continues into
        /// BindTraceEffects, so the effect list has the vertex stage before the fragment stage.
        /// </summary>
        internal sealed class BindTraceVertexEffects : FSharpFunc<Unit, FSharpList<FShade.Effect>>
        {
            internal static readonly BindTraceVertexEffects Instance = new BindTraceVertexEffects();

            internal BindTraceVertexEffects()
            {
            }

            public override FSharpList<FShade.Effect> Invoke(Unit unused)
            {
                return SgFSharp.Sg.shader.Bind<VolumeShaders.Vertex, VolumeShaders.Vertex>(TraceVertexExpr.Instance, BindTraceEffects.Instance);
            }
        }

        /// <summary>
        /// A pass-through map that prints the plane coefficients with %A to standard output and
        /// returns them unchanged.
        /// </summary>
        internal sealed class LogPlaneCoefficients : FSharpFunc<Plane3d, V4d>
        {
            internal static readonly LogPlaneCoefficients Instance = new LogPlaneCoefficients();

            internal LogPlaneCoefficients()
            {
            }

            public override V4d Invoke(Plane3d plane)
            {
                var format = new PrintfFormat<FSharpFunc<V4d, Unit>, TextWriter, Unit, Unit, V4d>("%A");
                ExtraTopLevelOperators.PrintFormatLine(format).Invoke(plane.Coefficients);
                return plane.Coefficients;
            }
        }

        /// <summary>
        /// Behaves exactly like LogPlaneCoefficients, with its own singleton instance.
        /// </summary>
        internal sealed class LogPlaneCoefficientsDuplicate : FSharpFunc<Plane3d, V4d>
        {
            internal static readonly LogPlaneCoefficientsDuplicate Instance = new LogPlaneCoefficientsDuplicate();

            internal LogPlaneCoefficientsDuplicate()
            {
            }

            public override V4d Invoke(Plane3d plane)
            {
                var format = new PrintfFormat<FSharpFunc<V4d, Unit>, TextWriter, Unit, Unit, V4d>("%A");
                ExtraTopLevelOperators.PrintFormatLine(format).Invoke(plane.Coefficients);
                return plane.Coefficients;
            }
        }

        /// <summary>
        /// Lifts VolumeShaders.background, which takes an Effects.Vertex rather than a
        /// VolumeShaders.Vertex, into closure form.
        /// </summary>
        internal sealed class BackgroundFragmentExpr : FSharpFunc<Effects.Vertex, FSharpExpr<VolumeShaders.Fragment>>
        {
            internal static readonly BackgroundFragmentExpr Instance = new BackgroundFragmentExpr();

            internal BackgroundFragmentExpr()
            {
            }

            public override FSharpExpr<VolumeShaders.Fragment> Invoke(Effects.Vertex v)
            {
                return VolumeShaders.background(v);
            }
        }

        internal sealed class EmptyBackgroundEffects : FSharpFunc<Unit, FSharpList<FShade.Effect>>
        {
            internal static readonly EmptyBackgroundEffects Instance = new EmptyBackgroundEffects();

            internal EmptyBackgroundEffects()
            {
            }

            public override FSharpList<FShade.Effect> Invoke(Unit unused)
            {
                return SgFSharp.Sg.shader.Return(null);
            }
        }

        /// <summary>
        /// Builds the background effect list: the background fragment stage, then the empty return.
        /// </summary>
        internal sealed class BindBackgroundEffects : FSharpFunc<Unit, FSharpList<FShade.Effect>>
        {
            internal static readonly BindBackgroundEffects Instance = new BindBackgroundEffects();

            internal BindBackgroundEffects()
            {
            }

            public override FSharpList<FShade.Effect> Invoke(Unit unused)
            {
                return SgFSharp.Sg.shader.Bind<Effects.Vertex, VolumeShaders.Fragment>(BackgroundFragmentExpr.Instance, EmptyBackgroundEffects.Instance);
            }
        }

        /// <summary>
        /// Returns value negated when the flag is set. Example: (true, 2.5) gives -2.5 and (false,
        /// 2.5) gives 2.5.
        /// </summary>
        internal sealed class NegateIfFlagged : OptimizedClosures.FSharpFunc<bool, double, double>
        {
            internal static readonly NegateIfFlagged Instance = new NegateIfFlagged();

            internal NegateIfFlagged()
            {
            }

            public override double Invoke(bool negate, double value)
            {
                if (negate)
                {
                    return -value;
                }
                return value;
            }
        }

        /// <summary>
        /// Holds the RandomSystem used by the static constructor. Calls draw from it in sequence,
        /// so pixels are not reproducible independently of their fill order.
        /// </summary>
        internal sealed class RandomColorGenerator
        {
            public RandomSystem rand;

            public RandomColorGenerator(RandomSystem rand)
            {
                this.rand = rand;
            }

            internal C4b Invoke(long index)
            {
                return new C4b(rand.UniformDouble(), rand.UniformDouble(), rand.UniformDouble(), rand.UniformDouble());
            }
        }

        /// <summary>
        /// UnboxGeneric throws InvalidCastException when the object is not a RenderObject, so this
        /// only suits sets whose objects are known to be that concrete type.
        /// </summary>
        internal sealed class UnboxRenderObject : FSharpFunc<IRenderObject, RenderObject>
        {
            internal static readonly UnboxRenderObject Instance = new UnboxRenderObject();

            internal UnboxRenderObject()
            {
            }

            public override RenderObject Invoke(IRenderObject value)
            {
                return LanguagePrimitives.IntrinsicFunctions.UnboxGeneric<RenderObject>(value);
            }
        }

        /// <summary>
        /// Passing str as the argument of "{0}" keeps any braces in it from being parsed as format
        /// placeholders.
        /// </summary>
        internal sealed class ReportBeginTimedOne : FSharpFunc<string, Unit>
        {
            internal static readonly ReportBeginTimedOne Instance = new ReportBeginTimedOne();

            internal ReportBeginTimedOne()
            {
            }

            public override Unit Invoke(string str)
            {
                Report.BeginTimed("{0}", str);
                return null;
            }
        }

        /// <summary>
        /// Identical in behaviour to ReportBeginTimedOne.
        /// </summary>
        internal sealed class ReportBeginTimedTwo : FSharpFunc<string, Unit>
        {
            internal static readonly ReportBeginTimedTwo Instance = new ReportBeginTimedTwo();

            internal ReportBeginTimedTwo()
            {
            }

            public override Unit Invoke(string str)
            {
                Report.BeginTimed("{0}", str);
                return null;
            }
        }

        /// <summary>
        /// Identical in behaviour to ReportBeginTimedOne.
        /// </summary>
        internal sealed class ReportBeginTimedThree : FSharpFunc<string, Unit>
        {
            internal static readonly ReportBeginTimedThree Instance = new ReportBeginTimedThree();

            internal ReportBeginTimedThree()
            {
            }

            public override Unit Invoke(string str)
            {
                Report.BeginTimed("{0}", str);
                return null;
            }
        }

        /// <summary>
        /// Takes the transform first, unlike Box3d.Transformed, so it can be partially applied to a
        /// fixed trafo and then mapped over boxes.
        /// </summary>
        internal sealed class TransformBox3d : OptimizedClosures.FSharpFunc<Trafo3d, Box3d, Box3d>
        {
            internal static readonly TransformBox3d Instance = new TransformBox3d();

            internal TransformBox3d()
            {
            }

            public override Box3d Invoke(Trafo3d trafo, Box3d bb)
            {
                return bb.Transformed(trafo);
            }
        }

        /// <summary>
        /// Looks up the "ViewportSize" uniform in the captured scope. It returns Some only when the
        /// uniform exists and is an IAdaptiveValue&lt;V2i&gt;; a value of another type gives None,
        /// the same as a missing one.
        /// </summary>
        internal sealed class ViewportSizeLookup : FSharpFunc<IUniformProvider, FSharpOption<IAdaptiveValue<V2i>>>
        {
            public Scope scope;

            internal ViewportSizeLookup(Scope scope)
            {
                this.scope = scope;
            }

            public override FSharpOption<IAdaptiveValue<V2i>> Invoke(IUniformProvider u)
            {
                FSharpOption<IAdaptiveValue> uniform = u.TryGetUniform(scope, Symbol.Create("ViewportSize"));
                if (uniform != null && uniform.Value is IAdaptiveValue<V2i> size)
                {
                    return FSharpOption<IAdaptiveValue<V2i>>.Some(size);
                }
                return null;
            }
        }

        /// <summary>
        /// Raises each component to at least 1, so a collapsed viewport never yields a zero-sized
        /// target. Example: (0, 768) becomes (1, 768).
        /// </summary>
        internal sealed class ClampToOneV2i : FSharpFunc<V2i, V2i>
        {
            internal static readonly ClampToOneV2i Instance = new ClampToOneV2i();

            internal ClampToOneV2i()
            {
            }

            public override V2i Invoke(V2i s)
            {
                return V2i.Max(s, V2i.II);
            }
        }

        /// <summary>
        /// Starts from ClearValuesModule.empty and replaces the default colour with c, keeping its
        /// per-attachment colours. The clear colour carries both a float form and an integer form
        /// built from the same float vector. Depth is then set to clear to 1.0, with stencil kept
        /// from the empty values.
        /// </summary>
        internal sealed class ClearValuesFactory : FSharpFunc<C4f, ClearValues>
        {
            internal static readonly ClearValuesFactory Instance = new ClearValuesFactory();

            internal ClearValuesFactory()
            {
            }

            public override ClearValues Invoke(C4f c)
            {
                ClearValues empty = ClearValuesModule.empty;
                var color = new ClearColor(new V4f(c), new V4i(new V4f(c)));
                var colored = new ClearValues(
                    new ClearColors(FSharpOption<ClearColor>.Some(color), empty.Colors.Attachments),
                    empty.Depth,
                    empty.Stencil);
                return new ClearValues(colored.Colors, FSharpOption<ClearDepth>.Some(new ClearDepth(1.0f)), colored.Stencil);
            }
        }

        /// <summary>
        /// Ignores the framebuffer argument and reads the colour resource at AdaptiveToken.Top, an
        /// untracked read. The cast throws InvalidCastException if the resource is not also an
        /// IAdaptiveValue&lt;IBackendTexture&gt;.
        /// </summary>
        internal sealed class ColorTextureSelector : FSharpFunc<IFramebuffer, IBackendTexture>
        {
            public IAdaptiveResource<IBackendTexture> color;

            internal ColorTextureSelector(IAdaptiveResource<IBackendTexture> color)
            {
                this.color = color;
            }

            public override IBackendTexture Invoke(IFramebuffer r)
            {
                return ((IAdaptiveValue<IBackendTexture>)color).GetValue(AdaptiveToken.Top);
            }
        }

        /// <summary>
        /// Same as ColorTextureSelector, for the depth resource.
        /// </summary>
        internal sealed class DepthTextureSelector : FSharpFunc<IFramebuffer, IBackendTexture>
        {
            public IAdaptiveResource<IBackendTexture> depth;

            internal DepthTextureSelector(IAdaptiveResource<IBackendTexture> depth)
            {
                this.depth = depth;
            }

            public override IBackendTexture Invoke(IFramebuffer r)
            {
                return ((IAdaptiveValue<IBackendTexture>)depth).GetValue(AdaptiveToken.Top);
            }
        }

        internal sealed partial class VolumeResourcesDisposable : IDisposable
        {
            public VolumeStore data;
            public VolumeLodRenderer renderer;

            /// <summary>
            /// The renderer is destroyed before the store it draws from is disposed.
            /// </summary>
            void IDisposable.Dispose()
            {
                renderer.destroy();
                data.Dispose();
            }
        }

        /// <summary>
        /// Each invocation returns a new disposable over the same renderer and store.
        /// </summary>
        internal sealed class VolumeResourcesDisposableFactory : FSharpFunc<Unit, IDisposable>
        {
            public VolumeStore data;
            public VolumeLodRenderer renderer;

            internal VolumeResourcesDisposableFactory(VolumeStore data, VolumeLodRenderer renderer)
            {
                this.data = data;
                this.renderer = renderer;
            }

            public override IDisposable Invoke(Unit unused)
            {
                return new VolumeResourcesDisposable(data, renderer);
            }
        }

        /// <summary>
        /// Copies each render object field by field under a fresh id from IdGenerator.newId. Only
        /// the object at index 0 takes the supplied activation, which owns the renderer and store;
        /// the others keep their own Activate.
        /// </summary>
        internal sealed class RenderObjectIdAssigner : OptimizedClosures.FSharpFunc<int, RenderObject, IRenderObject>
        {
            public FSharpFunc<Unit, IDisposable> activate;

            internal RenderObjectIdAssigner(FSharpFunc<Unit, IDisposable> activate)
            {
                this.activate = activate;
            }

            public override IRenderObject Invoke(int i, RenderObject ro)
            {
                // Example: for three objects, index 0 activates the shared resources and indices 1
                // and 2 keep ro.Activate, so the resources live as long as the first object is
                // active.
                FSharpFunc<Unit, IDisposable> activation = i == 0 ? activate : ro.Activate;
                return new RenderObject(
                    IdGenerator.newId(),
                    ro.AttributeScope,
                    ro.IsActive,
                    ro.RenderPass,
                    ro.DrawCalls,
                    ro.Mode,
                    ro.Surface,
                    ro.DepthState,
                    ro.BlendState,
                    ro.StencilState,
                    ro.RasterizerState,
                    ro.Indices,
                    ro.InstanceAttributes,
                    ro.VertexAttributes,
                    ro.Uniforms,
                    activation);
            }
        }

        internal sealed partial class VolumeRenderObjectSet : IAdaptiveHashSet<IRenderObject>
        {
            /// <summary>
            /// Everything the renderer constructor needs, captured so the renderer can be built in
            /// GetReader.
            /// </summary>
            public VolumeNode node;
            public Scope scope;
            public Aardvark.Rendering.Vulkan.Device device;
            public IAdaptiveValue<Trafo3d> model;
            public IAdaptiveValue<Trafo3d> view;
            public IAdaptiveValue<Trafo3d> proj;
            public FSharpRef<int> layers;
            public IAdaptiveResource<IBackendTexture> solidColor;
            public IAdaptiveResource<IBackendTexture> solidDepth;
            public VolumeStore data;

            /// <summary>
            /// Contents are only available through GetReader; reading Content throws.
            /// </summary>
            IAdaptiveValue<FSharpHashSet<IRenderObject>> IAdaptiveHashSet<IRenderObject>.Content
            {
                get { throw new Exception("no content"); }
            }

            FSharpOption<History<CountingHashSet<IRenderObject>, FSharpHashSetDelta<IRenderObject>>> IAdaptiveHashSet<IRenderObject>.History
            {
                // None: the set keeps no shared history, so each reader stands alone.
                get { return null; }
            }

            bool IAdaptiveHashSet<IRenderObject>.IsConstant
            {
                get { return false; }
            }

            /// <summary>
            /// Every call builds its own VolumeLodRenderer and render objects. layers.contents is
            /// read now, so a later change to it affects only readers created afterwards.
            /// </summary>
            IOpReader<CountingHashSet<IRenderObject>, FSharpHashSetDelta<IRenderObject>> IAdaptiveHashSet<IRenderObject>.GetReader()
            {
                // layers.contents > 1 is the boolean passed to the renderer; one layer or none
                // gives false.
                var renderer = new VolumeLodRenderer(device, data, node.config, model, view, proj, layers.contents > 1, solidColor, solidDepth);
                FSharpFunc<Unit, IDisposable> activate = new VolumeResourcesDisposableFactory(data, renderer);
                // MapIndexed supplies the indices, so only the first object from GetRenderObjects
                // carries the combined disposal.
                FSharpList<IRenderObject> objects = ListModule.MapIndexed<RenderObject, IRenderObject>(new RenderObjectIdAssigner(activate), renderer.GetRenderObjects(scope));
                return ASetModule.ofList(objects).GetReader();
            }
        }

        internal sealed class VolumeRenderObjectSetFactory : FSharpFunc<FSharpOption<VolumeStoreInfo>, IAdaptiveHashSet<IRenderObject>>
        {
            public VolumeNode node;
            public Scope scope;
            public Aardvark.Rendering.Vulkan.Device device;
            public IAdaptiveValue<Trafo3d> model;
            public IAdaptiveValue<Trafo3d> view;
            public IAdaptiveValue<Trafo3d> proj;
            public FSharpRef<int> layers;
            public IAdaptiveResource<IBackendTexture> solidColor;
            public IAdaptiveResource<IBackendTexture> solidDepth;

            internal VolumeRenderObjectSetFactory(VolumeNode node, Scope scope, Aardvark.Rendering.Vulkan.Device device, IAdaptiveValue<Trafo3d> model, IAdaptiveValue<Trafo3d> view, IAdaptiveValue<Trafo3d> proj, FSharpRef<int> layers, IAdaptiveResource<IBackendTexture> solidColor, IAdaptiveResource<IBackendTexture> solidDepth)
            {
                this.node = node;
                this.scope = scope;
                this.device = device;
                this.model = model;
                this.view = view;
                this.proj = proj;
                this.layers = layers;
                this.solidColor = solidColor;
                this.solidDepth = solidDepth;
            }

            /// <summary>
            /// None yields an empty set and opens nothing. Some opens the store at once, while the
            /// renderer is deferred until a reader is requested.
            /// </summary>
            public override IAdaptiveHashSet<IRenderObject> Invoke(FSharpOption<VolumeStoreInfo> info)
            {
                if (info == null)
                {
                    return ASetModule.empty<IRenderObject>();
                }
                VolumeStore store = info.Value.Open();
                return new VolumeRenderObjectSet(node, scope, device, model, view, proj, layers, solidColor, solidDepth, store);
            }
        }
    }
}
