// Plain stand-in for Aardvark.Application's windows (WinForms/GLFW): a headless window whose frame loop
// runs the render task each frame until the window is closed; VOLUMEVIEWER_FRAMES=N closes it after N
// frames. Input driven by code is handed to the loop and handled between frames.
using System;
using System.Collections.Generic;
using System.Threading;
using Aardvark.Base;
using Aardvark.Rendering;
using FSharp.Data.Adaptive;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;

namespace Aardvark.Application.WinForms
{
    public sealed partial class Window : IDisposable
    {
        readonly Queue<Action> pending = new Queue<Action>();
        readonly FSharpEvent<Unit> beforeRender = new FSharpEvent<Unit>(), afterRender = new FSharpEvent<Unit>();
        readonly ChangeableValue<V2i> size;
        readonly ChangeableValue<DateTime> time = new ChangeableValue<DateTime>(DateTime.Now);
        volatile bool running, closed;
        int frameCount;

        /// <summary>Raised when a window is opened (lets a caller reach the window of a running program).</summary>
        public static event Action<Window> Opened;

        public string Title { get; set; }
        public Cursor Cursor { get; set; } = Cursor.Default;
        public EventKeyboard Keyboard { get; } = new EventKeyboard();
        public EventMouse Mouse { get; }
        public IAdaptiveValue<V2i> Sizes => size;
        public IAdaptiveValue<DateTime> Time => time;
        public IEvent<FSharpHandler<Unit>, Unit> BeforeRender => beforeRender.Publish;
        public IEvent<FSharpHandler<Unit>, Unit> AfterRender => afterRender.Publish;
        /// <summary>Run each frame on Framebuffer (set by the owner).</summary>
        public IRenderTask RenderTask { get; set; }
        public IFramebuffer Framebuffer { get; set; }
        public int FrameCount => Volatile.Read(ref frameCount);
        public bool IsClosed => closed;

        public Window(string title, V2i size)
        {
            Title = title;
            this.size = new ChangeableValue<V2i>(size);
            Mouse = new EventMouse(() => this.size.Value);
            Opened?.Invoke(this);
        }

        /// <summary>Runs the action in the frame loop before the next frame, or now if the loop is not running.</summary>
        public void Post(Action action)
        {
            lock (pending) { if (running) { pending.Enqueue(action); return; } }
            action();
        }

        public void Resize(V2i newSize) => Post(() => TransactionModule.transact(FuncConvert.FromAction(() => size.Value = newSize)));
        public void PressKey(Keys k) => Post(() => Keyboard.PressKey(k));
        public void ReleaseKey(Keys k) => Post(() => Keyboard.ReleaseKey(k));
        public void MoveMouse(V2i pixel) => Post(() => Mouse.MoveTo(pixel));
        public void Click(MouseButtons b) => Post(() => Mouse.ClickButton(b));
        public void DoubleClick(MouseButtons b) => Post(() => Mouse.DoubleClickButton(b));
        public void Scroll(double delta) => Post(() => Mouse.ScrollBy(delta));

        public void Close() { closed = true; }

        /// <summary>One frame: pending input, time, BeforeRender, the render task, AfterRender.</summary>
        public void RenderFrame()
        {
            while (true)
            {
                Action a;
                lock (pending) { if (pending.Count == 0) break; a = pending.Dequeue(); }
                a();
            }
            TransactionModule.transact(FuncConvert.FromAction(() => time.Value = DateTime.Now));
            beforeRender.Trigger(null);
            RenderTask?.Run(AdaptiveToken.Top, RenderToken.Empty, Framebuffer);
            Interlocked.Increment(ref frameCount);
            afterRender.Trigger(null);
        }

        /// <summary>The frame loop (about 60 frames a second) until Close; VOLUMEVIEWER_FRAMES=N closes after N frames.</summary>
        public void Run()
        {
            int limit = int.TryParse(Environment.GetEnvironmentVariable("VOLUMEVIEWER_FRAMES"), out var n) ? n : -1;
            lock (pending) running = true;
            try
            {
                while (!closed && (limit < 0 || FrameCount < limit))
                {
                    RenderFrame();
                    Thread.Sleep(16);
                }
                Close();
            }
            finally
            {
                lock (pending) running = false;
            }
        }

        public void Dispose() { Close(); RenderTask?.Dispose(); }
    }
}

namespace Aardvark.Application.WinForms.GLFW
{
    /// <summary>
    /// The stereo window: a headless window with a Vulkan stand-in runtime; its framebuffer has one
    /// layer per eye (two in stereo, one otherwise), of the window's size (renderSize).
    /// </summary>
    public sealed partial class VulkanStereoWindow : IDisposable
    {
        public Window win { get; }
        public bool stereo { get; }
        public Rendering.Vulkan.Device device { get; }
        public Rendering.Vulkan.Runtime runtime { get; }
        public IAdaptiveValue<V2i> renderSize => win.Sizes;
        public IFramebufferSignature FramebufferSignature { get; }
        readonly IAdaptiveResource<IBackendTexture> color, depth;

        public VulkanStereoWindow(bool stereo, V2i size)
        {
            this.stereo = stereo;
            device = new Rendering.Vulkan.Device("headless");
            runtime = new Rendering.Vulkan.Runtime(device);
            win = new Window("VolumeViewer", size);
            int layers = stereo ? 2 : 1;
            FramebufferSignature = runtime.CreateFramebufferSignature(
                new[] { Tuple.Create(DefaultSemantic.Colors, TextureFormat.Rgba8) }, FSharpOption<TextureFormat>.Some(TextureFormat.Depth24Stencil8), 1, layers,
                new[] { "ProjTrafo", "ViewTrafo" });
            color = runtime.CreateTexture2DArray(win.Sizes, TextureFormat.Rgba8, 1, 1, layers);
            depth = runtime.CreateTexture2DArray(win.Sizes, TextureFormat.Depth24Stencil8, 1, 1, layers);
            color.Acquire(); depth.Acquire();
            win.BeforeRender.AddHandler(new FSharpHandler<Unit>((s, u) => win.Framebuffer = runtime.CreateFramebuffer(FramebufferSignature, new[]
            {
                new KeyValuePair<Symbol, IFramebufferOutput>(DefaultSemantic.Colors, new TextureOutputView(color.GetValue(AdaptiveToken.Top), TextureAspect.Color, 0, -1)),
                new KeyValuePair<Symbol, IFramebufferOutput>(DefaultSemantic.DepthStencil, new TextureOutputView(depth.GetValue(AdaptiveToken.Top), TextureAspect.DepthStencil, 0, -1)),
            })));
        }

        public VulkanStereoWindow(bool stereo) : this(stereo, new V2i(1024, 768)) { }

        public IRenderTask RenderTask { get => win.RenderTask; set => win.RenderTask = value; }
        public void Run() => win.Run();

        public void Dispose()
        {
            win.Dispose();
            color.Release(); depth.Release();
            runtime.Dispose();
        }
    }
}
