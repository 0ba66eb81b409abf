/*
 * Maps volume sample values of type byte, ushort, uint or float onto histogram bin indices and
 * back, and also holds two small adapters that build IL code-generation steps from F# closures.
 * Histo<T> picks one set of singleton F# function objects per element type, once, in its static
 * constructor. One function turns a value into a bin index, one turns an index into that bin's
 * value range, one normalizes a value to a double, and one offsets a value by an integer. Callers
 * reach them through Histo<T>'s static members. The per-type classes cast through object, so each
 * works only with the T it is paired with.
 */
using System;
using Microsoft.FSharp.Core;
using static Aardvark.Base.IL.Frontend;
using CodeGenStep = Microsoft.FSharp.Core.FSharpFunc<Aardvark.Base.IL.Frontend.CodeGenState, System.Tuple<Aardvark.Base.IL.Frontend.CodeGenState, Microsoft.FSharp.Core.Unit>>;

namespace Aardvark.Volumes {

    public static partial class VolumeStoreUtils
    {
        internal sealed partial class ArgLoadThunk
        {
            public override CodeGenStep Invoke(Unit unitVar)
            {
                // The label step is built from the two label fields and handed to CodeGenSequence
                // as a closure, together with a ready step that loads argument 0.
                FSharpFunc<Unit, CodeGenStep> labelCode = new LabelCodeThunk(firstLabel, secondLabel);
                CodeGenStep loadArg = Aardvark.Base.IL.Frontend.IL.ldarg(0);
                return new CodeGenSequence(labelCode, loadArg);
            }
        }

        /// <summary>
        /// Adapts a closure that yields a code-generation step when given unit into a step itself,
        /// so it can be used wherever a CodeGenStep is expected.
        /// </summary>
        internal sealed class CodeGenStepWrapper : CodeGenStep
        {
            public FSharpFunc<Unit, CodeGenStep> step;

            internal CodeGenStepWrapper(FSharpFunc<Unit, CodeGenStep> step)
            {
                this.step = step;
            }

            public override Tuple<CodeGenState, Unit> Invoke(CodeGenState s)
            {
                // InvokeFast applies step to null, which is how F# represents unit. It then
                // applies the resulting step to state s in the same call and returns the new state
                // paired with unit.
                return FSharpFunc<Unit, CodeGenState>.InvokeFast<Tuple<CodeGenState, Unit>>(step, null, s);
            }
        }

        #region Histo

        /// <summary>
        /// Static fields of a generic class are separate for each closed type, so Histo&lt;byte&gt;
        /// and Histo&lt;float&gt; each keep their own tables.
        /// </summary>
        public class Histo<T>
        {
            internal static bool isIntegral;
            internal static int histogramCount;
            internal static FSharpFunc<int, Tuple<T, T>> backward;
            internal static FSharpFunc<T, int> remap;
            internal static FSharpFunc<T, double> toFloat;
            internal static T min;
            internal static T max;
            internal static FSharpFunc<T, FSharpFunc<int, T>> pad;

            /// <summary>
            /// Runs once per T before first use. Any T other than the four listed throws here, and
            /// the runtime then reports a TypeInitializationException on this and every later
            /// access to that Histo&lt;T&gt;.
            /// </summary>
            static Histo()
            {
                if (typeof(T) == typeof(byte))
                {
                    isIntegral = true;
                    histogramCount = 0x100;
                    backward = ByteBinBounds<T>.Instance;
                    remap = ByteToIndex<T>.Instance;
                    toFloat = ByteToFloat<T>.Instance;
                    min = (T)(object)(byte)0;
                    max = (T)(object)(byte)255;
                    pad = BytePad<T>.Instance;
                }
                else if (typeof(T) == typeof(ushort))
                {
                    isIntegral = true;
                    histogramCount = 0x10000;
                    backward = UShortBinBounds<T>.Instance;
                    remap = UShortToIndex<T>.Instance;
                    toFloat = UShortToFloat<T>.Instance;
                    min = (T)(object)(ushort)0;
                    max = (T)(object)(ushort)65535;
                    pad = UShortPad<T>.Instance;
                }
                else if (typeof(T) == typeof(uint))
                {
                    // uint also uses 65536 bins, so each bin covers 65536 consecutive values
                    // instead of one.
                    isIntegral = true;
                    histogramCount = 0x10000;
                    backward = UIntBinBounds<T>.Instance;
                    remap = UIntToIndex<T>.Instance;
                    toFloat = UIntToFloat<T>.Instance;
                    min = (T)(object)0u;
                    max = (T)(object)uint.MaxValue;
                    pad = UIntPad<T>.Instance;
                }
                else if (typeof(T) == typeof(float))
                {
                    // Float samples are binned over 0 to 1 in 65536 equal bins, and padding leaves
                    // float values unchanged.
                    isIntegral = false;
                    histogramCount = 0x10000;
                    backward = FloatBinBounds<T>.Instance;
                    remap = FloatToIndex<T>.Instance;
                    toFloat = FloatToFloat<T>.Instance;
                    min = (T)(object)0.0f;
                    max = (T)(object)1.0f;
                    pad = IdentityPad<T>.Instance;
                }
                else
                {
                    throw new Exception(string.Format("[Histo] unsupported type {0}", typeof(T).Name));
                }
            }

