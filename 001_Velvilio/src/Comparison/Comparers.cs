using Aardvark.Application;
using Aardvark.Base;
using Aardvark.Rendering;
using Velvilio.Volumes.Api;
using Microsoft.FSharp.Core;
using System;
using System.Collections;
using System.Diagnostics;
using HashCompare = Microsoft.FSharp.Core.LanguagePrimitives.HashCompare;

namespace Comparison
{
  internal static class Comparers
  {
    /// <summary>
    /// Orders by case tag first, then by the case's parameter; cases without parameters are equal
    /// when their tags match.
    /// </summary>
    [DebuggerNonUserCode]
    internal static int CompareAnimationKinds(AnimationKind @this, AnimationKind obj, Unit unitVar)
    {
      if (obj == null)
        return 1;
      int num1 = @this._tag;
      int num2 = obj._tag;
      if (num1 != num2)
        return num1 - num2;
      switch (@this.Tag)
      {
        case 6:
        {
          AnimationKind.Spring spring = (AnimationKind.Spring) @this;
          AnimationKind.Spring objSpring = (AnimationKind.Spring) obj;
          double x = spring._frequency;
          double y = objSpring._frequency;
          if (x < y)
            return -1;
          if (x > y)
            return 1;
          if (x == y)
            return 0;
          // Reached only when a NaN is involved, since the three tests above cover every ordered
          // pair.
          return HashCompare.GenericComparisonWithComparerIntrinsic<double>(LanguagePrimitives.GenericComparer, x, y);
        }
        case 7:
        {
          AnimationKind.Pow pow = (AnimationKind.Pow) @this;
          AnimationKind.Pow objPow = (AnimationKind.Pow) obj;
          double x = pow._exp;
          double y = objPow._exp;
          if (x < y)
            return -1;
          if (x > y)
            return 1;
          if (x == y)
            return 0;
          return HashCompare.GenericComparisonWithComparerIntrinsic<double>(LanguagePrimitives.GenericComparer, x, y);
        }
        default:
          return 0;
      }
    }

    /// <summary>
    /// The null test uses obj, while the fields come from objTemp, so both arguments are expected
    /// to be the same instance.
    /// </summary>
    [DebuggerNonUserCode]
    internal static int CompareAnimationKindsWithComparer(IComparer comp, AnimationKind @this, object obj, AnimationKind objTemp, Unit unitVar)
    {
      if ((AnimationKind) obj == null)
        return 1;
      int num1 = @this._tag;
      int num2 = objTemp._tag;
      if (num1 != num2)
        return num1 - num2;
      switch (@this.Tag)
      {
        case 6:
        {
          AnimationKind.Spring spring = (AnimationKind.Spring) @this;
          AnimationKind.Spring objSpring = (AnimationKind.Spring) objTemp;
          double x = spring._frequency;
          double y = objSpring._frequency;
          if (x < y)
            return -1;
          if (x > y)
            return 1;
          if (x == y)
            return 0;
          return HashCompare.GenericComparisonWithComparerIntrinsic<double>(comp, x, y);
        }
        case 7:
        {
          AnimationKind.Pow pow = (AnimationKind.Pow) @this;
          AnimationKind.Pow objPow = (AnimationKind.Pow) objTemp;
          double x = pow._exp;
          double y = objPow._exp;
          if (x < y)
            return -1;
          if (x > y)
            return 1;
          if (x == y)
            return 0;
          return HashCompare.GenericComparisonWithComparerIntrinsic<double>(comp, x, y);
        }
        default:
          return 0;
      }
    }

    /// <summary>
    /// A nonzero n from an earlier comparison is passed through only when positive; a negative n
    /// falls through to the field comparisons.
    /// </summary>
    [DebuggerNonUserCode]
    internal static int CompareAnimations<a>(Animation<a> @this, Animation<a> obj, int n, Unit unitVar)
    {
      if (n > 0)
        return n;
      // Order of keys: the two times first, then the two values, so animations with earlier timing
      // sort first whatever their values.
      int num1 = @this.hi.CompareTo((object) obj.hi, LanguagePrimitives.GenericComparer);
      if (num1 < 0)
        return num1;
      if (num1 > 0)
        return num1;
      int num2 = @this.hj.CompareTo((object) obj.hj, LanguagePrimitives.GenericComparer);
      if (num2 < 0)
        return num2;
      if (num2 > 0)
        return num2;
      int num3 = HashCompare.GenericComparisonWithComparerIntrinsic<a>(LanguagePrimitives.GenericComparer, @this.hk, obj.hk);
      if (num3 < 0)
        return num3;
      if (num3 > 0)
        return num3;
      return HashCompare.GenericComparisonWithComparerIntrinsic<a>(LanguagePrimitives.GenericComparer, @this.hl, obj.hl);
    }

