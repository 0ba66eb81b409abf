// Replacement for Aardvark's Proc, ProcList and ThreadPool (in FSharp.Data.Adaptive, as the code names them): continuation-passing jobs that really run, emit messages, report faults and can be cancelled.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;

namespace FSharp.Data.Adaptive
{
    /// <summary>What a running proc carries: the token that cancels it.</summary>
    public sealed partial class ProcState
    {
        public readonly CancellationToken CancellationToken;
        public ProcState(CancellationToken ct) { CancellationToken = ct; }
    }

    /// <summary>Outcome of a proc step: a value, a fault or cancellation.</summary>
    public abstract partial class ProcResult<a>
    {
        public sealed class Value : ProcResult<a> { public readonly a Item; public Value(a item) { Item = item; } }
        public sealed class Faulted : ProcResult<a> { public readonly Exception Item; public Faulted(Exception item) { Item = item; } }
        public sealed class Cancelled : ProcResult<a> { }
        public static ProcResult<a> NewValue(a v) => new Value(v);
        public static ProcResult<a> NewFaulted(Exception e) => new Faulted(e);
        public static readonly ProcResult<a> CancelledResult = new Cancelled();
        public bool IsValue => this is Value;
        public bool IsFaulted => this is Faulted;
        public bool IsCancelled => this is Cancelled;
    }

    /// <summary>A job in continuation-passing style: given a state and a continuation for its result, it runs and yields the final answer r.</summary>
    public sealed partial class Proc<a, r>
    {
        internal readonly FSharpFunc<ProcState, FSharpFunc<FSharpFunc<ProcResult<a>, r>, r>> run;
        public Proc(FSharpFunc<ProcState, FSharpFunc<FSharpFunc<ProcResult<a>, r>, r>> run) { this.run = run; }
        internal Proc(Func<ProcState, FSharpFunc<ProcResult<a>, r>, r> run)
            : this(new Fun2<a, r>(run)) { }

        public r ContinueWith(ProcState s, FSharpFunc<ProcResult<a>, r> cont)
        {
            if (s.CancellationToken.IsCancellationRequested) return cont.Invoke(ProcResult<a>.CancelledResult);
            return FSharpFunc<ProcState, FSharpFunc<ProcResult<a>, r>>.InvokeFast(run, s, cont);
        }

        sealed class Fun2<x, y> : OptimizedClosures.FSharpFunc<ProcState, FSharpFunc<ProcResult<x>, y>, y>
        {
            readonly Func<ProcState, FSharpFunc<ProcResult<x>, y>, y> f;
            public Fun2(Func<ProcState, FSharpFunc<ProcResult<x>, y>, y> f) { this.f = f; }
            public override y Invoke(ProcState s, FSharpFunc<ProcResult<x>, y> k) => f(s, k);
        }
    }

    public static partial class Proc
    {
        public static Proc<a, r> Create<a, r>(a value) => new Proc<a, r>((s, k) => k.Invoke(ProcResult<a>.NewValue(value)));

        public static Proc<b, r> Bind<a, r, b>(Proc<a, r> m, FSharpFunc<a, Proc<b, r>> f) =>
            new Proc<b, r>((s, k) => m.ContinueWith(s, FSharpFunc<ProcResult<a>, r>.FromConverter(res =>
            {
                if (res is ProcResult<a>.Value v)
                {
                    Proc<b, r> next;
                    try { next = f.Invoke(v.Item); }
                    catch (Exception e) { return k.Invoke(ProcResult<b>.NewFaulted(e)); }
                    return next.ContinueWith(s, k);
                }
                if (res is ProcResult<a>.Faulted ft) return k.Invoke(ProcResult<b>.NewFaulted(ft.Item));
                return k.Invoke(ProcResult<b>.CancelledResult);
            })));

