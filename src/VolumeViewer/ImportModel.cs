/*
 * Provides the starting import state and the ordering, hashing and equality routines for import
 * messages and the import state. ImportModelModule.initial returns the DefaultModel field, which
 * the static constructor of ImportModelOps builds once. The message routines switch on the left
 * operand's Tag and cast both operands to that case, so callers must pass two messages of the same
 * case. Cases with a payload compare, hash or test their single item field, and every other tag
 * falls to a default branch. HashModel and ModelsEqual cover the same eight fields of the state,
 * so two states that ModelsEqual accepts with a given comparer also get the same HashModel result
 * from that comparer.
 */
namespace VolumeViewer
{
    /// <summary>
    /// Exposes the starting import state as an F# module value.
    /// </summary>
    [Microsoft.FSharp.Core.CompilationMappingAttribute(Microsoft.FSharp.Core.SourceConstructFlags.Module)]
    public static class ImportModelModule
    {
        /// <summary>
        /// Because the getter returns a static field, every read gives the same reference. Two
        /// reads of initial are therefore equal both by reference and structurally.
        /// </summary>
        [Microsoft.FSharp.Core.CompilationMappingAttribute(Microsoft.FSharp.Core.SourceConstructFlags.Value)]
        public static global::VolumeViewer.ImportModel initial
        {
            // Every read returns the same shared instance built once in the static constructor of
            // ImportModelOps.
            get
            {
                // The first read of this field runs the ImportModelOps static constructor if it
                // has not run yet, so the value is never seen unassigned.
                return global::App.Rendering.ImportModelOps.DefaultModel;
            }
        }
    }
}

