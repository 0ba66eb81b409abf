// Replacement for FSharp.Data.Adaptive's core: adaptive objects, out-of-date marking through output
// sets, evaluation tokens, transactions and change callbacks.
using System;
using System.Collections.Generic;
using Microsoft.FSharp.Core;

namespace FSharp.Data.Adaptive
{
    /// <summary>A node of the dependency graph: it knows whether it is out of date and who read it.</summary>
    public interface IAdaptiveObject
    {
        bool OutOfDate { get; }
        /// <summary>Registers a dependent that is marked when this object is marked.</summary>
        void AddOutput(IAdaptiveObject output);
        /// <summary>Marks this object and (once) everything that read it.</summary>
        void MarkOutdated();
    }

    /// <summary>
    /// Base of all adaptive objects. One global lock guards evaluation and marking. Marking sets the
    /// flag, tells the outputs and forgets them: a dependent registers again when it next reads.
    /// </summary>
    public abstract class AdaptiveObject : IAdaptiveObject
    {
        internal static readonly object Lock = new object();

        internal bool outOfDate = true;
        readonly HashSet<IAdaptiveObject> outputs = new HashSet<IAdaptiveObject>();

        public bool OutOfDate => outOfDate;

        public void AddOutput(IAdaptiveObject output)
        {
            lock (Lock) outputs.Add(output);
        }

        public void MarkOutdated()
        {
            lock (Lock)
            {
                if (outOfDate) return;
                outOfDate = true;
                Marked();
                var current = new IAdaptiveObject[outputs.Count];
                outputs.CopyTo(current);
                outputs.Clear();
                foreach (var o in current) o.MarkOutdated();
            }
        }

        /// <summary>Called (under the lock) when the object becomes out of date.</summary>
        protected virtual void Marked() { }

        /// <summary>
        /// Registers the token's caller as a dependent and runs <paramref name="compute"/> with a token
        /// naming this object when it is out of date.
        /// </summary>
        protected void EvaluateIfNeeded(AdaptiveToken token, Action<AdaptiveToken> compute)
        {
            lock (Lock)
            {
                if (token.Caller != null) outputs.Add(token.Caller);
                if (outOfDate)
                {
                    compute(new AdaptiveToken(this));
                    outOfDate = false;
                }
            }
        }
    }

    public sealed partial class AdaptiveToken
    {
        /// <summary>The adaptive object that reads with this token (null for Top).</summary>
        public IAdaptiveObject Caller { get; }

        public AdaptiveToken() { }
        public AdaptiveToken(IAdaptiveObject caller) { Caller = caller; }
    }

    /// <summary>
    /// Collects the objects changed inside a transaction; they are marked when it ends. Callbacks
    /// that observed marked values run after the marking.
    /// </summary>
    public sealed partial class Transaction
    {
        [ThreadStatic] static Transaction current;
        readonly List<IAdaptiveObject> changed = new List<IAdaptiveObject>();
        readonly List<Action> afterCommit = new List<Action>();

        /// <summary>Marks <paramref name="o"/> at the end of the running transaction, or now if none runs.</summary>
        public static void Mark(IAdaptiveObject o)
        {
            if (current != null) { current.changed.Add(o); return; }
            var t = new Transaction();
            t.changed.Add(o);
            t.Commit();
        }

        /// <summary>Runs <paramref name="a"/> once the running transaction is committed.</summary>
        internal static void AfterCommit(Action a)
        {
            if (current != null) current.afterCommit.Add(a);
            else a();
        }

        internal static T Run<T>(Func<T> f)
        {
            if (current != null) return f();
            var t = new Transaction();
            current = t;
            try { return f(); }
            finally
            {
                current = null;
                t.Commit();
            }
        }

        void Commit()
        {
            current = this;
            try
            {
                lock (AdaptiveObject.Lock)
                    foreach (var o in changed) o.MarkOutdated();
            }
            finally { current = null; }
            // Callbacks run outside the transaction, so a callback that changes values starts its own.
            foreach (var a in afterCommit) a();
        }
    }

    [CompilationMapping(SourceConstructFlags.Module)]
    public static partial class TransactionModule
    {
        /// <summary>Runs <paramref name="f"/> in a transaction; its changes propagate when it returns.</summary>
        public static T transact<T>(FSharpFunc<Unit, T> f) => Transaction.Run(() => f.Invoke(null));
    }

    /// <summary>
    /// Calls a function with the value now and again after every transaction in which the value changed,
    /// until disposed.
    /// </summary>
    internal sealed class AdaptiveCallback<T> : AdaptiveObject, IDisposable
    {
        readonly IAdaptiveValue<T> value;
        readonly Action<T> action;
        bool disposed, scheduled;

        internal AdaptiveCallback(IAdaptiveValue<T> value, Action<T> action)
        {
            this.value = value;
            this.action = action;
            Run();
        }

        protected override void Marked()
        {
            if (scheduled || disposed) return;
            scheduled = true;
            Transaction.AfterCommit(Run);
        }

        void Run()
        {
            T v;
            lock (Lock)
            {
                scheduled = false;
                if (disposed) return;
                outOfDate = false;
                v = value.GetValue(new AdaptiveToken(this));
            }
            action(v);
        }

        public void Dispose() { lock (Lock) disposed = true; }
    }
}