        /// <summary>Continues on a new background thread; the caller gets the default answer at once.</summary>
        public static Proc<Unit, r> SwitchToNewThread<r>() => new Proc<Unit, r>((s, k) =>
        {
            var t = new Thread(() => k.Invoke(ProcResult<Unit>.NewValue(null))) { IsBackground = true };
            t.Start();
            return default(r);
        });

        public static Proc<Unit, Unit> SwitchToNewThread() => SwitchToNewThread<Unit>();
    }

    public partial class ProcBuilder
    {
        public Proc<a, r> Delay<a, r>(FSharpFunc<Unit, Proc<a, r>> f) => new Proc<a, r>((s, k) =>
        {
            Proc<a, r> p;
            try { p = f.Invoke(null); }
            catch (Exception e) { return k.Invoke(ProcResult<a>.NewFaulted(e)); }
            return p.ContinueWith(s, k);
        });

        /// <summary>
        /// On a fault the handler's proc runs and the whole job ends there with the default answer
        /// (unit); a handler that raises faults the job with its exception.
        /// </summary>
        public Proc<a, r> TryWith<a, r>(Proc<a, r> m, FSharpFunc<Exception, Proc<Unit, Unit>> handler) => new Proc<a, r>((s, k) =>
            m.ContinueWith(s, FSharpFunc<ProcResult<a>, r>.FromConverter(res =>
            {
                if (res is ProcResult<a>.Faulted ft)
                {
                    Proc<Unit, Unit> onFault;
                    try { onFault = handler.Invoke(ft.Item); }
                    catch (Exception e) { return k.Invoke(ProcResult<a>.NewFaulted(e)); }
                    onFault.ContinueWith(s, FSharpFunc<ProcResult<Unit>, Unit>.FromConverter(_ => null));
                    return default(r);
                }
                return k.Invoke(res);
            })));
    }

    [CompilationMapping(SourceConstructFlags.Module)]
    public static partial class ProcBuilderModule
    {
        public static readonly ProcBuilder proc = new ProcBuilder();
    }

    /// <summary>One step of a message list: the end, or a message and the rest.</summary>
    public abstract partial class ProcListValue<a, r>
    {
        public sealed class Cons : ProcListValue<a, r>
        {
            public readonly a Item1;
            public readonly ProcList<a, r> Item2;
            public Cons(a item1, ProcList<a, r> item2) { Item1 = item1; Item2 = item2; }
        }
        sealed class NilCase : ProcListValue<a, r> { }
        public static readonly ProcListValue<a, r> Nil = new NilCase();
        public static ProcListValue<a, r> NewCons(a head, ProcList<a, r> tail) => new Cons(head, tail);
        public bool IsNil => !(this is Cons);
    }

    /// <summary>A lazily produced list of messages, each step a proc.</summary>
    public sealed partial class ProcList<a, r>
    {
        public readonly Proc<ProcListValue<a, r>, r> run;
        public ProcList(Proc<ProcListValue<a, r>, r> run) { this.run = run; }
        public static ProcList<a, r> Empty => new ProcList<a, r>(Proc.Create<ProcListValue<a, r>, r>(ProcListValue<a, r>.Nil));

        /// <summary>
        /// Runs the list: every message goes to onMessage, in order. The task ends when the list ends,
        /// faults (the task faults) or is cancelled through ct.
        /// </summary>
        public Task Start(Action<a> onMessage, CancellationToken ct)
        {
            var tcs = new TaskCompletionSource<Unit>();
            var state = new ProcState(ct);
            void Step(ProcList<a, r> list) =>
                list.run.ContinueWith(state, FSharpFunc<ProcResult<ProcListValue<a, r>>, r>.FromConverter(res =>
                {
                    if (res is ProcResult<ProcListValue<a, r>>.Value v)
                    {
                        if (v.Item is ProcListValue<a, r>.Cons c)
                        {
                            try { onMessage(c.Item1); }
                            catch (Exception e) { tcs.TrySetException(e); return default(r); }
                            Step(c.Item2);
                        }
                        else tcs.TrySetResult(null);
                    }
                    else if (res is ProcResult<ProcListValue<a, r>>.Faulted f) tcs.TrySetException(f.Item);
                    else tcs.TrySetCanceled();
                    return default(r);
                }));
            Step(this);
            return tcs.Task;
        }
    }

