// Replacement for FSharp.Data.Adaptive (minimal part needed by the renderer/window stand-ins; to be
// reconciled with the full replacement): IAdaptiveObject, IAdaptiveValue(<T>), ChangeableValue<T>, AVal.constant/map/map2, transact.
using System;
using Microsoft.FSharp.Core;

namespace FSharp.Data.Adaptive
{
    public partial interface IAdaptiveObject { }

    public partial interface IAdaptiveValue : IAdaptiveObject
    {
        object GetValueUntyped(AdaptiveToken token);
    }

    public partial interface IAdaptiveValue<T> : IAdaptiveValue
    {
        T GetValue(AdaptiveToken token);
    }

    public sealed partial class ChangeableValue<T> : IAdaptiveValue<T>
    {
        T value;
        public ChangeableValue(T value) { this.value = value; }
        public T Value { get => value; set => this.value = value; }
        public T GetValue(AdaptiveToken token) => value;
        public object GetValueUntyped(AdaptiveToken token) => value;
    }

    /// <summary>aval.constant/map/map2 (recomputed on each read here; the full replacement tracks dependencies).</summary>
    [CompilationMapping(SourceConstructFlags.Module)]
    public static partial class AValModule
    {
        sealed class Computed<T> : IAdaptiveValue<T>
        {
            readonly Func<AdaptiveToken, T> f;
            public Computed(Func<AdaptiveToken, T> f) { this.f = f; }
            public T GetValue(AdaptiveToken token) => f(token);
            public object GetValueUntyped(AdaptiveToken token) => f(token);
        }

        public static IAdaptiveValue<T> constant<T>(T value) => new Computed<T>(_ => value);
        public static IAdaptiveValue<B> map<A, B>(FSharpFunc<A, B> f, IAdaptiveValue<A> a) => new Computed<B>(t => f.Invoke(a.GetValue(t)));
        public static IAdaptiveValue<C> map2<A, B, C>(FSharpFunc<A, FSharpFunc<B, C>> f, IAdaptiveValue<A> a, IAdaptiveValue<B> b) =>
            new Computed<C>(t => FSharpFunc<A, B>.InvokeFast(f, a.GetValue(t), b.GetValue(t)));
    }

    [CompilationMapping(SourceConstructFlags.Module)]
    public static partial class TransactionModule
    {
        public static T transact<T>(FSharpFunc<Unit, T> action) => action.Invoke(null);
    }
}
