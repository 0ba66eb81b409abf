/*
 * Builds, once, the lookup data and sampler descriptions shared by the volume shaders. The static
 * constructor fills VolumeShaders.LodColorTable from IntData and publishes it as Palette, fills
 * the two atlas sampler arrays index by index and publishes them as the forward and backward
 * volume samplers, then describes 2D samplers bound to the uniforms Transfer, Random, SolidColor
 * and SolidDepth. Those fields hold only after this constructor has run, and VolumeShaders
 * triggers it by writing LoadFlag.
 */
using Aardvark.Base;
using Aardvark.Volumes.Implementation;
using FShade;
using System;

namespace App.Volumes
{
    internal static class SamplerResources
    {
        internal static readonly V4d[] Palette;
        internal static readonly int[] RgbColors;
        internal static readonly V4d[] ColorSamples;
        internal static readonly Sampler3d[] ForwardVolumeSamplers;
        internal static readonly Sampler3d[] ForwardVolumeSamplerSlots;
        internal static readonly Sampler3d[] BackwardVolumeSamplers;
        internal static readonly Sampler3d[] BackwardVolumeSamplerSlots;
        internal static readonly Sampler2d TransferSampler;
        internal static readonly Sampler2d RandomSampler;
        internal static readonly Sampler2d SolidColorSampler;
        internal static readonly Sampler2d SolidDepthSampler;
        internal static readonly Sampler2dArray SolidColorArraySampler;
        internal static readonly Sampler2dArray SolidDepthArraySampler;
        /// <summary>
        /// Carries no data; VolumeShaders writes it only so that the runtime runs this class's
        /// static constructor.
        /// </summary>
        internal static int LoadFlag;

