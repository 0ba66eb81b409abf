    using Aardvark.Base;
    using Aardvark.Base.Arrays;
    using Aardvark.Rendering;
    using App.Volumes;
    using FShade;
    using FShade.Imperative;
    using System;
    namespace Aardvark.Volumes.Implementation
    {
        public static partial class VolumeShaders
        {
            public static V3d sampleGlobal(V3d globalCoord)
            {
                // A negative index means no brick contains the point; the sample is then zero
                // rather than an index into TreeInfos.
                int brick = findBrickContaining(globalCoord);
                if (brick >= 0)
                {
                    // For a brick, fp.W holds the texture index and fp.XYZ together with fo.XYZ
                    // form an affine map from global to atlas coordinates: atlas = fo.XYZ * global
                    // + fp.XYZ.
                    int tex = (int)(UniformExtensions.op_Dynamic<AtlasInfo[]>(UniformExtensions.op_Dynamic<UniformScope>(UniformExtensions.uniform, "StorageBuffer"), "TreeInfos")[brick].OffsetAndTexture.W);
                    V3d totalOffset = new V3d(UniformExtensions.op_Dynamic<AtlasInfo[]>(UniformExtensions.op_Dynamic<UniformScope>(UniformExtensions.uniform, "StorageBuffer"), "TreeInfos")[brick].OffsetAndTexture.XYZ);
                    V3d totalScale = new V3d(UniformExtensions.op_Dynamic<AtlasInfo[]>(UniformExtensions.op_Dynamic<UniformScope>(UniformExtensions.uniform, "StorageBuffer"), "TreeInfos")[brick].ScaleAndLevel.XYZ);
                    return VolumeShaders.sampleData(tex, totalScale* globalCoord + totalOffset);
                }
                else
                {
                    return V3d.Zero;
                }
            }
            /// <summary>
            /// Sampling in three tiers, cheapest first: the current brick given by bMin/bMax and
            /// its atlas coordinate, then the brick hit last time, then a full lookup through
            /// sampleGlobal.
            /// </summary>
            public static V3d sampleWithLast(int lastBrick, V3d globalCoord, V3d bMin, V3d bMax, V3d atlasCoord, int texIndex)
            {
                if (VolumeShaders.boxContainsPoint(globalCoord, bMin, bMax))
                {
                    return VolumeShaders.sampleData(texIndex, atlasCoord);
                }
                V3d bmin = new V3d(UniformExtensions.op_Dynamic<AtlasInfo[]>(UniformExtensions.op_Dynamic<UniformScope>(UniformExtensions.uniform, "StorageBuffer"), "TreeInfos")[lastBrick].Min.XYZ);
                V3d bmax = new V3d(UniformExtensions.op_Dynamic<AtlasInfo[]>(UniformExtensions.op_Dynamic<UniformScope>(UniformExtensions.uniform, "StorageBuffer"), "TreeInfos")[lastBrick].Max.XYZ);
                if (VolumeShaders.boxContainsPoint(globalCoord, bmin, bmax))
                {
                    int tex = (int)(UniformExtensions.op_Dynamic<AtlasInfo[]>(UniformExtensions.op_Dynamic<UniformScope>(UniformExtensions.uniform, "StorageBuffer"), "TreeInfos")[lastBrick].OffsetAndTexture.W);
                    V3d totalOffset = new V3d(UniformExtensions.op_Dynamic<AtlasInfo[]>(UniformExtensions.op_Dynamic<UniformScope>(UniformExtensions.uniform, "StorageBuffer"), "TreeInfos")[lastBrick].OffsetAndTexture.XYZ);
                    V3d totalScale = new V3d(UniformExtensions.op_Dynamic<AtlasInfo[]>(UniformExtensions.op_Dynamic<UniformScope>(UniformExtensions.uniform, "StorageBuffer"), "TreeInfos")[lastBrick].ScaleAndLevel.XYZ);
                    return VolumeShaders.sampleData(tex, totalScale* globalCoord + totalOffset);
                }
                else
                {
                    return VolumeShaders.sampleGlobal(globalCoord);
                }
            }
            public static V3d estimateViewSpaceNormal(V3d globalCoord, int level, V3d localCoord, V3d bMin, V3d bMax, int texIndex)
            {
                // eps is one atlas texel and is used only for offsets inside the current brick's
                // atlas data; epsGlobal is the matching step in global coordinates, scaled per
                // level so coarser levels step farther.
                V3d eps = 1.0* UniformExtensions.op_Dynamic<V3d>(UniformExtensions.uniform, "InvAtlasSize");
                V3d epsGlobal = 1.0* UniformExtensions.op_Dynamic<V3d>(UniformExtensions.uniform, "InvVirtualSize")* UniformExtensions.op_Dynamic<Arr<S16<Z>, V3d>>(UniformExtensions.uniform, "LevelScaleFactor")[level];
                V3d coordRight = globalCoord + epsGlobal;
                V3d coordLeft = globalCoord - epsGlobal;
                V3d fU;
                // A neighbour sample stays in the current brick only while the offset point is
                // strictly inside bMax; otherwise it is fetched by a global brick lookup so the
                // difference does not read texels of an unrelated brick in the atlas.
                if (coordRight.X < bMax.X)
                {
                    fU = VolumeShaders.sampleData(texIndex, localCoord + new V3d(eps.X, 0.0, 0.0));
                }
                else
                {
                    fU = VolumeShaders.sampleGlobal(new V3d(coordRight.X, globalCoord.Y, globalCoord.Z));
                }
                V3d fA1;
                if (coordRight.Y < bMax.Y)
                {
                    fA1 = VolumeShaders.sampleData(texIndex, localCoord + new V3d(0.0, eps.Y, 0.0));
                }
                else
                {
                    fA1 = VolumeShaders.sampleGlobal(new V3d(globalCoord.X, coordRight.Y, globalCoord.Z));
                }
                V3d fB0;
                if (coordRight.Z < bMax.Z)
                {
                    fB0 = VolumeShaders.sampleData(texIndex, localCoord + new V3d(0.0, 0.0, eps.Z));
                }
                else
                {
                    fB0 = VolumeShaders.sampleGlobal(new V3d(globalCoord.X, globalCoord.Y, coordRight.Z));
                }
                V3d bU;
                // Same rule on the lower side: strictly above bMin stays local, anything at or
                // below the boundary goes through sampleGlobal.
                if (coordLeft.X > bMin.X)
                {
                    bU = VolumeShaders.sampleData(texIndex, localCoord - new V3d(eps.X, 0.0, 0.0));
                }
                else
                {
                    bU = VolumeShaders.sampleGlobal(new V3d(coordLeft.X, globalCoord.Y, globalCoord.Z));
                }
                V3d bA1;
                if (coordLeft.Y > bMin.Y)
                {
                    bA1 = VolumeShaders.sampleData(texIndex, localCoord - new V3d(0.0, eps.Y, 0.0));
                }
                else
                {
                    bA1 = VolumeShaders.sampleGlobal(new V3d(globalCoord.X, coordLeft.Y, globalCoord.Z));
                }
                V3d bB0;
                if (coordLeft.Z > bMin.Z)
                {
                    bB0 = VolumeShaders.sampleData(texIndex, localCoord - new V3d(0.0, 0.0, eps.Z));
                }
                else
                {
                    bB0 = VolumeShaders.sampleGlobal(new V3d(globalCoord.X, globalCoord.Y, coordLeft.Z));
                }
                V3d v0 = new V3d(bU.X, bA1.X, bB0.X);
                V3d v1 = new V3d(fU.X, fA1.X, fB0.X);
                // Central differences per axis: v1 holds the forward samples and v0 the backward
                // ones, so each component is f(x+eps) - f(x-eps) on the first data channel only;
                // the gradient is then taken into view space by ViewNormalMatrix.
                V3d n = UniformExtensions.op_Dynamic<M33d>(UniformExtensions.uniform, "ViewNormalMatrix")* (v1 - v0);
                // Near-zero gradients (flat regions) return zero instead of dividing by a tiny
                // length; the cutoff is on the squared length, so 1E-06 corresponds to a length of
                // 0.001.
                if (n.LengthSquared > 1E-06)
                {
                    return n/ Math.Sqrt(n.LengthSquared);
                }
                else
                {
                    return V3d.Zero;
                }
            }
            public static Sampler2d transfer1d
            {
                get
                {
                    return SamplerResources.TransferSampler;
                }
            }
            public static V4d classify1d(double vLast, double vCurrent)
            {
                V2d texCoord;
                // A non-negative vLast selects the transfer row 1 - vLast, pairing the previous
                // and current value; a negative vLast marks "no previous value" and uses the
                // diagonal row 1 - vCurrent.
                if (vLast >= 0.0)
                {
                    texCoord = new V2d(vCurrent, 1.0-vLast);
                }
                else
                {
                    texCoord = new V2d(vCurrent, 1.0-vCurrent);
                }
                V4d sample = VolumeShaders.transfer1d.SampleLevel(texCoord, 0.0);
                // The transfer texture holds premultiplied color, so it is divided by alpha; zero
                // alpha returns all zero to avoid dividing by zero.
                if (sample.W > 0.0)
                {
                    return new V4d((new V3d(sample.XYZ) / sample.W), sample.W);
                }
                else
                {
                    return V4d.Zero;
                }
            }
            public static Sampler2d random
            {
                get
                {
                    return SamplerResources.RandomSampler;
                }
            }

            [GLSLIntrinsic("gl_FragCoord")]
            public static V4d fragCoord()
            {
                throw new FShadeOnlyInShaderCodeException(string.Format("[FShade] {0} can only be called in shaders", "fragCoord"));
            }
            [InlineAttribute()]
            public static V4d randomV4d()
            {
                V2d texCoord;
                V4d fragCoord = VolumeShaders.fragCoord();
                // Dividing the pixel position by the texture size maps one texel per pixel.
                texCoord = fragCoord.XY / new V2d(VolumeShaders.random.Size);
                return VolumeShaders.random.SampleLevel(texCoord, 0.0);
            }

            [InlineAttribute()]
            public static V3d unproject(V2d ndc, double depth)
            {
                // Unprojecting needs the division by W because the inverse view-projection returns
                // homogeneous coordinates.
                V4d h = UniformExtensions.op_Dynamic<M44d>(UniformExtensions.op_Dynamic<UniformScope>(UniformExtensions.uniform, "PerModel"), "ModelViewProjTrafoInv")* new V4d(ndc, depth, 1.0);
                return h.XYZ/ h.W;
            }

            public static int maxSamples
            {
                get
                {
                    return 5000;
                }
            }
            [InlineAttribute()]
            public static bool shouldSkipBrick(V2d valueRange)
            {
                VolumeRenderMode m = UniformExtensions.op_Dynamic<VolumeRenderMode>(UniformExtensions.uniform, "RenderMode");
                // In iso mode a brick is skipped when its whole [min, max] range is on one side of
                // Threshold, e.g. range (0.2, 0.4) with threshold 0.5 is skipped, (0.2, 0.6) is
                // not.
                if (m == VolumeRenderMode.Iso)
                {
                    if (valueRange.X > UniformExtensions.op_Dynamic<double>(UniformExtensions.uniform, "Threshold"))
                    {
                        return true;
                    }
                    else
                    {
                        return valueRange.Y < UniformExtensions.op_Dynamic<double>(UniformExtensions.uniform, "Threshold");
                    }
                }
                else if (m == VolumeRenderMode.Dvr)
                {
                    // In DVR mode the brick's min and max are classified as if stepping from min
                    // to max; an alpha below 0.001 counts as empty. Other modes never skip.
                    V4d c = VolumeShaders.classify1d(valueRange.X, valueRange.Y);
                    return c.W < 0.001;
                }
                else
                {
                    return false;
                }
            }
            public static int iso(double v)
            {
                // Values equal to Threshold count as below (-1), so a sign change between two
                // samples marks a crossing.
                if (v > UniformExtensions.op_Dynamic<double>(UniformExtensions.uniform, "Threshold"))
                {
                    return 1;
                }
                else
                {
                    return -1;
                }
            }
            public static double getDepth(V3d modelPos)
            {
                V4d h = UniformExtensions.op_Dynamic<M44d>(UniformExtensions.op_Dynamic<UniformScope>(UniformExtensions.uniform, "PerModel"), "ModelViewProjTrafo")* new V4d(modelPos, 1.0);
                double z = (h.XYZ / h.W).Z;
                // The NDC depth is clamped to [-1, 1] so points outside the near or far plane
                // still give a valid depth.
                return Math.Min(1.0, Math.Max(-1.0, z));
            }
            public static Sampler2d solidColor
            {
                get
                {
                    return SamplerResources.SolidColorSampler;
                }
            }
            public static Sampler2d backgroundDepth
            {
                get
                {
                    return SamplerResources.SolidDepthSampler;
                }
            }
            public static Sampler2dArray solidColorArr
            {
                get
                {
                    return SamplerResources.SolidColorArraySampler;
                }
            }
            public static Sampler2dArray backgroundDepthArr
            {
                get
                {
                    return SamplerResources.SolidDepthArraySampler;
                }
            }
            [GLSLIntrinsic("gl_Layer")]
            public static int layer()
            {
                throw new FShadeOnlyInShaderCodeException(string.Format("[FShade] {0} can only be called in shaders", "idx"));
            }
        }

    }
