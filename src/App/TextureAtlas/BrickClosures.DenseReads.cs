/*
 * Reads a clipped region of a bricked volume into a dense destination tensor, alongside F#
 * function objects that forward plain and curried calls. BrickRegionMapper turns each brick index
 * into a tuple of brick id, offset inside the stored brick, destination offset and extent.
 * BrickLoopAsync walks an array of those tuples with the async builder's For, and each
 * BrickReadStep starts an asynchronous brick read and binds it to BrickCopyAsync, which copies the
 * block through TensorCopyAction into the destination. Every step shares one VolumeStore and one
 * destination tensor, and because For runs its body per element in turn, each brick is read and
 * copied before the next read starts. BrickInfoFactory builds a BrickInfo from a loaded brick's
 * statistics, and the remaining classes wrap string, int and V3i functions, rewrapping each
 * partial application so every stage of a curried call passes through a wrapper.
 */
using System;
using Aardvark.Base;
using Aardvark.Volumes;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;

namespace App.TextureAtlas
{
    internal static partial class BrickClosures
    {
        /// <summary>
        /// Forwards a string-to-Unit call unchanged to Inner and adds no behaviour of its own.
        /// </summary>
        [Serializable]
        internal sealed class StringUnitClosure : FSharpFunc<string, Unit>
        {
            public FSharpFunc<string, Unit> Inner;

            internal StringUnitClosure(FSharpFunc<string, Unit> inner)
            {
                this.Inner = inner;
            }

            public override Unit Invoke(string value)
            {
                return Inner.Invoke(value);
            }
        }

        /// <summary>
        /// Applies Inner to the first string and wraps the partial function it returns in
        /// StringUnitClosure, so the second argument also goes through a wrapper.
        /// </summary>
        [Serializable]
        internal sealed class StringCurriedClosure : FSharpFunc<string, FSharpFunc<string, Unit>>
        {
            public FSharpFunc<string, FSharpFunc<string, Unit>> Inner;

            internal StringCurriedClosure(FSharpFunc<string, FSharpFunc<string, Unit>> inner)
            {
                this.Inner = inner;
            }

            public override FSharpFunc<string, Unit> Invoke(string value)
            {
                FSharpFunc<string, Unit> next = Inner.Invoke(value);
                return new StringUnitClosure(next);
            }
        }

        /// <summary>
        /// Forwards an int-to-Unit call unchanged to Inner.
        /// </summary>
        [Serializable]
        internal sealed class IntUnitClosure : FSharpFunc<int, Unit>
        {
            public FSharpFunc<int, Unit> Inner;

            internal IntUnitClosure(FSharpFunc<int, Unit> inner)
            {
                this.Inner = inner;
            }

            public override Unit Invoke(int value)
            {
                return Inner.Invoke(value);
            }
        }

        /// <summary>
        /// Applies Inner to the first int and wraps the returned partial function in IntUnitClosure
        /// for the second argument.
        /// </summary>
        [Serializable]
        internal sealed class IntCurriedClosure : FSharpFunc<int, FSharpFunc<int, Unit>>
        {
            public FSharpFunc<int, FSharpFunc<int, Unit>> Inner;

            internal IntCurriedClosure(FSharpFunc<int, FSharpFunc<int, Unit>> inner)
            {
                this.Inner = inner;
            }

            public override FSharpFunc<int, Unit> Invoke(int value)
            {
                FSharpFunc<int, Unit> next = Inner.Invoke(value);
                return new IntUnitClosure(next);
            }
        }

        /// <summary>
        /// Forwards a V3i-to-Unit call unchanged to Inner.
        /// </summary>
        [Serializable]
        internal sealed class Vec3iUnitClosure : FSharpFunc<V3i, Unit>
        {
            public FSharpFunc<V3i, Unit> Inner;

            internal Vec3iUnitClosure(FSharpFunc<V3i, Unit> inner)
            {
                this.Inner = inner;
            }

            public override Unit Invoke(V3i value)
            {
                return Inner.Invoke(value);
            }
        }

