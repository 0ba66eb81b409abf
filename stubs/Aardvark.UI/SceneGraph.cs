// Plain stand-in for Aardvark.UI's scene graph with events (ISg<msg>): a wrapper around a scene
// graph node (no pick events are produced), its helpers, a constant sphere and the effect builder.
using System.Linq;
using Aardvark.Base;
using Aardvark.Rendering;
using Aardvark.SceneGraph;
using FSharp.Data.Adaptive;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using SgF = Aardvark.SceneGraph.SgFSharp.Sg;

namespace Aardvark.UI
{
    /// <summary>A scene graph node of an app with messages msg; traversal goes through Child.</summary>
    public partial interface ISg<msg> : IApplicator { }

    sealed class EventlessSg<msg> : ISg<msg>
    {
        public ISg Child { get; }
        public EventlessSg(ISg child) { Child = child; }
    }

    public static partial class SceneGraphUi
    {
        public static partial class Sg
        {
            public static ISg<msg> noEvents<msg>(ISg sg) => new EventlessSg<msg>(sg);
        }

        public static partial class SgFSharpHelpers
        {
            /// <summary>Applies a plain scene-graph function to the node under the wrapper.</summary>
            public static ISg<msg> unboxed<msg>(FSharpFunc<ISg, ISg> f, ISg<msg> node) => new EventlessSg<msg>(f.Invoke(node));
        }
    }

    public static partial class SgPrimitives
    {
        public static partial class Sg
        {
            /// <summary>A sphere of the given radius and colour (an octahedron: the stand-in draws nothing).</summary>
            public static ISg<msg> constantSphere<msg>(int tessellation, C4b color, double radius)
            {
                var r = (float)radius;
                var positions = new[] { new V3f(r, 0, 0), new V3f(-r, 0, 0), new V3f(0, r, 0), new V3f(0, -r, 0), new V3f(0, 0, r), new V3f(0, 0, -r) };
                var indices = new[] { 0, 2, 4, 2, 1, 4, 1, 3, 4, 3, 0, 4, 2, 0, 5, 1, 2, 5, 3, 1, 5, 0, 3, 5 };
                var c = new C4f(color.R / 255.0, color.G / 255.0, color.B / 255.0, color.A / 255.0);
                return SceneGraphUi.Sg.noEvents<msg>(
                    SgF.vertexAttribute(DefaultSemantic.Positions, AValModule.constant(positions),
                    SgF.vertexAttribute(DefaultSemantic.Colors, AValModule.constant(positions.Select(_ => c).ToArray()),
                    SgF.index(AValModule.constant(indices), SgF.render(IndexedGeometryMode.TriangleList, new DrawCallInfo(indices.Length))))));
            }
        }
    }

    public static partial class FShadeSceneGraph
    {
        /// <summary>Sg.shader { ... } for ISg&lt;msg&gt;: the effects in order, applied as the surface of the node.</summary>
        public partial class SgEffectBuilder<msg> : EffectAPI.EffectBuilder
        {
            public FSharpFunc<ISg<msg>, ISg<msg>> Run(FSharpList<FShade.Effect> effects) =>
                FuncConvert.FromFunc<ISg<msg>, ISg<msg>>(sg => new EventlessSg<msg>(SgF.effect(effects, sg)));
        }

        public static partial class Sg
        {
            public static SgEffectBuilder<msg> shader<msg>() => new SgEffectBuilder<msg>();
        }
    }
}
