/*
 * Declares the records that VolumeShaders passes between its shader stages. Vertex carries the
 * clip position and, under named semantics, the view and model positions plus the camera position
 * and direction in model space; Fragment carries the output colour and a DepthLayers value. Both
 * compare field by field and hash through CombineHash, which folds the fields in reverse
 * declaration order. The static constructor writes SamplerResources.LoadFlag, so SamplerResources
 * is initialized when VolumeShaders is.
 */
using Aardvark.Base;
using App.Volumes;
using FShade;
using FShade.Imperative;
using Microsoft.FSharp.Core;
using System;
using System.Collections;

namespace Aardvark.Volumes.Implementation
{
    public static partial class VolumeShaders
    {
        /// <summary>
        /// Touching a static field of SamplerResources makes the runtime run its static constructor
        /// first, so its samplers and palette are built as part of initializing this class.
        /// </summary>
        static VolumeShaders()
        {
            SamplerResources.LoadFlag = 0;
            _ = SamplerResources.LoadFlag;
        }

        /// <summary>
        /// Computes constant + value + (hash &lt;&lt; 6) + (hash &gt;&gt; 2) in unchecked int
        /// arithmetic, so overflow wraps; starting from hash 0, the first step gives the constant
        /// plus that field's hash, and each later field is mixed into the running value.
        /// </summary>
        static int CombineHash(int hash, int value) => -1640531527 + (value + ((hash << 6) + (hash >> 2)));

        [Serializable]
        sealed public class Vertex : IEquatable<Vertex>, IStructuralEquatable
        {
            internal V4d position;
            internal V4d viewPosition;
            internal V4d modelPosition;
            internal V3d modelCamPosition;
            internal V3d modelCamDirection;

            /// <summary>
            /// The Position intrinsic marks the clip-space output, while the Semantic names are the
            /// keys under which the values reach later stages.
            /// </summary>
            [InstrinsicAttributes.Position] public V4d Position => position;
            [Semantic("ViewPos")] public V4d viewPos => viewPosition;
            [Semantic("ModelPos")] public V4d modelPos => modelPosition;
            [Semantic("ModelCamPos")] public V3d modelCamPos => modelCamPosition;
            [Semantic("ModelCamDir")] public V3d modelCamDir => modelCamDirection;

            public Vertex(V4d pos, V4d viewPos, V4d modelPos, V3d modelCamPos, V3d modelCamDir)
            {
                this.position = pos;
                this.viewPosition = viewPos;
                this.modelPosition = modelPos;
                this.modelCamPosition = modelCamPos;
                this.modelCamDirection = modelCamDir;
            }

            /// <summary>
            /// The comparer is ignored, so every comparer yields the same hash; fields are folded
            /// last to first.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp)
            {
                var hash = 0;
                hash = CombineHash(hash, modelCamDirection.GetHashCode());
                hash = CombineHash(hash, modelCamPosition.GetHashCode());
                hash = CombineHash(hash, modelPosition.GetHashCode());
                hash = CombineHash(hash, viewPosition.GetHashCode());
                hash = CombineHash(hash, position.GetHashCode());
                return hash;
            }

            public override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);

            /// <summary>
            /// Ignores the comparer as well and falls back to field-wise Equals.
            /// </summary>
            public bool Equals(object obj, IEqualityComparer comp) =>
                obj is Vertex other && Equals(other);

            /// <summary>
            /// False for null; otherwise all five fields must match by their own Equals.
            /// </summary>
            public bool Equals(Vertex obj) =>
                obj != null
                && position.Equals(obj.position)
                && viewPosition.Equals(obj.viewPosition)
                && modelPosition.Equals(obj.modelPosition)
                && modelCamPosition.Equals(obj.modelCamPosition)
                && modelCamDirection.Equals(obj.modelCamDirection);

            public override bool Equals(object obj) => obj is Vertex other && Equals(other);
        }

        [Serializable]
        sealed public class Fragment : IEquatable<Fragment>, IStructuralEquatable
        {
            /// <summary>
            /// Backing fields for the colour and DepthLayers outputs exposed below.
            /// </summary>
            internal V4d color2;
            internal V4d depthLayers2;

            [InstrinsicAttributes.Color] public V4d color => color2;
            [Semantic("DepthLayers")] public V4d depthLayers => depthLayers2;

            public Fragment(V4d color, V4d depthLayers)
            {
                this.color2 = color;
                this.depthLayers2 = depthLayers;
            }

            /// <summary>
            /// Folds DepthLayers before colour, the reverse of declaration order, as Vertex does.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp)
            {
                var hash = 0;
                hash = CombineHash(hash, depthLayers2.GetHashCode());
                hash = CombineHash(hash, color2.GetHashCode());
                return hash;
            }

            public override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);

            public bool Equals(object obj, IEqualityComparer comp) =>
                obj is Fragment other && Equals(other);

            /// <summary>
            /// False for null; both colour and DepthLayers must match.
            /// </summary>
            public bool Equals(Fragment obj) =>
                obj != null
                && color2.Equals(obj.color2)
                && depthLayers2.Equals(obj.depthLayers2);

            public override bool Equals(object obj) => obj is Fragment other && Equals(other);
        }

    }
}
