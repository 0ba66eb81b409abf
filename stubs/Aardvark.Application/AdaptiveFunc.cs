// Replacement for Aardvark.Application's adaptive functions (camera controllers): a function of a
// value that reads adaptive inputs, and AVal.withLast that steps it with the last and current time.
using System;
using FSharp.Data.Adaptive;
using Microsoft.FSharp.Core;

namespace Aardvark.Application
{
    public sealed partial class AdaptiveFunc<T>
    {
        readonly FSharpFunc<AdaptiveToken, FSharpFunc<T, T>> run;

        public AdaptiveFunc(FSharpFunc<AdaptiveToken, FSharpFunc<T, T>> run) { this.run = run; }

        public T Run(AdaptiveToken token, T value) => FSharpFunc<AdaptiveToken, T>.InvokeFast(run, token, value);

        public static AdaptiveFunc<T> Identity { get; } =
            new AdaptiveFunc<T>(FuncConvert.FromFunc<AdaptiveToken, T, T>((_, v) => v));
    }

    public static partial class AVal
    {
        /// <summary>
        /// Each run reads <paramref name="input"/> (so the caller depends on it) and applies
        /// f(last, current) to the value; the first run uses the current input as the last one.
        /// </summary>
        public static AdaptiveFunc<T> withLast<A, T>(FSharpFunc<A, FSharpFunc<A, FSharpFunc<T, T>>> f, IAdaptiveValue<A> input)
        {
            var has = false;
            var last = default(A);
            return new AdaptiveFunc<T>(FuncConvert.FromFunc<AdaptiveToken, T, T>((token, value) =>
            {
                var now = input.GetValue(token);
                var before = has ? last : now;
                last = now;
                has = true;
                return FSharpFunc<A, A>.InvokeFast(f, before, now, value);
            }));
        }
    }
}
