/*
 * Models where a volume comes from and the state of importing it, as immutable data with
 * structural equality. VolumeSource is a closed two-case union: an image-stack directory or a raw
 * file path, each holding one string. It equates, orders and hashes by case tag first and that
 * string second. ImportModel bundles the optional source, volume info, output path, progress,
 * completion text, a custom size, an imported flag and a thread pool of ImportMessage; all are set
 * once in the constructor and exposed read-only.
 */
using System;
using System.Collections;
using System.Diagnostics;
using Microsoft.FSharp.Core;

using Aardvark.Base;
using Aardvark.Volumes;
using FSharp.Data.Adaptive;
using Adaptify;
using App.Rendering;

namespace VolumeViewer
{
    #region VolumeSource
    /// <summary>
    /// Base of the two source cases; the constructor is internal, so the nested ImageStack and
    /// RawFile are the only subclasses built here, and the members below branch on just those two.
    /// </summary>
    [Serializable]
    [DebuggerDisplay("{DebugDisplay(),nq}")]
    public abstract class VolumeSource : IEquatable<VolumeSource>, IStructuralEquatable, IComparable<VolumeSource>, IComparable, IStructuralComparable
    {
        internal VolumeSource()
        {
        }

        public static VolumeSource NewImageStack(string _dir)
        {
            return new ImageStack(_dir);
        }

        public bool IsImageStack
        {
            get { return this is ImageStack; }
        }

        public static VolumeSource NewRawFile(string item)
        {
            return new RawFile(item);
        }

        public bool IsRawFile
        {
            get { return this is RawFile; }
        }

        /// <summary>
        /// Case number used for ordering and hashing: 1 for RawFile, 0 for anything else, so
        /// ImageStack is 0.
        /// </summary>
        public int Tag
        {
            get { return this is RawFile ? 1 : 0; }
        }

        /// <summary>
        /// Backs the debugger display attribute, formatting this value with F#'s %A printer like
        /// ToString but with a different format flag.
        /// </summary>
        internal object DebugDisplay()
        {
            return ExtraTopLevelOperators.PrintFormatToString(
                new PrintfFormat<FSharpFunc<VolumeSource, string>, Unit, string, string, string>("%+0.8A")).Invoke(this);
        }

        public override string ToString()
        {
            return ExtraTopLevelOperators.PrintFormatToString(
                new PrintfFormat<FSharpFunc<VolumeSource, string>, Unit, string, string, VolumeSource>("%+A")).Invoke(this);
        }

        /// <summary>
        /// Shared string payload of either case; anything that is not an ImageStack is cast to
        /// RawFile here.
        /// </summary>
        private string Value
        {
            get { return this is ImageStack stack ? stack._dir : ((RawFile)this).item; }
        }

        /// <summary>
        /// Orders by case first, then by the stored string with ordinal (culture-independent)
        /// comparison; a null argument sorts before this instance.
        /// </summary>
        public int CompareTo(VolumeSource obj)
        {
            if (obj == null)
            {
                return 1;
            }
            int thisTag = Tag;
            int otherTag = obj.Tag;
            if (thisTag != otherTag)
            {
                // Tags are only 0 or 1, so this yields -1 or 1; an ImageStack compared with a
                // RawFile gives 0 - 1 = -1 and sorts first.
                return thisTag - otherTag;
            }
            // CompareOrdinal accepts null strings and places them before non-null ones, so a null
            // path does not throw.
            return string.CompareOrdinal(Value, obj.Value);
        }

        /// <summary>
        /// A non-VolumeSource argument throws InvalidCastException from the cast; a null one
        /// reaches the null branch above.
        /// </summary>
        public int CompareTo(object obj)
        {
            return CompareTo((VolumeSource)obj);
        }

        /// <summary>
        /// The supplied comparer is ignored; ordering is always the tag-then-ordinal rule.
        /// </summary>
        public int CompareTo(object obj, IComparer comp)
        {
            return CompareTo((VolumeSource)obj);
        }

        /// <summary>
        /// The comparer is ignored. Example: a RawFile whose path hashes to h gives -1640531527 + h
        /// + ((1 &lt;&lt; 6) + (1 &gt;&gt; 2)) = -1640531527 + h + 64, while an ImageStack with the
        /// same path gives -1640531527 + h, so equal paths in different cases usually hash apart.
        /// </summary>
        public int GetHashCode(IEqualityComparer comp)
        {
            int tag = Tag;
            string value = Value;
            int valueHash = value == null ? 0 : value.GetHashCode();
            return -1640531527 + (valueHash + ((tag << 6) + (tag >> 2)));
        }

        public sealed override int GetHashCode()
        {
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        /// <summary>
        /// The comparer is ignored, and anything that is not a VolumeSource becomes null and
        /// compares unequal.
        /// </summary>
        public bool Equals(object obj, IEqualityComparer comp)
        {
            return Equals(obj as VolumeSource);
        }

        public bool Equals(VolumeSource obj)
        {
            if (obj == null)
            {
                return false;
            }
            if (Tag != obj.Tag)
            {
                return false;
            }
            // Static string.Equals is ordinal and null-tolerant, so two sources of the same case
            // with null paths are equal.
            return string.Equals(Value, obj.Value);
        }

        public sealed override bool Equals(object obj)
        {
            VolumeSource other = obj as VolumeSource;
            if (other != null)
            {
                return Equals(other);
            }
            return false;
        }

        /// <summary>
        /// Case for a directory of images; the path is kept in a hidden field and exposed as dir,
        /// with a proxy giving the debugger the same view.
        /// </summary>
        [Serializable]
        [DebuggerTypeProxy(typeof(ImageStackProxy))]
        [DebuggerDisplay("{DebugDisplay(),nq}")]
        public class ImageStack : VolumeSource
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly string _dir;

            internal ImageStack(string _dir)
            {
                this._dir = _dir;
            }

            public string dir
            {
                get { return _dir; }
            }
        }

