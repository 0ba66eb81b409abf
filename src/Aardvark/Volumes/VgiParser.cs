/*
 * Parses single lines of a volume header into an F# four-way choice: a bit depth, a
 * three-component size, a bare file name, or the empty case. ParseValueLine tries the bit-depth
 * pattern first and otherwise hands the line to ParseSizeOrName, which tries size before name. The
 * formats map turns a parsed bit depth into a grayscale pixel format.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Aardvark.Base;
using System.IO;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;

namespace Aardvark.Volumes
{
    static class VgiParser
    {
        /// <summary>
        /// Patterns are anchored and case-sensitive, so the key must fill the whole line in exactly
        /// this casing.
        /// </summary>
        internal static readonly Regex bitsPerElementRx = new Regex(@"^bitsperelement[ \t]*\=[ \t]*(?<data>[0-9]+)$");
        internal static readonly Regex sizeRx = new Regex(@"^size[ \t]*\=[ \t]*(?<data>[0-9 ]+)$");
        internal static readonly Regex nameRx = new Regex(@"^Name[ \t]*\=[ \t]*(?<data>.+)$");

        /// <summary>
        /// Only 8, 16 and 32 bits have a format; any other bit depth has no entry.
        /// </summary>
        internal static readonly FSharpMap<int, PixFormat> formats = new FSharpMap<int, PixFormat>(new[]
        {
            Tuple.Create(8, PixFormat.ByteGray),
            Tuple.Create(16, PixFormat.UShortGray),
            Tuple.Create(32, PixFormat.UIntGray),
        });

        internal static FSharpChoice<int, V3i, string, Unit> ParseSizeOrName(string str, Unit unitVar)
        {
            {   
                var m2 = sizeRx.Match(str);
                // A line that matches the size pattern but lacks three valid integers returns the
                // empty choice here and is never tried as a name.
                if (m2.Success)
                {
                    // Splitting on single spaces makes a double space an empty piece that fails to
                    // parse, so "size = 64  64 32" gives the empty choice while "size = 64 64 32"
                    // gives (64, 64, 32).
                    var coords = m2.Groups["data"].Value.Trim().Split(' ').Select(str =>
                    {
                        var o = 0;
                        return new Tuple<bool, int>(Int32.TryParse(str, out o), o);
                    }).ToArray();
                    if(coords.Length >= 3 && coords.All(t => t.Item1))
                    {
                        var arr = coords.Select(t => t.Item2).ToArray();
                        return FSharpChoice<int, V3i, string, Unit>.NewChoice2Of4(new V3i(arr));
                    }
                    else
                        return FSharpChoice<int, V3i, string, Unit>.NewChoice4Of4(null);
                }
            }

            {
                var m = nameRx.Match(str);
                if (m.Success)
                {
                    // Slashes become the platform separator before the last segment is taken, so
                    // "Name = data/vol.raw" yields "vol.raw".
                    return FSharpChoice<int, V3i, string, Unit>.NewChoice3Of4(
                        Path.GetFileName(
                            m.Groups["data"].Value.Replace('/', Path.DirectorySeparatorChar)
                        )
                    );
                }
            }
            return FSharpChoice<int, V3i, string, Unit>.NewChoice4Of4(null);
        }

        internal static FSharpChoice<int, V3i, string, Unit> ParseValueLine(string str)
        {
            var m = bitsPerElementRx.Match(str);
            if (m.Success)
                return FSharpChoice<int, V3i, string, Unit>.NewChoice1Of4(int.Parse(m.Groups["data"].Value));

            return ParseSizeOrName(str, null);
        }
    }

}
