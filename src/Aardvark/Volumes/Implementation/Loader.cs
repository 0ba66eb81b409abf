/*
 * Models a volume as a tree of bricks across mip levels and manages loading those bricks into a
 * shared brick store. VolumeStoreNode locates a brick in texture coordinates and rates how well
 * its resolution fits the current view. Loader keeps one reference-counted LoadJob per brick
 * index: Alloc enqueues a job for a background thread and returns a task for the brick's slot, and
 * Free releases that slot once the count drops to zero. LoaderNode builds child nodes lazily and
 * tells the loader when they are ready, while LoadedNode and FilteredVolmeStoreNode carry snapshot
 * results.
 */
using Aardvark.Base;
using Aardvark.Rendering;
using Aardvark.Rendering.Vulkan;
using App.Volumes;
using FSharp.Data.Adaptive;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Image = Aardvark.Rendering.Vulkan.Image;

namespace Aardvark.Volumes.Implementation
{
    [Serializable]
    public partial class VolumeStoreNode
    {
        internal int level; // [0,n]   where 2^n is the largest mip
        internal V3i id;   // [0,N/2^level]^3
        internal VolumeStore data;
        internal ConcurrentDict<V4i, VolumeStoreNode> cache; // never remove from this
        internal FSharpHashSet<VolumeStoreNode> parents;
        internal Task<BrickInfo> info; // the actual data of this node and statistics ()
        internal V3i levelSize;
        internal Box3d tcBox; // tex coords box [0,1]^3
        internal V3d pixelSize;
        internal FSharpOption<FSharpList<VolumeStoreNode>> children;

        /// <summary>
        /// Level first, then id; level 2 with id (1,0,3) prints "(2:1,0,3)".
        /// </summary>
        public override string ToString() => $"({level}:{id.X},{id.Y},{id.Z})";

        internal void SetParent(VolumeStoreNode t)
        {
            this.parents = this.parents.Add(t);
        }

        /// <summary>
        /// True only when every axis of the level is at least one brick wide; levelSize (64,64,32)
        /// with brick size 32 gives true.
        /// </summary>
        public bool LevelLargerThanBrick
        {
            get
            {
                return levelSize.AllGreaterOrEqual(data.BrickSize);
            }
        }

        /// <summary>
        /// Exact negation of LevelLargerThanBrick: true as soon as any axis is narrower than a
        /// brick.
        /// </summary>
        public bool SingleBrickLevel
        {
            get
            {
                return levelSize.AnySmaller(data.BrickSize);
            }
        }

        public VolumeStore Data => this.data;

        public int Level => this.level;

        public V3i Id => this.id;

        /// <summary>
        /// Level goes into X and id into YZW; Loader.resident uses the same key layout.
        /// </summary>
        public V4i Index => new V4i(level, id);

        /// <summary>
        /// Blocks until the brick info task finishes.
        /// </summary>
        public BrickInfo Info => this.info.Result;

        public Box3d Bounds => this.tcBox;