        /// <summary>
        /// Applies Inner to the first V3i and wraps the result in Vec3iUnitClosure for the second
        /// argument.
        /// </summary>
        [Serializable]
        internal sealed class Vec3iCurriedClosure : FSharpFunc<V3i, FSharpFunc<V3i, Unit>>
        {
            public FSharpFunc<V3i, FSharpFunc<V3i, Unit>> Inner;

            internal Vec3iCurriedClosure(FSharpFunc<V3i, FSharpFunc<V3i, Unit>> inner)
            {
                this.Inner = inner;
            }

            public override FSharpFunc<V3i, Unit> Invoke(V3i value)
            {
                FSharpFunc<V3i, Unit> next = Inner.Invoke(value);
                return new Vec3iUnitClosure(next);
            }
        }

        /// <summary>
        /// Peels the first of three V3i arguments: Inner's result becomes a Vec3iCurriedClosure,
        /// whose own result then becomes a Vec3iUnitClosure, so all three stages stay wrapped.
        /// </summary>
        [Serializable]
        internal sealed class Vec3iTripleCurriedClosure : FSharpFunc<V3i, FSharpFunc<V3i, FSharpFunc<V3i, Unit>>>
        {
            public FSharpFunc<V3i, FSharpFunc<V3i, FSharpFunc<V3i, Unit>>> Inner;

            internal Vec3iTripleCurriedClosure(FSharpFunc<V3i, FSharpFunc<V3i, FSharpFunc<V3i, Unit>>> inner)
            {
                this.Inner = inner;
            }

            public override FSharpFunc<V3i, FSharpFunc<V3i, Unit>> Invoke(V3i value)
            {
                FSharpFunc<V3i, FSharpFunc<V3i, Unit>> next = Inner.Invoke(value);
                return new Vec3iCurriedClosure(next);
            }
        }

        /// <summary>
        /// Same forwarding as Vec3iUnitClosure, as a separate type.
        /// </summary>
        [Serializable]
        internal sealed class Vec3iUnitForwarder : FSharpFunc<V3i, Unit>
        {
            public FSharpFunc<V3i, Unit> Inner;

            internal Vec3iUnitForwarder(FSharpFunc<V3i, Unit> inner)
            {
                this.Inner = inner;
            }

            public override Unit Invoke(V3i value)
            {
                return Inner.Invoke(value);
            }
        }

        /// <summary>
        /// Same rewrapping as Vec3iCurriedClosure, but the partial result goes into
        /// Vec3iUnitForwarder.
        /// </summary>
        [Serializable]
        internal sealed class Vec3iCurriedForwarder : FSharpFunc<V3i, FSharpFunc<V3i, Unit>>
        {
            public FSharpFunc<V3i, FSharpFunc<V3i, Unit>> Inner;

            internal Vec3iCurriedForwarder(FSharpFunc<V3i, FSharpFunc<V3i, Unit>> inner)
            {
                this.Inner = inner;
            }

            public override FSharpFunc<V3i, Unit> Invoke(V3i value)
            {
                FSharpFunc<V3i, Unit> next = Inner.Invoke(value);
                return new Vec3iUnitForwarder(next);
            }
        }

        /// <summary>
        /// Three-argument chain built from the forwarder types: Vec3iCurriedForwarder, then
        /// Vec3iUnitForwarder.
        /// </summary>
        [Serializable]
        internal sealed class Vec3iTripleCurriedForwarder : FSharpFunc<V3i, FSharpFunc<V3i, FSharpFunc<V3i, Unit>>>
        {
            public FSharpFunc<V3i, FSharpFunc<V3i, FSharpFunc<V3i, Unit>>> Inner;

            internal Vec3iTripleCurriedForwarder(FSharpFunc<V3i, FSharpFunc<V3i, FSharpFunc<V3i, Unit>>> inner)
            {
                this.Inner = inner;
            }

            public override FSharpFunc<V3i, FSharpFunc<V3i, Unit>> Invoke(V3i value)
            {
                FSharpFunc<V3i, FSharpFunc<V3i, Unit>> next = Inner.Invoke(value);
                return new Vec3iCurriedForwarder(next);
            }
        }

