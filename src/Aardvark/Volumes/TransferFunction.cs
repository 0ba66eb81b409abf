/*
 * Loads transfer functions (lists of Coord points with density, colour and opacity) from pickled
 * JSON text, edits them, and bakes them into lookup images for volume rendering. Lookups share one
 * pattern: points are sorted by density, turned into TransferPoint values, and searched by a
 * binary search that either clamps to an end point or blends the two neighbours of a value
 * linearly. create1D builds a one-row colour table, and CreateOpacityTable builds a square
 * pre-integrated table from running trapezoid sums. addPeak and TransferUtil.resample build new
 * Coord lists. The nested FSharpFunc subclasses are the mapping, sort-key and interpolation
 * functions handed to F# list and array functions; those without fields are used through one
 * static instance each.
 */
using System;
using System.Collections;
using System.IO;
using System.Runtime.Serialization;
using MBrace.FsPickler;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Reflection;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Linq;
using Microsoft.FSharp.Quotations;
using Aardvark.Base;

namespace Aardvark.Volumes
{
  public static partial class TransferFunction
  {
    /// <summary>
    /// Each serializer property here reads App.TextureAtlas.SerializationSetup on every access, so
    /// changes made there show up here at once.
    /// </summary>
    internal static MBrace.FsPickler.Json.JsonSerializer Serializer
    {
      get
      {
        return App.TextureAtlas.SerializationSetup.Serializer;
      }
    }

    internal static FSharpOption<bool> OptionalFlag
    {
      get
      {
        return App.TextureAtlas.SerializationSetup.PreserveObjectRefs;
      }
    }

    internal static FSharpOption<bool> SecondaryOptionalFlag
    {
      get
      {
        return App.TextureAtlas.SerializationSetup.EmitTypeNames;
      }
    }

    internal static FSharpOption<MBrace.FsPickler.ITypeNameConverter> OptionalTypeNameConverter
    {
      get
      {
        return App.TextureAtlas.SerializationSetup.TypeNameConverter;
      }
    }

    internal static FSharpOption<MBrace.FsPickler.IPicklerResolver> OptionalPicklerResolver
    {
      get
      {
        return App.TextureAtlas.SerializationSetup.PicklerResolver;
      }
    }

    /// <summary>
    /// Reads the whole file, unpickles it as a Coord list and returns Some list, or logs a warning
    /// and returns None when unpickling throws. The read happens before the try, so an exception
    /// from readFileEvenIfLocked reaches the caller.
    /// </summary>
    public static FSharpOption<FSharpList<Coord>> tryOfFile(String path)
    {
      string str = TransferFunction.readFileEvenIfLocked(path);
      FSharpOption<FSharpList<Coord>> fsharpOption;
      try
      {
        FSharpList<Coord> coordList = ((MBrace.FsPickler.FsPicklerTextSerializer) TransferFunction.Serializer).UnPickleOfString<FSharpList<Coord>>(str, (FSharpOption<Pickler<FSharpList<Coord>>>) null, (FSharpOption<StreamingContext>) null);
        // string.Equals is an ordinal, case-sensitive test, so only an exact ".tf2" extension runs
        // OpacityAdjuster over every point; any other extension returns the points as stored.
        fsharpOption = !string.Equals(Path.GetExtension(path), ".tf2") ? FSharpOption<FSharpList<Coord>>.Some(coordList) : FSharpOption<FSharpList<Coord>>.Some(ListModule.Map<Coord, Coord>(TransferFunction.OpacityAdjuster.OpacityAdjusterInstance, coordList));
      }
      catch (Exception)
      {
        PrintfFormat<FSharpFunc<string, Unit>, Unit, string, Unit, string> pf = new PrintfFormat<FSharpFunc<string, Unit>, Unit, string, Unit, string>("could not unpickle transfer function: %s");
        PrintfModule.PrintFormatToStringThen<Unit, FSharpFunc<string, Unit>>(Log.WriteWarn, pf).Invoke(path);
        // A null FSharpOption is None to F# callers.
        fsharpOption = (FSharpOption<FSharpList<Coord>>) null;
      }
      return fsharpOption;
    }

