using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Aardvark.Base;
using Aardvark.Base.IL;
using Microsoft.FSharp.Core;
using static Aardvark.Base.IL.Frontend;
using Step = Microsoft.FSharp.Core.FSharpFunc<Aardvark.Base.IL.Frontend.CodeGenState, System.Tuple<Aardvark.Base.IL.Frontend.CodeGenState, Microsoft.FSharp.Core.Unit>>;
using StepFactory = Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.FSharpFunc<Aardvark.Base.IL.Frontend.CodeGenState, System.Tuple<Aardvark.Base.IL.Frontend.CodeGenState, Microsoft.FSharp.Core.Unit>>>;

namespace Aardvark.Volumes
{
    /// <summary>How the bricks of a store lie on disk: raw, or each compressed with LZ4.</summary>
    public enum VolumeCompression
    {
        None = 0,
        LZ4 = 1
    }

    public static partial class VolumeStoreUtils
    {
        /// <summary>
        /// Reads one struct of T's marshalled size from the stream's current position. A stream that
        /// ends before that many bytes throws StreamTooShort.
        /// </summary>
        public static T ReadStruct<T>(Stream s) where T : struct
        {
            var size = Marshal.SizeOf(typeof(T));
            var buffer = new byte[size];
            var read = 0;
            while (read < size)
            {
                var n = s.Read(buffer, read, size - read);
                if (n <= 0) throw new StreamTooShort();
                read += n;
            }
            var h = GCHandle.Alloc(buffer, GCHandleType.Pinned);
            try { return (T)Marshal.PtrToStructure(h.AddrOfPinnedObject(), typeof(T)); }
            finally { h.Free(); }
        }

        /// <summary>
        /// Writes the struct with its marshalled size, so readers with ReadStruct get it back.
        /// </summary>
        public static void WriteStruct<T>(Stream s, T value) where T : struct
        {
            var size = Marshal.SizeOf(typeof(T));
            var buffer = new byte[size];
            var h = GCHandle.Alloc(buffer, GCHandleType.Pinned);
            try { Marshal.StructureToPtr(value, h.AddrOfPinnedObject(), false); }
            finally { h.Free(); }
            s.Write(buffer, 0, size);
        }

        /// <summary>
        /// Calls f with every element of the tensor and its coordinate (x, y, z, channel).
        /// </summary>
        public static void iteri<a>(NativeTensor4<a> t, FSharpFunc<a, FSharpFunc<V4i, Unit>> f)
        {
            var s = t.Size;
            for (int w = 0; w < s.W; w++)
                for (int z = 0; z < s.Z; z++)
                    for (int y = 0; y < s.Y; y++)
                        for (int x = 0; x < s.X; x++)
                            FSharpFunc<a, V4i>.InvokeFast(f, t[x, y, z, w], new V4i(x, y, z, w));
        }

        [CompilationMapping(SourceConstructFlags.Module)]
        public static class NativeVolume
        {
            /// <summary>Copies src into dst; both views must have the same size.</summary>
            public static void copyFast<T>(NativeVolume<T> src, NativeVolume<T> dst) => src.CopyTo(dst);
        }

        [CompilationMapping(SourceConstructFlags.Module)]
        public static class NativeTensor4
        {
            /// <summary>Copies src into dst; both views must have the same size.</summary>
            public static void copyFast<T>(NativeTensor4<T> src, NativeTensor4<T> dst) => src.CopyTo(dst);
        }

        [CompilationMapping(SourceConstructFlags.Module)]
        public static class Array
        {
            /// <summary>
            /// Resamples a histogram to count bins: each new bin takes the linear interpolation of
            /// the old bins around its centre.
            /// </summary>
            public static double[] downSample(int count, double[] arr)
            {
                var dst = new Vector<double>(count);
                NativeVector<double>.Using(new Vector<double>(arr), new App.TextureAtlas.BrickClosures.VectorUsingBlitter(dst));
                return dst.Data;
            }
        }

        [CompilationMapping(SourceConstructFlags.Module)]
        public static class Sorting
        {
            /// <summary>Sorts the axes by delta, ascending, carrying the sizes along.</summary>
            public static ValueTuple<V3l, V3l> sort3l(V3l delta, V3l size)
            {
                var d = new[] { delta.X, delta.Y, delta.Z };
                var s = new[] { size.X, size.Y, size.Z };
                System.Array.Sort(d, s);
                return new ValueTuple<V3l, V3l>(new V3l(d), new V3l(s));
            }

