using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Aardvark.Base;
using Microsoft.FSharp.Core;

namespace Aardvark.Volumes
{
    /// <summary>Where the voxels of a volume lie: one raw file (x fastest, then y, then z) or one image file per z slice.</summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public abstract class VolumeDataSource : IEquatable<VolumeDataSource>
    {
        public static class Tags
        {
            public const int Raw = 0;
            public const int Slices = 1;
        }

        public abstract int Tag { get; }

        [Serializable]
        public sealed class Raw : VolumeDataSource
        {
            internal readonly string item;
            internal Raw(string file) { item = file; }
            public string Item => item;
            public override int Tag => Tags.Raw;
        }

        [Serializable]
        public sealed class Slices : VolumeDataSource
        {
            internal readonly string[] item;
            internal Slices(string[] files) { item = files; }
            public string[] Item => item;
            public override int Tag => Tags.Slices;
        }

        public static VolumeDataSource NewRaw(string file) => new Raw(file);
        public static VolumeDataSource NewSlices(string[] files) => new Slices(files);

        public bool Equals(VolumeDataSource o)
        {
            if (o is null || o.Tag != Tag) return false;
            if (this is Raw r) return r.item == ((Raw)o).item;
            return ((IStructuralEquatable)((Slices)this).item).Equals(((Slices)o).item, StructuralComparisons.StructuralEqualityComparer);
        }

        public override bool Equals(object o) => Equals(o as VolumeDataSource);
        public override int GetHashCode() => this is Raw r ? (r.item ?? "").GetHashCode() : ((IStructuralEquatable)((Slices)this).item).GetHashCode(StructuralComparisons.StructuralEqualityComparer);
    }

    /// <summary>A volume to import: its source, voxel format and size.</summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class VolumeInfo : IEquatable<VolumeInfo>
    {
        internal VolumeDataSource sourceField;
        internal PixFormat formatField;
        internal V3i sizeField;

        public VolumeInfo(VolumeDataSource source, PixFormat format, V3i size)
        {
            sourceField = source;
            formatField = format;
            sizeField = size;
        }

        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public VolumeDataSource Source => sourceField;
        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public PixFormat Format => formatField;
        [CompilationMapping(SourceConstructFlags.Field, 2)]
        public V3i Size => sizeField;

        public bool Equals(VolumeInfo o) => !(o is null) && sourceField.Equals(o.sourceField) && formatField.Equals(o.formatField) && sizeField.Equals(o.sizeField);
        public override bool Equals(object o) => Equals(o as VolumeInfo);
        public override int GetHashCode() => -1640531527 + (sourceField.GetHashCode() + ((formatField.GetHashCode() << 6) + (sizeField.GetHashCode() >> 2)));
        public override string ToString() => string.Format("{{ Source = {0}; Format = {1}; Size = {2} }}", sourceField.Tag == 0 ? ((VolumeDataSource.Raw)sourceField).Item : "slices", formatField, sizeField);
    }

    [CompilationMapping(SourceConstructFlags.Module)]
    public static class VolumeInfoModule
    {
        /// <summary>The names of image files that a folder of slices is read from.</summary>
        public const string ImageFilePattern = @".*\.(tiff|tif|jpg|jpeg|png|tga)$";