    /// <summary>
    /// Any exception thrown while unpickling str as type a becomes None, and the exception itself
    /// is dropped.
    /// </summary>
    public static FSharpOption<a> tryOfString<a>(String str)
    {
      try
      {
        return FSharpOption<a>.Some(((MBrace.FsPickler.FsPicklerTextSerializer) TransferFunction.Serializer).UnPickleOfString<a>(str, (FSharpOption<Pickler<a>>) null, (FSharpOption<StreamingContext>) null));
      }
      catch (Exception)
      {
        return (FSharpOption<a>) null;
      }
    }

    /// <summary>
    /// Hue is blended along the shorter way round the unit hue circle: the difference is folded
    /// into [-0.5, 0.5) before scaling by f. Example: hues 0.9 to 0.1 give -0.8, then -0.8 % 1 =
    /// -0.8, +1.5 = 0.7, % 1 = 0.7, -0.5 = 0.2, so f = 0.5 yields hue 1.0. The result is not
    /// wrapped back, so hue may leave [0, 1). Saturation and value blend linearly.
    /// </summary>
    internal static V3d LerpHsv(V3d hsv1, V3d hsv2, Double f)
    {
      return new V3d((((hsv2.X - hsv1.X) % 1.0 + 1.5) % 1.0 - 0.5) * f + hsv1.X, Fun.Lerp(f, hsv1.YZ, hsv2.YZ));
    }

    /// <summary>
    /// Widens the float HSV channels to doubles, blends them with LerpHsv and narrows the result to
    /// floats again.
    /// </summary>
    internal static HSVf lerpHsv(HSVf hsv1, HSVf hsv2, Double f)
    {
      V3d hsv1_1 = new V3d((double) hsv1.H, (double) hsv1.S, (double) hsv1.V);
      V3d hsv2_1 = new V3d((double) hsv2.H, (double) hsv2.S, (double) hsv2.V);
      V3d v3d = TransferFunction.LerpHsv(hsv1_1, hsv2_1, f);
      return new HSVf((float) v3d.X, (float) v3d.Y, (float) v3d.Z);
    }

    /// <summary>
    /// arr must be non-empty and sorted ascending by Position; with zero points arr[0] throws.
    /// Returns Choice1Of2 with an end point when v is at or outside the ends, otherwise Choice2Of2
    /// with the two points that bracket v.
    /// </summary>
    internal static FSharpChoice<TransferFunction.TransferPoint, Tuple<TransferFunction.TransferPoint, TransferFunction.TransferPoint>> transferPoint(TransferFunction.TransferPoint[] arr, Double v)
    {
      int index1 = arr.Length - 1;
      int index2 = 0;
      int index3 = index1;
      // When the loop ends, index3 is the last point with Position below v, or the exactly
      // matching point, because on a match index2 is set above index3 and the loop stops.
      while (index3 >= index2)
      {
        int index4 = (index2 + index3) / 2;
        TransferFunction.TransferPoint transferPoint = arr[index4];
        if (transferPoint.Position > v)
          index3 = index4 - 1;
        else if (transferPoint.Position < v)
        {
          index2 = index4 + 1;
        }
        else
        {
          index3 = index4;
          index2 = index4 + 1;
        }
      }
      // v lies before the first point, so the first point is used unchanged.
      if (index3 < 0)
        return FSharpChoice<TransferFunction.TransferPoint, Tuple<TransferFunction.TransferPoint, TransferFunction.TransferPoint>>.NewChoice1Of2(arr[0]);
      // v is at or past the last position, so there is no right neighbour and the last point is
      // used.
      if (index3 == index1)
        return FSharpChoice<TransferFunction.TransferPoint, Tuple<TransferFunction.TransferPoint, TransferFunction.TransferPoint>>.NewChoice1Of2(arr[index1]);
      TransferFunction.TransferPoint transferPoint1 = arr[index3];
      TransferFunction.TransferPoint transferPoint2 = arr[index3 + 1];
      return FSharpChoice<TransferFunction.TransferPoint, Tuple<TransferFunction.TransferPoint, TransferFunction.TransferPoint>>.NewChoice2Of2(new Tuple<TransferFunction.TransferPoint, TransferFunction.TransferPoint>(transferPoint1, transferPoint2));
    }

