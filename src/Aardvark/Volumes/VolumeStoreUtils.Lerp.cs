/*
 * Defines the fixed binary headers of a brick-based volume store, an exception for input that ends
 * early, and linear interpolation for the element types stored in a volume. Lerp<a> runs once per
 * element type: in its static constructor it looks up the matching Lerp overload on Lerper and on
 * LerperFilterNan by reflection and wraps each one as a curried function. It also builds min and
 * max functions of the same shape, and falls back to nearest-value functions with a logged warning
 * when no overload exists. Both Lerper classes interpolate integers the same way: widen to double
 * through a scale factor, interpolate, scale back and cast. LerperFilterNan also treats zero or
 * NaN endpoints as missing. Init-level counters make reads of static fields fail until
 * initialisation has reached the needed stage.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using Aardvark.Base;
using Aardvark.Base.IL;
using Aardvark.Rendering;
using App.TextureAtlas;
using FSharp.Data.Adaptive;
using Microsoft.FSharp.Core;

namespace Aardvark.Volumes
{
    public static partial class VolumeStoreUtils
    {
        internal sealed partial class DelayedProcFunc<b, T1> : FSharpFunc<Unit, Proc<ProcListValue<b, T1>, T1>>
        {
            /// <summary>
            /// The unit argument is ignored, and each call builds a new proc. List, Builder and
            /// OnError are passed through the builder's Delay, and the result is wrapped by
            /// WithFaultHandlerProc with a ListRecoveryRun that shares the same OnError callback.
            /// </summary>
            public override Proc<ProcListValue<b, T1>, T1> Invoke(Unit unitVar) {
                return VolumeStoreUtils.WithFaultHandlerProc<ProcListValue<b, T1>, T1>(
                    ProcBuilderModule.proc,
                    ProcBuilderModule.proc.Delay<ProcListValue<b, T1>, T1>(new ListCatchThunk<b, T1>(Builder, List, OnError)),
                    new ListRecoveryRun<b, T1>(OnError));
            }
        }

        /// <summary>
        /// An exception with no fields and structural equality: any two StreamTooShort instances
        /// are equal and hash alike, and no other exception type equals one.
        /// </summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.Exception)]
        public class StreamTooShort : Exception, IStructuralEquatable
        {
            public StreamTooShort() { }
            /// <summary>
            /// Serialization constructor, needed so that a [Serializable] exception can be rebuilt
            /// from SerializationInfo.
            /// </summary>
            protected StreamTooShort(SerializationInfo info, StreamingContext context) : base(info, context) { }
            /// <summary>
            /// The message is not stored; each access formats the exception itself with "%+A".
            /// </summary>
            public override string Message => ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<StreamTooShort, string>>(new PrintfFormat<FSharpFunc<StreamTooShort, string>, Unit, string, string, StreamTooShort>("%+A")).Invoke(this);

            [DebuggerNonUserCode]
            public int GetHashCode(IEqualityComparer comp) { return this != null ? 0 : 0; }

            [DebuggerNonUserCode]
            public override int GetHashCode() { return GetHashCode(LanguagePrimitives.GenericEqualityComparer); }

            [DebuggerNonUserCode]
            public bool Equals(object obj, IEqualityComparer comp) {
                // Returns true only when obj is an Exception that is also a StreamTooShort; a
                // non-exception object or a different exception type gives false.
                return this != null ?
                    (obj is Exception exception ? exception is StreamTooShort : false)
                  : obj == null;
            }

            [DebuggerNonUserCode]
            public bool Equals(Exception obj) {
                return this != null ?
                    (obj != null ? obj is StreamTooShort : false)
                  : obj == null;
            }

            [DebuggerNonUserCode]
            public override bool Equals(object obj) { return obj is Exception ? ((StreamTooShort)this).Equals((Exception)obj) : false; }
        }

        /// <summary>
        /// Sequential layout fixed at 256 bytes. Changing the order, type or number of fields
        /// changes the byte layout of the header.
        /// </summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.ObjectType)]
        [StructLayout(LayoutKind.Sequential, Size = 256)]
        public struct VolumeStoreHeader : IEquatable<VolumeStoreHeader>, IStructuralEquatable
        {
            /// <summary>
            /// Magic and Version are compared first in both Equals overloads, so headers that
            /// differ there fail without comparing the vector fields.
            /// </summary>
            public ulong Magic;
            public int Version;
            public V3i Size;
            public TextureFormat Format;
            public int Levels;
            public V3i BrickSize;
            public V3i Border;
            public int HistogramCnt;
            public int InputChannels;
            public int StoreChannels;
            public VolumeCompression Compression;

            [DebuggerNonUserCode]
            public int GetHashCode(IEqualityComparer comp) {
                // Fields are folded in reverse declaration order with num = C + h(field) + (num <<
                // 6) + (num >> 2). Example: starting from 0 with Compression = 2, the first step
                // gives -1640531527 + 2 = -1640531525. In an unchecked context the additions wrap
                // on overflow.
                int num =          0;
                       num = -1640531527 + ((int)Compression     + ((num <<   6) + (num >> 2)));
                       num = -1640531527 +       StoreChannels   + ((num <<   6) + (num >> 2));
                       num = -1640531527 +       InputChannels   + ((num <<   6) + (num >> 2));
                       num = -1640531527 +       HistogramCnt    + ((num <<   6) + (num >> 2));
                       // The V3i fields are hashed through the comparer passed in, so that
                       // comparer decides how vector components contribute; scalar and enum fields
                       // are added directly.
                       num = -1640531527 + LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, Border)        + ((num <<   6) + (num >> 2));
                       num = -1640531527 + LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, BrickSize)      + ((num <<   6) + (num >> 2));
                       num = -1640531527 +       Levels          + ((num <<   6) + (num >> 2));
                       num = -1640531527 + ((int)Format          + ((num <<   6) + (num >> 2)));
                       num = -1640531527 + LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, Size)        + ((num <<   6) + (num >> 2));
                       num = -1640531527 +       Version         + ((num <<   6) + (num >> 2));
                       // Magic is reduced to 32 bits by XORing its low and high halves. Example:
                       // Magic = 0x100000002 gives 2 ^ 1 = 3.
                       num = -1640531527 + ((int)Magic ^ (int)(Magic >> 32)) + ((num <<   6) + (num >> 2));

                return num;
            }

            [DebuggerNonUserCode]
            public override int GetHashCode() { return GetHashCode(LanguagePrimitives.GenericEqualityComparer); }

            [DebuggerNonUserCode]
            public bool Equals(object obj, IEqualityComparer comp) {
                // Anything that is not a boxed VolumeStoreHeader gives false. The nested
                // conditionals check three groups in turn: Magic and Version, then Size, Format
                // and Levels, then the rest. The first group that fails yields false.
                if (obj is VolumeStoreHeader) {
                    VolumeStoreHeader other = (VolumeStoreHeader)obj;

                    // V3i fields are compared through the given comparer, while integers and enums
                    // use ==.
                    return !(Magic != other.Magic) && Version == other.Version
                                ? LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, Size
                                                                                                 , other.Size) &&
                                  Format == other.Format && Levels == other.Levels
                                ? LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, BrickSize
                                                                                                 , other.BrickSize) &&
                                  LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, Border
                                                                                                 , other.Border) &&
                                  HistogramCnt == other.HistogramCnt && InputChannels == other.InputChannels &&
                                  StoreChannels == other.StoreChannels && Compression == other.Compression
                                    ? true
                                    : false
                                    : false
                                    : false;
                }
                else
                    return false;
            }

            [DebuggerNonUserCode]
            public bool Equals(VolumeStoreHeader obj) {
                // The typed overload uses F# ER equality for the vectors instead of a
                // caller-supplied comparer; the scalar checks are the same as in the comparer
                // overload.
                return !(Magic != obj.Magic) && Version == obj.Version
                            ? LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(Size, obj.Size) &&
                              Format == obj.Format && Levels == obj.Levels
                            ? LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(BrickSize, obj.BrickSize) &&
                              LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(Border, obj.Border) &&
                              HistogramCnt == obj.HistogramCnt && InputChannels == obj.InputChannels &&
                              StoreChannels == obj.StoreChannels && Compression == obj.Compression
                                ? true
                                : false
                                : false
                                : false;
            }

            [DebuggerNonUserCode]
            public override bool Equals(object obj) { return obj is VolumeStoreHeader ? ((VolumeStoreHeader)this).Equals((VolumeStoreHeader)obj) : false; }
        }

        /// <summary>
        /// Sequential layout fixed at 128 bytes for one brick's header. The four double fields are
        /// where the two Equals overloads can disagree.
        /// </summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.ObjectType)]
        [StructLayout(LayoutKind.Sequential, Size = 128)]
        public struct BrickHeader : IEquatable<BrickHeader>, IStructuralEquatable
        {
            public ulong Magic;
            public V3i RealSize;
            public double Min;
            public double Max;
            public double Average;
            public double StdDev;
            public Box3i Box;

            [DebuggerNonUserCode]
            public int GetHashCode(IEqualityComparer comp) {
                int num =          0;
                       // Same hash fold as VolumeStoreHeader, starting from Box and ending with
                       // Magic; the doubles and vectors are hashed through the comparer.
                       num = -1640531527 + LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, Box)      + ((num <<   6) + (num >> 2));
                       num = -1640531527 + LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, StdDev)   + ((num <<   6) + (num >> 2));
                       num = -1640531527 + LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, Average)  + ((num <<   6) + (num >> 2));
                       num = -1640531527 + LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, Max)      + ((num <<   6) + (num >> 2));
                       num = -1640531527 + LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, Min)      + ((num <<   6) + (num >> 2));
                       num = -1640531527 + LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, RealSize)  + ((num <<   6) + (num >> 2));
                       num = -1640531527 + ((int)Magic ^ (int)(Magic >> 32)) + ((num <<   6) + (num >> 2));

                return num;
            }

            [DebuggerNonUserCode]
            public override int GetHashCode() { return GetHashCode(LanguagePrimitives.GenericEqualityComparer); }

            [DebuggerNonUserCode]
            public bool Equals(object obj, IEqualityComparer comp) {
                if (obj is BrickHeader) {
                    BrickHeader other = (BrickHeader)obj;

                    // The comparer overload compares Min, Max, Average and StdDev with plain ==. A
                    // NaN in any of them makes a header unequal even to an exact copy of itself.
                    return !(Magic != other.Magic) &&
                           LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, RealSize, other.RealSize)&&
                           Min == other.Min && Max == other.Max && Average == other.Average && StdDev == other.StdDev &&
                           LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, Box, other.Box)
                                ? true
                                : false;
                }
                else
                    return false;
            }

            [DebuggerNonUserCode]
            public bool Equals(BrickHeader obj) {
                // Every field, the doubles included, uses F# ER equality, under which NaN equals
                // NaN. A header with a NaN StdDev therefore equals its copy here but not through
                // Equals(object, IEqualityComparer).
                return !(Magic != obj.Magic) &&
                       LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(RealSize, obj.RealSize) &&
                       LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(Min, obj.Min) &&
                       LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(Max, obj.Max) &&
                       LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(Average, obj.Average) &&
                       LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(StdDev, obj.StdDev) &&
                       LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(Box, obj.Box)
                            ? true
                            : false;
            }

            [DebuggerNonUserCode]
            public override bool Equals(object obj) { return obj is BrickHeader ? ((BrickHeader)this).Equals((BrickHeader)obj) : false; }
        }

        /// <summary>
        /// Interpolation that treats missing samples specially: integer endpoints equal to 0 and
        /// float endpoints that are NaN count as missing, and the other endpoint is returned
        /// unchanged. Example: Lerp(0.5, (byte)0, (byte)200) returns 200, not a midpoint.
        /// </summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.ObjectType)]
        public class LerperFilterNan
        {
            internal static double byteToDouble;
            internal static double doubleToByte;
            internal static double doubleToUShort;
            internal static double uShortToDouble;
            internal static double doubleToUInt;
            internal static double uIntToDouble;
            /// <summary>
            /// Each Lerp checks this level before reading the scale factors, and FailStaticInit
            /// fails if it is too low. The byte path needs levels 1 and 2, ushort needs 3 and 4,
            /// uint needs 5 and 6.
            /// </summary>
            internal static int FilterNanInitLevel = 0;

            /// <summary>
            /// The zero checks come before the t checks, so a zero endpoint wins even at the ends:
            /// Lerp(0.0, 0, 50) returns 50. t &lt;= 0 and t &gt;= 1 return an endpoint exactly; t =
            /// 1.5 gives b, with no scaling.
            /// </summary>
            public static byte Lerp(double t, byte a, byte b) {
                if (a == 0) return b;
                if (b == 0) return a;
                if (t <= 0.0) return a;
                if (t >= 1.0) return b;
                if (FilterNanInitLevel < 1) LanguagePrimitives.IntrinsicFunctions.FailStaticInit();
                // b - a is computed in double, so b < a gives a negative difference rather than
                // wrapping as unsigned arithmetic would.
                double num1 = byteToDouble * (double)a;
                double num2 = t;
                if (FilterNanInitLevel < 1) LanguagePrimitives.IntrinsicFunctions.FailStaticInit();
                double num3 = byteToDouble * ((double)b - (double)a);
                double num4 = num2 * num3;
                double num5 = num1 + num4;
                if (FilterNanInitLevel < 2) LanguagePrimitives.IntrinsicFunctions.FailStaticInit();
                // The interpolated value is scaled back to the integer range, and the cast drops
                // any fractional part.
                double num6 = num5 * doubleToByte;
                return (byte)num6;
            }

            /// <summary>
            /// Same missing-value rules and clamping of t as the byte version, using the ushort
            /// scale factors.
            /// </summary>
            public static ushort Lerp(double t, ushort a, ushort b) {
                if (a == 0) return b;
                if (b == 0) return a;
                if (t <= 0.0) return a;
                if (t >= 1.0) return b;
                if (FilterNanInitLevel < 4) LanguagePrimitives.IntrinsicFunctions.FailStaticInit();
                double num1 = uShortToDouble * (double)a;
                double num2 = t;
                if (FilterNanInitLevel < 4) LanguagePrimitives.IntrinsicFunctions.FailStaticInit();
                double num3 = uShortToDouble * ((double)b - (double)a);
                double num4 = num2 * num3;
                double num5 = num1 + num4;
                if (FilterNanInitLevel < 3) LanguagePrimitives.IntrinsicFunctions.FailStaticInit();
                double num6 = num5 * doubleToUShort;
                return (ushort)num6;
            }

            /// <summary>
            /// Same as the other integer versions. Every uint converts to double exactly, so the
            /// difference b - a is exact before scaling.
            /// </summary>
            public static uint Lerp(double t, uint a, uint b) {
                if (a == 0U) return b;
                if (b == 0U) return a;
                if (t <= 0.0) return a;
                if (t >= 1.0) return b;
                if (FilterNanInitLevel < 6) LanguagePrimitives.IntrinsicFunctions.FailStaticInit();
                double num1 = uIntToDouble * (double)a;
                double num2 = t;
                if (FilterNanInitLevel < 6) LanguagePrimitives.IntrinsicFunctions.FailStaticInit();
                double num3 = uIntToDouble * ((double)b - (double)a);
                double num4 = num2 * num3;
                double num5 = num1 + num4;
                if (FilterNanInitLevel < 5) LanguagePrimitives.IntrinsicFunctions.FailStaticInit();
                double num6 = num5 * doubleToUInt;
                return (uint)num6;
            }

            /// <summary>
            /// NaN endpoints are replaced by the other one; when both are NaN, b is returned, so
            /// the result is NaN. t is not clamped here: Lerp(2, 1f, 3f) gives 1 + 2 * 2 = 5. t is
            /// narrowed to float before the multiply.
            /// </summary>
            public static float Lerp(double t, float a, float b) {
                if (float.IsNaN(a)) return b;
                if (float.IsNaN(b)) return a;
                return a + (float)t * (b - a);
            }

            /// <summary>
            /// Same as the float version but in full double precision, again without clamping t.
            /// </summary>
            public static double Lerp(double t, double a, double b) {
                if (double.IsNaN(a)) return b;
                if (double.IsNaN(b)) return a;
                return a + t * (b - a);
            }

            /// <summary>
            /// Runs before the first static access to the class and sets the shared
            /// TextureAtlasSlotUtils.Counter to 0, so the first use of this class resets that
            /// counter.
            /// </summary>
            static LerperFilterNan() {
                TextureAtlasSlotUtils.Counter = 0;
                _ = TextureAtlasSlotUtils.Counter;
            }
        }

        /// <summary>
        /// Plain interpolation with no missing-value handling: zero is an ordinary integer value
        /// and NaN floats propagate.
        /// </summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.ObjectType)]
        public class Lerper
        {
            internal static double byteToDouble;
            internal static double doubleToByte;
            internal static double doubleToUShort;
            internal static double uShortToDouble;
            internal static double doubleToUInt;
            internal static double uIntToDouble;
            internal static int LerperInitLevel = 0;

            /// <summary>
            /// t &lt;= 0 returns a and t &gt;= 1 returns b exactly, skipping the conversion.
            /// Otherwise the value is a scaled, interpolated by t, scaled back and cast.
            /// </summary>
            public static byte Lerp(double t, byte a, byte b) {
                if (t <= 0.0) return a;
                if (t >= 1.0) return b;
                if (LerperInitLevel < 1) LanguagePrimitives.IntrinsicFunctions.FailStaticInit();
                double num1 = byteToDouble * (double)a;
                double num2 = t;
                if (LerperInitLevel < 1) LanguagePrimitives.IntrinsicFunctions.FailStaticInit();
                double num3 = byteToDouble * ((double)b - (double)a);
                double num4 = num2 * num3;
                double num5 = num1 + num4;
                if (LerperInitLevel < 2) LanguagePrimitives.IntrinsicFunctions.FailStaticInit();
                double num6 = num5 * doubleToByte;
                return (byte)num6;
            }

            /// <summary>
            /// Same path as the byte version, with the ushort factors and init levels 3 and 4.
            /// </summary>
            public static ushort Lerp(double t, ushort a, ushort b) {
                if (t <= 0.0) return a;
                if (t >= 1.0) return b;
                if (LerperInitLevel < 4) LanguagePrimitives.IntrinsicFunctions.FailStaticInit();
                double num1 = uShortToDouble * (double)a;
                double num2 = t;
                if (LerperInitLevel < 4) LanguagePrimitives.IntrinsicFunctions.FailStaticInit();
                double num3 = uShortToDouble * ((double)b - (double)a);
                double num4 = num2 * num3;
                double num5 = num1 + num4;
                if (LerperInitLevel < 3) LanguagePrimitives.IntrinsicFunctions.FailStaticInit();
                double num6 = num5 * doubleToUShort;
                return (ushort)num6;
            }

            /// <summary>
            /// Same path as the byte version, with the uint factors and init levels 5 and 6. The
            /// double difference keeps b &lt; a from wrapping.
            /// </summary>
            public static uint Lerp(double t, uint a, uint b) {
                if (t <= 0.0) return a;
                if (t >= 1.0) return b;
                if (LerperInitLevel < 6) LanguagePrimitives.IntrinsicFunctions.FailStaticInit();
                double num1 = uIntToDouble * (double)a;
                double num2 = t;
                if (LerperInitLevel < 6) LanguagePrimitives.IntrinsicFunctions.FailStaticInit();
                double num3 = uIntToDouble * ((double)b - (double)a);
                double num4 = num2 * num3;
                double num5 = num1 + num4;
                if (LerperInitLevel < 5) LanguagePrimitives.IntrinsicFunctions.FailStaticInit();
                double num6 = num5 * doubleToUInt;
                return (uint)num6;
            }

            /// <summary>
            /// No clamping and no NaN filtering: t outside 0..1 extrapolates, and a NaN endpoint
            /// makes the result NaN.
            /// </summary>
            public static float Lerp(double t, float a, float b) {
                return a + (float)t * (b - a);
            }

            public static double Lerp(double t, double a, double b) {
                return a + t * (b - a);
            }

            /// <summary>
            /// The same Counter reset as in LerperFilterNan runs on first use of Lerper.
            /// </summary>
            static Lerper() {
                TextureAtlasSlotUtils.Counter = 0;
                _ = TextureAtlasSlotUtils.Counter;
            }
        }

        [Serializable]
        [CompilationMapping(SourceConstructFlags.ObjectType)]
        public partial class Lerp<a>
        {
            /// <summary>
            /// Curried functions taking t, then two values, for element type a. lerp comes from
            /// Lerper and lerpFilterNan from LerperFilterNan. min and max are generated with the
            /// same shape, so callers can swap between the four.
            /// </summary>
            internal static FSharpFunc<double, FSharpFunc<a, FSharpFunc<a, a>>> lerp;
            internal static FSharpFunc<double, FSharpFunc<a, FSharpFunc<a, a>>> lerpFilterNan;
            internal static FSharpFunc<double, FSharpFunc<a, FSharpFunc<a, a>>> min;
            internal static FSharpFunc<double, FSharpFunc<a, FSharpFunc<a, a>>> max;
            /// <summary>
            /// Advanced from 1 to 4 as each of lerp, lerpFilterNan, min and max is assigned.
            /// Getters compare against it so that no field is read before it is set.
            /// </summary>
            internal static int LerpInitLevel = 0;

            static Lerp() {
                // The exact parameter types (double, a, a) pick the overload for a; for a = byte
                // this is Lerp(double, byte, byte). A null result means the type has no Lerper
                // overload.
                MethodInfo method = typeof(Lerper).GetMethod("Lerp", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic,
                                    Type.DefaultBinder, new Type[] { typeof(double), typeof(a), typeof(a) }, null);
                PrintfFormat<FSharpFunc<Type, Unit>, Unit, string, Unit> fmt;
                FSharpFunc<Unit, FSharpFunc<Frontend.CodeGenState, Tuple<Frontend.CodeGenState, Unit>>> codeGen;

                object lerp_1;
                // An unsupported element type logs a warning naming the type and falls back to
                // NearestLerp<a>.Instance, so the type initializer does not throw.
                if (method == null) {
                    fmt = new PrintfFormat<FSharpFunc<Type, Unit>, Unit, string, Unit, Type>(
                        "[VolumeStore] could not find lerp for type %A (using nearest)");
                    PrintfModule.PrintFormatToStringThen<Unit, FSharpFunc<Type, Unit>>(Log.WriteWarn, fmt).Invoke(typeof(a));
                    lerp_1 = NearestLerp<a>.Instance;
                }
                else {
                    // The function is built from generated CIL that calls the reflected method,
                    // using Frontend.cil with a LerpMethodCall code generator. The result is cast
                    // to the curried function type.
                    Frontend.ExecutableBuilder builder = Frontend.cil;
                    codeGen = new LerpMethodCall(method);
                    lerp_1 = builder.Run<FSharpFunc<double, FSharpFunc<a, FSharpFunc<a, a>>>>(new LerpMethodCallWrapper(codeGen));
                }
                lerp = (FSharpFunc<double, FSharpFunc<a, FSharpFunc<a, a>>>)lerp_1;
                LerpInitLevel = 1;

                // Repeats the lookup on LerperFilterNan, with its own warning and the
                // NearestFilterNanLerp<a> fallback.
                method = typeof(LerperFilterNan).GetMethod("Lerp", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic,
                                    Type.DefaultBinder, new Type[] { typeof(double), typeof(a), typeof(a) }, null);

                object lerpFilterNan_1;
                if (method == null) {
                    fmt = new PrintfFormat<FSharpFunc<Type, Unit>, Unit, string, Unit, Type>(
                        "[VolumeStore] could not find lerp for type %A (using nearest)");
                    PrintfModule.PrintFormatToStringThen<Unit, FSharpFunc<Type, Unit>>(Log.WriteWarn, fmt).Invoke(typeof(a));
                    lerpFilterNan_1 = NearestFilterNanLerp<a>.Instance;
                }
                else {
                    Frontend.ExecutableBuilder builder = Frontend.cil;
                    codeGen = new FilterNanMethodCall(method);
                    lerpFilterNan_1 = builder.Run<FSharpFunc<double, FSharpFunc<a, FSharpFunc<a, a>>>>(new FilterNanMethodCallWrapper(codeGen));
                }
                lerpFilterNan = (FSharpFunc<double, FSharpFunc<a, FSharpFunc<a, a>>>)lerpFilterNan_1;
                LerpInitLevel = 2;

                // Min gets a new pair of labels for its generated branches; max creates its own
                // pair below instead of reusing these.
                Label lbl_a_1 = new Label();
                Label lbl_b_l_1 = new Label();
                Frontend.ExecutableBuilder minBuilder = Frontend.cil;
                codeGen = new MinCodeGen(lbl_a_1, lbl_b_l_1);
                min = minBuilder.Run<FSharpFunc<double, FSharpFunc<a, FSharpFunc<a, a>>>>(new MinCodeGenWrapper(codeGen));
                LerpInitLevel = 3;

                lbl_a_1 = new Label();
                lbl_b_l_1 = new Label();
                Frontend.ExecutableBuilder maxBuilder = Frontend.cil;
                // Max is generated the same way as min, with an ArgLoadThunk code generator and
                // new labels, and finishes initialisation at level 4.
                codeGen = new ArgLoadThunk(lbl_a_1, lbl_b_l_1);
                max = maxBuilder.Run<FSharpFunc<double, FSharpFunc<a, FSharpFunc<a, a>>>>(new CodeGenStepWrapper(codeGen));
                LerpInitLevel = 4;
            }

            public static FSharpFunc<double, FSharpFunc<a, FSharpFunc<a, a>>> Min {
                get {
                    // Reading Min before the static constructor has reached level 3 fails instead
                    // of returning an unset function.
                    if (LerpInitLevel < 3) LanguagePrimitives.IntrinsicFunctions.FailStaticInit();
                    return min;
                }
            }
        }
    }
}
