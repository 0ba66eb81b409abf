using System;
using System.Collections;
using Aardvark.Base;
using Microsoft.FSharp.Core;

namespace Aardvark.Volumes
{
    /// <summary>
    /// One transfer-function control point: at the given density the volume shows this colour with
    /// this opacity. Equality and hashing compare density, color and opacity.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    [MBrace.FsPickler.CustomPickler]
    public sealed class Coord : IEquatable<Coord>, IStructuralEquatable
    {
        internal double densityField;

        internal C3f colorField;

        internal double opacityField;

        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public double density => densityField;

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public C3f color => colorField;

        [CompilationMapping(SourceConstructFlags.Field, 2)]
        public double opacity => opacityField;

        public Coord(double density, C3f color, double opacity)
        {
            densityField = density;
            colorField = color;
            opacityField = opacity;
        }

        /// <summary>FsPickler writes a point as five named doubles: density, r, g, b, opacity.</summary>
        public static MBrace.FsPickler.Pickler<Coord> CreatePickler(MBrace.FsPickler.IPicklerResolver resolver)
        {
            var value = resolver.Resolve<double>();
            var reader = new App.TextureAtlas.SerializationSetup.CoordReader(value);
            var writer = new App.TextureAtlas.SerializationSetup.CoordWriter(value);
            // FsPickler's Pickler.FromPrimitives is an F# extension member; C# reaches it by its compiled name.
            var fromPrimitives = typeof(MBrace.FsPickler.Pickler).Assembly.GetType("MBrace.FsPickler.ExtensionMethods")
                .GetMethod("Pickler.FromPrimitives.Static").MakeGenericMethod(typeof(Coord));
            return (MBrace.FsPickler.Pickler<Coord>)fromPrimitives.Invoke(null, new object[] { reader, writer, null, null, null, null });
        }

        public bool Equals(Coord obj) => !(obj is null) && densityField.Equals(obj.densityField) && colorField.Equals(obj.colorField) && opacityField.Equals(obj.opacityField);

        public override bool Equals(object obj) => Equals(obj as Coord);

        public bool Equals(object obj, IEqualityComparer comp) => Equals(obj as Coord);

        public override int GetHashCode() => -1640531527 + (densityField.GetHashCode() + ((colorField.GetHashCode() << 6) + (opacityField.GetHashCode() >> 2)));

        public int GetHashCode(IEqualityComparer comp) => GetHashCode();

        public override string ToString() => string.Format(System.Globalization.CultureInfo.InvariantCulture, "{{ density = {0}; color = {1}; opacity = {2} }}", densityField, colorField, opacityField);
    }
}
