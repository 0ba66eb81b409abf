// Plain stand-in for Aardvark.Rendering's AdaptiveResource.map: a resource computed from another one, which it holds while it is held.
using FSharp.Data.Adaptive;
using Microsoft.FSharp.Core;

namespace Aardvark.Rendering
{
    [CompilationMapping(SourceConstructFlags.Module)]
    public static partial class AdaptiveResource
    {
        public static IAdaptiveResource<B> map<A, B>(FSharpFunc<A, B> f, IAdaptiveResource<A> input) => new MapResource<A, B>(f, input);

        sealed class MapResource<A, B> : AdaptiveResource<B>
        {
            readonly FSharpFunc<A, B> f;
            readonly IAdaptiveResource<A> input;
            public MapResource(FSharpFunc<A, B> f, IAdaptiveResource<A> input) { this.f = f; this.input = input; }
            public override void Create() => input.Acquire();
            public override void Destroy() => input.Release();
            public override B Compute(AdaptiveToken token, RenderToken renderToken) => f.Invoke(input.GetValue(token, renderToken));
        }
    }
}
