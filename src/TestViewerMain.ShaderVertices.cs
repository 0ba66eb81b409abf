/*
 * Two fragment shaders are rebuilt at run time from serialized FShade quotations, alongside the
 * record types that serve as shader inputs and outputs. noDepth yields a quotation typed as Frag
 * and pickData one typed as MyPick. Each splices the shared ShaderBuilders.fragment builder and
 * the caller's Aardvark.Rendering.Effects.Vertex into its quotation. The static constructor
 * touches App.Rendering.DiffuseSamplers before either quotation is built, because both name that
 * type when deserializing. Each record gets its field order from CompilationMapping and its shader
 * binding from semantic attributes, and hashes and compares field by field through F#
 * LanguagePrimitives.
 */
using System;
using System.Collections;
using System.Diagnostics;
using Aardvark.Base;
using FShade;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Quotations;

#nullable disable

public static partial class TestViewerMain
{
  public static partial class Shader
  {
    /// <summary>
    /// Takes Aardvark.Rendering.Effects.Vertex, not the nested Shader.Vertex record below, and
    /// returns an untyped quotation cast to FSharpExpr&lt;Frag&gt;; the cast fails at run time if
    /// the deserialized body does not have type Frag.
    /// </summary>
    public static FSharpExpr<Frag> noDepth(Aardvark.Rendering.Effects.Vertex v)
    {
      ShaderBuilders.FragmentBuilder fragment = ShaderBuilders.fragment;
      // The serialized data refers to entries of the type array and the splice array by position,
      // so the order of both arrays must match the byte data exactly. The two builder splices and
      // the named value "v" are the live objects placed into the quotation.
      return FSharpExpr.Cast<Frag>(FSharpExpr.Deserialize40(typeof (App.Rendering.DiffuseSamplers), new Type[13]
      {
        typeof (ShaderBuilders.BaseBuilder),
        typeof (Unit),
        typeof (Frag),
        typeof (ShaderBuilders.FragmentBuilder),
        typeof (Aardvark.Rendering.Effects.Vertex),
        typeof (V4d),
        typeof (double),
        typeof (void),
        typeof (double),
        typeof (Tuple<,>),
        typeof (string),
        typeof (Tuple<,,,,>),
        typeof (int)
      }, Array.Empty<Type>(), new FSharpExpr[3]
      {
        FSharpExpr.ValueWithName<ShaderBuilders.FragmentBuilder>(ShaderBuilders.fragment, "builder@"),
        FSharpExpr.ValueWithName<ShaderBuilders.FragmentBuilder>(ShaderBuilders.fragment, "builder@"),
        FSharpExpr.ValueWithName<Aardvark.Rendering.Effects.Vertex>(v, "v")
      }, new byte[]
      {
        1, 1, 48, 1, 0, 1, 1, 49, 1, 5, 68, 101, 108, 97, 121, 1, 1, 50, 1, 1, 51, 1, 7, 117, 110, 105, 116, 86, 97, 114,
        1, 6, 82, 101, 116, 117, 114, 110, 1, 1, 52, 1, 1, 99, 1, 1, 53, 1, 1, 54, 1, 1, 56, 1, 1, 57, 1, 2, 49, 48,
        1, 2, 49, 49, 1, 2, 49, 50, 1, 10, 68, 101, 98, 117, 103, 82, 97, 110, 103, 101,
        1, 69, 70, 58, 92, 79, 117, 116, 79, 102, 67, 111, 114, 101, 86, 111, 108, 117, 109, 101, 115, 45, 115, 116, 114, 101, 97, 109, 105, 110, 103, 92, 115, 114, 99, 92, 86, 111, 108, 117, 109, 101, 86, 105, 101, 119, 101, 114, 83, 116, 101, 114, 101, 111, 92, 82, 117, 110, 84, 101, 115, 116, 86, 105, 101, 119, 101, 114, 46, 102, 115, 0,
        129, 112, 5, 0, 31, 0, 1, 1, 1, 1, 1, 1, 2, 2, 1, 0, 1, 0, 0, 0, 0, 0, 0, 3, 1, 1, 1, 2, 4, 1, 0, 0, 1, 3, 1, 2, 5, 1, 0, 0, 1, 2, 6, 1, 2, 2, 1, 0, 0, 0, 31, 5, 1, 1, 0, 0, 0, 0, 0, 7, 1, 1, 1, 2, 4, 1, 0, 0, 1, 3, 1, 2, 5, 1, 0, 1, 1, 0, 3, 4, 1, 0, 1, 0, 4, 8, 1, 9, 0, 1, 3, 1, 2, 8, 1, 0, 2, 0,
        1, 0, 26, 10, 1, 1, 1, 2, 11, 1, 0, 1, 1, 2, 11, 1, 0, 1, 1, 2, 11, 1, 0, 1, 1, 2, 11, 1, 0, 0, 0,
        1, 0, 14, 0, 255, 0, 0, 36, 192, 1, 1, 2, 12, 1, 0, 0, 0,
        1, 0, 14, 0, 255, 0, 0, 240, 63, 1, 1, 2, 12, 1, 0, 0, 0,
        1, 0, 14, 0, 255, 0, 0, 240, 63, 1, 1, 2, 12, 1, 0, 0, 0,
        1, 0, 14, 0, 255, 0, 0, 240, 63, 1, 1, 2, 12, 1, 0, 0, 0, 0, 0, 0, 0,
        1, 0, 8, 1, 1, 2, 13, 1, 1, 1, 2, 14, 1, 0, 1, 1, 2, 15, 1, 1, 1, 2, 14, 1, 0, 1, 1, 2, 16, 1, 0, 1, 1, 2, 16, 1, 0, 1, 1, 2, 16, 1, 0, 1, 1, 2, 16, 1, 0, 0, 0, 0,
        1, 0, 12, 17, 1, 1, 2, 14, 1, 0, 0, 0,
        1, 0, 8, 1, 1, 2, 15, 1, 1, 1, 2, 14, 1, 0, 1, 1, 2, 16, 1, 0, 1, 1, 2, 16, 1, 0, 1, 1, 2, 16, 1, 0, 1, 1, 2, 16, 1, 0, 0, 0,
        1, 0, 12, 18, 1, 1, 2, 14, 1, 0, 0, 0,
        1, 0, 20, 129, 17, 1, 1, 2, 16, 1, 0, 0, 0,
        1, 0, 20, 8, 1, 1, 2, 16, 1, 0, 0, 0,
        1, 0, 20, 129, 17, 1, 1, 2, 16, 1, 0, 0, 0,
        1, 0, 20, 16, 1, 1, 2, 16, 1, 0, 0, 0, 0, 0, 0
      }));
    }

