// Replacement for Adaptify's Unpersist: the pair of functions that builds an adaptive model from a
// model and applies a later model to it.
using Microsoft.FSharp.Core;

namespace Adaptify
{
    public sealed partial class Unpersist<A, B>
    {
        public FSharpFunc<A, B> init { get; }
        public FSharpFunc<B, FSharpFunc<A, Unit>> update { get; }

        public Unpersist(FSharpFunc<A, B> init, FSharpFunc<B, FSharpFunc<A, Unit>> update)
        {
            this.init = init;
            this.update = update;
        }
    }
}

namespace Adaptify.FSharp.Core
{
    /// <summary>Adaptify's namespace for adaptive FSharp.Core types; the code opens it but uses none of them.</summary>
    internal static class Namespace { }
}
