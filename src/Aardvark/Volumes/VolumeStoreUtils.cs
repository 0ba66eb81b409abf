/*
 * Attaches cleanup, fault observation and fault recovery to FSharp.Data.Adaptive Proc computations
 * and lazily produced ProcList sequences, and adds small helpers for volume stride checks, ceiling
 * division and mip level counts. Each Proc wrapper builds a closure that runs the source through
 * ContinueWith with a continuation object. That continuation inspects the ProcResult before
 * handing it on. The list wrappers defer their work with proc.Delay, and their per-element step
 * classes wrap each Cons tail again with the same wrapper, so the attached behaviour follows the
 * list element by element. The nested closure classes hold their captured arguments in public
 * fields set once by their constructors.
 */
using Aardvark.Base;
using FSharp.Data.Adaptive;
using System;
namespace Aardvark.Volumes
{
  [global::Microsoft.FSharp.Core.AutoOpenAttribute]
  [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Module)]
  public static partial class VolumeStoreUtils
  {
    /// <summary>
    /// Returns a Proc that runs m and then invokes fin for every outcome (value, fault or
    /// cancellation) before the caller's continuation sees the result. Building it runs nothing;
    /// fin is bound to a continuation only when the returned Proc is continued, so running it twice
    /// runs fin twice.
    /// </summary>
    [global::Microsoft.FSharp.Core.CompilationArgumentCountsAttribute(new int[] {1, 2})]
    public static global::FSharp.Data.Adaptive.Proc<a, r> FinallyProc<a, r>(global::FSharp.Data.Adaptive.ProcBuilder x, global::FSharp.Data.Adaptive.Proc<a, r> m, global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Core.Unit> fin) {
      return new global::FSharp.Data.Adaptive.Proc<a, r>(new global::Aardvark.Volumes.VolumeStoreUtils.FinallyProc2<a, r>(m, fin));
    }
    
    /// <summary>
    /// Observes failures of m without changing them. On a fault, fin receives the fault's
    /// exception; on cancellation, it receives a freshly created OperationCanceledException. The
    /// original result is then still forwarded, so downstream code sees the same outcome as without
    /// the wrapper.
    /// </summary>
    [global::Microsoft.FSharp.Core.CompilationArgumentCountsAttribute(new int[] {1, 2})]
    public static global::FSharp.Data.Adaptive.Proc<a, r> WithFaultHandlerProc<a, r>(global::FSharp.Data.Adaptive.ProcBuilder x, global::FSharp.Data.Adaptive.Proc<a, r> m, global::Microsoft.FSharp.Core.FSharpFunc<global::System.Exception, global::Microsoft.FSharp.Core.Unit> fin) {
      return new global::FSharp.Data.Adaptive.Proc<a, r>(new global::Aardvark.Volumes.VolumeStoreUtils.WithFaultHandlerProc2<a, r>(m, fin));
    }
    
    /// <summary>
    /// Overload whose handler returns a replacement Proc. On fault or cancellation, that Proc runs
    /// with the same ProcState and continuation that m was given, so its result takes the place of
    /// the failed one. Successful results pass through untouched.
    /// </summary>
    [global::Microsoft.FSharp.Core.CompilationArgumentCountsAttribute(new int[] {1, 2})]
    public static global::FSharp.Data.Adaptive.Proc<a, r> WithFaultHandlerProc<a, r>(global::FSharp.Data.Adaptive.ProcBuilder x, global::FSharp.Data.Adaptive.Proc<a, r> m, global::Microsoft.FSharp.Core.FSharpFunc<global::System.Exception, global::FSharp.Data.Adaptive.Proc<a, r>> fin) {
      return new global::FSharp.Data.Adaptive.Proc<a, r>(new global::Aardvark.Volumes.VolumeStoreUtils.WithFaultRecoveryProc<a, r>(m, fin));
    }
    
    /// <summary>
    /// Calls fin with the resource at once to build the list, then attaches a DisposeAction for m
    /// through FinallyList. The resource is disposed when the list reaches Nil or when a fault
    /// escapes while an element is produced. An exception from fin itself propagates out of
    /// UsingList before any disposal action is attached.
    /// </summary>
    [global::Microsoft.FSharp.Core.CompilationArgumentCountsAttribute(new int[] {1, 2})]
    public static global::FSharp.Data.Adaptive.ProcList<b, r> UsingList<a, b, r>(global::FSharp.Data.Adaptive.ProcListBuilder x, a m, global::Microsoft.FSharp.Core.FSharpFunc<a, global::FSharp.Data.Adaptive.ProcList<b, r>> fin) where a : global::System.IDisposable {
      return global::Aardvark.Volumes.VolumeStoreUtils.FinallyList<b, r>(x, fin.Invoke(m), new global::Aardvark.Volumes.VolumeStoreUtils.DisposeAction<a>(m));
    }
    
    /// <summary>
    /// Defers the work with proc.Delay around ListTryWithBody, which catches faults in the next
    /// step and wraps each tail again. Example: for a list yielding 1, 2 and then Nil, fin does not
    /// run after 1 or 2, but runs once when Nil is produced.
    /// </summary>
    [global::Microsoft.FSharp.Core.CompilationArgumentCountsAttribute(new int[] {1, 2})]
    public static global::FSharp.Data.Adaptive.ProcList<b, r> FinallyList<b, r>(global::FSharp.Data.Adaptive.ProcListBuilder x, global::FSharp.Data.Adaptive.ProcList<b, r> m, global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Core.Unit> fin) {
      return new global::FSharp.Data.Adaptive.ProcList<b, r>(global::FSharp.Data.Adaptive.ProcBuilderModule.proc.Delay<global::FSharp.Data.Adaptive.ProcListValue<b, r>, r>(new global::Aardvark.Volumes.VolumeStoreUtils.ListTryWithBody<b, r>(x, m, fin)));
    }
    
    /// <summary>
    /// The deferred body is a DelayedProcFunc capturing x, m and onError, where onError maps an
    /// exception to a replacement ProcList. Nothing from m runs until the returned list is run.
    /// </summary>
    [global::Microsoft.FSharp.Core.CompilationArgumentCountsAttribute(new int[] {1, 2})]
    public static global::FSharp.Data.Adaptive.ProcList<b, r> WithFaultHandlerList<b, r>(global::FSharp.Data.Adaptive.ProcListBuilder x, global::FSharp.Data.Adaptive.ProcList<b, r> m, global::Microsoft.FSharp.Core.FSharpFunc<global::System.Exception, global::FSharp.Data.Adaptive.ProcList<b, r>> onError) {
      return new global::FSharp.Data.Adaptive.ProcList<b, r>(global::FSharp.Data.Adaptive.ProcBuilderModule.proc.Delay<global::FSharp.Data.Adaptive.ProcListValue<b, r>, r>(new global::Aardvark.Volumes.VolumeStoreUtils.DelayedProcFunc<b, r>(x, m, onError)));
    }

    /// <summary>
    /// True when the strides describe a densely packed volume, checked on the pair returned by
    /// Sorting.sort3l (Item1 as strides, Item2 as sizes). Example: size (4, 3, 2) with delta (1, 4,
    /// 12) passes, since 4 = 4 and 12 = 4 * 3. Delta (1, 5, 15), with one extra element per row,
    /// fails at the second test. The origin is not examined.
    /// </summary>
    [global::Microsoft.FSharp.Core.CompilationArgumentCountsAttribute(new int[] {1, 0})]
    public static bool IsContiguousVolume(global::Aardvark.Base.VolumeInfo info) {
      global::System.ValueTuple<global::Aardvark.Base.V3l, global::Aardvark.Base.V3l> sorted = VolumeStoreUtils.Sorting.sort3l(info.Delta, info.Size);
      V3l size = sorted.Item2;
      V3l delta = sorted.Item1;
      // A first stride other than 1, including a negative one, rejects the volume before the
      // products are compared.
      if (delta.X == 1L && delta.Y == size.X) {
        return delta.Z == size.X * size.Y;
      }
      return false;
    }

    /// <summary>
    /// Four-dimensional form of IsContiguousVolume: after Sorting.sort4l, each stride must equal
    /// the product of the preceding sizes. Example: size (2, 3, 4, 5) with delta (1, 2, 6, 24)
    /// passes, since 2 = 2, 6 = 2 * 3 and 24 = 2 * 3 * 4. Changing the W stride to 25 fails only
    /// the final comparison.
    /// </summary>
    [global::Microsoft.FSharp.Core.CompilationArgumentCountsAttribute(new int[] {1, 0})]
    public static bool IsContiguousTensor4(global::Aardvark.Base.Tensor4Info info) {
      global::System.ValueTuple<global::Aardvark.Base.V4l, global::Aardvark.Base.V4l> sorted = VolumeStoreUtils.Sorting.sort4l(info.Delta, info.Size);
      V4l size = sorted.Item2;
      V4l delta = sorted.Item1;
      if (delta.X == 1L && delta.Y == size.X && delta.Z == size.X * size.Y) {
        return delta.W == size.X * size.Y * size.Z;
      }
      return false;
    }

    /// <summary>
    /// Generic ceiling division whose arithmetic arrives as functions (zero, one, addition,
    /// division and modulus), so any type supplying them works. An exact division returns the plain
    /// quotient; otherwise one is added to it. Example: 7 and 2 leave remainder 1, giving 1 + 7 / 2
    /// = 4; 8 and 2 leave remainder 0, giving 4.
    /// </summary>
    [global::Microsoft.FSharp.Core.CompilationArgumentCountsAttribute(new int[] {1, 1})]
    public static d CeilingDivide<a, b, c, d, e>(global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, e> get_One, global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, c> get_Zero, global::Microsoft.FSharp.Core.FSharpFunc<e, global::Microsoft.FSharp.Core.FSharpFunc<d, d>> op_Addition, global::Microsoft.FSharp.Core.FSharpFunc<a, global::Microsoft.FSharp.Core.FSharpFunc<b, d>> op_Division, global::Microsoft.FSharp.Core.FSharpFunc<a, global::Microsoft.FSharp.Core.FSharpFunc<b, c>> op_Modulus, a v, b divisor) {
      c remainder = global::Microsoft.FSharp.Core.FSharpFunc<a, b>.InvokeFast<c>(op_Modulus, v, divisor);
      c zero = get_Zero.Invoke((global::Microsoft.FSharp.Core.Unit)null);
      // The remainder is compared with the supplied zero through F# generic equality, so its type
      // only needs structural equality.
      if (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityIntrinsic<c>(remainder, zero)) {
        return global::Microsoft.FSharp.Core.FSharpFunc<a, b>.InvokeFast<d>(op_Division, v, divisor);
      }
      e one = get_One.Invoke((global::Microsoft.FSharp.Core.Unit)null);
      d quotient = global::Microsoft.FSharp.Core.FSharpFunc<a, b>.InvokeFast<d>(op_Division, v, divisor);
      // The addition is invoked as one + quotient, the argument order that the types of
      // op_Addition (e, then d) require.
      return global::Microsoft.FSharp.Core.FSharpFunc<e, d>.InvokeFast<d>(op_Addition, one, quotient);
    }

    /// <summary>
    /// Component-wise integer ceiling division on V3i, the same rule as CeilingDivide applied to
    /// each axis. Example: v (10, 8, 5) with divisor (4, 4, 4) gives (3, 2, 2): 8 divides evenly,
    /// while 10 and 5 leave remainders and get one added. A zero divisor component throws
    /// DivideByZeroException from the int % operation.
    /// </summary>
    [global::Microsoft.FSharp.Core.CompilationArgumentCountsAttribute(new int[] {1, 1})]
    public static global::Aardvark.Base.V3i ceilDiv3(global::Aardvark.Base.V3i v, global::Aardvark.Base.V3i divisor) {
      int x = v.X % divisor.X == 0 ? v.X / divisor.X : 1 + v.X / divisor.X;
      int y = v.Y % divisor.Y == 0 ? v.Y / divisor.Y : 1 + v.Y / divisor.Y;
      int z = v.Z % divisor.Z == 0 ? v.Z / divisor.Z : 1 + v.Z / divisor.Z;
      return new global::Aardvark.Base.V3i(x, y, z);
    }

    /// <summary>
    /// Returns 1 + floor(log2 of the largest side), which counts the full-size level plus each
    /// halving of that side down to 1. Example: (256, 100, 3) has a largest side of 256, log2 8, so
    /// 9 levels. (300, 1, 1) gives floor(8.23) = 8, also 9 levels. (1, 1, 1) gives 1 level.
    /// </summary>
    public static int mipMapLevels(global::Aardvark.Base.V3i size) {
      // The largest of the three components is taken in two comparisons, Y against Z and then X
      // against that result.
      int maxYZ = size.Y < size.Z ? size.Z : size.Y;
      int maxSize = size.X < maxYZ ? maxYZ : size.X;
      return 1 + (int)Aardvark.Base.Fun.Floor(Aardvark.Base.Fun.Log2((double)maxSize));
    }

    /// <summary>
    /// Exposes the RandomSystem from TextureAtlasSlotUtils.Random, reading that property on every
    /// access instead of storing it here.
    /// </summary>
    [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Value)]
    public static global::Aardvark.Base.RandomSystem rand {
      get {
        return global::App.TextureAtlas.TextureAtlasSlotUtils.Random;
      }
    }
    
    /// <summary>
    /// Continuation created by FinallyProc2. It invokes OnFinally for any ProcResult and then
    /// passes that same result to cont, so cleanup has finished before any code downstream of the
    /// wrapped Proc runs.
    /// </summary>
    [global::System.Serializable]
    internal sealed class FinallyThen<a, r> : global::Microsoft.FSharp.Core.FSharpFunc<global::FSharp.Data.Adaptive.ProcResult<a>, r> {
      public global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Core.Unit> OnFinally;
      
      /// <summary>
      /// The continuation that the wrapped Proc would otherwise have called directly.
      /// </summary>
      public global::Microsoft.FSharp.Core.FSharpFunc<global::FSharp.Data.Adaptive.ProcResult<a>, r> cont;
      
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      internal FinallyThen(global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Core.Unit> fin, global::Microsoft.FSharp.Core.FSharpFunc<global::FSharp.Data.Adaptive.ProcResult<a>, r> cont) {
        this.OnFinally = fin;
        this.cont = cont;
      }
      
      public override r Invoke(global::FSharp.Data.Adaptive.ProcResult<a> result) {
        OnFinally.Invoke((global::Microsoft.FSharp.Core.Unit)null);
        return cont.Invoke(result);
      }
    }
    
    /// <summary>
    /// Body of the Proc returned by FinallyProc. It runs Source with the caller's state and a new
    /// FinallyThen around the caller's continuation, so each continuation passed in gets its own
    /// finally step.
    /// </summary>
    [global::System.Serializable]
    internal sealed class FinallyProc2<a, r> : global::Microsoft.FSharp.Core.OptimizedClosures.FSharpFunc<global::FSharp.Data.Adaptive.ProcState, global::Microsoft.FSharp.Core.FSharpFunc<global::FSharp.Data.Adaptive.ProcResult<a>, r>, r> {
      public global::FSharp.Data.Adaptive.Proc<a, r> Source;
      
      public global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Core.Unit> OnFinally;
      
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      internal FinallyProc2(global::FSharp.Data.Adaptive.Proc<a, r> m, global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Core.Unit> fin) {
        this.Source = m;
        this.OnFinally = fin;
      }
      
      public override r Invoke(global::FSharp.Data.Adaptive.ProcState s, global::Microsoft.FSharp.Core.FSharpFunc<global::FSharp.Data.Adaptive.ProcResult<a>, r> cont) {
        return this.Source.ContinueWith(s, new global::Aardvark.Volumes.VolumeStoreUtils.FinallyThen<a, r>(this.OnFinally, cont));
      }
    }
    
    /// <summary>
    /// Continuation created by WithFaultHandlerProc2. Faulted results pass their exception to
    /// OnFault, cancelled results pass a new OperationCanceledException, and values skip OnFault.
    /// Every result is then forwarded unchanged to cont.
    /// </summary>
    [global::System.Serializable]
    internal sealed class FaultHandlerThen<a, r> : global::Microsoft.FSharp.Core.FSharpFunc<global::FSharp.Data.Adaptive.ProcResult<a>, r> {
      public global::Microsoft.FSharp.Core.FSharpFunc<global::System.Exception, global::Microsoft.FSharp.Core.Unit> OnFault;
      
      public global::Microsoft.FSharp.Core.FSharpFunc<global::FSharp.Data.Adaptive.ProcResult<a>, r> cont;
      
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      internal FaultHandlerThen(global::Microsoft.FSharp.Core.FSharpFunc<global::System.Exception, global::Microsoft.FSharp.Core.Unit> fin, global::Microsoft.FSharp.Core.FSharpFunc<global::FSharp.Data.Adaptive.ProcResult<a>, r> cont) {
        this.OnFault = fin;
        this.cont = cont;
      }
      
      public override r Invoke(global::FSharp.Data.Adaptive.ProcResult<a> result) {
        if ((object)result is global::FSharp.Data.Adaptive.ProcResult<a>.Faulted) {
          global::FSharp.Data.Adaptive.ProcResult<a>.Faulted faulted = ((global::FSharp.Data.Adaptive.ProcResult<a>.Faulted)(object)result);
          this.OnFault.Invoke(faulted.Item);
        }
        else if (result.IsCancelled) {
          global::System.OperationCanceledException cancelled = new global::System.OperationCanceledException();
          this.OnFault.Invoke((global::System.Exception)cancelled);
        }
        return this.cont.Invoke(result);
      }
    }
    
    /// <summary>
    /// Body of the observing fault handler: runs Source with a FaultHandlerThen wrapped around the
    /// caller's continuation.
    /// </summary>
    [global::System.Serializable]
    internal sealed class WithFaultHandlerProc2<a, r> : global::Microsoft.FSharp.Core.OptimizedClosures.FSharpFunc<global::FSharp.Data.Adaptive.ProcState, global::Microsoft.FSharp.Core.FSharpFunc<global::FSharp.Data.Adaptive.ProcResult<a>, r>, r> {
      public global::FSharp.Data.Adaptive.Proc<a, r> Source;
      
      public global::Microsoft.FSharp.Core.FSharpFunc<global::System.Exception, global::Microsoft.FSharp.Core.Unit> OnFault;
      
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      internal WithFaultHandlerProc2(global::FSharp.Data.Adaptive.Proc<a, r> m, global::Microsoft.FSharp.Core.FSharpFunc<global::System.Exception, global::Microsoft.FSharp.Core.Unit> fin) {
        this.Source = m;
        this.OnFault = fin;
      }
      
      public override r Invoke(global::FSharp.Data.Adaptive.ProcState s, global::Microsoft.FSharp.Core.FSharpFunc<global::FSharp.Data.Adaptive.ProcResult<a>, r> cont) {
        return this.Source.ContinueWith(s, new global::Aardvark.Volumes.VolumeStoreUtils.FaultHandlerThen<a, r>(this.OnFault, cont));
      }
    }
    
    /// <summary>
    /// Continuation for the recovering overload of WithFaultHandlerProc. It keeps the ProcState the
    /// source started with, so a replacement Proc from Recover can run in that state with the
    /// original continuation.
    /// </summary>
    [global::System.Serializable]
    internal sealed class FaultRecoveryThen<a, r> : global::Microsoft.FSharp.Core.FSharpFunc<global::FSharp.Data.Adaptive.ProcResult<a>, r> {
      public global::Microsoft.FSharp.Core.FSharpFunc<global::System.Exception, global::FSharp.Data.Adaptive.Proc<a, r>> Recover;
      
      /// <summary>
      /// The state passed to WithFaultRecoveryProc.Invoke, reused to start the recovery Proc.
      /// </summary>
      public global::FSharp.Data.Adaptive.ProcState State;
      
      public global::Microsoft.FSharp.Core.FSharpFunc<global::FSharp.Data.Adaptive.ProcResult<a>, r> cont;
      
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      internal FaultRecoveryThen(global::Microsoft.FSharp.Core.FSharpFunc<global::System.Exception, global::FSharp.Data.Adaptive.Proc<a, r>> fin, global::FSharp.Data.Adaptive.ProcState s, global::Microsoft.FSharp.Core.FSharpFunc<global::FSharp.Data.Adaptive.ProcResult<a>, r> cont) {
        this.Recover = fin;
        this.State = s;
        this.cont = cont;
      }
      
      public override r Invoke(global::FSharp.Data.Adaptive.ProcResult<a> result) {
        if ((object)result is global::FSharp.Data.Adaptive.ProcResult<a>.Faulted) {
          global::FSharp.Data.Adaptive.ProcResult<a>.Faulted faulted = ((global::FSharp.Data.Adaptive.ProcResult<a>.Faulted)(object)result);
          global::System.Exception error = faulted.Item;
          // The recovery Proc's own result, success or failure, goes straight to cont without a
          // second FaultRecoveryThen, so a fault inside the recovery reaches the caller as it is.
          return this.Recover.Invoke(error).ContinueWith(this.State, this.cont);
        }
        else if (result.IsCancelled) {
          global::System.OperationCanceledException cancelled = new global::System.OperationCanceledException();
          // Cancellation also triggers recovery, with a fresh OperationCanceledException as the
          // error passed to Recover.
          return this.Recover.Invoke((global::System.Exception)cancelled).ContinueWith(this.State, this.cont);
        }
        // Values skip Recover entirely.
        return this.cont.Invoke(result);
      }
    }
    
    /// <summary>
    /// Body of the recovering Proc. It captures the incoming state s in the FaultRecoveryThen so
    /// that recovery can start from the same state.
    /// </summary>
    [global::System.Serializable]
    internal sealed class WithFaultRecoveryProc<a, r> : global::Microsoft.FSharp.Core.OptimizedClosures.FSharpFunc<global::FSharp.Data.Adaptive.ProcState, global::Microsoft.FSharp.Core.FSharpFunc<global::FSharp.Data.Adaptive.ProcResult<a>, r>, r> {
      public global::FSharp.Data.Adaptive.Proc<a, r> Source;
      
      public global::Microsoft.FSharp.Core.FSharpFunc<global::System.Exception, global::FSharp.Data.Adaptive.Proc<a, r>> Recover;
      
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      internal WithFaultRecoveryProc(global::FSharp.Data.Adaptive.Proc<a, r> m, global::Microsoft.FSharp.Core.FSharpFunc<global::System.Exception, global::FSharp.Data.Adaptive.Proc<a, r>> fin) {
        this.Source = m;
        this.Recover = fin;
      }
      
      public override r Invoke(global::FSharp.Data.Adaptive.ProcState s, global::Microsoft.FSharp.Core.FSharpFunc<global::FSharp.Data.Adaptive.ProcResult<a>, r> cont) {
        return this.Source.ContinueWith(s, new global::Aardvark.Volumes.VolumeStoreUtils.FaultRecoveryThen<a, r>(this.Recover, s, cont));
      }
    }
    
    /// <summary>
    /// Unit-to-unit action built by UsingList that calls Dispose on the captured resource each time
    /// it is invoked. It returns null because F# unit is represented as null here.
    /// </summary>
    [global::System.Serializable]
    internal sealed class DisposeAction<a> : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Core.Unit> where a : global::System.IDisposable {
      public a Resource;
      
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      internal DisposeAction(a m) {
        this.Resource = m;
      }
      
      public override global::Microsoft.FSharp.Core.Unit Invoke(global::Microsoft.FSharp.Core.Unit unitVar0) {
        this.Resource.Dispose();
        return null;
      }
    }
    
    /// <summary>
    /// Step applied to each value the wrapped list produces. On Nil it runs OnFinally and yields
    /// Nil. On Cons it yields the head with the tail wrapped again by FinallyList, so the finally
    /// action moves on to the next element instead of firing. Example: 1, 2, Nil yields 1 with a
    /// wrapped tail, then 2 with a wrapped tail, then runs OnFinally once and yields Nil.
    /// </summary>
    [global::System.Serializable]
    internal sealed class ListBindStep<b, r> : global::Microsoft.FSharp.Core.FSharpFunc<global::FSharp.Data.Adaptive.ProcListValue<b, r>, global::FSharp.Data.Adaptive.Proc<global::FSharp.Data.Adaptive.ProcListValue<b, r>, r>> {
      public global::FSharp.Data.Adaptive.ProcListBuilder Builder;
      
      public global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Core.Unit> OnFinally;
      
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      internal ListBindStep(global::FSharp.Data.Adaptive.ProcListBuilder x, global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Core.Unit> fin) {
        this.Builder = x;
        this.OnFinally = fin;
      }
      
      public override global::FSharp.Data.Adaptive.Proc<global::FSharp.Data.Adaptive.ProcListValue<b, r>, r> Invoke(global::FSharp.Data.Adaptive.ProcListValue<b, r> value) {
        // Any case that is not Cons is treated as the end of the list.
        if (!((object)value is global::FSharp.Data.Adaptive.ProcListValue<b, r>.Cons)) {
          this.OnFinally.Invoke((global::Microsoft.FSharp.Core.Unit)null);
          return global::FSharp.Data.Adaptive.Proc.Create<global::FSharp.Data.Adaptive.ProcListValue<b, r>, r>(global::FSharp.Data.Adaptive.ProcListValue<b, r>.Nil);
        }
        global::FSharp.Data.Adaptive.ProcListValue<b, r>.Cons cons = ((global::FSharp.Data.Adaptive.ProcListValue<b, r>.Cons)(object)value);
        global::FSharp.Data.Adaptive.ProcList<b, r> tail = cons.Item2;
        b head = cons.Item1;
        return global::FSharp.Data.Adaptive.Proc.Create<global::FSharp.Data.Adaptive.ProcListValue<b, r>, r>(global::FSharp.Data.Adaptive.ProcListValue<b, r>.NewCons(head, global::Aardvark.Volumes.VolumeStoreUtils.FinallyList<b, r>(this.Builder, tail, this.OnFinally)));
      }
    }
    
    /// <summary>
    /// Deferred body that runs the source list's run Proc and binds its result to ListBindStep. It
    /// sits inside the TryWith of ListTryWithBody, so a fault while producing this step reaches
    /// FinallyOnFault.
    /// </summary>
    [global::System.Serializable]
    internal sealed class ListRunThunk<b, r> : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::FSharp.Data.Adaptive.Proc<global::FSharp.Data.Adaptive.ProcListValue<b, r>, r>> {
      public global::FSharp.Data.Adaptive.ProcListBuilder Builder;
      
      public global::FSharp.Data.Adaptive.ProcList<b, r> Source;
      
      public global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Core.Unit> OnFinally;
      
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      internal ListRunThunk(global::FSharp.Data.Adaptive.ProcListBuilder x, global::FSharp.Data.Adaptive.ProcList<b, r> m, global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Core.Unit> fin) {
        this.Builder = x;
        this.Source = m;
        this.OnFinally = fin;
      }
      
      public override global::FSharp.Data.Adaptive.Proc<global::FSharp.Data.Adaptive.ProcListValue<b, r>, r> Invoke(global::Microsoft.FSharp.Core.Unit unitVar) {
        global::FSharp.Data.Adaptive.Proc<global::FSharp.Data.Adaptive.ProcListValue<b, r>, r> run = this.Source.run;
        global::Microsoft.FSharp.Core.FSharpFunc<global::FSharp.Data.Adaptive.ProcListValue<b, r>, global::FSharp.Data.Adaptive.Proc<global::FSharp.Data.Adaptive.ProcListValue<b, r>, r>> step = new global::Aardvark.Volumes.VolumeStoreUtils.ListBindStep<b, r>(this.Builder, this.OnFinally);
        return global::FSharp.Data.Adaptive.Proc.Bind<global::FSharp.Data.Adaptive.ProcListValue<b, r>, r, global::FSharp.Data.Adaptive.ProcListValue<b, r>>(run, step);
      }
    }
    
    /// <summary>
    /// Fault handler for FinallyList. It runs OnFinally and then rethrows the original exception
    /// through ExceptionDispatchInfo, which keeps the exception's original stack trace.
    /// </summary>
    [global::System.Serializable]
    internal sealed class FinallyOnFault : global::Microsoft.FSharp.Core.FSharpFunc<global::System.Exception, global::FSharp.Data.Adaptive.Proc<global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Core.Unit>> {
      public global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Core.Unit> OnFinally;
      
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      internal FinallyOnFault(global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Core.Unit> fin) {
        this.OnFinally = fin;
      }
      
      public override global::FSharp.Data.Adaptive.Proc<global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Core.Unit> Invoke(global::System.Exception _arg2) {
        this.OnFinally.Invoke((global::Microsoft.FSharp.Core.Unit)null);
        global::System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(_arg2).Throw();
        // Throw always raises an exception, so this Proc.Create is never reached; it only gives
        // the method a value to return.
        return global::FSharp.Data.Adaptive.Proc.Create<global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Core.Unit>((global::Microsoft.FSharp.Core.Unit)null);
      }
    }
    
    /// <summary>
    /// Deferred body of FinallyList. Because ListRunThunk is itself delayed, the source's step is
    /// created inside the TryWith, so a fault raised while building that step is caught as well as
    /// one raised while running it.
    /// </summary>
    [global::System.Serializable]
    internal sealed class ListTryWithBody<b, r> : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::FSharp.Data.Adaptive.Proc<global::FSharp.Data.Adaptive.ProcListValue<b, r>, r>> {
      public global::FSharp.Data.Adaptive.ProcListBuilder Builder;
      
      public global::FSharp.Data.Adaptive.ProcList<b, r> Source;
      
      public global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Core.Unit> OnFinally;
      
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      internal ListTryWithBody(global::FSharp.Data.Adaptive.ProcListBuilder x, global::FSharp.Data.Adaptive.ProcList<b, r> m, global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Core.Unit> fin) {
        this.Builder = x;
        this.Source = m;
        this.OnFinally = fin;
      }
      
      public override global::FSharp.Data.Adaptive.Proc<global::FSharp.Data.Adaptive.ProcListValue<b, r>, r> Invoke(global::Microsoft.FSharp.Core.Unit unitVar) {
        // A fault raised while producing the next element runs the finally action and then passes
        // the fault on to the caller.
        return global::FSharp.Data.Adaptive.ProcBuilderModule.proc.TryWith<global::FSharp.Data.Adaptive.ProcListValue<b, r>, r>(global::FSharp.Data.Adaptive.ProcBuilderModule.proc.Delay<global::FSharp.Data.Adaptive.ProcListValue<b, r>, r>(new global::Aardvark.Volumes.VolumeStoreUtils.ListRunThunk<b, r>(this.Builder, this.Source, this.OnFinally)), new global::Aardvark.Volumes.VolumeStoreUtils.FinallyOnFault(this.OnFinally));
      }
    }
    
    /// <summary>
    /// Per-element step for WithFaultHandlerList. Nil passes through with no action, and Cons
    /// yields the head with the tail wrapped again by WithFaultHandlerList, so Recover stays
    /// attached for the remaining elements.
    /// </summary>
    [global::System.Serializable]
    internal sealed class ListCatchStep<b, T1> : global::Microsoft.FSharp.Core.FSharpFunc<global::FSharp.Data.Adaptive.ProcListValue<b, T1>, global::FSharp.Data.Adaptive.Proc<global::FSharp.Data.Adaptive.ProcListValue<b, T1>, T1>> {
      public global::FSharp.Data.Adaptive.ProcListBuilder Builder;
      
      public global::Microsoft.FSharp.Core.FSharpFunc<global::System.Exception, global::FSharp.Data.Adaptive.ProcList<b, T1>> Recover;
      
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      internal ListCatchStep(global::FSharp.Data.Adaptive.ProcListBuilder x, global::Microsoft.FSharp.Core.FSharpFunc<global::System.Exception, global::FSharp.Data.Adaptive.ProcList<b, T1>> r) {
        this.Builder = x;
        this.Recover = r;
      }
      
      public override global::FSharp.Data.Adaptive.Proc<global::FSharp.Data.Adaptive.ProcListValue<b, T1>, T1> Invoke(global::FSharp.Data.Adaptive.ProcListValue<b, T1> value) {
        if (!((object)value is global::FSharp.Data.Adaptive.ProcListValue<b, T1>.Cons)) {
          return global::FSharp.Data.Adaptive.Proc.Create<global::FSharp.Data.Adaptive.ProcListValue<b, T1>, T1>(global::FSharp.Data.Adaptive.ProcListValue<b, T1>.Nil);
        }
        global::FSharp.Data.Adaptive.ProcListValue<b, T1>.Cons cons = ((global::FSharp.Data.Adaptive.ProcListValue<b, T1>.Cons)(object)value);
        global::FSharp.Data.Adaptive.ProcList<b, T1> tail = cons.Item2;
        b head = cons.Item1;
        return global::FSharp.Data.Adaptive.Proc.Create<global::FSharp.Data.Adaptive.ProcListValue<b, T1>, T1>(global::FSharp.Data.Adaptive.ProcListValue<b, T1>.NewCons(head, global::Aardvark.Volumes.VolumeStoreUtils.WithFaultHandlerList<b, T1>(this.Builder, tail, this.Recover)));
      }
    }
    
    /// <summary>
    /// Binds the source list's run Proc to ListCatchStep, the same shape that ListRunThunk has for
    /// the finally wrapper.
    /// </summary>
    [global::System.Serializable]
    internal sealed class ListCatchThunk<b, T1> : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::FSharp.Data.Adaptive.Proc<global::FSharp.Data.Adaptive.ProcListValue<b, T1>, T1>> {
      public global::FSharp.Data.Adaptive.ProcListBuilder Builder;
      
      public global::FSharp.Data.Adaptive.ProcList<b, T1> Source;
      
      public global::Microsoft.FSharp.Core.FSharpFunc<global::System.Exception, global::FSharp.Data.Adaptive.ProcList<b, T1>> Recover;
      
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      internal ListCatchThunk(global::FSharp.Data.Adaptive.ProcListBuilder x, global::FSharp.Data.Adaptive.ProcList<b, T1> m, global::Microsoft.FSharp.Core.FSharpFunc<global::System.Exception, global::FSharp.Data.Adaptive.ProcList<b, T1>> r) {
        this.Builder = x;
        this.Source = m;
        this.Recover = r;
      }
      
      public override global::FSharp.Data.Adaptive.Proc<global::FSharp.Data.Adaptive.ProcListValue<b, T1>, T1> Invoke(global::Microsoft.FSharp.Core.Unit unitVar) {
        global::FSharp.Data.Adaptive.Proc<global::FSharp.Data.Adaptive.ProcListValue<b, T1>, T1> run = this.Source.run;
        global::Microsoft.FSharp.Core.FSharpFunc<global::FSharp.Data.Adaptive.ProcListValue<b, T1>, global::FSharp.Data.Adaptive.Proc<global::FSharp.Data.Adaptive.ProcListValue<b, T1>, T1>> step = new global::Aardvark.Volumes.VolumeStoreUtils.ListCatchStep<b, T1>(this.Builder, this.Recover);
        return global::FSharp.Data.Adaptive.Proc.Bind<global::FSharp.Data.Adaptive.ProcListValue<b, T1>, T1, global::FSharp.Data.Adaptive.ProcListValue<b, T1>>(run, step);
      }
    }
    
    /// <summary>
    /// Adapts Recover to a handler that returns a Proc. It builds the replacement ProcList from the
    /// exception and returns that list's run Proc, so it can stand where a handler producing list
    /// values is expected.
    /// </summary>
    [global::System.Serializable]
    internal sealed class ListRecoveryRun<b, T1> : global::Microsoft.FSharp.Core.FSharpFunc<global::System.Exception, global::FSharp.Data.Adaptive.Proc<global::FSharp.Data.Adaptive.ProcListValue<b, T1>, T1>> {
      public global::Microsoft.FSharp.Core.FSharpFunc<global::System.Exception, global::FSharp.Data.Adaptive.ProcList<b, T1>> Recover;
      
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      internal ListRecoveryRun(global::Microsoft.FSharp.Core.FSharpFunc<global::System.Exception, global::FSharp.Data.Adaptive.ProcList<b, T1>> r) {
        this.Recover = r;
      }
      
      public override global::FSharp.Data.Adaptive.Proc<global::FSharp.Data.Adaptive.ProcListValue<b, T1>, T1> Invoke(global::System.Exception error) {
        return this.Recover.Invoke(error).run;
      }
    }
    
    [global::System.Serializable]
    internal sealed partial class DelayedProcFunc<b, T1> : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::FSharp.Data.Adaptive.Proc<global::FSharp.Data.Adaptive.ProcListValue<b, T1>, T1>> {
      /// <summary>
      /// Captured from WithFaultHandlerList together with List and OnError; the three match the
      /// constructor arguments x, m and r.
      /// </summary>
      public global::FSharp.Data.Adaptive.ProcListBuilder Builder;
      
      public global::FSharp.Data.Adaptive.ProcList<b, T1> List;
      
      /// <summary>
      /// Maps an exception raised while the list runs to a replacement ProcList.
      /// </summary>
      public global::Microsoft.FSharp.Core.FSharpFunc<global::System.Exception, global::FSharp.Data.Adaptive.ProcList<b, T1>> OnError;
      
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      internal DelayedProcFunc(global::FSharp.Data.Adaptive.ProcListBuilder x, global::FSharp.Data.Adaptive.ProcList<b, T1> m, global::Microsoft.FSharp.Core.FSharpFunc<global::System.Exception, global::FSharp.Data.Adaptive.ProcList<b, T1>> r) {
        this.Builder = x;
        this.List = m;
        this.OnError = r;
      }
    }
  }
}
