using Aardvark.Base;
using Microsoft.FSharp.Core;
using System;

namespace Velvilio.Volumes.Api
{
  [CompilationMapping(SourceConstructFlags.Module)]
  public static class Animation
  {
    /// <summary>
    /// Maps a normalized time t in [0, 1] to an eased progress value, with 0 at t = 0 and 1 at t =
    /// 1 for the bounded curves; unknown tags fall through to linear.
    /// </summary>
    [CompilationArgumentCounts(new int[] {1, 1})]
    public static double getParameter(AnimationKind k, double t)
    {
      switch (k.Tag)
      {
        case 1:
          double num1 = t;
          // Piecewise quadratic: 2t² up to the midpoint, then the mirrored curve, so t = 0.5 gives
          // 0.5 from both branches.
          int num2 = num1 < 0.5 ? 1 : 0;
          return num2 == 0 ? -1.0 - 2.0 * (num1 - 2.0) * num1 : 2.0 * num1 * num1;
        case 2:
          double num3 = t * t;
          // Rational ease t²/(2t² − 2t + 1): t = 0.5 gives 0.25 / 0.5 = 0.5, and the denominator
          // never reaches zero for real t.
          return num3 / (2.0 * (num3 - t) + 1.0);
        case 3:
          double num4 = t * t;
          // Smoothstep 3t² − 2t³, with zero slope at both ends.
          return -2.0 * t * num4 + 3.0 * num4;
        case 4:
          // Exponential ease-out; at t = 1 it reaches about 0.99966, not exactly 1.
          return 1.0 - Math.Exp(-8.0 * t);
        case 5:
          // Tanh centered at t = 0.5; the ends give about 0.0009 and 0.9991, not exactly 0 and 1.
          return Math.Tanh(t * 7.0 - 3.5) * 0.5 + 0.5;
        case 6:
          AnimationKind.Spring spring = (AnimationKind.Spring) k;
          // Damped cosine: it overshoots 1 and oscillates at the given frequency per unit of t,
          // settling as exp(−6t) decays.
          return 1.0 - Math.Cos(t * 6.2831853071795862 * spring._frequency) * Math.Exp(-6.0 * t);
        case 7:
          AnimationKind.Pow pow = (AnimationKind.Pow) k;
          return Aardvark.Base.Fun.Power(t, pow._exp);
        default:
          return t;
      }
    }

    /// <summary>
    /// Sampling before the start returns the first value and after the end returns the last, so no
    /// easing curve is evaluated outside [0, 1].
    /// </summary>
    [CompilationArgumentCounts(new int[] {1, 1, 1})]
    public static TValue SampleAt<T, TValue>(FSharpFunc<TValue, FSharpFunc<TValue, FSharpFunc<double, TValue>>> lerp, T dummy, MicroTime now, Animation<TValue> x)
    {
      MicroTime microTime = now - x.startTimeField;
      // A zero-length span divides by zero here; the resulting infinity goes through the range
      // checks below, and the NaN of sampling at its start gives the last value.
      double num1 = microTime / (x.stopTimeField - x.startTimeField);
      if (num1 < 0.0)
        return x.startValueField;
      if (!(num1 <= 1.0))
        return x.stopValueField;
      double num2 = getParameter(x.kindField, num1);
      return FSharpFunc<TValue, TValue>.InvokeFast<double, TValue>(lerp, x.startValueField, x.stopValueField, num2);
    }

    /// <summary>
    /// Same clamping as SampleAt, with the elapsed time computed inline.
    /// </summary>
    [CompilationArgumentCounts(new int[] {1, 1})]
    public static TValue SampleClamped<TValue>(FSharpFunc<TValue, FSharpFunc<TValue, FSharpFunc<double, TValue>>> lerp, MicroTime t, Animation<TValue> b)
    {
      double num1 = (t - b.startTimeField) / (b.stopTimeField - b.startTimeField);
      if (num1 < 0.0)
        return b.startValueField;
      if (!(num1 <= 1.0))
        return b.stopValueField;
      double num2 = getParameter(b.kindField, num1);
      return FSharpFunc<TValue, TValue>.InvokeFast<double, TValue>(lerp, b.startValueField, b.stopValueField, num2);
    }
  }
}
