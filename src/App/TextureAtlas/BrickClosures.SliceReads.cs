/*
 * Defines F# function objects, each a subclass of FSharpFunc that holds its captured values in
 * fields, used to read bricks of a volume store into images and native tensors. A slice read
 * starts at BrickLoadFunc: it turns a 2D brick id into a 3D one, reads that brick asynchronously,
 * and maps the result through BrickVolumeFunc. BrickVolumeFunc then exposes the destination image
 * natively through NativeVolumeFunc, which exposes the brick data natively through SliceCopyFunc,
 * and that copies one z slice into place. BrickInfoFunc copies a whole brick into a native tensor
 * and builds its BrickInfo. The many wrapper classes forward curried calls and wrap every partial
 * application again. StoreFailFunc and ReadThreadCrashLogger handle failures.
 */
namespace App.TextureAtlas
{
    using Aardvark.Base;
    using Aardvark.Volumes;
    using Microsoft.FSharp.Core;
    using System;
    using System.Threading.Tasks;

    internal static partial class BrickClosures
    {
        internal sealed partial class IntUnitHolder : FSharpFunc<int, Unit>
        {
            /// <summary>
            /// Stores the function that Invoke forwards every call to.
            /// </summary>
            internal IntUnitHolder(FSharpFunc<int, Unit> inner)
            {
                this.Inner = inner;
            }
            /// <summary>
            /// Passes the argument straight through and returns the inner function's Unit result
            /// unchanged.
            /// </summary>
            public override Unit Invoke(int arg20)
            {
                return this.Inner.Invoke(arg20);
            }
        }

        /// <summary>
        /// A curried two-int function: the first argument goes to the inner function, and the
        /// partial result it returns is wrapped in an IntUnitHolder, so the second argument also
        /// passes through a forwarding object.
        /// </summary>
        [Serializable]
        internal sealed class IntCurryWrapper : FSharpFunc<int, FSharpFunc<int, Unit>>
        {
            public FSharpFunc<int, FSharpFunc<int, Unit>> Inner;
            internal IntCurryWrapper(FSharpFunc<int, FSharpFunc<int, Unit>> inner)
            {
                this.Inner = inner;
            }
            public override FSharpFunc<int, Unit> Invoke(int arg10)
            {
                // For a call f 3 4, this step computes Inner.Invoke(3). The IntUnitHolder built
                // next then receives 4.
                FSharpFunc<int, Unit> f = this.Inner.Invoke(arg10);
                return new IntUnitHolder(f);
            }
        }

        [Serializable]
        internal sealed class V3iUnitWrapper : FSharpFunc<V3i, Unit>
        {
            public FSharpFunc<V3i, Unit> Inner;
            internal V3iUnitWrapper(FSharpFunc<V3i, Unit> inner)
            {
                this.Inner = inner;
            }
            /// <summary>
            /// Forwards the V3i argument unchanged and returns the inner Unit.
            /// </summary>
            public override Unit Invoke(V3i arg30)
            {
                return this.Inner.Invoke(arg30);
            }
        }

        /// <summary>
        /// A curried int -&gt; V3i -&gt; Unit function; applying the int wraps the returned partial
        /// function in a V3iUnitWrapper.
        /// </summary>
        [Serializable]
        internal sealed class IntV3iCurry : FSharpFunc<int, FSharpFunc<V3i, Unit>>
        {
            public FSharpFunc<int, FSharpFunc<V3i, Unit>> Inner;
            internal IntV3iCurry(FSharpFunc<int, FSharpFunc<V3i, Unit>> inner)
            {
                this.Inner = inner;
            }
            public override FSharpFunc<V3i, Unit> Invoke(int arg20)
            {
                FSharpFunc<V3i, Unit> f = this.Inner.Invoke(arg20);
                return new V3iUnitWrapper(f);
            }
        }

        /// <summary>
        /// The outer level of a three-step curried function V3i -&gt; int -&gt; V3i -&gt; Unit.
        /// Each application wraps the next level: this class leads to IntV3iCurry, which leads to
        /// V3iUnitWrapper.
        /// </summary>
        [Serializable]
        internal sealed class V3iIntV3iCurry : FSharpFunc<V3i, FSharpFunc<int, FSharpFunc<V3i, Unit>>>
        {
            public FSharpFunc<V3i, FSharpFunc<int, FSharpFunc<V3i, Unit>>> Inner;
            internal V3iIntV3iCurry(FSharpFunc<V3i, FSharpFunc<int, FSharpFunc<V3i, Unit>>> inner)
            {
                this.Inner = inner;
            }
            public override FSharpFunc<int, FSharpFunc<V3i, Unit>> Invoke(V3i arg10)
            {
                FSharpFunc<int, FSharpFunc<V3i, Unit>> f = this.Inner.Invoke(arg10);
                return new IntV3iCurry(f);
            }
        }

