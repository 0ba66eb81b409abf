namespace App.TextureAtlas
{
    using System;
    using System.Collections;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.IO.Compression;
    using System.IO.MemoryMappedFiles;
    using System.Security.Cryptography;
    using Aardvark.Base;
    using Microsoft.FSharp.Core;
    using Microsoft.FSharp.Control;
    using Microsoft.FSharp.Reflection;
    using Microsoft.FSharp.Collections;
    using Aardvark.Base.Incremental;
    using Aardvark.Rendering;
    using K4os.Compression.LZ4;

    #pragma warning disable 1591
    /// <summary>
    /// Static helpers shared by the atlas slot type: a texture-format lookup, a shared random
    /// source, a counter, and the fixed integer/float scaling constants set in the static
    /// constructor.
    /// </summary>
    internal static class TextureAtlasSlotUtils
    {
        /// <summary>
        /// Built once in the static constructor and never reassigned. Every lookup goes through
        /// this single table.
        /// </summary>
        [DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal static readonly global::Microsoft.FSharp.Core.FSharpFunc<global::Aardvark.Rendering.TextureFormat, global::Aardvark.Base.PixFormat> FormatMap;
        /// <summary>
        /// One instance shared by every caller of this class, created in the static constructor.
        /// </summary>
        [DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal static readonly global::Aardvark.Base.RandomSystem Random;
        /// <summary>
        /// A plain static field with no locking or Interlocked use here. Concurrent increments
        /// elsewhere are not atomic unless the caller makes them so.
        /// </summary>
        [DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal static int Counter;

        /// <summary>
        /// Combines the slot's fields into one hash, from content down to bounds. Each step shifts and mixes
        /// the previous value, so the result depends on field order, and swapping two lines changes
        /// every hash. Every field compared in EqualSlots is hashed here, which keeps equal slots
        /// hashing equal; a field added to one method must be added to the other.
        /// </summary>
        [DebuggerNonUserCode]
        internal static int HashSlot(global::System.Collections.IEqualityComparer comp, global::Aardvark.Volumes.TextureAtlasSlot @this, global::Microsoft.FSharp.Core.Unit unitVar)
        {
            // The seed is zero, so the first step reduces to the constant plus the hash of content.
            int h = 0;
            // All arithmetic is unchecked int, so overflow wraps instead of throwing. The shifts
            // are arithmetic, so a negative h stays negative under h >> 2.
            h = -1640531527 + global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<global::Aardvark.Base.Box3d>(comp, @this.content) + ((h << 6) + (h >> 2));
            h = -1640531527 + global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<double>(comp, @this.stdDev) + ((h << 6) + (h >> 2));
            h = -1640531527 + global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<double>(comp, @this.average) + ((h << 6) + (h >> 2));
            h = -1640531527 + global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<double>(comp, @this.max) + ((h << 6) + (h >> 2));
            h = -1640531527 + global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<double>(comp, @this.min) + ((h << 6) + (h >> 2));
            h = -1640531527 + global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<global::Aardvark.Base.V3i>(comp, @this.size) + ((h << 6) + (h >> 2));
            h = -1640531527 + global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<global::Aardvark.Base.V3i>(comp, @this.id) + ((h << 6) + (h >> 2));
            // index is an int and goes in as its own value, with no call through the comparer.
            h = -1640531527 + (@this.index + ((h << 6) + (h >> 2)));
            h = -1640531527 + global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<global::Aardvark.Base.Box3d>(comp, @this.textureBounds) + ((h << 6) + (h >> 2));
            h = -1640531527 + global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<global::Aardvark.Base.Box3d>(comp, @this.bounds) + ((h << 6) + (h >> 2));
            return h;
        }

        /// <summary>
        /// Structural equality through the supplied comparer. It tests bounds first and content last, the
        /// reverse of the hash order, and returns false at the first field that differs. The double
        /// fields use ==, so two NaN values are unequal here, while AreSlotsEquivalent treats them
        /// as equal. Under this method a slot holding NaN is not equal even to itself.
        /// </summary>
        [DebuggerNonUserCode]
        internal static bool EqualSlots(global::Aardvark.Volumes.TextureAtlasSlot @this, global::Aardvark.Volumes.TextureAtlasSlot that, global::System.Collections.IEqualityComparer comp, global::Microsoft.FSharp.Core.Unit unitVar)
        {
            // Box3d fields go through the comparer, so the comparer decides how their components
            // match.
            if (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<global::Aardvark.Base.Box3d>(comp, @this.bounds, that.bounds) && global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<global::Aardvark.Base.Box3d>(comp, @this.textureBounds, that.textureBounds))
            {
                if (@this.index == that.index)
                {
                    if (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<global::Aardvark.Base.V3i>(comp, @this.id, that.id))
                    {
                        if (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<global::Aardvark.Base.V3i>(comp, @this.size, that.size))
                        {
                            // A plain == on doubles: NaN never matches, and 0.0 and -0.0 do match.
                            if (@this.min == that.min)
                            {
                                if (@this.max == that.max)
                                {
                                    if (@this.average == that.average)
                                    {
                                        if (@this.stdDev == that.stdDev)
                                        {
                                            // Reached only when bounds, textureBounds, index, id, size, min, max, average and stdDev
                                            // all match. The result then rests on content alone.
                                            return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<global::Aardvark.Base.Box3d>(comp, @this.content, that.content);
                                        }
                                        else
                                        {
                                            return false;
                                        }
                                    }
                                    else
                                    {
                                        return false;
                                    }
                                }
                                else
                                {
                                    return false;
                                }
                            }
                            else
                            {
                                return false;
                            }
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Equality in the sense where NaN equals NaN. It checks only min, max, average, stdDev and content; textureBounds,
        /// index, id and size are ignored. Two slots that differ only in those four fields count as
        /// equal here but not in EqualSlots. Code that keys on this method must not assume it
        /// agrees with HashSlot, which hashes all fields.
        /// </summary>
        [DebuggerNonUserCode]
        internal static bool AreSlotsEquivalent(global::Aardvark.Volumes.TextureAtlasSlot @this, global::Aardvark.Volumes.TextureAtlasSlot obj, global::Microsoft.FSharp.Core.Unit unitVar)
        {
            double x = @this.min;
            double y = obj.min;
            bool equal;
            // Equal values, including 0.0 against -0.0, count as a match.
            if (x == y)
            {
                equal = true;
            }
            else if (x != x)
            {
                equal = y != y;
            }
            else
            {
                // Both values are non-NaN and differ, so the pair does not match.
                equal = false;
            }
            // The same three-way test repeats for max, average and stdDev. Any mismatch ends the method with
            // false before content is compared.
            if (equal)
            {
                x = @this.max;
                y = obj.max;
                bool equal1;
                if (x == y)
                {
                    equal1 = true;
                }
                else if (x != x)
                {
                    equal1 = y != y;
                }
                else
                {
                    equal1 = false;
                }
                if (equal1)
                {
                    x = @this.average;
                    y = obj.average;
                    bool equal2;
                    if (x == y)
                    {
                        equal2 = true;
                    }
                    else if (x != x)
                    {
                        equal2 = y != y;
                    }
                    else
                    {
                        equal2 = false;
                    }
                    if (equal2)
                    {
                        x = @this.stdDev;
                        y = obj.stdDev;
                        bool equal3;
                        if (x == y)
                        {
                            equal3 = true;
                        }
                        else if (x != x)
                        {
                            equal3 = y != y;
                        }
                        else
                        {
                            equal3 = false;
                        }
                        if (equal3)
                        {
                            // The Box3d field uses the same NaN-equals-NaN equality as the double
                            // fields above, not the comparer-based form used in EqualSlots.
                            return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<global::Aardvark.Base.Box3d>(@this.content, obj.content);
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Runs once, before the first use of any member of this class. Besides this class's own
        /// fields, it writes the shared scaling constants of Lerper and LerperFilterNan. Those
        /// constants hold their real values only after something touches this class.
        /// </summary>
        static TextureAtlasSlotUtils()
        { 
            // Builds the table from a list of pairs. Several keys share one PixFormat, for example
            // ByteGray appears twice and so does UShortRGBA, so the map is many-to-one and cannot
            // be reversed without losing keys. How a key missing from the list behaves depends on
            // lookupTable.
            FormatMap = global::Aardvark.Base.NiceUtilities.LookupTable.lookupTable<global::Aardvark.Rendering.TextureFormat, global::Aardvark.Base.PixFormat>(global::Microsoft.FSharp.Collections.ListModule.OfArray<global::System.Tuple<global::Aardvark.Rendering.TextureFormat, global::Aardvark.Base.PixFormat>>(new global::System.Tuple<global::Aardvark.Rendering.TextureFormat, global::Aardvark.Base.PixFormat>[]
            {
                new global::System.Tuple<global::Aardvark.Rendering.TextureFormat, global::Aardvark.Base.PixFormat>((global::Aardvark.Rendering.TextureFormat) 1234, global::Aardvark.Base.PixFormat.ByteBGR),
                new global::System.Tuple<global::Aardvark.Rendering.TextureFormat, global::Aardvark.Base.PixFormat>((global::Aardvark.Rendering.TextureFormat) 1235, global::Aardvark.Base.PixFormat.ByteBGRA),
                new global::System.Tuple<global::Aardvark.Rendering.TextureFormat, global::Aardvark.Base.PixFormat>((global::Aardvark.Rendering.TextureFormat) 32849, global::Aardvark.Base.PixFormat.ByteRGB),
                new global::System.Tuple<global::Aardvark.Rendering.TextureFormat, global::Aardvark.Base.PixFormat>((global::Aardvark.Rendering.TextureFormat) 32852, global::Aardvark.Base.PixFormat.UShortRGB),
                new global::System.Tuple<global::Aardvark.Rendering.TextureFormat, global::Aardvark.Base.PixFormat>((global::Aardvark.Rendering.TextureFormat) 32856, global::Aardvark.Base.PixFormat.ByteRGBA),
                new global::System.Tuple<global::Aardvark.Rendering.TextureFormat, global::Aardvark.Base.PixFormat>((global::Aardvark.Rendering.TextureFormat) 32859, global::Aardvark.Base.PixFormat.UShortRGBA),
                new global::System.Tuple<global::Aardvark.Rendering.TextureFormat, global::Aardvark.Base.PixFormat>((global::Aardvark.Rendering.TextureFormat) 33321, global::Aardvark.Base.PixFormat.ByteGray),
                new global::System.Tuple<global::Aardvark.Rendering.TextureFormat, global::Aardvark.Base.PixFormat>((global::Aardvark.Rendering.TextureFormat) 33322, global::Aardvark.Base.PixFormat.UShortGray),
                new global::System.Tuple<global::Aardvark.Rendering.TextureFormat, global::Aardvark.Base.PixFormat>((global::Aardvark.Rendering.TextureFormat) 33323, new global::Aardvark.Base.PixFormat(typeof(byte), (global::Aardvark.Base.Col.Format) 18)),
                new global::System.Tuple<global::Aardvark.Rendering.TextureFormat, global::Aardvark.Base.PixFormat>((global::Aardvark.Rendering.TextureFormat) 33324, new global::Aardvark.Base.PixFormat(typeof(ushort), (global::Aardvark.Base.Col.Format) 18)),
                new global::System.Tuple<global::Aardvark.Rendering.TextureFormat, global::Aardvark.Base.PixFormat>((global::Aardvark.Rendering.TextureFormat) 33326, global::Aardvark.Base.PixFormat.FloatGray),
                new global::System.Tuple<global::Aardvark.Rendering.TextureFormat, global::Aardvark.Base.PixFormat>((global::Aardvark.Rendering.TextureFormat) 33328, new global::Aardvark.Base.PixFormat(typeof(float), (global::Aardvark.Base.Col.Format) 18)),
                new global::System.Tuple<global::Aardvark.Rendering.TextureFormat, global::Aardvark.Base.PixFormat>((global::Aardvark.Rendering.TextureFormat) 33329, new global::Aardvark.Base.PixFormat(typeof(sbyte), global::Aardvark.Base.Col.Format.Gray)),
                new global::System.Tuple<global::Aardvark.Rendering.TextureFormat, global::Aardvark.Base.PixFormat>((global::Aardvark.Rendering.TextureFormat) 33330, global::Aardvark.Base.PixFormat.ByteGray),
                new global::System.Tuple<global::Aardvark.Rendering.TextureFormat, global::Aardvark.Base.PixFormat>((global::Aardvark.Rendering.TextureFormat) 33331, new global::Aardvark.Base.PixFormat(typeof(short), global::Aardvark.Base.Col.Format.Gray)),
                new global::System.Tuple<global::Aardvark.Rendering.TextureFormat, global::Aardvark.Base.PixFormat>((global::Aardvark.Rendering.TextureFormat) 33332, global::Aardvark.Base.PixFormat.UShortGray),
                new global::System.Tuple<global::Aardvark.Rendering.TextureFormat, global::Aardvark.Base.PixFormat>((global::Aardvark.Rendering.TextureFormat) 33333, new global::Aardvark.Base.PixFormat(typeof(int), global::Aardvark.Base.Col.Format.Gray)),
                new global::System.Tuple<global::Aardvark.Rendering.TextureFormat, global::Aardvark.Base.PixFormat>((global::Aardvark.Rendering.TextureFormat) 33334, global::Aardvark.Base.PixFormat.UIntGray),
                new global::System.Tuple<global::Aardvark.Rendering.TextureFormat, global::Aardvark.Base.PixFormat>((global::Aardvark.Rendering.TextureFormat) 33335, new global::Aardvark.Base.PixFormat(typeof(sbyte), (global::Aardvark.Base.Col.Format) 18)),
                new global::System.Tuple<global::Aardvark.Rendering.TextureFormat, global::Aardvark.Base.PixFormat>((global::Aardvark.Rendering.TextureFormat) 33336, new global::Aardvark.Base.PixFormat(typeof(byte), (global::Aardvark.Base.Col.Format) 18)),
                new global::System.Tuple<global::Aardvark.Rendering.TextureFormat, global::Aardvark.Base.PixFormat>((global::Aardvark.Rendering.TextureFormat) 33337, new global::Aardvark.Base.PixFormat(typeof(short), (global::Aardvark.Base.Col.Format) 18)),
                new global::System.Tuple<global::Aardvark.Rendering.TextureFormat, global::Aardvark.Base.PixFormat>((global::Aardvark.Rendering.TextureFormat) 33338, new global::Aardvark.Base.PixFormat(typeof(ushort), (global::Aardvark.Base.Col.Format) 18)),
                new global::System.Tuple<global::Aardvark.Rendering.TextureFormat, global::Aardvark.Base.PixFormat>((global::Aardvark.Rendering.TextureFormat) 33339, new global::Aardvark.Base.PixFormat(typeof(int), (global::Aardvark.Base.Col.Format) 18)),
                new global::System.Tuple<global::Aardvark.Rendering.TextureFormat, global::Aardvark.Base.PixFormat>((global::Aardvark.Rendering.TextureFormat) 33340, new global::Aardvark.Base.PixFormat(typeof(uint), (global::Aardvark.Base.Col.Format) 18)),
                new global::System.Tuple<global::Aardvark.Rendering.TextureFormat, global::Aardvark.Base.PixFormat>((global::Aardvark.Rendering.TextureFormat) 34836, global::Aardvark.Base.PixFormat.FloatRGBA),
                new global::System.Tuple<global::Aardvark.Rendering.TextureFormat, global::Aardvark.Base.PixFormat>((global::Aardvark.Rendering.TextureFormat) 34837, global::Aardvark.Base.PixFormat.FloatRGB),
                new global::System.Tuple<global::Aardvark.Rendering.TextureFormat, global::Aardvark.Base.PixFormat>((global::Aardvark.Rendering.TextureFormat) 36208, global::Aardvark.Base.PixFormat.UIntRGBA),
                new global::System.Tuple<global::Aardvark.Rendering.TextureFormat, global::Aardvark.Base.PixFormat>((global::Aardvark.Rendering.TextureFormat) 36209, global::Aardvark.Base.PixFormat.UIntRGB),
                new global::System.Tuple<global::Aardvark.Rendering.TextureFormat, global::Aardvark.Base.PixFormat>((global::Aardvark.Rendering.TextureFormat) 36214, global::Aardvark.Base.PixFormat.UShortRGBA),
                new global::System.Tuple<global::Aardvark.Rendering.TextureFormat, global::Aardvark.Base.PixFormat>((global::Aardvark.Rendering.TextureFormat) 36215, global::Aardvark.Base.PixFormat.UShortRGB),
                new global::System.Tuple<global::Aardvark.Rendering.TextureFormat, global::Aardvark.Base.PixFormat>((global::Aardvark.Rendering.TextureFormat) 36220, global::Aardvark.Base.PixFormat.ByteRGBA),
                new global::System.Tuple<global::Aardvark.Rendering.TextureFormat, global::Aardvark.Base.PixFormat>((global::Aardvark.Rendering.TextureFormat) 36221, global::Aardvark.Base.PixFormat.ByteRGB),
                new global::System.Tuple<global::Aardvark.Rendering.TextureFormat, global::Aardvark.Base.PixFormat>((global::Aardvark.Rendering.TextureFormat) 36226, new global::Aardvark.Base.PixFormat(typeof(int), global::Aardvark.Base.Col.Format.RGBA)),
                new global::System.Tuple<global::Aardvark.Rendering.TextureFormat, global::Aardvark.Base.PixFormat>((global::Aardvark.Rendering.TextureFormat) 36227, new global::Aardvark.Base.PixFormat(typeof(int), global::Aardvark.Base.Col.Format.RGB)),
                new global::System.Tuple<global::Aardvark.Rendering.TextureFormat, global::Aardvark.Base.PixFormat>((global::Aardvark.Rendering.TextureFormat) 36232, new global::Aardvark.Base.PixFormat(typeof(short), global::Aardvark.Base.Col.Format.RGBA)),
                new global::System.Tuple<global::Aardvark.Rendering.TextureFormat, global::Aardvark.Base.PixFormat>((global::Aardvark.Rendering.TextureFormat) 36233, new global::Aardvark.Base.PixFormat(typeof(short), global::Aardvark.Base.Col.Format.RGB)),
                new global::System.Tuple<global::Aardvark.Rendering.TextureFormat, global::Aardvark.Base.PixFormat>((global::Aardvark.Rendering.TextureFormat) 36238, new global::Aardvark.Base.PixFormat(typeof(sbyte), global::Aardvark.Base.Col.Format.RGBA)),
                new global::System.Tuple<global::Aardvark.Rendering.TextureFormat, global::Aardvark.Base.PixFormat>((global::Aardvark.Rendering.TextureFormat) 36239, new global::Aardvark.Base.PixFormat(typeof(sbyte), global::Aardvark.Base.Col.Format.RGB)),
                new global::System.Tuple<global::Aardvark.Rendering.TextureFormat, global::Aardvark.Base.PixFormat>((global::Aardvark.Rendering.TextureFormat) 36756, new global::Aardvark.Base.PixFormat(typeof(sbyte), global::Aardvark.Base.Col.Format.Gray)),
                new global::System.Tuple<global::Aardvark.Rendering.TextureFormat, global::Aardvark.Base.PixFormat>((global::Aardvark.Rendering.TextureFormat) 36757, new global::Aardvark.Base.PixFormat(typeof(sbyte), (global::Aardvark.Base.Col.Format) 18)),
                new global::System.Tuple<global::Aardvark.Rendering.TextureFormat, global::Aardvark.Base.PixFormat>((global::Aardvark.Rendering.TextureFormat) 36758, new global::Aardvark.Base.PixFormat(typeof(sbyte), global::Aardvark.Base.Col.Format.RGB)),
                new global::System.Tuple<global::Aardvark.Rendering.TextureFormat, global::Aardvark.Base.PixFormat>((global::Aardvark.Rendering.TextureFormat) 36759, new global::Aardvark.Base.PixFormat(typeof(sbyte), global::Aardvark.Base.Col.Format.RGBA)),
                new global::System.Tuple<global::Aardvark.Rendering.TextureFormat, global::Aardvark.Base.PixFormat>((global::Aardvark.Rendering.TextureFormat) 36760, new global::Aardvark.Base.PixFormat(typeof(short), global::Aardvark.Base.Col.Format.Gray)),
                new global::System.Tuple<global::Aardvark.Rendering.TextureFormat, global::Aardvark.Base.PixFormat>((global::Aardvark.Rendering.TextureFormat) 36761, new global::Aardvark.Base.PixFormat(typeof(short), (global::Aardvark.Base.Col.Format) 18)),
                new global::System.Tuple<global::Aardvark.Rendering.TextureFormat, global::Aardvark.Base.PixFormat>((global::Aardvark.Rendering.TextureFormat) 36762, new global::Aardvark.Base.PixFormat(typeof(short), global::Aardvark.Base.Col.Format.RGB)),
                new global::System.Tuple<global::Aardvark.Rendering.TextureFormat, global::Aardvark.Base.PixFormat>((global::Aardvark.Rendering.TextureFormat) 36763, new global::Aardvark.Base.PixFormat(typeof(short), global::Aardvark.Base.Col.Format.RGBA))
            }));
            // The shared random source. Every consumer draws from this one sequence.
            Random = new global::Aardvark.Base.RandomSystem();
            // Each constant is followed by a bump of the init level from 1 to 6. A reader can tell
            // from the level how many constants are already set, so keep each assignment before
            // its level step and the steps in increasing order.
            global::Aardvark.Volumes.VolumeStoreUtils.LerperFilterNan.byteToDouble = 1.0 / 255.0;
            global::Aardvark.Volumes.VolumeStoreUtils.LerperFilterNan.FilterNanInitLevel = 1;
            // The multiplier sits just under 256 so that a truncating conversion maps 1.0 to 255
            // and not 256. For example, 1.0 gives 255.9999999999999, which truncates to 255, and
            // 0.5 gives about 127.99, which truncates to 127.
            global::Aardvark.Volumes.VolumeStoreUtils.LerperFilterNan.doubleToByte = 255.9999999999999;
            global::Aardvark.Volumes.VolumeStoreUtils.LerperFilterNan.FilterNanInitLevel = 2;
            // The same margin for 16 bits: 1.0 times 65535.99999999999 truncates to 65535, which
            // stays inside the ushort range.
            global::Aardvark.Volumes.VolumeStoreUtils.LerperFilterNan.doubleToUShort = 65535.99999999999;
            global::Aardvark.Volumes.VolumeStoreUtils.LerperFilterNan.FilterNanInitLevel = 3;
            // Maps 65535 to exactly 1.0 and 0 to 0.0. This is the inverse range of doubleToUShort.
            global::Aardvark.Volumes.VolumeStoreUtils.LerperFilterNan.uShortToDouble = 1.0 / 65535.0;
            global::Aardvark.Volumes.VolumeStoreUtils.LerperFilterNan.FilterNanInitLevel = 4;
            // Just under 2^32, so a truncating conversion of 1.0 yields 4294967295, the uint
            // maximum, instead of overflowing to 2^32.
            global::Aardvark.Volumes.VolumeStoreUtils.LerperFilterNan.doubleToUInt = 4.294967295999999e+09;
            global::Aardvark.Volumes.VolumeStoreUtils.LerperFilterNan.FilterNanInitLevel = 5;
            // Maps the uint maximum 4294967295 to 1.0.
            global::Aardvark.Volumes.VolumeStoreUtils.LerperFilterNan.uIntToDouble = 1.0 / 4.294967295e+09;
            global::Aardvark.Volumes.VolumeStoreUtils.LerperFilterNan.FilterNanInitLevel = 6;
            // Lerper receives the same six constants as LerperFilterNan, in the same order, with
            // its own init level counted from 1 to 6. If one set changes, change the other to
            // match, or the two will scale values differently.
            global::Aardvark.Volumes.VolumeStoreUtils.Lerper.byteToDouble = 1.0 / 255.0;
            global::Aardvark.Volumes.VolumeStoreUtils.Lerper.LerperInitLevel = 1;
            global::Aardvark.Volumes.VolumeStoreUtils.Lerper.doubleToByte = 255.9999999999999;
            global::Aardvark.Volumes.VolumeStoreUtils.Lerper.LerperInitLevel = 2;
            global::Aardvark.Volumes.VolumeStoreUtils.Lerper.doubleToUShort = 65535.99999999999;
            global::Aardvark.Volumes.VolumeStoreUtils.Lerper.LerperInitLevel = 3;
            global::Aardvark.Volumes.VolumeStoreUtils.Lerper.uShortToDouble = 1.0 / 65535.0;
            global::Aardvark.Volumes.VolumeStoreUtils.Lerper.LerperInitLevel = 4;
            global::Aardvark.Volumes.VolumeStoreUtils.Lerper.doubleToUInt = 4.294967295999999e+09;
            global::Aardvark.Volumes.VolumeStoreUtils.Lerper.LerperInitLevel = 5;
            global::Aardvark.Volumes.VolumeStoreUtils.Lerper.uIntToDouble = 1.0 / 4.294967295e+09;
            global::Aardvark.Volumes.VolumeStoreUtils.Lerper.LerperInitLevel = 6;
        }
    }

    #pragma warning restore 1591
}