        /// <summary>
        /// Maps a brick index, relative to BrickOrigin, to the part of that brick which overlaps
        /// the source box running from srcOffset up to the exclusive srcEnd, in voxels of the level
        /// being read.
        /// </summary>
        [Serializable]
        internal sealed class BrickRegionMapper<T> : FSharpFunc<V3i, Tuple<V3i, V3i, V3i, V3i>>
        {
            public VolumeStore<T> Store;
            public V3i srcOffset;
            public V3i dstOffset;
            public V3i BrickOrigin;
            public V3i srcEnd;

            internal BrickRegionMapper(VolumeStore<T> store, V3i srcOffset, V3i dstOffset, V3i brickOrigin, V3i srcEnd)
            {
                this.Store = store;
                this.srcOffset = srcOffset;
                this.dstOffset = dstOffset;
                this.BrickOrigin = brickOrigin;
                this.srcEnd = srcEnd;
            }

            public override Tuple<V3i, V3i, V3i, V3i> Invoke(V3i brickIndex)
            {
                // Absolute brick coordinate; multiplied by realBrickSize it gives the brick's
                // first core voxel in volume space.
                V3i brick = BrickOrigin + brickIndex;
                // relative is where srcOffset falls inside this brick, and clamping negatives to 0
                // makes later bricks start at their own origin. With realBrickSize.X 32 and
                // srcOffset.X 40, brick X 1 gives 40 - 32 = 8, while brick X 2 gives 40 - 64 =
                // -24, clamped to 0.
                V3i relative = srcOffset - brick * Store.realBrickSize;
                V3i start = new V3i(Math.Max(0, relative.X), Math.Max(0, relative.Y), Math.Max(0, relative.Z));
                // absoluteStart is the first copied voxel in volume space, and remaining counts
                // voxels left before srcEnd. For brick X 2 above, absoluteStart.X is 64; with
                // srcEnd.X 140, remaining.X is 76, so the extent becomes min(76, 32) = 32.
                V3i absoluteStart = start + brick * Store.realBrickSize;
                V3i remaining = srcEnd - absoluteStart;
                V3i brickSize = Store.realBrickSize;
                // Extent is min(remaining, realBrickSize - start) per axis, so the copy ends at
                // the brick's core. Example: start.X 8, remaining.X 100, size.X 32 gives 24.
                V3i size = new V3i(Math.Min(remaining.X, brickSize.X - start.X), Math.Min(remaining.Y, brickSize.Y - start.Y), Math.Min(remaining.Z, brickSize.Z - start.Z));
                // The destination keeps the same offset from dstOffset that absoluteStart has from
                // srcOffset: for brick X 2 above that is dstOffset.X + 24, just after the 24
                // voxels brick X 1 supplied.
                V3i target = dstOffset + (absoluteStart - srcOffset);
                // Tuple order is brick id, offset inside the stored brick, destination offset,
                // extent, which is the order BrickReadStep unpacks. Adding Store.border to every
                // axis of start skips the stored border so the read begins in core data.
                return new Tuple<V3i, V3i, V3i, V3i>(brick, Store.border + start, target, size);
            }
        }

        /// <summary>
        /// Copies a block of extent size across all Store.channels channels, taken from the source
        /// tensor at srcOff, channel 0, and written to pDst at dstOff, channel 0.
        /// </summary>
        [Serializable]
        internal sealed class TensorCopyAction<T> : FSharpFunc<NativeTensor4<T>, Unit>
        {
            public VolumeStore<T> Store;
            public NativeTensor4<T> pDst;
            public V3i srcOff;
            public V3i size;
            public V3i dstOff;

            internal TensorCopyAction(VolumeStore<T> store, NativeTensor4<T> pDst, V3i srcOff, V3i size, V3i dstOff)
            {
                this.Store = store;
                this.pDst = pDst;
                this.srcOff = srcOff;
                this.size = size;
                this.dstOff = dstOff;
            }

            public override Unit Invoke(NativeTensor4<T> pSrc)
            {
                VolumeStoreUtils.NativeTensor4.copyFast<T>(
                    pSrc.SubTensor4(new V4i(srcOff, 0), new V4i(size, Store.channels)),
                    pDst.SubTensor4(new V4i(dstOff, 0), new V4i(size, Store.channels)));
                // F# represents Unit as null, so null is this function's unit result.
                return null;
            }
        }

