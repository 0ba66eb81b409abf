// Replacement for FSharp.Data.Adaptive's adaptive collections: alist, amap, aset over an adaptive
// content value (the whole collection is recomputed when an input changed), their modules and the
// changeable hash map.
using System;
using System.Collections.Generic;
using System.Linq;
using FSharp.Data.Traceable;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace FSharp.Data.Adaptive
{
    /// <summary>
    /// Only Content is offered here; the library's alist interface also has IsConstant, History and
    /// GetReader, which reads its changes element by element.
    /// </summary>
    public interface IAdaptiveIndexList<T>
    {
        IAdaptiveValue<IndexList<T>> Content { get; }
    }

    /// <summary>
    /// As with the list, only Content is offered; the library's amap interface also has IsConstant,
    /// History and GetReader.
    /// </summary>
    public interface IAdaptiveHashMap<K, V>
    {
        IAdaptiveValue<FSharpHashMap<K, V>> Content { get; }
    }

    public interface IAdaptiveHashSet<T>
    {
        IAdaptiveValue<FSharpHashSet<T>> Content { get; }
        FSharpOption<History<CountingHashSet<T>, FSharpHashSetDelta<T>>> History { get; }
        bool IsConstant { get; }
        IOpReader<CountingHashSet<T>, FSharpHashSetDelta<T>> GetReader();
    }

    internal sealed class AdaptiveIndexList<T> : IAdaptiveIndexList<T>
    {
        public IAdaptiveValue<IndexList<T>> Content { get; }
        internal AdaptiveIndexList(IAdaptiveValue<IndexList<T>> content) { Content = content; }
    }

    internal sealed class AdaptiveHashMap<K, V> : IAdaptiveHashMap<K, V>
    {
        public IAdaptiveValue<FSharpHashMap<K, V>> Content { get; }
        internal AdaptiveHashMap(IAdaptiveValue<FSharpHashMap<K, V>> content) { Content = content; }
    }

    internal sealed class AdaptiveHashSet<T> : IAdaptiveHashSet<T>
    {
        public IAdaptiveValue<FSharpHashSet<T>> Content { get; }
        public bool IsConstant { get; }
        internal AdaptiveHashSet(IAdaptiveValue<FSharpHashSet<T>> content, bool isConstant) { Content = content; IsConstant = isConstant; }
        public FSharpOption<History<CountingHashSet<T>, FSharpHashSetDelta<T>>> History => null;
        public IOpReader<CountingHashSet<T>, FSharpHashSetDelta<T>> GetReader() => new SetReader<T>(Content);
    }

    /// <summary>Reports what changed in a set since the previous read.</summary>
    internal sealed class SetReader<T> : AdaptiveObject, IOpReader<CountingHashSet<T>, FSharpHashSetDelta<T>>
    {
        readonly IAdaptiveValue<FSharpHashSet<T>> content;
        public CountingHashSet<T> State { get; private set; } = CountingHashSet<T>.Empty;

        internal SetReader(IAdaptiveValue<FSharpHashSet<T>> content) { this.content = content; }

        public FSharpHashSetDelta<T> GetChanges(AdaptiveToken token)
        {
            lock (Lock)
            {
                var delta = FSharpHashSetDelta<T>.Empty;
                EvaluateIfNeeded(token, t =>
                {
                    var now = content.GetValue(t);
                    delta = FSharpHashSetDelta<T>.Differentiate(State, now);
                    State = new CountingHashSet<T>(now);
                });
                return delta;
            }
        }
    }

    /// <summary>A changeable hash map: setting Value marks the readers of its content when it differs.</summary>
    public sealed partial class ChangeableHashMap<K, V> : IAdaptiveHashMap<K, V>
    {
        readonly ChangeableValue<FSharpHashMap<K, V>> content;

        public ChangeableHashMap(FSharpHashMap<K, V> initial) { content = new ChangeableValue<FSharpHashMap<K, V>>(initial); }

        public FSharpHashMap<K, V> Value
        {
            get => content.Value;
            set => content.Value = value;
        }

        public IAdaptiveValue<FSharpHashMap<K, V>> Content => content;
    }

    [CompilationMapping(SourceConstructFlags.Module)]
    public static partial class AListModule
    {
        static IAdaptiveIndexList<T> Of<T>(Func<AdaptiveToken, IndexList<T>> f) => new AdaptiveIndexList<T>(new AdaptiveValue<IndexList<T>>(f));

        static IAdaptiveIndexList<T> Constant<T>(IndexList<T> l) => Of(_ => l);

        public static IAdaptiveIndexList<T> empty<T>() => Constant(IndexList<T>.Empty);
        public static IAdaptiveIndexList<T> single<T>(T value) => Constant(IndexList<T>.Empty.Add(value));
        public static IAdaptiveIndexList<T> ofList<T>(FSharpList<T> values) => Constant(IndexListModule.ofList(values));
        public static IAdaptiveIndexList<T> ofArray<T>(T[] values) => Constant(IndexListModule.ofSeq(values));
        /// <summary>The sequence is read once, now.</summary>
        public static IAdaptiveIndexList<T> ofSeq<T>(IEnumerable<T> values) => Constant(IndexListModule.ofSeq(values.ToArray()));

        public static IAdaptiveIndexList<T> append<T>(IAdaptiveIndexList<T> a, IAdaptiveIndexList<T> b) =>
            Of(t => a.Content.GetValue(t).Append(b.Content.GetValue(t)));

        /// <summary>The inner list is rebuilt only when the value changed (by Equals).</summary>
        public static IAdaptiveIndexList<B> bind<A, B>(FSharpFunc<A, IAdaptiveIndexList<B>> f, IAdaptiveValue<A> value)
        {
            var last = new LastResult<A, IAdaptiveIndexList<B>>(f.Invoke);
            return Of(t => last.Get(value.GetValue(t)).Content.GetValue(t));
        }

        /// <summary>An element keeps its result while its index and value stay the same.</summary>
        public static IAdaptiveIndexList<B> mapi<A, B>(FSharpFunc<Index, FSharpFunc<A, B>> f, IAdaptiveIndexList<A> list)
        {
            var cache = new Dictionary<Index, Tuple<A, B>>();
            var comparer = EqualityComparer<A>.Default;
            return Of(t =>
            {
                var input = list.Content.GetValue(t);
                var result = MapModule.Empty<Index, B>();
                var next = new Dictionary<Index, Tuple<A, B>>();
                foreach (var kv in input.content)
                {
                    var entry = cache.TryGetValue(kv.Key, out var old) && comparer.Equals(old.Item1, kv.Value)
                        ? old
                        : Tuple.Create(kv.Value, FSharpFunc<Index, A>.InvokeFast(f, kv.Key, kv.Value));
                    next[kv.Key] = entry;
                    result = result.Add(kv.Key, entry.Item2);
                }
                cache = next;
                return new IndexList<B>(result);
            });
        }
    }

    [CompilationMapping(SourceConstructFlags.Module)]
    public static partial class AMapModule
    {
        static IAdaptiveHashMap<K, V> Of<K, V>(Func<AdaptiveToken, FSharpHashMap<K, V>> f) => new AdaptiveHashMap<K, V>(new AdaptiveValue<FSharpHashMap<K, V>>(f));

        public static IAdaptiveHashMap<K, V> empty<K, V>() => Of<K, V>(_ => FSharpHashMap<K, V>.Empty);
        public static IAdaptiveHashMap<K, V> single<K, V>(K key, V value)
        {
            var m = FSharpHashMap<K, V>.Empty.Add(key, value);
            return Of<K, V>(_ => m);
        }
        public static IAdaptiveHashMap<K, V> ofList<K, V>(FSharpList<Tuple<K, V>> pairs)
        {
            var m = FSharpHashMap<K, V>.OfSeq(pairs);
            return Of<K, V>(_ => m);
        }

        /// <summary>Entries of <paramref name="b"/> win over those of <paramref name="a"/> with the same key.</summary>
        public static IAdaptiveHashMap<K, V> union<K, V>(IAdaptiveHashMap<K, V> a, IAdaptiveHashMap<K, V> b) =>
            Of(t =>
            {
                var r = a.Content.GetValue(t);
                foreach (var kv in b.Content.GetValue(t)) r = r.Add(kv.Item1, kv.Item2);
                return r;
            });

        public static IAdaptiveHashMap<K, B> map<K, A, B>(FSharpFunc<K, FSharpFunc<A, B>> f, IAdaptiveHashMap<K, A> map) =>
            Of(t => FSharpHashMap<K, B>.OfSeq(map.Content.GetValue(t).Select(kv => Tuple.Create(kv.Item1, FSharpFunc<K, A>.InvokeFast(f, kv.Item1, kv.Item2)))));

        /// <summary>The inner map is rebuilt only when the value changed (by Equals).</summary>
        public static IAdaptiveHashMap<K, V> bind<A, K, V>(FSharpFunc<A, IAdaptiveHashMap<K, V>> f, IAdaptiveValue<A> value)
        {
            var last = new LastResult<A, IAdaptiveHashMap<K, V>>(f.Invoke);
            return Of(t => last.Get(value.GetValue(t)).Content.GetValue(t));
        }
    }

    [CompilationMapping(SourceConstructFlags.Module)]
    public static partial class ASetModule
    {
        public static IAdaptiveHashSet<T> empty<T>() => ofList(FSharpList<T>.Empty);

        public static IAdaptiveHashSet<T> ofList<T>(FSharpList<T> values)
        {
            var s = FSharpHashSet<T>.OfSeq(values);
            return new AdaptiveHashSet<T>(AValModule.constant(s), true);
        }
    }
}