            /// <summary>
            /// ToIndex and FromIndex use the same bin width for a given T, so FromIndex(ToIndex(x))
            /// is the range that contains x.
            /// </summary>
            public static T MinValue => min;
            public static T MaxValue => max;
            public static bool IsIntegral => isIntegral;
            public static int BinCount => histogramCount;
            public static int ToIndex(T value) => remap.Invoke(value);
            public static Tuple<T, T> FromIndex(int i) => backward.Invoke(i);
            public static FSharpFunc<T, double> ToFloat => toFloat;
            public static FSharpFunc<T, FSharpFunc<int, T>> Pad => pad;
        }

        /// <summary>
        /// Byte and ushort bins hold a single value each, so both bounds equal the index cast back
        /// to the element type.
        /// </summary>
        internal sealed class ByteBinBounds<T> : FSharpFunc<int, Tuple<T, T>>
        {
            internal static readonly ByteBinBounds<T> Instance = new ByteBinBounds<T>();

            public override Tuple<T, T> Invoke(int v)
            {
                // The box-and-unbox cast succeeds only because the static constructor installs
                // this class solely when T is byte.
                return (Tuple<T, T>)(object)new Tuple<byte, byte>((byte)v, (byte)v);
            }
        }

        internal sealed class UShortBinBounds<T> : FSharpFunc<int, Tuple<T, T>>
        {
            internal static readonly UShortBinBounds<T> Instance = new UShortBinBounds<T>();

            public override Tuple<T, T> Invoke(int v)
            {
                return (Tuple<T, T>)(object)new Tuple<ushort, ushort>((ushort)v, (ushort)v);
            }
        }

        internal sealed class UIntBinBounds<T> : FSharpFunc<int, Tuple<T, T>>
        {
            internal static readonly UIntBinBounds<T> Instance = new UIntBinBounds<T>();

            public override Tuple<T, T> Invoke(int v)
            {
                // Example: index 3 gives lower 196608 and upper 262143. Index 65535 gives
                // 4294901760 to 4294967295, so the top bin ends exactly at uint.MaxValue.
                uint lower = (uint)v * 0x10000u;
                uint upper = lower + 0xFFFFu;
                return (Tuple<T, T>)(object)new Tuple<uint, uint>(lower, upper);
            }
        }

        internal sealed class FloatBinBounds<T> : FSharpFunc<int, Tuple<T, T>>
        {
            internal static readonly FloatBinBounds<T> Instance = new FloatBinBounds<T>();

            public override Tuple<T, T> Invoke(int v)
            {
                // Bin i spans i/65536 up to (i+1)/65536, so bin 0 starts at 0 and bin 65535 ends
                // at 1.
                float lower = (float)(v / 65536.0);
                float upper = (float)((v + 1.0) / 65536.0);
                return (Tuple<T, T>)(object)new Tuple<float, float>(lower, upper);
            }
        }

        internal sealed class ByteToIndex<T> : FSharpFunc<T, int>
        {
            internal static readonly ByteToIndex<T> Instance = new ByteToIndex<T>();

            public override int Invoke(T v)
            {
                return (byte)(object)v;
            }
        }

        internal sealed class UShortToIndex<T> : FSharpFunc<T, int>
        {
            internal static readonly UShortToIndex<T> Instance = new UShortToIndex<T>();

            public override int Invoke(T v)
            {
                return (ushort)(object)v;
            }
        }

