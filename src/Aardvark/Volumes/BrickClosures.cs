/*
 * Provides a native memory allocator that logs the requested size before rethrowing on failure, an
 * Otsu-style threshold search over a histogram, and F# function objects used by sparse volume
 * stores. The brick-reading chain starts with ReadBrickTask. It asks the store for one brick and
 * maps the task result into BrickToPixImageWriter, which pins the destination image volume.
 * BrickVolumeWriter then pins the brick tensor, and NativeBrickCopier copies one z layer into the
 * image at the brick's tile position. The result handlers complete a TaskCompletionSource from a
 * brick-and-tensor FSharpResult, while the other adapters forward curried calls, blit vectors or
 * defer opening a VolumeStore.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Aardvark.Base;
using Aardvark.Volumes;
using Microsoft.FSharp.Core;
using static Microsoft.FSharp.Core.OptimizedClosures;
using Microsoft.FSharp.Collections;

#pragma warning disable 1591

namespace Aardvark.Volumes
{
  /// <summary>
  /// Returns the ref cells themselves rather than their values, so readers see the current count
  /// and writers update the single copy kept in VolumeDataCounters.
  /// </summary>
  public static class VolumeDataDiagnostic
  {
    [CompilationMapping(SourceConstructFlags.Value)]
    public static FSharpRef<int> volumeDataInstances
    {
      [DebuggerNonUserCode]
      get
      {
        return App.TextureAtlas.VolumeDataCounters.volumeDataInstances;
      }
    }

    [CompilationMapping(SourceConstructFlags.Value)]
    public static FSharpRef<long> bytesAllocated
    {
      [DebuggerNonUserCode]
      get
      {
        return App.TextureAtlas.VolumeDataCounters.bytesAllocated;
      }
    }

    /// <summary>
    /// Allocates unmanaged memory of the given byte count with Marshal.AllocHGlobal. On failure it
    /// logs a warning with the size and rethrows, so a failed allocation surfaces as an exception,
    /// not as a returned pointer.
    /// </summary>
    public static nint alloc(long bytes)
    {
      nint ptr;
      try
      {
        ptr = Marshal.AllocHGlobal((nint)bytes);
      }
      catch (Exception exception)
      {
        // Unwraps a RuntimeWrappedException to the exception it carries, so the rethrow uses the
        // underlying error rather than the wrapper.
        Exception wrappedException = exception is RuntimeWrappedException ? (Exception)((RuntimeWrappedException)exception).WrappedException : exception;
        PrintfFormat<FSharpFunc<Mem, Unit>, Unit, string, Unit> format = new PrintfFormat<FSharpFunc<Mem, Unit>, Unit, string, Unit, Mem>("could not allocate: %A");
        // Mem wraps the byte count so %A prints the requested size through Mem's formatting.
        PrintfModule.PrintFormatToStringThen<Unit, FSharpFunc<Mem, Unit>>(Log.WriteWarn, format).Invoke(new Mem(bytes));
        throw wrappedException;
      }
      return ptr;
    }
  }
  public static class Otsu
  {
    /// <summary>
    /// Picks the histogram split that minimises the count-weighted variances of two classes: bins
    /// below i and bins from i on. It returns the split index divided by the bin count. For histo
    /// [2, 0, 0, 2], split 0 scores 2.25 and split 1 scores 0, and later equal scores do not
    /// replace it. The result is therefore 1 / 4 = 0.25.
    /// </summary>
    public static double compute(long[] histo)
    {
            double sum_all = 0;
            double count_all = 0;
            double sum2_all = 0;
            double sum_0 = 0;
            double count_0 = 0;
            double sum2_0 = 0;

            // The first pass fills the totals. In the second pass the same variables become the
            // running statistics of class 1, shrinking as bins move to class 0.
            for (int i = 0; i < histo.Length; ++i)
            {
                double h = histo[i];
                sum_all += i * h;
                // Converting i to double before squaring keeps i * i from overflowing int for
                // large bin counts.
                sum2_all += (double)i * i * h;
                count_all += h;
            }

            double min_sum = double.PositiveInfinity;
            // For an empty histo the loop never runs and -1 / 0 gives negative infinity. An
            // all-zero histogram makes every score 0 / 0, which is NaN and never below infinity,
            // so the result is -1 divided by the length.
            int min_sum_i = -1;

            for (int i = 0; i < histo.Length; ++i)
            {
                double var_0;
                // An empty class contributes zero variance; this is always the case at i = 0,
                // where class 0 has no bins yet.
                if(count_0 > 0)
                {
                    double m0 = sum_0 / count_0;
                    // Variance as the mean of squares minus the squared mean, taken from the
                    // running sums instead of another pass over the bins.
                    var_0 = sum2_0 / count_0 - m0 * m0;
                }
                else var_0 = 0;

                double var_1;
                if(count_all > 0)
                {
                    double m1 = sum_all / count_all;
                    var_1 = sum2_all / count_all - m1 * m1;
                } else var_1 = 0;

                // count_0 + count_all always equals the total count, so this divisor is the same
                // for every split and does not change which split wins.
                double s01 = (count_0 * var_0 + count_all * var_1) / (count_0 + count_all);
            // The strict comparison keeps the earliest of equally good splits.
            if (s01 < min_sum)
            { 
                    min_sum   = s01;
                    min_sum_i = i;
                }

                // After split i is scored, bin i moves from class 1 to class 0 for the next
                // iteration. Because scoring comes first, the split that leaves class 1 empty is
                // never evaluated.
                double h_i = histo[i];
                double sum_i = i * h_i;
                double sum2_i = (double)i * i * h_i;
                sum_0 = sum_0 + sum_i;
                sum2_0 = sum2_0 + sum2_i;
                count_0 = count_0 + h_i;
                sum_all = sum_all - sum_i;
                sum2_all = sum2_all - sum2_i;
                count_all = count_all - h_i;
            }

            // Normalises the index by the bin count, e.g. index 64 of 256 bins gives 0.25.
            return (double)(min_sum_i) / histo.Length;

    }
  }
}

namespace App.TextureAtlas
{
  internal static partial class BrickClosures
  {
    /// <summary>
    /// Second stage returned by StringCurriedClosure2; it forwards the remaining string argument to
    /// Inner.
    /// </summary>
    [Serializable]
    internal sealed class StringActionClosure : FSharpFunc<string, Unit>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<string, Unit> Inner;

      [DebuggerNonUserCode]
      internal StringActionClosure(FSharpFunc<string, Unit> inner)
      {
        this.Inner = inner;
      }

      public override Unit Invoke(string arg20)
      {
        return this.Inner.Invoke(arg20);
      }
    }

    /// <summary>
    /// Applies the first string to Inner and wraps the resulting partial function in a
    /// StringActionClosure that takes the second string.
    /// </summary>
    [Serializable]
    internal sealed class StringCurriedClosure2 : FSharpFunc<string, FSharpFunc<string, Unit>>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<string, FSharpFunc<string, Unit>> Inner;

      [DebuggerNonUserCode]
      internal StringCurriedClosure2(FSharpFunc<string, FSharpFunc<string, Unit>> inner)
      {
        this.Inner = inner;
      }

      public override FSharpFunc<string, Unit> Invoke(string arg10)
      {
        FSharpFunc<string, Unit> clo2 = this.Inner.Invoke(arg10);
        return new BrickClosures.StringActionClosure(clo2);
      }
    }

    /// <summary>
    /// Forwards the remaining V2i argument to Inner; it is the second stage of V2iCurriedClosure.
    /// </summary>
    [Serializable]
    internal sealed class V2iActionClosure : FSharpFunc<V2i, Unit>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<V2i, Unit> Inner;

      [DebuggerNonUserCode]
      internal V2iActionClosure(FSharpFunc<V2i, Unit> inner)
      {
        this.Inner = inner;
      }

      public override Unit Invoke(V2i arg20)
      {
        return this.Inner.Invoke(arg20);
      }
    }

    /// <summary>
    /// Applies the first V2i to Inner and wraps the partial function in a V2iActionClosure for the
    /// second argument.
    /// </summary>
    [Serializable]
    internal sealed class V2iCurriedClosure : FSharpFunc<V2i, FSharpFunc<V2i, Unit>>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<V2i, FSharpFunc<V2i, Unit>> Inner;

      [DebuggerNonUserCode]
      internal V2iCurriedClosure(FSharpFunc<V2i, FSharpFunc<V2i, Unit>> inner)
      {
        this.Inner = inner;
      }

      public override FSharpFunc<V2i, Unit> Invoke(V2i arg10)
      {
        FSharpFunc<V2i, Unit> clo2 = this.Inner.Invoke(arg10);
        return new BrickClosures.V2iActionClosure(clo2);
      }
    }

    /// <summary>
    /// Forwards the remaining int argument to Inner; it is the second stage of IntCurriedClosure2.
    /// </summary>
    [Serializable]
    internal sealed class IntActionClosure : FSharpFunc<int, Unit>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<int, Unit> Inner;

      [DebuggerNonUserCode]
      internal IntActionClosure(FSharpFunc<int, Unit> inner)
      {
        this.Inner = inner;
      }

      public override Unit Invoke(int arg20)
      {
        return this.Inner.Invoke(arg20);
      }
    }

    /// <summary>
    /// Applies the first int to Inner and wraps the partial function in an IntActionClosure for the
    /// second argument.
    /// </summary>
    [Serializable]
    internal sealed class IntCurriedClosure2 : FSharpFunc<int, FSharpFunc<int, Unit>>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<int, FSharpFunc<int, Unit>> Inner;

      [DebuggerNonUserCode]
      internal IntCurriedClosure2(FSharpFunc<int, FSharpFunc<int, Unit>> inner)
      {
        this.Inner = inner;
      }

      public override FSharpFunc<int, Unit> Invoke(int arg10)
      {
        FSharpFunc<int, Unit> clo2 = this.Inner.Invoke(arg10);
        return new BrickClosures.IntActionClosure(clo2);
      }
    }

    /// <summary>
    /// Runs while both the brick tensor and the destination image volume are pinned by the
    /// enclosing Using calls. It copies one z layer of the brick, without its border, into the
    /// image.
    /// </summary>
    [Serializable]
    internal sealed class NativeBrickCopier<T> : FSharpFunc<NativeTensor4<T>, Unit>
    {
      public SparseVolumeStore<T> Store;

      public int ZOffset;

      public V3i id;

      public Brick<T> brick;

      public NativeVolume<T> pDst;

      [DebuggerNonUserCode]
      internal NativeBrickCopier(SparseVolumeStore<T> store, int zOffset, V3i id, Brick<T> brick, NativeVolume<T> pDst)
      {
        this.Store = store;
        this.ZOffset = zOffset;
        this.id = id;
        this.brick = brick;
        this.pDst = pDst;
      }

      public override Unit Invoke(NativeTensor4<T> pBrick)
      {
        V2i xY = this.brick.size.XY;
        // The tile origin is the brick's XY index times the stored brick size. For example, id (2,
        // 1) with realBrickSize XY (64, 64) places the brick at pixel (128, 64).
        V2i offset = this.id.XY * this.Store.realBrickSize.XY;
        int dstChannels = (int)this.pDst.SZ;
        int storeChannels = this.Store.storeChannels;
        // Only channels present on both sides are copied. A destination with fewer channels than
        // the store receives the leading ones, and any extra destination channels are left
        // untouched.
        int channels = Operators.Min(dstChannels, storeChannels);
        // The slice fixes one index at border + ZOffset; border 1 and ZOffset 3 read layer 4. The
        // source sub-volume starts at (border, border, 0) to skip the padding and has the brick's
        // XY size, matching the destination region at the tile origin.
        VolumeStoreUtils.NativeVolume.copyFast<T>(pBrick.GetSlice(null, null, null, null, FSharpOption<int>.Some(this.Store.border + this.ZOffset), null, null).SubVolume(new V3i(this.Store.border, this.Store.border, 0), new V3i(xY, channels)), this.pDst.SubVolume(new V3i(offset, 0), new V3i(xY, channels)));
        return null;
      }
    }

    /// <summary>
    /// Pins the brick's tensor data for the duration of the copy. It hands that pointer, with the
    /// destination volume pinned by BrickToPixImageWriter, to NativeBrickCopier.
    /// </summary>
    [Serializable]
    internal sealed class BrickVolumeWriter<T> : FSharpFunc<NativeVolume<T>, Unit>
    {
      public SparseVolumeStore<T> Store;

      public int ZOffset;

      public V3i id;

      public Brick<T> brick;

      [DebuggerNonUserCode]
      internal BrickVolumeWriter(SparseVolumeStore<T> store, int zOffset, V3i id, Brick<T> brick)
      {
        this.Store = store;
        this.ZOffset = zOffset;
        this.id = id;
        this.brick = brick;
      }

      public override Unit Invoke(NativeVolume<T> pDst)
      {
        Tensor4<T> tensor4 = this.brick.Data;
        FSharpFunc<NativeTensor4<T>, Unit> clo2 = new BrickClosures.NativeBrickCopier<T>(this.Store, this.ZOffset, this.id, this.brick, pDst);
        return NativeTensor4<T>.Using<Unit>(tensor4, clo2);
      }
    }

    /// <summary>
    /// Continuation of the read task: it receives the loaded brick and pins the destination image's
    /// volume before passing the brick to BrickVolumeWriter.
    /// </summary>
    [Serializable]
    internal sealed class BrickToPixImageWriter<T> : FSharpFunc<Brick<T>, Unit>
    {
      public SparseVolumeStore<T> Store;

      public PixImage<T> dst;

      public int ZOffset;

      public V3i id;

      [DebuggerNonUserCode]
      internal BrickToPixImageWriter(SparseVolumeStore<T> store, PixImage<T> dst, int zOffset, V3i id)
      {
        this.Store = store;
        this.dst = dst;
        this.ZOffset = zOffset;
        this.id = id;
      }

      public override Unit Invoke(Brick<T> brick)
      {
        Volume<T> volume = this.dst.Volume;
        FSharpFunc<NativeVolume<T>, Unit> clo2 = new BrickClosures.BrickVolumeWriter<T>(this.Store, this.ZOffset, this.id, brick);
        return NativeVolume<T>.Using<Unit>(volume, clo2);
      }
    }

    /// <summary>
    /// Turns a brick's XY index into a task that reads the brick at this level and layer BrickZ,
    /// then writes it into dst. The task completes once the copy into the image has finished.
    /// </summary>
    [Serializable]
    internal sealed class ReadBrickTask<T> : FSharpFunc<V2i, Task<Unit>>
    {
      public SparseVolumeStore<T> Store;

      public int level;

      public PixImage<T> dst;

      public int BrickZ;

      public int ZOffset;

      [DebuggerNonUserCode]
      internal ReadBrickTask(SparseVolumeStore<T> store, int level, PixImage<T> dst, int brickZ, int zOffset)
      {
        this.Store = store;
        this.level = level;
        this.dst = dst;
        this.BrickZ = brickZ;
        this.ZOffset = zOffset;
      }

      public override Task<Unit> Invoke(V2i id)
      {
        V3i v3i = new V3i(id, this.BrickZ);
        return TaskModule.map<Brick<T>, Unit>(new BrickClosures.BrickToPixImageWriter<T>(this.Store, this.dst, this.ZOffset, v3i), this.Store.readBrick(this.level, v3i));
      }
    }

    [Serializable]
    internal sealed class StoreFailureHandler<T, TResult> : FSharpFunc<string, TResult>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public SparseVolumeStore<T> @this;

      public override TResult Invoke(string str)
      {
        ((Stream)this.@this.store).Dispose();
        throw new Exception(str);
      }
    }

    /// <summary>
    /// FSharpResult tag 1 is the Error case, which faults the task. Otherwise the brick's data
    /// array is copied into a new Tensor4 with the same layout info. The returned Brick then keeps
    /// the size and statistics but does not share its array with the brick in the result.
    /// </summary>
    [Serializable]
    internal sealed class BrickCompletionSetter<T> : FSharpFunc<FSharpResult<Tuple<Brick<T>, NativeTensor4<T>>, Exception>, Unit>
    {
      public TaskCompletionSource<Brick<T>> tcs;

      [DebuggerNonUserCode]
      internal BrickCompletionSetter(TaskCompletionSource<Brick<T>> tcs)
      {
        this.tcs = tcs;
      }

      public override Unit Invoke(FSharpResult<Tuple<Brick<T>, NativeTensor4<T>>, Exception> r)
      {
        if (r.Tag == 1)
        {
          this.tcs.SetException(r.ErrorValue);
          return null;
        }
        Brick<T> item = r.ResultValue.Item1;
        T[] data = item.Data.Data;
        T[] dataCopy = ArrayModule.Copy<T>(data);
        Tensor4<T> info = item.Data;
        Tensor4<T> tensor4 = new Tensor4<T>(dataCopy, info.Info);
        V3i size = item.size;
        this.tcs.SetResult(new Brick<T>(tensor4, size, item.vmin, item.vmax, item.avg, item.stddev, item.box));
        return null;
      }
    }

    /// <summary>
    /// Completes tcs with the brick itself, not a copy. Any exception raised while completing, such
    /// as the source already having a result, is logged as a warning and swallowed, so the handler
    /// does not throw.
    /// </summary>
    [Serializable]
    internal sealed class BrickResultWarningHandler<T> : FSharpFunc<FSharpResult<Tuple<Brick<T>, NativeTensor4<T>>, Exception>, Unit>
    {
      public TaskCompletionSource<Brick<T>> tcs;

      [DebuggerNonUserCode]
      internal BrickResultWarningHandler(TaskCompletionSource<Brick<T>> tcs)
      {
        this.tcs = tcs;
      }

      public override Unit Invoke(FSharpResult<Tuple<Brick<T>, NativeTensor4<T>>, Exception> r)
      {
        Exception errorValue;
        try
        {
          if (r.Tag != 1)
          {
            this.tcs.SetResult(r.ResultValue.Item1);
            return null;
          }
          this.tcs.SetException(r.ErrorValue);
        }
        catch (Exception exception)
        {
          Exception wrappedException = exception is RuntimeWrappedException ? (Exception)((RuntimeWrappedException)exception).WrappedException : exception;
          errorValue = wrappedException;
          PrintfFormat<FSharpFunc<Exception, Unit>, Unit, string, Unit> format = new PrintfFormat<FSharpFunc<Exception, Unit>, Unit, string, Unit, Exception>("[readBrickInfo TODO TODO TODO %A");
          PrintfModule.PrintFormatToStringThen<Unit, FSharpFunc<Exception, Unit>>(Log.WriteWarn, format).Invoke(errorValue);
        }
        return null;
      }
    }

    /// <summary>
    /// Runs action on the native tensor of a successful read and completes tcs with its value. An
    /// Error result, or an exception from action, faults the task instead of escaping the handler.
    /// </summary>
    [Serializable]
    internal sealed class TensorActionCompletion<T, TResult> : FSharpFunc<FSharpResult<Tuple<Brick<T>, NativeTensor4<T>>, Exception>, Unit>
    {
      public FSharpFunc<NativeTensor4<T>, TResult> action;

      public TaskCompletionSource<TResult> tcs;

      [DebuggerNonUserCode]
      internal TensorActionCompletion(FSharpFunc<NativeTensor4<T>, TResult> action, TaskCompletionSource<TResult> tcs)
      {
        this.action = action;
        this.tcs = tcs;
      }

      public override Unit Invoke(FSharpResult<Tuple<Brick<T>, NativeTensor4<T>>, Exception> r)
      {
        if (r.Tag == 1)
        {
          this.tcs.SetException(r.ErrorValue);
          return null;
        }
        // Only the tensor half of the pair is used here; the brick itself is ignored.
        NativeTensor4<T> item = r.ResultValue.Item2;
        try
        {
          TaskCompletionSource<TResult> taskCompletionSource = this.tcs;
          TResult invoke = this.action.Invoke(item);
          taskCompletionSource.SetResult(invoke);
        }
        catch (Exception exception)
        {
          Exception wrappedException = exception is RuntimeWrappedException ? (Exception)((RuntimeWrappedException)exception).WrappedException : exception;
          this.tcs.SetException(wrappedException);
        }
        return null;
      }
    }

    [Serializable]
    internal sealed class DoubleLerp : FSharpFunc<double, double, double, double>
    {
      [DebuggerNonUserCode]
      internal DoubleLerp()
      {
      }

      /// <summary>
      /// This is the linear interpolation from a to b. For example, t = 0.5, a = 1, b = 3
      /// gives 2.
      /// </summary>
      public override double Invoke(double t, double a, double b)
      {
        return a + t * (b - a);
      }

      /// <summary>
      /// Single shared instance created by the static constructor, so VectorBlitter2 allocates no
      /// new lerp closure per blit.
      /// </summary>
      internal static readonly DoubleLerp Instance;

      [DebuggerNonUserCode]
      static DoubleLerp()
      {
        BrickClosures.DoubleLerp.Instance = new BrickClosures.DoubleLerp();
      }
    }

    /// <summary>
    /// Blits pSrc into the pinned pDst, passing 0, 1 and the shared DoubleLerp to BlitTo.
    /// </summary>
    [Serializable]
    internal sealed class VectorBlitter2 : FSharpFunc<NativeVector<double>, Unit>
    {
      public NativeVector<double> pSrc;

      [DebuggerNonUserCode]
      internal VectorBlitter2(NativeVector<double> pSrc)
      {
        this.pSrc = pSrc;
      }

      public override Unit Invoke(NativeVector<double> pDst)
      {
        // The assignment compiles because the three-argument optimized closure type derives from
        // the curried function type BlitTo takes.
        FSharpFunc<double, FSharpFunc<double, FSharpFunc<double, double>>> lerp = BrickClosures.DoubleLerp.Instance;
        this.pSrc.BlitTo(pDst, 0, 1, lerp);
        return null;
      }
    }

    [Serializable]
    internal sealed class VectorUsingBlitter : FSharpFunc<NativeVector<double>, Unit>
    {
      public Vector<double> Vector;

      [DebuggerNonUserCode]
      internal VectorUsingBlitter(Vector<double> vector)
      {
        this.Vector = vector;
      }

      /// <summary>
      /// Pins Vector as the destination for the duration of the nested call. pSrc comes from
      /// whoever invokes the returned closure.
      /// </summary>
      public override Unit Invoke(NativeVector<double> pSrc)
      {
        FSharpFunc<NativeVector<double>, Unit> clo2 = new BrickClosures.VectorBlitter2(pSrc);
        return NativeVector<double>.Using<Unit>(this.Vector, clo2);
      }
    }

    /// <summary>
    /// Defers opening a store until invoked; each Invoke calls VolumeStore.Open on the stored path
    /// again.
    /// </summary>
    [Serializable]
    internal sealed class VolumeStoreOpener : FSharpFunc<Unit, VolumeStore>
    {
      public string file;

      [DebuggerNonUserCode]
      internal VolumeStoreOpener(string file)
      {
        this.file = file;
      }

      public override VolumeStore Invoke(Unit unitVar0)
      {
        return VolumeStore.Open(this.file);
      }
    }
  }
}