        /// <summary>
        /// Case for a single raw file path, exposed as Item.
        /// </summary>
        [Serializable]
        [DebuggerTypeProxy(typeof(RawFileProxy))]
        [DebuggerDisplay("{DebugDisplay(),nq}")]
        public class RawFile : VolumeSource
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly string item;

            internal RawFile(string item)
            {
                this.item = item;
            }

            public string Item
            {
                get { return item; }
            }
        }

        /// <summary>
        /// Debugger-only view of an ImageStack, showing just its directory instead of the raw
        /// fields.
        /// </summary>
        internal class ImageStackProxy
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal ImageStack _obj;

            public ImageStackProxy(ImageStack obj)
            {
                _obj = obj;
            }

            public string dir
            {
                get { return _obj._dir; }
            }
        }

        internal class RawFileProxy
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal RawFile _obj;

            public RawFileProxy(RawFile obj)
            {
                _obj = obj;
            }

            public string Item
            {
                get { return _obj.item; }
            }
        }
    }
    #endregion

    #region ImportModel
    /// <summary>
    /// Immutable import state: fields are internal and only read through the getters, so a changed
    /// state means building a new instance.
    /// </summary>
    [Serializable]
    [ModelType]
    public sealed class ImportModel : IEquatable<ImportModel>, IStructuralEquatable
    {
        internal FSharpOption<VolumeSource> sourceOption;
        internal FSharpOption<Aardvark.Volumes.VolumeInfo> volumeInfoOption;
        internal FSharpOption<string> outputFileOption;
        internal FSharpOption<double> progressOption;
        internal FSharpOption<string> completedOption;
        internal V3i customSizeValue;
        internal bool importedFlag;
        /// <summary>
        /// Pool of background work producing ImportMessage values; it takes part in equality like
        /// every other field.
        /// </summary>
        internal ThreadPool<ImportMessage> threadPool;

        public FSharpOption<VolumeSource> source
        {
            get { return sourceOption; }
        }

        public FSharpOption<Aardvark.Volumes.VolumeInfo> volumeInfo
        {
            get { return volumeInfoOption; }
        }

        public FSharpOption<string> outputFile
        {
            get { return outputFileOption; }
        }

        public FSharpOption<double> progress
        {
            get { return progressOption; }
        }

        public FSharpOption<string> completed
        {
            get { return completedOption; }
        }

        public V3i customSize
        {
            get { return customSizeValue; }
        }

        public bool imported
        {
            get { return importedFlag; }
        }

        public ThreadPool<ImportMessage> threads
        {
            get { return threadPool; }
        }

        /// <summary>
        /// Stores every argument as given, with no validation or copying; None options mean that
        /// part of the import is not known yet.
        /// </summary>
        public ImportModel(FSharpOption<VolumeSource> source, FSharpOption<Aardvark.Volumes.VolumeInfo> volumeInfo, FSharpOption<string> outputFile, FSharpOption<double> progress, FSharpOption<string> completed, V3i customSize, bool imported, ThreadPool<ImportMessage> threads)
        {
            sourceOption = source;
            volumeInfoOption = volumeInfo;
            outputFileOption = outputFile;
            progressOption = progress;
            completedOption = completed;
            customSizeValue = customSize;
            importedFlag = imported;
            threadPool = threads;
        }

        public override string ToString()
        {
            return ExtraTopLevelOperators.PrintFormatToString(
                new PrintfFormat<FSharpFunc<ImportModel, string>, Unit, string, string, ImportModel>("%+A")).Invoke(this);
        }

        /// <summary>
        /// Hashing is delegated to ImportModelOps.HashModel with the given comparer.
        /// </summary>
        public int GetHashCode(IEqualityComparer comp)
        {
            return ImportModelOps.HashModel(comp, this, null);
        }

        public sealed override int GetHashCode()
        {
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        /// <summary>
        /// This comparer-aware overload delegates to ImportModelOps.ModelsEqual, while the
        /// overloads below compare the fields directly.
        /// </summary>
        public bool Equals(object obj, IEqualityComparer comp)
        {
            ImportModel other = obj as ImportModel;
            if (other != null)
            {
                return ImportModelOps.ModelsEqual(this, other, comp, null);
            }
            return false;
        }

        public bool Equals(ImportModel obj)
        {
            if (obj == null)
            {
                return false;
            }
            // Field-by-field comparison with F#'s equivalence-relation equality, under which NaN
            // equals NaN, so two models both holding a NaN progress still compare equal; imported
            // is compared directly as a bool.
            return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(sourceOption, obj.sourceOption)
                && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(volumeInfoOption, obj.volumeInfoOption)
                && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(outputFileOption, obj.outputFileOption)
                && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(progressOption, obj.progressOption)
                && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(completedOption, obj.completedOption)
                && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(customSizeValue, obj.customSizeValue)
                && importedFlag == obj.importedFlag
                && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(threadPool, obj.threadPool);
        }

        /// <summary>
        /// Non-ImportModel or null arguments are unequal; others go through the field-wise
        /// comparison above.
        /// </summary>
        public sealed override bool Equals(object obj)
        {
            ImportModel other = obj as ImportModel;
            if (other != null)
            {
                return Equals(other);
            }
            return false;
        }
    }
    #endregion
}
