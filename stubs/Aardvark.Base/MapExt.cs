// Replacement for Aardvark.Base.MapExt: an immutable ordered map (over FSharp.Core's Map), compared by value.
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Aardvark.Base
{
    [Serializable]
    public sealed partial class MapExt<K, V> : IEnumerable<KeyValuePair<K, V>>, IStructuralEquatable
    {
        internal readonly FSharpMap<K, V> map;
        internal MapExt(FSharpMap<K, V> map) { this.map = map; }

        public static MapExt<K, V> Empty => new MapExt<K, V>(MapModule.Empty<K, V>());
        public int Count => map.Count;
        public bool IsEmpty => map.IsEmpty;
        public MapExt<K, V> Add(K key, V value) => new MapExt<K, V>(map.Add(key, value));
        public MapExt<K, V> Remove(K key) => new MapExt<K, V>(map.Remove(key));
        public FSharpOption<V> TryFind(K key) => map.TryFind(key);
        public bool ContainsKey(K key) => map.ContainsKey(key);

        public IEnumerator<KeyValuePair<K, V>> GetEnumerator() => ((IEnumerable<KeyValuePair<K, V>>)map).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public override bool Equals(object o) => o is MapExt<K, V> m && map.Equals(m.map);
        public override int GetHashCode() => map.GetHashCode();
        public bool Equals(object o, IEqualityComparer comp) => o is MapExt<K, V> m && ((IStructuralEquatable)map).Equals(m.map, comp);
        public int GetHashCode(IEqualityComparer comp) => ((IStructuralEquatable)map).GetHashCode(comp);
    }

    [CompilationMapping(SourceConstructFlags.Module)]
    public static partial class MapExtModule
    {
        public static bool IsEmpty<K, V>(MapExt<K, V> m) => m.IsEmpty;
    }
}
