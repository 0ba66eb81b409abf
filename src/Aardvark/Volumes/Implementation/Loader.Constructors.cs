using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Aardvark.Base;
using Aardvark.Rendering.Vulkan;
using App.Volumes;
using FSharp.Data.Adaptive;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Aardvark.Volumes.Implementation
{
    public partial class VolumeStoreNode
    {
        /// <summary>
        /// A brick of the store; its statistics are read in the background from here on. The
        /// children are made on first demand (GetChildren), so only the refined part of the tree
        /// exists.
        /// </summary>
        internal VolumeStoreNode(VolumeStore data, ConcurrentDict<V4i, VolumeStoreNode> cache, int level, V3i id)
        {
            this.data = data;
            this.cache = cache;
            this.level = level;
            this.id = id;
            this.parents = FSharpHashSet<VolumeStoreNode>.Empty;
            this.levelSize = data.GetSize(level);
            this.tcBox = getTcBox(data, level, id);
            this.pixelSize = V3d.One / new V3d(levelSize);
            this.info = data.ReadBrickInfo(level, id);
            this.children = null;
        }

        internal static VolumeStoreNode Get(VolumeStore data, ConcurrentDict<V4i, VolumeStoreNode> cache, int level, V3i id) =>
            cache.GetOrCreate(new V4i(level, id), _ => new VolumeStoreNode(data, cache, level, id));

        /// <summary>The single brick of the coarsest level, with a new node cache.</summary>
        internal static VolumeStoreNode Root(VolumeStore data) =>
            Get(data, new ConcurrentDict<V4i, VolumeStoreNode>(), data.Levels - 1, V3i.Zero);

        /// <summary>
        /// The bricks of the next finer level under this one: per axis 2 * id and 2 * id + 1, and
        /// the last brick of an axis also takes the finer bricks left over when a level size was
        /// odd. Level 0 has none.
        /// </summary>
        internal FSharpList<VolumeStoreNode> GetChildren()
        {
            if (level == 0) return FSharpList<VolumeStoreNode>.Empty;
            lock (cache)
            {
                if (children == null)
                {
                    var count = data.GetBrickCount(level);
                    var below = data.GetBrickCount(level - 1);
                    var lo = id * 2;
                    var hi = new V3i(
                        id.X == count.X - 1 ? below.X - 1 : Math.Min(lo.X + 1, below.X - 1),
                        id.Y == count.Y - 1 ? below.Y - 1 : Math.Min(lo.Y + 1, below.Y - 1),
                        id.Z == count.Z - 1 ? below.Z - 1 : Math.Min(lo.Z + 1, below.Z - 1));
                    var list = new List<VolumeStoreNode>();
                    for (var z = lo.Z; z <= hi.Z; z++)
                        for (var y = lo.Y; y <= hi.Y; y++)
                            for (var x = lo.X; x <= hi.X; x++)
                            {
                                var c = Get(data, cache, level - 1, new V3i(x, y, z));
                                c.SetParent(this);
                                list.Add(c);
                            }
                    children = FSharpOption<FSharpList<VolumeStoreNode>>.Some(ListModule.OfSeq(list));
                }
                return children.Value;
            }
        }
    }

    public partial class FilteredVolmeStoreNode
    {
        internal FilteredVolmeStoreNode(double quality, VolumeStoreNode node, FSharpList<FilteredVolmeStoreNode> children)
        {
            this.quality = quality;
            this.node = node;
            this.children = children;
        }

        /// <summary>Equal trees have the same node and as many children, as Equals needs.</summary>
        public override int GetHashCode() => Aardvark.Base.HashCode.Combine(node.GetHashCode(), children.Length);

        /// <summary>
        /// The target tree for a view: starting from the root, the node of lowest quality is split
        /// into its children while its quality is below 1 and the tree stays within budget nodes.
        /// </summary>
        internal static FilteredVolmeStoreNode Build(VolumeStoreNode root, VolumeLodInfo lod, int budget)
        {
            Func<Tuple<double, VolumeStoreNode>, Tuple<double, VolumeStoreNode>, int> byQuality = (a, b) => a.Item1.CompareTo(b.Item1);
            var quality = new Dictionary<VolumeStoreNode, double> { [root] = root.GetQuality(lod) };
            var split = new HashSet<VolumeStoreNode>();
            var heap = new List<Tuple<double, VolumeStoreNode>>();
            heap.HeapEnqueue(byQuality, Tuple.Create(quality[root], root));
            var count = 1;
            while (heap.Count > 0)
            {
                var worst = heap.HeapDequeue(byQuality);
                // Every node left already looks fine enough.
                if (worst.Item1 >= 1.0) break;
                var children = worst.Item2.GetChildren();
                if (count + children.Length > budget) break;
                split.Add(worst.Item2);
                count += children.Length;
                foreach (var c in children)
                {
                    var q = c.GetQuality(lod);
                    quality[c] = q;
                    heap.HeapEnqueue(byQuality, Tuple.Create(q, c));
                }
            }
            return Filter(root, quality, split);
        }

        static FilteredVolmeStoreNode Filter(VolumeStoreNode n, Dictionary<VolumeStoreNode, double> quality, HashSet<VolumeStoreNode> split) =>
            new FilteredVolmeStoreNode(quality[n], n, split.Contains(n)
                ? ListModule.Map(FuncConvert.FromFunc<VolumeStoreNode, FilteredVolmeStoreNode>(c => Filter(c, quality, split)), n.children.Value)
                : FSharpList<FilteredVolmeStoreNode>.Empty);
    }

    internal static class VolumeNodeHelpers
    {
        internal static bool NodeListsEqual(FSharpList<FilteredVolmeStoreNode> a, FSharpList<FilteredVolmeStoreNode> b)
        {
            while (!a.IsEmpty && !b.IsEmpty)
            {
                if (!a.Head.Equals(b.Head)) return false;
                a = a.Tail;
                b = b.Tail;
            }
            return a.IsEmpty && b.IsEmpty;
        }
    }

    public partial class Loader
    {
        /// <summary>Bytes of the brick atlas at most, and of bricks kept in main memory.</summary>
        internal const long AtlasBytes = 256L << 20;
        internal const long CacheBytes = 64L << 20;
        internal const int MaxTextureSize = 2048;

        internal FSharpFunc<int, Unit> updateAction;

        /// <summary>
        /// Sets up the atlas for the store (room for twice its bricks, within AtlasBytes, in up to
        /// four textures as the shaders sample), starts the load thread and loads the root brick.
        /// </summary>
        public Loader(Device device, VolumeStore data)
        {
            LoaderSync.IncrementLoaderCount();
            this.data = data;
            var size = new V3d(data.Size);
            this.scale = size / Math.Max(size.X, Math.Max(size.Y, size.Z));
            this.boundingBox = new Box3d(V3d.Zero, scale);
            this.tree = VolumeStoreNode.Root(data);

            var slotSize = data.BrickSize + V3i.III * (2 * data.Border);
            var brickBytes = (long)slotSize.X * slotSize.Y * slotSize.Z * data.StoreChannels * Marshal.SizeOf(data.ValueType);
            var bricks = Enumerable.Range(0, data.Levels).Sum(l => { var c = data.GetBrickCount(l); return (long)c.X * c.Y * c.Z; });
            var maxAxis = new V3i(MaxTextureSize) / slotSize;
            var perTextureMax = (long)maxAxis.X * maxAxis.Y * maxAxis.Z;
            var samplers = VolumeShaders.atlas.Length;
            var capacity = Math.Max(1L, Math.Min(2 * bricks, Math.Min(AtlasBytes / brickBytes, samplers * perTextureMax)));
            var textureCount = (int)Math.Min(samplers, (capacity + perTextureMax - 1) / perTextureMax);
            var perTexture = (capacity + textureCount - 1) / textureCount;
            var sx = (int)Math.Min(maxAxis.X, Math.Ceiling(Math.Pow(perTexture, 1.0 / 3.0)));
            var sy = (int)Math.Min(maxAxis.Y, Math.Ceiling(Math.Sqrt((double)perTexture / sx)));
            var sz = (int)Math.Min(maxAxis.Z, (perTexture + sx * sy - 1) / (sx * sy));
            this.store = new BrickStore(device, data.TextureFormat, slotSize, textureCount, new V3i(sx, sy, sz));

            this.resident = new ConcurrentDict<V4i, LoadJob>();
            this.dataCache = new LruCache<V4i, VolumeData>(CacheBytes, new LoaderSync.BrickSizeFunc(brickBytes).Invoke,
                new LoaderSync.BrickVolumeGetter { Loader = this }.Invoke, LoaderSync.VolumeDisposer.Invoke);
            this.queue = new BlockingCollection<LoadJob>();
            this.updateAction = FuncConvert.FromAction<int>(level => Trigger());
            this.thread = startThread("Loader", FuncConvert.FromAction(LoadBricks));
            var self = new FSharpRef<Loader>(this);
            this.root = Alloc(tree.Level, tree.Id).ContinueWith(new LoaderSync.LoaderNodeFactory { Loader = this, SelfRef = self }.Invoke);
            root.ContinueWith(t => UpdateAction.Invoke(tree.Level));
        }

        /// <summary>Called with a node's level when its children have been loaded.</summary>
        internal FSharpFunc<int, Unit> UpdateAction => updateAction;

        /// <summary>Tells the threads waiting for a new loaded tree (WaitForVersionChange) that one is there.</summary>
        public void Trigger()
        {
            lock (tree) LoaderSync.PulseLoader(this, null);
        }

        /// <summary>
        /// The load thread: each queued job's brick is read (through the data cache), put into a
        /// free atlas slot, and the job completed with the slot; a failed read or a full atlas
        /// fails the job.
        /// </summary>
        internal void LoadBricks()
        {
            foreach (var job in queue.GetConsumingEnumerable())
            {
                try
                {
                    var brick = dataCache[job.index];
                    var slot = store.Alloc();
                    store.Upload(slot, brick);
                    job.tcs.SetResult(slot);
                }
                catch (Exception e)
                {
                    job.tcs.SetException(e);
                }
            }
        }
    }

    public partial class LoaderNode
    {
        internal LoaderNode(Loader loader, uint slot, VolumeStoreNode node)
        {
            this.loader = loader;
            this.Slot = slot;
            this.node = node;
            this.children = null;
        }

        /// <summary>Allocates the node's brick and waits until the load thread has put it into the atlas.</summary>
        internal LoaderNode(VolumeStoreNode node, Loader loader) : this(loader, loader.Alloc(node.Level, node.Id).Result, node)
        {
        }

        /// <summary>Drops the children: once their task is done, each releases its brick and its own children.</summary>
        internal void Collapse()
        {
            var c = children;
            if (c == null) return;
            children = null;
            c.Value.ContinueWith(LoaderSync.LoaderNodeReleaser.Invoke);
        }

        /// <summary>Releases the children and the node's own brick.</summary>
        internal void Release()
        {
            Collapse();
            loader.Free(node.Level, node.Id);
        }
    }

    public partial class LoadedNode
    {
        internal LoadedNode(LoaderNode n, FSharpList<LoadedNode> children)
        {
            this.slot = n.Slot;
            this.node = n.node;
            this.children = children;
            this.brickStore = n.loader.store;
        }
    }
}

namespace App.Volumes
{
    using Aardvark.Volumes.Implementation;

    internal static partial class LoaderSync
    {
        /// <summary>The number of loaders alive, counted in Diagnose.loaderCount.</summary>
        internal static int IncrementLoaderCount()
        {
            lock (LoaderCountRef) return ++LoaderCountRef.contents;
        }

        internal static int DecrementLoaderCount()
        {
            lock (LoaderCountRef) return --LoaderCountRef.contents;
        }

        internal sealed partial class LoaderNodeBuilder
        {
            public LoaderNodeBuilder(LoaderNode node, VolumeStoreNode parent)
            {
                this.Node = node;
                this.Parent = parent;
            }
        }
    }
}
