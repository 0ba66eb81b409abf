/*
 * Helpers for reading a volume description: they turn text tokens into a value type, a
 * four-integer vector or a color format, enumerate regex matches, and supply F# function objects
 * that filter matches. Each try-helper returns an F# option, where null stands for None. The
 * FSharpFunc subclasses can be passed to F# code as ordinary functions, carrying their parameters
 * in fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Aardvark.Base;
using System.IO;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;
using Microsoft.FSharp.Core;

namespace Aardvark.Volumes
{
    static class VglParser
    {
        internal static FSharpOption<Type> tryGetType(string str)
        {
            // Matching is case-insensitive, so "UInt16" maps to ushort; unknown names give None.
            switch (str.ToLower())
            {
                case "uint32": return FSharpOption<Type>.Some(typeof(uint));
                case "uint16": return FSharpOption<Type>.Some(typeof(ushort));
                case "uint8": return FSharpOption<Type>.Some(typeof(byte));
            };
            return null;
        }

        internal static FSharpOption<V4i> tryGetV4i(string str)
        {
            // Repeated spaces yield empty tokens that fail to parse, making the whole result None;
            // at least four integers are required.
            var result = str.Split(' ').Select(str2 =>
            {
                var o = 0;
                return new Tuple<bool, int>(Int32.TryParse(str2, out o), o);
            }).ToArray();

            if (result.Length >= 4 && result.All(t => t.Item1))
            {
                var arr = result.Select(t => t.Item2).ToArray();
                return FSharpOption<V4i>.Some(new V4i(arr));
            }
            else
                return null;
        }

        internal static FSharpOption<Col.Format> tryGetFormat(int c)
        {
            switch (c)
            {
                case 1: return FSharpOption<Col.Format>.Some(Col.Format.Gray);
                case 2: return FSharpOption<Col.Format>.Some(Col.Format.NormalUV);
                case 3: return FSharpOption<Col.Format>.Some(Col.Format.RGB);
                case 4: return FSharpOption<Col.Format>.Some(Col.Format.RGBA);
            };

            return null;
        }

        /// <summary>
        /// Each recursive call restarts the search just past the previous match, so matches never
        /// overlap and come out in order; "a1 a2" with pattern a\d yields both.
        /// </summary>
        internal static IEnumerable<Match> MatchAll(Regex rx, int offset, string str)
        {
            var m = rx.Match(str, offset, str.Length - offset);
            if (m.Success)
            {
                yield return m;
                foreach (var m2 in MatchAll(rx, m.Index + m.Length, str))
                    yield return m2;
            }
            else
            {
                yield break;
            }
        }

        internal sealed class NonZeroV4iParser : FSharpFunc<Match, FSharpOption<V4i>>
        {
            internal static readonly NonZeroV4iParser Instance = new NonZeroV4iParser();

            internal NonZeroV4iParser()
            {
            }

            public override FSharpOption<V4i> Invoke(Match m)
            {
                var value = tryGetV4i(m.Groups["data"].Value);
                // A vector of all zeros counts as absent, the same as unparseable text.
                if (value != null && value.Value != V4i.Zero)
                    return FSharpOption<V4i>.Some(value.Value);
                return null;
            }
        }

        internal sealed class MatchedFileLocator : FSharpFunc<Match, FSharpOption<FileInfo>>
        {
            public FileInfo fileInfo;
            public long expectedValueCount;

            internal MatchedFileLocator(FileInfo fileInfo, long expectedValueCount)
            {
                this.fileInfo = fileInfo;
                this.expectedValueCount = expectedValueCount;
            }

            public override FSharpOption<FileInfo> Invoke(Match m)
            {
                var name = Path.GetFileName(m.Groups["data"].Value.Replace('/', Path.DirectorySeparatorChar));
                var file = new FileInfo(Path.Combine(fileInfo.Directory.FullName, name));
                // The length check ties the file to the volume: with 64×64×64 = 262144 values, a
                // 524288-byte file passes (two bytes each), a 300000-byte file does not.
                if (file.Exists && file.Length > 0L && file.Length % expectedValueCount == 0L)
                    return FSharpOption<FileInfo>.Some(file);
                return null;
            }
        }

        internal sealed class ValueSizeMatcher : FSharpFunc<Type, bool>
        {
            public int valueSize;

            internal ValueSizeMatcher(int valueSize)
            {
                this.valueSize = valueSize;
            }

            public override bool Invoke(Type t)
            {
                // Compares the marshaled size in bytes, so a size of 2 accepts ushort and rejects
                // byte and uint.
                return Marshal.SizeOf(t) == valueSize;
            }
        }

    }

}