    /// <summary>
    /// Same search as transferPoint, but returns a colour: the end colour when v is outside the
    /// points, else a linear blend of the neighbours. arr must be non-empty and sorted by Position.
    /// </summary>
    internal static V4d transferNumeric(TransferFunction.TransferPoint[] arr, Double v)
    {
      int index1 = arr.Length - 1;
      int index2 = 0;
      int index3 = index1;
      while (index3 >= index2)
      {
        int index4 = (index2 + index3) / 2;
        TransferFunction.TransferPoint transferPoint = arr[index4];
        if (transferPoint.Position > v)
          index3 = index4 - 1;
        else if (transferPoint.Position < v)
        {
          index2 = index4 + 1;
        }
        else
        {
          index3 = index4;
          index2 = index4 + 1;
        }
      }
      if (index3 < 0)
        return arr[0].Rgba;
      if (index3 == index1)
        return arr[index1].Rgba;
      TransferFunction.TransferPoint transferPoint1 = arr[index3];
      TransferFunction.TransferPoint transferPoint2 = arr[index3 + 1];
      // Example: neighbours at 0.2 and 0.6 with v = 0.3 give d = 0.1 / 0.4 = 0.25, so the result
      // is 0.75 of the left Rgba plus 0.25 of the right.
      double d = (v - transferPoint1.Position) / (transferPoint2.Position - transferPoint1.Position);
      return (1.0 - d) * transferPoint1.Rgba + d * transferPoint2.Rgba;
    }

    /// <summary>
    /// Builds a size-by-size RGBA float table where texel (x, y) holds the integrated colour and
    /// opacity between samples x and y. A negative size throws ArgumentException, and size 0 fails
    /// at v4dArray1[0].
    /// </summary>
    internal static PixImage<float> CreateOpacityTable(int size, TransferFunction.TransferPoint[] pts, Unit unitVar)
    {
      if (size < 0)
      {
        object[] objArray = new object[3]{ LanguagePrimitives.ErrorStrings.InputMustBeNonNegativeString, "count", (object) size };
        throw new ArgumentException(string.Format("{0}\n{1} = {2}", objArray), "count");
      }
      // One raw sample per entry from tableSample; these feed both the diagonal texels and the
      // running sums.
      V4d[] array = new V4d[size];
      int index1 = 0;
      while (index1 < array.Length)
      {
        array[index1] = TransferFunction.tableSample(size, pts, index1);
        ++index1;
      }
      V4d[] v4dArray1 = array;
      // Running trapezoid sums over the samples: XYZ accumulates opacity-weighted colour and W
      // accumulates opacity. Entry 0 stays zero, so a difference of two entries is the integral
      // between them.
      V4d[] v4dArray2 = ArrayModule.ZeroCreate<V4d>(size);
      V4d v4d1 = v4dArray1[0];
      V4d v4d2 = V4d.Zero;
      int index2 = 1;
      int num = v4dArray1.Length - 1;
      if (num >= index2)
      {
        do
        {
          V4d v4d3 = v4dArray1[index2];
          // Example: neighbouring alphas 0.2 and 0.4 give z = 0.3, so W grows by 0.3 and XYZ grows
          // by the mean of the two colours times 0.3.
          double z = (double) (v4d1.W + v4d3.W) / 2.0;
          v4d2 = new V4d(v4d2.XYZ + (v4d1.XYZ + v4d3.XYZ) / 2.0 * z, v4d2.W + z);
          v4dArray2[index2] = v4d2;
          v4d1 = v4d3;
          ++index2;
        }
        while (index2 != num + 1);
      }
      PixImage<float> pixImage = new PixImage<float>(Col.Format.RGBA, new V2i(size, size));
      Matrix<float, C4f> matrix1 = pixImage.GetMatrix<C4f>();
      // SetByCoord fills the matrix view of pixImage's data, so pixImage already holds the table
      // and the returned matrix is not needed.
      Matrix<float, C4f> matrix2 = matrix1.SetByCoord((Func<V2l, C4f>) new TransferFunction.PreIntegrationSampler(v4dArray1, v4dArray2).Invoke);
      return pixImage;
    }

