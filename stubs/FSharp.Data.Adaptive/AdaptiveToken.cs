// Replacement for FSharp.Data.Adaptive: the token that an evaluation of adaptive values carries.
namespace FSharp.Data.Adaptive
{
    public sealed partial class AdaptiveToken
    {
        /// <summary>The token of an evaluation that no adaptive object asked for.</summary>
        public static readonly AdaptiveToken Top = new AdaptiveToken();
    }
}