        /// <summary>
        /// Copies a source tensor, supplied at call time, into the destination tensor captured at
        /// construction. BrickInfoFunc passes it to NativeTensor4.Using, so the source is the
        /// native view of a brick's managed data.
        /// </summary>
        [Serializable]
        internal sealed class TensorCopyFunc<a> : FSharpFunc<NativeTensor4<a>, Unit>
        {
            public NativeTensor4<a> pDst;
            internal TensorCopyFunc(NativeTensor4<a> pDst)
            {
                this.pDst = pDst;
            }
            public override Unit Invoke(NativeTensor4<a> pSrc)
            {
                // Returns null because null is how the F# unit value is represented in .NET.
                VolumeStoreUtils.NativeTensor4.copyFast<a>(pSrc, this.pDst);
                return null;
            }
        }

        /// <summary>
        /// Turns a loaded brick into its BrickInfo and, as a side effect, copies the brick's full
        /// data tensor into the captured pDst.
        /// </summary>
        [Serializable]
        internal sealed class BrickInfoFunc<a> : FSharpFunc<Brick<a>, BrickInfo>
        {
            public VolumeStore<a> Store;
            public int level;
            public V3i id;
            public NativeTensor4<a> pDst;
            internal BrickInfoFunc(VolumeStore<a> store, int level, V3i id, NativeTensor4<a> pDst)
            {
                this.Store = store;
                this.level = level;
                this.id = id;
                this.pDst = pDst;
            }
            public override BrickInfo Invoke(Brick<a> brick)
            {
                Tensor4<a> tensor = brick.Data;
                FSharpFunc<NativeTensor4<a>, Unit> copy = new TensorCopyFunc<a>(this.pDst);
                // Using exposes the brick's managed tensor as a NativeTensor4 and passes it to the
                // callback, which performs the copy. The copy is therefore finished before the
                // BrickInfo is built.
                NativeTensor4<a>.Using<Unit>(tensor, copy);
                V3i size = brick.size;
                // Border offset is the store's single border value on every axis.
                return new BrickInfo(this.level, this.id, new V3i(this.Store.border, this.Store.border, this.Store.border), size, brick.vmin, brick.vmax, brick.avg, brick.stddev, brick.box);
            }
        }

        /// <summary>
        /// Forwards string arguments. StringCurry uses it to wrap the partial result of a curried
        /// string -&gt; string -&gt; Unit function.
        /// </summary>
        [Serializable]
        internal sealed class StringUnitWrapper : FSharpFunc<string, Unit>
        {
            public FSharpFunc<string, Unit> Inner;
            internal StringUnitWrapper(FSharpFunc<string, Unit> inner)
            {
                this.Inner = inner;
            }
            public override Unit Invoke(string arg20)
            {
                return this.Inner.Invoke(arg20);
            }
        }

        [Serializable]
        internal sealed class StringCurry : FSharpFunc<string, FSharpFunc<string, Unit>>
        {
            public FSharpFunc<string, FSharpFunc<string, Unit>> Inner;
            internal StringCurry(FSharpFunc<string, FSharpFunc<string, Unit>> inner)
            {
                this.Inner = inner;
            }
            /// <summary>
            /// Applies the first string and wraps the returned function, so the second string goes
            /// through StringUnitWrapper.
            /// </summary>
            public override FSharpFunc<string, Unit> Invoke(string arg10)
            {
                FSharpFunc<string, Unit> f = this.Inner.Invoke(arg10);
                return new StringUnitWrapper(f);
            }
        }

        /// <summary>
        /// Forwards V2i arguments. V2iCurry uses it to wrap the second stage of a curried V2i -&gt;
        /// V2i -&gt; Unit function.
        /// </summary>
        [Serializable]
        internal sealed class V2iUnitWrapper : FSharpFunc<V2i, Unit>
        {
            public FSharpFunc<V2i, Unit> Inner;
            internal V2iUnitWrapper(FSharpFunc<V2i, Unit> inner)
            {
                this.Inner = inner;
            }
            public override Unit Invoke(V2i arg20)
            {
                return this.Inner.Invoke(arg20);
            }
        }