    /// <summary>
    /// Maps table index i to a normalised value by taking a fraction i/size of range and dividing
    /// by ushort.MaxValue. Example: range Min 0, Size 65535, size 256, i = 128 gives 0.5. i/size
    /// never reaches 1, so the last entry falls short of the range's upper end.
    /// </summary>
    internal static V4d SampleColor(int size, Range1i range, TransferFunction.TransferPoint[] pts, int i)
    {
      return TransferFunction.transferNumeric(pts, (double) range.Size / (double) ushort.MaxValue * ((double) i / (double) size) + (double) range.Min / (double) ushort.MaxValue);
    }

    /// <summary>
    /// Builds a size-by-1 RGBA byte image of colours sampled over range. A negative size throws
    /// ArgumentException; with no points a 1-by-1 image is returned instead.
    /// </summary>
    internal static PixImage<byte> create1D(int size, Range1i range, TransferFunction.TransferPoint[] pts)
    {
      if (pts.Length > 0)
      {
        if (size < 0)
        {
          object[] objArray = new object[3]{ LanguagePrimitives.ErrorStrings.InputMustBeNonNegativeString, "count", (object) size };
          throw new ArgumentException(string.Format("{0}\n{1} = {2}", objArray), "count");
        }
        V4d[] array = new V4d[size];
        int index = 0;
        while (index < array.Length)
        {
          array[index] = TransferFunction.SampleColor(size, range, pts, index);
          ++index;
        }
        V4d[] table = array;
        PixImage<byte> pixImage = new PixImage<byte>(Col.Format.RGBA, new V2i(size, 1));
        Matrix<byte, C4b> matrix1 = pixImage.GetMatrix<C4b>();
        Matrix<byte, C4b> matrix2 = matrix1.SetByCoord((Func<V2l, C4b>) new TransferFunction.ColorTableSampler(table).Invoke);
        return pixImage;
      }
      return new PixImage<byte>(Col.Format.RGBA, V2i.II);
    }

    /// <summary>
    /// Density becomes Position, and RGB colour plus opacity becomes Rgba, with opacity in W.
    /// </summary>
    internal static TransferFunction.TransferPoint ToTransferPoint(Coord c)
    {
      return new TransferFunction.TransferPoint(c.density, new V4d(c.color.ToV3d(), c.opacity));
    }

    /// <summary>
    /// Sorts the points by density so transferNumeric's binary search is valid, then samples colour
    /// and opacity at f. An empty list throws inside transferNumeric.
    /// </summary>
    public static V4d interpolate(FSharpList<Coord> points, Double f)
    {
      FSharpFunc<Coord, double> projection = TransferFunction.PositionSortKey.PositionSortKeyInstance;
      Coord[] array = ArrayModule.SortBy<Coord, double>(projection, ListModule.ToArray<Coord>(points));
      if (array == null)
        throw new ArgumentNullException("array");
      TransferFunction.TransferPoint[] transferPointArray = new TransferFunction.TransferPoint[array.Length];
      int index = 0;
      while (index < transferPointArray.Length)
      {
        transferPointArray[index] = TransferFunction.ToTransferPoint(array[index]);
        ++index;
      }
      return TransferFunction.transferNumeric(transferPointArray, f);
    }

    /// <summary>
    /// Same conversion as ToTransferPoint.
    /// </summary>
    internal static TransferFunction.TransferPoint ConvertCoord(Coord c)
    {
      return new TransferFunction.TransferPoint(c.density, new V4d(c.color.ToV3d(), c.opacity));
    }

