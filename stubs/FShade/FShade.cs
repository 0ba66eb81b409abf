// Plain stand-in for FShade: effects kept as data (the shader functions and their vertex types, never
// translated or run on a GPU), samplers as descriptions, uniform access and shader attributes.
using System;
using System.Collections.Generic;
using System.Linq;
using Aardvark.Base;
using FShade.Imperative;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace FShade
{
    /// <summary>An effect: the shader functions that make it up, in order, as data.</summary>
    public sealed partial class Effect
    {
        static int nextId;
        public string Id { get; }
        /// <summary>The shader functions (FSharpFunc from an input vertex type to a quoted output), in order.</summary>
        public IReadOnlyList<object> Shaders { get; }
        public IReadOnlyList<Type> InputTypes { get; }
        public IReadOnlyList<Type> OutputTypes { get; }

        internal Effect(IReadOnlyList<object> shaders, IReadOnlyList<Type> inputs, IReadOnlyList<Type> outputs)
        {
            Id = "Effect" + System.Threading.Interlocked.Increment(ref nextId);
            // The shader functions are stored as given. Unlike FShade, no quotation is taken from
            // them or checked here, so a function that FShade would reject still makes an effect.
            Shaders = shaders; InputTypes = inputs; OutputTypes = outputs;
        }
    }

    [CompilationMapping(SourceConstructFlags.Module)]
    public static partial class EffectModule
    {
        /// <summary>The effect of one shader function; the function is kept, not invoked.</summary>
        public static Effect ofFunction<TIn, TOut>(FSharpFunc<TIn, Microsoft.FSharp.Quotations.FSharpExpr<TOut>> shader) =>
            new Effect(new object[] { shader }, new[] { typeof(TIn) }, new[] { typeof(TOut) });

        /// <summary>The effects one after the other, as one effect.</summary>
        public static Effect compose(IEnumerable<Effect> effects)
        {
            var list = effects.ToList();
            // The shaders and vertex types are only concatenated in order, so composing composed
            // effects flattens them. FShade's compose instead links the shaders of each stage into
            // one, so here no inputs are matched against outputs and mismatched stages raise no
            // error.
            return new Effect(list.SelectMany(e => e.Shaders).ToList(), list.SelectMany(e => e.InputTypes).ToList(), list.SelectMany(e => e.OutputTypes).ToList());
        }
    }

    public enum WrapMode { Wrap, Mirror, Clamp, Border, MirrorOnce }

    public enum Filter { Anisotropic, MinMagPoint, MinMagLinear, MinMagMipPoint, MinMagMipLinear, MinLinearMagMipPoint, MinMagPointMipLinear }

    public enum TextureMustBeSpecified { TextureMustBeSpecified }

    /// <summary>A texture bound by uniform name.</summary>
    public sealed partial class ShaderTextureHandle
    {
        public string Semantic { get; }
        public ShaderTextureHandle(string semantic) { Semantic = semantic; }
    }

    /// <summary>Uniform lookup of shader code: a scope path such as "PerModel" or "StorageBuffer".</summary>
    public sealed partial class UniformScope
    {
        public UniformScope Parent { get; }
        public string Name { get; }
        public UniformScope(UniformScope parent, string name) { Parent = parent; Name = name; }
    }

    public static partial class UniformExtensions
    {
        public static UniformScope uniform { get; } = new UniformScope(null, "Global");

        /// <summary>uniform?Name: a child scope or a texture handle on the CPU; any other value exists only in shaders.</summary>
        public static T op_Dynamic<T>(UniformScope scope, string name)
        {
            if (typeof(T) == typeof(UniformScope)) return (T)(object)new UniformScope(scope, name);
            if (typeof(T) == typeof(ShaderTextureHandle)) return (T)(object)new ShaderTextureHandle(name);
            throw new FShadeOnlyInShaderCodeException("[FShade] uniform " + name + " can only be read in shaders");
        }
    }

    /// <summary>A sampler description: the texture's uniform name, filter and address modes.</summary>
    public abstract partial class Sampler
    {
        public string TextureName { get; }
        public Filter Filter { get; }
        public WrapMode AddressU { get; }
        public WrapMode AddressV { get; }
        public WrapMode AddressW { get; }

        protected Sampler(SamplerState<ShaderTextureHandle> s)
        {
            TextureName = s.Texture?.Semantic; Filter = s.Filter; AddressU = s.AddressU; AddressV = s.AddressV; AddressW = s.AddressW;
        }

        protected static Exception OnlyInShaders(string what) => new FShadeOnlyInShaderCodeException("[FShade] " + what + " can only be called in shaders");
    }

    public sealed partial class Sampler2d : Sampler
    {
        public Sampler2d(SamplerState<ShaderTextureHandle> s) : base(s) { }
        public V2i Size => throw OnlyInShaders("Size");
        public V4d Sample(V2d coord) => throw OnlyInShaders("Sample");
        public V4d SampleLevel(V2d coord, double level) => throw OnlyInShaders("SampleLevel");
    }

    public sealed partial class Sampler2dArray : Sampler
    {
        public Sampler2dArray(SamplerState<ShaderTextureHandle> s) : base(s) { }
        public V2i Size => throw OnlyInShaders("Size");
        public V4d Sample(V2d coord, int slice) => throw OnlyInShaders("Sample");
        public V4d SampleLevel(V2d coord, int slice, double level) => throw OnlyInShaders("SampleLevel");
    }

    public sealed partial class Sampler3d : Sampler
    {
        public Sampler3d(SamplerState<ShaderTextureHandle> s) : base(s) { }
        public V3i Size => throw OnlyInShaders("Size");
        public V4d Sample(V3d coord) => throw OnlyInShaders("Sample");
        public V4d SampleLevel(V3d coord, double level) => throw OnlyInShaders("SampleLevel");
    }

    /// <summary>The state a sampler builder accumulates.</summary>
    public sealed partial class SamplerState<TTexture>
    {
        public TTexture Texture;
        public Filter Filter = Filter.MinMagMipLinear;
        public WrapMode AddressU = WrapMode.Wrap, AddressV = WrapMode.Wrap, AddressW = WrapMode.Wrap;
        internal SamplerState<TTexture> With(Action<SamplerState<TTexture>> f)
        {
            var c = (SamplerState<TTexture>)MemberwiseClone();
            f(c);
            return c;
        }
    }

    public abstract partial class SamplerBuilder<TSampler>
    {
        public SamplerState<ShaderTextureHandle> Texture(TextureMustBeSpecified state, ShaderTextureHandle texture) =>
            new SamplerState<ShaderTextureHandle> { Texture = texture };
        public SamplerState<T> Filter<T>(SamplerState<T> s, Filter f) => s.With(c => c.Filter = f);
        public SamplerState<T> AddressU<T>(SamplerState<T> s, WrapMode m) => s.With(c => c.AddressU = m);
        public SamplerState<T> AddressV<T>(SamplerState<T> s, WrapMode m) => s.With(c => c.AddressV = m);
        public SamplerState<T> AddressW<T>(SamplerState<T> s, WrapMode m) => s.With(c => c.AddressW = m);
        public abstract TSampler Run(SamplerState<ShaderTextureHandle> s);
    }

    public sealed partial class Sampler2dBuilder : SamplerBuilder<Sampler2d> { public override Sampler2d Run(SamplerState<ShaderTextureHandle> s) => new Sampler2d(s); }
    public sealed partial class Sampler2dArrayBuilder : SamplerBuilder<Sampler2dArray> { public override Sampler2dArray Run(SamplerState<ShaderTextureHandle> s) => new Sampler2dArray(s); }
    public sealed partial class Sampler3dBuilder : SamplerBuilder<Sampler3d> { public override Sampler3d Run(SamplerState<ShaderTextureHandle> s) => new Sampler3d(s); }

    [CompilationMapping(SourceConstructFlags.Module)]
    public static partial class SamplerBuilders
    {
        public static Sampler2dBuilder sampler2d { get; } = new Sampler2dBuilder();
        public static Sampler2dArrayBuilder sampler2dArray { get; } = new Sampler2dArrayBuilder();
        public static Sampler3dBuilder sampler3d { get; } = new Sampler3dBuilder();
    }

    [CompilationMapping(SourceConstructFlags.Module)]
    public static partial class ShaderBuilders
    {
        /// <summary>The shader computation builders named in quoted shader code.</summary>
        public abstract partial class BaseBuilder { }
        public sealed partial class VertexBuilder : BaseBuilder { }
        public sealed partial class FragmentBuilder : BaseBuilder { }

        public static VertexBuilder vertex { get; } = new VertexBuilder();
        public static FragmentBuilder fragment { get; } = new FragmentBuilder();
    }

    [CompilationMapping(SourceConstructFlags.Module)]
    public static partial class Primitives
    {
        [GLSLIntrinsic("discard")]
        public static void discard() => throw new FShadeOnlyInShaderCodeException("[FShade] discard can only be called in shaders");
    }

    /// <summary>Marks a member of a vertex type with its semantic name.</summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public partial class SemanticAttribute : Attribute
    {
        public string Semantic { get; }
        public SemanticAttribute(string semantic) { Semantic = semantic; }
    }

    public static partial class InstrinsicAttributes
    {
        public sealed partial class PositionAttribute : SemanticAttribute { public PositionAttribute() : base("Positions") { } }
        public sealed partial class ColorAttribute : SemanticAttribute { public ColorAttribute() : base("Colors") { } }
        public sealed partial class FragCoordAttribute : SemanticAttribute { public FragCoordAttribute() : base("FragCoord") { } }
        public sealed partial class PointSizeAttribute : SemanticAttribute { public PointSizeAttribute() : base("PointSize") { } }
        public sealed partial class PointCoordAttribute : SemanticAttribute { public PointCoordAttribute() : base("PointCoord") { } }
    }

    /// <summary>Maps a CPU placeholder to a GLSL built-in.</summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property)]
    public sealed partial class GLSLIntrinsicAttribute : Attribute
    {
        public string Format { get; }
        public GLSLIntrinsicAttribute(string format) { Format = format; }
    }
}

namespace FShade.Imperative
{
    public partial class FShadeOnlyInShaderCodeException : Exception
    {
        public FShadeOnlyInShaderCodeException(string message) : base(message) { }
    }

    /// <summary>Marks a shader helper that is inlined into its callers.</summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property)]
    public sealed partial class InlineAttribute : Attribute { }
}