namespace FSharp.Data.Traceable
{
    using FSharp.Data.Adaptive;

    /// <summary>Reads the changes of an adaptive collection; State is the content as last read.</summary>
    public interface IOpReader<S, D>
    {
        S State { get; }
        D GetChanges(AdaptiveToken token);
    }

    /// <summary>A shared change log of a collection (none of the collections here keeps one).</summary>
    public sealed partial class History<S, D> { }

    /// <summary>The state of a set reader: the elements currently in the set.</summary>
    public sealed partial class CountingHashSet<T> : IEnumerable<T>
    {
        /// <summary>
        /// Holds each element once and keeps no count, whereas the library's CountingHashSet stores
        /// a reference count for every element.
        /// </summary>
        readonly HashSet<T> store;
        internal CountingHashSet(IEnumerable<T> values) { store = new HashSet<T>(values); }

        public static CountingHashSet<T> Empty => new CountingHashSet<T>(new T[0]);
        public int Count => store.Count;

        public IEnumerator<T> GetEnumerator() => store.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>
    /// An adaptive list of adaptive models kept in step with a list of models: Update keeps the
    /// adaptive element at an index that stays and updates it in place, creates one for a new index
    /// and drops removed ones.
    /// </summary>
    public sealed partial class ChangeableModelList<A, CA, VA> : IAdaptiveIndexList<VA>
    {
        readonly FSharpFunc<A, CA> init;
        readonly FSharpFunc<CA, FSharpFunc<A, CA>> update;
        readonly FSharpFunc<CA, VA> view;
        readonly Dictionary<Index, CA> current = new Dictionary<Index, CA>();
        readonly ChangeableValue<IndexList<VA>> content = new ChangeableValue<IndexList<VA>>(IndexList<VA>.Empty);

        public ChangeableModelList(IndexList<A> initial, FSharpFunc<A, CA> init, FSharpFunc<CA, FSharpFunc<A, CA>> update, FSharpFunc<CA, VA> view)
        {
            this.init = init;
            this.update = update;
            this.view = view;
            Update(initial);
        }

        public IAdaptiveValue<IndexList<VA>> Content => content;

        public void Update(IndexList<A> values)
        {
            var result = MapModule.Empty<Index, VA>();
            var seen = new HashSet<Index>();
            foreach (var kv in values.content)
            {
                var ca = current.TryGetValue(kv.Key, out var old)
                    ? FSharpFunc<CA, A>.InvokeFast(update, old, kv.Value)
                    : init.Invoke(kv.Value);
                current[kv.Key] = ca;
                seen.Add(kv.Key);
                result = result.Add(kv.Key, view.Invoke(ca));
            }
            foreach (var k in current.Keys.Where(k => !seen.Contains(k)).ToArray()) current.Remove(k);
            content.Value = new IndexList<VA>(result);
        }
    }
}