    /// <summary>
    /// Built the same way as noDepth, with a shorter type table and its own byte data, but the
    /// result is cast to FSharpExpr&lt;MyPick&gt;, so the quotation body must produce a MyPick.
    /// </summary>
    public static FSharpExpr<MyPick> pickData(Aardvark.Rendering.Effects.Vertex v)
    {
      ShaderBuilders.FragmentBuilder fragment = ShaderBuilders.fragment;
      // As in noDepth, the positions in the nine-entry type array and the three splices are fixed
      // by the byte data that follows, so neither array can be reordered or trimmed on its own.
      return FSharpExpr.Cast<MyPick>(FSharpExpr.Deserialize40(typeof (App.Rendering.DiffuseSamplers), new Type[9]
      {
        typeof (ShaderBuilders.BaseBuilder),
        typeof (Unit),
        typeof (MyPick),
        typeof (ShaderBuilders.FragmentBuilder),
        typeof (Aardvark.Rendering.Effects.Vertex),
        typeof (Tuple<,>),
        typeof (string),
        typeof (Tuple<,,,,>),
        typeof (int)
      }, Array.Empty<Type>(), new FSharpExpr[3]
      {
        FSharpExpr.ValueWithName<ShaderBuilders.FragmentBuilder>(ShaderBuilders.fragment, "builder@"),
        FSharpExpr.ValueWithName<ShaderBuilders.FragmentBuilder>(ShaderBuilders.fragment, "builder@"),
        FSharpExpr.ValueWithName<Aardvark.Rendering.Effects.Vertex>(v, "v")
      }, new byte[]
      {
        1, 1, 48, 1, 0, 1, 1, 49, 1, 5, 68, 101, 108, 97, 121, 1, 1, 50, 1, 1, 51, 1, 7, 117, 110, 105, 116, 86, 97, 114,
        1, 6, 82, 101, 116, 117, 114, 110, 1, 1, 52, 1, 2, 119, 112, 1, 1, 53, 1, 1, 54, 1, 1, 55, 1, 1, 56,
        1, 10, 68, 101, 98, 117, 103, 82, 97, 110, 103, 101,
        1, 69, 70, 58, 92, 79, 117, 116, 79, 102, 67, 111, 114, 101, 86, 111, 108, 117, 109, 101, 115, 45, 115, 116, 114, 101, 97, 109, 105, 110, 103, 92, 115, 114, 99, 92, 86, 111, 108, 117, 109, 101, 86, 105, 101, 119, 101, 114, 83, 116, 101, 114, 101, 111, 92, 82, 117, 110, 84, 101, 115, 116, 86, 105, 101, 119, 101, 114, 46, 102, 115, 0,
        129, 12, 5, 0, 31, 0, 1, 1, 1, 1, 1, 1, 2, 2, 1, 0, 1, 0, 0, 0, 0, 0, 0, 3, 1, 1, 1, 2, 4, 1, 0, 0, 1, 3, 1, 2, 5, 1, 0, 0, 1, 2, 6, 1, 2, 2, 1, 0, 0, 0, 31, 5, 1, 1, 0, 0, 0, 0, 0, 7, 1, 1, 1, 2, 4, 1, 0, 0, 1, 3, 1, 2, 5, 1, 0, 1, 1, 0, 3, 4, 1, 0, 1, 0, 4, 8, 1, 9, 0, 1, 3, 1, 2, 8, 1, 0, 2, 0, 0, 0, 0,
        1, 0, 8, 1, 1, 2, 10, 1, 1, 1, 2, 11, 1, 0, 1, 1, 2, 12, 1, 1, 1, 2, 11, 1, 0, 1, 1, 2, 13, 1, 0, 1, 1, 2, 13, 1, 0, 1, 1, 2, 13, 1, 0, 1, 1, 2, 13, 1, 0, 0, 0, 0,
        1, 0, 12, 14, 1, 1, 2, 11, 1, 0, 0, 0,
        1, 0, 8, 1, 1, 2, 12, 1, 1, 1, 2, 11, 1, 0, 1, 1, 2, 13, 1, 0, 1, 1, 2, 13, 1, 0, 1, 1, 2, 13, 1, 0, 1, 1, 2, 13, 1, 0, 0, 0,
        1, 0, 12, 15, 1, 1, 2, 11, 1, 0, 0, 0,
        1, 0, 20, 129, 30, 1, 1, 2, 13, 1, 0, 0, 0,
        1, 0, 20, 8, 1, 1, 2, 13, 1, 0, 0, 0,
        1, 0, 20, 129, 30, 1, 1, 2, 13, 1, 0, 0, 0,
        1, 0, 20, 16, 1, 1, 2, 13, 1, 0, 0, 0, 0, 0, 0
      }));
    }

