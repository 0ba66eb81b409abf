/*
 * Supplies ordering, hashing and equality routines for three types. AnimationKind values are
 * ordered by case tag and then by their single double parameter. Animation values are ordered by
 * their two times and then their two values. OrbitState values are hashed and compared field by
 * field. Each routine takes a trailing Unit argument that it never reads. OrbitState equality
 * comes as two chains with a fixed call order: EqualMiddleFields hands off to EqualTrailingFields
 * using == and a passed comparer, while EqualLeadingFields runs through EqualViewFields into
 * EqualAngleFields using Equals and F#'s equivalence-relation equality.
 */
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
  /// <summary>
  /// Keeps no fields of its own; every member is static and works only on its arguments and the
  /// library's generic comparer.
  /// </summary>
  internal static class Comparers
  {
    /// <summary>
    /// Orders by case tag first, then by the case's parameter; cases without parameters are equal
    /// when their tags match.
    /// </summary>
    [DebuggerNonUserCode]
    internal static int CompareAnimationKinds(AnimationKind @this, AnimationKind obj, Unit unitVar)
    {
      // A null other argument sorts before any instance, so @this is taken to be non-null; a null
      // @this makes the field read below throw NullReferenceException.
      if (obj == null)
        return 1;
      int num1 = @this._tag;
      int num2 = obj._tag;
      // The tag difference carries only a sign, not a fixed -1 or 1: tags 2 and 6 give -4, so
      // callers should test the result against zero.
      if (num1 != num2)
        return num1 - num2;
      switch (@this.Tag)
      {
        // The tag check above is what makes both casts to Spring valid here.
        case 6:
        {
          AnimationKind.Spring spring = (AnimationKind.Spring) @this;
          AnimationKind.Spring objSpring = (AnimationKind.Spring) obj;
          // Example: frequencies 2.0 and 3.5 return -1 at the first test, and equal frequencies
          // return 0 at the third.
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
        // Same three-test pattern as the Spring case, with the exponent taking the place of the
        // frequency.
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
      // obj is cast only for the null test; a non-null obj of another type makes this cast throw
      // InvalidCastException before objTemp is read.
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
          // Unlike CompareAnimationKinds, the NaN fallback here goes through the caller's
          // comparer, so the caller decides where NaN orders.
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
    /// A nonzero n from an earlier comparison is passed through; only a zero n
    /// falls through to the field comparisons.
    /// </summary>
    [DebuggerNonUserCode]
    internal static int CompareAnimations<a>(Animation<a> @this, Animation<a> obj, int n, Unit unitVar)
    {
      // n lets a caller chain this after an earlier key: n = -1 returns -1 without reading either
      // animation.
      if (n != 0)
        return n;
      // Order of keys: the two times first, then the two values, so animations with earlier timing
      // sort first whatever their values.
      int num1 = @this.startTimeField.CompareTo((object) obj.startTimeField, LanguagePrimitives.GenericComparer);
      // Both branches return num1 unchanged, so only a zero falls through to the next key.
      if (num1 < 0)
        return num1;
      if (num1 > 0)
        return num1;
      // Reached only when the start times tie; equal starts with stops of 2 and 3 return the
      // negative result of this comparison.
      int num2 = @this.stopTimeField.CompareTo((object) obj.stopTimeField, LanguagePrimitives.GenericComparer);
      if (num2 < 0)
        return num2;
      if (num2 > 0)
        return num2;
      int num3 = HashCompare.GenericComparisonWithComparerIntrinsic<a>(LanguagePrimitives.GenericComparer, @this.startValueField, obj.startValueField);
      if (num3 < 0)
        return num3;
      if (num3 > 0)
        return num3;
      // The last key is returned as is, so 0 comes out only when all four fields tie; the kind
      // field takes no part in the order.
      return HashCompare.GenericComparisonWithComparerIntrinsic<a>(LanguagePrimitives.GenericComparer, @this.stopValueField, obj.stopValueField);
    }

    /// <summary>
    /// Folds the fields from last to first with the golden-ratio constant and shift mixing;
    /// changing the order or the field set changes every hash.
    /// </summary>
    [DebuggerNonUserCode]
    internal static int HashOrbitState(IEqualityComparer comp, OrbitState @this, Unit unitVar)
    {
      // comp is handed to every field hash except the two booleans, so nested vectors, options and
      // maps hash under the caller's comparer.
      int num1 = 0;
      // Worked start: with num1 = 0 both shift terms are 0, so num2 is just -1640531527 plus the
      // hash of speed. Each later step adds the previous value shifted left by 6 and
      // arithmetically right by 2. In C#'s default unchecked context these sums wrap around
      // instead of throwing.
      int num2 = -1640531527 + (HashCompare.GenericHashWithComparerIntrinsic<double>(comp, @this.speedField) + ((num1 << 6) + (num1 >> 2)));
      int num3 = -1640531527 + (HashCompare.GenericHashWithComparerIntrinsic<double>(comp, @this.zoomSensitivityField) + ((num2 << 6) + (num2 >> 2)));
      int num4 = -1640531527 + (HashCompare.GenericHashWithComparerIntrinsic<double>(comp, @this.moveSensitivityField) + ((num3 << 6) + (num3 >> 2)));
      int num5 = -1640531527 + (HashCompare.GenericHashWithComparerIntrinsic<V2d>(comp, @this.thetaRangeField) + ((num4 << 6) + (num4 >> 2)));
      int num6 = -1640531527 + (HashCompare.GenericHashWithComparerIntrinsic<V2d>(comp, @this.radiusRangeField) + ((num5 << 6) + (num5 >> 2)));
      int num7 = -1640531527 + (HashCompare.GenericHashWithComparerIntrinsic<CameraView>(comp, @this.viewField) + ((num6 << 6) + (num6 >> 2)));
      int num8 = -1640531527 + (HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<MicroTime>>(comp, @this.lastRenderField) + ((num7 << 6) + (num7 >> 2)));
      int num9 = -1640531527 + (HashCompare.GenericHashWithComparerIntrinsic<MapExt<int, Tuple<V2i, MouseButtons>>>(comp, @this.dragStartsField) + ((num8 << 6) + (num8 >> 2)));
      // Booleans contribute 0 or 1 directly instead of going through the comparer.
      int num10 = -1640531527 + ((@this.lockedToSceneField ? 1 : 0) + ((num9 << 6) + (num9 >> 2)));
      int num11 = -1640531527 + ((@this.draggingField ? 1 : 0) + ((num10 << 6) + (num10 >> 2)));
      int num12 = -1640531527 + (HashCompare.GenericHashWithComparerIntrinsic<double>(comp, @this.targetRadiusField) + ((num11 << 6) + (num11 >> 2)));
      int num13 = -1640531527 + (HashCompare.GenericHashWithComparerIntrinsic<double>(comp, @this.targetThetaField) + ((num12 << 6) + (num12 >> 2)));
      int num14 = -1640531527 + (HashCompare.GenericHashWithComparerIntrinsic<double>(comp, @this.targetPhiField) + ((num13 << 6) + (num13 >> 2)));
      int num15 = -1640531527 + (HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<Animation<V2d>>>(comp, @this.panAnimationField) + ((num14 << 6) + (num14 >> 2)));
      int num16 = -1640531527 + (HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<Animation<V3d>>>(comp, @this.centerAnimationField) + ((num15 << 6) + (num15 >> 2)));
      int num17 = -1640531527 + (HashCompare.GenericHashWithComparerIntrinsic<V2d>(comp, @this.shiftField) + ((num16 << 6) + (num16 >> 2)));
      int num18 = -1640531527 + (HashCompare.GenericHashWithComparerIntrinsic<double>(comp, @this.radiusField) + ((num17 << 6) + (num17 >> 2)));
      int num19 = -1640531527 + (HashCompare.GenericHashWithComparerIntrinsic<double>(comp, @this.thetaField) + ((num18 << 6) + (num18 >> 2)));
      int num20 = -1640531527 + (HashCompare.GenericHashWithComparerIntrinsic<double>(comp, @this.phiField) + ((num19 << 6) + (num19 >> 2)));
      int num21 = -1640531527 + (HashCompare.GenericHashWithComparerIntrinsic<V3d>(comp, @this.centerField) + ((num20 << 6) + (num20 >> 2)));
      // The final step folds in sky and returns it with no further scrambling.
      return -1640531527 + (HashCompare.GenericHashWithComparerIntrinsic<V3d>(comp, @this.skyField) + ((num21 << 6) + (num21 >> 2)));
    }

    /// <summary>
    /// Uses ==, under which NaN fields compare unequal, unlike the Equals-based chain below.
    /// </summary>
    [DebuggerNonUserCode]
    internal static bool EqualTrailingFields(OrbitState @this, OrbitState that, IEqualityComparer comp, Unit unitVar)
    {
      // && stops at the first mismatch, so the cheap boolean test runs first and the
      // comparer-based map, option and vector tests run only when it passes; the three doubles
      // bypass the comparer and use == directly.
      return @this.lockedToSceneField == that.lockedToSceneField && HashCompare.GenericEqualityWithComparerIntrinsic<MapExt<int, Tuple<V2i, MouseButtons>>>(comp, @this.dragStartsField, that.dragStartsField) && (HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<MicroTime>>(comp, @this.lastRenderField, that.lastRenderField) && HashCompare.GenericEqualityWithComparerIntrinsic<CameraView>(comp, @this.viewField, that.viewField)) && (HashCompare.GenericEqualityWithComparerIntrinsic<V2d>(comp, @this.radiusRangeField, that.radiusRangeField) && HashCompare.GenericEqualityWithComparerIntrinsic<V2d>(comp, @this.thetaRangeField, that.thetaRangeField)) && (@this.moveSensitivityField == that.moveSensitivityField && @this.zoomSensitivityField == that.zoomSensitivityField && @this.speedField == that.speedField);
    }

    /// <summary>
    /// Together with EqualTrailingFields it checks seventeen fields; theta, phi, center and sky are
    /// not among them.
    /// </summary>
    [DebuggerNonUserCode]
    internal static bool EqualMiddleFields(OrbitState @this, OrbitState that, IEqualityComparer comp, Unit unitVar)
    {
      // Checks its fields first and then calls EqualTrailingFields, so the two together cover the
      // state from hq onward.
      return @this.radiusField == that.radiusField && HashCompare.GenericEqualityWithComparerIntrinsic<V2d>(comp, @this.shiftField, that.shiftField) && (HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<Animation<V3d>>>(comp, @this.centerAnimationField, that.centerAnimationField) && HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<Animation<V2d>>>(comp, @this.panAnimationField, that.panAnimationField)) && @this.targetPhiField == that.targetPhiField && @this.targetThetaField == that.targetThetaField && (@this.targetRadiusField == that.targetRadiusField && @this.draggingField == that.draggingField) && Comparers.EqualTrailingFields(@this, that, comp, (Unit) null);
    }

    /// <summary>
    /// Double.Equals treats NaN as equal to NaN, which keeps this equality reflexive.
    /// </summary>
    [DebuggerNonUserCode]
    internal static bool EqualAngleFields(OrbitState @this, OrbitState obj, Unit unitVar)
    {
      // The range vectors go through F#'s equivalence-relation equality rather than a comparer, so
      // this chain needs no IEqualityComparer argument.
      return HashCompare.GenericEqualityERIntrinsic<V2d>(@this.radiusRangeField, obj.radiusRangeField) && HashCompare.GenericEqualityERIntrinsic<V2d>(@this.thetaRangeField, obj.thetaRangeField) && @this.moveSensitivityField.Equals(obj.moveSensitivityField) && @this.zoomSensitivityField.Equals(obj.zoomSensitivityField) && @this.speedField.Equals(obj.speedField);
    }

    /// <summary>
    /// Middle link of the Equals chain: it runs only after EqualLeadingFields has matched its six
    /// fields, and it calls EqualAngleFields as its last test, so that test runs only when
    /// everything here already matched.
    /// </summary>
    [DebuggerNonUserCode]
    internal static bool EqualViewFields(OrbitState @this, OrbitState obj, Unit unitVar)
    {
      return @this.targetThetaField.Equals(obj.targetThetaField) && @this.targetRadiusField.Equals(obj.targetRadiusField) && (@this.draggingField == obj.draggingField && @this.lockedToSceneField == obj.lockedToSceneField) && (HashCompare.GenericEqualityERIntrinsic<MapExt<int, Tuple<V2i, MouseButtons>>>(@this.dragStartsField, obj.dragStartsField) && HashCompare.GenericEqualityERIntrinsic<FSharpOption<MicroTime>>(@this.lastRenderField, obj.lastRenderField)) && (HashCompare.GenericEqualityERIntrinsic<CameraView>(@this.viewField, obj.viewField) && Comparers.EqualAngleFields(@this, obj, (Unit) null));
    }

    /// <summary>
    /// Entry point of the Equals-based chain: it continues into EqualViewFields and then
    /// EqualAngleFields, covering hp through ii.
    /// </summary>
    [DebuggerNonUserCode]
    internal static bool EqualLeadingFields(OrbitState @this, OrbitState obj, Unit unitVar)
    {
      // There is no null test on obj, so a null obj throws on the first field read; across the
      // three links this chain checks eighteen fields, and phi, center and sky are not among them.
      return @this.thetaField.Equals(obj.thetaField) && @this.radiusField.Equals(obj.radiusField) && (HashCompare.GenericEqualityERIntrinsic<V2d>(@this.shiftField, obj.shiftField) && HashCompare.GenericEqualityERIntrinsic<FSharpOption<Animation<V3d>>>(@this.centerAnimationField, obj.centerAnimationField)) && HashCompare.GenericEqualityERIntrinsic<FSharpOption<Animation<V2d>>>(@this.panAnimationField, obj.panAnimationField) && @this.targetPhiField.Equals(obj.targetPhiField) && Comparers.EqualViewFields(@this, obj, (Unit) null);
    }
  }
}