    public partial class ProcListBuilder { }

    /// <summary>The module holding the proc-list builder.</summary>
    [CompilationMapping(SourceConstructFlags.Module)]
    public static partial class ProcListBuilderModule
    {
        public static readonly ProcListBuilder proclist = new ProcListBuilder();
    }

    [CompilationMapping(SourceConstructFlags.Module)]
    public static partial class ProcListModule
    {
        public static ProcList<a, r> delay<a, r>(FSharpFunc<Unit, ProcList<a, r>> f) =>
            new ProcList<a, r>(ProcBuilderModule.proc.Delay(FSharpFunc<Unit, Proc<ProcListValue<a, r>, r>>.FromConverter(_ => f.Invoke(null).run)));

        public static ProcList<a, r> single<a, r>(a value) =>
            new ProcList<a, r>(Proc.Create<ProcListValue<a, r>, r>(ProcListValue<a, r>.NewCons(value, ProcList<a, r>.Empty)));

        /// <summary>Runs m, then the list that f makes of its value.</summary>
        public static ProcList<b, r> bind<x, b, r>(FSharpFunc<x, ProcList<b, r>> f, Proc<x, r> m) =>
            new ProcList<b, r>(Proc.Bind(m, FSharpFunc<x, Proc<ProcListValue<b, r>, r>>.FromConverter(v => f.Invoke(v).run)));

        public static ProcList<b, r> map<a, b, r>(FSharpFunc<a, b> f, ProcList<a, r> list) =>
            new ProcList<b, r>(Proc.Bind(list.run, FSharpFunc<ProcListValue<a, r>, Proc<ProcListValue<b, r>, r>>.FromConverter(v =>
                v is ProcListValue<a, r>.Cons c
                    ? Proc.Create<ProcListValue<b, r>, r>(ProcListValue<b, r>.NewCons(f.Invoke(c.Item1), map(f, c.Item2)))
                    : Proc.Create<ProcListValue<b, r>, r>(ProcListValue<b, r>.Nil))));
    }

    /// <summary>The running jobs of a model, by id; the program starts those it has not seen and cancels those that left.</summary>
    public sealed partial class ThreadPool<a> : IEquatable<ThreadPool<a>>
    {
        public readonly IReadOnlyDictionary<string, ProcList<a, Unit>> Store;
        public ThreadPool(IReadOnlyDictionary<string, ProcList<a, Unit>> store) { Store = store; }
        public static ThreadPool<a> Empty => new ThreadPool<a>(new Dictionary<string, ProcList<a, Unit>>());
        public bool IsEmpty => Store.Count == 0;
        public bool Equals(ThreadPool<a> o) => !(o is null) && (ReferenceEquals(Store, o.Store) || (Store.Count == 0 && o.Store.Count == 0));
        public override bool Equals(object o) => Equals(o as ThreadPool<a>);
        public override int GetHashCode() => Store.Count;
    }

    [CompilationMapping(SourceConstructFlags.Module)]
    public static partial class ThreadPoolModule
    {
        public static ThreadPool<a> start<a>(ProcList<a, Unit> proc, ThreadPool<a> pool)
        {
            var d = new Dictionary<string, ProcList<a, Unit>>();
            foreach (var kv in pool.Store) d[kv.Key] = kv.Value;
            d[Guid.NewGuid().ToString()] = proc;
            return new ThreadPool<a>(d);
        }

        public static ThreadPool<b> map<a, b>(FSharpFunc<a, b> f, ThreadPool<a> pool)
        {
            var d = new Dictionary<string, ProcList<b, Unit>>();
            foreach (var kv in pool.Store) d[kv.Key] = ProcListModule.map(f, kv.Value);
            return new ThreadPool<b>(d);
        }
    }
}