        [Serializable]
        internal sealed class V2iCurry : FSharpFunc<V2i, FSharpFunc<V2i, Unit>>
        {
            public FSharpFunc<V2i, FSharpFunc<V2i, Unit>> Inner;
            internal V2iCurry(FSharpFunc<V2i, FSharpFunc<V2i, Unit>> inner)
            {
                this.Inner = inner;
            }
            public override FSharpFunc<V2i, Unit> Invoke(V2i arg10)
            {
                FSharpFunc<V2i, Unit> f = this.Inner.Invoke(arg10);
                return new V2iUnitWrapper(f);
            }
        }

        /// <summary>
        /// Forwards int arguments to Inner. It has the same shape as IntUnitHolder, but
        /// IntCurryApplier uses it.
        /// </summary>
        [Serializable]
        internal sealed class IntUnitApplier : FSharpFunc<int, Unit>
        {
            public FSharpFunc<int, Unit> Inner;
            internal IntUnitApplier(FSharpFunc<int, Unit> inner)
            {
                this.Inner = inner;
            }
            public override Unit Invoke(int arg20)
            {
                return this.Inner.Invoke(arg20);
            }
        }

        [Serializable]
        internal sealed class IntCurryApplier : FSharpFunc<int, FSharpFunc<int, Unit>>
        {
            public FSharpFunc<int, FSharpFunc<int, Unit>> Inner;
            internal IntCurryApplier(FSharpFunc<int, FSharpFunc<int, Unit>> inner)
            {
                this.Inner = inner;
            }
            /// <summary>
            /// Applies the first int and wraps the resulting partial function in an IntUnitApplier.
            /// </summary>
            public override FSharpFunc<int, Unit> Invoke(int arg10)
            {
                FSharpFunc<int, Unit> f = this.Inner.Invoke(arg10);
                return new IntUnitApplier(f);
            }
        }

        /// <summary>
        /// Copies one z slice of a brick, with its border stripped, into the destination volume at
        /// the cell for the brick's x/y id.
        /// </summary>
        [Serializable]
        internal sealed class SliceCopyFunc<a> : FSharpFunc<NativeTensor4<a>, Unit>
        {
            public VolumeStore<a> Store;
            public int ZOffset;
            public V3i id;
            public Brick<a> brick;
            public NativeVolume<a> pDst;
            internal SliceCopyFunc(VolumeStore<a> store, int zOffset, V3i id, Brick<a> brick, NativeVolume<a> pDst)
            {
                this.Store = store;
                this.ZOffset = zOffset;
                this.id = id;
                this.brick = brick;
                this.pDst = pDst;
            }
            public override Unit Invoke(NativeTensor4<a> pBrick)
            {
                V3i size = this.brick.size;
                V2i item = size.XY;
                V2i v = this.id.XY * this.Store.realBrickSize.XY;
                // GetSlice fixes one tensor index to border + ZOffset and leaves a volume in (x,
                // y, channel) order. Its SubVolume starts at (border, border, 0), which skips the
                // border, and spans size.XY by channels. The target offset is id.XY *
                // realBrickSize.XY. Example: border 1, ZOffset 5, id (2,3,·), realBrickSize 32 and
                // a 32×32 brick: slice index 6 is read and written to x 64..95, y 96..127. The
                // copy extent comes from the brick's own size, so a smaller brick fills only part
                // of its cell.
                VolumeStoreUtils.NativeVolume.copyFast<a>(pBrick.GetSlice(FSharpOption<int>.None, FSharpOption<int>.None, FSharpOption<int>.None, FSharpOption<int>.None, this.Store.border + this.ZOffset, FSharpOption<int>.None, FSharpOption<int>.None).SubVolume(new V3i(this.Store.border, this.Store.border, 0), new V3i(item, this.Store.channels)), this.pDst.SubVolume(new V3i(v, 0), new V3i(item, this.Store.channels)));
                return null;
            }
        }

        /// <summary>
        /// Receives the native destination volume, then exposes the brick's data tensor natively
        /// and hands both views to SliceCopyFunc.
        /// </summary>
        [Serializable]
        internal sealed class NativeVolumeFunc<a> : FSharpFunc<NativeVolume<a>, Unit>
        {
            public VolumeStore<a> Store;
            public int ZOffset;
            public V3i id;
            public Brick<a> brick;
            internal NativeVolumeFunc(VolumeStore<a> store, int zOffset, V3i id, Brick<a> brick)
            {
                this.Store = store;
                this.ZOffset = zOffset;
                this.id = id;
                this.brick = brick;
            }
            public override Unit Invoke(NativeVolume<a> pDst)
            {
                Tensor4<a> tensor = this.brick.Data;
                // The copy is built inside this callback so that it gets both the native
                // destination, received here, and the brick tensor, exposed by the next Using.
                FSharpFunc<NativeTensor4<a>, Unit> func = new SliceCopyFunc<a>(this.Store, this.ZOffset, this.id, this.brick, pDst);
                return NativeTensor4<a>.Using<Unit>(tensor, func);
            }
        }

