using System;
using System.Collections;
using System.Diagnostics;
using Microsoft.FSharp.Core;
using Aardvark.Volumes;

namespace Velvilio.Importer
{
    public static class VolumeImportApi
    {
        public static ImportResult import(FSharpOption<ImportConfig> config, VolumeSource source, VolumeTarget target, FSharpFunc<double, Unit> progress, Quota quota)
        {
            // A null config option falls back to ImportConfigModule.empty, so every field not set
            // below comes from the empty configuration.
            var defaults = OptionModule.DefaultValue(ImportConfigModule.empty, config);

            var outputFile = target.@file;

            ImportConfig c;
            // Only the input path depends on the source case; the output path always comes from
            // the target, the quota from the caller, and every other ImportConfig field is copied
            // unchanged from the defaults.
            if (source is VolumeSource.RawFile rawFile)
            {
                c = new ImportConfig(defaults.proposePlaceholder, defaults.tileSource, defaults.generateMipMaps, rawFile.@file, outputFile, defaults.storeCache, defaults.nameOverload, quota);
            }
            else
            {
                // Any source that is not RawFile is taken to be Slices; this holds because the
                // internal VolumeSource constructor keeps the cases to these two.
                var slices = (VolumeSource.Slices)source;
                c = new ImportConfig(defaults.proposePlaceholder, defaults.tileSource, defaults.generateMipMaps, slices.folderPath, outputFile, defaults.storeCache, defaults.nameOverload, quota);
            }

            return CLI.run(c, progress);
        }

        private static int CombineHash(int seed, int valueHash)
        {
            // Mixes a case seed into a value hash with unchecked int arithmetic, so overflow
            // wraps. For example, seed 1 adds (1 << 6) + (1 >> 2) = 64 on top of the constant and
            // valueHash, while seed 0 adds nothing.
            return -1640531527 + (valueHash + ((seed << 6) + (seed >> 2)));
        }

        private static int StringHash(string value)
        {
            // A null string hashes to 0, so two null paths in the same case get the same hash,
            // which matches Equals treating them as equal.
            return value == null ? 0 : value.GetHashCode();
        }