    /// <summary>
    /// Sorts by density and converts to TransferPoint before handing the array to create2d with the
    /// requested size.
    /// </summary>
    public static PixImage<float> toPixImage(int size, FSharpList<Coord> points)
    {
      int count = size;
      FSharpFunc<Coord, double> projection = TransferFunction.PixImagePositionKey.PixImagePositionKeyInstance;
      Coord[] array = ArrayModule.SortBy<Coord, double>(projection, ListModule.ToArray<Coord>(points));
      if (array == null)
        throw new ArgumentNullException("array");
      TransferFunction.TransferPoint[] transferPointArray = new TransferFunction.TransferPoint[array.Length];
      int index = 0;
      while (index < transferPointArray.Length)
      {
        transferPointArray[index] = TransferFunction.ConvertCoord(array[index]);
        ++index;
      }
      return TransferFunction.create2d(count, transferPointArray);
    }

    /// <summary>
    /// Pairs neighbouring points and returns lerp's result for the first pair whose half-open
    /// density span [left, right) holds point. It returns None when no pair matches, including
    /// lists with fewer than two points.
    /// </summary>
    internal static FSharpOption<a> TryInterpolateSegment<a>(FSharpFunc<double, FSharpFunc<double, FSharpFunc<Coord, FSharpFunc<Coord, a>>>> lerp, double point, FSharpList<Coord> xs)
    {
      return ListModule.TryPick<Tuple<Coord, Coord>, a>(new TransferFunction.SegmentInterpolator<a>(lerp, point), ListModule.Pairwise<Coord>(xs));
    }

    /// <summary>
    /// Adds one point at position with the given colour and opacity, halves every existing opacity
    /// and returns the list sorted by density. If position lies outside every segment, including
    /// exactly at the last density, tf is returned unchanged and unsorted.
    /// </summary>
    public static FSharpList<Coord> addPeak(FSharpList<Coord> tf, Double position, Double width, Double peakOpacity, C3f peakColor)
    {
      FSharpList<Coord> points = ListModule.SortBy<Coord, double>(TransferFunction.AddPeakSortKey.AddPeakSortKeyInstance, tf);
      FSharpFunc<double, FSharpFunc<double, FSharpFunc<Coord, FSharpFunc<Coord, Coord>>>> lerp = TransferFunction.CoordLerp.CoordLerpInstance;
      FSharpOption<Coord> peak = TransferFunction.TryInterpolateSegment<Coord>(lerp, position, points);
      if (peak != null)
      {
        // Maps the unsorted input, not the sorted copy; the final sort puts the new point and the
        // old ones in density order.
        FSharpList<Coord> coordList = ListModule.Map<Coord, Coord>(TransferFunction.HalfWidthScaler.HalfWidthScalerInstance, tf);
        FSharpList<Coord> xs = FSharpList<Coord>.Cons(new Coord(position, peakColor, peakOpacity), coordList);
        FSharpFunc<Coord, double> projection = TransferFunction.ResultSortKey.ResultSortKeyInstance;
        return ListModule.SortBy<Coord, double>(projection, xs);
      }
      return tf;
    }

    /// <summary>
    /// Remaps opacity as clamp(1.2 * o - 0.1, 0, 1). Example: 0.5 stays 0.5, 0.05 gives -0.04 and
    /// clamps to 0, 0.95 gives 1.04 and clamps to 1.
    /// </summary>
    [Serializable]
    internal sealed class OpacityAdjuster : FSharpFunc<Coord, Coord>
    {
      internal OpacityAdjuster()
      {
      }

      public override Coord Invoke(Coord c)
      {
        double density = c.density;
        C3f color = c.color;
        double num1 = 1.2 * (double) c.opacity - 0.1;
        double num2 = 0.0;
        double a = Math.Max(num2, num1);
        double num4 = Math.Min(1.0, a);
        return new Coord(density, color, num4);
      }

      internal static readonly TransferFunction.OpacityAdjuster OpacityAdjusterInstance = new TransferFunction.OpacityAdjuster();
    }

