// Replacement for FSharp.Data.Adaptive's immutable collections: Index, IndexList, HashMap, HashSet
// (named FSharpHashMap/FSharpHashSet as the code names them) and set deltas. Copy-on-write, compared
// by value.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace FSharp.Data.Adaptive
{
    /// <summary>A position key of an IndexList; positions order the list.</summary>
    [Serializable]
    public sealed partial class Index : IComparable<Index>, IComparable
    {
        /// <summary>
        /// Positions are plain doubles in this stub, unlike the library's Index, which is an opaque
        /// ordered node and carries no numeric value.
        /// </summary>
        internal readonly double key;
        internal Index(double key) { this.key = key; }

        public static Index Zero { get; } = new Index(0.0);
        /// <summary>
        /// Gives the next whole number above i. If i is not the last index, that number can equal
        /// an index already in the list. The library's Index.after always makes a fresh index that
        /// sorts between i and the index that followed it.
        /// </summary>
        public static Index After(Index i) => new Index(Math.Floor(i.key) + 1.0);

        public int CompareTo(Index other) => key.CompareTo(other.key);
        int IComparable.CompareTo(object o) => CompareTo((Index)o);
        public override bool Equals(object o) => o is Index i && i.key == key;
        public override int GetHashCode() => key.GetHashCode();
        public override string ToString() => key.ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>An immutable list whose elements keep their Index across changes.</summary>
    [Serializable]
    public sealed partial class IndexList<T> : IEnumerable<T>, IStructuralEquatable
    {
        internal readonly FSharpMap<Index, T> content;
        internal IndexList(FSharpMap<Index, T> content) { this.content = content; }

        public static IndexList<T> Empty { get; } = new IndexList<T>(MapModule.Empty<Index, T>());

        public int Count => content.Count;
        internal Index MaxIndex => content.IsEmpty ? Index.Zero : content.Last().Key;

        /// <summary>Appends <paramref name="value"/> after the last element.</summary>
        public IndexList<T> Add(T value) => new IndexList<T>(content.Add(Index.After(MaxIndex), value));
        public IndexList<T> Set(Index index, T value) => new IndexList<T>(content.Add(index, value));
        public IndexList<T> Remove(Index index) => new IndexList<T>(content.Remove(index));
        public FSharpOption<T> TryGet(Index index) => content.TryFind(index);
        public FSharpList<T> AsList => ListModule.OfSeq(content.Select(kv => kv.Value));

        public IndexList<B> Map<B>(FSharpFunc<Index, FSharpFunc<T, B>> f) =>
            new IndexList<B>(MapModule.OfSeq(content.Select(kv => Tuple.Create(kv.Key, FSharpFunc<Index, T>.InvokeFast(f, kv.Key, kv.Value)))));

        /// <summary>Concatenation: the elements of <paramref name="b"/> get new positions after this list.</summary>
        internal IndexList<T> Append(IndexList<T> b)
        {
            var r = this;
            foreach (var v in b) r = r.Add(v);
            return r;
        }

        public IEnumerator<T> GetEnumerator() => content.Select(kv => kv.Value).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public override bool Equals(object o) => o is IndexList<T> l && content.Equals(l.content);
        public override int GetHashCode() => content.GetHashCode();
        public bool Equals(object o, IEqualityComparer comp) => o is IndexList<T> l && ((IStructuralEquatable)content).Equals(l.content, comp);
        public int GetHashCode(IEqualityComparer comp) => ((IStructuralEquatable)content).GetHashCode(comp);
        public override string ToString() => "IndexList [" + string.Join("; ", this) + "]";
    }

    [CompilationMapping(SourceConstructFlags.Module)]
    public static partial class IndexListModule
    {
        public static IndexList<T> ofList<T>(FSharpList<T> list) => ofSeq(list);

        public static IndexList<T> ofSeq<T>(IEnumerable<T> values)
        {
            var r = IndexList<T>.Empty;
            foreach (var v in values) r = r.Add(v);
            return r;
        }

        /// <summary>Replaces, adds or (on None) removes the element at <paramref name="index"/>.</summary>
        public static IndexList<T> alter<T>(Index index, FSharpFunc<FSharpOption<T>, FSharpOption<T>> f, IndexList<T> list)
        {
            var r = f.Invoke(list.TryGet(index));
            return r == null ? list.Remove(index) : list.Set(index, r.Value);
        }

        public static FSharpOption<R> tryPick<T, R>(FSharpFunc<Index, FSharpFunc<T, FSharpOption<R>>> f, IndexList<T> list)
        {
            foreach (var kv in list.content)
            {
                var r = FSharpFunc<Index, T>.InvokeFast(f, kv.Key, kv.Value);
                if (r != null) return r;
            }
            return null;
        }
    }

    /// <summary>An immutable hash map (copy on write), compared by value.</summary>
    [Serializable]
    public sealed partial class FSharpHashMap<K, V> : IEnumerable<Tuple<K, V>>, IStructuralEquatable
    {
        internal readonly Dictionary<K, V> store;
        internal FSharpHashMap(Dictionary<K, V> store) { this.store = store; }

        public static FSharpHashMap<K, V> Empty { get; } = new FSharpHashMap<K, V>(new Dictionary<K, V>());

        public static FSharpHashMap<K, V> OfSeq(IEnumerable<Tuple<K, V>> pairs)
        {
            var d = new Dictionary<K, V>();
            foreach (var p in pairs) d[p.Item1] = p.Item2;
            return new FSharpHashMap<K, V>(d);
        }
        public static FSharpHashMap<K, V> OfArray(Tuple<K, V>[] pairs) => OfSeq(pairs);

        public int Count => store.Count;
        public FSharpHashMap<K, V> Add(K key, V value) => new FSharpHashMap<K, V>(new Dictionary<K, V>(store) { [key] = value });
        public FSharpOption<V> TryFind(K key) => store.TryGetValue(key, out var v) ? FSharpOption<V>.Some(v) : null;
        public IEnumerable<V> ToValueSeq() => store.Values;
        public IEnumerable<K> ToKeySeq() => store.Keys;

        public IEnumerator<Tuple<K, V>> GetEnumerator() => store.Select(kv => Tuple.Create(kv.Key, kv.Value)).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public override bool Equals(object o) => Equals(o, EqualityComparer<object>.Default);
        public override int GetHashCode() => GetHashCode(EqualityComparer<object>.Default);
        public bool Equals(object o, IEqualityComparer comp) =>
            o is FSharpHashMap<K, V> m && m.Count == Count &&
            store.All(kv => m.store.TryGetValue(kv.Key, out var v) && comp.Equals(kv.Value, v));
        public int GetHashCode(IEqualityComparer comp) =>
            store.Aggregate(Count, (h, kv) => h ^ (kv.Key.GetHashCode() * 31 + (kv.Value == null ? 0 : comp.GetHashCode(kv.Value))));
        public override string ToString() => "HashMap [" + string.Join("; ", store.Select(kv => "(" + kv.Key + ", " + kv.Value + ")")) + "]";
    }

    /// <summary>An immutable hash set (copy on write), compared by value.</summary>
    [Serializable]
    public sealed partial class FSharpHashSet<T> : IEnumerable<T>, IStructuralEquatable
    {
        internal readonly HashSet<T> store;
        internal FSharpHashSet(HashSet<T> store) { this.store = store; }

        public static FSharpHashSet<T> Empty { get; } = new FSharpHashSet<T>(new HashSet<T>());
        public static FSharpHashSet<T> OfSeq(IEnumerable<T> values) => new FSharpHashSet<T>(new HashSet<T>(values));

        public int Count => store.Count;
        public FSharpHashSet<T> Add(T value) => new FSharpHashSet<T>(new HashSet<T>(store) { value });

        public IEnumerator<T> GetEnumerator() => store.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public override bool Equals(object o) => o is FSharpHashSet<T> s && store.SetEquals(s.store);
        public override int GetHashCode() => store.Aggregate(Count, (h, v) => h ^ (v == null ? 0 : v.GetHashCode()));
        public bool Equals(object o, IEqualityComparer comp) => Equals(o);
        public int GetHashCode(IEqualityComparer comp) => GetHashCode();
    }

    /// <summary>Changes of a set: +1 for an added element, -1 for a removed one.</summary>
    [Serializable]
    public sealed partial class FSharpHashSetDelta<T> : IEnumerable<Tuple<T, int>>
    {
        internal readonly Dictionary<T, int> store;
        internal FSharpHashSetDelta(Dictionary<T, int> store) { this.store = store; }

        public static FSharpHashSetDelta<T> Empty { get; } = new FSharpHashSetDelta<T>(new Dictionary<T, int>());
        public int Count => store.Count;

        /// <summary>The operations that turn <paramref name="a"/> into <paramref name="b"/>.</summary>
        public static FSharpHashSetDelta<T> Differentiate(IEnumerable<T> a, IEnumerable<T> b)
        {
            var before = new HashSet<T>(a);
            var after = new HashSet<T>(b);
            var d = new Dictionary<T, int>();
            foreach (var v in after) if (!before.Contains(v)) d[v] = 1;
            foreach (var v in before) if (!after.Contains(v)) d[v] = -1;
            return new FSharpHashSetDelta<T>(d);
        }

        public IEnumerator<Tuple<T, int>> GetEnumerator() => store.Select(kv => Tuple.Create(kv.Key, kv.Value)).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
