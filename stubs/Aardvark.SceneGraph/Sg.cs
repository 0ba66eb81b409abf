// Plain stand-in for Aardvark.SceneGraph (and Aardvark.Base.Ag): scene-graph nodes as data, the Sg
// module that builds them, scopes carrying the inherited attributes (trafos, uniforms, states, surface),
// and the render-object semantics, with [Rule] classes for nodes defined elsewhere.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Aardvark.Base;
using Aardvark.Base.Ag;
using Aardvark.Rendering;
using Aardvark.SceneGraph.Semantics;
using FSharp.Data.Adaptive;
using FShade;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Aardvark.Base.Ag
{
    /// <summary>Marks a class whose public methods RenderObjects(TNode node, Scope scope) give the render objects of TNode.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed partial class RuleAttribute : Attribute { }

    /// <summary>A node's place in the traversal: the attributes inherited from the nodes above it.</summary>
    public sealed partial class Scope
    {
        readonly string attribute;
        readonly object value;
        public Scope Parent { get; }
        public object Node { get; }

        Scope(Scope parent, object node, string attribute, object value) { Parent = parent; Node = node; this.attribute = attribute; this.value = value; }

        public static Scope Root { get; } = new Scope(null, null, null, null);

        public Scope GetChildScope(object node) => new Scope(this, node, null, null);

        /// <summary>A child scope in which the attribute has the value.</summary>
        public Scope With(object node, string name, object v) => new Scope(this, node, name, v);

        /// <summary>The innermost value of the attribute, if set.</summary>
        public bool TryGet(string name, out object result)
        {
            for (var s = this; s != null; s = s.Parent)
                if (s.attribute == name) { result = s.value; return true; }
            result = null;
            return false;
        }

        public T Get<T>(string name, T defaultValue) => TryGet(name, out var v) ? (T)v : defaultValue;

        /// <summary>All values of the attribute from the innermost outwards.</summary>
        public IEnumerable<T> All<T>(string name)
        {
            for (var s = this; s != null; s = s.Parent)
                if (s.attribute == name) yield return (T)s.value;
        }
    }
}

namespace Aardvark.SceneGraph
{
    public partial interface ISg { }

    /// <summary>A node with one child (nodes of other parts may implement it to be traversed through).</summary>
    public partial interface IApplicator : ISg
    {
        ISg Child { get; }
    }

    public static partial class Sg
    {
        /// <summary>Sets an inherited attribute for its child.</summary>
        public sealed partial class AttributeApplicator : IApplicator
        {
            public string Attribute { get; }
            public object Value { get; }
            public ISg Child { get; }
            public AttributeApplicator(string attribute, object value, ISg child) { Attribute = attribute; Value = value; Child = child; }
        }

        public sealed partial class Group : ISg
        {
            public IReadOnlyList<ISg> Children { get; }
            public Group(IEnumerable<ISg> children) { Children = children.ToList(); }
        }

        /// <summary>A node whose subgraph is an adaptive value.</summary>
        public sealed partial class DynamicNode : ISg
        {
            public IAdaptiveValue<ISg> Child { get; }
            public DynamicNode(IAdaptiveValue<ISg> child) { Child = child; }
        }

        /// <summary>A draw call with the geometry given by the inherited vertex attributes and indices.</summary>
        public sealed partial class RenderNode : ISg
        {
            public IndexedGeometryMode Mode { get; }
            public DrawCallInfo Call { get; }
            public RenderNode(IndexedGeometryMode mode, DrawCallInfo call) { Mode = mode; Call = call; }
        }
    }

    /// <summary>Names of the inherited attributes.</summary>
    public static partial class SgAttributes
    {
        public const string ModelTrafo = "ModelTrafo", ViewTrafo = "ViewTrafo", ProjTrafo = "ProjTrafo", Uniforms = "Uniforms",
            VertexAttributes = "VertexAttributes", Indices = "Indices", Surface = "Surface", Pass = "RenderPass", BlendMode = "BlendMode",
            DepthTest = "DepthTest", DepthWrite = "DepthWriteMask", CullMode = "CullMode", IsActive = "IsActive";
    }

    public static partial class SgFSharp
    {
        [CompilationMapping(SourceConstructFlags.Module)]
        public static partial class Sg
        {
            static ISg Apply(string attribute, object value, ISg sg) => new SceneGraph.Sg.AttributeApplicator(attribute, value, sg);