        internal sealed class UIntToIndex<T> : FSharpFunc<T, int>
        {
            internal static readonly UIntToIndex<T> Instance = new UIntToIndex<T>();

            public override int Invoke(T v)
            {
                uint value = (uint)(object)v;
                // Integer division by 65536 keeps the high 16 bits. For example, 200000 falls into
                // bin 3, whose UIntBinBounds range is 196608 to 262143.
                return (int)(value / 0x10000u);
            }
        }

        internal sealed class FloatToIndex<T> : FSharpFunc<T, int>
        {
            internal static readonly FloatToIndex<T> Instance = new FloatToIndex<T>();

            public override int Invoke(T v)
            {
                // The product is truncated toward zero and then clamped to 0..65535. So 0.5 gives
                // 32768, 1.0 gives 65536 and is clamped into the last bin, 65535, and negative
                // values go to bin 0.
                int value = (int)((float)(object)v * 65536.0f);
                return Math.Min(Math.Max(0, value), 0xFFFF);
            }
        }

        internal sealed class ByteToFloat<T> : FSharpFunc<T, double>
        {
            internal static readonly ByteToFloat<T> Instance = new ByteToFloat<T>();

            public override double Invoke(T v)
            {
                // Integral values are normalized by the type's maximum, so 51 becomes 0.2 and 255
                // becomes 1.0.
                return (byte)(object)v / 255.0;
            }
        }

        internal sealed class UShortToFloat<T> : FSharpFunc<T, double>
        {
            internal static readonly UShortToFloat<T> Instance = new UShortToFloat<T>();

            public override double Invoke(T v)
            {
                return (ushort)(object)v / 65535.0;
            }
        }

        internal sealed class UIntToFloat<T> : FSharpFunc<T, double>
        {
            internal static readonly UIntToFloat<T> Instance = new UIntToFloat<T>();

            public override double Invoke(T v)
            {
                // Dividing by uint.MaxValue maps 0 to 0.0 and 4294967295 to 1.0.
                return (uint)(object)v / 4294967295.0;
            }
        }

        internal sealed class FloatToFloat<T> : FSharpFunc<T, double>
        {
            internal static readonly FloatToFloat<T> Instance = new FloatToFloat<T>();

            public override double Invoke(T v)
            {
                // Float samples are already in the 0 to 1 scale that the other types are
                // normalized to, so they are only widened to double.
                return (float)(object)v;
            }
        }

        /// <summary>
        /// Deriving from the optimized two-argument closure lets InvokeFast callers reach the
        /// two-argument Invoke directly. Curried callers still see it as FSharpFunc&lt;T,
        /// FSharpFunc&lt;int, T&gt;&gt;, which is the type of Histo.Pad.
        /// </summary>
        internal sealed class BytePad<T> : OptimizedClosures.FSharpFunc<T, int, T>
        {
            internal static readonly BytePad<T> Instance = new BytePad<T>();

            public override T Invoke(T v, int p)
            {
                // The sum is computed as an int and narrowed back to byte by the cast, so 10
                // padded by 5 gives 15.
                byte b = (byte)((byte)(object)v + p);
                return (T)(object)b;
            }
        }

        internal sealed class UShortPad<T> : OptimizedClosures.FSharpFunc<T, int, T>
        {
            internal static readonly UShortPad<T> Instance = new UShortPad<T>();

            public override T Invoke(T v, int p)
            {
                ushort b = (ushort)((ushort)(object)v + p);
                return (T)(object)b;
            }
        }

        internal sealed class UIntPad<T> : OptimizedClosures.FSharpFunc<T, int, T>
        {
            internal static readonly UIntPad<T> Instance = new UIntPad<T>();

            public override T Invoke(T v, int p)
            {
                // In C#, uint plus int is computed as a long, which the outer cast narrows back to
                // uint.
                uint b = (uint)((uint)(object)v + p);
                return (T)(object)b;
            }
        }

        internal sealed class IdentityPad<T> : OptimizedClosures.FSharpFunc<T, int, T>
        {
            internal static readonly IdentityPad<T> Instance = new IdentityPad<T>();

            /// <summary>
            /// The offset p is ignored and float values are returned unchanged.
            /// </summary>
            public override T Invoke(T v, int p)
            {
                return v;
            }
        }

        #endregion
    }
}
