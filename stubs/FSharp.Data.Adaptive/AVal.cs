// Replacement for FSharp.Data.Adaptive's adaptive values: aval, cval, the AVal module and shallow equality.
using System;
using System.Collections.Generic;
using Microsoft.FSharp.Core;

namespace FSharp.Data.Adaptive
{
    /// <summary>An adaptive value of a type known at run time.</summary>
    public interface IAdaptiveValue : IAdaptiveObject
    {
        Type ContentType { get; }
        object GetValueUntyped(AdaptiveToken token);
    }

    public interface IAdaptiveValue<T> : IAdaptiveValue
    {
        T GetValue(AdaptiveToken token);
    }

    /// <summary>A value computed from a function of a token; recomputed when something it read changed.</summary>
    public class AdaptiveValue<T> : AdaptiveObject, IAdaptiveValue<T>
    {
        readonly Func<AdaptiveToken, T> compute;
        T cache;

        public AdaptiveValue(Func<AdaptiveToken, T> compute) { this.compute = compute; }

        public Type ContentType => typeof(T);
        public object GetValueUntyped(AdaptiveToken token) => GetValue(token);

        public T GetValue(AdaptiveToken token)
        {
            lock (Lock)
            {
                EvaluateIfNeeded(token, t => cache = compute(t));
                return cache;
            }
        }
    }

    /// <summary>A changeable input cell. Setting a different value marks its readers.</summary>
    public sealed partial class ChangeableValue<T> : AdaptiveObject, IAdaptiveValue<T>
    {
        T value;

        public ChangeableValue(T value) { this.value = value; }

        public Type ContentType => typeof(T);
        public object GetValueUntyped(AdaptiveToken token) => GetValue(token);

        public T Value
        {
            get { lock (Lock) return value; }
            set
            {
                lock (Lock)
                {
                    if (EqualityComparer<T>.Default.Equals(this.value, value)) return;
                    this.value = value;
                }
                Transaction.Mark(this);
            }
        }

        public T GetValue(AdaptiveToken token)
        {
            lock (Lock)
            {
                EvaluateIfNeeded(token, _ => { });
                return value;
            }
        }
    }

    [CompilationMapping(SourceConstructFlags.Module)]
    public static partial class AValModule
    {
        public static IAdaptiveValue<T> constant<T>(T value) => new AdaptiveValue<T>(_ => value);

        public static IAdaptiveValue<T> custom<T>(FSharpFunc<AdaptiveToken, T> compute) => new AdaptiveValue<T>(compute.Invoke);

        /// <summary>The mapping runs again only when an input changed (shallow equality, as for each map below).</summary>
        public static IAdaptiveValue<B> map<A, B>(FSharpFunc<A, B> f, IAdaptiveValue<A> a)
        {
            var last = new LastResult<A, B>(f.Invoke, ShallowEqualityComparer<A>.ShallowEquals);
            return new AdaptiveValue<B>(t => last.Get(a.GetValue(t)));
        }

        public static IAdaptiveValue<C> map2<A, B, C>(FSharpFunc<A, FSharpFunc<B, C>> f, IAdaptiveValue<A> a, IAdaptiveValue<B> b)
        {
            var last = new LastResult<Tuple<A, B>, C>(x => FSharpFunc<A, B>.InvokeFast(f, x.Item1, x.Item2),
                (x, y) => ShallowEqualityComparer<A>.ShallowEquals(x.Item1, y.Item1) && ShallowEqualityComparer<B>.ShallowEquals(x.Item2, y.Item2));
            return new AdaptiveValue<C>(t => last.Get(Tuple.Create(a.GetValue(t), b.GetValue(t))));
        }

        public static IAdaptiveValue<D> map3<A, B, C, D>(FSharpFunc<A, FSharpFunc<B, FSharpFunc<C, D>>> f, IAdaptiveValue<A> a, IAdaptiveValue<B> b, IAdaptiveValue<C> c)
        {
            var last = new LastResult<Tuple<A, B, C>, D>(x => FSharpFunc<A, B>.InvokeFast(f, x.Item1, x.Item2, x.Item3),
                (x, y) => ShallowEqualityComparer<A>.ShallowEquals(x.Item1, y.Item1) && ShallowEqualityComparer<B>.ShallowEquals(x.Item2, y.Item2) && ShallowEqualityComparer<C>.ShallowEquals(x.Item3, y.Item3));
            return new AdaptiveValue<D>(t => last.Get(Tuple.Create(a.GetValue(t), b.GetValue(t), c.GetValue(t))));
        }

        /// <summary>The inner value is rebuilt only when the outer input changed (by Equals).</summary>
        public static IAdaptiveValue<B> bind<A, B>(FSharpFunc<A, IAdaptiveValue<B>> f, IAdaptiveValue<A> a)
        {
            var last = new LastResult<A, IAdaptiveValue<B>>(f.Invoke);
            return new AdaptiveValue<B>(t => last.Get(a.GetValue(t)).GetValue(t));
        }
    }

    /// <summary>Caches a function's result for the last input (compared with Equals, or the given equality).</summary>
    internal sealed class LastResult<A, B>
    {
        readonly Func<A, B> f;
        readonly Func<A, A, bool> equal;
        bool has;
        A input;
        B output;

        internal LastResult(Func<A, B> f, Func<A, A, bool> equal = null) { this.f = f; this.equal = equal ?? EqualityComparer<A>.Default.Equals; }

        internal B Get(A a)
        {
            if (!has || !equal(a, input))
            {
                input = a;
                output = f(a);
                has = true;
            }
            return output;
        }
    }

    public static partial class AdaptiveValueExtensions
    {
        /// <summary>
        /// Calls <paramref name="f"/> with the current value and again after each transaction that
        /// changed it; disposing the result stops it.
        /// </summary>
        public static IDisposable AddCallback<T>(this IAdaptiveValue<T> value, FSharpFunc<T, Unit> f) =>
            new AdaptiveCallback<T>(value, v => f.Invoke(v));
    }

    /// <summary>Reference equality for reference types, value equality otherwise.</summary>
    public static class ShallowEqualityComparer<T>
    {
        public static bool ShallowEquals(T a, T b) =>
            typeof(T).IsValueType ? EqualityComparer<T>.Default.Equals(a, b) : ReferenceEquals(a, b);
    }
}
