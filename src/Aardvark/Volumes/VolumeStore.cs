/*
 * Defines BrickInfo, an immutable record of one brick's level, id, border, size, value statistics
 * and box, with structural equality and hashing, and VolumeStore, an abstract base for multi-level
 * brick volumes read from a file. Open reads a header from the file, checks its magic value and
 * uses the header version and the pixel type to pick a creator that builds the concrete store from
 * the open stream. Create runs an importer to write the file first, unless one already exists and
 * overwrite is off, then goes through Open. The concrete helpers size and allocate destinations
 * from GetSize and CreateVolumeData and hand the reading to the abstract async readers; the
 * synchronous variants block on those tasks. The relative histogram is computed once from
 * Histogram and cached, and Dispose ends in Release.
 */
using System;
using System.Collections;
using System.Threading.Tasks;
using System.IO;
using System.Diagnostics;
using System.Collections.Concurrent;
using Aardvark.Base;
using App.TextureAtlas;

namespace Aardvark.Volumes;

/// <summary>
/// Plain value describing one brick. The fields are set only by the constructor and are hidden from
/// the debugger; callers read them through the lower-case read-only properties.
/// </summary>
[Serializable]
public struct BrickInfo : IEquatable<BrickInfo>, IStructuralEquatable {
  [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
  internal int brickLevel;
  [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
  internal Aardvark.Base.V3i brickId;
  [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
  internal Aardvark.Base.V3i brickBorder;
  [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
  internal Aardvark.Base.V3i brickSize;
  [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
  internal double brickMin;
  [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
  internal double brickMax;
  [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
  internal double brickAverage;
  [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
  internal double brickStdDev;
  [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
  internal Aardvark.Base.Box3i brickBox;

  public readonly int level {
    [global::System.Diagnostics.DebuggerNonUserCode]
    get { return this.brickLevel; }
  }
  public readonly Aardvark.Base.V3i id {
    [global::System.Diagnostics.DebuggerNonUserCode]
    get { return this.brickId; }
  }
  public readonly Aardvark.Base.V3i border {
    [global::System.Diagnostics.DebuggerNonUserCode]
    get { return this.brickBorder; }
  }
  public readonly Aardvark.Base.V3i size {
    [global::System.Diagnostics.DebuggerNonUserCode]
    get { return this.brickSize; }
  }
  public readonly double min {
    [global::System.Diagnostics.DebuggerNonUserCode]
    get { return this.brickMin; }
  }
  public readonly double max {
    [global::System.Diagnostics.DebuggerNonUserCode]
    get { return this.brickMax; }
  }
  public readonly double average {
    [global::System.Diagnostics.DebuggerNonUserCode]
    get { return this.brickAverage; }
  }
  public readonly double stddev {
    [global::System.Diagnostics.DebuggerNonUserCode]
    get { return this.brickStdDev; }
  }
  public readonly Aardvark.Base.Box3i box {
    [global::System.Diagnostics.DebuggerNonUserCode]
    get { return this.brickBox; }
  }
  
  /// <summary>
  /// Stores every argument as given, with no validation or normalisation; min, max, average and
  /// stddev may be any double, NaN included.
  /// </summary>
  public BrickInfo(int level, Aardvark.Base.V3i id, Aardvark.Base.V3i border, Aardvark.Base.V3i size, double min, double max, double average, double stddev, Aardvark.Base.Box3i box) {
    this.brickLevel = level;
    this.brickId = id;
    this.brickBorder = border;
    this.brickSize = size;
    this.brickMin = min;
    this.brickMax = max;
    this.brickAverage = average;
    this.brickStdDev = stddev;
    this.brickBox = box;
  }
  
  /// <summary>
  /// Formats the whole struct with F#'s structured "%+A" printer, so every field appears in the
  /// text, not just the id.
  /// </summary>
  public override string ToString() {
    return Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString(new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<Aardvark.Volumes.BrickInfo, string>, Microsoft.FSharp.Core.Unit, string, string, Aardvark.Volumes.BrickInfo>("%+A")).Invoke(this);
  }
  
  /// <summary>
  /// Folds the fields into one hash in reverse declaration order, box first and level last. Each
  /// step computes -1640531527 + (fieldHash + (num &lt;&lt; 6) + (num &gt;&gt; 2)); from num = 0,
  /// the first step gives -1640531527 + boxHash. Field hashes come from comp, so the result depends
  /// on the comparer passed in.
  /// </summary>
  [global::System.Diagnostics.DebuggerNonUserCode]
  public int GetHashCode(global::System.Collections.IEqualityComparer comp) {
    var num = 0;
    num = -1640531527 + (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Aardvark.Base.Box3i>(comp, this.brickBox) + ((num << 6) + (num >> 2)));
    num = -1640531527 + (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<double>(comp, this.brickStdDev) + ((num << 6) + (num >> 2)));
    num = -1640531527 + (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<double>(comp, this.brickAverage) + ((num << 6) + (num >> 2)));
    num = -1640531527 + (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<double>(comp, this.brickMax) + ((num << 6) + (num >> 2)));
    num = -1640531527 + (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<double>(comp, this.brickMin) + ((num << 6) + (num >> 2)));
    num = -1640531527 + (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Aardvark.Base.V3i>(comp, this.brickSize) + ((num << 6) + (num >> 2)));
    num = -1640531527 + (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Aardvark.Base.V3i>(comp, this.brickBorder) + ((num << 6) + (num >> 2)));
    num = -1640531527 + (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Aardvark.Base.V3i>(comp, this.brickId) + ((num << 6) + (num >> 2)));
    num = -1640531527 + (this.brickLevel + ((num << 6) + (num >> 2)));
    return num;
  }
  
  [global::System.Diagnostics.DebuggerNonUserCode]
  public override int GetHashCode() {
    // Uses F#'s generic equality comparer, so this hash fits Equals(BrickInfo) and Equals(object)
    // below.
    return this.GetHashCode(Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);
  }
  
  /// <summary>
  /// Compares fields in declaration order and stops at the first difference. The four doubles use
  /// ==, so a NaN in any of them makes two otherwise identical values unequal here, while
  /// Equals(BrickInfo) treats NaN as equal to NaN.
  /// </summary>
  [global::System.Diagnostics.DebuggerNonUserCode]
  public bool Equals(object obj, global::System.Collections.IEqualityComparer comp) {
    // A non-BrickInfo argument, null included, is simply unequal; no exception is thrown.
    if(obj is Aardvark.Volumes.BrickInfo) {
      var that = (Aardvark.Volumes.BrickInfo)(obj);
      if(this.brickLevel == that.brickLevel) {
        if(Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Aardvark.Base.V3i>(comp, this.brickId, that.brickId)) {
          if(Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Aardvark.Base.V3i>(comp, this.brickBorder, that.brickBorder)) {
            if(Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Aardvark.Base.V3i>(comp, this.brickSize, that.brickSize)) {
              if(this.brickMin == that.brickMin) {
                if(this.brickMax == that.brickMax) {
                  if(this.brickAverage == that.brickAverage) {
                    if(this.brickStdDev == that.brickStdDev) {
                      // Reached only when all earlier fields match; the box comparison alone then
                      // decides the result.
                      return Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Aardvark.Base.Box3i>(comp, this.brickBox, that.brickBox);
                    } else {
                      return false;
                    }
                  } else {
                    return false;
                  }
                } else {
                  return false;
                }
              } else {
                return false;
              }
            } else {
              return false;
            }
          } else {
            return false;
          }
        } else {
          return false;
        }
      } else {
        return false;
      }
    } else {
      return false;
    }
  }
  
  [global::System.Diagnostics.DebuggerNonUserCode]
  public bool Equals(Aardvark.Volumes.BrickInfo obj) {
    if(this.brickLevel == obj.brickLevel) {
      if(Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Aardvark.Base.V3i>(this.brickId, obj.brickId)) {
        if(Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Aardvark.Base.V3i>(this.brickBorder, obj.brickBorder)) {
          if(Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Aardvark.Base.V3i>(this.brickSize, obj.brickSize)) {
            if(this.brickMin.Equals(obj.brickMin)) {
              if(this.brickMax.Equals(obj.brickMax)) {
                if(this.brickAverage.Equals(obj.brickAverage)) {
                  if(this.brickStdDev.Equals(obj.brickStdDev)) {
                    return Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Aardvark.Base.Box3i>(this.brickBox, obj.brickBox);
                  } else {
                    return false;
                  }
                } else {
                  return false;
                }
              } else {
                return false;
              }
            } else {
              return false;
            }
          } else {
            return false;
          }
        } else {
          return false;
        }
      } else {
        return false;
      }
    } else {
      return false;
    }
  }
  
  [global::System.Diagnostics.DebuggerNonUserCode]
  public override bool Equals(object obj) {
    // Unboxes and defers to Equals(BrickInfo); any other runtime type, or null, returns false.
    if(obj is Aardvark.Volumes.BrickInfo) {
      return this.Equals((Aardvark.Volumes.BrickInfo)(obj));
    } else {
      return false;
    }
  }
}

[global::System.Serializable]
public abstract partial class VolumeStore : global::System.IDisposable {
  /// <summary>
  /// Cache for HistogramRelative: null (F# None) until the first read, then the normalised array.
  /// </summary>
  internal Microsoft.FSharp.Core.FSharpOption<double[]> relativeHistogram;

  internal Microsoft.FSharp.Core.FSharpOption<double> otsuThreshold;

  /// <summary>
  /// Per-type table of import functions. Each takes a target path and then a VolumeImportConfig,
  /// and is keyed by the .NET type of the pixel values.
  /// </summary>
  internal static global::System.Collections.Concurrent.ConcurrentDictionary<global::System.Type, Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<Aardvark.Volumes.VolumeImportConfig, Microsoft.FSharp.Core.Unit>>> importers;

  internal static global::System.Collections.Concurrent.ConcurrentDictionary<global::System.Type, Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<Aardvark.Volumes.VolumeImportConfig, Microsoft.FSharp.Core.Unit>>> compressedImporters;

  /// <summary>
  /// Per-type tables of factories that build a store from an already opened FileStream, one table
  /// each for the plain and the compressed layout.
  /// </summary>
  internal static global::System.Collections.Concurrent.ConcurrentDictionary<global::System.Type, Microsoft.FSharp.Core.FSharpFunc<global::System.IO.FileStream, Aardvark.Volumes.VolumeStore>> creators;

  internal static global::System.Collections.Concurrent.ConcurrentDictionary<global::System.Type, Microsoft.FSharp.Core.FSharpFunc<global::System.IO.FileStream, Aardvark.Volumes.VolumeStore>> compresseCcreators;

  internal static int loadGeneration;

  /// <summary>
  /// Level 0 is full resolution; GetSize checks levels against [0, Levels) and halves every axis
  /// per level.
  /// </summary>
  public abstract int Levels { get; }
  public abstract Aardvark.Base.V3i Size { get; }
  public abstract Aardvark.Base.V3i BrickSize { get; }
  public abstract int Border { get; }
  public abstract Aardvark.Base.PixFormat Format { get; }
  public abstract Aardvark.Rendering.TextureFormat TextureFormat { get; }
  /// <summary>
  /// Absolute bin counts; HistogramRelative divides them by the level-0 voxel count.
  /// </summary>
  public abstract long[] Histogram { get; }
  public abstract int InputChannels { get; }
  public abstract int StoreChannels { get; }
  public abstract void Release();
  public abstract System.Threading.Tasks.Task ReadZSliceAsync(int level, int z, Aardvark.Base.PixImage dst);
  public abstract System.Type ValueType { get; }
  public abstract Aardvark.Base.V3i GetBrickCount(int level);
  /// <summary>
  /// Fills a caller-supplied tensor with one brick and returns that brick's BrickInfo.
  /// </summary>
  public abstract System.Threading.Tasks.Task<Aardvark.Volumes.BrickInfo> ReadBrickAsync<T>(int level, Aardvark.Base.V3i id, Aardvark.Base.NativeTensor4<T> dst);
  public abstract System.Threading.Tasks.Task<Aardvark.Volumes.BrickInfo> ReadBrickInfo(int level, Aardvark.Base.V3i id);
  public abstract Aardvark.Volumes.VolumeData CreateVolumeData(Aardvark.Base.V3i size);
  /// <summary>
  /// Copies the region starting at srcOffset at the given level into dst at dstOffset, with dstSize
  /// giving the region's extent; the overloads below all reduce to this call.
  /// </summary>
  public abstract System.Threading.Tasks.Task ReadVolumeDataAsync(System.Threading.CancellationToken ct, int level, Aardvark.Base.V3i srcOffset, Aardvark.Volumes.VolumeData dst, Aardvark.Base.V3i dstOffset, Aardvark.Base.V3i dstSize);
  public abstract System.Threading.Tasks.Task<Aardvark.Volumes.BrickInfo> ReadBrickVolumeDataAsync(int level, Aardvark.Base.V3i id, Aardvark.Volumes.VolumeData dst);
  /// <summary>
  /// Thin pass-through to VolumeStoreInfo.TryOfFile; any checking of the file happens there.
  /// </summary>
  public static Microsoft.FSharp.Core.FSharpOption<Aardvark.Volumes.VolumeStoreInfo> TryGetInfo(string storeFile) {
    return Aardvark.Volumes.VolumeStoreInfo.TryOfFile(storeFile);
  }
  
  /// <summary>
  /// Opens the file read-only with FileShare.Read, so other readers can have it open at the same
  /// time, and a 256 KiB buffer. The header is read once to choose a creator, and that creator then
  /// receives the stream.
  /// </summary>
  public static Aardvark.Volumes.VolumeStore Open(string storeFile) {
    var fs = new global::System.IO.FileStream(storeFile, global::System.IO.FileMode.Open, global::System.IO.FileAccess.Read, global::System.IO.FileShare.Read, bufferSize: 262144, options: global::System.IO.FileOptions.None);
    var header = Aardvark.Volumes.VolumeStoreUtils.ReadStruct<Aardvark.Volumes.VolumeStoreUtils.VolumeStoreHeader>(fs);
    // Rewinds after reading the header so the creator parses the file from its first byte; without
    // this it would start reading in the middle of the header.
    fs.Position = 0L;
    if(header.Magic != 111520795881302ul) {
      throw new System.Exception("not a volume-store");
    }
    // Maps the header's format code to a pixel format; its .NET Type is the key the creator
    // lookups use.
    var pixFormat = TextureAtlasSlotUtils.FormatMap.Invoke(header.Format);
    if(header.Version == 1) {
      // Version 1 goes to the plain creator lookup; versions 2, 3 and 4 go to the compressed one,
      // and any other version fails with "bad store version".
      return Microsoft.FSharp.Core.FSharpFunc<global::System.Type, global::System.IO.FileStream>.InvokeFast<Aardvark.Volumes.VolumeStore>(BrickClosures.CreatorLookup.Instance, pixFormat.Type, fs);
    } else {
      if(header.Version == 2 || header.Version == 3 || header.Version == 4) {
        return Microsoft.FSharp.Core.FSharpFunc<global::System.Type, global::System.IO.FileStream>.InvokeFast<Aardvark.Volumes.VolumeStore>(BrickClosures.CompressedCreatorLookup.Instance, pixFormat.Type, fs);
      } else {
        return Microsoft.FSharp.Core.PrintfModule.PrintFormatToStringThenFail<Microsoft.FSharp.Core.FSharpFunc<int, Aardvark.Volumes.VolumeStore>, Aardvark.Volumes.VolumeStore>(new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<int, Aardvark.Volumes.VolumeStore>, Microsoft.FSharp.Core.Unit, string, Aardvark.Volumes.VolumeStore, int>("bad store version: %A")).Invoke(header.Version);
      }
    }
  }
  
  /// <summary>
  /// Optional arguments default as follows: overwrite false, minMax false, filterNan false,
  /// compress true, progress a callback that ignores its value. A scalar border becomes a V3i
  /// through ToCubeSize, and an absent border stays absent in the config.
  /// </summary>
  public static Aardvark.Volumes.VolumeStore Create(string storeFile, Aardvark.Volumes.VolumeInfo info, [global::Microsoft.FSharp.Core.OptionalArgumentAttribute] Microsoft.FSharp.Core.FSharpOption<bool> overwrite, [global::Microsoft.FSharp.Core.OptionalArgumentAttribute] Microsoft.FSharp.Core.FSharpOption<Aardvark.Base.V3i> brickSize, [global::Microsoft.FSharp.Core.OptionalArgumentAttribute] Microsoft.FSharp.Core.FSharpOption<int> border, [global::Microsoft.FSharp.Core.OptionalArgumentAttribute] Microsoft.FSharp.Core.FSharpOption<bool> minMax, [global::Microsoft.FSharp.Core.OptionalArgumentAttribute] Microsoft.FSharp.Core.FSharpOption<bool> filterNan, [global::Microsoft.FSharp.Core.OptionalArgumentAttribute] Microsoft.FSharp.Core.FSharpOption<bool> compress, [global::Microsoft.FSharp.Core.OptionalArgumentAttribute] Microsoft.FSharp.Core.FSharpOption<Microsoft.FSharp.Core.FSharpFunc<double, Microsoft.FSharp.Core.Unit>> progress) {
    var exists = global::System.IO.File.Exists(storeFile);
    global::System.Type ty;
    var format = info.Format;
    ty = format.Type;
    var overwriteValue = Microsoft.FSharp.Core.Operators.DefaultArg<bool>(overwrite, false);
    var minMaxValue = Microsoft.FSharp.Core.Operators.DefaultArg<bool>(minMax, false);
    var compressValue = Microsoft.FSharp.Core.Operators.DefaultArg<bool>(compress, true);
    var filterNanValue = Microsoft.FSharp.Core.Operators.DefaultArg<bool>(filterNan, false);
    var progressValue = Microsoft.FSharp.Core.Operators.DefaultArg<Microsoft.FSharp.Core.FSharpFunc<double, Microsoft.FSharp.Core.Unit>>(progress, BrickClosures.IgnoreDouble.Instance);
    var border2 = Microsoft.FSharp.Core.OptionModule.Map<int, Aardvark.Base.V3i>(BrickClosures.ToCubeSize.Instance, border);
    // Imports only when the file is missing or overwrite is set. An existing file with overwrite
    // off is opened as it stands, and info and the other settings are then not applied to it.
    if(!(exists) || overwriteValue) {
      // The importer is looked up by the pixel value type through CompressedImporterLookup,
      // whatever compress holds; compress is carried in the config handed to that importer.
      Microsoft.FSharp.Core.FSharpFunc<global::System.Type, string>.InvokeFast<Aardvark.Volumes.VolumeImportConfig, Microsoft.FSharp.Core.Unit>(BrickClosures.CompressedImporterLookup.Instance, ty, storeFile, new Aardvark.Volumes.VolumeImportConfig(info: info, brickSize: brickSize, border: border2, minMax: minMaxValue, filterNan: filterNanValue, compress: compressValue, progress: progressValue));
    }
    // Reopens through Open in every case, so the header checks and creator dispatch also apply to
    // a file just written.
    return global::Aardvark.Volumes.VolumeStore.Open(storeFile);
  }
  
  public bool MinMaxMipMaps {
    get {
      // True exactly when the store keeps more channels than the input had, for example 1 input
      // channel and 3 stored channels.
      return this.StoreChannels > this.InputChannels;
    }
  }
  /// <summary>
  /// Same read with CancellationToken.None, so it cannot be cancelled.
  /// </summary>
  public System.Threading.Tasks.Task ReadVolumeDataAsync(int level, Aardvark.Base.V3i srcOffset, Aardvark.Volumes.VolumeData dst, Aardvark.Base.V3i dstOffset, Aardvark.Base.V3i size) {
    return this.ReadVolumeDataAsync(global::System.Threading.CancellationToken.None, level, srcOffset, dst, dstOffset, size);
  }
  
  public System.Threading.Tasks.Task ReadVolumeDataAsync(int level, Aardvark.Volumes.VolumeData dst) {
    // Fills all of dst from the origin of the level; dst.Size sets the extent, so a dst smaller
    // than the level yields only the corner at the origin.
    return this.ReadVolumeDataAsync(global::System.Threading.CancellationToken.None, level, Aardvark.Base.V3i.Zero, dst, Aardvark.Base.V3i.Zero, dst.Size);
  }
  
  /// <summary>
  /// The destination is sized and allocated at once, on the calling thread. The read itself is
  /// wrapped in an F# async and started as a task with default options and no cancellation token,
  /// and the task's result is that same data object.
  /// </summary>
  public System.Threading.Tasks.Task<Aardvark.Volumes.VolumeData> GetVolumeDataAsync(int level) {
    var size = this.GetSize(level);
    var data = this.CreateVolumeData(size);
    Microsoft.FSharp.Control.FSharpAsync<Aardvark.Volumes.VolumeData> _arg1 = Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Aardvark.Volumes.VolumeData>(new BrickClosures.ReadLevelVolumeData(this, level, data));
    return Microsoft.FSharp.Control.FSharpAsync.StartAsTask<Aardvark.Volumes.VolumeData>(_arg1, taskCreationOptions: null, cancellationToken: null);
  }
  
  /// <summary>
  /// Like the overload above, but the region starts at srcOff and has the given size. Bounds are
  /// not checked here; that is left to the abstract reader.
  /// </summary>
  public System.Threading.Tasks.Task<Aardvark.Volumes.VolumeData> GetVolumeDataAsync(int level, Aardvark.Base.V3i srcOff, Aardvark.Base.V3i size) {
    var data = this.CreateVolumeData(size);
    Microsoft.FSharp.Control.FSharpAsync<Aardvark.Volumes.VolumeData> _arg1 = Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Aardvark.Volumes.VolumeData>(new BrickClosures.VolumeDataReader(this, level, srcOff, data));
    return Microsoft.FSharp.Control.FSharpAsync.StartAsTask<Aardvark.Volumes.VolumeData>(_arg1, taskCreationOptions: null, cancellationToken: null);
  }
  
  /// <summary>
  /// Blocking form: allocates the level's full size and waits on the read. Task.Wait wraps any
  /// failure in an AggregateException.
  /// </summary>
  public Aardvark.Volumes.VolumeData GetVolumeData(int level) {
    var size = this.GetSize(level);
    var data = this.CreateVolumeData(size);
    this.ReadVolumeDataAsync(global::System.Threading.CancellationToken.None, level, srcOffset: Aardvark.Base.V3i.Zero, dst: data, dstOffset: Aardvark.Base.V3i.Zero, dstSize: data.Size).Wait();
    return data;
  }
  
  /// <summary>
  /// Blocking read of the size-sized region starting at srcOff into a fresh buffer, written from
  /// that buffer's origin.
  /// </summary>
  public Aardvark.Volumes.VolumeData GetVolumeData(int level, Aardvark.Base.V3i srcOff, Aardvark.Base.V3i size) {
    var data = this.CreateVolumeData(size);
    this.ReadVolumeDataAsync(global::System.Threading.CancellationToken.None, level: level, srcOffset: srcOff, dst: data, dstOffset: Aardvark.Base.V3i.Zero, dstSize: data.Size).Wait();
    return data;
  }
  
  public System.Threading.Tasks.Task<Aardvark.Volumes.VolumeData> GetBrickVolumeAsync(int level, Aardvark.Base.V3i id) {
    // A brick buffer includes the border on both sides of each axis: brick size 32³ with border 1
    // gives 34³.
    var sz = this.BrickSize + this.Border * 2;
    var vol = this.CreateVolumeData(sz);
    // The reader fills vol; the continuation built from DestinationSelector over vol gives the
    // task's VolumeData result.
    return this.ReadBrickVolumeDataAsync(level, id, dst: vol).ContinueWith<Aardvark.Volumes.VolumeData>(new global::System.Func<System.Threading.Tasks.Task<Aardvark.Volumes.BrickInfo>, Aardvark.Volumes.VolumeData>(new BrickClosures.DestinationSelector(vol).Invoke));
  }
  
  public double[] HistogramRelative {
    get {
      // Returns the cached array when one exists, the same instance on every call, so a caller
      // that changes it changes the cache.
      var matchValue = this.relativeHistogram;
      if(!object.ReferenceEquals(matchValue, null)) {
        return matchValue.Value;
      }
      var size = this.Size;
      // The product is taken in long so large volumes do not overflow int: 2048³ is 8,589,934,592
      // voxels. Only the level-0 Size is used.
      var total = ((long)size.X) * ((long)size.Y) * ((long)size.Z);
      var arr = this.Histogram;
      if(arr == null) {
        throw new System.ArgumentNullException("array");
      }
      var hist = new double[arr.Length];
      {
        var upper = hist.Length - 1;
        for(var i = 0; i <= upper; ++i) {
          // Each bin becomes its share of all voxels: 512 counts out of 1024 voxels gives 0.5.
          // With a zero total, double division gives NaN or infinity rather than an exception.
          hist[i] = ((double)arr[i]) / ((double)total);
        }
      }
      // Stored only after the whole array is filled, so the cache never holds a partial histogram.
      this.relativeHistogram = Microsoft.FSharp.Core.FSharpOption<double[]>.Some(hist);
      return hist;
    }
  }
  
  /// <summary>
  /// A count larger than the bin count returns the cached relative array itself. Any count up to
  /// the bin count goes through SumBins on that array, so the result is whatever SumBins makes of
  /// it.
  /// </summary>
  public double[] GetHistogram(int count) {
    var rel = this.HistogramRelative;
    if(count > rel.Length) {
      return rel;
    } else {
      var arr = rel;
      return BrickClosures.SumBins(arr, arr, count);
    }
  }
  
  public Aardvark.Base.V3i GetSize(int level) {
    Microsoft.FSharp.Core.FSharpFunc<int, Microsoft.FSharp.Core.FSharpFunc<int, Microsoft.FSharp.Core.Unit>> matchValue;
    // Levels outside [0, Levels) fail with a message giving the level and Levels, before any size
    // is computed.
    if(level < 0 || level >= this.Levels) {
      matchValue = Microsoft.FSharp.Core.PrintfModule.PrintFormatToStringThenFail<Microsoft.FSharp.Core.FSharpFunc<int, Microsoft.FSharp.Core.FSharpFunc<int, Microsoft.FSharp.Core.Unit>>, Microsoft.FSharp.Core.Unit>(new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<int, Microsoft.FSharp.Core.FSharpFunc<int, Microsoft.FSharp.Core.Unit>>, Microsoft.FSharp.Core.Unit, string, Microsoft.FSharp.Core.Unit, System.Tuple<int, int>>("[VolumeStore] level %d out of bounds [0..%d)"));
      Microsoft.FSharp.Core.FSharpFunc<int, int>.InvokeFast<Microsoft.FSharp.Core.Unit>(new BrickClosures.IntCurriedClosure2(matchValue), level, this.Levels);
    }
    var sz = this.Size;
    // Each level halves every axis, with integer division that truncates: level 2 divides by 4.
    var div = 1 << level;
    var sizeX = sz.X / div;
    int resultX;
    // Each axis is clamped to at least 1, so coarse levels never reach zero. For Size (512, 256,
    // 3) at level 2, 512/4 = 128, 256/4 = 64 and 3/4 = 0, which is clamped, giving (128, 64, 1).
    if(1 < sizeX) {
      resultX = sizeX;
    } else {
      resultX = 1;
    }
    var sizeY = sz.Y / div;
    int resultY;
    if(1 < sizeY) {
      resultY = sizeY;
    } else {
      resultY = 1;
    }
    var sizeZ = sz.Z / div;
    int resultZ;
    if(1 < sizeZ) {
      resultZ = sizeZ;
    } else {
      resultZ = 1;
    }
    return new Aardvark.Base.V3i(resultX, resultY, resultZ);
  }
  
  public void ReadZSlice(int level, int z, Aardvark.Base.PixImage dst) {
    // Blocking wrapper; dst must already match the level's slice layout, since it is passed
    // straight to ReadZSliceAsync.
    this.ReadZSliceAsync(level, z, dst).Wait();
  }
  
  public Aardvark.Base.PixImage GetZSlice(int level, int z) {
    // Allocates an image with the store's Format, as wide and high as the level's X and Y extent,
    // then blocks until the slice is read into it.
    var sz = this.GetSize(level);
    var img = Aardvark.Base.PixImage.Create(this.Format, (long)sz.X, (long)sz.Y);
    this.ReadZSliceAsync(level, z, img).Wait();
    return img;
  }
  
  /// <summary>
  /// Every call runs Release first; nothing here records that the store was already released. With
  /// disposing true it also suppresses finalisation; with false it only logs a leak warning.
  /// </summary>
  internal void Dispose(bool disposing) {
    this.Release();
    if(disposing) {
      global::System.GC.SuppressFinalize((object)(this));
    } else {
      var format = new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, string, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>("[VolumeStore] GC found leaking store");
      Microsoft.FSharp.Core.PrintfModule.PrintFormatToStringThen<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>(Aardvark.Base.Log.WriteWarn, format);
    }
  }
  
  public void Dispose() {
    // Both the public Dispose and the explicit IDisposable.Dispose run the disposing path.
    this.Dispose(true);
  }
  
  void global::System.IDisposable.Dispose() {
    this.Dispose(true);
  }
  
  /// <summary>
  /// Runs once, before the first use of VolumeStore, and sets the shared
  /// BrickClosures.ActiveLoaderCount to zero.
  /// </summary>
  static VolumeStore() {
    BrickClosures.ActiveLoaderCount = 0;
  }
}
