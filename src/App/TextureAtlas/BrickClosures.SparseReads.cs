/*
 * Supplies the F# function objects that sparse-volume reads pass around. These are chains of
 * wrappers that take a curried function's arguments one at a time, a mapper that turns a brick
 * index into a copy region, copiers between native tensors, and mappers from a loaded brick to its
 * BrickInfo. A curried wrapper runs its Inner on the first argument and wraps the function it gets
 * back in the next smaller wrapper, until a one-argument wrapper forwards the last argument and
 * returns Inner's Unit. The data-carrying closures hold the store, offsets and destination tensor
 * passed to their constructors, and their Invoke methods only read those fields.
 * BrickCopyRegionMapper tells each brick where to start reading, where to write and how much,
 * while the copiers move voxel data and the brick mappers build a BrickInfo from the level, id,
 * store border and the brick's own values.
 */
namespace App.TextureAtlas
{
    internal static partial class BrickClosures
    {
        internal sealed partial class StringUnitHolder :
            global::Microsoft.FSharp.Core.FSharpFunc<string, global::Microsoft.FSharp.Core.Unit>
        {
            /// <summary>
            /// Keeps the given function as Inner; Invoke forwards to it, so this wrapper adds no
            /// behavior of its own beyond being the step that CurriedStringConsumer hands back.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal StringUnitHolder(global::Microsoft.FSharp.Core.FSharpFunc<string, global::Microsoft.FSharp.Core.Unit> inner)
            {
                // Nothing is checked here: a null inner is stored as is and fails only when Invoke
                // dereferences it.
                this.Inner = inner;
            }

            /// <summary>
            /// Last step of the string chain: applies the second string to the function that the
            /// first string produced and returns whatever Unit that function gives back.
            /// </summary>
            public override global::Microsoft.FSharp.Core.Unit Invoke(string arg20)
            {
                return this.Inner.Invoke(arg20);
            }
        }

