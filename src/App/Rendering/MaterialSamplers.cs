/*
 * Builds three FShade 2D samplers when the type is first used, one each for the diffuse, specular
 * and normal-map textures. All three share the same settings. Each one is bound by name to a
 * shader uniform, so textures must be supplied under exactly those names.
 */
using FShade;

namespace App.Rendering {
    internal static class MaterialSamplers {
        internal static readonly Sampler2d DiffuseSampler;
        internal static readonly Sampler2d SpecularSampler;
        internal static readonly Sampler2d NormalSampler;
        internal static int SamplerIndex;
        static MaterialSamplers() {
            DiffuseSampler = CreateSampler("DiffuseColorTexture");
            SpecularSampler = CreateSampler("SpecularColorTexture");
            NormalSampler = CreateSampler("NormalMapTexture");
        }

        /// <summary>
        /// Chains the FShade sampler builder by hand. It attaches the named uniform texture, sets
        /// anisotropic filtering, then sets wrap addressing on U and V, and Run turns the result
        /// into the sampler. Each step takes the result of the step before it.
        /// </summary>
        private static Sampler2d CreateSampler(string textureName) {
            var builder = SamplerBuilders.sampler2d;
            var texture = UniformExtensions.op_Dynamic<ShaderTextureHandle>(UniformExtensions.uniform, textureName);
            var withTexture = builder.Texture(TextureMustBeSpecified.TextureMustBeSpecified, texture);
            var filtered = builder.Filter<ShaderTextureHandle>(withTexture, FShade.Filter.Anisotropic);
            var addressedU = builder.AddressU<ShaderTextureHandle>(filtered, WrapMode.Wrap);
            var addressedV = builder.AddressV<ShaderTextureHandle>(addressedU, WrapMode.Wrap);
            return builder.Run(addressedV);
        }
    }
}