        static SamplerResources()
        {
            RgbColors = new int[]
            {
                1456634, 2117882, 3307003, 4561658, 5619195, 6808060, 7535092, 7534803, 7534509, 7468935, 7468383,
                7402808, 7664944, 8844849, 10483251, 12318517, 14285112, 16251451, 16441912, 16039473, 15899693,
                15627815, 15487523, 15416098
            };

            // Because this runs inside a static constructor, the exception reaches callers wrapped
            // in a TypeInitializationException, and SamplerResources stays unusable afterwards.
            if (VolumeShaders.IntData == null)
                throw new System.ArgumentNullException("array");

            ColorSamples = new V4d[VolumeShaders.IntData.Length];

            // Each table entry is rebuilt from the IntData entry at the same index through
            // RgbToV4d, so IntData needs at least as many entries as LodColorTable.
            for (var i = 0; i < VolumeShaders.LodColorTable.Length; i++)
            {
                VolumeShaders.LodColorTable[i] = VolumeShaders.RgbToV4d(VolumeShaders.IntData[i]);
            }

            // Arrays are references, so Palette and LodColorTable are one array and a write
            // through either shows in both.
            Palette = VolumeShaders.LodColorTable;

            ForwardVolumeSamplerSlots = new Sampler3d[4];
            // One sampler per index from CreateDataSampler(i), and ForwardVolumeSamplers then
            // aliases the same array.
            for (var i = 0; i < VolumeShaders.AtlasSamplers.Length; i++)
            {
                VolumeShaders.AtlasSamplers[i] = VolumeShaders.CreateDataSampler(i);
            }
            ForwardVolumeSamplers = VolumeShaders.AtlasSamplers;

            BackwardVolumeSamplerSlots = new Sampler3d[4];
            // The same per-index fill with CreateNearestDataSampler(i); BackwardVolumeSamplers
            // aliases AtlasSamplersAlt.
            for (var i = 0; i < VolumeShaders.AtlasSamplersAlt.Length; i++)
            {
                VolumeShaders.AtlasSamplersAlt[i] = VolumeShaders.CreateNearestDataSampler(i);
            }
            BackwardVolumeSamplers = VolumeShaders.AtlasSamplersAlt;

            // Read the builder chain inside out: bind the Transfer uniform, clamp U and V so
            // lookups outside 0 to 1 return edge texels, and filter linearly across min, mag and
            // mip levels.
            TransferSampler = SamplerBuilders.sampler2d.Run(
                SamplerBuilders.sampler2d.Filter<ShaderTextureHandle>(
                    SamplerBuilders.sampler2d.AddressV<ShaderTextureHandle>(
                        SamplerBuilders.sampler2d.AddressU<ShaderTextureHandle>(
                            SamplerBuilders.sampler2d.Texture(
                                TextureMustBeSpecified.TextureMustBeSpecified,
                                UniformExtensions.op_Dynamic<ShaderTextureHandle>(UniformExtensions.uniform, "Transfer")),
                            WrapMode.Clamp),
                        WrapMode.Clamp),
                    Filter.MinMagMipLinear));

            // Wrap mode repeats the Random texture, so coordinates past 1 fold back into it, e.g.
            // 1.25 reads like 0.25.
            RandomSampler = SamplerBuilders.sampler2d.Run(
                SamplerBuilders.sampler2d.Filter<ShaderTextureHandle>(
                    SamplerBuilders.sampler2d.AddressV<ShaderTextureHandle>(
                        SamplerBuilders.sampler2d.AddressU<ShaderTextureHandle>(
                            SamplerBuilders.sampler2d.Texture(
                                TextureMustBeSpecified.TextureMustBeSpecified,
                                UniformExtensions.op_Dynamic<ShaderTextureHandle>(UniformExtensions.uniform, "Random")),
                            WrapMode.Wrap),
                        WrapMode.Wrap),
                    Filter.MinMagMipLinear));

            // Point filtering returns a single texel with no blending between neighbours, and
            // clamping keeps lookups on the edge.
            SolidColorSampler = SamplerBuilders.sampler2d.Run(
                SamplerBuilders.sampler2d.AddressV<ShaderTextureHandle>(
                    SamplerBuilders.sampler2d.AddressU<ShaderTextureHandle>(
                        SamplerBuilders.sampler2d.Filter<ShaderTextureHandle>(
                            SamplerBuilders.sampler2d.Texture(
                                TextureMustBeSpecified.TextureMustBeSpecified,
                                UniformExtensions.op_Dynamic<ShaderTextureHandle>(UniformExtensions.uniform, "SolidColor")),
                            Filter.MinMagPoint),
                        WrapMode.Clamp),
                    WrapMode.Clamp));

            // Same point filter and clamping for the SolidDepth uniform, so each lookup yields one
            // stored depth.
            SolidDepthSampler = SamplerBuilders.sampler2d.Run(
                SamplerBuilders.sampler2d.AddressV<ShaderTextureHandle>(
                    SamplerBuilders.sampler2d.AddressU<ShaderTextureHandle>(
                        SamplerBuilders.sampler2d.Filter<ShaderTextureHandle>(
                            SamplerBuilders.sampler2d.Texture(
                                TextureMustBeSpecified.TextureMustBeSpecified,
                                UniformExtensions.op_Dynamic<ShaderTextureHandle>(UniformExtensions.uniform, "SolidDepth")),
                            Filter.MinMagPoint),
                        WrapMode.Clamp),
                    WrapMode.Clamp));

            // Array variant bound to the same SolidColor uniform name as the 2D sampler, with the
            // same point filter and clamping.
            SolidColorArraySampler = SamplerBuilders.sampler2dArray.Run(
                SamplerBuilders.sampler2dArray.AddressV<ShaderTextureHandle>(
                    SamplerBuilders.sampler2dArray.AddressU<ShaderTextureHandle>(
                        SamplerBuilders.sampler2dArray.Filter<ShaderTextureHandle>(
                            SamplerBuilders.sampler2dArray.Texture(
                                TextureMustBeSpecified.TextureMustBeSpecified,
                                UniformExtensions.op_Dynamic<ShaderTextureHandle>(UniformExtensions.uniform, "SolidColor")),
                            Filter.MinMagPoint),
                        WrapMode.Clamp),
                    WrapMode.Clamp));

            // Array variant for the SolidDepth uniform, matching SolidDepthSampler's settings.
            SolidDepthArraySampler = SamplerBuilders.sampler2dArray.Run(
                SamplerBuilders.sampler2dArray.AddressV<ShaderTextureHandle>(
                    SamplerBuilders.sampler2dArray.AddressU<ShaderTextureHandle>(
                        SamplerBuilders.sampler2dArray.Filter<ShaderTextureHandle>(
                            SamplerBuilders.sampler2dArray.Texture(
                                TextureMustBeSpecified.TextureMustBeSpecified,
                                UniformExtensions.op_Dynamic<ShaderTextureHandle>(UniformExtensions.uniform, "SolidDepth")),
                            Filter.MinMagPoint),
                        WrapMode.Clamp),
                    WrapMode.Clamp));
        }
    }
}