        /// <summary>
        /// Binder run once a brick has loaded: the copy happens synchronously inside Invoke, and
        /// the returned async only signals completion.
        /// </summary>
        [Serializable]
        internal sealed class BrickCopyAsync<T> : FSharpFunc<Brick<T>, FSharpAsync<Unit>>
        {
            public VolumeStore<T> Store;
            public NativeTensor4<T> pDst;
            public V3i srcOff;
            public V3i size;
            public V3i dstOff;

            internal BrickCopyAsync(VolumeStore<T> store, NativeTensor4<T> pDst, V3i srcOff, V3i size, V3i dstOff)
            {
                this.Store = store;
                this.pDst = pDst;
                this.srcOff = srcOff;
                this.size = size;
                this.dstOff = dstOff;
            }

            public override FSharpAsync<Unit> Invoke(Brick<T> brick)
            {
                Tensor4<T> tensor = brick.Data;
                FSharpFunc<NativeTensor4<T>, Unit> copy = new TensorCopyAction<T>(Store, pDst, srcOff, size, dstOff);
                // Using hands the brick's managed tensor to the copy callback as a native tensor
                // view for the duration of that callback.
                NativeTensor4<T>.Using<Unit>(tensor, copy);
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
            }
        }

        /// <summary>
        /// On activation it runs computation and then passes the loaded brick to binder, so the
        /// copy only follows a finished read.
        /// </summary>
        [Serializable]
        internal sealed class AsyncBindStep<T> : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
        {
            public FSharpAsync<Brick<T>> computation;
            public FSharpFunc<Brick<T>, FSharpAsync<Unit>> binder;

            internal AsyncBindStep(FSharpAsync<Brick<T>> computation, FSharpFunc<Brick<T>, FSharpAsync<Unit>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
            {
                return AsyncPrimitives.Bind<Unit, Brick<T>>(ctxt, computation, binder);
            }
        }

        /// <summary>
        /// Loop body for one region tuple; every region reads from the given level and writes into
        /// the same pDst.
        /// </summary>
        [Serializable]
        internal sealed class BrickReadStep<T> : FSharpFunc<Tuple<V3i, V3i, V3i, V3i>, FSharpAsync<Unit>>
        {
            public VolumeStore<T> Store;
            public int level;
            public NativeTensor4<T> pDst;

            internal BrickReadStep(VolumeStore<T> store, int level, NativeTensor4<T> pDst)
            {
                this.Store = store;
                this.level = level;
                this.pDst = pDst;
            }

            public override FSharpAsync<Unit> Invoke(Tuple<V3i, V3i, V3i, V3i> region)
            {
                V3i srcOff = region.Item2;
                V3i size = region.Item4;
                V3i dstOff = region.Item3;
                V3i brickId = region.Item1;
                // getBrickOffset turns level and brick id into the store's brick address. The read
                // task starts here, when the loop reaches this region, and AwaitTask lets the
                // bound copy wait for it.
                FSharpAsync<Brick<T>> read = FSharpAsync.AwaitTask<Brick<T>>(Store.readBrick(Store.getBrickOffset(level, brickId)));
                FSharpFunc<Brick<T>, FSharpAsync<Unit>> copy = new BrickCopyAsync<T>(Store, pDst, srcOff, size, dstOff);
                return AsyncPrimitives.MakeAsync<Unit>(new AsyncBindStep<T>(read, copy));
            }
        }

        /// <summary>
        /// Takes Unit so the loop is built only when the async runs; dst.tensor is fetched at that
        /// point and shared by every step.
        /// </summary>
        [Serializable]
        internal sealed class BrickLoopAsync<T> : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            public VolumeStore<T> Store;
            public int level;
            public VolumeData<T> dst;
            public Tuple<V3i, V3i, V3i, V3i>[] bricksToRead;

            internal BrickLoopAsync(VolumeStore<T> store, int level, VolumeData<T> dst, Tuple<V3i, V3i, V3i, V3i>[] bricksToRead)
            {
                this.Store = store;
                this.level = level;
                this.dst = dst;
                this.bricksToRead = bricksToRead;
            }