            public static ISg empty { get; } = new SceneGraph.Sg.Group(Enumerable.Empty<ISg>());
            public static ISg ofSeq(IEnumerable<ISg> nodes) => new SceneGraph.Sg.Group(nodes);
            public static ISg ofList(FSharpList<ISg> nodes) => new SceneGraph.Sg.Group(nodes);
            public static ISg andAlso(ISg a, ISg b) => new SceneGraph.Sg.Group(new[] { a, b });
            public static ISg dynamic(IAdaptiveValue<ISg> sg) => new SceneGraph.Sg.DynamicNode(sg);
            public static ISg onOff(IAdaptiveValue<bool> active, ISg sg) => Apply(SgAttributes.IsActive, active, sg);

            /// <summary>Model trafo (applied before the trafos above it).</summary>
            public static ISg trafo(IAdaptiveValue<Trafo3d> m, ISg sg) => Apply(SgAttributes.ModelTrafo, m, sg);
            public static ISg transform(Trafo3d m, ISg sg) => trafo(AValModule.constant(m), sg);
            public static ISg translation(IAdaptiveValue<V3d> v, ISg sg) => trafo(AValModule.map(FuncConvert.FromFunc<V3d, Trafo3d>(Trafo3d.Translation), v), sg);
            public static ISg translate(double x, double y, double z, ISg sg) => transform(Trafo3d.Translation(x, y, z), sg);
            public static ISg scale(double s, ISg sg) => transform(Trafo3d.Scale(s), sg);

            public static ISg viewTrafo(IAdaptiveValue<Trafo3d> v, ISg sg) => Apply(SgAttributes.ViewTrafo, v, sg);
            public static ISg viewTrafo(Trafo3d v, ISg sg) => viewTrafo(AValModule.constant(v), sg);
            public static ISg projTrafo(IAdaptiveValue<Trafo3d> p, ISg sg) => Apply(SgAttributes.ProjTrafo, p, sg);
            public static ISg projTrafo(Trafo3d p, ISg sg) => projTrafo(AValModule.constant(p), sg);

            public static ISg uniform<T>(Symbol name, IAdaptiveValue<T> value, ISg sg) =>
                Apply(SgAttributes.Uniforms, new UniformProvider(new[] { new KeyValuePair<Symbol, IAdaptiveValue>(name, value) }), sg);
            public static ISg uniform<T>(string name, IAdaptiveValue<T> value, ISg sg) => uniform(Symbol.Create(name), value, sg);
            public static ISg uniformProvider(IUniformProvider provider, ISg sg) => Apply(SgAttributes.Uniforms, provider, sg);
            public static ISg texture<T>(Symbol name, IAdaptiveValue<T> texture, ISg sg) where T : ITexture => uniform(name, texture, sg);
            public static ISg diffuseTexture<T>(IAdaptiveValue<T> texture, ISg sg) where T : ITexture => uniform(DefaultSemantic.DiffuseColorTexture, texture, sg);

            public static ISg blendMode(IAdaptiveValue<BlendMode> mode, ISg sg) => Apply(SgAttributes.BlendMode, mode, sg);
            public static ISg depthTest(IAdaptiveValue<DepthTest> test, ISg sg) => Apply(SgAttributes.DepthTest, test, sg);
            public static ISg depthWrite(IAdaptiveValue<bool> write, ISg sg) => Apply(SgAttributes.DepthWrite, write, sg);
            public static ISg cullMode(IAdaptiveValue<CullMode> mode, ISg sg) => Apply(SgAttributes.CullMode, mode, sg);
            public static ISg pass(RenderPass pass, ISg sg) => Apply(SgAttributes.Pass, pass, sg);

            public static ISg effect(IEnumerable<Effect> effects, ISg sg) => Apply(SgAttributes.Surface, EffectModule.compose(effects), sg);
            public static SgEffectBuilder shader { get; } = new SgEffectBuilder();