        /// <summary>
        /// A two-string function split into steps: the first string yields a StringUnitHolder, and
        /// the second string, passed to that holder, completes the call. Serializable lets the
        /// closure be serialized together with its captured Inner.
        /// </summary>
        [global::System.Serializable]
        internal sealed class CurriedStringConsumer :
            global::Microsoft.FSharp.Core.FSharpFunc<string, global::Microsoft.FSharp.Core.FSharpFunc<string, global::Microsoft.FSharp.Core.Unit>>
        {
            /// <summary>
            /// Hidden from debugger variable views, so inspecting a wrapper does not expand the
            /// nested chain of functions behind it.
            /// </summary>
            [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public global::Microsoft.FSharp.Core.FSharpFunc<string, global::Microsoft.FSharp.Core.FSharpFunc<string, global::Microsoft.FSharp.Core.Unit>> Inner;

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal CurriedStringConsumer(global::Microsoft.FSharp.Core.FSharpFunc<string, global::Microsoft.FSharp.Core.FSharpFunc<string, global::Microsoft.FSharp.Core.Unit>> inner)
            {
                this.Inner = inner;
            }

            /// <summary>
            /// Partial application: running Inner on the first string returns the rest of the
            /// function, which is wrapped rather than returned directly.
            /// </summary>
            public override global::Microsoft.FSharp.Core.FSharpFunc<string, global::Microsoft.FSharp.Core.Unit> Invoke(string arg10)
            {
                // Any work the wrapped function does on receiving only its first argument happens
                // here, before the second string is known.
                global::Microsoft.FSharp.Core.FSharpFunc<string, global::Microsoft.FSharp.Core.Unit> clo2 = this.Inner.Invoke(arg10);
                return new global::App.TextureAtlas.BrickClosures.StringUnitHolder(clo2);
            }
        }

        /// <summary>
        /// One-argument int step returned by CurriedIntConsumer; it hands the second int to Inner
        /// unchanged.
        /// </summary>
        [global::System.Serializable]
        internal sealed class IntConsumer :
            global::Microsoft.FSharp.Core.FSharpFunc<int, global::Microsoft.FSharp.Core.Unit>
        {
            [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public global::Microsoft.FSharp.Core.FSharpFunc<int, global::Microsoft.FSharp.Core.Unit> Inner;

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal IntConsumer(global::Microsoft.FSharp.Core.FSharpFunc<int, global::Microsoft.FSharp.Core.Unit> inner)
            {
                this.Inner = inner;
            }

            public override global::Microsoft.FSharp.Core.Unit Invoke(int arg20)
            {
                return this.Inner.Invoke(arg20);
            }
        }

        /// <summary>
        /// For a call f x y on ints, Invoke(x) returns an IntConsumer, and calling that with y runs
        /// the wrapped function's last step.
        /// </summary>
        [global::System.Serializable]
        internal sealed class CurriedIntConsumer :
            global::Microsoft.FSharp.Core.FSharpFunc<int, global::Microsoft.FSharp.Core.FSharpFunc<int, global::Microsoft.FSharp.Core.Unit>>
        {
            [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public global::Microsoft.FSharp.Core.FSharpFunc<int, global::Microsoft.FSharp.Core.FSharpFunc<int, global::Microsoft.FSharp.Core.Unit>> Inner;

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal CurriedIntConsumer(global::Microsoft.FSharp.Core.FSharpFunc<int, global::Microsoft.FSharp.Core.FSharpFunc<int, global::Microsoft.FSharp.Core.Unit>> inner)
            {
                this.Inner = inner;
            }

            public override global::Microsoft.FSharp.Core.FSharpFunc<int, global::Microsoft.FSharp.Core.Unit> Invoke(int arg10)
            {
                // The function left after x is applied; it still needs y and is not run yet.
                global::Microsoft.FSharp.Core.FSharpFunc<int, global::Microsoft.FSharp.Core.Unit> clo2 = this.Inner.Invoke(arg10);
                return new global::App.TextureAtlas.BrickClosures.IntConsumer(clo2);
            }
        }

        /// <summary>
        /// Innermost link of the three-V3i chain: after TripleCurriedV3iConsumer and
        /// CurriedV3iConsumer have each taken one vector, this one takes the third and finishes the
        /// call.
        /// </summary>
        [global::System.Serializable]
        internal sealed class V3iConsumer :
            global::Microsoft.FSharp.Core.FSharpFunc<global::Aardvark.Base.V3i, global::Microsoft.FSharp.Core.Unit>
        {
            [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public global::Microsoft.FSharp.Core.FSharpFunc<global::Aardvark.Base.V3i, global::Microsoft.FSharp.Core.Unit> Inner;

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal V3iConsumer(global::Microsoft.FSharp.Core.FSharpFunc<global::Aardvark.Base.V3i, global::Microsoft.FSharp.Core.Unit> inner)
            {
                this.Inner = inner;
            }

            public override global::Microsoft.FSharp.Core.Unit Invoke(global::Aardvark.Base.V3i arg30)
            {
                return this.Inner.Invoke(arg30);
            }
        }

        /// <summary>
        /// Middle link of the three-V3i chain: takes the second vector and wraps what remains in a
        /// V3iConsumer.
        /// </summary>
        [global::System.Serializable]
        internal sealed class CurriedV3iConsumer :
            global::Microsoft.FSharp.Core.FSharpFunc<global::Aardvark.Base.V3i, global::Microsoft.FSharp.Core.FSharpFunc<global::Aardvark.Base.V3i, global::Microsoft.FSharp.Core.Unit>>
        {
            [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public global::Microsoft.FSharp.Core.FSharpFunc<global::Aardvark.Base.V3i, global::Microsoft.FSharp.Core.FSharpFunc<global::Aardvark.Base.V3i, global::Microsoft.FSharp.Core.Unit>> Inner;

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal CurriedV3iConsumer(global::Microsoft.FSharp.Core.FSharpFunc<global::Aardvark.Base.V3i, global::Microsoft.FSharp.Core.FSharpFunc<global::Aardvark.Base.V3i, global::Microsoft.FSharp.Core.Unit>> inner)
            {
                this.Inner = inner;
            }

            public override global::Microsoft.FSharp.Core.FSharpFunc<global::Aardvark.Base.V3i, global::Microsoft.FSharp.Core.Unit> Invoke(global::Aardvark.Base.V3i arg20)
            {
                global::Microsoft.FSharp.Core.FSharpFunc<global::Aardvark.Base.V3i, global::Microsoft.FSharp.Core.Unit> clo3 = this.Inner.Invoke(arg20);
                return new global::App.TextureAtlas.BrickClosures.V3iConsumer(clo3);
            }
        }

        /// <summary>
        /// Outer link for a function of three V3i values. Tracing g a b c: Invoke(a) gives a
        /// CurriedV3iConsumer, its Invoke(b) gives a V3iConsumer, and that one's Invoke(c) returns
        /// Inner's Unit.
        /// </summary>
        [global::System.Serializable]
        internal sealed class TripleCurriedV3iConsumer :
            global::Microsoft.FSharp.Core.FSharpFunc<global::Aardvark.Base.V3i, global::Microsoft.FSharp.Core.FSharpFunc<global::Aardvark.Base.V3i, global::Microsoft.FSharp.Core.FSharpFunc<global::Aardvark.Base.V3i, global::Microsoft.FSharp.Core.Unit>>>
        {
            [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public global::Microsoft.FSharp.Core.FSharpFunc<global::Aardvark.Base.V3i, global::Microsoft.FSharp.Core.FSharpFunc<global::Aardvark.Base.V3i, global::Microsoft.FSharp.Core.FSharpFunc<global::Aardvark.Base.V3i, global::Microsoft.FSharp.Core.Unit>>> Inner;

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal TripleCurriedV3iConsumer(global::Microsoft.FSharp.Core.FSharpFunc<global::Aardvark.Base.V3i, global::Microsoft.FSharp.Core.FSharpFunc<global::Aardvark.Base.V3i, global::Microsoft.FSharp.Core.FSharpFunc<global::Aardvark.Base.V3i, global::Microsoft.FSharp.Core.Unit>>> inner)
            {
                this.Inner = inner;
            }

            public override global::Microsoft.FSharp.Core.FSharpFunc<global::Aardvark.Base.V3i, global::Microsoft.FSharp.Core.FSharpFunc<global::Aardvark.Base.V3i, global::Microsoft.FSharp.Core.Unit>> Invoke(global::Aardvark.Base.V3i arg10)
            {
                // Only the first vector is applied here; the two later vectors go to the wrappers
                // returned from this call.
                global::Microsoft.FSharp.Core.FSharpFunc<global::Aardvark.Base.V3i, global::Microsoft.FSharp.Core.FSharpFunc<global::Aardvark.Base.V3i, global::Microsoft.FSharp.Core.Unit>> clo2 = this.Inner.Invoke(arg10);
                return new global::App.TextureAtlas.BrickClosures.CurriedV3iConsumer(clo2);
            }
        }

        /// <summary>
        /// Innermost link of a second three-V3i chain built the same way as the V3iConsumer chain;
        /// it forwards the third vector to Inner.
        /// </summary>
        [global::System.Serializable]
        internal sealed class V3iDelegate :
            global::Microsoft.FSharp.Core.FSharpFunc<global::Aardvark.Base.V3i, global::Microsoft.FSharp.Core.Unit>
        {
            [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public global::Microsoft.FSharp.Core.FSharpFunc<global::Aardvark.Base.V3i, global::Microsoft.FSharp.Core.Unit> Inner;

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal V3iDelegate(global::Microsoft.FSharp.Core.FSharpFunc<global::Aardvark.Base.V3i, global::Microsoft.FSharp.Core.Unit> inner)
            {
                this.Inner = inner;
            }

            public override global::Microsoft.FSharp.Core.Unit Invoke(global::Aardvark.Base.V3i arg30)
            {
                return this.Inner.Invoke(arg30);
            }
        }

        /// <summary>
        /// Middle link: applies the second vector and wraps the remaining one-argument function in
        /// a V3iDelegate.
        /// </summary>
        [global::System.Serializable]
        internal sealed class CurriedV3iDelegate :
            global::Microsoft.FSharp.Core.FSharpFunc<global::Aardvark.Base.V3i, global::Microsoft.FSharp.Core.FSharpFunc<global::Aardvark.Base.V3i, global::Microsoft.FSharp.Core.Unit>>
        {
            [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public global::Microsoft.FSharp.Core.FSharpFunc<global::Aardvark.Base.V3i, global::Microsoft.FSharp.Core.FSharpFunc<global::Aardvark.Base.V3i, global::Microsoft.FSharp.Core.Unit>> Inner;

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal CurriedV3iDelegate(global::Microsoft.FSharp.Core.FSharpFunc<global::Aardvark.Base.V3i, global::Microsoft.FSharp.Core.FSharpFunc<global::Aardvark.Base.V3i, global::Microsoft.FSharp.Core.Unit>> inner)
            {
                this.Inner = inner;
            }

            public override global::Microsoft.FSharp.Core.FSharpFunc<global::Aardvark.Base.V3i, global::Microsoft.FSharp.Core.Unit> Invoke(global::Aardvark.Base.V3i arg20)
            {
                global::Microsoft.FSharp.Core.FSharpFunc<global::Aardvark.Base.V3i, global::Microsoft.FSharp.Core.Unit> clo3 = this.Inner.Invoke(arg20);
                return new global::App.TextureAtlas.BrickClosures.V3iDelegate(clo3);
            }
        }

        /// <summary>
        /// Outer link of the delegate chain: Invoke(a) returns a CurriedV3iDelegate, so a, b and c
        /// reach the wrapped function through three separate calls.
        /// </summary>
        [global::System.Serializable]
        internal sealed class TripleCurriedV3iDelegate :
            global::Microsoft.FSharp.Core.FSharpFunc<global::Aardvark.Base.V3i, global::Microsoft.FSharp.Core.FSharpFunc<global::Aardvark.Base.V3i, global::Microsoft.FSharp.Core.FSharpFunc<global::Aardvark.Base.V3i, global::Microsoft.FSharp.Core.Unit>>>
        {
            [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public global::Microsoft.FSharp.Core.FSharpFunc<global::Aardvark.Base.V3i, global::Microsoft.FSharp.Core.FSharpFunc<global::Aardvark.Base.V3i, global::Microsoft.FSharp.Core.FSharpFunc<global::Aardvark.Base.V3i, global::Microsoft.FSharp.Core.Unit>>> Inner;

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal TripleCurriedV3iDelegate(global::Microsoft.FSharp.Core.FSharpFunc<global::Aardvark.Base.V3i, global::Microsoft.FSharp.Core.FSharpFunc<global::Aardvark.Base.V3i, global::Microsoft.FSharp.Core.FSharpFunc<global::Aardvark.Base.V3i, global::Microsoft.FSharp.Core.Unit>>> inner)
            {
                this.Inner = inner;
            }

            public override global::Microsoft.FSharp.Core.FSharpFunc<global::Aardvark.Base.V3i, global::Microsoft.FSharp.Core.FSharpFunc<global::Aardvark.Base.V3i, global::Microsoft.FSharp.Core.Unit>> Invoke(global::Aardvark.Base.V3i arg10)
            {
                global::Microsoft.FSharp.Core.FSharpFunc<global::Aardvark.Base.V3i, global::Microsoft.FSharp.Core.FSharpFunc<global::Aardvark.Base.V3i, global::Microsoft.FSharp.Core.Unit>> clo2 = this.Inner.Invoke(arg10);
                return new global::App.TextureAtlas.BrickClosures.CurriedV3iDelegate(clo2);
            }
        }

        /// <summary>
        /// Maps a brick index to that brick's share of a box read. It returns, in this order, the
        /// absolute brick index, the start inside the stored brick, the start in the destination,
        /// and the extent to copy, all in voxels.
        /// </summary>
        [global::System.Serializable]
        internal sealed class BrickCopyRegionMapper<T> :
            global::Microsoft.FSharp.Core.FSharpFunc<global::Aardvark.Base.V3i, global::System.Tuple<global::Aardvark.Base.V3i, global::Aardvark.Base.V3i, global::Aardvark.Base.V3i, global::Aardvark.Base.V3i>>
        {
            /// <summary>
            /// Read only for realBrickSize and border, which set the brick grid and the offset past
            /// each stored brick's border.
            /// </summary>
            public global::Aardvark.Volumes.SparseVolumeStore<T> Store;

            /// <summary>
            /// Absolute first voxel of the requested box; a brick that starts after it is read from
            /// its own first voxel.
            /// </summary>
            public global::Aardvark.Base.V3i srcOffset;

            /// <summary>
            /// Destination position that receives the voxel at srcOffset; every other voxel lands
            /// at the same distance from it as from srcOffset.
            /// </summary>
            public global::Aardvark.Base.V3i dstOffset;

            /// <summary>
            /// Added to each incoming index, so that index counts bricks from BrickOrigin rather
            /// than from the grid's zero.
            /// </summary>
            public global::Aardvark.Base.V3i BrickOrigin;

            /// <summary>
            /// End of the requested box in absolute voxel coordinates, used to cap how much each
            /// brick contributes.
            /// </summary>
            public global::Aardvark.Base.V3i srcEnd;

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal BrickCopyRegionMapper(global::Aardvark.Volumes.SparseVolumeStore<T> store, global::Aardvark.Base.V3i srcOffset, global::Aardvark.Base.V3i dstOffset, global::Aardvark.Base.V3i brickOrigin, global::Aardvark.Base.V3i srcEnd)
            {
                this.Store = store;
                this.srcOffset = srcOffset;
                this.dstOffset = dstOffset;
                this.BrickOrigin = brickOrigin;
                this.srcEnd = srcEnd;
            }

            public override global::System.Tuple<global::Aardvark.Base.V3i, global::Aardvark.Base.V3i, global::Aardvark.Base.V3i, global::Aardvark.Base.V3i> Invoke(global::Aardvark.Base.V3i brickIndex)
            {
                // brickIndex is relative, so adding BrickOrigin gives the brick's absolute index. That
                // absolute index is also the first item returned.
                global::Aardvark.Base.V3i @base = this.BrickOrigin + brickIndex;
                // Distance from this brick's first voxel to srcOffset. With a brick size of 32,
                // srcOffset 40 and srcEnd 100 on one axis and BrickOrigin 0, brick 1 (voxels 32 to
                // 63) gives 8, brick 2 gives -24 and brick 3 gives -56.
                global::Aardvark.Base.V3i v3i = this.srcOffset - @base * this.Store.realBrickSize;
                // A negative value means the box began in an earlier brick, so reading starts at
                // this brick's first voxel. The example becomes 8, 0 and 0, and each axis is
                // clamped on its own.
                global::Aardvark.Base.V3i v3i2 = new global::Aardvark.Base.V3i(((0 < v3i.X) ? v3i.X : 0), ((0 < v3i.Y) ? v3i.Y : 0), ((0 < v3i.Z) ? v3i.Z : 0));
                // Absolute first voxel read from this brick: 40, 64 and 96 in the example.
                global::Aardvark.Base.V3i v3i3 = v3i2 + @base * this.Store.realBrickSize;
                // Voxels left before srcEnd: 60, 36 and 4. Only bricks that overlap the box give a
                // positive count; a brick starting at or past srcEnd gives zero or less on that
                // axis.
                global::Aardvark.Base.V3i v3i4 = this.srcEnd - v3i3;
                // Brick 1 in the example is capped at 32 minus 8, which is 24 voxels, because the
                // remaining count of 60 is larger.
                global::Aardvark.Base.V3i realBrickSize = this.Store.realBrickSize;
                // The copy size is the remaining count, capped at the rest of the brick. In the example
                // that is 32 for brick 2 and 4 for brick 3. Since the count is srcEnd minus the
                // start, srcEnd is exclusive.
                global::Aardvark.Base.V3i v3i5 = new global::Aardvark.Base.V3i(((v3i4.X < realBrickSize.X - v3i2.X) ? v3i4.X : realBrickSize.X - v3i2.X), ((v3i4.Y < realBrickSize.Y - v3i2.Y) ? v3i4.Y : realBrickSize.Y - v3i2.Y), ((v3i4.Z < realBrickSize.Z - v3i2.Z) ? v3i4.Z : realBrickSize.Z - v3i2.Z));
                // The local now holds the destination start, which keeps the source spacing. With
                // dstOffset 0, the three bricks write at 0, 24 and 56, so pieces of 24, 32 and 4
                // fill the 60 voxels without gaps or overlap.
                v3i4 = this.dstOffset + (v3i3 - this.srcOffset);
                // Source start inside the stored brick, shifted past the border by the store's
                // border on every axis: brick 1 reads from border plus 8, and bricks 2 and 3 read
                // from border plus 0.
                global::Aardvark.Base.V3i arg30 = this.Store.border + v3i2;
                // The absolute index comes first and identifies the brick that the other three
                // items describe.
                return new global::System.Tuple<global::Aardvark.Base.V3i, global::Aardvark.Base.V3i, global::Aardvark.Base.V3i, global::Aardvark.Base.V3i>(@base, arg30, v3i4, v3i5);
            }
        }

        /// <summary>
        /// Copies a box of voxels, with all of its channels, from a source native tensor into the
        /// captured destination at a different position.
        /// </summary>
        [global::System.Serializable]
        internal sealed class SubTensorCopier<T> :
            global::Microsoft.FSharp.Core.FSharpFunc<global::Aardvark.Base.NativeTensor4<T>, global::Microsoft.FSharp.Core.Unit>
        {
            /// <summary>
            /// Read only for storeChannels, which sets the extent of the channel axis in the copy.
            /// </summary>
            public global::Aardvark.Volumes.SparseVolumeStore<T> Store;

            /// <summary>
            /// Destination tensor shared by every call, so repeated calls write into the same
            /// memory.
            /// </summary>
            public global::Aardvark.Base.NativeTensor4<T> pDst;

            /// <summary>
            /// Start of the region in the source tensor's first three axes.
            /// </summary>
            public global::Aardvark.Base.V3i srcOff;

            /// <summary>
            /// Start of the region in the destination tensor's first three axes.
            /// </summary>
            public global::Aardvark.Base.V3i dstOff;

            /// <summary>
            /// Extent on the three spatial axes, applied to both the source and the destination
            /// region.
            /// </summary>
            public global::Aardvark.Base.V3i size;

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal SubTensorCopier(global::Aardvark.Volumes.SparseVolumeStore<T> store, global::Aardvark.Base.NativeTensor4<T> pDst, global::Aardvark.Base.V3i srcOff, global::Aardvark.Base.V3i dstOff, global::Aardvark.Base.V3i size)
            {
                this.Store = store;
                this.pDst = pDst;
                this.srcOff = srcOff;
                this.dstOff = dstOff;
                this.size = size;
            }

            public override global::Microsoft.FSharp.Core.Unit Invoke(global::Aardvark.Base.NativeTensor4<T> pSrc)
            {
                // The fourth coordinate is the channel axis. Starting it at 0 and giving it
                // storeChannels as its extent takes every channel.
                global::Aardvark.Base.V4i v4i = new global::Aardvark.Base.V4i(this.srcOff, 0);
                // The same extent is used for both sub-tensors, so copyFast receives regions of
                // equal shape.
                global::Aardvark.Base.V4i v4i2 = new global::Aardvark.Base.V4i(this.size, this.Store.storeChannels);
                global::Aardvark.Volumes.VolumeStoreUtils.NativeTensor4.copyFast<T>(pSrc.SubTensor4(v4i, v4i2), this.pDst.SubTensor4(new global::Aardvark.Base.V4i(this.dstOff, 0), v4i2));
                // F# represents the unit value as null, so this is the normal return and does not
                // signal failure.
                return null;
            }
        }

        /// <summary>
        /// Final step of the int chain built by CurriedIntHandler; it forwards the second int to
        /// Inner.
        /// </summary>
        [global::System.Serializable]
        internal sealed class IntHandler :
            global::Microsoft.FSharp.Core.FSharpFunc<int, global::Microsoft.FSharp.Core.Unit>
        {
            [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public global::Microsoft.FSharp.Core.FSharpFunc<int, global::Microsoft.FSharp.Core.Unit> Inner;

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal IntHandler(global::Microsoft.FSharp.Core.FSharpFunc<int, global::Microsoft.FSharp.Core.Unit> inner)
            {
                this.Inner = inner;
            }

            public override global::Microsoft.FSharp.Core.Unit Invoke(int arg20)
            {
                return this.Inner.Invoke(arg20);
            }
        }

        /// <summary>
        /// Two-int function taken one int per call; the first call returns an IntHandler that waits
        /// for the second int.
        /// </summary>
        [global::System.Serializable]
        internal sealed class CurriedIntHandler :
            global::Microsoft.FSharp.Core.FSharpFunc<int, global::Microsoft.FSharp.Core.FSharpFunc<int, global::Microsoft.FSharp.Core.Unit>>
        {
            [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public global::Microsoft.FSharp.Core.FSharpFunc<int, global::Microsoft.FSharp.Core.FSharpFunc<int, global::Microsoft.FSharp.Core.Unit>> Inner;

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal CurriedIntHandler(global::Microsoft.FSharp.Core.FSharpFunc<int, global::Microsoft.FSharp.Core.FSharpFunc<int, global::Microsoft.FSharp.Core.Unit>> inner)
            {
                this.Inner = inner;
            }

            public override global::Microsoft.FSharp.Core.FSharpFunc<int, global::Microsoft.FSharp.Core.Unit> Invoke(int arg10)
            {
                global::Microsoft.FSharp.Core.FSharpFunc<int, global::Microsoft.FSharp.Core.Unit> clo2 = this.Inner.Invoke(arg10);
                return new global::App.TextureAtlas.BrickClosures.IntHandler(clo2);
            }
        }

        /// <summary>
        /// Describes a loaded brick without touching its voxel data. The level and id come from
        /// construction, and everything else comes from the brick and the store.
        /// </summary>
        [global::System.Serializable]
        internal sealed class BrickInfoMapper<T> :
            global::Microsoft.FSharp.Core.FSharpFunc<global::Aardvark.Volumes.Brick<T>, global::Aardvark.Volumes.BrickInfo>
        {
            public global::Aardvark.Volumes.SparseVolumeStore<T> Store;

            /// <summary>
            /// Copied into every BrickInfo unchanged; the brick passed to Invoke is not compared
            /// against it.
            /// </summary>
            public int level;

            /// <summary>
            /// Reported as the brick's id, whatever brick is passed in.
            /// </summary>
            public global::Aardvark.Base.V3i BrickId;

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal BrickInfoMapper(global::Aardvark.Volumes.SparseVolumeStore<T> store, int level, global::Aardvark.Base.V3i brickId)
            {
                this.Store = store;
                this.level = level;
                this.BrickId = brickId;
            }

            public override global::Aardvark.Volumes.BrickInfo Invoke(global::Aardvark.Volumes.Brick<T> brick)
            {
                global::Aardvark.Base.V3i size = brick.size;
                // The store's single border value fills all three axes, so every BrickInfo from
                // one store reports the same border. The size, vmin, vmax, avg, stddev and box
                // values pass through from the brick as they are.
                return new global::Aardvark.Volumes.BrickInfo(this.level, this.BrickId, new global::Aardvark.Base.V3i(this.Store.border, this.Store.border, this.Store.border), size, brick.vmin, brick.vmax, brick.avg, brick.stddev, brick.box);
            }
        }

        /// <summary>
        /// Final string step returned by CurriedStringHandler; it forwards the second string to
        /// Inner.
        /// </summary>
        [global::System.Serializable]
        internal sealed class StringHandler :
            global::Microsoft.FSharp.Core.FSharpFunc<string, global::Microsoft.FSharp.Core.Unit>
        {
            [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public global::Microsoft.FSharp.Core.FSharpFunc<string, global::Microsoft.FSharp.Core.Unit> Inner;

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal StringHandler(global::Microsoft.FSharp.Core.FSharpFunc<string, global::Microsoft.FSharp.Core.Unit> inner)
            {
                this.Inner = inner;
            }

            public override global::Microsoft.FSharp.Core.Unit Invoke(string arg20)
            {
                return this.Inner.Invoke(arg20);
            }
        }

        /// <summary>
        /// Same split as CurriedStringConsumer: the first string is applied at once, and the
        /// returned StringHandler waits for the second.
        /// </summary>
        [global::System.Serializable]
        internal sealed class CurriedStringHandler :
            global::Microsoft.FSharp.Core.FSharpFunc<string, global::Microsoft.FSharp.Core.FSharpFunc<string, global::Microsoft.FSharp.Core.Unit>>
        {
            [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public global::Microsoft.FSharp.Core.FSharpFunc<string, global::Microsoft.FSharp.Core.FSharpFunc<string, global::Microsoft.FSharp.Core.Unit>> Inner;

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal CurriedStringHandler(global::Microsoft.FSharp.Core.FSharpFunc<string, global::Microsoft.FSharp.Core.FSharpFunc<string, global::Microsoft.FSharp.Core.Unit>> inner)
            {
                this.Inner = inner;
            }

            public override global::Microsoft.FSharp.Core.FSharpFunc<string, global::Microsoft.FSharp.Core.Unit> Invoke(string arg10)
            {
                global::Microsoft.FSharp.Core.FSharpFunc<string, global::Microsoft.FSharp.Core.Unit> clo2 = this.Inner.Invoke(arg10);
                return new global::App.TextureAtlas.BrickClosures.StringHandler(clo2);
            }
        }

        /// <summary>
        /// Final int step returned by CurriedIntAction.
        /// </summary>
        [global::System.Serializable]
        internal sealed class IntAction :
            global::Microsoft.FSharp.Core.FSharpFunc<int, global::Microsoft.FSharp.Core.Unit>
        {
            [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public global::Microsoft.FSharp.Core.FSharpFunc<int, global::Microsoft.FSharp.Core.Unit> Inner;

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal IntAction(global::Microsoft.FSharp.Core.FSharpFunc<int, global::Microsoft.FSharp.Core.Unit> inner)
            {
                this.Inner = inner;
            }

            public override global::Microsoft.FSharp.Core.Unit Invoke(int arg20)
            {
                return this.Inner.Invoke(arg20);
            }
        }

        /// <summary>
        /// Takes the first int, runs Inner on it, and wraps the resulting one-int function in an
        /// IntAction.
        /// </summary>
        [global::System.Serializable]
        internal sealed class CurriedIntAction :
            global::Microsoft.FSharp.Core.FSharpFunc<int, global::Microsoft.FSharp.Core.FSharpFunc<int, global::Microsoft.FSharp.Core.Unit>>
        {
            [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public global::Microsoft.FSharp.Core.FSharpFunc<int, global::Microsoft.FSharp.Core.FSharpFunc<int, global::Microsoft.FSharp.Core.Unit>> Inner;

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal CurriedIntAction(global::Microsoft.FSharp.Core.FSharpFunc<int, global::Microsoft.FSharp.Core.FSharpFunc<int, global::Microsoft.FSharp.Core.Unit>> inner)
            {
                this.Inner = inner;
            }

            public override global::Microsoft.FSharp.Core.FSharpFunc<int, global::Microsoft.FSharp.Core.Unit> Invoke(int arg10)
            {
                global::Microsoft.FSharp.Core.FSharpFunc<int, global::Microsoft.FSharp.Core.Unit> clo2 = this.Inner.Invoke(arg10);
                return new global::App.TextureAtlas.BrickClosures.IntAction(clo2);
            }
        }

        /// <summary>
        /// Last link of the V3i, int, V3i chain: it takes the second vector and completes the call.
        /// </summary>
        [global::System.Serializable]
        internal sealed class V3iAction :
            global::Microsoft.FSharp.Core.FSharpFunc<global::Aardvark.Base.V3i, global::Microsoft.FSharp.Core.Unit>
        {
            [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public global::Microsoft.FSharp.Core.FSharpFunc<global::Aardvark.Base.V3i, global::Microsoft.FSharp.Core.Unit> Inner;

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal V3iAction(global::Microsoft.FSharp.Core.FSharpFunc<global::Aardvark.Base.V3i, global::Microsoft.FSharp.Core.Unit> inner)
            {
                this.Inner = inner;
            }

            public override global::Microsoft.FSharp.Core.Unit Invoke(global::Aardvark.Base.V3i arg30)
            {
                return this.Inner.Invoke(arg30);
            }
        }

        /// <summary>
        /// Middle link of the mixed chain: it takes the int and wraps the rest in a V3iAction.
        /// </summary>
        [global::System.Serializable]
        internal sealed class IntV3iAction :
            global::Microsoft.FSharp.Core.FSharpFunc<int, global::Microsoft.FSharp.Core.FSharpFunc<global::Aardvark.Base.V3i, global::Microsoft.FSharp.Core.Unit>>
        {
            [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public global::Microsoft.FSharp.Core.FSharpFunc<int, global::Microsoft.FSharp.Core.FSharpFunc<global::Aardvark.Base.V3i, global::Microsoft.FSharp.Core.Unit>> Inner;

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal IntV3iAction(global::Microsoft.FSharp.Core.FSharpFunc<int, global::Microsoft.FSharp.Core.FSharpFunc<global::Aardvark.Base.V3i, global::Microsoft.FSharp.Core.Unit>> inner)
            {
                this.Inner = inner;
            }

            public override global::Microsoft.FSharp.Core.FSharpFunc<global::Aardvark.Base.V3i, global::Microsoft.FSharp.Core.Unit> Invoke(int arg20)
            {
                global::Microsoft.FSharp.Core.FSharpFunc<global::Aardvark.Base.V3i, global::Microsoft.FSharp.Core.Unit> clo3 = this.Inner.Invoke(arg20);
                return new global::App.TextureAtlas.BrickClosures.V3iAction(clo3);
            }
        }

        /// <summary>
        /// Outer link for a function of a V3i, then an int, then a V3i. Invoke takes the first
        /// vector and returns an IntV3iAction, so the argument types must arrive in exactly that
        /// order.
        /// </summary>
        [global::System.Serializable]
        internal sealed class V3iIntV3iAction :
            global::Microsoft.FSharp.Core.FSharpFunc<global::Aardvark.Base.V3i, global::Microsoft.FSharp.Core.FSharpFunc<int, global::Microsoft.FSharp.Core.FSharpFunc<global::Aardvark.Base.V3i, global::Microsoft.FSharp.Core.Unit>>>
        {
            [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public global::Microsoft.FSharp.Core.FSharpFunc<global::Aardvark.Base.V3i, global::Microsoft.FSharp.Core.FSharpFunc<int, global::Microsoft.FSharp.Core.FSharpFunc<global::Aardvark.Base.V3i, global::Microsoft.FSharp.Core.Unit>>> Inner;

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal V3iIntV3iAction(global::Microsoft.FSharp.Core.FSharpFunc<global::Aardvark.Base.V3i, global::Microsoft.FSharp.Core.FSharpFunc<int, global::Microsoft.FSharp.Core.FSharpFunc<global::Aardvark.Base.V3i, global::Microsoft.FSharp.Core.Unit>>> inner)
            {
                this.Inner = inner;
            }

            public override global::Microsoft.FSharp.Core.FSharpFunc<int, global::Microsoft.FSharp.Core.FSharpFunc<global::Aardvark.Base.V3i, global::Microsoft.FSharp.Core.Unit>> Invoke(global::Aardvark.Base.V3i arg10)
            {
                global::Microsoft.FSharp.Core.FSharpFunc<int, global::Microsoft.FSharp.Core.FSharpFunc<global::Aardvark.Base.V3i, global::Microsoft.FSharp.Core.Unit>> clo2 = this.Inner.Invoke(arg10);
                return new global::App.TextureAtlas.BrickClosures.IntV3iAction(clo2);
            }
        }

        /// <summary>
        /// Copies a whole source tensor into pDst. Unlike SubTensorCopier, it passes both tensors
        /// in full, with no offsets or extents chosen here.
        /// </summary>
        [global::System.Serializable]
        internal sealed class TensorCopier<T> :
            global::Microsoft.FSharp.Core.FSharpFunc<global::Aardvark.Base.NativeTensor4<T>, global::Microsoft.FSharp.Core.Unit>
        {
            public global::Aardvark.Base.NativeTensor4<T> pDst;

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal TensorCopier(global::Aardvark.Base.NativeTensor4<T> pDst)
            {
                this.pDst = pDst;
            }

            /// <summary>
            /// Called with a native view of the source; the copy completes before this returns, so
            /// the view is not kept after the call.
            /// </summary>
            public override global::Microsoft.FSharp.Core.Unit Invoke(global::Aardvark.Base.NativeTensor4<T> pSrc)
            {
                global::Aardvark.Volumes.VolumeStoreUtils.NativeTensor4.copyFast<T>(pSrc, this.pDst);
                return null;
            }
        }

        /// <summary>
        /// Works like BrickInfoMapper, but first copies the brick's whole data into pDst; the
        /// BrickInfo it returns is built the same way.
        /// </summary>
        [global::System.Serializable]
        internal sealed class BrickTensorMapper<T> :
            global::Microsoft.FSharp.Core.FSharpFunc<global::Aardvark.Volumes.Brick<T>, global::Aardvark.Volumes.BrickInfo>
        {
            public global::Aardvark.Volumes.SparseVolumeStore<T> Store;

            public int level;

            public global::Aardvark.Base.V3i BrickId;

            /// <summary>
            /// One destination for every brick this mapper is applied to, so each call overwrites
            /// what the previous brick wrote there.
            /// </summary>
            public global::Aardvark.Base.NativeTensor4<T> pDst;

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal BrickTensorMapper(global::Aardvark.Volumes.SparseVolumeStore<T> store, int level, global::Aardvark.Base.V3i brickId, global::Aardvark.Base.NativeTensor4<T> pDst)
            {
                this.Store = store;
                this.level = level;
                this.BrickId = brickId;
                this.pDst = pDst;
            }

            public override global::Aardvark.Volumes.BrickInfo Invoke(global::Aardvark.Volumes.Brick<T> brick)
            {
                // The brick's managed data tensor, which is the source of the copy.
                global::Aardvark.Base.Tensor4<T> t = brick.Data;
                global::Microsoft.FSharp.Core.FSharpFunc<global::Aardvark.Base.NativeTensor4<T>, global::Microsoft.FSharp.Core.Unit> clo = new global::App.TextureAtlas.BrickClosures.TensorCopier<T>(this.pDst);
                // Using hands the TensorCopier a native view of the managed tensor for the length
                // of the call, so the data is already in pDst before the BrickInfo is built below.
                global::Aardvark.Base.NativeTensor4<T>.Using<global::Microsoft.FSharp.Core.Unit>(t, clo);
                global::Aardvark.Base.V3i size = brick.size;
                // Built exactly as in BrickInfoMapper: the border is the store's value on all
                // three axes, and the remaining values come from the brick.
                return new global::Aardvark.Volumes.BrickInfo(this.level, this.BrickId, new global::Aardvark.Base.V3i(this.Store.border, this.Store.border, this.Store.border), size, brick.vmin, brick.vmax, brick.avg, brick.stddev, brick.box);
            }
        }
    }
}