        /// <summary>
        /// Measures the largest angle that a one-voxel step subtends at the point of this brick
        /// nearest the eye, then divides the target angle by it and clamps the result to [0,1].
        /// </summary>
        public double GetQuality(VolumeLodInfo lod)
        {
            // The finest level cannot be refined further, so it always counts as full quality.
            if (level == 0) return 1.0;
            // A brick on a level strictly larger than a brick whose maximum stays below the
            // threshold counts as fully resolved; this waits for the brick info.
            if (levelSize.AllGreater(data.BrickSize) && info.Result.max < lod.config.threshold) return 1.0;
            // Texture coordinates scaled into voxel units of the whole texture, the space the view
            // transform works in.
            var volumeBoxInPixels = new Box3d(lod.textureSizeInPixels * tcBox.Min, lod.textureSizeInPixels * tcBox.Max);
            // Column 3 of the inverse view matrix is its translation, i.e. the eye position.
            var nearestPointInTrafo = lod.viewTrafo.Backward.C3.XYZ;
            V3d nearestPoint;
            var pixelSizeInPixels = pixelSize * lod.textureSizeInPixels;
            // With the eye inside the brick, the probe point is moved two voxels away so it does
            // not fall on the eye, whose view-space position would be the origin.
            if (volumeBoxInPixels.Contains(nearestPointInTrafo))
                nearestPoint = nearestPointInTrafo + 2.0 * pixelSizeInPixels;
            else
                nearestPoint = nearestPointInTrafo.GetClosestPointOn(volumeBoxInPixels);
            // Only directions from the eye matter, so angles between these unit vectors give the
            // apparent size of one voxel step.
            var nearestPointInNdc = lod.viewTrafo.Forward.TransformPos(nearestPoint).Normalized;

            var mx = nearestPoint + pixelSizeInPixels.XOO;
            var nearestPointNdcX = lod.viewTrafo.Forward.TransformPos(mx).Normalized;
            var my = nearestPoint + pixelSizeInPixels.OYO;
            var nearestPointNdcY = lod.viewTrafo.Forward.TransformPos(my).Normalized;
            var mz = nearestPoint + pixelSizeInPixels.OOZ;
            var nearestPointNdcZ = lod.viewTrafo.Forward.TransformPos(mz).Normalized;

            var dx = Vec.AngleBetween(nearestPointInNdc, nearestPointNdcX);
            var dy = Vec.AngleBetween(nearestPointInNdc, nearestPointNdcY);
            var dz = Vec.AngleBetween(nearestPointInNdc, nearestPointNdcZ);

            // The coarsest axis decides, so a brick is only judged good enough if all three steps
            // are small enough.
            var dMax = Math.Max(Math.Max(dx, dy), dz);

            // With targetAngle 1 and a one-voxel step spanning 2 degrees, quality is 0.5; steps
            // under 1 degree give values above 1, which are clamped.
            var quality = lod.config.targetAngle / Conversion.DegreesFromRadians(dMax);

            return Math.Min(1.0, Math.Max(0, quality));
        }

        /// <summary>
        /// Uses the same three fields as Equals, so equal nodes hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return Aardvark.Base.HashCode.Combine(this.data?.GetHashCode() ?? 0, this.level, this.id.GetHashCode());
        }

        public override bool Equals(object o)
        {
            switch (o)
            {
                case VolumeStoreNode t:
                    // Parents, children and info are ignored, so two node objects for the same
                    // brick compare equal.
                    return Equals(t.Data, this.data) && t.Level == this.level && t.Id == this.id;
                default:
                    return false;
            }
        }