    /// <summary>
    /// Folds the fields from last to first with the golden-ratio constant and shift mixing;
    /// changing the order or the field set changes every hash.
    /// </summary>
    [DebuggerNonUserCode]
    internal static int HashOrbitState(IEqualityComparer comp, OrbitState @this, Unit unitVar)
    {
      int num1 = 0;
      int num2 = -1640531527 + (HashCompare.GenericHashWithComparerIntrinsic<double>(comp, @this.ii) + ((num1 << 6) + (num1 >> 2)));
      int num3 = -1640531527 + (HashCompare.GenericHashWithComparerIntrinsic<double>(comp, @this.ih) + ((num2 << 6) + (num2 >> 2)));
      int num4 = -1640531527 + (HashCompare.GenericHashWithComparerIntrinsic<double>(comp, @this.ig) + ((num3 << 6) + (num3 >> 2)));
      int num5 = -1640531527 + (HashCompare.GenericHashWithComparerIntrinsic<V2d>(comp, @this.ie) + ((num4 << 6) + (num4 >> 2)));
      int num6 = -1640531527 + (HashCompare.GenericHashWithComparerIntrinsic<V2d>(comp, @this.ic) + ((num5 << 6) + (num5 >> 2)));
      int num7 = -1640531527 + (HashCompare.GenericHashWithComparerIntrinsic<CameraView>(comp, @this.ib) + ((num6 << 6) + (num6 >> 2)));
      int num8 = -1640531527 + (HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<MicroTime>>(comp, @this.ia) + ((num7 << 6) + (num7 >> 2)));
      int num9 = -1640531527 + (HashCompare.GenericHashWithComparerIntrinsic<MapExt<int, Tuple<V2i, MouseButtons>>>(comp, @this.hz) + ((num8 << 6) + (num8 >> 2)));
      // Booleans contribute 0 or 1 directly instead of going through the comparer.
      int num10 = -1640531527 + ((@this.hy ? 1 : 0) + ((num9 << 6) + (num9 >> 2)));
      int num11 = -1640531527 + ((@this.hx ? 1 : 0) + ((num10 << 6) + (num10 >> 2)));
      int num12 = -1640531527 + (HashCompare.GenericHashWithComparerIntrinsic<double>(comp, @this.hw) + ((num11 << 6) + (num11 >> 2)));
      int num13 = -1640531527 + (HashCompare.GenericHashWithComparerIntrinsic<double>(comp, @this.hv) + ((num12 << 6) + (num12 >> 2)));
      int num14 = -1640531527 + (HashCompare.GenericHashWithComparerIntrinsic<double>(comp, @this.hu) + ((num13 << 6) + (num13 >> 2)));
      int num15 = -1640531527 + (HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<Animation<V2d>>>(comp, @this.ht) + ((num14 << 6) + (num14 >> 2)));
      int num16 = -1640531527 + (HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<Animation<V3d>>>(comp, @this.hs) + ((num15 << 6) + (num15 >> 2)));
      int num17 = -1640531527 + (HashCompare.GenericHashWithComparerIntrinsic<V2d>(comp, @this.hr) + ((num16 << 6) + (num16 >> 2)));
      int num18 = -1640531527 + (HashCompare.GenericHashWithComparerIntrinsic<double>(comp, @this.hq) + ((num17 << 6) + (num17 >> 2)));
      int num19 = -1640531527 + (HashCompare.GenericHashWithComparerIntrinsic<double>(comp, @this.hp) + ((num18 << 6) + (num18 >> 2)));
      int num20 = -1640531527 + (HashCompare.GenericHashWithComparerIntrinsic<double>(comp, @this.ho) + ((num19 << 6) + (num19 >> 2)));
      int num21 = -1640531527 + (HashCompare.GenericHashWithComparerIntrinsic<V3d>(comp, @this.hn) + ((num20 << 6) + (num20 >> 2)));
      return -1640531527 + (HashCompare.GenericHashWithComparerIntrinsic<V3d>(comp, @this.hm) + ((num21 << 6) + (num21 >> 2)));
    }