    /// <summary>
    /// Assigning and then reading DiffuseSamplers.SamplerSlot runs the static initialisation of App.Rendering.DiffuseSamplers before
    /// either shader quotation is built, since both pass that type to Deserialize40.
    /// </summary>
    static Shader()
    {
      App.Rendering.DiffuseSamplers.SamplerSlot = 0;
      _ = App.Rendering.DiffuseSamplers.SamplerSlot;
    }

    /// <summary>
    /// An F# record with two fields. The CompilationMapping attributes let F# reflection and FShade
    /// recover the field order (FragCoord = 0, TexCoord = 1).
    /// </summary>
    [CompilationMapping(SourceConstructFlags.RecordType), Serializable]
    public sealed class Vertex : IEquatable<Vertex>, IStructuralEquatable
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal V4d fragCoord;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal V2d texCoord;

      /// <summary>
      /// The intrinsic FragCoord attribute binds this field to the built-in fragment coordinate
      /// input rather than to a named varying.
      /// </summary>
      [InstrinsicAttributes.FragCoord]
      [CompilationMapping(SourceConstructFlags.Field, 0)]
      public V4d FragCoord
      {
        [DebuggerNonUserCode] get => this.fragCoord;
      }

      /// <summary>
      /// Bound through Aardvark's TexCoord semantic, so it is matched by semantic name to a texture
      /// coordinate produced by an earlier stage.
      /// </summary>
      [Aardvark.Rendering.TexCoord]
      [CompilationMapping(SourceConstructFlags.Field, 1)]
      public V2d TexCoord
      {
        [DebuggerNonUserCode] get => this.texCoord;
      }

