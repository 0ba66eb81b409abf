/*
 * Provides ordering for KeyEvent values and hashing and equality for OrbitMessage values, along
 * with a few static values set once when the type is first used. The two key-event comparers order
 * events by their ctrl, shift, alt and meta flags, in that fixed priority. Each OrbitMessage
 * helper switches on Tag, downcasts to the matching case type and reads that case's fields.
 * Hashing folds the fields into a running int seeded with the tag. The two equality methods differ
 * only in how they treat doubles and which F# equality primitive they pass vector fields to, and
 * both assume the second argument has the same tag as the first. The static constructor records a
 * start timestamp, starts two stopwatches and builds a default orbit state.
 */
using Velvilio.Volumes.Api;

namespace Comparison;

/// <summary>
/// A static class, so it holds no instance state: every helper works only on its parameters, and
/// the only shared state is the static fields at the end.
/// </summary>
static class OrbitMessageHelpers {
    /// <summary>
    /// DebuggerNonUserCode marks this method as non-user code, so a debugger with Just My Code
    /// enabled steps over it. The method gives a lexicographic order over four flags. ctrl decides
    /// the result unless both sides match, then shift, then alt, then meta. Each flag maps false to
    /// 0 and true to 1, so an event with a flag set sorts after one without it. The result is
    /// always -1, 0 or 1.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal static int CompareKeyEventsGeneric(global::Velvilio.Volumes.Api.KeyEvent @this, global::Velvilio.Volumes.Api.KeyEvent obj, global::Microsoft.FSharp.Core.Unit unitVar) { 
      int first;
      bool left = @this.ctrl;
      bool right = obj.ctrl;
      int cmp1;
      // Example: this.ctrl = false and obj.ctrl = true gives 0 < 1, so cmp1 = -1 and the method
      // returns -1 without reading shift.
      if(((left ? 1 : 0)) < ((right ? 1 : 0))) {
         cmp1 = -1;
      }
      else {
         // This branch runs only when left >= right. It yields 1 only when this has the flag and
         // obj does not; equal flags give 0.
         cmp1 = ((left ? 1 : 0)) > ((right ? 1 : 0)) ? 1 : 0;
      }
      first = cmp1;
      // The two guards together return on any nonzero result, so only a tie on ctrl falls through
      // to shift.
      if (first < 0) {
        return first;
      }
      if (first > 0) {
        return first;
      }
      // The same two locals are reused for each later flag, because the earlier values are not
      // needed once their comparison tied.
      left = @this.shift;
      right = obj.shift;
      int cmp2;
      // Same 0/1 mapping as for ctrl. Example: ctrl tied, this.shift = true, obj.shift = false
      // gives 1 > 0, so cmp2 = 1 and the method returns 1.
      if(((left ? 1 : 0)) < ((right ? 1 : 0))) {
         cmp2 = -1;
      }
      else {
         cmp2 = ((left ? 1 : 0)) > ((right ? 1 : 0)) ? 1 : 0;
      }
      int second = cmp2;
      if (second < 0) {
        return second;
      }
      if (second > 0) {
        return second;
      }
      // alt is reached only when both ctrl and shift tied.
      left = @this.alt;
      right = obj.alt;
      int cmp3;
      if(((left ? 1 : 0)) < ((right ? 1 : 0))) {
         cmp3 = -1;
      }
      else {
         cmp3 = ((left ? 1 : 0)) > ((right ? 1 : 0)) ? 1 : 0;
      }
      int third = cmp3;
      if (third < 0) {
        return third;
      }
      if (third > 0) {
        return third;
      }
      // meta is the final tiebreaker, so its comparison is returned directly. Example: all four
      // flags equal gives 0; only meta differing, with this.meta = true, gives 1.
      left = @this.meta;
      right = obj.meta;
      if(((left ? 1 : 0)) < ((right ? 1 : 0))) {
         return -1;
      }
      return ((left ? 1 : 0)) > ((right ? 1 : 0)) ? 1 : 0;
    }
    
    /// <summary>
    /// Reads the same fields in the same order and returns the same -1/0/1 values as
    /// CompareKeyEventsGeneric, so the two give identical orderings for any pair of events. The
    /// Unit parameter carries no data.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal static int CompareKeyEventsDirect(global::Velvilio.Volumes.Api.KeyEvent @this, global::Velvilio.Volumes.Api.KeyEvent objTemp, global::Microsoft.FSharp.Core.Unit unitVar) { 
      int first;
      bool left = @this.ctrl;
      bool right = objTemp.ctrl;
      int cmp1;
      if(((left ? 1 : 0)) < ((right ? 1 : 0))) {
         cmp1 = -1;
      }
      else {
         cmp1 = ((left ? 1 : 0)) > ((right ? 1 : 0)) ? 1 : 0;
      }
      first = cmp1;
      // As in the generic version, any nonzero ctrl result ends the comparison here.
      if (first < 0) {
        return first;
      }
      if (first > 0) {
        return first;
      }
      left = @this.shift;
      right = objTemp.shift;
      int cmp2;
      if(((left ? 1 : 0)) < ((right ? 1 : 0))) {
         cmp2 = -1;
      }
      else {
         cmp2 = ((left ? 1 : 0)) > ((right ? 1 : 0)) ? 1 : 0;
      }
      int second = cmp2;
      if (second < 0) {
        return second;
      }
      if (second > 0) {
        return second;
      }
      left = @this.alt;
      right = objTemp.alt;
      int cmp3;
      if(((left ? 1 : 0)) < ((right ? 1 : 0))) {
         cmp3 = -1;
      }
      else {
         cmp3 = ((left ? 1 : 0)) > ((right ? 1 : 0)) ? 1 : 0;
      }
      int third = cmp3;
      if (third < 0) {
        return third;
      }
      if (third > 0) {
        return third;
      }
      // The last flag decides only when ctrl, shift and alt all tied.
      left = @this.meta;
      right = objTemp.meta;
      if(((left ? 1 : 0)) < ((right ? 1 : 0))) {
         return -1;
      }
      return ((left ? 1 : 0)) > ((right ? 1 : 0)) ? 1 : 0;
    }

    /// <summary>
    /// Hashes an OrbitMessage. The tag seeds num, then each field's hash is folded in as num =
    /// -1640531527 + (fieldHash + (num &lt;&lt; 6) + (num &gt;&gt; 2)). Seeding with the tag keeps
    /// cases with identical payloads apart, for example SetPhi and SetTheta holding the same
    /// double. Field hashes go through GenericHashWithComparerIntrinsic with comp, so the caller's
    /// comparer decides how doubles and vectors hash.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal static int HashOrbitMessage(global::System.Collections.IEqualityComparer comp, global::Velvilio.Volumes.Api.OrbitMessage @this, global::Microsoft.FSharp.Core.Unit unitVar) { 
      int num = 0;
      // Tags with no case here, including 4, fall to the default branch and hash to the stored tag
      // itself.
      switch (@this.Tag) {
      case 0: {
        OrbitMessage.PointerDown message = (OrbitMessage.PointerDown)@this;
        // num is set to the tag even though it already starts at 0, so each branch mixes from its
        // own tag value.
        num = 0;
        // Fields are folded in the order pos, isTouch, button, id, which is the reverse of the
        // order the equality methods test them. Because the fold depends on order, changing it
        // changes every hash value but not which messages are equal.
        num = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, message._pos) + ((num << 6) + (num >> 2)));
        // A bool enters the fold as 0 or 1, so a touch and a non-touch pointer at the same
        // position get different hashes.
        num = -1640531527 + ((message._isTouch ? 1 : 0) + ((num << 6) + (num >> 2)));
        // button is cast to int, so its numeric value is folded in directly, without a separate
        // hash call.
        num = -1640531527 + ((int)message._button + ((num << 6) + (num >> 2)));
        num = -1640531527 + (message._id + ((num << 6) + (num >> 2)));
        return num;
      }
      case 1: {
        OrbitMessage.PointerUp message = (OrbitMessage.PointerUp)@this;
        // PointerUp has no button, so it folds three fields where PointerDown and PointerMove fold
        // four.
        num = 1;
        num = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, message._pos) + ((num << 6) + (num >> 2)));
        num = -1640531527 + ((message._isTouch ? 1 : 0) + ((num << 6) + (num >> 2)));
        num = -1640531527 + (message._id + ((num << 6) + (num >> 2)));
        return num;
      }
      case 2: {
        OrbitMessage.PointerMove message = (OrbitMessage.PointerMove)@this;
        num = 2;
        num = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, message._pos) + ((num << 6) + (num >> 2)));
        num = -1640531527 + ((message._isTouch ? 1 : 0) + ((num << 6) + (num >> 2)));
        num = -1640531527 + ((int)message._button + ((num << 6) + (num >> 2)));
        num = -1640531527 + (message._id + ((num << 6) + (num >> 2)));
        return num;
      }
      case 3: {
        OrbitMessage.Wheel message = (OrbitMessage.Wheel)@this;
        num = 3;
        // Wheel folds its delta vector first, then the shift flag as 0 or 1.
        num = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, message._delta) + ((num << 6) + (num >> 2)));
        num = -1640531527 + ((message._shift ? 1 : 0) + ((num << 6) + (num >> 2)));
        return num;
      }
      case 5: {
        OrbitMessage.SetTargetCenter message = (OrbitMessage.SetTargetCenter)@this;
        num = 5;
        // item2 is folded before item1. item1 is hashed through its own GetHashCode(comp) rather
        // than the generic helper, with the same comparer passed along.
        num = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, message.item2) + ((num << 6) + (num >> 2)));
        num = -1640531527 + (message.item1.GetHashCode(comp) + ((num << 6) + (num >> 2)));
        return num;
      }
      case 6: {
        OrbitMessage.SetTargetPhi message = (OrbitMessage.SetTargetPhi)@this;
        num = 6;
        // Worked step: num = 6, so (6 << 6) + (6 >> 2) = 384 + 1 = 385, and the result is
        // -1640531527 + h + 385, where h is the hash of item.
        num = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, message.item) + ((num << 6) + (num >> 2)));
        return num;
      }
      case 7: {
        OrbitMessage.SetTargetTheta message = (OrbitMessage.SetTargetTheta)@this;
        num = 7;
        num = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, message.item) + ((num << 6) + (num >> 2)));
        return num;
      }
      case 8: {
        OrbitMessage.SetTargetRadius message = (OrbitMessage.SetTargetRadius)@this;
        num = 8;
        num = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, message.item) + ((num << 6) + (num >> 2)));
        return num;
      }
      case 9: {
        OrbitMessage.SetPhi message = (OrbitMessage.SetPhi)@this;
        num = 9;
        num = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, message.item) + ((num << 6) + (num >> 2)));
        return num;
      }
      case 10: {
        OrbitMessage.SetTheta message = (OrbitMessage.SetTheta)@this;
        num = 10;
        num = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, message.item) + ((num << 6) + (num >> 2)));
        return num;
      }
      case 11: {
        OrbitMessage.SetRadius message = (OrbitMessage.SetRadius)@this;
        num = 11;
        num = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, message.item) + ((num << 6) + (num >> 2)));
        return num;
      }
      case 12: {
        OrbitMessage.SetCenter message = (OrbitMessage.SetCenter)@this;
        num = 12;
        num = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, message.item) + ((num << 6) + (num >> 2)));
        return num;
      }
      case 13: {
        OrbitMessage.Set message = (OrbitMessage.Set)@this;
        num = 13;
        // Set and SetTarget fold theta, phi, radius and center in the same order, so identical
        // field values under these two cases differ only through their seeds, 13 and 14.
        num = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, message._theta) + ((num << 6) + (num >> 2)));
        num = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, message._phi) + ((num << 6) + (num >> 2)));
        num = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, message._radius) + ((num << 6) + (num >> 2)));
        num = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, message._center) + ((num << 6) + (num >> 2)));
        return num;
      }
      case 14: {
        OrbitMessage.SetTarget message = (OrbitMessage.SetTarget)@this;
        num = 14;
        num = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, message._theta) + ((num << 6) + (num >> 2)));
        num = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, message._phi) + ((num << 6) + (num >> 2)));
        num = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, message._radius) + ((num << 6) + (num >> 2)));
        num = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, message._center) + ((num << 6) + (num >> 2)));
        return num;
      }
      case 15: {
        OrbitMessage.UpdateCenter message = (OrbitMessage.UpdateCenter)@this;
        num = 15;
        num = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, message.item) + ((num << 6) + (num >> 2)));
        return num;
      }
      default:
        // Returns _tag with no mixing, so all messages sharing such a tag hash the same. This
        // matches the equality methods, which treat any two of them as equal.
        return @this._tag;
      }
    }

    /// <summary>
    /// Tests equality under a caller-supplied IEqualityComparer. It switches on this message's tag
    /// and casts that to the same case type, so the caller must already know the tags match; a
    /// different case type makes the cast throw InvalidCastException. Double fields compare with
    /// ==, so a NaN field makes a message unequal even to itself. Vector fields are passed with
    /// comp to GenericEqualityWithComparerIntrinsic.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal static bool OrbitMessagesEqualWithComparer(global::Velvilio.Volumes.Api.OrbitMessage @this, global::Velvilio.Volumes.Api.OrbitMessage that, global::System.Collections.IEqualityComparer comp, global::Microsoft.FSharp.Core.Unit unitVar) { 
      switch (@this.Tag) {
        case 0: {
          global::Velvilio.Volumes.Api.OrbitMessage.PointerDown message = (global::Velvilio.Volumes.Api.OrbitMessage.PointerDown)(object)@this;
          global::Velvilio.Volumes.Api.OrbitMessage.PointerDown other = (global::Velvilio.Volumes.Api.OrbitMessage.PointerDown)(object)that;
          // Tests id, then button, then isTouch, and pos last. The first mismatch returns false,
          // so the vector comparison runs only when all three scalars agree.
          if (message._id == other._id)
          {
            if (message._button == other._button)
            {
              if (message._isTouch == other._isTouch)
              {
                return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<global::Aardvark.Base.V2i>(comp, message._pos, other._pos);
              }
              else
              {
                return false;
              }
            }
            else
            {
              return false;
            }
          }
          else
          {
            return false;
          }
        }
        case 1: {
          global::Velvilio.Volumes.Api.OrbitMessage.PointerUp message = (global::Velvilio.Volumes.Api.OrbitMessage.PointerUp)(object)@this;
          global::Velvilio.Volumes.Api.OrbitMessage.PointerUp other = (global::Velvilio.Volumes.Api.OrbitMessage.PointerUp)(object)that;
          // Same chain as PointerDown but without the button check, because PointerUp has no
          // button.
          if (message._id == other._id)
          {
            if (message._isTouch == other._isTouch)
            {
              return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<global::Aardvark.Base.V2i>(comp, message._pos, other._pos);
            }
            else
            {
              return false;
            }
          }
          else
          {
            return false;
          }
        }
        case 2: {
          global::Velvilio.Volumes.Api.OrbitMessage.PointerMove message = (global::Velvilio.Volumes.Api.OrbitMessage.PointerMove)(object)@this;
          global::Velvilio.Volumes.Api.OrbitMessage.PointerMove other = (global::Velvilio.Volumes.Api.OrbitMessage.PointerMove)(object)that;
          // PointerMove uses exactly the PointerDown field order.
          if (message._id == other._id)
          {
            if (message._button == other._button)
            {
              if (message._isTouch == other._isTouch)
              {
                return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<global::Aardvark.Base.V2i>(comp, message._pos, other._pos);
              }
              else
              {
                return false;
              }
            }
            else
            {
              return false;
            }
          }
          else
          {
            return false;
          }
        }
        case 3: {
          global::Velvilio.Volumes.Api.OrbitMessage.Wheel message = (global::Velvilio.Volumes.Api.OrbitMessage.Wheel)(object)@this;
          global::Velvilio.Volumes.Api.OrbitMessage.Wheel other = (global::Velvilio.Volumes.Api.OrbitMessage.Wheel)(object)that;
          // shift is tested before the V2d delta; the delta is compared only when the flags match.
          if (message._shift == other._shift)
          {
            return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<global::Aardvark.Base.V2d>(comp, message._delta, other._delta);
          }
          else
          {
            return false;
          }
        }
        case 5: {
          global::Velvilio.Volumes.Api.OrbitMessage.SetTargetCenter message = (global::Velvilio.Volumes.Api.OrbitMessage.SetTargetCenter)(object)@this;
          global::Velvilio.Volumes.Api.OrbitMessage.SetTargetCenter other = (global::Velvilio.Volumes.Api.OrbitMessage.SetTargetCenter)(object)that;
          global::Velvilio.Volumes.Api.AnimationKind kind = message.item1;
          global::Velvilio.Volumes.Api.AnimationKind otherKind = other.item1;
          // The AnimationKind is compared via Equals(object, comp), passing the comparer along.
          // item2 is compared only when the kinds match.
          if (kind.Equals((object)otherKind, comp))
          {
            return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<global::Aardvark.Base.V3d>(comp, message.item2, other.item2);
          }
          else
          {
            return false;
          }
        }
        case 6: {
          global::Velvilio.Volumes.Api.OrbitMessage.SetTargetPhi message = (global::Velvilio.Volumes.Api.OrbitMessage.SetTargetPhi)(object)@this;
          global::Velvilio.Volumes.Api.OrbitMessage.SetTargetPhi other = (global::Velvilio.Volumes.Api.OrbitMessage.SetTargetPhi)(object)that;
          // Plain == on doubles: 0.0 and -0.0 are equal, and NaN equals nothing, not even another
          // NaN.
          return message.item == other.item;
        }
        case 7: {
          global::Velvilio.Volumes.Api.OrbitMessage.SetTargetTheta message = (global::Velvilio.Volumes.Api.OrbitMessage.SetTargetTheta)(object)@this;
          global::Velvilio.Volumes.Api.OrbitMessage.SetTargetTheta other = (global::Velvilio.Volumes.Api.OrbitMessage.SetTargetTheta)(object)that;
          return message.item == other.item;
        }
        case 8: {
          global::Velvilio.Volumes.Api.OrbitMessage.SetTargetRadius message = (global::Velvilio.Volumes.Api.OrbitMessage.SetTargetRadius)(object)@this;
          global::Velvilio.Volumes.Api.OrbitMessage.SetTargetRadius other = (global::Velvilio.Volumes.Api.OrbitMessage.SetTargetRadius)(object)that;
          return message.item == other.item;
        }
        case 9: {
          global::Velvilio.Volumes.Api.OrbitMessage.SetPhi message = (global::Velvilio.Volumes.Api.OrbitMessage.SetPhi)(object)@this;
          global::Velvilio.Volumes.Api.OrbitMessage.SetPhi other = (global::Velvilio.Volumes.Api.OrbitMessage.SetPhi)(object)that;
          return message.item == other.item;
        }
        case 10: {
          global::Velvilio.Volumes.Api.OrbitMessage.SetTheta message = (global::Velvilio.Volumes.Api.OrbitMessage.SetTheta)(object)@this;
          global::Velvilio.Volumes.Api.OrbitMessage.SetTheta other = (global::Velvilio.Volumes.Api.OrbitMessage.SetTheta)(object)that;
          return message.item == other.item;
        }
        case 11: {
          global::Velvilio.Volumes.Api.OrbitMessage.SetRadius message = (global::Velvilio.Volumes.Api.OrbitMessage.SetRadius)(object)@this;
          global::Velvilio.Volumes.Api.OrbitMessage.SetRadius other = (global::Velvilio.Volumes.Api.OrbitMessage.SetRadius)(object)that;
          return message.item == other.item;
        }
        case 12: {
          global::Velvilio.Volumes.Api.OrbitMessage.SetCenter message = (global::Velvilio.Volumes.Api.OrbitMessage.SetCenter)(object)@this;
          global::Velvilio.Volumes.Api.OrbitMessage.SetCenter other = (global::Velvilio.Volumes.Api.OrbitMessage.SetCenter)(object)that;
          // Only the single V3d payload is compared, through the comparer-based primitive.
          return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<global::Aardvark.Base.V3d>(comp, message.item, other.item);
        }
        case 13: {
          global::Velvilio.Volumes.Api.OrbitMessage.Set message = (global::Velvilio.Volumes.Api.OrbitMessage.Set)(object)@this;
          global::Velvilio.Volumes.Api.OrbitMessage.Set other = (global::Velvilio.Volumes.Api.OrbitMessage.Set)(object)that;
          // Center is tested first, then radius, phi and theta. Each must match before the next is
          // tested, and each double uses plain ==.
          if (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<global::Aardvark.Base.V3d>(comp, message._center, other._center))
          {
            if (message._radius == other._radius)
            {
              if (message._phi == other._phi)
              {
                return message._theta == other._theta;
              }
              else
              {
                return false;
              }
            }
            else
            {
              return false;
            }
          }
          else
          {
            return false;
          }
        }
        case 14: {
          global::Velvilio.Volumes.Api.OrbitMessage.SetTarget message = (global::Velvilio.Volumes.Api.OrbitMessage.SetTarget)(object)@this;
          global::Velvilio.Volumes.Api.OrbitMessage.SetTarget other = (global::Velvilio.Volumes.Api.OrbitMessage.SetTarget)(object)that;
          // SetTarget repeats the Set chain field for field.
          if (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<global::Aardvark.Base.V3d>(comp, message._center, other._center))
          {
            if (message._radius == other._radius)
            {
              if (message._phi == other._phi)
              {
                return message._theta == other._theta;
              }
              else
              {
                return false;
              }
            }
            else
            {
              return false;
            }
          }
          else
          {
            return false;
          }
        }
        case 15: {
          global::Velvilio.Volumes.Api.OrbitMessage.UpdateCenter message = (global::Velvilio.Volumes.Api.OrbitMessage.UpdateCenter)(object)@this;
          global::Velvilio.Volumes.Api.OrbitMessage.UpdateCenter other = (global::Velvilio.Volumes.Api.OrbitMessage.UpdateCenter)(object)that;
          // The one V3d payload decides the result.
          return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<global::Aardvark.Base.V3d>(comp, message.item, other.item);
        }
        default:
          // Tags with no case, including 4, compare equal without reading any field, and that is
          // never cast on this path.
          return true;
      }
    }

    /// <summary>
    /// Tests equality without an external comparer. It uses the same case order, field order and
    /// same-tag precondition as OrbitMessagesEqualWithComparer. Doubles follow an equivalence rule
    /// in which two NaNs count as equal, so every message equals itself. Vectors go to
    /// GenericEqualityERIntrinsic instead of the comparer-based primitive.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal static bool OrbitMessagesEqual(global::Velvilio.Volumes.Api.OrbitMessage @this, global::Velvilio.Volumes.Api.OrbitMessage obj, global::Microsoft.FSharp.Core.Unit unitVar) {
      // Scratch locals shared by every double test below. Each case writes both before reading
      // them, so no value carries over between cases.
      double value;
      double otherValue;
      switch (@this.Tag) {
        case 0: {
          global::Velvilio.Volumes.Api.OrbitMessage.PointerDown message = (global::Velvilio.Volumes.Api.OrbitMessage.PointerDown)(object)@this;
          global::Velvilio.Volumes.Api.OrbitMessage.PointerDown other = (global::Velvilio.Volumes.Api.OrbitMessage.PointerDown)(object)obj;
          if (message._id == other._id)
          {
            if (message._button == other._button)
            {
              if (message._isTouch == other._isTouch)
              {
                // The positions are compared only after id, button and isTouch all matched.
                return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<global::Aardvark.Base.V2i>(message._pos, other._pos);
              }
              else
              {
                return false;
              }
            }
            else
            {
              return false;
            }
          }
          else
          {
            return false;
          }
        }
        case 1: {
          global::Velvilio.Volumes.Api.OrbitMessage.PointerUp message = (global::Velvilio.Volumes.Api.OrbitMessage.PointerUp)(object)@this;
          global::Velvilio.Volumes.Api.OrbitMessage.PointerUp other = (global::Velvilio.Volumes.Api.OrbitMessage.PointerUp)(object)obj;
          if (message._id == other._id)
          {
            if (message._isTouch == other._isTouch)
            {
              return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<global::Aardvark.Base.V2i>(message._pos, other._pos);
            }
            else
            {
              return false;
            }
          }
          else
          {
            return false;
          }
        }
        case 2: {
          global::Velvilio.Volumes.Api.OrbitMessage.PointerMove message = (global::Velvilio.Volumes.Api.OrbitMessage.PointerMove)(object)@this;
          global::Velvilio.Volumes.Api.OrbitMessage.PointerMove other = (global::Velvilio.Volumes.Api.OrbitMessage.PointerMove)(object)obj;
          if (message._id == other._id)
          {
            if (message._button == other._button)
            {
              if (message._isTouch == other._isTouch)
              {
                return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<global::Aardvark.Base.V2i>(message._pos, other._pos);
              }
              else
              {
                return false;
              }
            }
            else
            {
              return false;
            }
          }
          else
          {
            return false;
          }
        }
        case 3: {
          global::Velvilio.Volumes.Api.OrbitMessage.Wheel message = (global::Velvilio.Volumes.Api.OrbitMessage.Wheel)(object)@this;
          global::Velvilio.Volumes.Api.OrbitMessage.Wheel other = (global::Velvilio.Volumes.Api.OrbitMessage.Wheel)(object)obj;
          if (message._shift == other._shift)
          {
            return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<global::Aardvark.Base.V2d>(message._delta, other._delta);
          }
          else
          {
            return false;
          }
        }
        case 5: {
          global::Velvilio.Volumes.Api.OrbitMessage.SetTargetCenter message = (global::Velvilio.Volumes.Api.OrbitMessage.SetTargetCenter)(object)@this;
          global::Velvilio.Volumes.Api.OrbitMessage.SetTargetCenter other = (global::Velvilio.Volumes.Api.OrbitMessage.SetTargetCenter)(object)obj;
          // item1 uses its parameterless Equals here, unlike the comparer form in the other
          // method.
          if (message.item1.Equals(other.item1))
          {
            return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<global::Aardvark.Base.V3d>(message.item2, other.item2);
          }
          else
          {
            return false;
          }
        }
        case 6: {
          global::Velvilio.Volumes.Api.OrbitMessage.SetTargetPhi message = (global::Velvilio.Volumes.Api.OrbitMessage.SetTargetPhi)(object)@this;
          global::Velvilio.Volumes.Api.OrbitMessage.SetTargetPhi other = (global::Velvilio.Volumes.Api.OrbitMessage.SetTargetPhi)(object)obj;
          // Example: value = NaN and otherValue = NaN. == is false, IsNaN(value) is true, so the
          // result is IsNaN(otherValue), which is true. With value = NaN and otherValue = 1.0 the
          // result is false.
          value = message.item;
          otherValue = other.item;
          if (value == otherValue)
          {
            return true;
          }
          // Reached only when == failed. A non-NaN value then means the values differ; a NaN value
          // leaves the answer to otherValue alone. 0.0 and -0.0 still match through ==.
          if (double.IsNaN(value))
          {
            return double.IsNaN(otherValue);
          }
          return false;
        }
        case 7: {
          global::Velvilio.Volumes.Api.OrbitMessage.SetTargetTheta message = (global::Velvilio.Volumes.Api.OrbitMessage.SetTargetTheta)(object)@this;
          global::Velvilio.Volumes.Api.OrbitMessage.SetTargetTheta other = (global::Velvilio.Volumes.Api.OrbitMessage.SetTargetTheta)(object)obj;
          value = message.item;
          otherValue = other.item;
          if (value == otherValue)
          {
            return true;
          }
          if (double.IsNaN(value))
          {
            return double.IsNaN(otherValue);
          }
          return false;
        }
        case 8: {
          global::Velvilio.Volumes.Api.OrbitMessage.SetTargetRadius message = (global::Velvilio.Volumes.Api.OrbitMessage.SetTargetRadius)(object)@this;
          global::Velvilio.Volumes.Api.OrbitMessage.SetTargetRadius other = (global::Velvilio.Volumes.Api.OrbitMessage.SetTargetRadius)(object)obj;
          value = message.item;
          otherValue = other.item;
          if (value == otherValue)
          {
            return true;
          }
          if (double.IsNaN(value))
          {
            return double.IsNaN(otherValue);
          }
          return false;
        }
        case 9: {
          global::Velvilio.Volumes.Api.OrbitMessage.SetPhi message = (global::Velvilio.Volumes.Api.OrbitMessage.SetPhi)(object)@this;
          global::Velvilio.Volumes.Api.OrbitMessage.SetPhi other = (global::Velvilio.Volumes.Api.OrbitMessage.SetPhi)(object)obj;
          value = message.item;
          otherValue = other.item;
          if (value == otherValue)
          {
            return true;
          }
          if (double.IsNaN(value))
          {
            return double.IsNaN(otherValue);
          }
          return false;
        }
        case 10: {
          global::Velvilio.Volumes.Api.OrbitMessage.SetTheta message = (global::Velvilio.Volumes.Api.OrbitMessage.SetTheta)(object)@this;
          global::Velvilio.Volumes.Api.OrbitMessage.SetTheta other = (global::Velvilio.Volumes.Api.OrbitMessage.SetTheta)(object)obj;
          value = message.item;
          otherValue = other.item;
          if (value == otherValue)
          {
            return true;
          }
          if (double.IsNaN(value))
          {
            return double.IsNaN(otherValue);
          }
          return false;
        }
        case 11: {
          global::Velvilio.Volumes.Api.OrbitMessage.SetRadius message = (global::Velvilio.Volumes.Api.OrbitMessage.SetRadius)(object)@this;
          global::Velvilio.Volumes.Api.OrbitMessage.SetRadius other = (global::Velvilio.Volumes.Api.OrbitMessage.SetRadius)(object)obj;
          value = message.item;
          otherValue = other.item;
          if (value == otherValue)
          {
            return true;
          }
          if (double.IsNaN(value))
          {
            return double.IsNaN(otherValue);
          }
          return false;
        }
        case 12: {
          global::Velvilio.Volumes.Api.OrbitMessage.SetCenter message = (global::Velvilio.Volumes.Api.OrbitMessage.SetCenter)(object)@this;
          global::Velvilio.Volumes.Api.OrbitMessage.SetCenter other = (global::Velvilio.Volumes.Api.OrbitMessage.SetCenter)(object)obj;
          return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<global::Aardvark.Base.V3d>(message.item, other.item);
        }
        case 13: {
          global::Velvilio.Volumes.Api.OrbitMessage.Set message = (global::Velvilio.Volumes.Api.OrbitMessage.Set)(object)@this;
          global::Velvilio.Volumes.Api.OrbitMessage.Set other = (global::Velvilio.Volumes.Api.OrbitMessage.Set)(object)obj;
          if (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<global::Aardvark.Base.V3d>(message._center, other._center))
          {
            // radius, phi and theta each use the same ==-then-NaN rule, unrolled into a bool so
            // the chain can stop at the first mismatch.
            value = message._radius;
            otherValue = other._radius;
            bool radiusEqual;
            if (value == otherValue)
            {
              radiusEqual = true;
            }
            else if (double.IsNaN(value))
            {
              // A NaN radius matches only another NaN radius.
              radiusEqual = double.IsNaN(otherValue);
            }
            else
            {
              radiusEqual = false;
            }
            if (radiusEqual)
            {
              value = message._phi;
              otherValue = other._phi;
              bool phiEqual;
              if (value == otherValue)
              {
                phiEqual = true;
              }
              else if (double.IsNaN(value))
              {
                phiEqual = double.IsNaN(otherValue);
              }
              else
              {
                phiEqual = false;
              }
              if (phiEqual)
              {
                // theta is tested last, so its outcome is returned directly instead of being
                // stored.
                value = message._theta;
                otherValue = other._theta;
                if (value == otherValue)
                {
                  return true;
                }
                if (double.IsNaN(value))
                {
                  return double.IsNaN(otherValue);
                }
                return false;
              }
              else
              {
                return false;
              }
            }
            else
            {
              return false;
            }
          }
          else
          {
            return false;
          }
        }
        case 14: {
          global::Velvilio.Volumes.Api.OrbitMessage.SetTarget message = (global::Velvilio.Volumes.Api.OrbitMessage.SetTarget)(object)@this;
          global::Velvilio.Volumes.Api.OrbitMessage.SetTarget other = (global::Velvilio.Volumes.Api.OrbitMessage.SetTarget)(object)obj;
          // SetTarget uses the same center, radius, phi, theta chain with NaN-tolerant doubles as
          // Set.
          if (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<global::Aardvark.Base.V3d>(message._center, other._center))
          {
            value = message._radius;
            otherValue = other._radius;
            bool radiusEqual;
            if (value == otherValue)
            {
              radiusEqual = true;
            }
            else if (double.IsNaN(value))
            {
              radiusEqual = double.IsNaN(otherValue);
            }
            else
            {
              radiusEqual = false;
            }
            if (radiusEqual)
            {
              value = message._phi;
              otherValue = other._phi;
              bool phiEqual;
              if (value == otherValue)
              {
                phiEqual = true;
              }
              else if (double.IsNaN(value))
              {
                phiEqual = double.IsNaN(otherValue);
              }
              else
              {
                phiEqual = false;
              }
              if (phiEqual)
              {
                value = message._theta;
                otherValue = other._theta;
                if (value == otherValue)
                {
                  return true;
                }
                if (double.IsNaN(value))
                {
                  return double.IsNaN(otherValue);
                }
                return false;
              }
              else
              {
                return false;
              }
            }
            else
            {
              return false;
            }
          }
          else
          {
            return false;
          }
        }
        case 15: {
          global::Velvilio.Volumes.Api.OrbitMessage.UpdateCenter message = (global::Velvilio.Volumes.Api.OrbitMessage.UpdateCenter)(object)@this;
          global::Velvilio.Volumes.Api.OrbitMessage.UpdateCenter other = (global::Velvilio.Volumes.Api.OrbitMessage.UpdateCenter)(object)obj;
          return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<global::Aardvark.Base.V3d>(message.item, other.item);
        }
        default:
          // Tags with no case, including 4, are equal regardless of obj, the same rule as in the
          // comparer-based method.
          return true;
      }
    }
    
    /// <summary>
    /// Local wall-clock time captured during type initialization. Being readonly and static, it
    /// cannot change after the static constructor finishes.
    /// </summary>
    internal static readonly global::System.DateTime StartTime;
    /// <summary>
    /// ClockWatch and FrameWatch are separate Stopwatch instances started back to back, so both
    /// count from nearly the same instant. readonly stops the fields from being reassigned, but
    /// code with access can still call Stop, Reset or Restart on the instances.
    /// </summary>
    internal static readonly global::System.Diagnostics.Stopwatch ClockWatch;
    internal static readonly global::System.Diagnostics.Stopwatch FrameWatch;
    /// <summary>
    /// Built once in the static constructor, so every reader of this field sees the value created
    /// there.
    /// </summary>
    internal static readonly global::Velvilio.Volumes.Api.OrbitState DefaultOrbitState;
    /// <summary>
    /// Not readonly and not set in the static constructor, so it starts at 0 and any code in the
    /// assembly can change it.
    /// </summary>
    internal static int SequenceNumber;
    
    /// <summary>
    /// Runs once, before the first access to any static member of this class. The steps run in the
    /// order written, so StartTime is read just before the two stopwatches start.
    /// </summary>
    static OrbitMessageHelpers() {
      StartTime = global::System.DateTime.Now;
      ClockWatch = global::System.Diagnostics.Stopwatch.StartNew();
      FrameWatch = global::System.Diagnostics.Stopwatch.StartNew();
      // Passes a zero V3d, two equal doubles and 4.0 to OrbitStateModule.create in that order.
      // Changing any of them changes the value every reader of DefaultOrbitState sees.
      DefaultOrbitState = global::Velvilio.Volumes.Api.OrbitStateModule.create(Aardvark.Base.V3d.Zero, 0.7853981633974483, 0.7853981633974483, 4d);
    }
    
}