            public override FSharpAsync<Unit> Invoke(Unit unitVar)
            {
                NativeTensor4<T> target = dst.tensor;
                // For runs BrickReadStep on the elements in array order, each one after the
                // previous async has finished; an empty array completes without any read.
                return ExtraTopLevelOperators.DefaultAsyncBuilder.For<Tuple<V3i, V3i, V3i, V3i>>(bricksToRead, new BrickReadStep<T>(Store, level, target));
            }
        }

        /// <summary>
        /// Forwards an int-to-Unit call unchanged to Inner.
        /// </summary>
        [Serializable]
        internal sealed class IntUnitForwarder : FSharpFunc<int, Unit>
        {
            public FSharpFunc<int, Unit> Inner;

            internal IntUnitForwarder(FSharpFunc<int, Unit> inner)
            {
                this.Inner = inner;
            }

            public override Unit Invoke(int value)
            {
                return Inner.Invoke(value);
            }
        }

        /// <summary>
        /// Applies Inner to the first int and wraps the returned partial function in
        /// IntUnitForwarder.
        /// </summary>
        [Serializable]
        internal sealed class IntCurriedForwarder : FSharpFunc<int, FSharpFunc<int, Unit>>
        {
            public FSharpFunc<int, FSharpFunc<int, Unit>> Inner;

            internal IntCurriedForwarder(FSharpFunc<int, FSharpFunc<int, Unit>> inner)
            {
                this.Inner = inner;
            }

            public override FSharpFunc<int, Unit> Invoke(int value)
            {
                FSharpFunc<int, Unit> next = Inner.Invoke(value);
                return new IntUnitForwarder(next);
            }
        }

        /// <summary>
        /// Turns a loaded brick into a BrickInfo tagged with the level and id given at
        /// construction.
        /// </summary>
        [Serializable]
        internal sealed class BrickInfoFactory<T> : FSharpFunc<Brick<T>, BrickInfo>
        {
            public VolumeStore<T> Store;
            public int level;
            public V3i id;

            internal BrickInfoFactory(VolumeStore<T> store, int level, V3i id)
            {
                this.Store = store;
                this.level = level;
                this.id = id;
            }

            /// <summary>
            /// Builds a summary with a uniform border from Store.border on all three axes.
            /// </summary>
            public override BrickInfo Invoke(Brick<T> brick)
            {
                // Size, value range, mean, standard deviation and box are taken directly from the
                // brick.
                V3i size = brick.size;
                return new BrickInfo(level, id, new V3i(Store.border, Store.border, Store.border), size, brick.vmin, brick.vmax, brick.avg, brick.stddev, brick.box);
            }
        }

        /// <summary>
        /// Forwards a string-to-Unit call unchanged to Inner.
        /// </summary>
        [Serializable]
        internal sealed class StringUnitForwarder : FSharpFunc<string, Unit>
        {
            public FSharpFunc<string, Unit> Inner;

            internal StringUnitForwarder(FSharpFunc<string, Unit> inner)
            {
                this.Inner = inner;
            }

            public override Unit Invoke(string value)
            {
                return Inner.Invoke(value);
            }
        }

        /// <summary>
        /// Applies Inner to the first string and wraps the returned partial function in
        /// StringUnitForwarder.
        /// </summary>
        [Serializable]
        internal sealed class StringCurriedForwarder : FSharpFunc<string, FSharpFunc<string, Unit>>
        {
            public FSharpFunc<string, FSharpFunc<string, Unit>> Inner;

            internal StringCurriedForwarder(FSharpFunc<string, FSharpFunc<string, Unit>> inner)
            {
                this.Inner = inner;
            }

            public override FSharpFunc<string, Unit> Invoke(string value)
            {
                FSharpFunc<string, Unit> next = Inner.Invoke(value);
                return new StringUnitForwarder(next);
            }
        }

        [Serializable]
        internal sealed partial class IntUnitHolder : FSharpFunc<int, Unit>
        {
            /// <summary>
            /// Int-to-Unit function held by this wrapper, the same shape as the inner function of
            /// IntUnitClosure and IntUnitForwarder.
            /// </summary>
            public FSharpFunc<int, Unit> Inner;
        }
    }
}