            public static ValueTuple<V4l, V4l> sort4l(V4l delta, V4l size)
            {
                var d = new[] { delta.X, delta.Y, delta.Z, delta.W };
                var s = new[] { size.X, size.Y, size.Z, size.W };
                System.Array.Sort(d, s);
                return new ValueTuple<V4l, V4l>(new V4l(d), new V4l(s));
            }
        }

        /// <summary>Picks a when t is below one half, else b: interpolation for types without a Lerper overload.</summary>
        [Serializable]
        internal sealed class NearestLerp<a> : OptimizedClosures.FSharpFunc<double, a, a, a>
        {
            internal static readonly NearestLerp<a> Instance = new NearestLerp<a>();
            public override a Invoke(double t, a x, a y) => t < 0.5 ? x : y;
        }

        /// <summary>Like NearestLerp, but an empty (default) endpoint yields the other one, as LerperFilterNan does for zeros.</summary>
        [Serializable]
        internal sealed class NearestFilterNanLerp<a> : OptimizedClosures.FSharpFunc<double, a, a, a>
        {
            internal static readonly NearestFilterNanLerp<a> Instance = new NearestFilterNanLerp<a>();
            public override a Invoke(double t, a x, a y)
            {
                if (EqualityComparer<a>.Default.Equals(x, default(a))) return y;
                if (EqualityComparer<a>.Default.Equals(y, default(a))) return x;
                return t < 0.5 ? x : y;
            }
        }

        /// <summary>Runs a factory's steps in order: each step, then what the factory makes of its unit.</summary>
        [Serializable]
        internal sealed class StepSequence : Step
        {
            public Step[] Steps;
            internal StepSequence(params Step[] steps) { Steps = steps; }
            public override Tuple<CodeGenState, Unit> Invoke(CodeGenState s)
            {
                var r = Tuple.Create(s, (Unit)null);
                foreach (var step in Steps) r = step.Invoke(r.Item1);
                return r;
            }
        }

        /// <summary>Emits ldarg 0, ldarg 1, ldarg 2, call of the Lerper overload, ret.</summary>
        [Serializable]
        internal sealed class LerpMethodCall : StepFactory
        {
            public MethodInfo method;
            internal LerpMethodCall(MethodInfo method) { this.method = method; }
            public override Step Invoke(Unit unitVar) =>
                new StepSequence(IL.ldarg(0), IL.ldarg(1), IL.ldarg(2), IL.call(method), IL.ret);
        }

        [Serializable]
        internal sealed class LerpMethodCallWrapper : Step
        {
            public StepFactory step;
            internal LerpMethodCallWrapper(StepFactory step) { this.step = step; }
            public override Tuple<CodeGenState, Unit> Invoke(CodeGenState s) => FSharpFunc<Unit, CodeGenState>.InvokeFast(step, null, s);
        }

        /// <summary>Emits the same call sequence for the LerperFilterNan overload.</summary>
        [Serializable]
        internal sealed class FilterNanMethodCall : StepFactory
        {
            public MethodInfo method;
            internal FilterNanMethodCall(MethodInfo method) { this.method = method; }
            public override Step Invoke(Unit unitVar) =>
                new StepSequence(IL.ldarg(0), IL.ldarg(1), IL.ldarg(2), IL.call(method), IL.ret);
        }

        [Serializable]
        internal sealed class FilterNanMethodCallWrapper : Step
        {
            public StepFactory step;
            internal FilterNanMethodCallWrapper(StepFactory step) { this.step = step; }
            public override Tuple<CodeGenState, Unit> Invoke(CodeGenState s) => FSharpFunc<Unit, CodeGenState>.InvokeFast(step, null, s);
        }

        /// <summary>
        /// Body of min(t, a, b): t at most 0.05 gives a, t at least 0.95 gives b, otherwise the smaller
        /// of a and b.
        /// </summary>
        [Serializable]
        internal sealed class MinCodeGen : StepFactory
        {
            public Label FirstLabel;
            public Label SecondLabel;
            internal MinCodeGen(Label a, Label b) { FirstLabel = a; SecondLabel = b; }
            public override Step Invoke(Unit unitVar) =>
                new StepSequence(
                    IL.ldarg(0), IL.ldconst(0.05), IL.jmp(JumpCondition.LessOrEqual).Invoke(FirstLabel),
                    IL.ldarg(0), IL.ldconst(0.95), IL.jmp(JumpCondition.GreaterOrEqual).Invoke(SecondLabel),
                    IL.ldarg(1), IL.ldarg(2), IL.jmp(JumpCondition.Less).Invoke(FirstLabel),
                    IL.mark(SecondLabel), IL.ldarg(2), IL.ret,
                    IL.mark(FirstLabel), IL.ldarg(1), IL.ret);
        }

