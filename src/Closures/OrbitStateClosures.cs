/*
 * Converts between a plain OrbitState and the AdaptiveOrbitState that holds it, using F# function
 * objects. One wraps a value in a new holder, one writes a new value into an existing holder, and
 * one reads a holder's current value back. The wrapper and the updater keep no state, so each is
 * shared through a static Instance. The reader is bound to one holder through its @this field.
 */
using Velvilio.Volumes.Api;
using FSharp.Data.Adaptive;
using Microsoft.FSharp.Core;
using System;
using System.Diagnostics;

namespace Closures
{
  internal static class OrbitStateClosures
  {
    [Serializable]
    internal sealed class AdaptiveValueGetter : FSharpFunc<AdaptiveToken, OrbitState>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public AdaptiveOrbitState @this;
      public override OrbitState Invoke(AdaptiveToken token)
      {
        // Reads the stored value directly, so the token is never used.
        return this.@this.__value;
      }
    }

    [Serializable]
    internal sealed class AdaptiveWrapper : FSharpFunc<OrbitState, AdaptiveOrbitState>
    {
      internal static readonly AdaptiveWrapper Instance;

      [DebuggerNonUserCode]
      internal AdaptiveWrapper()
      {
      }

      public override AdaptiveOrbitState Invoke(OrbitState value)
      {
        return new AdaptiveOrbitState(value);
      }

      static AdaptiveWrapper()
      {
        Instance = new AdaptiveWrapper();
      }
    }

    [Serializable]
    internal sealed class AdaptiveUpdater : OptimizedClosures.FSharpFunc<AdaptiveOrbitState, OrbitState, Unit>
    {
      internal static readonly AdaptiveUpdater Instance;

      [DebuggerNonUserCode]
      internal AdaptiveUpdater()
      {
      }

      public override Unit Invoke(AdaptiveOrbitState adaptive, OrbitState value)
      {
        adaptive.Update(value);
        // F# unit has null as its runtime value.
        return (Unit)null;
      }

      static AdaptiveUpdater()
      {
        Instance = new AdaptiveUpdater();
      }
    }
  }
}