            public static ISg vertexAttribute<T>(Symbol name, IAdaptiveValue<T[]> values, ISg sg) =>
                Apply(SgAttributes.VertexAttributes, new KeyValuePair<Symbol, BufferView>(name, new BufferView(AValModule.map(FuncConvert.FromFunc<T[], Array>(a => a), values), typeof(T))), sg);
            public static ISg index<T>(IAdaptiveValue<T[]> indices, ISg sg) =>
                Apply(SgAttributes.Indices, new BufferView(AValModule.map(FuncConvert.FromFunc<T[], Array>(a => a), indices), typeof(T)), sg);
            public static ISg render(IndexedGeometryMode mode, DrawCallInfo call) => new SceneGraph.Sg.RenderNode(mode, call);

            /// <summary>Two triangles covering the viewport ([-1,1]^2 at z = 0) with texture coordinates.</summary>
            public static ISg fullScreenQuad { get; } =
                vertexAttribute(DefaultSemantic.Positions, AValModule.constant(new[] { new V3f(-1, -1, 0), new V3f(1, -1, 0), new V3f(1, 1, 0), new V3f(-1, 1, 0) }),
                vertexAttribute(DefaultSemantic.DiffuseColorCoordinates, AValModule.constant(new[] { new V2f(0, 0), new V2f(1, 0), new V2f(1, 1), new V2f(0, 1) }),
                index(AValModule.constant(new[] { 0, 1, 2, 0, 2, 3 }), render(IndexedGeometryMode.TriangleList, new DrawCallInfo(6)))));
        }

        /// <summary>Sg.shader { ... }: the effects in order, applied as the surface of a subgraph.</summary>
        public partial class SgEffectBuilder : EffectAPI.EffectBuilder
        {
            public FSharpFunc<ISg, ISg> Run(FSharpList<Effect> effects) => FuncConvert.FromFunc<ISg, ISg>(sg => Sg.effect(effects, sg));
        }
    }

    public static partial class SceneGraphRuntimeExtensions
    {
        /// <summary>A render task over the scene graph's render objects (traversed once, dynamic nodes when they change).</summary>
        public static IRenderTask CompileRender(this IRuntime runtime, IFramebufferSignature signature, ISg sg)
        {
            List<object> sources = null;
            return new RenderTask(runtime, signature, () => sources ?? (sources = sg.RenderObjects(Scope.Root).ToList()));
        }
    }
}

namespace Aardvark.SceneGraph.Semantics
{
    /// <summary>The scope's inherited attributes as values for render objects.</summary>
    public static partial class AttributeSemantics
    {
        static readonly FSharpFunc<Trafo3d, FSharpFunc<Trafo3d, Trafo3d>> mul = FuncConvert.FromFunc<Trafo3d, Trafo3d, Trafo3d>((a, b) => a * b);
        static readonly FSharpFunc<bool, FSharpFunc<bool, bool>> and = FuncConvert.FromFunc<bool, bool, bool>((a, b) => a && b);

        /// <summary>The model trafos from the innermost outwards, composed (the innermost applied first).</summary>
        public static IAdaptiveValue<Trafo3d> ModelTrafo(this Scope s) =>
            s.All<IAdaptiveValue<Trafo3d>>(SgAttributes.ModelTrafo).Aggregate(AValModule.constant(Trafo3d.Identity), (acc, t) => AValModule.map2(mul, acc, t));
        public static IAdaptiveValue<Trafo3d> ViewTrafo(this Scope s) => s.Get(SgAttributes.ViewTrafo, AValModule.constant(Trafo3d.Identity));
        public static IAdaptiveValue<Trafo3d> ProjTrafo(this Scope s) => s.Get(SgAttributes.ProjTrafo, AValModule.constant(Trafo3d.Identity));
        public static FSharpList<IUniformProvider> Uniforms(this Scope s) => ListModule.OfSeq(s.All<IUniformProvider>(SgAttributes.Uniforms));
        public static Effect Surface(this Scope s) => s.Get<Effect>(SgAttributes.Surface, null);
        public static RenderPass RenderPass(this Scope s) => s.Get(SgAttributes.Pass, Rendering.RenderPass.main);
        public static IAdaptiveValue<BlendMode> BlendMode(this Scope s) => s.Get(SgAttributes.BlendMode, AValModule.constant(Rendering.BlendMode.None));
        public static IAdaptiveValue<DepthTest> DepthTest(this Scope s) => s.Get(SgAttributes.DepthTest, AValModule.constant(Rendering.DepthTest.LessOrEqual));
        public static IAdaptiveValue<bool> DepthWriteMask(this Scope s) => s.Get(SgAttributes.DepthWrite, AValModule.constant(true));
        public static IAdaptiveValue<CullMode> CullMode(this Scope s) => s.Get(SgAttributes.CullMode, AValModule.constant(Rendering.CullMode.None));
        public static IAdaptiveValue<bool> IsActive(this Scope s) =>
            s.All<IAdaptiveValue<bool>>(SgAttributes.IsActive).Aggregate(AValModule.constant(true), (acc, a) => AValModule.map2(and, acc, a));
    }