    /// <summary>
    /// One sorted sample of the lookup: Position is the density and Rgba holds colour in XYZ and
    /// opacity in W. Value and Color return the same two fields.
    /// </summary>
    [Serializable]
    internal sealed class TransferPoint : IEquatable<TransferFunction.TransferPoint>, IStructuralEquatable
    {
      internal double Position;
      internal V4d Rgba;

      internal double Value
      {
        get
        {
          return this.Position;
        }
      }

      internal V4d Color
      {
        get
        {
          return this.Rgba;
        }
      }

      internal TransferPoint(double value, V4d color)
      {
        this.Position = value;
        this.Rgba = color;
      }

      public override String ToString()
      {
        return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<TransferFunction.TransferPoint, string>>(new PrintfFormat<FSharpFunc<TransferFunction.TransferPoint, string>, Unit, string, string, TransferFunction.TransferPoint>("%+A")).Invoke(this);
      }

      /// <summary>
      /// Combines the Rgba hash first and the Position hash second into one integer; changing this
      /// order changes hash values but not equality.
      /// </summary>
      public int GetHashCode(IEqualityComparer comp)
      {
        int num = 0;
        num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<V4d>(comp, this.Rgba) + ((num << 6) + (num >> 2)));
        num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<double>(comp, this.Position) + ((num << 6) + (num >> 2)));
        return num;
      }

      public sealed override int GetHashCode()
      {
        return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
      }

      /// <summary>
      /// Uses != on Position, so two NaN positions are unequal here, while Equals(TransferPoint)
      /// treats two NaN positions as equal.
      /// </summary>
      public bool Equals(Object obj, IEqualityComparer comp)
      {
        TransferFunction.TransferPoint transferPoint = obj as TransferFunction.TransferPoint;
        if (transferPoint == null)
          return false;
        if (this.Position != transferPoint.Position)
          return false;
        return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<V4d>(comp, this.Rgba, transferPoint.Rgba);
      }

      public bool Equals(TransferFunction.TransferPoint obj)
      {
        if (obj == null)
          return false;
        double a = this.Position;
        double b = obj.Position;
        if (!(a == b || (double.IsNaN(a) && double.IsNaN(b))))
          return false;
        return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<V4d>(this.Rgba, obj.Rgba);
      }