        /// <summary>
        /// The image files of dir whose names match pattern, in name order, as slices; format and
        /// slice size come from the first image. None when no file matches or it cannot be read.
        /// </summary>
        public static FSharpOption<VolumeInfo> tryOfFolder(string dir, string pattern)
        {
            try
            {
                var rx = new Regex(pattern);
                var files = Directory.GetFiles(dir).Where(f => rx.IsMatch(Path.GetFileName(f))).OrderBy(f => f, StringComparer.Ordinal).ToArray();
                if (files.Length == 0) return null;
                var first = PixImage.Load(files[0]);
                return FSharpOption<VolumeInfo>.Some(new VolumeInfo(VolumeDataSource.NewSlices(files), first.PixFormat, new V3i(first.Size.X, first.Size.Y, files.Length)));
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// A raw file of the given size: the element type (8, 16 or 32 bit unsigned, gray) follows
        /// from the file length. None when the length is not size times 1, 2 or 4 bytes.
        /// </summary>
        public static FSharpOption<VolumeInfo> tryOfFileWithSize(V3i size, FileInfo file)
        {
            if (!file.Exists || size.X <= 0 || size.Y <= 0 || size.Z <= 0) return null;
            var count = (long)size.X * size.Y * size.Z;
            if (file.Length % count != 0L) return null;
            var valueSize = (int)(file.Length / count);
            var matcher = new VglParser.ValueSizeMatcher(valueSize);
            var type = new[] { typeof(byte), typeof(ushort), typeof(uint) }.FirstOrDefault(t => matcher.Invoke(t));
            if (type == null) return null;
            return FSharpOption<VolumeInfo>.Some(new VolumeInfo(VolumeDataSource.NewRaw(file.FullName), new PixFormat(type, Col.Format.Gray), size));
        }

        /// <summary>
        /// A raw file described by a .vgi or .vgl file: either the descriptor itself, or one with the
        /// same name beside the raw file. None without a usable descriptor.
        /// </summary>
        public static FSharpOption<VolumeInfo> tryOfFileInfo(FileInfo file)
        {
            var ext = file.Extension.ToLowerInvariant();
            if (ext == ".vgi") return tryOfVgi(file);
            if (ext == ".vgl") return tryOfVgl(file);
            foreach (var d in new[] { ".vgi", ".vgl" })
            {
                var desc = new FileInfo(Path.ChangeExtension(file.FullName, d));
                if (desc.Exists)
                {
                    var r = d == ".vgi" ? tryOfVgi(desc) : tryOfVgl(desc);
                    if (r != null) return r;
                }
            }
            return null;
        }

        /// <summary>
        /// A .vgi file: "bitsperelement = 8|16|32", "size = X Y Z" and "Name = file" lines; without
        /// a name the raw file has the .vgi file's name with .raw or .vol.
        /// </summary>
        internal static FSharpOption<VolumeInfo> tryOfVgi(FileInfo vgi)
        {
            if (!vgi.Exists) return null;
            FSharpOption<int> bits = null;
            FSharpOption<V3i> size = null;
            FSharpOption<string> name = null;
            foreach (var line in File.ReadAllLines(vgi.FullName).Select(l => l.Trim()))
            {
                var c = VgiParser.ParseValueLine(line);
                if (c is FSharpChoice<int, V3i, string, Unit>.Choice1Of4 b && bits == null) bits = FSharpOption<int>.Some(b.Item);
                else if (c is FSharpChoice<int, V3i, string, Unit>.Choice2Of4 s && size == null) size = FSharpOption<V3i>.Some(s.Item);
                else if (c is FSharpChoice<int, V3i, string, Unit>.Choice3Of4 n && name == null) name = FSharpOption<string>.Some(n.Item);
            }
            if (size == null || bits == null) return null;
            var format = VgiParser.formats.TryFind(bits.Value);
            if (format == null) return null;
            var candidates = name != null
                ? new[] { Path.Combine(vgi.DirectoryName, name.Value) }
                : new[] { Path.ChangeExtension(vgi.FullName, ".raw"), Path.ChangeExtension(vgi.FullName, ".vol") };
            var raw = candidates.Select(p => new FileInfo(p)).FirstOrDefault(f => f.Exists);
            if (raw == null) return null;
            var s3 = size.Value;
            var bytes = (long)s3.X * s3.Y * s3.Z * (bits.Value / 8);
            if (raw.Length < bytes) return null;
            return FSharpOption<VolumeInfo>.Some(new VolumeInfo(VolumeDataSource.NewRaw(raw.FullName), format.Value, s3));
        }

        static readonly Regex vglSizeRx = new Regex("[Ss]ize=\"(?<data>[0-9 ]+)\"");
        static readonly Regex vglTypeRx = new Regex("[Dd]ata[Tt]ype=\"(?<data>[A-Za-z0-9]+)\"");
        static readonly Regex vglFileRx = new Regex("[Ff]ile[Nn]ame=\"(?<data>[^\"]+)\"");

        /// <summary>
        /// A .vgl file: the first nonzero size="X Y Z C" attribute, the channels giving the colour
        /// format, the first fileName="..." beside it whose length fits, and the element type from
        /// dataType="uint8|uint16|uint32" or else from the file length.
        /// </summary>
        internal static FSharpOption<VolumeInfo> tryOfVgl(FileInfo vgl)
        {
            if (!vgl.Exists) return null;
            var text = File.ReadAllText(vgl.FullName);
            var size = VglParser.MatchAll(vglSizeRx, 0, text).Select(m => VglParser.NonZeroV4iParser.Instance.Invoke(m)).FirstOrDefault(o => o != null);
            if (size == null) return null;
            var s = size.Value;
            var format = VglParser.tryGetFormat(s.W);
            if (format == null) return null;
            var count = (long)s.X * s.Y * s.Z * s.W;
            var locate = new VglParser.MatchedFileLocator(vgl, count);
            var file = VglParser.MatchAll(vglFileRx, 0, text).Select(m => locate.Invoke(m)).FirstOrDefault(o => o != null);
            if (file == null) return null;
            var type = VglParser.MatchAll(vglTypeRx, 0, text).Select(m => VglParser.tryGetType(m.Groups["data"].Value)).FirstOrDefault(o => o != null);
            Type t;
            if (type != null) t = type.Value;
            else
            {
                var matcher = new VglParser.ValueSizeMatcher((int)(file.Value.Length / count));
                t = new[] { typeof(byte), typeof(ushort), typeof(uint) }.FirstOrDefault(x => matcher.Invoke(x));
                if (t == null) return null;
            }
            return FSharpOption<VolumeInfo>.Some(new VolumeInfo(VolumeDataSource.NewRaw(file.Value.FullName), new PixFormat(t, format.Value), s.XYZ));
        }
    }
}
