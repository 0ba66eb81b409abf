using System;
using System.Collections.Generic;
using System.Linq;
using Aardvark.Base;

namespace Aardvark.Volumes.Implementation
{
    /// <summary>
    /// One node of the tree as the shaders read it: Min/Max hold the box in volume texture
    /// coordinates (XYZ) and the brick's value range (W); ScaleAndLevel and OffsetAndTexture map a
    /// volume coordinate g to the atlas coordinate ScaleAndLevel.XYZ * g + OffsetAndTexture.XYZ in
    /// texture OffsetAndTexture.W, and ScaleAndLevel.W is the brick's level.
    /// </summary>
    [Serializable]
    public struct AtlasInfo : IEquatable<AtlasInfo>
    {
        internal V4d min;
        internal V4d max;
        internal V4d scaleAndLevel;
        internal V4d offsetAndTexture;

        public V4d Min => min;
        public V4d Max => max;
        public V4d ScaleAndLevel => scaleAndLevel;
        public V4d OffsetAndTexture => offsetAndTexture;

        public AtlasInfo(V4d min, V4d max, V4d scaleAndLevel, V4d offsetAndTexture)
        {
            this.min = min;
            this.max = max;
            this.scaleAndLevel = scaleAndLevel;
            this.offsetAndTexture = offsetAndTexture;
        }

        public bool Equals(AtlasInfo o) => min == o.min && max == o.max && scaleAndLevel == o.scaleAndLevel && offsetAndTexture == o.offsetAndTexture;
        public override bool Equals(object o) => o is AtlasInfo a && Equals(a);
        public override int GetHashCode() => HashCode.Combine(min, max, scaleAndLevel, offsetAndTexture);
    }

    /// <summary>
    /// The loaded bricks as flat arrays for the GPU: node 0 is the root, the children of node n are
    /// children[first[n]] .. children[first[n + 1] - 1] (node numbers), so first has count + 1
    /// entries and a node without children is a leaf.
    /// </summary>
    [Serializable]
    public sealed class GPUTree
    {
        internal int treeCount;
        internal AtlasInfo[] treeInfos;
        internal int[] treeFirst;
        internal int[] treeChildren;

        public int count => treeCount;
        public AtlasInfo[] infos => treeInfos;
        public int[] first => treeFirst;
        public int[] children => treeChildren;

        public GPUTree(int count, AtlasInfo[] infos, int[] first, int[] children)
        {
            this.treeCount = count;
            this.treeInfos = infos;
            this.treeFirst = first;
            this.treeChildren = children;
        }
    }

    public static partial class GPUTreeModule
    {
        /// <summary>Numbers the nodes breadth first, so the children of a node are consecutive.</summary>
        public static GPUTree ofLoadedNode(LoadedNode root)
        {
            var nodes = new List<LoadedNode> { root };
            var first = new List<int>();
            var children = new List<int>();
            for (var i = 0; i < nodes.Count; i++)
            {
                first.Add(children.Count);
                foreach (var c in nodes[i].Children)
                {
                    children.Add(nodes.Count);
                    nodes.Add(c);
                }
            }
            first.Add(children.Count);
            return new GPUTree(nodes.Count, nodes.Select(AtlasInfoOf).ToArray(), first.ToArray(), children.ToArray());
        }

        /// <summary>
        /// Level voxel x (centre at x + 0.5 = g * levelSize) of the brick lies at texel
        /// origin + border + x - brickMin of its slot, which gives scale and offset per axis.
        /// </summary>
        internal static AtlasInfo AtlasInfoOf(LoadedNode n)
        {
            var node = n.Node;
            var info = n.Info;
            var origin = n.BrickStore.GetSlotOrigin(n.Slot);
            var dim = new V3d(n.BrickStore.textureDim);
            var scale = new V3d(node.levelSize) / dim;
            var offset = (new V3d(origin.XYZ) + new V3d(node.Data.Border) - new V3d(node.Id * node.Data.BrickSize)) / dim;
            return new AtlasInfo(new V4d(node.Bounds.Min, info.min), new V4d(node.Bounds.Max, info.max), new V4d(scale, node.Level), new V4d(offset, origin.W));
        }
    }
}
