/*
 * Keeps one JSON serializer and its settings, all set once by the static constructor, plus two F#
 * closures that pickle a Coord as five named double values. CoordWriter writes density, r, g, b
 * and opacity through a shared double pickler, and CoordReader reads them back in the same order
 * to rebuild the Coord, so the two lists must change together.
 */
using System;
using Aardvark.Base;
using Aardvark.Volumes;
using MBrace.FsPickler;
using MBrace.FsPickler.Json;
using Microsoft.FSharp.Core;

namespace App.TextureAtlas
{
    internal static class SerializationSetup
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        internal static readonly JsonSerializer Serializer;

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        internal static readonly FSharpOption<bool> PreserveObjectRefs;

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        internal static readonly FSharpOption<bool> EmitTypeNames;

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        internal static readonly FSharpOption<ITypeNameConverter> TypeNameConverter;

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        internal static readonly FSharpOption<IPicklerResolver> PicklerResolver;

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        internal static int ConfigVersion;

        /// <summary>
        /// Runs once, before any static member is first used, so Serializer and the option fields
        /// are already set when a caller reads them.
        /// </summary>
        static SerializationSetup()
        {
            PreserveObjectRefs = FSharpOption<bool>.Some(value: true);
            EmitTypeNames = FSharpOption<bool>.Some(value: true);
            // A null F# option is None, so no type name converter and no pickler resolver are
            // given here.
            TypeNameConverter = null;
            PicklerResolver = null;
            // The serializer takes its four optional arguments from fields on TransferFunction,
            // not from the fields assigned just above.
            Serializer = new JsonSerializer(TransferFunction.OptionalFlag, TransferFunction.SecondaryOptionalFlag, TransferFunction.OptionalTypeNameConverter, TransferFunction.OptionalPicklerResolver);
        }

        [Serializable]
        internal sealed class CoordWriter : OptimizedClosures.FSharpFunc<WriteState, Coord, Unit>
        {
            public Pickler<double> ValuePickler;

            [System.Diagnostics.DebuggerNonUserCode]
            internal CoordWriter(Pickler<double> valuePickler)
            {
                this.ValuePickler = valuePickler;
            }

            /// <summary>
            /// C3f channels are single-precision and are widened to double for the shared pickler;
            /// returning null yields the F# unit value.
            /// </summary>
            public override Unit Invoke(WriteState ws, Coord c)
            {
                ValuePickler.Write(ws, "density", c.density);
                ValuePickler.Write(ws, "r", c.color.R);
                ValuePickler.Write(ws, "g", c.color.G);
                ValuePickler.Write(ws, "b", c.color.B);
                ValuePickler.Write(ws, "opacity", c.opacity);
                return null;
            }
        }

        [Serializable]
        internal sealed class CoordReader : FSharpFunc<ReadState, Coord>
        {
            public Pickler<double> ValuePickler;

            [System.Diagnostics.DebuggerNonUserCode]
            internal CoordReader(Pickler<double> valuePickler)
            {
                this.ValuePickler = valuePickler;
            }

            /// <summary>
            /// Reads the five names in the order CoordWriter writes them; data written with other
            /// names or another order will not read back into a Coord.
            /// </summary>
            public override Coord Invoke(ReadState rs)
            {
                double density = ValuePickler.Read(rs, "density");
                double red = ValuePickler.Read(rs, "r");
                double green = ValuePickler.Read(rs, "g");
                double blue = ValuePickler.Read(rs, "b");
                double opacity = ValuePickler.Read(rs, "opacity");
                return new Coord(density, new C3f(red, green, blue), opacity);
            }
        }
    }
}
