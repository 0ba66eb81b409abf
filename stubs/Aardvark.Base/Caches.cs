// Replacement for Aardvark.Base's ConcurrentDict, LruCache and the ListFun heap functions: the members the level-of-detail loader calls.
using System;
using System.Collections.Generic;

namespace Aardvark.Base
{
    /// <summary>A dictionary guarded by a lock; GetOrCreate calls create at most once per key.</summary>
    public sealed partial class ConcurrentDict<K, V>
    {
        readonly Dictionary<K, V> store = new Dictionary<K, V>();

        public V GetOrCreate(K key, Func<K, V> create)
        {
            lock (store)
            {
                if (!store.TryGetValue(key, out var v)) { v = create(key); store[key] = v; }
                return v;
            }
        }

        public bool TryGetValue(K key, out V value) { lock (store) return store.TryGetValue(key, out value); }
        public bool Remove(K key) { lock (store) return store.Remove(key); }
        public V[] ValuesToArray() { lock (store) { var a = new V[store.Count]; store.Values.CopyTo(a, 0); return a; } }
        public void Clear() { lock (store) store.Clear(); }
    }

    /// <summary>
    /// Values made on demand by create and kept while their summed size (sizeOf) fits into
    /// Capacity; the least recently used are dropped first, each handed to dispose.
    /// </summary>
    public sealed partial class LruCache<K, V>
    {
        readonly Func<K, long> sizeOf;
        readonly Func<K, V> create;
        readonly Action<K, V> dispose;
        readonly Dictionary<K, LinkedListNode<Tuple<K, V>>> map = new Dictionary<K, LinkedListNode<Tuple<K, V>>>();
        readonly LinkedList<Tuple<K, V>> order = new LinkedList<Tuple<K, V>>();
        long capacity, size;

        public LruCache(long capacity, Func<K, long> sizeOf, Func<K, V> create, Action<K, V> dispose)
        {
            this.capacity = capacity; this.sizeOf = sizeOf; this.create = create; this.dispose = dispose;
        }

        public long Capacity
        {
            get { lock (map) return capacity; }
            set { lock (map) { capacity = value; Shrink(null); } }
        }

        /// <summary>The value of key; a new one may push out others, never itself.</summary>
        public V this[K key]
        {
            get
            {
                lock (map)
                {
                    if (map.TryGetValue(key, out var n)) { order.Remove(n); order.AddFirst(n); return n.Value.Item2; }
                    var v = create(key);
                    map[key] = order.AddFirst(Tuple.Create(key, v));
                    size += sizeOf(key);
                    Shrink(map[key]);
                    return v;
                }
            }
        }

        void Shrink(LinkedListNode<Tuple<K, V>> keep)
        {
            while (size > capacity && order.Last != null && order.Last != keep)
            {
                var last = order.Last.Value;
                order.RemoveLast();
                map.Remove(last.Item1);
                size -= sizeOf(last.Item1);
                dispose(last.Item1, last.Item2);
            }
        }
    }

    /// <summary>Binary heaps in lists: the element that compare orders first is at index 0.</summary>
    public static partial class ListFun
    {
        public static void HeapEnqueue<T>(this List<T> heap, Func<T, T, int> compare, T element)
        {
            var i = heap.Count;
            heap.Add(element);
            while (i > 0)
            {
                var p = (i - 1) / 2;
                if (compare(heap[i], heap[p]) >= 0) break;
                var t = heap[i]; heap[i] = heap[p]; heap[p] = t;
                i = p;
            }
        }

        public static T HeapDequeue<T>(this List<T> heap, Func<T, T, int> compare)
        {
            var top = heap[0];
            var last = heap.Count - 1;
            heap[0] = heap[last];
            heap.RemoveAt(last);
            var i = 0;
            while (true)
            {
                var l = 2 * i + 1; var r = l + 1; var m = i;
                if (l < heap.Count && compare(heap[l], heap[m]) < 0) m = l;
                if (r < heap.Count && compare(heap[r], heap[m]) < 0) m = r;
                if (m == i) break;
                var t = heap[i]; heap[i] = heap[m]; heap[m] = t;
                i = m;
            }
            return top;
        }
    }
}