        [Serializable]
        internal sealed class MinCodeGenWrapper : Step
        {
            public StepFactory step;
            internal MinCodeGenWrapper(StepFactory step) { this.step = step; }
            public override Tuple<CodeGenState, Unit> Invoke(CodeGenState s) => FSharpFunc<Unit, CodeGenState>.InvokeFast(step, null, s);
        }

        internal sealed partial class LabelPairStep
        {
            public Label FirstLabel;
            public Label SecondLabel;
        }

        /// <summary>
        /// Tail of the max body, with a and b on the stack: a below b jumps to the b-label; otherwise
        /// a is returned. The two labels return a and b.
        /// </summary>
        [Serializable]
        internal sealed class JumpLessStep : StepFactory
        {
            public Label FirstLabel;
            public Label SecondLabel;
            internal JumpLessStep(Label a, Label b) { FirstLabel = a; SecondLabel = b; }
            public override Step Invoke(Unit unitVar) =>
                new StepSequence(
                    IL.jmp(JumpCondition.Less).Invoke(SecondLabel),
                    IL.mark(FirstLabel), IL.ldarg(1), IL.ret,
                    IL.mark(SecondLabel), IL.ldarg(2), IL.ret);
        }

        /// <summary>Emits load, then the code of next.</summary>
        [Serializable]
        internal sealed class BindReturnJumpStep : Step
        {
            public StepFactory FirstAction;
            public Step SecondAction;
            internal BindReturnJumpStep(StepFactory f, Step m) { FirstAction = f; SecondAction = m; }
            public override Tuple<CodeGenState, Unit> Invoke(CodeGenState s) =>
                StateMonad.State.bind<Unit, CodeGenState, Unit>(FirstAction, SecondAction, s);
        }

        /// <summary>The compare-and-jump chain of the max body that follows the first ldarg 0.</summary>
        [Serializable]
        internal sealed class LabelCodeThunk : StepFactory
        {
            public Label FirstLabel;
            public Label SecondLabel;
            internal LabelCodeThunk(Label a, Label b) { FirstLabel = a; SecondLabel = b; }
            public override Step Invoke(Unit unitVar) => new LabelledConst05Step(FirstLabel, SecondLabel).Invoke(unitVar);
        }

        /// <summary>Emits load, then the label code.</summary>
        [Serializable]
        internal sealed class CodeGenSequence : Step
        {
            public StepFactory FirstAction;
            public Step SecondAction;
            internal CodeGenSequence(StepFactory f, Step m) { FirstAction = f; SecondAction = m; }
            public override Tuple<CodeGenState, Unit> Invoke(CodeGenState s) =>
                StateMonad.State.bind<Unit, CodeGenState, Unit>(FirstAction, SecondAction, s);
        }
    }

    [CompilationMapping(SourceConstructFlags.Module)]
    public static class TaskModule
    {
        /// <summary>A task that completes with f of t's result, and faults when t or f does.</summary>
        public static Task<b> map<a, b>(FSharpFunc<a, b> f, Task<a> t) =>
            t.ContinueWith(x => f.Invoke(x.Result), TaskContinuationOptions.ExecuteSynchronously).Unwrap2();

        static Task<b> Unwrap2<b>(this Task<b> t)
        {
            var tcs = new TaskCompletionSource<b>();
            t.ContinueWith(x =>
            {
                if (x.IsFaulted)
                {
                    var e = x.Exception.InnerException;
                    if (e is AggregateException ae && ae.InnerExceptions.Count == 1) e = ae.InnerException;
                    tcs.SetException(e);
                }
                else if (x.IsCanceled) tcs.SetCanceled();
                else tcs.SetResult(x.Result);
            }, TaskContinuationOptions.ExecuteSynchronously);
            return tcs.Task;
        }
    }

    /// <summary>Visitor that a VolumeStream hands its element type to.</summary>
    public abstract class VolumeStreamVisitor<R>
    {
        public abstract R Visit<T>(VolumeStream<T> stream) where T : unmanaged;
    }
}
