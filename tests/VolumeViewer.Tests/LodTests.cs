/*
 * Integration tests for the level-of-detail volume renderer. Each test builds a small bricked
 * store in its own temp folder and runs a `VolumeLodRenderer` on a Vulkan device. `Settle` then
 * waits until the loader's resident bricks and the GPU tree both match the refinement target
 * chosen from the view. The tests check which levels refine with eye distance, the flattened GPU
 * tree and its ray traversal, the freeing of atlas slots, refinement of bricks with data against
 * empty ones, and the uniforms of the scene-graph volume node. The `"port 4322"` collection puts
 * this class in the same xUnit collection as `ProgramTests`, so the two never run in parallel.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Aardvark.Base;
using Aardvark.Rendering;
using Aardvark.Rendering.Vulkan;
using Aardvark.SceneGraph;
using Aardvark.Volumes;
using Aardvark.Volumes.Implementation;
using FSharp.Data.Adaptive;
using Microsoft.FSharp.Core;
using Xunit;

namespace VolumeViewer.Tests
{
    [Collection("port 4322")]
    public class LodTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets a fresh folder and store.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "lod-" + Guid.NewGuid().ToString("N"));
        readonly string file;

        // 40 x 30 x 20 voxels in bricks of 16: levels 0..5, 12 + 2 + 1 + 1 + 1 + 1 bricks; the volume box is [0,1] x [0,0.75] x [0,0.5].
        public LodTests()
        {
            Directory.CreateDirectory(dir);
            file = MakeStore("vol", new V3i(40, 30, 20), i => (ushort)(1000 + 7 * i));
        }

        /// <summary>
        /// Writes a raw 16-bit volume with voxel i at byte offset 2i, derives its info from the
        /// size and the file, and builds a store with 16³ bricks, as the level table above relies
        /// on. Returns the path of the store.
        /// </summary>
        string MakeStore(string name, V3i size, Func<int, ushort> value)
        {
            var raw = Path.Combine(dir, name + ".raw");
            var bytes = new byte[size.X * size.Y * size.Z * 2];
            for (int i = 0; i < bytes.Length / 2; i++) BitConverter.GetBytes(value(i)).CopyTo(bytes, 2 * i);
            File.WriteAllBytes(raw, bytes);
            var store = Path.Combine(dir, name + ".store");
            // `.Value` throws if no volume info can be derived for that size and file.
            var info = VolumeInfoModule.tryOfFileWithSize(size, new FileInfo(raw)).Value;
            // The store is disposed right away; tests reopen it from disk with `VolumeStore.Open`.
            VolumeStore.Create(store, info, FSharpOption<bool>.Some(true), FSharpOption<V3i>.Some(new V3i(16)), FSharpOption<int>.Some(2),
                FSharpOption<bool>.Some(false), FSharpOption<bool>.Some(false), FSharpOption<bool>.Some(true), null).Dispose();
            return store;
        }

        /// <summary>
        /// Deletion errors are swallowed so that a file still held open does not fail a passed
        /// test.
        /// </summary>
        public void Dispose() { try { Directory.Delete(dir, true); } catch (Exception) { } }

        /// <summary>
        /// The `Runtime` is built only for its side effect; callers reach it later through the
        /// device's `Runtime` property, as the last test does.
        /// </summary>
        static Device NewDevice() { var d = new Device("test"); new Runtime(d); return d; }

        /// <summary>
        /// Polls every 20 ms and fails with "timed out" after 60 seconds.
        /// </summary>
        static void WaitFor(Func<bool> condition)
        {
            var end = DateTime.Now.AddSeconds(60);
            while (!condition()) { Assert.True(DateTime.Now < end, "timed out"); Thread.Sleep(20); }
        }

        /// <summary>
        /// Pre-order enumeration of a node and all its descendants.
        /// </summary>
        static IEnumerable<FilteredVolmeStoreNode> Nodes(FilteredVolmeStoreNode n) => new[] { n }.Concat(n.children.SelectMany(Nodes));

        static HashSet<V4i> Resident(Loader l) => new HashSet<V4i>(l.resident.ValuesToArray().Select(j => j.index));

        /// <summary>Waits for a target other than the last one, until the atlas holds exactly its bricks and the GPU tree shows them.</summary>
        static FilteredVolmeStoreNode Settle(VolumeLodRenderer r, FilteredVolmeStoreNode last)
        {
            // `t` is captured so the target that met the condition is the one returned. Requiring
            // `t != last` makes the caller wait for the target that follows a view change, not the
            // one already settled.
            FilteredVolmeStoreNode t = null;
            WaitFor(() =>
            {
                t = r.target;
                // Comparing the GPU tree's count as well makes sure the upload has caught up with
                // the atlas, not just the loader.
                return t != null && t != last && Resident(r.loader).SetEquals(Nodes(t).Select(n => n.node.Index)) && r.gpuTree.Value.count == Nodes(t).Count();
            });
            return t;
        }

        [Fact]
        public void LoaderFollowsTheViewQualityAndTheGpuTreeFindsTheBrickARayHits()
        {
            using (var store = VolumeStore.Open(file))
            {
                // The eye looks down -z at the middle of the box; 0.5 degrees per voxel are wanted.
                var view = new ChangeableValue<Trafo3d>(Trafo3d.Translation(-new V3d(0.5, 0.375, 10.0)));
                // `AValModule.constant` fixes the other trafos, so only `view` drives refinement
                // here.
                var renderer = new VolumeLodRenderer(NewDevice(), store, new VolumeLodConfig(0.0, 0.5), AValModule.constant(Trafo3d.Identity), view,
                    AValModule.constant(Trafo3d.Identity), false, null, null);
                try
                {
                    var far = Settle(renderer, null);
                    // From 10 units a level-1 voxel (1/20) spans 0.29 degrees, a level-2 one 0.57: the tree stops at level 1.
                    Assert.Equal(new[] { 5, 4, 3, 2, 1, 1 }, Nodes(far).Select(n => n.node.Level).OrderByDescending(l => l).ToArray());
                    // A node is a leaf exactly when its quality reaches 1, meaning it already
                    // meets the wanted angular resolution.
                    Assert.All(Nodes(far), n => Assert.Equal(n.children.IsEmpty, n.quality >= 1.0));

                    // From distance 2 every level-0 brick is wanted: 6 coarse nodes + 12 level-0
                    // bricks = 18.
                    view.Value = Trafo3d.Translation(-new V3d(0.5, 0.375, 2.0));
                    var near = Settle(renderer, far);
                    Assert.Equal(18, Nodes(near).Count());
                    Assert.Equal(12, Nodes(near).Count(n => n.node.Level == 0));

                    // Rebuilds the loaded tree from the loader's root and flattens it into the GPU
                    // layout, where node i's children are `children[first[i] .. first[i+1])`.
                    var loaded = LoadedNodeModule.BuildLoadedNode(renderer.loader.Root.Result);
                    var tree = GPUTreeModule.ofLoadedNode(loaded);
                    Assert.Equal(18, tree.count);
                    // Node 0 is the root, its children follow as numbered by first/children.
                    var byId = new List<LoadedNode> { loaded };
                    // `byId` grows breadth-first while it is walked, so list index i matches GPU
                    // node i. The loop ends once every appended node has been visited.
                    for (int i = 0; i < byId.Count; i++)
                    {
                        var kids = Enumerable.Range(tree.first[i], tree.first[i + 1] - tree.first[i]).Select(k => tree.children[k]).ToArray();
                        // Child bounds are compared against the `Min`/`Max` xyz stored in the GPU
                        // infos, and the level is kept in `ScaleAndLevel.W`.
                        Assert.Equal(byId[i].Children.Select(c => c.Bounds), kids.Select(k => new Box3d(tree.infos[k].Min.XYZ, tree.infos[k].Max.XYZ)));
                        Assert.Equal(byId[i].Level, (int)tree.infos[i].ScaleAndLevel.W);
                        byId.AddRange(byId[i].Children);
                    }

                    // A ray along +x at y = 0.8, z = 0.6 (texture coordinates) meets level-0 brick (0,1,0) first: [0,0.4] x [16/30,1] x [0,0.8].
                    var origin = new V3d(-1.0, 0.8, 0.6);
                    // The inverse of the direction (1, 0, 0): infinities in y and z make the slab
                    // tests on those axes depend only on the origin.
                    var invDir = new V3d(1.0, double.PositiveInfinity, double.PositiveInfinity);
                    var tmin = new FSharpRef<double>(0.0);
                    var tmax = new FSharpRef<double>(100.0);
                    // `tmin`/`tmax` are passed by reference and narrowed to the hit brick. The ray
                    // starts at x = −1 and the brick spans x 0..0.4, so t runs from 1.0 to 1.4.
                    var hit = GPUTreeModule.intersectsRay(origin, invDir, tmin, tmax, tree);
                    Assert.True(hit >= 0);
                    Assert.Equal(new V4i(0, 0, 1, 0), byId[hit].Node.Index);
                    Assert.Equal(1.0, tmin.contents, 9);
                    Assert.Equal(1.4, tmax.contents, 9);
                    // With `tmax` 0.5 the segment ends at x = −0.5, before the brick starts at x =
                    // 0 (t = 1), so the same brick is missed.
                    Assert.False(AtlasInfoModule.intersectsRay(origin, invDir, new FSharpRef<double>(0.0), new FSharpRef<double>(0.5), tree.infos[hit]));

                    // Going back collapses the level-0 bricks and gives their atlas slots free again.
                    view.Value = Trafo3d.Translation(-new V3d(0.5, 0.375, 10.0));
                    // Back at distance 10 the tree returns to its six nodes. Atlas slots are freed
                    // asynchronously, hence the wait until exactly six stay occupied.
                    Assert.Equal(6, Nodes(Settle(renderer, near)).Count());
                    WaitFor(() => renderer.loader.store.free.Count == renderer.loader.Capacity - 6);
                }
                finally { renderer.destroy(); }
            }
        }

        /// <summary>
        /// With the viewer's config, the level-1 bricks (20^3 voxels, more than one brick of 16)
        /// that hold data (z below 8) refine to level 0 and the empty ones stay coarse.
        /// </summary>
        [Fact]
        public void TheViewersConfigRefinesBricksWithDataAndLeavesEmptyOnesCoarse()
        {
            // A 40³ store whose first 40·40·8 voxels are 500 and whose rest are 0.
            using (var store = VolumeStore.Open(MakeStore("half", new V3i(40), i => (ushort)(i < 40 * 40 * 8 ? 500 : 0))))
            {
                var renderer = new VolumeLodRenderer(NewDevice(), store, Program.LodConfig, AValModule.constant(Trafo3d.Identity),
                    AValModule.constant(Trafo3d.Translation(-new V3d(0.5, 0.5, 3.0))), AValModule.constant(Trafo3d.Identity), false, null, null);
                try
                {
                    var t = Settle(renderer, null);
                    var level1 = Nodes(t).Where(n => n.node.Level == 1).ToArray();
                    // 40 voxels per axis halved at level 1 gives 20, which needs two bricks of 16
                    // per axis: 2·2·2 = 8.
                    Assert.Equal(8, level1.Length);
                    Assert.All(level1, n => Assert.Equal(n.node.Id.Z == 1, n.children.IsEmpty));
                    // Level 0 has 3 bricks per axis. The four refined level-1 bricks cover voxel z
                    // 0..20, which is level-0 brick layers z 0 and 1, so 3·3·2 = 18 bricks.
                    Assert.Equal(18, Nodes(t).Count(n => n.node.Level == 0));
                }
                finally { renderer.destroy(); }
            }
        }

        [Fact]
        public void VolumeNodeGivesRenderObjectsWithTheStoreUniforms()
        {
            // A colour target plus a "DepthLayers" float target and a depth-stencil attachment,
            // the framebuffer signature the volume node is built for.
            var runtime = NewDevice().Runtime;
            var signature = runtime.CreateFramebufferSignature(new[] { Tuple.Create(DefaultSemantic.Colors, TextureFormat.Rgba8), Tuple.Create(Symbol.Create("DepthLayers"), TextureFormat.Rgba32f) },
                FSharpOption<TextureFormat>.Some(TextureFormat.Depth24Stencil8), 1, 1, null);
            var node = new Aardvark.Volumes.Sg.VolumeNode(FSharpOption<IFramebufferSignature>.Some(signature), AValModule.constant(VolumeStoreInfo.TryOfFile(file)),
                SgFSharp.Sg.empty, AValModule.constant(new C4f(0f, 0f, 0f, 0f)), new VolumeLodConfig(0.0, 0.5));
            var sg = SgFSharp.Sg.uniform("ViewportSize", AValModule.constant(new V2i(64, 48)), SgFSharp.Sg.viewTrafo(Trafo3d.Translation(-new V3d(0.5, 0.375, 10.0)), node));
            // Compiling and running the task must create exactly one loader, and disposing it must
            // remove that loader again.
            var loaders = Diagnose.loaderCount.contents;
            var task = (RenderTask)SceneGraphRuntimeExtensions.CompileRender(runtime, signature, sg);
            task.Run(AdaptiveToken.Top, RenderToken.Empty, null);
            Assert.Equal(loaders + 1, Diagnose.loaderCount.contents);
            // The volume's render object is picked as the single one with two shaders.
            var volume = task.RenderObjects.OfType<RenderObject>().Single(o => o.Surface.Shaders.Count == 2);
            // Reads a uniform by name in the object's attribute scope and evaluates it now.
            object Uniform(string name) => volume.Uniforms.TryGetUniform(volume.AttributeScope, Symbol.Create(name)).Value.GetValueUntyped(AdaptiveToken.Top);
            Assert.Equal(new V3i(40, 30, 20), Uniform("VirtualSize"));
            // The model trafo maps the unit corner to (1, 0.75, 0.5): the 40×30×20 grid scaled so
            // its longest side is 1.
            Assert.Equal(new V3d(1.0, 0.75, 0.5), ((Trafo3d)Uniform("ModelTrafo")).TransformPos(V3d.III));
            Assert.Equal(new V3i(80, 60, 60), Uniform("AtlasSize"));
            // The tree fills asynchronously. At distance 10 it settles at the same six nodes as
            // the far view of the first test.
            WaitFor(() => (int)Uniform("TreeCount") == 6);
            Assert.Equal(6, ((AtlasInfo[])Uniform("TreeInfos")).Length);
            task.Dispose();
            Assert.Equal(loaders, Diagnose.loaderCount.contents);
        }
    }
}