      public sealed override bool Equals(Object obj)
      {
        TransferFunction.TransferPoint transferPoint = obj as TransferFunction.TransferPoint;
        if (transferPoint != null)
          return this.Equals(transferPoint);
        return false;
      }
    }

    /// <summary>
    /// table holds the raw samples and arr holds the running trapezoid sums from
    /// CreateOpacityTable; both must have the same length as the image side.
    /// </summary>
    [Serializable]
    internal sealed class PreIntegrationSampler
    {
      public V4d[] table;
      public V4d[] arr;

      public PreIntegrationSampler(V4d[] table, V4d[] arr)
      {
        this.table = table;
        this.arr = arr;
      }

      internal C4f Invoke(V2l c)
      {
        Int32 index1;
        Int32 index2;
        // Ordering the two coordinates makes texel (x, y) equal to texel (y, x).
        if (c.X < c.Y)
        {
          index1 = (int) c.X;
          index2 = (int) c.Y;
        }
        else
        {
          index1 = (int) c.Y;
          index2 = (int) c.X;
        }
        // On the diagonal there is no span to integrate, so the raw sample is used: colour times
        // its own opacity, and opacity turned into alpha as 1 - exp(-W).
        if (index1 == index2)
        {
          V4d v4d = this.table[index1];
          V3d v3d = v4d.XYZ * v4d.W;
          double num = 1.0 - Math.Exp(-v4d.W);
          return new C4f((float) v3d.X, (float) v3d.Y, (float) v3d.Z, (float) num);
        }
        // Average over the span. Example: arr[2].W = 0.5 and arr[6].W = 1.3 give (1.3 - 0.5) / 4 =
        // 0.2, and alpha = 1 - e^-0.2 ≈ 0.181.
        double d = 1.0 / (double) (index2 - index1);
        V4d v4d1 = (this.arr[index2] - this.arr[index1]) * d;
        double num1 = 1.0 - Math.Exp(-v4d1.W);
        return new C4f((float) v4d1.X, (float) v4d1.Y, (float) v4d1.Z, (float) num1);
      }
    }

    /// <summary>
    /// Row lookup for create1D: texel X picks the table entry, Y is ignored, and only XYZ is scaled
    /// from [0, 1] to bytes.
    /// </summary>
    [Serializable]
    internal sealed class ColorTableSampler
    {
      public V4d[] table;

      public ColorTableSampler(V4d[] table)
      {
        this.table = table;
      }

      internal C4b Invoke(V2l c)
      {
        V4d v4d = this.table[(int) c.X];
        return new C4b(v4d.X * (double) byte.MaxValue, v4d.Y * (double) byte.MaxValue, v4d.Z * (double) byte.MaxValue);
      }
    }

    /// <summary>
    /// Sort key returning density, as do PixImagePositionKey, AddPeakSortKey and ResultSortKey.
    /// </summary>
    [Serializable]
    internal sealed class PositionSortKey : FSharpFunc<Coord, double>
    {
      internal PositionSortKey()
      {
      }

      public override double Invoke(Coord c)
      {
        return c.density;
      }

      internal static readonly TransferFunction.PositionSortKey PositionSortKeyInstance = new TransferFunction.PositionSortKey();
    }

    [Serializable]
    internal sealed class PixImagePositionKey : FSharpFunc<Coord, double>
    {
      internal PixImagePositionKey()
      {
      }

      public override double Invoke(Coord c)
      {
        return c.density;
      }

      internal static readonly TransferFunction.PixImagePositionKey PixImagePositionKeyInstance = new TransferFunction.PixImagePositionKey();
    }

    /// <summary>
    /// Closure over lerp and point, used with List.tryPick over neighbouring pairs.
    /// </summary>
    [Serializable]
    internal sealed class SegmentInterpolator<a> : FSharpFunc<Tuple<Coord, Coord>, FSharpOption<a>>
    {
      public FSharpFunc<double, FSharpFunc<double, FSharpFunc<Coord, FSharpFunc<Coord, a>>>> lerp;
      public double point;

      internal SegmentInterpolator(FSharpFunc<double, FSharpFunc<double, FSharpFunc<Coord, FSharpFunc<Coord, a>>>> lerp, double point)
      {
        this.lerp = lerp;
        this.point = point;
      }

      public override FSharpOption<a> Invoke(Tuple<Coord, Coord> tupledArg)
      {
        Coord left = tupledArg.Item1;
        Coord right = tupledArg.Item2;
        // The span is half-open: point equal to right.density is left to the next pair. Example:
        // left 0.2, right 0.6, point 0.3 gives lambda = 0.25.
        if (left.density > this.point || right.density <= this.point)
          return (FSharpOption<a>) null;
        double lambda = (this.point - left.density) / (right.density - left.density);
        return FSharpOption<a>.Some(FSharpFunc<double, double>.InvokeFast<Coord, Coord, a>(this.lerp, this.point, lambda, left, right));
      }
    }

    [Serializable]
    internal sealed class AddPeakSortKey : FSharpFunc<Coord, double>
    {
      internal AddPeakSortKey()
      {
      }

      public override double Invoke(Coord c)
      {
        return c.density;
      }

      internal static readonly TransferFunction.AddPeakSortKey AddPeakSortKeyInstance = new TransferFunction.AddPeakSortKey();
    }

    /// <summary>
    /// Used by addPeak to build the point at the given density from the two neighbours it falls
    /// between.
    /// </summary>
    [Serializable]
    internal sealed class CoordLerp : OptimizedClosures.FSharpFunc<double, double, Coord, Coord, Coord>
    {
      internal CoordLerp()
      {
      }

      public override Coord Invoke(double density, double lambda, Coord left, Coord right)
      {
        // lambda weights the left colour and 1 - lambda the right one; the blend runs in RGB space
        // through V3d.
        C3f asC3F = (left.color.ToV3d() * lambda + right.color.ToV3d() * (1.0 - lambda)).ToC3f();
        double num1 = left.density;
        double num2 = right.density;
        return new Coord(density, asC3F, num1 + (num2 - num1) * lambda);
      }

      internal static readonly TransferFunction.CoordLerp CoordLerpInstance = new TransferFunction.CoordLerp();
    }

    /// <summary>
    /// Keeps density and colour and halves opacity; addPeak applies it to every point already
    /// present.
    /// </summary>
    [Serializable]
    internal sealed class HalfWidthScaler : FSharpFunc<Coord, Coord>
    {
      internal HalfWidthScaler()
      {
      }

      public override Coord Invoke(Coord c)
      {
        double density = c.density;
        C3f color = c.color;
        double a = c.opacity * 0.5;
        return new Coord(density, color, a);
      }

      internal static readonly TransferFunction.HalfWidthScaler HalfWidthScalerInstance = new TransferFunction.HalfWidthScaler();
    }

    [Serializable]
    internal sealed class ResultSortKey : FSharpFunc<Coord, double>
    {
      internal ResultSortKey()
      {
      }

      public override double Invoke(Coord c)
      {
        return c.density;
      }

      internal static readonly TransferFunction.ResultSortKey ResultSortKeyInstance = new TransferFunction.ResultSortKey();
    }

    public static class TransferUtil
    {
      /// <summary>
      /// arr must be sorted by density. Unlike transferNumeric, a density before the first point gives 0
      /// rather than the first opacity. Past the last point, the last opacity is held.
      /// </summary>
      internal static double interpolateOpacity(Coord[] arr, Double v)
      {
        // Same search as transferNumeric, over Coord densities. An empty array gives index3 = -1,
        // so it returns 0 without indexing.
        int index1 = arr.Length - 1;
        int index2 = 0;
        int index3 = index1;
        while (index3 >= index2)
        {
          int index4 = (index2 + index3) / 2;
          Coord coord = arr[index4];
          if ((double) coord.density > v)
            index3 = index4 - 1;
          else if ((double) coord.density < v)
          {
            index2 = index4 + 1;
          }
          else
          {
            index3 = index4;
            index2 = index4 + 1;
          }
        }
        if (index3 < 0)
          return 0.0;
        if (index3 == index1)
          return (double) arr[index1].opacity;
        Coord coord1 = arr[index3];
        Coord coord2 = arr[index3 + 1];
        // Example: neighbours at densities 0.0 and 0.5 with opacities 0 and 1, and v = 0.1, give d
        // = 0.2 and opacity 0.2.
        double d = ((double) v - (double) coord1.density) / ((double) coord2.density - (double) coord1.density);
        return (1.0 - d) * (double) coord1.opacity + d * (double) coord2.opacity;
      }

      /// <summary>
      /// Always returns 100 points, whatever the length of ps. ps must be sorted by density for the
      /// opacity lookup.
      /// </summary>
      public static FSharpList<Coord> resample(FSharpFunc<double, C3f> f, FSharpList<Coord> ps)
      {
        // Copies the list to an array once, so every one of the 100 lookups can binary-search it.
        Coord[] array = ListModule.ToArray<Coord>(ps);
        return ListModule.Initialize<Coord>(100, new TransferFunction.TransferUtil.ResampleFunction(f, array));
      }

      [Serializable]
      internal sealed class ResampleFunction : FSharpFunc<int, Coord>
      {
        public FSharpFunc<double, C3f> ColorFunction;
        public Coord[] Points;

        internal ResampleFunction(FSharpFunc<double, C3f> f, Coord[] ps)
        {
          this.ColorFunction = f;
          this.Points = ps;
        }

        public override Coord Invoke(int i)
        {
          // Dividing by 99 spaces the 100 samples evenly from 0 to exactly 1: index 0 gives 0.0
          // and index 99 gives 1.0. Colour comes only from f, and opacity only from the old
          // points.
          double density = (double) i / (double) 99;
          double num = TransferFunction.TransferUtil.interpolateOpacity(this.Points, density);
          return new Coord(density, this.ColorFunction.Invoke(density), num);
        }
      }
    }
  }
}