        [DebuggerNonUserCode]
        internal static Box3d getTcBox(VolumeStore data, int level, V3i id)
        {
            var bricks = data.GetBrickCount(level);
            if (id.AllGreaterOrEqual(0) && id.AllSmaller(bricks))
            {
                // find bounding box
                var sliceSize = data.GetSize(level); // bounded by levelSize
                var brickMin = id * data.BrickSize;
                var brickMax = V3i.Min(sliceSize - V3i.III, brickMin + data.BrickSize - V3i.III);
                var sliceBox = new Box3i(brickMin, brickMax);
                // The integer box is inclusive, so 1 is added to Max to reach the far edge of the
                // last voxel.
                return new Box3d(new V3d(sliceBox.Min) / new V3d(sliceSize), (new V3d(sliceBox.Max) + V3d.III) / new V3d(sliceSize));
            }
            else
            {
                // Ids outside the brick grid of the level get an invalid box instead of an
                // exception.
                return Box3d.Invalid;
            }
        }
    }

    [Serializable]
    [AllowNullLiteral]
    public partial class FilteredVolmeStoreNode
    {
        internal double quality;
        internal VolumeStoreNode node;
        internal FSharpList<FilteredVolmeStoreNode> children;

        /// <summary>
        /// Compares the node and then the child lists through NodeListsEqual; quality is not part
        /// of equality.
        /// </summary>
        public bool Equals(FilteredVolmeStoreNode o)
        {
            switch (o)
            {
                case null:
                    return false;
                default:
                    if (Equals(this.node, o.node))
                        return VolumeNodeHelpers.NodeListsEqual(this.children, o.children);
                    else
                        return false;
            }
        }

        public override string ToString() => $"({node.Level}:{node.Id.X},{node.Id.Y};{node.Id.Z})";

        public override bool Equals(object o)
        {
            switch (o)
            {
                case FilteredVolmeStoreNode t:
                    return this.Equals(t);
                default:
                    return false;
            }
        }
    }

    [Serializable]
    internal class LoadJob
    {
        internal TaskCompletionSource<uint> tcs;
        internal V4i index;
        internal int refCount;

        internal Task<uint> Acquire()
        {
            var refs = Interlocked.Increment(ref refCount);
            return tcs.Task;
        }

        // returns whether the reference count is zero after the operation
        internal bool Release()
        {
            var refs = Interlocked.Decrement(ref refCount);

            return refs == 0;
        }

        /// <summary>
        /// Used to free a slot after loading, whether the load finished already or finishes later.
        /// </summary>
        internal void OnFinished(FSharpFunc<uint, Unit> action)
        {
            // invoke directly if the task has already completed successfully
            var t = this.tcs.Task;
            if (t.IsCompletedSuccessfully)
                action.Invoke(t.Result);
            else
                t.ContinueWith(task => { action.Invoke(task.Result); });
        }
    }

    [Serializable]
    public partial class Loader : IDisposable
    {
        internal BrickStore store;
        internal VolumeStore data;
        internal VolumeStoreNode tree;
        internal V3d scale;
        /// <summary>
        /// Scaled by scale, so it is in the same units as the rendered tree.
        /// </summary>
        internal Box3d boundingBox; // of tree rendering scaled with scale, i.e. selection bounding box for user interaction

        /// <summary>
        /// Jobs still referenced, keyed by (level, id); Alloc and Free change counts and entries
        /// only while holding a lock on this dictionary.
        /// </summary>
        internal ConcurrentDict<V4i, LoadJob> resident;
        internal int version; // global version to notify reference visitors to update state
        internal bool disposed;

        internal LruCache<V4i, VolumeData> dataCache;
        /// <summary>
        /// Alloc adds new jobs here; Dispose marks it complete before joining thread.
        /// </summary>
        internal BlockingCollection<LoadJob> queue;
        internal Thread thread;
        internal Task<LoaderNode> root;

        public V3d Scale => scale;
        public Box3d BoundingBox => boundingBox;
        public BrickStore BrickStore => store;
        public PixImage GetZSlice(int index, int z) => data.GetZSlice(index, z);
        /// <summary>
        /// Total brick slots across all textures, e.g. 4 textures of 512 bricks give 2048.
        /// </summary>
        public int Capacity { get { var s = this.store; return s.textureCount * s.brickCountPerTexture; } }

        /// <summary>
        /// The disposed flag is set first so that Alloc throws and Free returns while teardown
        /// runs. The queue is closed before the thread is joined, then each resident job's slot is
        /// freed once its load finishes.
        /// </summary>
        public void Dispose() // Loader
        {
            // disable all public mutating members
            this.disposed = true;

            // dispose thread and data cache
            this.queue.CompleteAdding();
            this.thread.Join();
            // A capacity of zero leaves the LRU cache no room to keep entries.
            this.dataCache.Capacity = 0;

            // finish all queued jobs and free all resources
            foreach (var job in this.resident.ValuesToArray())
                job.OnFinished(FuncConvert.FromAction<uint>(idx => this.store.Free((uint)idx)));
            this.resident.Clear();
            this.queue.Dispose();
            Log.WriteLine.Invoke($"[Loader] Dispoed loader, remaining: {LoaderSync.DecrementLoaderCount()}");
        }

        public Image DummyTexture => store.dummyImage;
        public Image[] Textures => store.textures;
        public VolumeStore Data => data;
        public V3i AtlasSize => store.textureDim;

        // internal
        internal Task<uint> Alloc(int level, V3i id)
        {
            if (this.disposed) throw new ObjectDisposedException("Loader");

            // acquire existing or schedule creation and return job
            lock (this.resident)
            {
                // The factory runs only for an index not yet resident, so a brick is enqueued once
                // until its last Free.
                var job = this.resident.GetOrCreate(new V4i(level, id), _ =>
                {
                    var job = new LoadJob()
                    {
                        index = new V4i(level, id),
                        tcs = new TaskCompletionSource<uint>(),
                        refCount = 0
                    };

                    // schedule a job, load brick to brick store and notify caller with result
                    this.queue.Add(job);

                    return job;
                });

                // The count is raised under the same lock that Free takes, so a concurrent Free
                // cannot see a freshly created job at zero; every caller of Alloc must pair it with
                // exactly one Free.
                var refs = Interlocked.Increment(ref job.refCount);
                return job.tcs.Task;
            }
        }

        // internal
        internal void Free(int level, V3i id)
        {
            // disposed ?
            if (this.disposed) return;

            // normal alloc / free
            var key = new V4i(level, id);
            LoadJob job = null;
            lock (this.resident)
            if (this.resident.TryGetValue(key, out job))
            {
                if (Interlocked.Decrement(ref job.refCount) == 0)
                {
                    // The job leaves the dictionary before its slot is freed, so a later Alloc for
                    // the same brick creates and enqueues a new job.
                    var removed = this.resident.Remove(key);
                    job.OnFinished(FuncConvert.FromAction<uint>(idx =>
                    {
                        this.store.Free((uint)idx);
                    }));
                }
            }
        }

        internal int Version => this.version;

        public Task<LoaderNode> Root => root;

        void IDisposable.Dispose() => Dispose();

        [DebuggerNonUserCode]
        internal Thread startThread(string n, FSharpFunc<Unit, Unit> f)
        {
            var thread = new Thread(new ThreadStart(() =>
            {
                f.Invoke(null);
            }));
            thread.IsBackground = true;
            thread.Name = n;
            thread.Start();
            return thread;
        }
    }

    [Serializable]
    public partial class LoaderNode
    {
        internal VolumeStoreNode node;
        internal Loader loader;
        internal uint Slot;
        internal FSharpOption<Task<FSharpList<LoaderNode>>> children;

        [DebuggerNonUserCode]
        internal Task<FSharpList<LoaderNode>> getChildren()
        {
            var value = children;
            if (value != null)
                return value.Value;
            var newChildren = Microsoft.FSharp.Collections.ListModule.Map(
                FuncConvert.FromFunc<VolumeStoreNode, Task<LoaderNode>>(c => Task.FromResult(new LoaderNode(c, loader))),
                node.children.Value);

            Task<FSharpList<LoaderNode>> result;
            result = Task.WhenAll(newChildren.ToArray())
                                    .ContinueWith(_ => Microsoft.FSharp.Collections.ListModule.Map(
                                        FuncConvert.FromFunc<Task<LoaderNode>, LoaderNode>(t => t.Result),
                                        newChildren));

            // When the child list is ready, the loader is notified through UpdateAction with this
            // node's level.
            var done = result.ContinueWith(_ => loader.UpdateAction.Invoke(node.Level));

            children = FSharpOption<Task<FSharpList<LoaderNode>>>.Some(result);
            return result;
        }
    }

    [Serializable]
    public partial class LoadedNode
    {
        internal uint slot;
        internal VolumeStoreNode node;
        internal FSharpList<LoadedNode> children;
        internal BrickStore brickStore;

        public override string ToString() => $"({node.Level}:{node.Id.X},{node.Id.Y};{node.Id.Z})";

        public bool SingleBrickLevel => node.SingleBrickLevel;
        public BrickInfo Info => node.Info;
        public VolumeStoreNode Node => node;
        public int Level => node.Level;
        public V3i Id => node.Id;
        public uint Slot => slot;
        public BrickStore BrickStore => brickStore;
        public FSharpList<LoadedNode> Children => children;
        public bool IsLeaf => node.Level == 0;
        public Box3d Bounds => node.Bounds;
    }
}