        /// <summary>
        /// Runs once a brick has been read. It exposes the destination image's Volume natively and
        /// passes it on, so the destination is opened outside and the brick data inside.
        /// </summary>
        [Serializable]
        internal sealed class BrickVolumeFunc<a> : FSharpFunc<Brick<a>, Unit>
        {
            public VolumeStore<a> Store;
            public PixImage<a> dst;
            public int ZOffset;
            public V3i id;
            internal BrickVolumeFunc(VolumeStore<a> store, PixImage<a> dst, int zOffset, V3i id)
            {
                this.Store = store;
                this.dst = dst;
                this.ZOffset = zOffset;
                this.id = id;
            }
            public override Unit Invoke(Brick<a> brick)
            {
                Volume<a> volume = this.dst.Volume;
                FSharpFunc<NativeVolume<a>, Unit> func = new NativeVolumeFunc<a>(this.Store, this.ZOffset, this.id, brick);
                return NativeVolume<a>.Using<Unit>(volume, func);
            }
        }

        /// <summary>
        /// Loads one brick of a fixed z layer at one level and copies its selected slice into dst.
        /// The returned task completes only after the copy has run.
        /// </summary>
        [Serializable]
        internal sealed class BrickLoadFunc<a> : FSharpFunc<V2i, Task<Unit>>
        {
            public VolumeStore<a> Store;
            public int level;
            public PixImage<a> dst;
            public int BrickZ;
            public int ZOffset;
            internal BrickLoadFunc(VolumeStore<a> store, int level, PixImage<a> dst, int brickZ, int zOffset)
            {
                this.Store = store;
                this.level = level;
                this.dst = dst;
                this.BrickZ = brickZ;
                this.ZOffset = zOffset;
            }
            public override Task<Unit> Invoke(V2i id)
            {
                // The caller supplies only the x/y brick id; the z brick coordinate comes from the
                // captured BrickZ.
                V3i id2 = new V3i(id, this.BrickZ);
                long offset = this.Store.getBrickOffset(this.level, id2);
                // readBrick yields a task of the brick. TaskModule.map applies BrickVolumeFunc to
                // its result, so the copy runs as the continuation of the read.
                return Aardvark.Volumes.TaskModule.map<Brick<a>, Unit>(new BrickVolumeFunc<a>(this.Store, this.dst, this.ZOffset, id2), this.Store.readBrick(offset));
            }
        }

        /// <summary>
        /// Disposes the store's underlying store object, then throws an Exception carrying the
        /// message. Invoke never returns normally, which is why its result type c can be any type
        /// the caller needs.
        /// </summary>
        [Serializable]
        internal sealed class StoreFailFunc<a, c> : FSharpFunc<string, c>
        {
            public VolumeStore<a> @this;
            public override c Invoke(string str)
            {
                this.@this.store.Dispose();
                throw new Exception(str);
            }
        }

        /// <summary>
        /// Forwards Type arguments. TypeCurry uses it as the second stage of a curried Type -&gt;
        /// Type -&gt; Unit function.
        /// </summary>
        [Serializable]
        internal sealed class TypeUnitWrapper : FSharpFunc<Type, Unit>
        {
            public FSharpFunc<Type, Unit> Inner;
            internal TypeUnitWrapper(FSharpFunc<Type, Unit> inner)
            {
                this.Inner = inner;
            }
            public override Unit Invoke(Type arg20)
            {
                return this.Inner.Invoke(arg20);
            }
        }

        [Serializable]
        internal sealed class TypeCurry : FSharpFunc<Type, FSharpFunc<Type, Unit>>
        {
            public FSharpFunc<Type, FSharpFunc<Type, Unit>> Inner;
            internal TypeCurry(FSharpFunc<Type, FSharpFunc<Type, Unit>> inner)
            {
                this.Inner = inner;
            }
            public override FSharpFunc<Type, Unit> Invoke(Type arg10)
            {
                FSharpFunc<Type, Unit> f = this.Inner.Invoke(arg10);
                return new TypeUnitWrapper(f);
            }
        }