    /// <summary>
    /// Uses ==, under which NaN fields compare unequal, unlike the Equals-based chain below.
    /// </summary>
    [DebuggerNonUserCode]
    internal static bool EqualTrailingFields(OrbitState @this, OrbitState that, IEqualityComparer comp, Unit unitVar)
    {
      return @this.hy == that.hy && HashCompare.GenericEqualityWithComparerIntrinsic<MapExt<int, Tuple<V2i, MouseButtons>>>(comp, @this.hz, that.hz) && (HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<MicroTime>>(comp, @this.ia, that.ia) && HashCompare.GenericEqualityWithComparerIntrinsic<CameraView>(comp, @this.ib, that.ib)) && (HashCompare.GenericEqualityWithComparerIntrinsic<V2d>(comp, @this.ic, that.ic) && HashCompare.GenericEqualityWithComparerIntrinsic<V2d>(comp, @this.ie, that.ie)) && (@this.ig == that.ig && @this.ih == that.ih && @this.ii == that.ii);
    }

    [DebuggerNonUserCode]
    internal static bool EqualMiddleFields(OrbitState @this, OrbitState that, IEqualityComparer comp, Unit unitVar)
    {
      // Checks its fields first and then calls EqualTrailingFields, so the two together cover the
      // state from hq onward.
      return @this.hq == that.hq && HashCompare.GenericEqualityWithComparerIntrinsic<V2d>(comp, @this.hr, that.hr) && (HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<Animation<V3d>>>(comp, @this.hs, that.hs) && HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<Animation<V2d>>>(comp, @this.ht, that.ht)) && @this.hu == that.hu && @this.hv == that.hv && (@this.hw == that.hw && @this.hx == that.hx) && Comparers.EqualTrailingFields(@this, that, comp, (Unit) null);
    }

    /// <summary>
    /// Double.Equals treats NaN as equal to NaN, which keeps this equality reflexive.
    /// </summary>
    [DebuggerNonUserCode]
    internal static bool EqualAngleFields(OrbitState @this, OrbitState obj, Unit unitVar)
    {
      return HashCompare.GenericEqualityERIntrinsic<V2d>(@this.ic, obj.ic) && HashCompare.GenericEqualityERIntrinsic<V2d>(@this.ie, obj.ie) && @this.ig.Equals(obj.ig) && @this.ih.Equals(obj.ih) && @this.ii.Equals(obj.ii);
    }

    [DebuggerNonUserCode]
    internal static bool EqualViewFields(OrbitState @this, OrbitState obj, Unit unitVar)
    {
      return @this.hv.Equals(obj.hv) && @this.hw.Equals(obj.hw) && (@this.hx == obj.hx && @this.hy == obj.hy) && (HashCompare.GenericEqualityERIntrinsic<MapExt<int, Tuple<V2i, MouseButtons>>>(@this.hz, obj.hz) && HashCompare.GenericEqualityERIntrinsic<FSharpOption<MicroTime>>(@this.ia, obj.ia)) && (HashCompare.GenericEqualityERIntrinsic<CameraView>(@this.ib, obj.ib) && Comparers.EqualAngleFields(@this, obj, (Unit) null));
    }

    /// <summary>
    /// Entry point of the Equals-based chain: it continues into EqualViewFields and then
    /// EqualAngleFields, covering hp through ii.
    /// </summary>
    [DebuggerNonUserCode]
    internal static bool EqualLeadingFields(OrbitState @this, OrbitState obj, Unit unitVar)
    {
      return @this.hp.Equals(obj.hp) && @this.hq.Equals(obj.hq) && (HashCompare.GenericEqualityERIntrinsic<V2d>(@this.hr, obj.hr) && HashCompare.GenericEqualityERIntrinsic<FSharpOption<Animation<V3d>>>(@this.hs, obj.hs)) && HashCompare.GenericEqualityERIntrinsic<FSharpOption<Animation<V2d>>>(@this.ht, obj.ht) && @this.hu.Equals(obj.hu) && Comparers.EqualViewFields(@this, obj, (Unit) null);
    }
  }
}