    public static partial class RenderObjectSemantics
    {
        static readonly ConcurrentDictionary<Type, MethodInfo> rules = new ConcurrentDictionary<Type, MethodInfo>();

        static MethodInfo RuleFor(Type nodeType) => rules.GetOrAdd(nodeType, t =>
            AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(x => x != null).ToArray(); } })
                .Where(c => c.GetCustomAttributes(typeof(RuleAttribute), false).Length > 0)
                .SelectMany(c => c.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static))
                .FirstOrDefault(m => m.Name == "RenderObjects" && m.GetParameters().Length == 2 && m.GetParameters()[0].ParameterType.IsAssignableFrom(t) && m.GetParameters()[1].ParameterType == typeof(Scope)));

        /// <summary>
        /// The render objects of the subgraph: IRenderObjects, adaptive sets of them (results of rules)
        /// and functions from a token to further sources (dynamic nodes).
        /// </summary>
        public static IEnumerable<object> RenderObjects(this ISg sg, Scope scope)
        {
            switch (sg)
            {
                case SceneGraph.Sg.AttributeApplicator a:
                    return a.Child.RenderObjects(scope.With(a, a.Attribute, a.Value));
                case SceneGraph.Sg.Group g:
                    var s = scope.GetChildScope(g);
                    return g.Children.SelectMany(c => c.RenderObjects(s)).ToList();
                case SceneGraph.Sg.DynamicNode d:
                    {
                        ISg last = null; List<object> cached = null;
                        var ds = scope.GetChildScope(d);
                        Func<AdaptiveToken, IEnumerable<object>> current = t =>
                        {
                            var c = d.Child.GetValue(t);
                            if (!ReferenceEquals(c, last) || cached == null) { cached = c.RenderObjects(ds).ToList(); last = c; }
                            return cached;
                        };
                        return new object[] { current };
                    }
                case SceneGraph.Sg.RenderNode r:
                    return new object[] { Create(r, scope.GetChildScope(r)) };
            }
            var rule = RuleFor(sg.GetType());
            if (rule != null)
            {
                var target = rule.IsStatic ? null : Activator.CreateInstance(rule.DeclaringType);
                return new[] { rule.Invoke(target, new object[] { sg, scope.GetChildScope(sg) }) };
            }
            if (sg is IApplicator app) return app.Child.RenderObjects(scope.GetChildScope(sg));
            return Enumerable.Empty<object>();
        }

        static RenderObject Create(SceneGraph.Sg.RenderNode node, Scope s)
        {
            var model = s.ModelTrafo(); var view = s.ViewTrafo(); var proj = s.ProjTrafo();
            var trafos = new UniformProvider(new[]
            {
                new KeyValuePair<Symbol, IAdaptiveValue>(Symbol.Create("ModelTrafo"), model),
                new KeyValuePair<Symbol, IAdaptiveValue>(Symbol.Create("ViewTrafo"), view),
                new KeyValuePair<Symbol, IAdaptiveValue>(Symbol.Create("ProjTrafo"), proj),
            });
            var attributes = new AttributeProvider(s.All<KeyValuePair<Symbol, BufferView>>(SgAttributes.VertexAttributes).Reverse());
            var indices = s.TryGet(SgAttributes.Indices, out var idx) ? FSharpOption<BufferView>.Some((BufferView)idx) : null;
            return new RenderObject(RenderObject.NewId(), s, s.IsActive(), s.RenderPass(), AValModule.constant(new[] { node.Call }), node.Mode, s.Surface(),
                new DepthState(s.DepthTest(), s.DepthWriteMask()), new BlendState(s.BlendMode()), new StencilState(AValModule.constant(false)),
                new RasterizerState(s.CullMode()), indices, AttributeProvider.Empty, attributes,
                new UniformProviderList(FSharpList<IUniformProvider>.Cons(trafos, s.Uniforms())), null);
        }
    }
}
