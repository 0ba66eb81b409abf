// Plain stand-in for Aardvark.Rendering's render objects and pipeline states, kept as data, and the
// uniform providers they read.
using System;
using System.Collections.Generic;
using System.Linq;
using Aardvark.Base;
using Aardvark.Base.Ag;
using FSharp.Data.Adaptive;
using FShade;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Aardvark.Rendering
{
    public enum DepthTest { None, Always, Never, Less, Equal, LessOrEqual, Greater, GreaterOrEqual, NotEqual }

    public enum CullMode { None, Front, Back, FrontAndBack }

    public enum IndexedGeometryMode { PointList, LineList, LineStrip, TriangleList, TriangleStrip, LineAdjacencyList, TriangleAdjacencyList, QuadList }

    /// <summary>How fragments are blended with the target.</summary>
    [Serializable]
    public sealed partial class BlendMode : IEquatable<BlendMode>
    {
        public bool Enabled { get; }
        public string Name { get; }
        BlendMode(bool enabled, string name) { Enabled = enabled; Name = name; }
        public static BlendMode None { get; } = new BlendMode(false, "None");
        public static BlendMode Blend { get; } = new BlendMode(true, "Blend");
        public static BlendMode Add { get; } = new BlendMode(true, "Add");
        /// <summary>
        /// Modes are told apart only by name in this stub, so any two with the same name are equal;
        /// the library's blend mode is built from its factors and operations and compares by them.
        /// </summary>
        public bool Equals(BlendMode o) => !(o is null) && Name == o.Name;
        public override bool Equals(object o) => Equals(o as BlendMode);
        public override int GetHashCode() => Name.GetHashCode();
        public override string ToString() => Name;
    }

    public enum RenderPassOrder { Arbitrary, FrontToBack, BackToFront }

    /// <summary>Render objects are drawn pass by pass in the order of Order.</summary>
    [Serializable]
    public sealed partial class RenderPass : IComparable<RenderPass>
    {
        public string Name { get; }
        public long Order { get; }
        public RenderPassOrder SortOrder { get; }
        public RenderPass(string name, long order, RenderPassOrder sortOrder) { Name = name; Order = order; SortOrder = sortOrder; }
        public static RenderPass main { get; } = new RenderPass("main", 0, RenderPassOrder.Arbitrary);
        public int CompareTo(RenderPass o) => Order.CompareTo(o.Order);
        public override string ToString() => Name + "@" + Order;
    }

    [CompilationMapping(SourceConstructFlags.Module)]
    public static partial class RenderPassModule
    {
        public static RenderPass main => RenderPass.main;
        public static RenderPass after(string name, RenderPassOrder order, RenderPass pass) => new RenderPass(name, pass.Order + 1, order);
        public static RenderPass before(string name, RenderPassOrder order, RenderPass pass) => new RenderPass(name, pass.Order - 1, order);
    }

    [Serializable]
    public partial struct DrawCallInfo
    {
        public int FaceVertexCount, InstanceCount, FirstIndex, FirstInstance, BaseVertex;
        public DrawCallInfo(int faceVertexCount) { FaceVertexCount = faceVertexCount; InstanceCount = 1; FirstIndex = 0; FirstInstance = 0; BaseVertex = 0; }
    }

    /// <summary>The values of a vertex (or instance) attribute or of an index buffer.</summary>
    public sealed partial class BufferView
    {
        public IAdaptiveValue<Array> Data { get; }
        public Type ElementType { get; }
        public BufferView(IAdaptiveValue<Array> data, Type elementType) { Data = data; ElementType = elementType; }
    }

    public partial interface IAttributeProvider
    {
        FSharpOption<BufferView> TryGetAttribute(Symbol name);
        IEnumerable<KeyValuePair<Symbol, BufferView>> All { get; }
    }

    public sealed partial class AttributeProvider : IAttributeProvider
    {
        readonly Dictionary<Symbol, BufferView> map;
        public AttributeProvider(IEnumerable<KeyValuePair<Symbol, BufferView>> attributes) { map = attributes.ToDictionary(kv => kv.Key, kv => kv.Value); }
        public static AttributeProvider Empty { get; } = new AttributeProvider(Enumerable.Empty<KeyValuePair<Symbol, BufferView>>());
        public FSharpOption<BufferView> TryGetAttribute(Symbol name) => map.TryGetValue(name, out var v) ? FSharpOption<BufferView>.Some(v) : null;
        public IEnumerable<KeyValuePair<Symbol, BufferView>> All => map;
    }

    /// <summary>Uniform values by name, looked up for a scope.</summary>
    public partial interface IUniformProvider : IDisposable
    {
        FSharpOption<IAdaptiveValue> TryGetUniform(Scope scope, Symbol name);
        /// <summary>All values this provider holds (a render task evaluates them each frame).</summary>
        IEnumerable<KeyValuePair<Symbol, IAdaptiveValue>> Values { get; }
    }

    public sealed partial class UniformProvider : IUniformProvider
    {
        readonly Dictionary<Symbol, IAdaptiveValue> map;
        public UniformProvider(IEnumerable<KeyValuePair<Symbol, IAdaptiveValue>> values)
        {
            map = new Dictionary<Symbol, IAdaptiveValue>();
            foreach (var kv in values) map[kv.Key] = kv.Value;
        }
        public static UniformProvider Empty { get; } = new UniformProvider(Enumerable.Empty<KeyValuePair<Symbol, IAdaptiveValue>>());
        public static UniformProvider ofList(IEnumerable<Tuple<string, IAdaptiveValue>> values) =>
            new UniformProvider(values.Select(t => new KeyValuePair<Symbol, IAdaptiveValue>(Symbol.Create(t.Item1), t.Item2)));
        public FSharpOption<IAdaptiveValue> TryGetUniform(Scope scope, Symbol name) => map.TryGetValue(name, out var v) ? FSharpOption<IAdaptiveValue>.Some(v) : null;
        public IEnumerable<KeyValuePair<Symbol, IAdaptiveValue>> Values => map;
        public void Dispose() { }
    }

    /// <summary>Looks a name up in the providers in order (the innermost first).</summary>
    public sealed partial class UniformProviderList : IUniformProvider
    {
        public FSharpList<IUniformProvider> Providers { get; }
        public UniformProviderList(FSharpList<IUniformProvider> providers) { Providers = providers; }
        public FSharpOption<IAdaptiveValue> TryGetUniform(Scope scope, Symbol name)
        {
            foreach (var p in Providers) { var v = p.TryGetUniform(scope, name); if (v != null) return v; }
            return null;
        }
        public IEnumerable<KeyValuePair<Symbol, IAdaptiveValue>> Values =>
            Providers.Reverse().SelectMany(p => p.Values).GroupBy(kv => kv.Key).Select(g => g.Last());
        public void Dispose() { }
    }

    public sealed partial class DepthState
    {
        public IAdaptiveValue<DepthTest> Test { get; }
        public IAdaptiveValue<bool> WriteMask { get; }
        public DepthState(IAdaptiveValue<DepthTest> test, IAdaptiveValue<bool> writeMask) { Test = test; WriteMask = writeMask; }
    }

    public sealed partial class BlendState
    {
        public IAdaptiveValue<BlendMode> Mode { get; }
        public BlendState(IAdaptiveValue<BlendMode> mode) { Mode = mode; }
    }

    public sealed partial class StencilState
    {
        public IAdaptiveValue<bool> Enabled { get; }
        public StencilState(IAdaptiveValue<bool> enabled) { Enabled = enabled; }
    }

    public sealed partial class RasterizerState
    {
        public IAdaptiveValue<CullMode> CullMode { get; }
        public RasterizerState(IAdaptiveValue<CullMode> cullMode) { CullMode = cullMode; }
    }

    public partial interface IRenderObject
    {
        int Id { get; }
        RenderPass RenderPass { get; }
        Scope AttributeScope { get; }
    }

    /// <summary>One draw: its states, geometry, uniforms and surface (the effect), as data.</summary>
    public sealed partial class RenderObject : IRenderObject
    {
        public int Id { get; }
        public Scope AttributeScope { get; }
        public IAdaptiveValue<bool> IsActive { get; }
        public RenderPass RenderPass { get; }
        public IAdaptiveValue<DrawCallInfo[]> DrawCalls { get; }
        public IndexedGeometryMode Mode { get; }
        public Effect Surface { get; }
        public DepthState DepthState { get; }
        public BlendState BlendState { get; }
        public StencilState StencilState { get; }
        public RasterizerState RasterizerState { get; }
        public FSharpOption<BufferView> Indices { get; }
        public IAttributeProvider InstanceAttributes { get; }
        public IAttributeProvider VertexAttributes { get; }
        public IUniformProvider Uniforms { get; }
        /// <summary>Called when a task takes the object up; the result is disposed when the task lets it go.</summary>
        public FSharpFunc<Unit, IDisposable> Activate { get; }

        public RenderObject(int id, Scope attributeScope, IAdaptiveValue<bool> isActive, RenderPass renderPass, IAdaptiveValue<DrawCallInfo[]> drawCalls,
            IndexedGeometryMode mode, Effect surface, DepthState depthState, BlendState blendState, StencilState stencilState, RasterizerState rasterizerState,
            FSharpOption<BufferView> indices, IAttributeProvider instanceAttributes, IAttributeProvider vertexAttributes, IUniformProvider uniforms,
            FSharpFunc<Unit, IDisposable> activate)
        {
            Id = id; AttributeScope = attributeScope; IsActive = isActive; RenderPass = renderPass; DrawCalls = drawCalls; Mode = mode; Surface = surface;
            DepthState = depthState; BlendState = blendState; StencilState = stencilState; RasterizerState = rasterizerState; Indices = indices;
            InstanceAttributes = instanceAttributes; VertexAttributes = vertexAttributes; Uniforms = uniforms; Activate = activate;
        }

        static int lastId;
        public static int NewId() => System.Threading.Interlocked.Increment(ref lastId);

        /// <summary>Every adaptive input of the object (for a task that evaluates them each frame).</summary>
        public IEnumerable<IAdaptiveValue> Inputs
        {
            get
            {
                var all = new List<IAdaptiveValue> { IsActive, DrawCalls, DepthState?.Test, DepthState?.WriteMask, BlendState?.Mode, StencilState?.Enabled, RasterizerState?.CullMode };
                if (Indices != null) all.Add(Indices.Value.Data);
                foreach (var p in new[] { VertexAttributes, InstanceAttributes }) if (p != null) all.AddRange(p.All.Select(kv => (IAdaptiveValue)kv.Value.Data));
                if (Uniforms != null) all.AddRange(Uniforms.Values.Select(kv => kv.Value));
                return all.Where(v => v != null);
            }
        }
    }
    /// <summary>A pixel of a viewport of the given size.</summary>
    [Serializable]
    public partial struct PixelPosition : IEquatable<PixelPosition>
    {
        public V2i Position { get; }
        public V2i Size { get; }
        public PixelPosition(V2i position, V2i size) { Position = position; Size = size; }
        /// <summary>The position divided by the viewport size (0 at the left/top edge, 1 at the right/bottom).</summary>
        public V2d NormalizedPosition => new V2d(Position) / new V2d(Math.Max(1, Size.X), Math.Max(1, Size.Y));
        public bool Equals(PixelPosition o) => Position == o.Position && Size == o.Size;
        public override bool Equals(object o) => o is PixelPosition p && Equals(p);
        public override int GetHashCode() => Position.GetHashCode() ^ (Size.GetHashCode() * 31);
    }

}
