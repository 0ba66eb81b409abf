// Replacement for Aardvark.Base's Symbol: an interned name, compared by its text.
using System;

namespace Aardvark.Base
{
    [Serializable]
    public sealed partial class Symbol : IEquatable<Symbol>, IComparable<Symbol>, IComparable
    {
        public string Name { get; }
        Symbol(string name) { Name = name; }
        /// <summary>
        /// Keeps no name table, unlike Aardvark.Base, which interns names; equality here compares
        /// text.
        /// </summary>
        public static Symbol Create(string name) => new Symbol(name);
        public bool Equals(Symbol o) => !(o is null) && Name == o.Name;
        public override bool Equals(object o) => Equals(o as Symbol);
        public override int GetHashCode() => Name.GetHashCode();
        public int CompareTo(Symbol o) => string.CompareOrdinal(Name, o?.Name);
        public int CompareTo(object o) => CompareTo(o as Symbol);
        public static bool operator ==(Symbol a, Symbol b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(Symbol a, Symbol b) => !(a == b);
        public override string ToString() => Name;
    }
}