namespace App.Rendering
{
    /// <summary>
    /// Ordering, hashing and equality for import messages and the import state, plus the default
    /// import state.
    /// </summary>
    internal static class ImportModelOps
    {
        /// <summary>
        /// Assigned only in the static constructor below, and readonly afterwards. Callers share
        /// this one instance rather than getting a fresh copy.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        internal static readonly global::VolumeViewer.ImportModel DefaultModel;
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        internal static int SetupCount;
        [System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal static int CompareMessages(global::VolumeViewer.ImportMessage @this, global::VolumeViewer.ImportMessage obj, global::Microsoft.FSharp.Core.Unit unitVar)
        {
            // Tags 0 to 3 and 7 to 9 carry a payload. Every other tag, including 4 to 6, reaches
            // the default branch.
            switch (@this.Tag)
            {
                case 0:
                    {
                        global::VolumeViewer.ImportMessage.OpenDirectory left = (global::VolumeViewer.ImportMessage.OpenDirectory)@this, right = (global::VolumeViewer.ImportMessage.OpenDirectory)obj;
                        // Optional paths compare None before Some, then by string through the F#
                        // generic comparer.
                        return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<global::Microsoft.FSharp.Core.FSharpOption<string>>(global::Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer, left.item, right.item);
                    }
                // Same rule as OpenDirectory: None orders before Some, and two Some values order
                // by their strings.
                case 1:
                    {
                        global::VolumeViewer.ImportMessage.OpenFile left = (global::VolumeViewer.ImportMessage.OpenFile)@this, right = (global::VolumeViewer.ImportMessage.OpenFile)obj;
                        return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<global::Microsoft.FSharp.Core.FSharpOption<string>>(global::Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer, left.item, right.item);
                    }
                // Same option rule as the two cases above, applied to the output file path.
                case 2:
                    {
                        global::VolumeViewer.ImportMessage.SetOutputFile left = (global::VolumeViewer.ImportMessage.SetOutputFile)@this, right = (global::VolumeViewer.ImportMessage.SetOutputFile)obj;
                        return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<global::Microsoft.FSharp.Core.FSharpOption<string>>(global::Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer, left.item, right.item);
                    }
                // Progress compares doubles with the plain operators first, and the comparer is
                // consulted only when those do not settle the order.
                case 3:
                    {
                        global::VolumeViewer.ImportMessage.Progress left = (global::VolumeViewer.ImportMessage.Progress)@this, right = (global::VolumeViewer.ImportMessage.Progress)obj;
                        global::System.Collections.IComparer comparer = global::Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer;
                        // Worked example: progress 0.25 against 0.5 makes the first test true,
                        // giving -1. Progress 0.5 against 0.25 gives 1, and 0.5 against 0.5 gives
                        // 0.
                        double leftValue = left.item, rightValue = right.item;
                        if (leftValue < rightValue)
                        {
                            return -1;
                        }
                        if (leftValue > rightValue)
                        {
                            return 1;
                        }
                        // Only reached when neither value is below or above the other. If this
                        // test also fails, at least one value is NaN, and the generic comparer
                        // decides the order.
                        if (leftValue == rightValue)
                        {
                            return 0;
                        }
                        // Only NaN inputs reach this line, because any pair of ordinary numbers
                        // returns from one of the three tests above.
                        return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<double>(comparer, leftValue, rightValue);
                    }
                // The size cases hold ints. The comparer local is fetched, but the result comes
                // only from the two int tests.
                case 7:
                    {
                        global::VolumeViewer.ImportMessage.SetSizeX left = (global::VolumeViewer.ImportMessage.SetSizeX)@this, right = (global::VolumeViewer.ImportMessage.SetSizeX)obj;
                        global::System.Collections.IComparer comparer = global::Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer;
                        int leftSize = left.item, rightSize = right.item;
                        // Plain integer order; no subtraction is used, so values at the ends of
                        // the int range cannot overflow.
                        if (leftSize < rightSize)
                        {
                            return -1;
                        }
                        // Worked example: 5 against 3 fails the first test and gives 1, and 3
                        // against 3 gives 0. The result is therefore always -1, 0 or 1, never a
                        // difference.
                        return leftSize > rightSize ? 1 : 0;
                    }
                // Same three-way int comparison as SetSizeX, applied to the Y size.
                case 8:
                    {
                        global::VolumeViewer.ImportMessage.SetSizeY left = (global::VolumeViewer.ImportMessage.SetSizeY)@this, right = (global::VolumeViewer.ImportMessage.SetSizeY)obj;
                        global::System.Collections.IComparer comparer = global::Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer;
                        int leftSize = left.item, rightSize = right.item;
                        if (leftSize < rightSize)
                        {
                            return -1;
                        }
                        return leftSize > rightSize ? 1 : 0;
                    }
                // Same three-way int comparison as SetSizeX, applied to the Z size.
                case 9:
                    {
                        global::VolumeViewer.ImportMessage.SetSizeZ left = (global::VolumeViewer.ImportMessage.SetSizeZ)@this, right = (global::VolumeViewer.ImportMessage.SetSizeZ)obj;
                        global::System.Collections.IComparer comparer = global::Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer;
                        int leftSize = left.item, rightSize = right.item;
                        if (leftSize < rightSize)
                        {
                            return -1;
                        }
                        return leftSize > rightSize ? 1 : 0;
                    }
                // Cases without a payload have nothing to compare, so two messages of the same
                // such case are equal in order.
                default:
                    return 0;
            }
        }
        [System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal static int CompareMessagesWith(global::System.Collections.IComparer comp, global::VolumeViewer.ImportMessage @this, global::VolumeViewer.ImportMessage objTemp, global::Microsoft.FSharp.Core.Unit unitVar)
        {
            switch (@this.Tag)
            {
                // None orders before Some, and two Some paths are ordered by comp rather than by
                // the F# GenericComparer.
                case 0:
                    {
                        global::VolumeViewer.ImportMessage.OpenDirectory left = (global::VolumeViewer.ImportMessage.OpenDirectory)@this, right = (global::VolumeViewer.ImportMessage.OpenDirectory)objTemp;
                        return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<global::Microsoft.FSharp.Core.FSharpOption<string>>(comp, left.item, right.item);
                    }
                case 1:
                    {
                        global::VolumeViewer.ImportMessage.OpenFile left = (global::VolumeViewer.ImportMessage.OpenFile)@this, right = (global::VolumeViewer.ImportMessage.OpenFile)objTemp;
                        return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<global::Microsoft.FSharp.Core.FSharpOption<string>>(comp, left.item, right.item);
                    }
                case 2:
                    {
                        global::VolumeViewer.ImportMessage.SetOutputFile left = (global::VolumeViewer.ImportMessage.SetOutputFile)@this, right = (global::VolumeViewer.ImportMessage.SetOutputFile)objTemp;
                        return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<global::Microsoft.FSharp.Core.FSharpOption<string>>(comp, left.item, right.item);
                    }
                case 3:
                    {
                        global::VolumeViewer.ImportMessage.Progress left = (global::VolumeViewer.ImportMessage.Progress)@this, right = (global::VolumeViewer.ImportMessage.Progress)objTemp;
                        double leftValue = left.item, rightValue = right.item;
                        // Ordinary numbers are settled by these operators, so comp has no effect
                        // unless a value is NaN.
                        if (leftValue < rightValue)
                        {
                            return -1;
                        }
                        if (leftValue > rightValue)
                        {
                            return 1;
                        }
                        if (leftValue == rightValue)
                        {
                            return 0;
                        }
                        // NaN reaches here; the result depends on how comp orders NaN.
                        return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<double>(comp, leftValue, rightValue);
                    }
                case 7:
                    {
                        global::VolumeViewer.ImportMessage.SetSizeX left = (global::VolumeViewer.ImportMessage.SetSizeX)@this, right = (global::VolumeViewer.ImportMessage.SetSizeX)objTemp;
                        int leftSize = left.item, rightSize = right.item;
                        // Plain int ordering without subtraction; comp plays no part in the size
                        // cases.
                        if (leftSize < rightSize)
                        {
                            return -1;
                        }
                        return leftSize > rightSize ? 1 : 0;
                    }
                case 8:
                    {
                        global::VolumeViewer.ImportMessage.SetSizeY left = (global::VolumeViewer.ImportMessage.SetSizeY)@this, right = (global::VolumeViewer.ImportMessage.SetSizeY)objTemp;
                        int leftSize = left.item, rightSize = right.item;
                        if (leftSize < rightSize)
                        {
                            return -1;
                        }
                        return leftSize > rightSize ? 1 : 0;
                    }
                case 9:
                    {
                        global::VolumeViewer.ImportMessage.SetSizeZ left = (global::VolumeViewer.ImportMessage.SetSizeZ)@this, right = (global::VolumeViewer.ImportMessage.SetSizeZ)objTemp;
                        int leftSize = left.item, rightSize = right.item;
                        if (leftSize < rightSize)
                        {
                            return -1;
                        }
                        return leftSize > rightSize ? 1 : 0;
                    }
                default:
                    // Two messages of the same case without a payload compare as 0, just as in
                    // CompareMessages.
                    return 0;
            }
        }
        /// <summary>
        /// Each payload case seeds hash with its own tag and then makes one combining step. The
        /// step is hash = constant + (itemHash + ((hash &lt;&lt; 6) + (hash &gt;&gt; 2))), with the
        /// constant being (int)0x9e3779b9. Because the seed differs per case, equal payloads in
        /// different cases hash apart. The option and double payloads are hashed through comp, and
        /// the int payloads are used as they are.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal static int HashMessage(global::System.Collections.IEqualityComparer comp, global::VolumeViewer.ImportMessage @this, global::Microsoft.FSharp.Core.Unit unitVar)
        {
            // This starting value is overwritten by the tag seed in every payload case, and the
            // default branch returns without using it.
            int hash = 0;
            switch (@this.Tag)
            {
                case 0:
                    {
                        global::VolumeViewer.ImportMessage.OpenDirectory message = (global::VolumeViewer.ImportMessage.OpenDirectory)@this;
                        // With a seed of 0, both shift terms are 0, so the result is just the
                        // constant plus the option's hash.
                        hash = 0;
                        // unchecked lets the sum wrap on int overflow instead of throwing.
                        hash = unchecked((int)0x9e3779b9) + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<global::Microsoft.FSharp.Core.FSharpOption<string>>(comp, message.item) + ((hash << 6) + (hash >> 2)));
                        return hash;
                    }
                case 1:
                    {
                        global::VolumeViewer.ImportMessage.OpenFile message = (global::VolumeViewer.ImportMessage.OpenFile)@this;
                        hash = 1;
                        // Seed 1: 1 << 6 is 64 and 1 >> 2 is 0, so 64 is added to the option's
                        // hash before the constant.
                        hash = unchecked((int)0x9e3779b9) + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<global::Microsoft.FSharp.Core.FSharpOption<string>>(comp, message.item) + ((hash << 6) + (hash >> 2)));
                        return hash;
                    }
                case 2:
                    {
                        global::VolumeViewer.ImportMessage.SetOutputFile message = (global::VolumeViewer.ImportMessage.SetOutputFile)@this;
                        hash = 2;
                        hash = unchecked((int)0x9e3779b9) + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<global::Microsoft.FSharp.Core.FSharpOption<string>>(comp, message.item) + ((hash << 6) + (hash >> 2)));
                        return hash;
                    }
                case 3:
                    {
                        global::VolumeViewer.ImportMessage.Progress message = (global::VolumeViewer.ImportMessage.Progress)@this;
                        hash = 3;
                        // The double is hashed through comp, so the result for a given progress
                        // value depends on the comparer passed in.
                        hash = unchecked((int)0x9e3779b9) + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<double>(comp, message.item) + ((hash << 6) + (hash >> 2)));
                        return hash;
                    }
                case 7:
                    {
                        global::VolumeViewer.ImportMessage.SetSizeX message = (global::VolumeViewer.ImportMessage.SetSizeX)@this;
                        // Worked example: SetSizeX 10 with seed 7 gives 7 << 6 = 448 and 7 >> 2 =
                        // 1, which sum to 449. Adding 10 gives 459, and adding the constant
                        // (-1640531527 as an int) gives -1640531068.
                        hash = 7;
                        // The int payload is used directly as its own hash.
                        hash = unchecked((int)0x9e3779b9) + (message.item + ((hash << 6) + (hash >> 2)));
                        return hash;
                    }
                case 8:
                    {
                        global::VolumeViewer.ImportMessage.SetSizeY message = (global::VolumeViewer.ImportMessage.SetSizeY)@this;
                        hash = 8;
                        // Seed 8 gives 8 << 6 = 512 and 8 >> 2 = 2, so 514 is mixed in before the
                        // payload.
                        hash = unchecked((int)0x9e3779b9) + (message.item + ((hash << 6) + (hash >> 2)));
                        return hash;
                    }
                case 9:
                    {
                        global::VolumeViewer.ImportMessage.SetSizeZ message = (global::VolumeViewer.ImportMessage.SetSizeZ)@this;
                        hash = 9;
                        // Seed 9 gives 9 << 6 = 576 and 9 >> 2 = 2, so 578 is mixed in before the
                        // payload.
                        hash = unchecked((int)0x9e3779b9) + (message.item + ((hash << 6) + (hash >> 2)));
                        return hash;
                    }
                // Cases without a payload hash to their tag, so different empty cases still hash
                // apart.
                default:
                    // The hash is the tag number itself, with no constant mixed in. This matches
                    // the equality branches, which treat all messages of one payloadless case as
                    // equal.
                    return @this.tag;
            }
        }
        [System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal static bool MessagesEqualWith(global::VolumeViewer.ImportMessage @this, global::VolumeViewer.ImportMessage that, global::System.Collections.IEqualityComparer comp, global::Microsoft.FSharp.Core.Unit unitVar)
        {
            // Each branch returns directly, so a message is never checked against more than one
            // case.
            switch (@this.Tag)
            {
                case 0:
                    {
                        global::VolumeViewer.ImportMessage.OpenDirectory left = (global::VolumeViewer.ImportMessage.OpenDirectory)@this, right = (global::VolumeViewer.ImportMessage.OpenDirectory)that;
                        // None equals None, and two Some paths are equal only when comp accepts
                        // their strings.
                        return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<global::Microsoft.FSharp.Core.FSharpOption<string>>(comp, left.item, right.item);
                    }
                case 1:
                    {
                        global::VolumeViewer.ImportMessage.OpenFile left = (global::VolumeViewer.ImportMessage.OpenFile)@this, right = (global::VolumeViewer.ImportMessage.OpenFile)that;
                        return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<global::Microsoft.FSharp.Core.FSharpOption<string>>(comp, left.item, right.item);
                    }
                case 2:
                    {
                        global::VolumeViewer.ImportMessage.SetOutputFile left = (global::VolumeViewer.ImportMessage.SetOutputFile)@this, right = (global::VolumeViewer.ImportMessage.SetOutputFile)that;
                        return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<global::Microsoft.FSharp.Core.FSharpOption<string>>(comp, left.item, right.item);
                    }
                case 3:
                    {
                        global::VolumeViewer.ImportMessage.Progress left = (global::VolumeViewer.ImportMessage.Progress)@this, right = (global::VolumeViewer.ImportMessage.Progress)that;
                        // Uses ==, so a NaN progress is never equal to itself here, unlike
                        // MessagesEqual.
                        return left.item == right.item;
                    }
                case 7:
                    {
                        global::VolumeViewer.ImportMessage.SetSizeX left = (global::VolumeViewer.ImportMessage.SetSizeX)@this, right = (global::VolumeViewer.ImportMessage.SetSizeX)that;
                        // Int payloads are equal exactly when their values match, which is
                        // consistent with HashMessage using the int directly.
                        return left.item == right.item;
                    }
                case 8:
                    {
                        global::VolumeViewer.ImportMessage.SetSizeY left = (global::VolumeViewer.ImportMessage.SetSizeY)@this, right = (global::VolumeViewer.ImportMessage.SetSizeY)that;
                        return left.item == right.item;
                    }
                case 9:
                    {
                        global::VolumeViewer.ImportMessage.SetSizeZ left = (global::VolumeViewer.ImportMessage.SetSizeZ)@this, right = (global::VolumeViewer.ImportMessage.SetSizeZ)that;
                        return left.item == right.item;
                    }
                default:
                    // Any two messages of the same payloadless case are equal, which matches their
                    // shared hash of the tag.
                    return true;
            }
        }
        /// <summary>
        /// Tests equality without a comparer argument. The option payloads go through the F#
        /// generic equality, and progress has its own NaN handling, so this version can treat two
        /// NaN progress values as equal.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal static bool MessagesEqual(global::VolumeViewer.ImportMessage @this, global::VolumeViewer.ImportMessage obj, global::Microsoft.FSharp.Core.Unit unitVar)
        {
            switch (@this.Tag)
            {
                case 0:
                    {
                        global::VolumeViewer.ImportMessage.OpenDirectory left = (global::VolumeViewer.ImportMessage.OpenDirectory)@this, right = (global::VolumeViewer.ImportMessage.OpenDirectory)obj;
                        // None equals None, and Some paths are equal when their strings are equal
                        // under the F# generic equality.
                        return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<global::Microsoft.FSharp.Core.FSharpOption<string>>(left.item, right.item);
                    }
                case 1:
                    {
                        global::VolumeViewer.ImportMessage.OpenFile left = (global::VolumeViewer.ImportMessage.OpenFile)@this, right = (global::VolumeViewer.ImportMessage.OpenFile)obj;
                        return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<global::Microsoft.FSharp.Core.FSharpOption<string>>(left.item, right.item);
                    }
                case 2:
                    {
                        global::VolumeViewer.ImportMessage.SetOutputFile left = (global::VolumeViewer.ImportMessage.SetOutputFile)@this, right = (global::VolumeViewer.ImportMessage.SetOutputFile)obj;
                        return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<global::Microsoft.FSharp.Core.FSharpOption<string>>(left.item, right.item);
                    }
                case 3:
                    {
                        global::VolumeViewer.ImportMessage.Progress left = (global::VolumeViewer.ImportMessage.Progress)@this, right = (global::VolumeViewer.ImportMessage.Progress)obj;
                        double leftValue = left.item, rightValue = right.item;
                        // == also holds for 0.0 against -0.0, so those two progress values are
                        // equal here.
                        if (leftValue == rightValue)
                        {
                            return true;
                        }
                        // A value that is not equal to itself is NaN. Two NaNs count as equal; NaN
                        // against a number does not.
                        if (leftValue != leftValue)
                        {
                            // Worked example: NaN against NaN makes rightValue == rightValue
                            // false, so this returns true. NaN against 1.0 returns false.
                            return !(rightValue == rightValue);
                        }
                        // Reached when the left value is a number and the right one is NaN, or
                        // when the two are different numbers.
                        return false;
                    }
                case 7:
                    {
                        global::VolumeViewer.ImportMessage.SetSizeX left = (global::VolumeViewer.ImportMessage.SetSizeX)@this, right = (global::VolumeViewer.ImportMessage.SetSizeX)obj;
                        // Same int test as in MessagesEqualWith, so the two equality routines
                        // agree on every size case.
                        return left.item == right.item;
                    }
                case 8:
                    {
                        global::VolumeViewer.ImportMessage.SetSizeY left = (global::VolumeViewer.ImportMessage.SetSizeY)@this, right = (global::VolumeViewer.ImportMessage.SetSizeY)obj;
                        return left.item == right.item;
                    }
                case 9:
                    {
                        global::VolumeViewer.ImportMessage.SetSizeZ left = (global::VolumeViewer.ImportMessage.SetSizeZ)@this, right = (global::VolumeViewer.ImportMessage.SetSizeZ)obj;
                        return left.item == right.item;
                    }
                default:
                    // Payloadless cases of the same tag are always equal.
                    return true;
            }
        }
        /// <summary>
        /// Folds the eight fields into one int using the same combining step as HashMessage,
        /// starting from 0. The fields go in this order: thread pool, imported flag, custom size,
        /// completed, progress, output file, volume info, source. Because every step mixes in the
        /// previous hash, reordering these lines changes every result.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal static int HashModel(global::System.Collections.IEqualityComparer comp, global::VolumeViewer.ImportModel @this, global::Microsoft.FSharp.Core.Unit unitVar)
        {
            int hash = 0;
            // With hash still 0, the first step reduces to the constant plus the thread pool's
            // hash.
            hash = unchecked((int)0x9e3779b9) + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<global::FSharp.Data.Adaptive.ThreadPool<global::VolumeViewer.ImportMessage>>(comp, @this.threadPool) + ((hash << 6) + (hash >> 2)));
            // The flag adds 1 when set and 0 when not.
            hash = unchecked((int)0x9e3779b9) + ((@this.importedFlag ? 1 : 0) + ((hash << 6) + (hash >> 2)));
            // The size vector is hashed through comp, like every other field except the bool.
            hash = unchecked((int)0x9e3779b9) + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<global::Aardvark.Base.V3i>(comp, @this.customSizeValue) + ((hash << 6) + (hash >> 2)));
            // None and Some are both hashed through comp; each later line takes the running hash
            // as its input.
            hash = unchecked((int)0x9e3779b9) + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<global::Microsoft.FSharp.Core.FSharpOption<string>>(comp, @this.completedOption) + ((hash << 6) + (hash >> 2)));
            hash = unchecked((int)0x9e3779b9) + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<global::Microsoft.FSharp.Core.FSharpOption<double>>(comp, @this.progressOption) + ((hash << 6) + (hash >> 2)));
            hash = unchecked((int)0x9e3779b9) + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<global::Microsoft.FSharp.Core.FSharpOption<string>>(comp, @this.outputFileOption) + ((hash << 6) + (hash >> 2)));
            hash = unchecked((int)0x9e3779b9) + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<global::Microsoft.FSharp.Core.FSharpOption<global::Aardvark.Volumes.VolumeInfo>>(comp, @this.volumeInfoOption) + ((hash << 6) + (hash >> 2)));
            // The last step, for the source, yields the value returned.
            hash = unchecked((int)0x9e3779b9) + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<global::Microsoft.FSharp.Core.FSharpOption<global::VolumeViewer.VolumeSource>>(comp, @this.sourceOption) + ((hash << 6) + (hash >> 2)));
            return hash;
        }
        /// <summary>
        /// Checks the eight fields in the reverse of HashModel's order, starting with the source
        /// and ending with the thread pool. It stops at the first mismatch, and every nested else
        /// returns false. All the comparisons except the bool flag go through comp, so the result
        /// depends on the comparer passed in.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal static bool ModelsEqual(global::VolumeViewer.ImportModel @this, global::VolumeViewer.ImportModel that, global::System.Collections.IEqualityComparer comp, global::Microsoft.FSharp.Core.Unit unitVar)
        {
            // Each nested if covers one field. Adding a field to the model means adding a level
            // here and a matching step in HashModel.
            if (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<global::Microsoft.FSharp.Core.FSharpOption<global::VolumeViewer.VolumeSource>>(comp, @this.sourceOption, that.sourceOption))
            {
                if (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<global::Microsoft.FSharp.Core.FSharpOption<global::Aardvark.Volumes.VolumeInfo>>(comp, @this.volumeInfoOption, that.volumeInfoOption))
                {
                    if (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<global::Microsoft.FSharp.Core.FSharpOption<string>>(comp, @this.outputFileOption, that.outputFileOption))
                    {
                        if (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<global::Microsoft.FSharp.Core.FSharpOption<double>>(comp, @this.progressOption, that.progressOption))
                        {
                            if (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<global::Microsoft.FSharp.Core.FSharpOption<string>>(comp, @this.completedOption, that.completedOption))
                            {
                                if (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<global::Aardvark.Base.V3i>(comp, @this.customSizeValue, that.customSizeValue))
                                {
                                    // Plain bool equality; no comparer is needed.
                                    if (@this.importedFlag == that.importedFlag)
                                    {
                                        // Reached only when the other seven fields all match, so
                                        // the thread pool comparison alone decides the result.
                                        return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<global::FSharp.Data.Adaptive.ThreadPool<global::VolumeViewer.ImportMessage>>(comp, @this.threadPool, that.threadPool);
                                    }
                                    return false;
                                }
                                return false;
                            }
                            return false;
                        }
                        return false;
                    }
                    return false;
                }
                return false;
            }
            return false;
        }
        /// <summary>
        /// Builds the default state once: every optional field is None, the custom size is the zero
        /// vector, the flag is false and the thread pool is empty.
        /// </summary>
        static ImportModelOps()
        {
            // The arguments are positional, so their order must follow the ImportModel
            // constructor. Null is how F# represents None for option values, which is why the five
            // optional fields are passed as null. V3i.OOO is the zero size, and ThreadPool.Empty
            // is the empty pool.
            DefaultModel = new global::VolumeViewer.ImportModel(null, null, null, null, null, global::Aardvark.Base.V3i.OOO, false, global::FSharp.Data.Adaptive.ThreadPool<global::VolumeViewer.ImportMessage>.Empty);
        }
    }
}
