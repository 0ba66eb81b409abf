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

        public bool Equals(Coord obj) => !(obj is null) && densityField.Equals(obj.densityField) && colorField.Equals(obj.colorField) && opacityField.Equals(obj.opacityField);

        public override bool Equals(object obj) => Equals(obj as Coord);

        public bool Equals(object obj, IEqualityComparer comp) => Equals(obj as Coord);

        public override int GetHashCode() => -1640531527 + (densityField.GetHashCode() + ((colorField.GetHashCode() << 6) + (opacityField.GetHashCode() >> 2)));

        public int GetHashCode(IEqualityComparer comp) => GetHashCode();

        public override string ToString() => string.Format(System.Globalization.CultureInfo.InvariantCulture, "{{ density = {0}; color = {1}; opacity = {2} }}", densityField, colorField, opacityField);
    }
}
