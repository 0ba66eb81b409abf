// Plain stand-in for Aardvark.Rendering's runtime interface and render tasks: a task evaluates, each
// time it runs, the adaptive inputs of the render objects it was given and draws nothing; a clear
// task sets the target textures to their clear values.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Aardvark.Base;
using FSharp.Data.Adaptive;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Aardvark.Rendering
{
    public partial interface IRuntime
    {
        IFramebufferSignature CreateFramebufferSignature(IEnumerable<Tuple<Symbol, TextureFormat>> colorAttachments, FSharpOption<TextureFormat> depthStencil, int samples, int layers, IEnumerable<string> perLayerUniforms);
        IBackendTexture CreateTexture(V3i size, TextureDimension dimension, TextureFormat format, int levels, int samples, int count);
        IBackendTexture CreateTexture2D(V2i size, TextureFormat format, int levels, int samples);
        IBackendTexture CreateTexture2DArray(V2i size, TextureFormat format, int levels, int samples, int count);
        IBackendTexture CreateTexture3D(V3i size, TextureFormat format, int levels);
        /// <summary>A runtime texture with the data of a CPU texture (PixTexture2d or INativeTexture).</summary>
        IBackendTexture PrepareTexture(ITexture texture);
        /// <summary>Copies the data into the texture's level and slice at the offset (texel layout of the texture's format).</summary>
        void Upload(IBackendTexture texture, int level, int slice, V3i offset, INativeTextureData data);
        /// <summary>Copies a region of a level and slice into the image (its element type must match the texture's format).</summary>
        void Download(IBackendTexture texture, PixImage target, int level, int slice, V2i offset, V2i size);
        PixImage Download(IBackendTexture texture, int level, int slice, Box2i region);
        Matrix<float> DownloadDepth(IBackendTexture texture, int level, int slice, Box2i region);
        IFramebuffer CreateFramebuffer(IFramebufferSignature signature, IEnumerable<KeyValuePair<Symbol, IFramebufferOutput>> attachments);
        IRenderTask CompileClear(IFramebufferSignature signature, IAdaptiveValue<ClearValues> values);
        IRenderTask CompileRender(IFramebufferSignature signature, IEnumerable<IRenderObject> objects);
    }

    public partial interface IRenderTask : IDisposable
    {
        IRuntime Runtime { get; }
        IFramebufferSignature FramebufferSignature { get; }
        int FrameId { get; }
        void Run(AdaptiveToken token, RenderToken renderToken, IFramebuffer output);
    }

    /// <summary>
    /// Runs over render objects and adaptive sets of render objects (read through their GetReader/
    /// GetChanges/State members): activates new objects, evaluates every adaptive input of the
    /// active ones and disposes the activation of objects that left. Nothing is drawn.
    /// </summary>
    public sealed partial class RenderTask : IRenderTask
    {
        readonly Func<IEnumerable<object>> sources;
        readonly Dictionary<IRenderObject, IDisposable> activated = new Dictionary<IRenderObject, IDisposable>();

        public IRuntime Runtime { get; }
        public IFramebufferSignature FramebufferSignature { get; }
        public int FrameId { get; private set; }
        /// <summary>The render objects of the last run, in pass order.</summary>
        public IReadOnlyList<IRenderObject> RenderObjects { get; private set; } = new IRenderObject[0];

        public RenderTask(IRuntime runtime, IFramebufferSignature signature, Func<IEnumerable<object>> sources)
        {
            Runtime = runtime; FramebufferSignature = signature; this.sources = sources;
        }

        public void Run(AdaptiveToken token, RenderToken renderToken, IFramebuffer output)
        {
            lock (activated)
            {
                FrameId++;
                var objects = sources().SelectMany(s => AdaptiveSets.RenderObjectsOf(s, token)).OrderBy(o => o.RenderPass?.Order ?? 0).ToList();
                foreach (var o in objects)
                {
                    if (!activated.ContainsKey(o)) activated[o] = Activate(o);
                    if (o is RenderObject ro)
                    {
                        if (ro.IsActive != null && !ro.IsActive.GetValue(token)) continue;
                        foreach (var input in ro.Inputs) input.GetValueUntyped(token);
                    }
                }
                foreach (var gone in activated.Keys.Except(objects).ToList())
                {
                    activated[gone]?.Dispose();
                    activated.Remove(gone);
                }
                RenderObjects = objects;
            }
        }

        /// <summary>Calls the object's Activate and acquires its resource inputs; disposing the result undoes both.</summary>
        static IDisposable Activate(IRenderObject o)
        {
            if (!(o is RenderObject ro)) return null;
            var resources = ro.Inputs.OfType<IAdaptiveResource>().ToList();
            foreach (var r in resources) r.Acquire();
            var activation = ro.Activate?.Invoke(null);
            return new Disposable(() => { activation?.Dispose(); foreach (var r in resources) r.Release(); });
        }

        sealed class Disposable : IDisposable
        {
            readonly Action dispose;
            public Disposable(Action dispose) { this.dispose = dispose; }
            public void Dispose() => dispose();
        }

        public void Dispose()
        {
            lock (activated)
            {
                foreach (var d in activated.Values) d?.Dispose();
                activated.Clear();
            }
        }
    }

    /// <summary>Sets the output's colour attachments and depth to the clear values.</summary>
    public sealed partial class ClearTask : IRenderTask
    {
        readonly IAdaptiveValue<ClearValues> values;
        public IRuntime Runtime { get; }
        public IFramebufferSignature FramebufferSignature { get; }
        public int FrameId { get; private set; }
        public ClearTask(IRuntime runtime, IFramebufferSignature signature, IAdaptiveValue<ClearValues> values) { Runtime = runtime; FramebufferSignature = signature; this.values = values; }

        public void Run(AdaptiveToken token, RenderToken renderToken, IFramebuffer output)
        {
            FrameId++;
            var v = values.GetValue(token);
            if (output == null) return;
            foreach (var kv in output.Attachments)
            {
                // Only attachments backed by a Vulkan.Image are cleared, and the stencil clear
                // value is never applied: depth/stencil views get only the depth value. The
                // library's clear task clears stencil as well.
                if (!(kv.Value is TextureOutputView view) || !(view.Texture is Vulkan.Image image)) continue;
                if (view.Aspect == TextureAspect.Color)
                {
                    var c = v.ColorOf(kv.Key);
                    if (c != null) image.Clear(new V4d(c.Value.Float), view.Level, view.Slice);
                }
                else if (v.Depth != null) image.Clear(new V4d(v.Depth.Value.Value), view.Level, view.Slice);
            }
        }

        public void Dispose() { }
    }

    /// <summary>Runs the tasks one after the other on the same output.</summary>
    public sealed partial class SequentialRenderTask : IRenderTask
    {
        public IReadOnlyList<IRenderTask> Tasks { get; }
        public SequentialRenderTask(IEnumerable<IRenderTask> tasks) { Tasks = tasks.ToList(); }
        public IRuntime Runtime => Tasks.Select(t => t.Runtime).FirstOrDefault(r => r != null);
        public IFramebufferSignature FramebufferSignature => Tasks.Select(t => t.FramebufferSignature).FirstOrDefault(s => s != null);
        public int FrameId { get; private set; }
        public void Run(AdaptiveToken token, RenderToken renderToken, IFramebuffer output)
        {
            FrameId++;
            foreach (var t in Tasks) t.Run(token, renderToken, output);
        }
        public void Dispose() { foreach (var t in Tasks) t.Dispose(); }
    }

    [CompilationMapping(SourceConstructFlags.Module)]
    public static partial class RenderTaskModule
    {
        public static IRenderTask ofList(IEnumerable<IRenderTask> tasks) => new SequentialRenderTask(tasks);

        /// <summary>Each evaluation runs the task on the framebuffer and gives the framebuffer.</summary>
        public static IAdaptiveResource<IFramebuffer> renderTo(IRenderTask task, IAdaptiveResource<IFramebuffer> target) =>
            new FunctionResource<IFramebuffer>((t, rt) =>
            {
                var fbo = target.GetValue(t, rt);
                task.Run(t, rt, fbo);
                return fbo;
            });

        /// <summary>Renders into textures of the given size, one per semantic (formats from the task's signature).</summary>
        public static FSharpMap<Symbol, IAdaptiveResource<IBackendTexture>> renderSemantics(IEnumerable<Symbol> semantics, IAdaptiveValue<V2i> size, IRenderTask task)
        {
            var signature = task.FramebufferSignature;
            var runtime = task.Runtime;
            var textures = new Dictionary<Symbol, IAdaptiveResource<IBackendTexture>>();
            foreach (var sem in semantics)
            {
                var color = signature.ColorAttachments.Values.FirstOrDefault(c => c.Item1 == sem);
                var format = color != null ? color.Item2 : signature.DepthStencilAttachment != null ? signature.DepthStencilAttachment.Value : TextureFormat.Rgba8;
                textures[sem] = RuntimeExtensions.CreateTexture2DArray(runtime, size, format, 1, signature.Samples, Math.Max(1, signature.LayerCount));
            }
            var fbo = new FunctionResource<IFramebuffer>((t, rt) => runtime.CreateFramebuffer(signature,
                textures.Select(kv => new KeyValuePair<Symbol, IFramebufferOutput>(kv.Key,
                    new TextureOutputView(kv.Value.GetValue(t, rt), IsColor(signature, kv.Key) ? TextureAspect.Color : TextureAspect.DepthStencil, 0, -1)))));
            var rendered = renderTo(task, fbo);
            var result = MapModule.Empty<Symbol, IAdaptiveResource<IBackendTexture>>();
            foreach (var kv in textures)
            {
                var tex = kv.Value;
                result = result.Add(kv.Key, new FunctionResource<IBackendTexture>((t, rt) => { rendered.GetValue(t, rt); return tex.GetValue(t, rt); }));
            }
            return result;
        }

        static bool IsColor(IFramebufferSignature s, Symbol sem) => s.ColorAttachments.Values.Any(c => c.Item1 == sem);

        public static IAdaptiveResource<IBackendTexture> renderToColor(IAdaptiveValue<V2i> size, IRenderTask task) =>
            renderSemantics(new[] { DefaultSemantic.Colors }, size, task)[DefaultSemantic.Colors];

        public static Tuple<IAdaptiveResource<IBackendTexture>, IAdaptiveResource<IBackendTexture>> renderToColorAndDepth(IAdaptiveValue<V2i> size, IRenderTask task)
        {
            var m = renderSemantics(new[] { DefaultSemantic.Colors, DefaultSemantic.DepthStencil }, size, task);
            return Tuple.Create(m[DefaultSemantic.Colors], m[DefaultSemantic.DepthStencil]);
        }
    }

    /// <summary>Adaptive textures and framebuffers: recreated when an input size or output changes.</summary>
    public static partial class RuntimeExtensions
    {
        sealed class Recreated<TKey, T> : AdaptiveResource<T> where T : class, IDisposable
        {
            readonly Func<AdaptiveToken, TKey> key;
            readonly Func<TKey, T> create;
            bool has; TKey last; T value;
            public Recreated(Func<AdaptiveToken, TKey> key, Func<TKey, T> create) { this.key = key; this.create = create; }
            public override void Create() { }
            public override void Destroy() { value?.Dispose(); value = null; has = false; }
            public override T Compute(AdaptiveToken token, RenderToken renderToken)
            {
                var k = key(token);
                if (!has || !EqualityComparer<TKey>.Default.Equals(k, last)) { value?.Dispose(); value = create(k); last = k; has = true; }
                return value;
            }
        }

        public static IAdaptiveResource<IBackendTexture> CreateTexture2D(this IRuntime runtime, IAdaptiveValue<V2i> size, TextureFormat format, int levels, int samples) =>
            new Recreated<V2i, IBackendTexture>(t => size.GetValue(t), s => runtime.CreateTexture2D(s, format, levels, samples));

        public static IAdaptiveResource<IBackendTexture> CreateTexture2DArray(this IRuntime runtime, IAdaptiveValue<V2i> size, TextureFormat format, int levels, int samples, int count) =>
            new Recreated<V2i, IBackendTexture>(t => size.GetValue(t), s => runtime.CreateTexture2DArray(s, format, levels, samples, count));

        public static IAdaptiveResource<IFramebuffer> CreateFramebuffer(this IRuntime runtime, IFramebufferSignature signature, IEnumerable<KeyValuePair<Symbol, IAdaptiveValue<IFramebufferOutput>>> attachments)
        {
            var list = attachments.ToList();
            return new Recreated<string, IFramebuffer>(
                t => string.Join(";", list.Select(kv => kv.Key + "=" + RuntimeHelpers.GetHashCode(kv.Value.GetValue(t)))),
                _ => runtime.CreateFramebuffer(signature, list.Select(kv => new KeyValuePair<Symbol, IFramebufferOutput>(kv.Key, kv.Value.GetValue(AdaptiveToken.Top)))));
        }
    }

    /// <summary>Reads render objects from a render object or an adaptive set of render objects.</summary>
    public static partial class AdaptiveSets
    {
        static readonly ConditionalWeakTable<object, object> readers = new ConditionalWeakTable<object, object>();

        public static IEnumerable<IRenderObject> RenderObjectsOf(object source, AdaptiveToken token)
        {
            if (source is IRenderObject o) return new[] { o };
            if (source is IEnumerable<IRenderObject> list) return list;
            if (source is Func<AdaptiveToken, IEnumerable<object>> f) return f(token).SelectMany(s => RenderObjectsOf(s, token)).ToList();
            var reader = readers.GetValue(source, s => Call(s, "GetReader"));
            Call(reader, "GetChanges", token);
            var state = Property(reader, "State") as System.Collections.IEnumerable;
            return state == null ? Enumerable.Empty<IRenderObject>() : state.OfType<IRenderObject>().ToList();
        }

        static IEnumerable<Type> TypeAndInterfaces(Type t) => new[] { t }.Concat(t.GetInterfaces());

        static object Call(object target, string name, params object[] args)
        {
            var m = TypeAndInterfaces(target.GetType()).Select(t => t.GetMethod(name, BindingFlags.Public | BindingFlags.Instance)).FirstOrDefault(x => x != null && x.GetParameters().Length == args.Length);
            if (m == null) throw new ArgumentException("not an adaptive set of render objects: " + target.GetType());
            return m.Invoke(target, args);
        }

        static object Property(object target, string name) =>
            TypeAndInterfaces(target.GetType()).Select(t => t.GetProperty(name, BindingFlags.Public | BindingFlags.Instance)).FirstOrDefault(p => p != null)?.GetValue(target);
    }
}