        /// <summary>
        /// Takes a printf format with two Type holes and passes it to the sparse store's failf. The
        /// curried result is wrapped in TypeCurry, so both Type arguments go through forwarding
        /// objects.
        /// </summary>
        [Serializable]
        internal sealed class SparseFailfFunc<a> : FSharpFunc<PrintfFormat<FSharpFunc<Type, FSharpFunc<Type, Unit>>, Unit, string, Unit, Tuple<Type, Type>>, FSharpFunc<Type, FSharpFunc<Type, Unit>>>
        {
            public SparseVolumeStore<a> @this;
            public override FSharpFunc<Type, FSharpFunc<Type, Unit>> Invoke(PrintfFormat<FSharpFunc<Type, FSharpFunc<Type, Unit>>, Unit, string, Unit, Tuple<Type, Type>> arg00)
            {
                FSharpFunc<Type, FSharpFunc<Type, Unit>> f = this.@this.failf<FSharpFunc<Type, FSharpFunc<Type, Unit>>, Unit>(arg00);
                return new TypeCurry(f);
            }
        }

        /// <summary>
        /// Reports success: it pairs the captured brick with the native tensor it receives and
        /// passes Ok of that pair to Completion.
        /// </summary>
        [Serializable]
        internal sealed class TensorOkReporter<a> : FSharpFunc<NativeTensor4<a>, Unit>
        {
            public FSharpFunc<FSharpResult<Tuple<Brick<a>, NativeTensor4<a>>, Exception>, Unit> Completion;
            public Brick<a> brick;
            internal TensorOkReporter(FSharpFunc<FSharpResult<Tuple<Brick<a>, NativeTensor4<a>>, Exception>, Unit> completion, Brick<a> brick)
            {
                this.Completion = completion;
                this.brick = brick;
            }
            public override Unit Invoke(NativeTensor4<a> pTemp)
            {
                return this.Completion.Invoke(FSharpResult<Tuple<Brick<a>, NativeTensor4<a>>, Exception>.NewOk(new Tuple<Brick<a>, NativeTensor4<a>>(this.brick, pTemp)));
            }
        }

        /// <summary>
        /// Its behavior is identical to TensorOkReporter: it sends Ok(brick, pTemp) to the same
        /// kind of completion callback.
        /// </summary>
        [Serializable]
        internal sealed class TensorOkReporterAlt<a> : FSharpFunc<NativeTensor4<a>, Unit>
        {
            public FSharpFunc<FSharpResult<Tuple<Brick<a>, NativeTensor4<a>>, Exception>, Unit> Completion;
            public Brick<a> brick;
            internal TensorOkReporterAlt(FSharpFunc<FSharpResult<Tuple<Brick<a>, NativeTensor4<a>>, Exception>, Unit> completion, Brick<a> brick)
            {
                this.Completion = completion;
                this.brick = brick;
            }
            public override Unit Invoke(NativeTensor4<a> pTemp)
            {
                return this.Completion.Invoke(FSharpResult<Tuple<Brick<a>, NativeTensor4<a>>, Exception>.NewOk(new Tuple<Brick<a>, NativeTensor4<a>>(this.brick, pTemp)));
            }
        }

        [Serializable]
        internal sealed partial class ReadThreadCrashLogger<a>
        {
            /// <summary>
            /// The sparse store and brick size that Invoke passes to ReadThread.
            /// </summary>
            public SparseVolumeStore<a> @this;
            public V3i brickSize;
            /// <summary>
            /// Runs ReadThread with null as its third argument. Any exception is caught and logged
            /// as a warning rather than rethrown, so Invoke returns normally even after a crash.
            /// </summary>
            internal void Invoke()
            {
                try
                {
                    BrickClosures.ReadThread<a>(this.@this, this.brickSize, null);
                }
                catch (Exception e)
                {
                    PrintfFormat<FSharpFunc<Exception, Unit>, Unit, string, Unit> format = new PrintfFormat<FSharpFunc<Exception, Unit>, Unit, string, Unit, Exception>("[ReadThread crashed] %A");
                    // The %A format renders the exception structurally. PrintFormatToStringThen
                    // builds the string first and then hands it to Log.WriteWarn.
                    PrintfModule.PrintFormatToStringThen<Unit, FSharpFunc<Exception, Unit>>(FuncConvert.FromAction<string>(Log.WriteWarn), format).Invoke(e);
                }
            }
        }

        [Serializable]
        internal sealed partial class StringUnitHolder : FSharpFunc<string, Unit>
        {
            /// <summary>
            /// Holds the function that string calls are passed to.
            /// </summary>
            public FSharpFunc<string, Unit> Inner;
        }
    }
}
