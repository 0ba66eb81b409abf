// Replacement for Aardvark.Base's Report, Log functions, Fun helpers, RandomSystem, HashCode, Mem, HSVf, lookup tables, Prelude.Either, MultimediaTimer and dictionary helpers: the members the project calls.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Aardvark.Base
{
    /// <summary>Console reporting with nested timed sections.</summary>
    public static partial class Report
    {
        static readonly ThreadLocal<Stack<Tuple<string, Stopwatch>>> timers = new ThreadLocal<Stack<Tuple<string, Stopwatch>>>(() => new Stack<Tuple<string, Stopwatch>>());
        static string Fmt(string format, object[] args) => args == null || args.Length == 0 ? format : string.Format(CultureInfo.InvariantCulture, format, args);
        static string Indent => new string(' ', 2 * timers.Value.Count);

        public static void Line(string format, params object[] args) => Console.WriteLine(Indent + Fmt(format, args));
        public static void Warn(string format, params object[] args) => Console.WriteLine(Indent + "WARNING: " + Fmt(format, args));

        public static void BeginTimed(string format, params object[] args)
        {
            var text = Fmt(format, args);
            Console.WriteLine(Indent + text);
            timers.Value.Push(Tuple.Create(text, Stopwatch.StartNew()));
        }

        /// <summary>Ends the innermost timed section and returns its seconds (0 if none is open).</summary>
        public static double End()
        {
            if (timers.Value.Count == 0) return 0.0;
            var t = timers.Value.Pop();
            var s = t.Item2.Elapsed.TotalSeconds;
            Console.WriteLine(Indent + string.Format(CultureInfo.InvariantCulture, "{0}: {1:0.000}s", t.Item1, s));
            return s;
        }
    }

    /// <summary>A log line writer that is an F# function (for printf continuations) and converts to Action&lt;string&gt;.</summary>
    public sealed class LogFunc : FSharpFunc<string, Unit>
    {
        readonly Action<string> write;
        public LogFunc(Action<string> write) { this.write = write; }
        public override Unit Invoke(string line) { write(line); return null; }
        public static implicit operator Action<string>(LogFunc f) => s => f.Invoke(s);
    }

    public static partial class Log
    {
        /// <summary>Called as Log.WriteLine(s) and Log.WriteLine.Invoke(s); converts to an F# function (FSharpFunc's conversion from Converter).</summary>
        public static readonly Converter<string, Unit> WriteLine = s => { Report.Line("{0}", s); return null; };
        public static readonly LogFunc WriteWarn = new LogFunc(s => Report.Warn("{0}", s));
    }

    public static partial class Fun
    {
        public static double Floor(double x) => Math.Floor(x);
        public static double Log2(double x) => Math.Log(x, 2.0);
        public static V2d Lerp(double t, V2d a, V2d b) => a + (b - a) * t;
    }

    /// <summary>Pseudo-random numbers (System.Random underneath), safe to share between threads.</summary>
    public partial class RandomSystem
    {
        readonly Random rnd;
        public RandomSystem() { rnd = new Random(); }
        public RandomSystem(int seed) { rnd = new Random(seed); }
        public double UniformDouble() { lock (rnd) return rnd.NextDouble(); }
        public int UniformInt(int max) { lock (rnd) return rnd.Next(max); }
    }

    public static partial class HashCode
    {
        public static int Combine(params object[] values)
        {
            int h = 17;
            foreach (var v in values) h = unchecked(h * 31 + (v == null ? 0 : v.GetHashCode()));
            return h;
        }
    }

    /// <summary>A byte count that prints with a unit.</summary>
    [Serializable]
    public partial struct Mem
    {
        public long Bytes;
        public Mem(long bytes) { Bytes = bytes; }
        public override string ToString()
        {
            string[] units = { "B", "kB", "MB", "GB", "TB" };
            double v = Bytes; int u = 0;
            while (Math.Abs(v) >= 1024.0 && u < units.Length - 1) { v /= 1024.0; u++; }
            return string.Format(CultureInfo.InvariantCulture, "{0:0.###}{1}", v, units[u]);
        }
    }

    [Serializable]
    public partial struct HSVf
    {
        public float H, S, V;
        public HSVf(float h, float s, float v) { H = h; S = s; V = v; }
    }

    public static partial class NiceUtilities
    {
        public static partial class LookupTable
        {
            /// <summary>A function that maps each key of the list to its value and fails for any other key.</summary>
            public static FSharpFunc<K, V> lookupTable<K, V>(FSharpList<Tuple<K, V>> entries)
            {
                var d = new Dictionary<K, V>();
                foreach (var e in entries) d[e.Item1] = e.Item2;
                return FSharpFunc<K, V>.FromConverter(k =>
                {
                    if (d.TryGetValue(k, out var v)) return v;
                    throw new Exception(string.Format("[LookupTable] unsupported: {0}", k));
                });
            }
        }
    }

    public static partial class Prelude
    {
        /// <summary>Either a Left or a Right value.</summary>
        [Serializable]
        public abstract partial class Either<L, R>
        {
            public sealed class Left : Either<L, R> { public readonly L Item; public Left(L item) { Item = item; } }
            public sealed class Right : Either<L, R> { public readonly R Item; public Right(R item) { Item = item; } }
            public static Either<L, R> NewLeft(L item) => new Left(item);
            public static Either<L, R> NewRight(R item) => new Right(item);
            public bool IsLeft => this is Left;
            public bool IsRight => this is Right;
        }
    }

    public static partial class MultimediaTimer
    {
        /// <summary>Wakes a waiter once per period.</summary>
        public sealed partial class Trigger
        {
            readonly int periodMs;
            readonly Stopwatch clock = Stopwatch.StartNew();
            long next;
            public Trigger(int periodMs) { this.periodMs = periodMs; next = periodMs; }
            public void Wait()
            {
                var wait = next - clock.ElapsedMilliseconds;
                if (wait > 0) Thread.Sleep((int)wait);
                next += periodMs;
                if (next < clock.ElapsedMilliseconds) next = clock.ElapsedMilliseconds + periodMs;
            }
        }
    }

    public static partial class DictionaryExtensions
    {
        public static V GetOrCreate<K, V>(this Dictionary<K, V> d, K key, Func<K, V> create)
        {
            lock (d)
            {
                if (!d.TryGetValue(key, out var v)) { v = create(key); d[key] = v; }
                return v;
            }
        }
    }
}
