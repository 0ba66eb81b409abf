/*
 * Parses the viewer's command-line options into an immutable Args value, closes running processes
 * of a fixed name, and holds the small function and event-handler objects that connect a stereo
 * render window, its adaptive settings model and an Offler instance. Cursor names reported by the
 * Offler instance flow through ApplyCursor, which records the last name in a shared reference cell
 * so the cursor can be applied again later. PerspectiveTrafoBuilder turns a pixel size, an eye
 * distance and a shift into left, right and center projection transforms. ResizeOfflerWhenDirty
 * blocks on a monitor until another thread sets a shared dirty flag, then matches the Offler size
 * to the window's render size.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http.Headers;
using System.Threading;
using Aardvark.Application.WinForms;
using Aardvark.Application.WinForms.GLFW;
using Aardvark.Base;
using Aardvark.Rendering;
using Aardvark.Rendering.GL;
using Aardvark.UI.Primitives;
using Adaptify;
using FSharp.Data.Adaptive;
using FShade;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;

using Aardvark.SceneGraph;
using Aardvark.UI;


using Offler;

public static partial class TestViewerMain
{
    /// <summary>
    /// Consumes the argument list one element at a time by recursion and threads the current Args
    /// through. For example, ["--no-stereo", "file"] gives Args(false), because the positional
    /// "file" is skipped.
    /// </summary>
    [CompilationArgumentCounts(new[] { 1, 1 })]
    public static Args parseArgs(Args current, FSharpList<string> args)
    {
        // An empty list ends the recursion, so with no arguments the caller's starting Args comes
        // back unchanged.
        if (args.IsEmpty) return current;

        FSharpList<string> rest = args.TailOrNull;
        string head = args.HeadOrDefault;
        // string.Equals compares ordinally and case-sensitively, so "--No-Stereo" is not matched;
        // it starts with a dash and falls through to the unknown-option warning.
        if (string.Equals(head, "--no-stereo"))
        {
            // Builds a fresh Args instead of editing current, because Args has only one flag and
            // is immutable.
            return parseArgs(new Args(false), rest);
        }

        else if (string.Equals(head, "--testViewer"))
        {
            return parseArgs(current, rest);
        }

        else
        {
            // Any other dash-prefixed token is reported but does not stop parsing, so a typo in an
            // option never aborts startup.
            if (head.StartsWith("-"))
            {
                Log.WriteWarn.Invoke($"unknown option {head}");

                return parseArgs(current, rest);
            }
            else
            {
                // Arguments without a leading dash are accepted and ignored, so the result is the
                // same as in the unknown-option branch but no warning is logged.
                return parseArgs(current, rest);
            }
        }
    }

    /// <summary>
    /// Looks up every process with the given name and tries to end each one, and does nothing when
    /// none are running.
    /// </summary>
    public static void killAardium()
    {
        var procs = Process.GetProcessesByName("Aardium");
        if (procs.Length > 0)
        {
            Log.WriteLine.Invoke($"killing {procs.Length} processes");

            for (int i = 0; i < procs.Length; i++)
            {
                var p = procs[i];
                // A failure on one process is logged and swallowed so the loop still goes on to
                // the remaining processes.
                try { p.Kill(); } catch (Exception) { Log.WriteWarn.Invoke("could not kill process"); }
            }
        }
    }

    /// <summary>
    /// Holds the parsed options as a single stereo flag, with value equality, ordering and hashing
    /// based on that flag alone.
    /// </summary>
    [Serializable]
    public sealed class Args : IEquatable<Args>, IComparable<Args>, IComparable, IStructuralEquatable, IStructuralComparable
    {
        [System.Diagnostics.DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal bool stereoFlag;
        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public bool stereo
        {
            [System.Diagnostics.DebuggerNonUserCode]
            get
            {
                return this.stereoFlag;
            }
        }
        public Args(bool stereo)
        {
            this.stereoFlag = stereo;
        }
        public override string ToString()
        {
            // Formats with the F# "%+A" structured printer, so the output shows the record's field
            // name together with its value.
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<Args, string>>(new PrintfFormat<FSharpFunc<Args, string>, Unit, string, string, Args>("%+A")).Invoke(this);
        }
        /// <summary>
        /// Orders false before true, and a null Args before any non-null one. For example,
        /// comparing Args(false) with Args(true) gives -1, and comparing a value with null gives 1.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode]
        public int CompareTo(Args obj)
        {
            if (this != null)
            {
                if (obj != null)
                {
                    bool mine = this.stereoFlag;
                    bool theirs = obj.stereoFlag;
                    if (!mine && theirs) return -1;
                    return (mine && !theirs) ? 1 : 0;
                }

                return 1;
            }

            // When both sides are null they compare equal, which keeps the ordering consistent
            // with Equals.
            return (obj == null) ? 0 : -1;
        }
        [System.Diagnostics.DebuggerNonUserCode]
        public int CompareTo(object obj)
        {
            return this.CompareTo((Args)obj);
        }
        [System.Diagnostics.DebuggerNonUserCode]
        public int CompareTo(object obj, IComparer comp)
        {
            // The cast throws if obj is not an Args. The comparer argument is not used, because a
            // bool compares the same way under any comparer.
            Args right = (Args)obj;
            if (this != null)
            {
                if (right != null)
                {
                    bool mine = this.stereoFlag;
                    bool theirs = right.stereoFlag;
                    if (!mine && theirs) return -1;
                    return (mine && !theirs) ? 1 : 0;
                }

                return 1;
            }

            return (right == null) ? 0 : -1;
        }
        /// <summary>
        /// Hash mixing starts from zero, so the shift terms add nothing and the two possible
        /// results differ only by the flag's 0 or 1.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode]
        public int GetHashCode(IEqualityComparer comp)
        {
            if (this != null)
            {
                int num = 0;
                num = -1640531527 + ((this.stereoFlag ? 1 : 0) + ((num << 6) + (num >> 2)));
                return num;
            }
            return 0;
        }
        [System.Diagnostics.DebuggerNonUserCode]
        public sealed override int GetHashCode()
        {
            // Delegates to the comparer overload with F#'s generic equality comparer, so both hash
            // paths give the same value.
            return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }
        /// <summary>
        /// Any obj that is not an Args, including null, is unequal to a non-null instance.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode]
        public bool Equals(object obj, IEqualityComparer comp)
        {
            if (this != null)
            {
                Args right = obj as Args;
                if (right != null)
                {
                    return this.stereoFlag == right.stereoFlag;
                }
                return false;
            }
            return obj == null;
        }
        [System.Diagnostics.DebuggerNonUserCode]
        public bool Equals(Args obj)
        {
            if (this != null)
            {
                if (obj != null)
                {
                    return this.stereoFlag == obj.stereoFlag;
                }
                return false;
            }
            return obj == null;
        }
        /// <summary>
        /// Casts with 'as' and defers to the typed Equals, so comparing with an object of another
        /// type returns false instead of throwing.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode]
        public sealed override bool Equals(object obj)
        {
            Args right = obj as Args;
            if (right != null)
            {
                return this.Equals(right);
            }
            return false;
        }
    }
    /// <summary>
    /// Wraps a string-to-unit function in a new function object that forwards each call unchanged
    /// to the wrapped one.
    /// </summary>
    [Serializable]
    internal sealed class StringFuncAdapter : FSharpFunc<string, Unit>
    {
        [System.Diagnostics.DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpFunc<string, Unit> innerFunc;
        [System.Diagnostics.DebuggerNonUserCode]
        internal StringFuncAdapter(FSharpFunc<string, Unit> innerFunc)
        {
            this.innerFunc = innerFunc;
        }
        public override Unit Invoke(string value)
        {
            return this.innerFunc.Invoke(value);
        }
    }
    /// <summary>
    /// Adapts a curried callback taking a sender and a string into the two-argument delegate shape
    /// that FSharpHandler needs.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.Closure)]
    internal sealed class FSharpEventForwarder
    {
        [System.Diagnostics.DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpFunc<object, FSharpFunc<string, Unit>> callback;
        public FSharpEventForwarder(FSharpFunc<object, FSharpFunc<string, Unit>> callback)
        {
            this.callback = callback;
        }
        internal void Invoke(object delegateArg0, string delegateArg1)
        {
            FSharpFunc<object, string>.InvokeFast<Unit>(this.callback, delegateArg0, delegateArg1);
        }
    }
    /// <summary>
    /// Shared stateless factory that turns a curried sender/string callback into an FSharpHandler
    /// by way of FSharpEventForwarder.
    /// </summary>
    [Serializable]
    internal sealed class StringHandlerFactory : FSharpFunc<FSharpFunc<object, FSharpFunc<string, Unit>>, FSharpHandler<string>>
    {
        [System.Diagnostics.DebuggerNonUserCode]
        internal StringHandlerFactory()
        {
        }
        public override FSharpHandler<string> Invoke(FSharpFunc<object, FSharpFunc<string, Unit>> callback)
        {
            return new FSharpHandler<string>(new FSharpEventForwarder(callback).Invoke);
        }
        internal static readonly StringHandlerFactory Instance = new StringHandlerFactory();
    }
    /// <summary>
    /// Called with a cursor name; it passes the captured window, settings and last-name cell to
    /// ApplyCursor, so every call updates the shared last name.
    /// </summary>
    [Serializable]
    internal sealed class CursorNameHandler : FSharpFunc<string, Unit>
    {
        public VulkanStereoWindow win;
        public TestViewer.AdaptiveModel settings;
        public FSharpRef<string> last;
        [System.Diagnostics.DebuggerNonUserCode]
        internal CursorNameHandler(VulkanStereoWindow win, TestViewer.AdaptiveModel settings, FSharpRef<string> last)
        {
            this.win = win;
            this.settings = settings;
            this.last = last;
        }
        public override Unit Invoke(string a)
        {
            TestViewerMain.ApplyCursor(this.win, this.settings, this.last, a);
            return null;
        }
    }
    /// <summary>
    /// Ignores which mouse button was pressed and always sends the SetCenter message through the
    /// captured update function.
    /// </summary>
    [Serializable]
    internal sealed class MouseCenterHandler : FSharpFunc<Aardvark.Application.MouseButtons, Unit>
    {
        public FSharpFunc<TestViewer.TestViewerApp.Message, Unit> update;
        [System.Diagnostics.DebuggerNonUserCode]
        internal MouseCenterHandler(FSharpFunc<TestViewer.TestViewerApp.Message, Unit> update)
        {
            this.update = update;
        }
        public override Unit Invoke(Aardvark.Application.MouseButtons _arg2)
        {
            return this.update.Invoke(TestViewer.TestViewerApp.Message.SetCenter);
        }
    }
    /// <summary>
    /// Pairs a shift value with a FovMode into one tuple, so the two can travel as the single third
    /// argument of PerspectiveTrafoBuilder.
    /// </summary>
    [Serializable]
    internal sealed class FovTupleCreator : OptimizedClosures.FSharpFunc<double, TestViewer.FovMode, Tuple<double, TestViewer.FovMode>>
    {
        [System.Diagnostics.DebuggerNonUserCode]
        internal FovTupleCreator()
        {
        }
        public override Tuple<double, TestViewer.FovMode> Invoke(double a, TestViewer.FovMode b)
        {

            return Tuple.Create(a, b);
        }
        internal static readonly FovTupleCreator Instance = new FovTupleCreator();
    }
    /// <summary>
    /// Builds an array of transforms in the order right-shifted, left-shifted and unshifted, from a
    /// size in pixels s, a distance e and a (shift, FovMode) pair.
    /// </summary>
    [Serializable]
    internal sealed class PerspectiveTrafoBuilder : OptimizedClosures.FSharpFunc<V2i, double, Tuple<double, TestViewer.FovMode>, Trafo3d[]>
    {
        public double pixelSize;
        [System.Diagnostics.DebuggerNonUserCode]
        internal PerspectiveTrafoBuilder(double pixelSize)
        {
            this.pixelSize = pixelSize;
        }
        public override Trafo3d[] Invoke(V2i s, double e, Tuple<double, TestViewer.FovMode> tupledArg)
        {
            double shift = tupledArg.Item1;
            TestViewer.FovMode fovMode = tupledArg.Item2;
            double res = this.pixelSize;
            // Converts the pixel size into physical units. For example, s = (1000, 500) with
            // pixelSize 0.001 gives v2d = (1, 0.5), so the aspect ratio is 2.
            V2d v2d = new V2d(s) * res;
            double angle = 2.0 * Math.Atan(v2d.X / (2.0 * 0.5));
            // Expresses e as a fraction of the physical width. With e = 0.06 and width 1 from the
            // example above, p = 0.06.
            double p = e / v2d.X;
            // FovMode case tag 1 fixes the field of view at 60; any other case derives it from the
            // physical width through angle.
            double fov =
                fovMode.Tag == 1
                    ? 60.0
                    : 57.29577951308232 * angle;
            Trafo3d proj = FrustumModule.projTrafo(
                FrustumModule.perspective(fov, 0.25, 100.0, v2d.X / v2d.Y)
            );
            M44d m = proj.Forward;
            // The horizontal offset scales with shift. Continuing the example, shift 2 gives px =
            // 0.12, so m2 subtracts 0.06 from M02 and 0.12 from M03, and m3 adds the same amounts.
            double px = p * shift;
            M44d m2 = new(
                m.M00, m.M01, m.M02 - p, m.M03 - px,
                m.M10, m.M11, m.M12, m.M13,
                m.M20, m.M21, m.M22, m.M23,
                m.M30, m.M31, m.M32, m.M33
            );
            M44d m3 = new(
                m.M00, m.M01, m.M02 + p, m.M03 + px,
                m.M10, m.M11, m.M12, m.M13,
                m.M20, m.M21, m.M22, m.M23,
                m.M30, m.M31, m.M32, m.M33
            );
            // Each shifted matrix is stored with its own inverse, so the Trafo3d backward part
            // stays consistent with its forward matrix.
            return new[]
            {
                new Trafo3d(m3, m3.Inverse),
                new Trafo3d(m2, m2.Inverse),
                proj
            };
        }
    }
    /// <summary>
    /// Adds the given handler to the inner window's AfterRender event; AfterRenderUnsubscriber
    /// below removes one, so the pair can serve as add and remove functions for the same event.
    /// </summary>
    [Serializable]
    internal sealed class AfterRenderSubscriber : FSharpFunc<FSharpHandler<Unit>, Unit>
    {
        public VulkanStereoWindow win;
        [System.Diagnostics.DebuggerNonUserCode]
        internal AfterRenderSubscriber(VulkanStereoWindow win)
        {
            this.win = win;
        }
        public override Unit Invoke(FSharpHandler<Unit> eventDelegate)
        {
            ((IDelegateEvent<FSharpHandler<Unit>>)this.win.win.AfterRender).AddHandler(eventDelegate);
            return null;
        }
    }
    [Serializable]
    internal sealed class AfterRenderUnsubscriber : FSharpFunc<FSharpHandler<Unit>, Unit>
    {
        public VulkanStereoWindow win;
        [System.Diagnostics.DebuggerNonUserCode]
        internal AfterRenderUnsubscriber(VulkanStereoWindow win)
        {
            this.win = win;
        }
        public override Unit Invoke(FSharpHandler<Unit> eventDelegate)
        {
            ((IDelegateEvent<FSharpHandler<Unit>>)this.win.win.AfterRender).RemoveHandler(eventDelegate);
            return null;
        }
    }
    /// <summary>
    /// Adapts a curried sender/unit callback to the delegate shape of FSharpHandler&lt;Unit&gt;.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.Closure)]
    internal sealed class UnitEventForwarder
    {
        [System.Diagnostics.DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpFunc<object, FSharpFunc<Unit, Unit>> callback;
        public UnitEventForwarder(FSharpFunc<object, FSharpFunc<Unit, Unit>> callback)
        {
            this.callback = callback;
        }
        internal void Invoke(object delegateArg0, Unit delegateArg1)
        {
            FSharpFunc<object, Unit>.InvokeFast<Unit>(this.callback, delegateArg0, delegateArg1);
        }
    }
    /// <summary>
    /// Shared stateless factory that builds unit-event handlers through UnitEventForwarder,
    /// mirroring StringHandlerFactory.
    /// </summary>
    [Serializable]
    internal sealed class UnitHandlerFactory : FSharpFunc<FSharpFunc<object, FSharpFunc<Unit, Unit>>, FSharpHandler<Unit>>
    {
        [System.Diagnostics.DebuggerNonUserCode]
        internal UnitHandlerFactory()
        {
        }
        public override FSharpHandler<Unit> Invoke(FSharpFunc<object, FSharpFunc<Unit, Unit>> callback)
        {
            return new UnitEventForwarder(callback).Invoke;
        }
        internal static readonly UnitHandlerFactory Instance = new UnitHandlerFactory();
    }
    /// <summary>
    /// Applies the bool first and wraps the resulting string function in StringFuncAdapter, giving
    /// a curried bool-then-string function.
    /// </summary>
    [Serializable]
    internal sealed class BoolStringCurry : FSharpFunc<bool, FSharpFunc<string, Unit>>
    {
        [System.Diagnostics.DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpFunc<bool, FSharpFunc<string, Unit>> innerFunc;
        [System.Diagnostics.DebuggerNonUserCode]
        internal BoolStringCurry(FSharpFunc<bool, FSharpFunc<string, Unit>> innerFunc)
        {
            this.innerFunc = innerFunc;
        }
        public override FSharpFunc<string, Unit> Invoke(bool flag)
        {
            FSharpFunc<string, Unit> clo = this.innerFunc.Invoke(flag);
            return new StringFuncAdapter(clo);
        }
    }
    /// <summary>
    /// Prints one "%b -&gt; %s" line to standard output for a bool and a string. The printf format
    /// object is built anew on every call.
    /// </summary>
    [Serializable]
    internal sealed class BoolStringPrinter : OptimizedClosures.FSharpFunc<bool, string, Unit>
    {
        [System.Diagnostics.DebuggerNonUserCode]
        internal BoolStringPrinter()
        {
        }
        public override Unit Invoke(bool b, string s)
        {
            PrintfFormat<FSharpFunc<bool, FSharpFunc<string, Unit>>, TextWriter, Unit, Unit> tfprintln =
                new PrintfFormat<FSharpFunc<bool, FSharpFunc<string, Unit>>, TextWriter, Unit, Unit, Tuple<bool, string>>("%b -> %s");
            FSharpFunc<bool, FSharpFunc<string, Unit>> clo = PrintfModule.PrintFormatLineToTextWriter(Console.Out, tfprintln);
            return FSharpFunc<bool, string>.InvokeFast<Unit>(new BoolStringCurry(clo), b, s);
        }
        internal static readonly BoolStringPrinter Instance = new BoolStringPrinter();
    }
    /// <summary>
    /// Ignores the incoming optional position and re-applies the last recorded cursor name, so the
    /// cursor is set again whenever this handler is called.
    /// </summary>
    [Serializable]
    internal sealed class CursorPositionHandler : FSharpFunc<FSharpOption<V3d>, Unit>
    {
        public VulkanStereoWindow win;
        public TestViewer.AdaptiveModel settings;
        public FSharpRef<string> last;
        [System.Diagnostics.DebuggerNonUserCode]
        internal CursorPositionHandler(VulkanStereoWindow win, TestViewer.AdaptiveModel settings, FSharpRef<string> last)
        {
            this.win = win;
            this.settings = settings;
            this.last = last;
        }
        public override Unit Invoke(FSharpOption<V3d> _arg1)
        {
            TestViewerMain.ApplyCursor(this.win, this.settings, this.last, this.last.contents);
            return null;
        }
    }
    /// <summary>
    /// Attaches the given handler to the Offler instance's CursorChanged event;
    /// CursorChangedUnsubscriber below detaches it.
    /// </summary>
    [Serializable]
    internal sealed class CursorChangedSubscriber : FSharpFunc<FSharpHandler<string>, Unit>
    {
        public Offler.Offler offler;
        [System.Diagnostics.DebuggerNonUserCode]
        internal CursorChangedSubscriber(Offler.Offler offler)
        {
            this.offler = offler;
        }
        public override Unit Invoke(FSharpHandler<string> eventDelegate)
        {
            this.offler.CursorChanged += eventDelegate;
            return null;
        }
    }
    [Serializable]
    internal sealed class CursorChangedUnsubscriber : FSharpFunc<FSharpHandler<string>, Unit>
    {
        public Offler.Offler offler;
        [System.Diagnostics.DebuggerNonUserCode]
        internal CursorChangedUnsubscriber(Offler.Offler offler)
        {
            this.offler = offler;
        }
        public override Unit Invoke(FSharpHandler<string> eventDelegate)
        {
            this.offler.CursorChanged -= eventDelegate;
            return null;
        }
    }
    /// <summary>
    /// Maps a cursor name to a window cursor: "pointer" gives Hand, "default" gives Default, and
    /// any name not handled by the listed cases also falls back to Default after a warning.
    /// </summary>
    internal static void ApplyCursor(
    VulkanStereoWindow win,
    TestViewer.AdaptiveModel settings,
    FSharpRef<string> last,
    string a
    )
    {
        // The name is stored before the switch, so unrecognized names are also remembered and
        // replayed by CursorPositionHandler.
        last.contents = a;

        switch (a)
        {
            case "none":

                // With no cursor set in the model, the system cursor is restored. Otherwise it is
                // hidden only when the system-cursor setting is case 0; in any other case the
                // current cursor is left unchanged.
                if (settings._cursor_.GetValue(AdaptiveToken.Top) is null)
                {
                    win.win.Cursor = Aardvark.Application.Cursor.Default;
                }
                else if (settings._systemCursor_.GetValue(AdaptiveToken.Top).Tag ==
                /*tag value of the 0th case of the union*/ 0)
                {
                    win.win.Cursor = Aardvark.Application.Cursor.None;
                }
                return;
            case "pointer":
                win.win.Cursor = Aardvark.Application.Cursor.Hand;
                return;
            case "default":
                win.win.Cursor = Aardvark.Application.Cursor.Default;
                return;
            // Covers every name not listed above, so no name leaves the cursor in an undefined
            // state.
            default:
                PrintfModule.PrintFormatToStringThen(
                    Log.WriteWarn,
                    new PrintfFormat<FSharpFunc<string, Unit>, Unit, string, Unit, string>("strange cursor: %A")
                ).Invoke(a);
                win.win.Cursor = Aardvark.Application.Cursor.Default;
                return;

        }
    }

    /// <summary>
    /// Waits on the monitor l for the shared dirty flag and then resizes the Offler instance to the
    /// window's current render size. The caller must already hold the lock on l, because
    /// Monitor.Wait throws otherwise.
    /// </summary>
    [System.Diagnostics.DebuggerNonUserCode]
    internal static void ResizeOfflerWhenDirty(
      VulkanStereoWindow win,
      Offler.Offler offler,
      object l,
      FSharpRef<bool> dirty,
      Unit unitVar0)
    {
        // The loop re-checks the flag after each wakeup, so a wakeup without the flag set simply
        // waits again.
        while (!dirty.contents)
            Monitor.Wait(l);
        // Clearing the flag while still holding the lock means a resize request that arrives
        // during the resize sets it again and is handled on the next call.
        dirty.contents = false;

        var sizeGLFW = win.renderSize.GetValue(AdaptiveToken.Top);
        // Clamps each axis to at least one, so a minimized or zero-sized window never asks for an
        // empty Offler surface.
        V2i newSize = V2i.Max(V2i.II, sizeGLFW);
        // Resizing only on a real change avoids redundant Offler resizes and warning log lines
        // when the flag was set but the size stayed the same.
        if (newSize.X != offler.Width || newSize.Y != offler.Height)
        {
            PrintfModule.PrintFormatToStringThen(
                Log.WriteWarn,
                new PrintfFormat<FSharpFunc<V2i, Unit>, Unit, string, Unit, V2i>("resize: %A")
            ).Invoke(newSize);
            offler.Resize(newSize.X, newSize.Y);
        }

    }
}
