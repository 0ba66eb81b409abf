/*
 * Helper routines and small F# function objects for brick-based volume stores. They cover cached
 * statistics (the Otsu threshold and the relative histogram), per-level size halving, ceiling
 * brick counts, per-level byte offsets, reader threads, and async reads of whole levels. The size
 * and offset helpers take an FSharpRef, advance what it holds and return the value it held before,
 * so a caller stepping through levels gets each level's value while the ref moves on to the next.
 * StatsAccumulator and BoxAccumulator write into refs that VolumeStatistics creates and reads back
 * after each iteri pass. The static constructor sets the shared sizes and creates the VolumeStore
 * registries before any static member of BrickClosures is first used.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

using Microsoft.FSharp.Core;
using Microsoft.FSharp.NativeInterop;
using Microsoft.FSharp.Control;

using Aardvark.Base;
using Aardvark.Base.Monads;
using Aardvark.Volumes;

#pragma warning disable
namespace App.TextureAtlas
{
    internal static partial class BrickClosures
    {
        /// <summary>
        /// Brick edge of 128 voxels on each axis; assigned once in the static constructor.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly V3i LargeBrickSize;

        /// <summary>
        /// Smallest brick shape, 2 voxels on each axis; assigned in the static constructor.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly V3i TinyBrickSize;

        /// <summary>
        /// Default real brick size plus the default border on both sides of every axis, so the
        /// stored brick includes its padding.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly V3i PaddedBrickSize;

        /// <summary>
        /// Not readonly, unlike the sizes above, so its value can change after type initialization.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static int ActiveLoaderCount;

        /// <summary>
        /// Returns the Otsu threshold of the store's histogram, computing it only on the first call
        /// and caching it in the store.
        /// </summary>
        internal static double GetOtsuThreshold(VolumeStore x, Unit unitVar0)
        {
            // An F# None option is null at runtime, so a non-null value means the threshold was
            // already computed.
            FSharpOption<double> otsuThreshold = x.otsuThreshold;
            if (otsuThreshold != null)
            {
                return otsuThreshold.Value;
            }
            long[] histogram = x.Histogram;
            double num = Otsu.compute(histogram);
            // The result is stored as Some, so later calls take the early return and skip the
            // histogram scan.
            x.otsuThreshold = FSharpOption<double>.Some(num);
            return num;
        }
        /// <summary>
        /// Returns the size held in the ref and replaces it with half of that size, each axis
        /// clamped to at least 1. Example: (5,3,1) is returned and the ref becomes (2,1,1), because
        /// 5/2=2, 3/2=1 and 1/2=0 is raised to 1.
        /// </summary>
        internal static V3i HalveSizeRef(FSharpRef<V3i> size, int l)
        {
            // The old size is captured before the ref is overwritten; the caller receives it, not
            // the halved one.
            V3i result = size.contents;
            int num = size.contents.X / 2;
            int num2;
            // The clamp keeps every axis at least 1, so repeated halving reaches (1,1,1) and stays
            // there.
            if (1 < num)
            {
                num2 = num;
            }
            else
            {
                num2 = 1;
            }
            num = size.contents.Y / 2;
            int num3;
            if (1 < num)
            {
                num3 = num;
            }
            else
            {
                num3 = 1;
            }
            num = size.contents.Z / 2;
            int num4;
            if (1 < num)
            {
                num4 = num;
            }
            else
            {
                num4 = 1;
            }
            V3i v3i = new V3i(num2, num3, num4);
            size.contents = v3i;
            return result;
        }
        /// <summary>
        /// Number of bricks needed to cover size on each axis, rounding up so a partly filled brick
        /// still counts. Example: 300 voxels with a real brick size of 128 gives 300/128=2 plus 1
        /// for the remainder of 44, so 3 bricks.
        /// </summary>
        internal static V3i BrickCountFor<a>(VolumeStore<a> @this, V3i size)
        {
            V3i realBrickSize = @this.realBrickSize;
            int num = size.X;
            int x = realBrickSize.X;
            int num2;
            // An exact multiple needs no extra brick: 256 over 128 gives 2.
            if (num % x == 0)
            {
                num2 = num / x;
            }
            else
            {
                num2 = 1 + num / x;
            }
            num = size.Y;
            x = realBrickSize.Y;
            int num3;
            if (num % x == 0)
            {
                num3 = num / x;
            }
            else
            {
                num3 = 1 + num / x;
            }
            num = size.Z;
            x = realBrickSize.Z;
            int num4;
            if (num % x == 0)
            {
                num4 = num / x;
            }
            else
            {
                num4 = 1 + num / x;
            }
            return new V3i(num2, num3, num4);
        }
        /// <summary>
        /// Returns the byte offset at which level l starts and moves the ref past that level's
        /// bricks. Example: a level with (3,3,3) bricks and brickSizeInBytes 1000 returns the
        /// current offset and adds 27000.
        /// </summary>
        internal static long AdvanceLevelOffset<a>(VolumeStore<a> @this, FSharpRef<long> offset, int l)
        {
            long contents = offset.contents;
            V3i v3i = @this.levelBrickCount[l];
            // X and Y are widened to long before multiplying, so the brick count cannot overflow
            // int on large volumes.
            long num = (long)v3i.X * (long)v3i.Y * v3i.Z;
            offset.contents += num * (long)@this.brickSizeInBytes;
            return contents;
        }
        /// <summary>
        /// Same steps as HalveSizeRef: returns the held size and stores it halved, each axis kept
        /// at least 1.
        /// </summary>
        internal static V3i HalveSizeClamped(FSharpRef<V3i> size, int l)
        {
            V3i result = size.contents;
            int num = size.contents.X / 2;
            int num2;
            if (1 < num)
            {
                num2 = num;
            }
            else
            {
                num2 = 1;
            }
            num = size.contents.Y / 2;
            int num3;
            if (1 < num)
            {
                num3 = num;
            }
            else
            {
                num3 = 1;
            }
            num = size.contents.Z / 2;
            int num4;
            if (1 < num)
            {
                num4 = num;
            }
            else
            {
                num4 = 1;
            }
            V3i v3i = new V3i(num2, num3, num4);
            size.contents = v3i;
            return result;
        }
        /// <summary>
        /// Ceiling brick count for a sparse store, using its realBrickSize the same way as
        /// BrickCountFor.
        /// </summary>
        internal static V3i SparseBrickCountFor<a>(SparseVolumeStore<a> @this, V3i size)
        {
            V3i realBrickSize = @this.realBrickSize;
            int num = size.X;
            int x = realBrickSize.X;
            int num2;
            if (num % x == 0)
            {
                num2 = num / x;
            }
            else
            {
                num2 = 1 + num / x;
            }
            num = size.Y;
            x = realBrickSize.Y;
            int num3;
            if (num % x == 0)
            {
                num3 = num / x;
            }
            else
            {
                num3 = 1 + num / x;
            }
            num = size.Z;
            x = realBrickSize.Z;
            int num4;
            if (num % x == 0)
            {
                num4 = num / x;
            }
            else
            {
                num4 = 1 + num / x;
            }
            return new V3i(num2, num3, num4);
        }
        /// <summary>
        /// Voxel count of a size as a long. Example: 2048³ = 8,589,934,592, which is above
        /// int.MaxValue, so the long casts are needed.
        /// </summary>
        internal static long VoxelCount(V3i c)
        {
            return (long)c.X * (long)c.Y * c.Z;
        }
        /// <summary>
        /// Creates a reader thread for the store whose body is a ReadThreadCrashLogger for the
        /// given brick size, then starts it. The index is formatted with three digits, so i=7 gives
        /// "ReadThread007".
        /// </summary>
        internal static Thread StartReadThread<a>(SparseVolumeStore<a> @this, V3i brickSize, int i)
        {
            Thread thread = new Thread(new ThreadStart(new ReadThreadCrashLogger<a>(@this, brickSize).Invoke));
            thread.Name = string.Format("ReadThread{0:D3}", i);
            Thread thread2 = thread;
            thread2.Start();
            // IsBackground is set once the thread is running.
            thread2.IsBackground = true;
            return thread2;
        }
        /// <summary>
        /// Runs a SubTensorCopier on brick bi of the given level through withBrick. The copier
        /// carries the source offset, destination offset and extent of the region that goes into
        /// pDst.
        /// </summary>
        internal static Task CopyBrickAsync<a>(SparseVolumeStore<a> x, int level, NativeTensor4<a> pDst, V3i bi, V3i srcOff, V3i dstOff, V3i size)
        {
            return x.withBrick<Unit>(new SubTensorCopier<a>(x, pDst, srcOff, dstOff, size), level, bi);
        }
        /// <summary>
        /// Same halving as HalveSizeRef: returns the current size and stores it halved, with a
        /// floor of 1 on each axis.
        /// </summary>
        internal static V3i HalveSizeOnce(FSharpRef<V3i> size, int l)
        {
            V3i result = size.contents;
            int num = size.contents.X / 2;
            int num2;
            if (1 < num)
            {
                num2 = num;
            }
            else
            {
                num2 = 1;
            }
            num = size.contents.Y / 2;
            int num3;
            if (1 < num)
            {
                num3 = num;
            }
            else
            {
                num3 = 1;
            }
            num = size.contents.Z / 2;
            int num4;
            if (1 < num)
            {
                num4 = num;
            }
            else
            {
                num4 = 1;
            }
            V3i v3i = new V3i(num2, num3, num4);
            size.contents = v3i;
            return result;
        }
        /// <summary>
        /// Ceiling brick count computed from the realBrickSize of a VolumeStoreInfo, with the same
        /// rounding as BrickCountFor.
        /// </summary>
        internal static V3i BrickCountForInfo(VolumeStoreInfo @this, V3i size)
        {
            V3i realBrickSize = @this.realBrickSize;
            int num = size.X;
            int x = realBrickSize.X;
            int num2;
            if (num % x == 0)
            {
                num2 = num / x;
            }
            else
            {
                num2 = 1 + num / x;
            }
            num = size.Y;
            x = realBrickSize.Y;
            int num3;
            if (num % x == 0)
            {
                num3 = num / x;
            }
            else
            {
                num3 = 1 + num / x;
            }
            num = size.Z;
            x = realBrickSize.Z;
            int num4;
            if (num % x == 0)
            {
                num4 = num / x;
            }
            else
            {
                num4 = 1 + num / x;
            }
            return new V3i(num2, num3, num4);
        }
        /// <summary>
        /// Cached Otsu threshold for a VolumeStoreInfo. It reads the histogram field directly and
        /// stores the result as Some, so it is computed at most once unless the cache is cleared.
        /// </summary>
        internal static double GetOtsuThresholdInfo(VolumeStoreInfo x, Unit unitVar0)
        {
            FSharpOption<double> otsuThreshold = x.otsuThreshold;
            if (otsuThreshold != null)
            {
                return otsuThreshold.Value;
            }
            long[] histogram = x.histogram;
            double num = Otsu.compute(histogram);
            x.otsuThreshold = FSharpOption<double>.Some(num);
            return num;
        }
        /// <summary>
        /// Returns each histogram bin divided by the total voxel count of the volume, caching the
        /// array on the first call. Example: a bin of 500 in a 10×10×10 volume becomes 0.5.
        /// </summary>
        internal static double[] GetRelativeHistogram(VolumeStoreInfo x, Unit unitVar0)
        {
            FSharpOption<double[]> relativeHistogram = x.relativeHistogram;
            if (relativeHistogram != null)
            {
                return relativeHistogram.Value;
            }
            V3i size = x.size;
            // The total is a long product of the three axes, so large volumes do not overflow
            // before the division.
            long num = (long)size.X * (long)size.Y * size.Z;
            double[] array;
            long[] array2 = x.histogram;
            if (array2 == null)
            {
                // A missing histogram raises ArgumentNullException with the parameter name "array"
                // instead of failing inside the loop.
                throw new ArgumentNullException("array");
            }
            double[] array3 = new double[array2.Length];
            for (int i = 0; i < array3.Length; i++)
            {
                double[] array4 = array3;
                int num2 = i;
                long num3 = array2[i];
                // Both operands are converted to double, so the division is fractional rather than
                // integer.
                array4[num2] = (double)num3 / (double)num;
            }
            array = array3;
            x.relativeHistogram = FSharpOption<double[]>.Some(array);
            return array;
        }

        /// <summary>
        /// Sets the shared brick sizes and creates the importer and creator registries on
        /// VolumeStore. loadGeneration is updated after each registry is created and ends at 6.
        /// </summary>
        static BrickClosures()
        {
            LargeBrickSize = new V3i(128, 128, 128);
            TinyBrickSize = new V3i(2, 2, 2);
            // The border is doubled because padding is added on both the low and the high side of
            // each axis.
            PaddedBrickSize = VolumeImporter.Helpers.defaultRealBrickSize + 2 * VolumeImporter.Helpers.defaultBorderSize;
            // Importers map a type to a function taking a path and an import configuration.
            Aardvark.Volumes.VolumeStore.importers = new System.Collections.Concurrent.ConcurrentDictionary<Type, Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<VolumeImportConfig, Unit>>>();
            Aardvark.Volumes.VolumeStore.loadGeneration = 3;
            Aardvark.Volumes.VolumeStore.compressedImporters = new System.Collections.Concurrent.ConcurrentDictionary<Type, Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<VolumeImportConfig, Unit>>>();
            Aardvark.Volumes.VolumeStore.loadGeneration = 4;
            // Creators map a type to a function that builds a VolumeStore from an open FileStream.
            Aardvark.Volumes.VolumeStore.creators = new System.Collections.Concurrent.ConcurrentDictionary<Type, Microsoft.FSharp.Core.FSharpFunc<FileStream, VolumeStore>>();
            Aardvark.Volumes.VolumeStore.loadGeneration = 5;
            Aardvark.Volumes.VolumeStore.compresseCcreators = new System.Collections.Concurrent.ConcurrentDictionary<Type, Microsoft.FSharp.Core.FSharpFunc<FileStream, VolumeStore>>();
            Aardvark.Volumes.VolumeStore.loadGeneration = 6;
        }

        /// <summary>
        /// Per-voxel callback for iteri that folds each value into shared running min, max, sum,
        /// sum of squares and count. The voxel coordinate is ignored. The refs belong to
        /// VolumeStatistics, which reads them after the pass.
        /// </summary>
        [Serializable]
        internal sealed class StatsAccumulator<a> : OptimizedClosures.FSharpFunc<a, V4i, Unit>
        {
            public FSharpRef<double> vmin;

            public FSharpRef<double> vmax;

            public FSharpRef<double> vsum;

            public FSharpRef<double> vsumSq;

            public FSharpRef<int> vcnt;

            public FSharpFunc<a, double> toFloat;

            [DebuggerNonUserCode]
            internal StatsAccumulator(FSharpRef<double> vmin, FSharpRef<double> vmax, FSharpRef<double> vsum, FSharpRef<double> vsumSq, FSharpRef<int> vcnt, FSharpFunc<a, double> toFloat)
            {
                this.vmin = vmin;
                this.vmax = vmax;
                this.vsum = vsum;
                this.vsumSq = vsumSq;
                this.vcnt = vcnt;
                this.toFloat = toFloat;
            }

            public override Unit Invoke(a v, V4i _arg1)
            {
                // Every voxel type is converted to double through toFloat, so the statistics are
                // in double precision.
                double num = toFloat.Invoke(v);
                FSharpRef<double> fSharpRef = vmin;
                fSharpRef.contents = Math.Min(vmin.contents, num);
                FSharpRef<double> fSharpRef2 = vmax;
                fSharpRef2.contents = Math.Max(vmax.contents, num);
                vsum.contents += num;
                vsumSq.contents += num * num;
                // The count is an int, so it holds at most int.MaxValue voxels.
                vcnt.contents++;
                return null;
            }
        }

        /// <summary>
        /// Per-voxel callback that grows a bounding box to include the XYZ part of every voxel
        /// whose converted value is strictly above 0.08.
        /// </summary>
        [Serializable]
        internal sealed class BoxAccumulator<a> : OptimizedClosures.FSharpFunc<a, V4i, Unit>
        {
            public FSharpRef<Box3i> box;

            public FSharpFunc<a, double> toFloat;

            [DebuggerNonUserCode]
            internal BoxAccumulator(FSharpRef<Box3i> box, FSharpFunc<a, double> toFloat)
            {
                this.box = box;
                this.toFloat = toFloat;
            }

            public override Unit Invoke(a v, V4i c)
            {
                double num = toFloat.Invoke(v);
                if (num > 0.08)
                {
                    // The box is copied out of the ref, extended, and written back; extending the
                    // copy alone would not change the ref.
                    Box3i extended = box.contents;
                    extended.ExtendBy(c.XYZ);
                    box.contents = extended;
                    return null;
                }
                return null;
            }
        }

        /// <summary>
        /// Computes min, max, mean, standard deviation and the bounding box of voxels above 0.08
        /// for a tensor, using two full passes over the data.
        /// </summary>
        [Serializable]
        internal sealed class VolumeStatistics<a> : FSharpFunc<NativeTensor4<a>, Tuple<double, double, double, double, Box3i>>
        {
            [DebuggerNonUserCode]
            internal VolumeStatistics()
            {
            }

            public override Tuple<double, double, double, double, Box3i> Invoke(NativeTensor4<a> pDst)
            {
                // The infinities make the first voxel become both min and max. On an empty tensor
                // they remain, and the count stays 0, so the mean is NaN.
                FSharpRef<double> vmin = new FSharpRef<double>(double.PositiveInfinity);
                FSharpRef<double> vmax = new FSharpRef<double>(double.NegativeInfinity);
                FSharpRef<double> vsum = new FSharpRef<double>(0.0);
                FSharpRef<double> vsumSq = new FSharpRef<double>(0.0);
                FSharpRef<int> vcnt = new FSharpRef<int>(0);
                FSharpFunc<a, double> toFloat = VolumeStoreUtils.Histo<a>.ToFloat;
                VolumeStoreUtils.iteri(pDst, new StatsAccumulator<a>(vmin, vmax, vsum, vsumSq, vcnt, toFloat));
                double num = vsum.contents / vcnt.contents;
                // Population variance as E[x²] − mean². Example: values 1, 2 and 3 give 14/3 − 4 =
                // 0.667 and a standard deviation of about 0.816.
                double num2 = vsumSq.contents / vcnt.contents - num * num;
                double num3 = Math.Sqrt(num2);
                FSharpRef<Box3i> box = new FSharpRef<Box3i>(Box3i.Invalid);
                FSharpFunc<a, double> toFloat2 = VolumeStoreUtils.Histo<a>.ToFloat;
                VolumeStoreUtils.iteri(pDst, new BoxAccumulator<a>(box, toFloat2));
                // No voxel passed the threshold, so the box is set to Min (-1,-1,-1) and Max
                // (-2,-2,-2), where min exceeds max on every axis.
                if (box.contents.IsInvalid)
                {
                    Box3i fallback = box.contents;
                    fallback.Min = -V3i.III;
                    fallback.Max = -2 * V3i.III;
                    box.contents = fallback;
                }
                return new Tuple<double, double, double, double, Box3i>(vmin.contents, vmax.contents, num, num3, box.contents);
            }

            /// <summary>
            /// Stateless, so one shared instance per element type is enough.
            /// </summary>
            internal static readonly VolumeStatistics<a> Instance = new VolumeStatistics<a>();
        }

        /// <summary>
        /// Function object that returns the registered creator for a type through
        /// VolumeStore.getCreator.
        /// </summary>
        [Serializable]
        internal sealed class CreatorLookup : FSharpFunc<Type, FSharpFunc<FileStream, VolumeStore>>
        {
            [DebuggerNonUserCode]
            internal CreatorLookup()
            {
            }

            public override FSharpFunc<FileStream, VolumeStore> Invoke(Type t)
            {
                return VolumeStore.getCreator(t);
            }

            internal static readonly CreatorLookup Instance = new CreatorLookup();
        }

        /// <summary>
        /// Function object that returns the creator for the compressed format through
        /// VolumeStore.getCompressedCreator.
        /// </summary>
        [Serializable]
        internal sealed class CompressedCreatorLookup : FSharpFunc<Type, FSharpFunc<FileStream, VolumeStore>>
        {
            [DebuggerNonUserCode]
            internal CompressedCreatorLookup()
            {
            }

            public override FSharpFunc<FileStream, VolumeStore> Invoke(Type t)
            {
                return VolumeStore.getCompressedCreator(t);
            }

            internal static readonly CompressedCreatorLookup Instance = new CompressedCreatorLookup();
        }

        /// <summary>
        /// Accepts a double and discards it, returning unit, for places that need a callback whose
        /// result is not used.
        /// </summary>
        [Serializable]
        internal sealed class IgnoreDouble : FSharpFunc<double, Unit>
        {
            [DebuggerNonUserCode]
            internal IgnoreDouble()
            {
            }

            public override Unit Invoke(double _arg1)
            {
                return null;
            }

            internal static readonly IgnoreDouble Instance = new IgnoreDouble();
        }

        /// <summary>
        /// Turns one edge length into a cube size. Example: 4 becomes (4,4,4).
        /// </summary>
        [Serializable]
        internal sealed class ToCubeSize : FSharpFunc<int, V3i>
        {
            [DebuggerNonUserCode]
            internal ToCubeSize()
            {
            }

            public override V3i Invoke(int b)
            {
                return new V3i(b, b, b);
            }

            internal static readonly ToCubeSize Instance = new ToCubeSize();
        }

        /// <summary>
        /// Function object that returns the compressed importer for a type through
        /// VolumeStore.getCompressedImporter.
        /// </summary>
        [Serializable]
        internal sealed class CompressedImporterLookup : FSharpFunc<Type, FSharpFunc<string, FSharpFunc<VolumeImportConfig, Unit>>>
        {
            [DebuggerNonUserCode]
            internal CompressedImporterLookup()
            {
            }

            public override FSharpFunc<string, FSharpFunc<VolumeImportConfig, Unit>> Invoke(Type t)
            {
                return VolumeStore.getCompressedImporter(t);
            }

            internal static readonly CompressedImporterLookup Instance = new CompressedImporterLookup();
        }

        /// <summary>
        /// Async step that completes at once with the captured VolumeData.
        /// </summary>
        [Serializable]
        internal sealed class ReturnVolumeData : FSharpFunc<AsyncActivation<VolumeData>, AsyncReturn>
        {
            public VolumeData dst;

            [DebuggerNonUserCode]
            internal ReturnVolumeData(VolumeData dst)
            {
                this.dst = dst;
            }

            public override AsyncReturn Invoke(AsyncActivation<VolumeData> ctxt)
            {
                return ctxt.OnSuccess(dst);
            }
        }

        /// <summary>
        /// Binder continuation: after the preceding async work finishes, it produces an async that
        /// returns dst.
        /// </summary>
        [Serializable]
        internal sealed class DeferredReturnVolumeData : FSharpFunc<Unit, FSharpAsync<VolumeData>>
        {
            public VolumeData dst;

            [DebuggerNonUserCode]
            internal DeferredReturnVolumeData(VolumeData dst)
            {
                this.dst = dst;
            }

            public override FSharpAsync<VolumeData> Invoke(Unit _arg15)
            {
                return AsyncPrimitives.MakeAsync(new ReturnVolumeData(dst));
            }
        }

        /// <summary>
        /// Runs computation first and passes control to binder once it completes, through
        /// AsyncPrimitives.Bind.
        /// </summary>
        [Serializable]
        internal sealed class BindReadVolumeData : FSharpFunc<AsyncActivation<VolumeData>, AsyncReturn>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpAsync<Unit> computation;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<Unit, FSharpAsync<VolumeData>> binder;

            [DebuggerNonUserCode]
            internal BindReadVolumeData(FSharpAsync<Unit> computation, FSharpFunc<Unit, FSharpAsync<VolumeData>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            public override AsyncReturn Invoke(AsyncActivation<VolumeData> ctxt)
            {
                return AsyncPrimitives.Bind(ctxt, computation, binder);
            }
        }

        /// <summary>
        /// Builds an async that reads an entire level into dst and then yields dst itself.
        /// </summary>
        [Serializable]
        internal sealed class ReadLevelVolumeData : FSharpFunc<Unit, FSharpAsync<VolumeData>>
        {
            public VolumeStore x;

            public int level;

            public VolumeData dst;

            [DebuggerNonUserCode]
            internal ReadLevelVolumeData(VolumeStore x, int level, VolumeData dst)
            {
                this.x = x;
                this.level = level;
                this.dst = dst;
            }

            public override FSharpAsync<VolumeData> Invoke(Unit unitVar)
            {
                // The read starts at the origin of both source and destination and covers
                // dst.Size, so dst must be sized for the level. CancellationToken.None means the
                // read cannot be cancelled.
                FSharpAsync<Unit> computation = FSharpAsync.AwaitTask(x.ReadVolumeDataAsync(CancellationToken.None, level, V3i.Zero, dst, V3i.Zero, dst.Size));
                // Returning dst only after the awaited task completes means callers see the buffer
                // once it is filled.
                FSharpFunc<Unit, FSharpAsync<VolumeData>> binder = new DeferredReturnVolumeData(dst);
                return AsyncPrimitives.MakeAsync(new BindReadVolumeData(computation, binder));
            }
        }

        /// <summary>
        /// Completes at once with dst; it has the same shape as ReturnVolumeData.
        /// </summary>
        [Serializable]
        internal sealed class ReturnVolumeDataStep : FSharpFunc<AsyncActivation<VolumeData>, AsyncReturn>
        {
            public VolumeData dst;

            [DebuggerNonUserCode]
            internal ReturnVolumeDataStep(VolumeData dst)
            {
                this.dst = dst;
            }

            public override AsyncReturn Invoke(AsyncActivation<VolumeData> ctxt)
            {
                return ctxt.OnSuccess(dst);
            }
        }

        /// <summary>
        /// Binder that wraps ReturnVolumeDataStep, yielding dst after the preceding computation.
        /// </summary>
        [Serializable]
        internal sealed class DeferredReturnVolumeDataStep : FSharpFunc<Unit, FSharpAsync<VolumeData>>
        {
            public VolumeData dst;

            [DebuggerNonUserCode]
            internal DeferredReturnVolumeDataStep(VolumeData dst)
            {
                this.dst = dst;
            }

            public override FSharpAsync<VolumeData> Invoke(Unit _arg16)
            {
                return AsyncPrimitives.MakeAsync(new ReturnVolumeDataStep(dst));
            }
        }

        /// <summary>
        /// Sequences computation before binder, in the same way as BindReadVolumeData.
        /// </summary>
        [Serializable]
        internal sealed class BindVolumeDataStep : FSharpFunc<AsyncActivation<VolumeData>, AsyncReturn>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpAsync<Unit> computation;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<Unit, FSharpAsync<VolumeData>> binder;

            [DebuggerNonUserCode]
            internal BindVolumeDataStep(FSharpAsync<Unit> computation, FSharpFunc<Unit, FSharpAsync<VolumeData>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            public override AsyncReturn Invoke(AsyncActivation<VolumeData> ctxt)
            {
                return AsyncPrimitives.Bind(ctxt, computation, binder);
            }
        }
    }
}
