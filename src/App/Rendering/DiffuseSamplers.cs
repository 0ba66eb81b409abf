/*
 * Builds two FShade sampler descriptions, one for a plain 2D texture and one for a 2D texture
 * array. Both read the shader uniform named DiffuseColorTexture, use border addressing on U and V,
 * and filter linearly on minification and magnification.
 */
namespace App.Rendering
{
    internal static class DiffuseSamplers
    {
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal static readonly global::FShade.Sampler2d DiffuseSampler;
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal static readonly global::FShade.Sampler2dArray DiffuseSamplerArray;
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal static int SamplerSlot;
        /// <summary>
        /// The runtime runs this once, before the first access to any static member, so both
        /// readonly samplers are set before anything reads them.
        /// </summary>
        static DiffuseSamplers()
        {
            // The builder calls nest from the inside out: Texture binds the uniform, AddressU and
            // AddressV set border wrapping, Filter sets linear filtering, and Run produces the
            // finished sampler.
            global::App.Rendering.DiffuseSamplers.DiffuseSampler = global::FShade.SamplerBuilders.sampler2d.Run(global::FShade.SamplerBuilders.sampler2d.Filter<global::FShade.ShaderTextureHandle>(global::FShade.SamplerBuilders.sampler2d.AddressV<global::FShade.ShaderTextureHandle>(global::FShade.SamplerBuilders.sampler2d.AddressU<global::FShade.ShaderTextureHandle>(global::FShade.SamplerBuilders.sampler2d.Texture(global::FShade.TextureMustBeSpecified.TextureMustBeSpecified, global::FShade.UniformExtensions.op_Dynamic<global::FShade.ShaderTextureHandle>(global::FShade.UniformExtensions.uniform, "DiffuseColorTexture")), global::FShade.WrapMode.Border), global::FShade.WrapMode.Border), global::FShade.Filter.MinMagLinear));
            // This is the same chain for the array sampler, and it reads the same uniform name.
            global::App.Rendering.DiffuseSamplers.DiffuseSamplerArray = global::FShade.SamplerBuilders.sampler2dArray.Run(global::FShade.SamplerBuilders.sampler2dArray.Filter<global::FShade.ShaderTextureHandle>(global::FShade.SamplerBuilders.sampler2dArray.AddressV<global::FShade.ShaderTextureHandle>(global::FShade.SamplerBuilders.sampler2dArray.AddressU<global::FShade.ShaderTextureHandle>(global::FShade.SamplerBuilders.sampler2dArray.Texture(global::FShade.TextureMustBeSpecified.TextureMustBeSpecified, global::FShade.UniformExtensions.op_Dynamic<global::FShade.ShaderTextureHandle>(global::FShade.UniformExtensions.uniform, "DiffuseColorTexture")), global::FShade.WrapMode.Border), global::FShade.WrapMode.Border), global::FShade.Filter.MinMagLinear));
        }
    }
}
