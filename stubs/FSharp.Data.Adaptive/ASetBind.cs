// Replacement for FSharp.Data.Adaptive's ASet.bind and IAdaptiveObject.AddMarkingCallback: the members the level-of-detail renderer calls.
using System;
using FSharp.Data.Traceable;
using Microsoft.FSharp.Core;

namespace FSharp.Data.Adaptive
{
    public static partial class ASetModule
    {
        /// <summary>The set that f makes of the value; a new set is made only when the value changed (by Equals).</summary>
        public static IAdaptiveHashSet<B> bind<A, B>(FSharpFunc<A, IAdaptiveHashSet<B>> f, IAdaptiveValue<A> value) => new BindSet<A, B>(f, value);
    }

    internal sealed class BindSet<A, B> : IAdaptiveHashSet<B>
    {
        readonly FSharpFunc<A, IAdaptiveHashSet<B>> f;
        readonly IAdaptiveValue<A> value;

        internal BindSet(FSharpFunc<A, IAdaptiveHashSet<B>> f, IAdaptiveValue<A> value) { this.f = f; this.value = value; }

        public IAdaptiveValue<FSharpHashSet<B>> Content => throw new NotSupportedException("bind sets are read through readers");
        public FSharpOption<History<CountingHashSet<B>, FSharpHashSetDelta<B>>> History => null;
        public bool IsConstant => false;
        public IOpReader<CountingHashSet<B>, FSharpHashSetDelta<B>> GetReader() => new Reader(this);

        /// <summary>Reads the current inner set through its own reader; switching sets reports the difference.</summary>
        sealed class Reader : IOpReader<CountingHashSet<B>, FSharpHashSetDelta<B>>
        {
            readonly BindSet<A, B> set;
            readonly LastResult<A, IOpReader<CountingHashSet<B>, FSharpHashSetDelta<B>>> inner;
            public CountingHashSet<B> State { get; private set; } = CountingHashSet<B>.Empty;

            internal Reader(BindSet<A, B> set)
            {
                this.set = set;
                inner = new LastResult<A, IOpReader<CountingHashSet<B>, FSharpHashSetDelta<B>>>(a => set.f.Invoke(a).GetReader());
            }

            public FSharpHashSetDelta<B> GetChanges(AdaptiveToken token)
            {
                lock (this)
                {
                    var reader = inner.Get(set.value.GetValue(token));
                    reader.GetChanges(token);
                    var delta = FSharpHashSetDelta<B>.Differentiate(State, reader.State);
                    State = new CountingHashSet<B>(reader.State);
                    return delta;
                }
            }
        }
    }

    public static partial class AdaptiveObjectExtensions
    {
        /// <summary>Calls f each time the object is marked out of date, until disposed.</summary>
        public static IDisposable AddMarkingCallback(this IAdaptiveObject o, FSharpFunc<Unit, Unit> f) => new MarkingCallback(o, f);
    }

    /// <summary>Registered as an output of the object; a mark calls back and registers again for the next one.</summary>
    internal sealed class MarkingCallback : IAdaptiveObject, IDisposable
    {
        readonly IAdaptiveObject target;
        readonly FSharpFunc<Unit, Unit> f;
        bool disposed;

        internal MarkingCallback(IAdaptiveObject target, FSharpFunc<Unit, Unit> f)
        {
            this.target = target; this.f = f;
            target.AddOutput(this);
        }

        public bool OutOfDate => false;
        public void AddOutput(IAdaptiveObject output) { }

        public void MarkOutdated()
        {
            if (disposed) return;
            f.Invoke(null);
            target.AddOutput(this);
        }

        public void Dispose() => disposed = true;
    }
}
