// Plain stand-in for Aardvark.Rendering's resources: textures, render tokens, adaptive resources,
// framebuffer signatures/outputs/framebuffers and clear values, kept as data.
using System;
using System.Collections.Generic;
using System.Linq;
using Aardvark.Base;
using FSharp.Data.Adaptive;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Aardvark.Rendering
{
    public partial interface ITexture
    {
        bool WantMipMaps { get; }
    }

    [Serializable]
    public sealed partial class TextureParams
    {
        public bool wantMipMaps { get; }
        public bool wantSrgb { get; }
        public bool wantCompressed { get; }
        public TextureParams(bool wantMipMaps, bool wantSrgb, bool wantCompressed) { this.wantMipMaps = wantMipMaps; this.wantSrgb = wantSrgb; this.wantCompressed = wantCompressed; }
    }

    [CompilationMapping(SourceConstructFlags.Module)]
    public static partial class TextureParamsModule
    {
        public static TextureParams empty { get; } = new TextureParams(false, false, false);
        public static TextureParams mipMapped { get; } = new TextureParams(true, false, false);
    }

    /// <summary>A 2D texture given by CPU images (level 0 first).</summary>
    public sealed partial class PixTexture2d : ITexture
    {
        public PixImageMipMap PixImageMipMap { get; }
        public TextureParams TextureParams { get; }
        public PixTexture2d(PixImageMipMap data, TextureParams textureParams) { PixImageMipMap = data; TextureParams = textureParams; }
        public bool WantMipMaps => TextureParams.wantMipMaps;
    }

    /// <summary>A texture of a runtime: its size, format, layers and levels, and the data it holds.</summary>
    public partial interface IBackendTexture : ITexture, IDisposable
    {
        IRuntime Runtime { get; }
        V3i Size { get; }
        TextureFormat Format { get; }
        TextureDimension Dimension { get; }
        int Count { get; }
        int MipMapLevels { get; }
        int Samples { get; }
    }

    public enum TextureAspect { Color, Depth, Stencil, DepthStencil }

    public sealed partial class RenderToken
    {
        public static RenderToken Empty { get; } = new RenderToken();
    }

    public partial interface IAdaptiveResource : IAdaptiveValue
    {
        void Acquire();
        void Release();
    }

    public partial interface IAdaptiveResource<T> : IAdaptiveResource, IAdaptiveValue<T>
    {
        T GetValue(AdaptiveToken token, RenderToken renderToken);
    }

    /// <summary>
    /// A resource created on the first Acquire and destroyed on the last Release. Each evaluation
    /// computes the value anew: the stand-in keeps no dependency graph of its inputs.
    /// </summary>
    public abstract partial class AdaptiveResource<T> : AdaptiveObject, IAdaptiveResource<T>
    {
        public Type ContentType => typeof(T);
        int refCount;
        public bool IsCreated => refCount > 0;

        public abstract void Create();
        public abstract void Destroy();
        public abstract T Compute(AdaptiveToken token, RenderToken renderToken);

        public void Acquire() { lock (this) { if (refCount++ == 0) Create(); } }
        public void Release() { lock (this) { if (refCount > 0 && --refCount == 0) Destroy(); } }

        public T GetValue(AdaptiveToken token, RenderToken renderToken) { lock (this) return Compute(token, renderToken); }
        public T GetValue(AdaptiveToken token) => GetValue(token, RenderToken.Empty);
        public object GetValueUntyped(AdaptiveToken token) => GetValue(token);
    }

    /// <summary>A resource computed by a function from the token; creating/destroying do nothing.</summary>
    public sealed partial class FunctionResource<T> : AdaptiveResource<T>
    {
        readonly Func<AdaptiveToken, RenderToken, T> compute;
        readonly Action destroy;
        public FunctionResource(Func<AdaptiveToken, RenderToken, T> compute, Action destroy = null) { this.compute = compute; this.destroy = destroy; }
        public override void Create() { }
        public override void Destroy() => destroy?.Invoke();
        public override T Compute(AdaptiveToken token, RenderToken renderToken) => compute(token, renderToken);
    }

    /// <summary>The attachments a framebuffer offers: colour semantics with formats, an optional depth/stencil format, samples and layers.</summary>
    public partial interface IFramebufferSignature : IDisposable
    {
        IRuntime Runtime { get; }
        IReadOnlyDictionary<int, Tuple<Symbol, TextureFormat>> ColorAttachments { get; }
        FSharpOption<TextureFormat> DepthStencilAttachment { get; }
        int Samples { get; }
        int LayerCount { get; }
        IReadOnlyCollection<string> PerLayerUniforms { get; }
    }

    public sealed partial class FramebufferSignature : IFramebufferSignature
    {
        public IRuntime Runtime { get; }
        public IReadOnlyDictionary<int, Tuple<Symbol, TextureFormat>> ColorAttachments { get; }
        public FSharpOption<TextureFormat> DepthStencilAttachment { get; }
        public int Samples { get; }
        public int LayerCount { get; }
        public IReadOnlyCollection<string> PerLayerUniforms { get; }

        public FramebufferSignature(IRuntime runtime, IEnumerable<Tuple<Symbol, TextureFormat>> colors, FSharpOption<TextureFormat> depthStencil, int samples, int layers, IEnumerable<string> perLayerUniforms)
        {
            Runtime = runtime;
            ColorAttachments = colors.Select((c, i) => new KeyValuePair<int, Tuple<Symbol, TextureFormat>>(i, c)).ToDictionary(kv => kv.Key, kv => kv.Value);
            DepthStencilAttachment = depthStencil; Samples = samples; LayerCount = layers;
            PerLayerUniforms = (perLayerUniforms ?? Enumerable.Empty<string>()).ToList();
        }

        /// <summary>
        /// Disposing releases nothing in this stub; a signature from a library runtime holds
        /// backend objects that disposing frees.
        /// </summary>
        public void Dispose() { }
    }

    public partial interface IFramebufferOutput
    {
        V2i Size { get; }
        TextureFormat Format { get; }
    }

    /// <summary>A level (and slice, or all slices) of a texture used as a framebuffer attachment.</summary>
    public sealed partial class TextureOutputView : IFramebufferOutput
    {
        public IBackendTexture Texture { get; }
        public TextureAspect Aspect { get; }
        public int Level { get; }
        /// <summary>The slice, or -1 for all slices.</summary>
        public int Slice { get; }
        public TextureOutputView(IBackendTexture texture, TextureAspect aspect, int level, int slice) { Texture = texture; Aspect = aspect; Level = level; Slice = slice; }
        public V2i Size => new V2i(Math.Max(1, Texture.Size.X >> Level), Math.Max(1, Texture.Size.Y >> Level));
        public TextureFormat Format => Texture.Format;
    }

    public static partial class FramebufferOutputs
    {
        public static IFramebufferOutput GetOutputView(this IBackendTexture texture, TextureAspect aspect, int level, FSharpOption<int> slice, FSharpOption<int> count) =>
            new TextureOutputView(texture, aspect, level, slice == null ? -1 : slice.Value);
    }

    public partial interface IFramebuffer : IDisposable
    {
        IFramebufferSignature Signature { get; }
        V2i Size { get; }
        IReadOnlyDictionary<Symbol, IFramebufferOutput> Attachments { get; }
    }

    public sealed partial class Framebuffer : IFramebuffer
    {
        public IFramebufferSignature Signature { get; }
        public IReadOnlyDictionary<Symbol, IFramebufferOutput> Attachments { get; }
        public Framebuffer(IFramebufferSignature signature, IEnumerable<KeyValuePair<Symbol, IFramebufferOutput>> attachments)
        {
            Signature = signature;
            Attachments = attachments.ToDictionary(kv => kv.Key, kv => kv.Value);
        }
        public V2i Size => Attachments.Count == 0 ? V2i.Zero : Attachments.Values.First().Size;
        /// <summary>
        /// Disposing frees nothing here and leaves the attachments alone; a framebuffer from a
        /// library runtime frees its backend framebuffer object when disposed.
        /// </summary>
        public void Dispose() { }
    }

    [Serializable]
    public sealed partial class ClearColor
    {
        public V4f Float { get; }
        public V4i Integer { get; }
        public ClearColor(V4f f, V4i i) { Float = f; Integer = i; }
    }

    [Serializable]
    public sealed partial class ClearColors
    {
        public FSharpOption<ClearColor> Default { get; }
        public FSharpMap<Symbol, ClearColor> Attachments { get; }
        public ClearColors(FSharpOption<ClearColor> defaultColor, FSharpMap<Symbol, ClearColor> attachments) { Default = defaultColor; Attachments = attachments; }
    }

    [Serializable]
    public partial struct ClearDepth
    {
        public float Value;
        public ClearDepth(float value) { Value = value; }
    }

    [Serializable]
    public partial struct ClearStencil
    {
        public uint Value;
        public ClearStencil(uint value) { Value = value; }
    }

    [Serializable]
    public sealed partial class ClearValues
    {
        public ClearColors Colors { get; }
        public FSharpOption<ClearDepth> Depth { get; }
        public FSharpOption<ClearStencil> Stencil { get; }
        public ClearValues(ClearColors colors, FSharpOption<ClearDepth> depth, FSharpOption<ClearStencil> stencil) { Colors = colors; Depth = depth; Stencil = stencil; }

        /// <summary>The colour an attachment is cleared to, if any.</summary>
        public FSharpOption<ClearColor> ColorOf(Symbol semantic)
        {
            var c = Colors.Attachments.TryFind(semantic);
            return c ?? Colors.Default;
        }
    }

    [CompilationMapping(SourceConstructFlags.Module)]
    public static partial class ClearValuesModule
    {
        public static ClearValues empty { get; } = new ClearValues(new ClearColors(null, MapModule.Empty<Symbol, ClearColor>()), null, null);
    }
}

namespace Aardvark.Base
{
    public partial struct V4f { public V4f(C4f c) { X = c.R; Y = c.G; Z = c.B; W = c.A; } }
    public partial struct V4d { public V4d(C4f c) { X = c.R; Y = c.G; Z = c.B; W = c.A; } }
    public partial struct C4f { public V4d ToV4d() => new V4d(R, G, B, A); }
}
