using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Aardvark.Base;
using Aardvark.Base.Ag;
using Aardvark.Base.Arrays;
using Aardvark.Rendering;
using Aardvark.Rendering.Vulkan;
using Aardvark.SceneGraph;
using Aardvark.SceneGraph.Semantics;
using App.Volumes;
using FSharp.Data.Adaptive;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Aardvark.Volumes.Implementation
{
    /// <summary>
    /// Renders a volume store with level of detail. Three threads keep it up to date: the target
    /// thread turns the camera into the wanted brick tree whenever the camera changed (dirty), the
    /// split thread makes the loader's tree follow each new target, loading and releasing bricks,
    /// and the tree thread turns each new loaded tree into the GPU tree the shaders walk.
    /// </summary>
    public sealed class VolumeLodRenderer
    {
        /// <summary>Noise for the ray start offsets; made by LoaderSplitter's static constructor.</summary>
        internal static ITexture randomTex;

        /// <summary>Touching LayerCounter runs LoaderSplitter's static constructor, so randomTex is in place first.</summary>
        static VolumeLodRenderer()
        {
            LoaderSplitter.LayerCounter = 0;
            _ = LoaderSplitter.LayerCounter;
        }

        internal VolumeStore data;
        internal IAdaptiveValue<Trafo3d> model;
        internal bool depthLayers;
        internal IAdaptiveResource<IBackendTexture> solidColor;
        internal IAdaptiveResource<IBackendTexture> solidDepth;

        internal Loader loader;
        internal IAdaptiveValue<Trafo3d> modelView;
        internal IAdaptiveValue<VolumeLodInfo> lodInfo;
        internal ChangeableValue<GPUTree> gpuTree;
        internal IDisposable lodCallback;
        internal volatile bool running;

        internal bool dirty;
        internal object dirtyLock;
        internal FilteredVolmeStoreNode target;
        internal int targetVersion;
        internal object targetLock;
        internal Thread[] threads;

        public VolumeLodRenderer(Device device, VolumeStore data, VolumeLodConfig config, IAdaptiveValue<Trafo3d> model, IAdaptiveValue<Trafo3d> view, IAdaptiveValue<Trafo3d> proj,
            bool depthLayers, IAdaptiveResource<IBackendTexture> solidColor, IAdaptiveResource<IBackendTexture> solidDepth)
        {
            this.data = data;
            this.model = model;
            this.depthLayers = depthLayers;
            this.solidColor = solidColor;
            this.solidDepth = solidDepth;

            loader = new Loader(device, data);
            gpuTree = new ChangeableValue<GPUTree>(GPUTreeModule.empty);
            modelView = AValModule.map2(LoaderSplitter.TrafoMultiplier.Instance, model, view);
            lodInfo = AValModule.custom(new LoaderSplitter.LodInfoFactory { @this = this, config = config, proj = proj, modelView = modelView });
            dirtyLock = new object();
            targetLock = new object();
            // The first target is made without waiting for a camera change.
            dirty = true;
            running = true;
            lodCallback = lodInfo.AddMarkingCallback(new LoaderSplitter.UnblockTargetAction { @this = this });
            threads = new[]
            {
                loader.startThread("VolumeLodTarget", FuncConvert.FromAction(UpdateTarget)),
                loader.startThread("VolumeLodSplit", FuncConvert.FromAction(SplitLoaders)),
                loader.startThread("VolumeLodTree", FuncConvert.FromAction(UpdateTree)),
            };
        }

        /// <summary>Wakes the target thread, which then reads the camera again (or ends after destroy).</summary>
        public void unblockTargetThread()
        {
            lock (dirtyLock)
            {
                dirty = true;
                Monitor.PulseAll(dirtyLock);
            }
        }

        /// <summary>
        /// The target: the tree of bricks whose voxels look small enough from the camera, within
        /// half the atlas, so the old tree can still be in place while the new one loads.
        /// </summary>
        internal void UpdateTarget()
        {
            while (true)
            {
                lock (dirtyLock) LoaderSplitter.WaitUntilDirty(this, null);
                if (!running) return;
                var lod = lodInfo.GetValue(AdaptiveToken.Top);
                var next = FilteredVolmeStoreNode.Build(loader.tree, lod, loader.Capacity / 2);
                lock (targetLock)
                    if (!next.Equals(target)) LoaderSplitter.PublishTarget(this, next, null);
            }
        }

        /// <summary>
        /// Collapses loaded nodes the target no longer splits and splits, one at a time and the
        /// lowest quality first, the loaded leaves the target splits, until the loaded tree has the
        /// target's shape or a newer target is there.
        /// </summary>
        internal void SplitLoaders()
        {
            var root = loader.Root.Result;
            var version = new FSharpRef<int>(0);
            while (true)
            {
                FilteredVolmeStoreNode current;
                lock (targetLock)
                {
                    var next = LoaderSplitter.WaitForTargetChange(this, version, null);
                    current = next.Item1;
                    version.contents = next.Item2;
                }
                if (!running) return;
                while (running && version.contents == Volatile.Read(ref targetVersion))
                {
                    var splits = new List<Tuple<double, LoaderNode>>();
                    LoaderSplitter.LoaderSplitOps.Instance.Invoke(splits, current, root);
                    var done = splits.Count == 0;
                    if (!done) splits.HeapDequeue(LoaderSplitter.FirstItemComparer<double, LoaderNode, LoaderNode>.Invoke).Item2.getChildren().Wait();
                    // Collapsed nodes and new children change the loaded tree; the tree thread builds it anew.
                    loader.Trigger();
                    if (done) break;
                }
            }
        }

        /// <summary>Builds the GPU tree from the loaded bricks each time the loader reports a change.</summary>
        internal void UpdateTree()
        {
            var version = 0;
            while (true)
            {
                lock (loader.tree)
                {
                    LoaderSync.WaitForVersionChange(loader, version, null);
                    version = loader.Version;
                }
                if (!running) return;
                var tree = GPUTreeModule.ofLoadedNode(LoadedNodeModule.BuildLoadedNode(loader.Root.Result));
                new LoaderSplitter.TransactSetGpuTree(gpuTree, tree).Invoke();
            }
        }

        /// <summary>
        /// Two render objects: the solid scene's colour as background (fullscreen), and the box of
        /// the volume (texture coordinates [0,1]^3 scaled by the loader's scale) whose back faces
        /// start the ray caster. Both read the store's uniforms given here; the scope's uniforms
        /// (render mode, threshold, ...) come after them. A "TransferFunction" (list of Coord) and
        /// "ClippingPlane0/1" (Plane3d) of the scope are turned into the texture and plane
        /// coefficients the shaders read.
        /// </summary>
        public FSharpList<RenderObject> GetRenderObjects(Scope scope)
        {
            var scoped = scope.Uniforms();
            var values = new List<KeyValuePair<Symbol, IAdaptiveValue>>();
            void Add(string name, IAdaptiveValue value) => values.Add(new KeyValuePair<Symbol, IAdaptiveValue>(Symbol.Create(name), value));
            IAdaptiveValue Scoped(string name) => scoped.Select(u => u.TryGetUniform(scope, Symbol.Create(name))).FirstOrDefault(v => v != null)?.Value;

            Add("TreeInfos", AValModule.map(FuncConvert.FromFunc<GPUTree, AtlasInfo[]>(t => t.infos), gpuTree));
            Add("TreeFirst", AValModule.map(FuncConvert.FromFunc<GPUTree, int[]>(t => t.first), gpuTree));
            Add("TreeChildren", AValModule.map(FuncConvert.FromFunc<GPUTree, int[]>(t => t.children), gpuTree));
            Add("TreeCount", AValModule.map(FuncConvert.FromFunc<GPUTree, int>(t => t.count), gpuTree));
            Add("VirtualSize", AValModule.constant(data.Size));
            Add("InvVirtualSize", AValModule.constant(V3d.One / new V3d(data.Size)));
            Add("AtlasSize", AValModule.constant(loader.AtlasSize));
            Add("InvAtlasSize", AValModule.constant(V3d.One / new V3d(loader.AtlasSize)));
            // One voxel of level l measured in voxels of level 0.
            var levelScale = new Arr<S16<Z>, V3d>();
            for (var l = 0; l < Math.Min(data.Levels, Arr<S16<Z>, V3d>.Length); l++) levelScale[l] = new V3d(data.Size) / new V3d(data.GetSize(l));
            Add("LevelScaleFactor", AValModule.constant(levelScale));
            Add("MinMax", AValModule.constant(data.MinMaxMipMaps));
            Add("IsStereo", AValModule.constant(depthLayers));
            for (var i = 0; i < VolumeShaders.atlas.Length; i++)
                Add("Data" + i, AValModule.constant<ITexture>(i < loader.Textures.Length ? loader.Textures[i] : loader.DummyTexture));
            Add("Random", AValModule.constant(randomTex));
            Add("SolidColor", solidColor);
            Add("SolidDepth", solidDepth);
            Add("ViewNormalMatrix", AValModule.map(new LoaderSplitter.NormalMatrixFunction { @this = this }, modelView));
            if (Scoped("TransferFunction") is IAdaptiveValue<FSharpList<Coord>> transfer)
                Add("Transfer", AValModule.map(LoaderSplitter.TransferTextureFactory.Instance, transfer));
            if (Scoped("ClippingPlane0") is IAdaptiveValue<Plane3d> plane0)
                Add("ClippingPlane0", AValModule.map(LoaderSplitter.LogPlaneCoefficients.Instance, plane0));
            if (Scoped("ClippingPlane1") is IAdaptiveValue<Plane3d> plane1)
                Add("ClippingPlane1", AValModule.map(LoaderSplitter.LogPlaneCoefficientsDuplicate.Instance, plane1));
            var uniforms = new UniformProvider(values);

            var shader = SgFSharp.Sg.shader;
            var background =
                SgFSharp.Sg.uniformProvider(uniforms,
                    SgFSharp.Sg.depthTest(AValModule.constant(DepthTest.Always),
                        shader.Run(shader.Delay(LoaderSplitter.BindBackgroundEffects.Instance)).Invoke(SgFSharp.Sg.fullScreenQuad)));
            var volume =
                SgFSharp.Sg.uniformProvider(uniforms,
                    SgFSharp.Sg.transform(Trafo3d.Scale(loader.Scale),
                        SgFSharp.Sg.cullMode(AValModule.map(LoaderSplitter.CullModeFromDeterminant.Instance, model),
                            SgFSharp.Sg.blendMode(AValModule.constant(BlendMode.Blend),
                                SgFSharp.Sg.pass(RenderPassModule.after("volume", RenderPassOrder.Arbitrary, RenderPass.main),
                                    shader.Run(shader.Delay(LoaderSplitter.BindTraceVertexEffects.Instance)).Invoke(UnitBox))))));
            var objects = SgFSharp.Sg.ofList(ListModule.OfArray(new[] { volume, background })).RenderObjects(scope).Cast<IRenderObject>();
            return ListModule.Map(LoaderSplitter.UnboxRenderObject.Instance, ListModule.OfSeq(objects));
        }

        /// <summary>The box [0,1]^3, its triangles facing outwards.</summary>
        internal static ISg UnitBox =>
            SgFSharp.Sg.vertexAttribute(DefaultSemantic.Positions, AValModule.constant(new[]
                {
                    new V3f(0, 0, 0), new V3f(1, 0, 0), new V3f(1, 1, 0), new V3f(0, 1, 0),
                    new V3f(0, 0, 1), new V3f(1, 0, 1), new V3f(1, 1, 1), new V3f(0, 1, 1),
                }),
                SgFSharp.Sg.index(AValModule.constant(new[]
                    {
                        0, 2, 1, 0, 3, 2,  4, 5, 6, 4, 6, 7,  0, 1, 5, 0, 5, 4,
                        3, 6, 2, 3, 7, 6,  0, 4, 7, 0, 7, 3,  1, 2, 6, 1, 6, 5,
                    }),
                    SgFSharp.Sg.render(IndexedGeometryMode.TriangleList, new DrawCallInfo(36))));

        /// <summary>Ends the threads (each is woken), the loader and its atlas textures.</summary>
        public void destroy()
        {
            running = false;
            lodCallback.Dispose();
            unblockTargetThread();
            lock (targetLock) LoaderSplitter.NotifyTargetChanged(this, null);
            loader.Trigger();
            foreach (var t in threads) t.Join();
            loader.Dispose();
            foreach (var t in loader.Textures) t.Dispose();
            loader.DummyTexture.Dispose();
        }
    }

    internal static class IdGenerator
    {
        /// <summary>A render object id not given out before.</summary>
        internal static int newId() => RenderObject.NewId();
    }

    /// <summary>net48 lacks Task.IsCompletedSuccessfully (it came with .NET Core 2.0); the loader code reads it.</summary>
    internal static class TaskCompletion
    {
        extension(Task task)
        {
            public bool IsCompletedSuccessfully => task.Status == TaskStatus.RanToCompletion;
        }
    }
}
