// Plain stand-in for Aardvark.Rendering's default semantics, default shaders and the effect builder:
// effects are kept as data, the shader functions are never run.
using System;
using Aardvark.Base;
using FShade;
using FShade.Imperative;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Quotations;

namespace Aardvark.Rendering
{
    public static partial class DefaultSemantic
    {
        public static readonly Symbol Positions = Symbol.Create("Positions");
        public static readonly Symbol Normals = Symbol.Create("Normals");
        public static readonly Symbol Colors = Symbol.Create("Colors");
        public static readonly Symbol DiffuseColorCoordinates = Symbol.Create("DiffuseColorCoordinates");
        public static readonly Symbol DiffuseColorTexture = Symbol.Create("DiffuseColorTexture");
        public static readonly Symbol DepthStencil = Symbol.Create("DepthStencil");
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed partial class TexCoordAttribute : SemanticAttribute { public TexCoordAttribute() : base("DiffuseColorCoordinates") { } }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed partial class NormalAttribute : SemanticAttribute { public NormalAttribute() : base("Normals") { } }

    [CompilationMapping(SourceConstructFlags.Module)]
    public static partial class Effects
    {
        /// <summary>The default vertex: position, normal, colour and texture coordinate.</summary>
        [Serializable]
        public sealed partial class Vertex
        {
            [InstrinsicAttributes.Position] public V4d pos { get; }
            [Normal] public V3d n { get; }
            [InstrinsicAttributes.Color] public V4d c { get; }
            [TexCoord] public V2d tc { get; }
            public Vertex(V4d pos, V3d n, V4d c, V2d tc) { this.pos = pos; this.n = n; this.c = c; this.tc = tc; }
        }
    }

    [CompilationMapping(SourceConstructFlags.Module)]
    public static partial class DefaultSurfaces
    {
        /// <summary>
        /// Calling trafo or simpleLighting throws in this stub, unlike FShade shader functions,
        /// which return their shader as a quoted expression.
        /// </summary>
        static FSharpFunc<Effects.Vertex, FSharpExpr<T>> NotRun<T>(string name) => FuncConvert.FromFunc<Effects.Vertex, FSharpExpr<T>>(v =>
            throw new FShadeOnlyInShaderCodeException("[FShade] " + name + " is shader code; the stand-in renderer does not run it"));

        /// <summary>Transforms the vertex by ModelViewProjTrafo (shader code).</summary>
        public static FSharpFunc<Effects.Vertex, FSharpExpr<Effects.Vertex>> trafo { get; } = NotRun<Effects.Vertex>("trafo");

        /// <summary>Diffuse lighting from the camera direction (shader code).</summary>
        public static FSharpFunc<Effects.Vertex, FSharpExpr<V4d>> simpleLighting { get; } = NotRun<V4d>("simpleLighting");
    }

    [CompilationMapping(SourceConstructFlags.Module)]
    public static partial class EffectAPI
    {
        /// <summary>Collects shader functions into a list of effects, in order; the functions are kept, not run.</summary>
        public partial class EffectBuilder
        {
            public FSharpList<Effect> Bind<TIn, TOut>(FSharpFunc<TIn, FSharpExpr<TOut>> shader, FSharpFunc<Unit, FSharpList<Effect>> rest) =>
                FSharpList<Effect>.Cons(EffectModule.ofFunction(shader), rest.Invoke(null));

            public FSharpList<Effect> Return(Unit unit) => FSharpList<Effect>.Empty;
            public FSharpList<Effect> Zero() => FSharpList<Effect>.Empty;
            public FSharpList<Effect> Delay(FSharpFunc<Unit, FSharpList<Effect>> f) => f.Invoke(null);
        }
    }
}