        [Serializable]
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        public abstract class VolumeSource : IEquatable<VolumeSource>, IStructuralEquatable, IComparable<VolumeSource>, IComparable, IStructuralComparable
        {
            /// <summary>
            /// The internal constructor stops outside assemblies from adding cases, so Tag,
            /// CompareTo, Equals and GetHashCode only need to handle Slices and RawFile.
            /// </summary>
            internal VolumeSource()
            {
            }

            public static VolumeSource NewSlices(string _folderPath)
            {
                return new Slices(_folderPath);
            }

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public bool IsSlices
            {
                get { return this is Slices; }
            }

            public static VolumeSource NewRawFile(string _file)
            {
                return new RawFile(_file);
            }

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public bool IsRawFile
            {
                get { return this is RawFile; }
            }

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public int Tag
            {
                // Slices is 0 and RawFile is 1. CompareTo orders by this value first, so every
                // Slices sorts before every RawFile.
                get { return this is RawFile ? 1 : 0; }
            }

            internal object __DebugDisplay()
            {
                return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<VolumeSource, string>, Unit, string, string, string>("%+0.8A")).Invoke(this);
            }

            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<VolumeSource, string>, Unit, string, string, VolumeSource>("%+A")).Invoke(this);
            }

            public int CompareTo(VolumeSource obj)
            {
                // A non-null instance sorts after null.
                if (obj == null) return 1;

                var thisTag = Tag;
                var otherTag = obj.Tag;
                // Gives -1 or 1 here, because the only tags are 0 and 1.
                if (thisTag != otherTag) return thisTag - otherTag;

                if (this is Slices slices)
                    return string.CompareOrdinal(slices._folderPath, ((Slices)obj)._folderPath);

                return string.CompareOrdinal(((RawFile)this)._file, ((RawFile)obj)._file);
            }

            public int CompareTo(object obj)
            {
                // Casting an object that is not a VolumeSource throws InvalidCastException, and a
                // null argument reaches the typed overload and returns 1.
                return CompareTo((VolumeSource)obj);
            }

            public int CompareTo(object obj, IComparer comp)
            {
                // The comparer is ignored, so paths are always compared ordinally.
                return CompareTo((VolumeSource)obj);
            }

            public int GetHashCode(IEqualityComparer comp)
            {
                if (this is Slices slices)
                    return CombineHash(0, StringHash(slices._folderPath));

                return CombineHash(1, StringHash(((RawFile)this)._file));
            }

            public sealed override int GetHashCode()
            {
                return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            public bool Equals(object obj, IEqualityComparer comp)
            {
                // The equality comparer is ignored; the result is the same as the typed Equals,
                // and a non-VolumeSource argument gives false.
                return Equals(obj as VolumeSource);
            }

            public bool Equals(VolumeSource obj)
            {
                if (obj == null) return false;
                // Checking the tag first makes the casts below safe, because both instances are
                // then the same case.
                if (Tag != obj.Tag) return false;

                if (this is Slices slices)
                    return string.Equals(slices._folderPath, ((Slices)obj)._folderPath);

                return string.Equals(((RawFile)this)._file, ((RawFile)obj)._file);
            }

            public sealed override bool Equals(object obj)
            {
                var other = obj as VolumeSource;
                if (other != null) return Equals(other);
                return false;
            }

            [Serializable]
            [DebuggerTypeProxy(typeof(SlicesDebugView))]
            [DebuggerDisplay("{__DebugDisplay(),nq}")]
            public class Slices : VolumeSource
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly string _folderPath;

                internal Slices(string _folderPath)
                {
                    this._folderPath = _folderPath;
                }

                public string folderPath
                {
                    get { return _folderPath; }
                }
            }

            [Serializable]
            [DebuggerTypeProxy(typeof(RawFileDebugView))]
            [DebuggerDisplay("{__DebugDisplay(),nq}")]
            public class RawFile : VolumeSource
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly string _file;

                internal RawFile(string _file)
                {
                    this._file = _file;
                }

                public string @file
                {
                    get { return _file; }
                }
            }

            internal class SlicesDebugView
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal Slices _obj;

                public SlicesDebugView(Slices obj)
                {
                    _obj = obj;
                }

                public string folderPath
                {
                    get { return _obj._folderPath; }
                }
            }

            internal class RawFileDebugView
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal RawFile _obj;

                public RawFileDebugView(RawFile obj)
                {
                    _obj = obj;
                }

                public string @file
                {
                    get { return _obj._file; }
                }
            }
        }

        [Serializable]
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        public sealed class VolumeTarget : IEquatable<VolumeTarget>, IStructuralEquatable, IComparable<VolumeTarget>, IComparable, IStructuralComparable
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly string _file;

            public static VolumeTarget NewStoreFile(string _file)
            {
                return new VolumeTarget(_file);
            }

            internal VolumeTarget(string _file)
            {
                this._file = _file;
            }

            public string @file
            {
                get { return _file; }
            }

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public int Tag
            {
                get { return 0; }
            }

            internal object __DebugDisplay()
            {
                return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<VolumeTarget, string>, Unit, string, string, string>("%+0.8A")).Invoke(this);
            }

            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<VolumeTarget, string>, Unit, string, string, VolumeTarget>("%+A")).Invoke(this);
            }

            public int CompareTo(VolumeTarget obj)
            {
                if (obj == null) return 1;
                // Ordinal comparison of paths; with a single case there is no tag step.
                return string.CompareOrdinal(_file, obj._file);
            }

            public int CompareTo(object obj)
            {
                return CompareTo((VolumeTarget)obj);
            }

            public int CompareTo(object obj, IComparer comp)
            {
                return CompareTo((VolumeTarget)obj);
            }

            public int GetHashCode(IEqualityComparer comp)
            {
                // The seed is always 0 because VolumeTarget has only one case.
                return CombineHash(0, StringHash(_file));
            }

            public override int GetHashCode()
            {
                return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            public bool Equals(object obj, IEqualityComparer comp)
            {
                return Equals(obj as VolumeTarget);
            }

            public bool Equals(VolumeTarget obj)
            {
                if (obj == null) return false;
                return string.Equals(_file, obj._file);
            }

            public override bool Equals(object obj)
            {
                var other = obj as VolumeTarget;
                if (other != null) return Equals(other);
                return false;
            }
        }

        [Serializable]
        public sealed class Quota : IEquatable<Quota>, IStructuralEquatable, IComparable<Quota>, IComparable, IStructuralComparable
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal double processorCount;

            public double processors
            {
                get { return processorCount; }
            }

            public Quota(double processors)
            {
                processorCount = processors;
            }

            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<Quota, string>, Unit, string, string, Quota>("%+A")).Invoke(this);
            }

            public int CompareTo(Quota obj)
            {
                if (obj == null) return 1;
                return CompareTo(obj, LanguagePrimitives.GenericComparer);
            }

            public int CompareTo(object obj)
            {
                return CompareTo((Quota)obj);
            }

            public int CompareTo(object obj, IComparer comp)
            {
                var other = (Quota)obj;
                // A null argument gives 1, the same as the typed CompareTo.
                if (other == null) return 1;

                var a = processorCount;
                var b = other.processorCount;
                if (a < b) return -1;
                if (a > b) return 1;
                // This is reached only when one value is NaN, since the three comparisons above
                // are then all false. The generic comparer decides the order in that case.
                if (a == b) return 0;
                return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, a, b);
            }

            public int GetHashCode(IEqualityComparer comp)
            {
                // The hash comes from the generic F# hash of the double, combined with seed 0.
                return CombineHash(0, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, processorCount));
            }

            public override int GetHashCode()
            {
                return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            public bool Equals(object obj, IEqualityComparer comp)
            {
                var other = obj as Quota;
                if (other == null) return false;
                // Plain == treats NaN as unequal to itself, so two NaN quotas are unequal here but
                // equal through the typed Equals below.
                return processorCount == other.processorCount;
            }

            public bool Equals(Quota obj)
            {
                if (obj == null) return false;

                var a = processorCount;
                var b = obj.processorCount;
                // NaN never equals itself under ==, so the check below makes two NaN processor
                // counts compare equal.
                if (a == b) return true;
                if (double.IsNaN(a)) return double.IsNaN(b);
                return false;
            }

            public override bool Equals(object obj)
            {
                var other = obj as Quota;
                if (other != null) return Equals(other);
                return false;
            }
        }
    }
}