      public Vertex(V4d fragCoord, V2d texCoord)
      {
        this.fragCoord = fragCoord;
        this.texCoord = texCoord;
      }

      /// <summary>
      /// "%+A" makes F# structural printing list each field with its name, e.g. { FragCoord = ...;
      /// TexCoord = ... }.
      /// </summary>
      public override string ToString()
      {
        return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<Vertex, string>>(new PrintfFormat<FSharpFunc<Vertex, string>, Unit, string, string, Vertex>("%+A")).Invoke(this);
      }

      /// <summary>
      /// Fields are folded last to first, texCoord then fragCoord. Each step adds the field hash to
      /// a shifted mix of the running value. Integer arithmetic is unchecked here, so the sums wrap
      /// instead of throwing.
      /// </summary>
      [DebuggerNonUserCode]
      public int GetHashCode(IEqualityComparer comp)
      {
        if (this == null)
          return 0;
        int hash = 0;
        // Starting from hash = 0, the shifts add 0, so after this step hash = -1640531527 +
        // hash(texCoord). The next step mixes that result with fragCoord.
        hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<V2d>(comp, this.texCoord) + ((hash << 6) + (hash >> 2)));
        hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<V4d>(comp, this.fragCoord) + ((hash << 6) + (hash >> 2)));
        return hash;
      }

      [DebuggerNonUserCode]
      public sealed override int GetHashCode()
      {
        // Uses F#'s generic equality comparer, so this hash agrees with Equals(object,
        // IEqualityComparer) called with that same comparer.
        return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
      }

      /// <summary>
      /// Any obj that is not a Vertex, including null, gives false. Both fields must be equal under
      /// comp, with fragCoord checked first and texCoord checked only if it matches.
      /// </summary>
      [DebuggerNonUserCode]
      public bool Equals(object obj, IEqualityComparer comp)
      {
        if (this != null)
        {
          if (!(obj is Vertex vertex))
            return false;
          return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<V4d>(comp, this.fragCoord, vertex.fragCoord) && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<V2d>(comp, this.texCoord, vertex.texCoord);
        }
        return obj == null;
      }

      /// <summary>
      /// Uses F#'s equivalence-relation equality for both fields. A null argument gives false.
      /// </summary>
      [DebuggerNonUserCode]
      public bool Equals(Vertex obj)
      {
        if (this != null)
        {
          if (obj != null)
            return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<V4d>(this.fragCoord, obj.fragCoord) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<V2d>(this.texCoord, obj.texCoord);
          return false;
        }
        return obj == null;
      }

      /// <summary>
      /// A non-Vertex obj becomes null after the as cast and therefore compares unequal.
      /// </summary>
      [DebuggerNonUserCode]
      public sealed override bool Equals(object obj) => this.Equals(obj as Vertex);
    }

    /// <summary>
    /// Record for a point sprite. Position, colour, size and sprite coordinate are bound to the
    /// matching intrinsic point-rendering inputs and outputs, in field order 0 to 3.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.RecordType), Serializable]
    public sealed class PointVertex : IEquatable<PointVertex>, IStructuralEquatable
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal V4d position;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal V4d color;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal double pointSize;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal V2d pointCoord;

      [InstrinsicAttributes.Position]
      [CompilationMapping(SourceConstructFlags.Field, 0)]
      public V4d Position
      {
        [DebuggerNonUserCode] get => this.position;
      }

      [InstrinsicAttributes.Color]
      [CompilationMapping(SourceConstructFlags.Field, 1)]
      public V4d VertexColor
      {
        [DebuggerNonUserCode] get => this.color;
      }

      /// <summary>
      /// The intrinsic PointSize attribute binds this value to the built-in point size output
      /// instead of to a user varying.
      /// </summary>
      [InstrinsicAttributes.PointSize]
      [CompilationMapping(SourceConstructFlags.Field, 2)]
      public double PointSize
      {
        [DebuggerNonUserCode] get => this.pointSize;
      }

      /// <summary>
      /// Bound to the built-in coordinate inside a rasterized point, not to a vertex attribute.
      /// </summary>
      [InstrinsicAttributes.PointCoord]
      [CompilationMapping(SourceConstructFlags.Field, 3)]
      public V2d PointCoord
      {
        [DebuggerNonUserCode] get => this.pointCoord;
      }

      public PointVertex(V4d position, V4d color, double pointSize, V2d pointCoord)
      {
        this.position = position;
        this.color = color;
        this.pointSize = pointSize;
        this.pointCoord = pointCoord;
      }

      public override string ToString()
      {
        return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<PointVertex, string>>(new PrintfFormat<FSharpFunc<PointVertex, string>, Unit, string, string, PointVertex>("%+A")).Invoke(this);
      }

      [DebuggerNonUserCode]
      public int GetHashCode(IEqualityComparer comp)
      {
        if (this == null)
          return 0;
        int hash = 0;
        // Same folding scheme as Vertex, over four fields in reverse order: pointCoord, pointSize,
        // color, position.
        hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<V2d>(comp, this.pointCoord) + ((hash << 6) + (hash >> 2)));
        hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<double>(comp, this.pointSize) + ((hash << 6) + (hash >> 2)));
        hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<V4d>(comp, this.color) + ((hash << 6) + (hash >> 2)));
        hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<V4d>(comp, this.position) + ((hash << 6) + (hash >> 2)));
        return hash;
      }

      [DebuggerNonUserCode]
      public sealed override int GetHashCode()
      {
        return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
      }

      [DebuggerNonUserCode]
      public bool Equals(object obj, IEqualityComparer comp)
      {
        if (this != null)
        {
          if (!(obj is PointVertex pointVertex))
            return false;
          // pointSize is compared with plain ==, so in this overload a NaN size never equals
          // another NaN size, unlike Equals(PointVertex).
          return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<V4d>(comp, this.position, pointVertex.position) && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<V4d>(comp, this.color, pointVertex.color) && this.pointSize == pointVertex.pointSize && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<V2d>(comp, this.pointCoord, pointVertex.pointCoord);
        }
        return obj == null;
      }

      [DebuggerNonUserCode]
      public bool Equals(PointVertex obj)
      {
        if (this != null)
        {
          if (obj != null)
          {
            double size = this.pointSize;
            double otherSize = obj.pointSize;
            // Here two NaN sizes count as equal, because NaN is the only value for which size !=
            // size holds. That keeps this typed overload reflexive for NaN. The check runs after
            // position and color and before pointCoord.
            return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<V4d>(this.position, obj.position) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<V4d>(this.color, obj.color) && (size == otherSize || size != size && otherSize != otherSize) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<V2d>(this.pointCoord, obj.pointCoord);
          }
          return false;
        }
        return obj == null;
      }

      [DebuggerNonUserCode]
      public sealed override bool Equals(object obj) => this.Equals(obj as PointVertex);
    }

    /// <summary>
    /// The fragment shader's output record, as used by noDepth. Field 0 goes to the colour output
    /// and field 1 to a second named output.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.RecordType), Serializable]
    public sealed class Frag : IEquatable<Frag>, IStructuralEquatable
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal V4d fragColor;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal V4d depthValue;

      [InstrinsicAttributes.Color]
      [CompilationMapping(SourceConstructFlags.Field, 0)]
      public V4d FragmentColor
      {
        [DebuggerNonUserCode] get => this.fragColor;
      }

      /// <summary>
      /// The property is named depth, but the Semantic attribute makes FShade route it to the
      /// "DepthLayers" output. It returns the depthValue field.
      /// </summary>
      [Semantic("DepthLayers")]
      [CompilationMapping(SourceConstructFlags.Field, 1)]
      public V4d depth
      {
        [DebuggerNonUserCode] get => this.depthValue;
      }

      /// <summary>
      /// The constructor parameter depth is stored in depthValue, which the depth property reads
      /// back.
      /// </summary>
      public Frag(V4d fragColor, V4d depth)
      {
        this.fragColor = fragColor;
        this.depthValue = depth;
      }

      public override string ToString()
      {
        return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<Frag, string>>(new PrintfFormat<FSharpFunc<Frag, string>, Unit, string, string, Frag>("%+A")).Invoke(this);
      }

      [DebuggerNonUserCode]
      public int GetHashCode(IEqualityComparer comp)
      {
        if (this == null)
          return 0;
        int hash = 0;
        // depthValue is folded in first and fragColor second, mirroring the reverse field order
        // used by the other records.
        hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<V4d>(comp, this.depthValue) + ((hash << 6) + (hash >> 2)));
        hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<V4d>(comp, this.fragColor) + ((hash << 6) + (hash >> 2)));
        return hash;
      }

      [DebuggerNonUserCode]
      public sealed override int GetHashCode()
      {
        return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
      }

      [DebuggerNonUserCode]
      public bool Equals(object obj, IEqualityComparer comp)
      {
        if (this != null)
        {
          if (!(obj is Frag frag))
            return false;
          // fragColor is compared before depthValue, and the comparison stops at the first field
          // that differs under comp.
          return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<V4d>(comp, this.fragColor, frag.fragColor) && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<V4d>(comp, this.depthValue, frag.depthValue);
        }
        return obj == null;
      }

      [DebuggerNonUserCode]
      public bool Equals(Frag obj)
      {
        if (this != null)
        {
          if (obj != null)
            return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<V4d>(this.fragColor, obj.fragColor) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<V4d>(this.depthValue, obj.depthValue);
          return false;
        }
        return obj == null;
      }

      /// <summary>
      /// Forwards to the typed overload, so a non-Frag obj becomes null and compares unequal.
      /// </summary>
      [DebuggerNonUserCode]
      public sealed override bool Equals(object obj) => this.Equals(obj as Frag);
    }

    [CompilationMapping(SourceConstructFlags.RecordType), Serializable]
    public sealed partial class MyPick : IEquatable<MyPick>, IStructuralEquatable
    {
      /// <summary>
      /// The single field of MyPick, the result of pickData, and the only value that feeds its
      /// hash.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal V4d pickDepth;

      /// <summary>
      /// The property is named myDepth, but the "PickData" semantic is what FShade uses to match
      /// this value to an output.
      /// </summary>
      [Semantic("PickData")]
      [CompilationMapping(SourceConstructFlags.Field, 0)]
      public V4d myDepth
      {
        [DebuggerNonUserCode] get => this.pickDepth;
      }

      /// <summary>
      /// Stores the value directly in the backing field that the myDepth property reads.
      /// </summary>
      public MyPick(V4d myDepth) => this.pickDepth = myDepth;

      /// <summary>
      /// Prints the one field with its name through F# structural formatting.
      /// </summary>
      public override string ToString()
      {
        return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<MyPick, string>>(new PrintfFormat<FSharpFunc<MyPick, string>, Unit, string, string, MyPick>("%+A")).Invoke(this);
      }

      /// <summary>
      /// With a single field the fold runs once. From hash = 0 the result is -1640531527 +
      /// hash(pickDepth), computed with comp.
      /// </summary>
      [DebuggerNonUserCode]
      public int GetHashCode(IEqualityComparer comp)
      {
        if (this == null)
          return 0;
        int hash = 0;
        hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<V4d>(comp, this.pickDepth) + ((hash << 6) + (hash >> 2)));
        return hash;
      }
    }
  }
}
