/*
 * Defines AnimationKind, a closed set of eight animation variants shaped as an F# union. Six cases
 * carry no data (Linear, QuadInOut, Parametric, Cubic, Exp, Tanh) and are held as shared
 * instances. Two cases, Spring and Pow, each carry one double and are built as nested subclasses
 * through NewSpring and NewPow. Every instance stores an integer tag from 0 to 7, and the Is*
 * properties, hashing and equality all switch on that tag, checking the tag first and then the
 * single double payload. Ordering is handed to Comparers in the Comparison namespace, and text
 * output goes through F# printf formatting.
 */
namespace Velvilio.Volumes.Api;

using System;
using System.Runtime;
using Microsoft.FSharp.Core;

/// <summary>
/// The constructor is internal, so code outside this assembly gets values only through the case
/// properties and factories. RequireQualifiedAccess from FSharp.Core makes F# callers write
/// AnimationKind.Linear rather than Linear. The DebuggerDisplay attribute routes the debugger's
/// summary through __DebugDisplay.
/// </summary>
[global::System.Serializable]
[global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Auto, CharSet = global::System.Runtime.InteropServices.CharSet.Auto)]
[global::System.Diagnostics.DebuggerDisplayAttribute("{__DebugDisplay(),nq}")]
[global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.SumType)]
[global::Microsoft.FSharp.Core.RequireQualifiedAccessAttribute()]
public class AnimationKind : global::System.IEquatable<global::Velvilio.Volumes.Api.AnimationKind>, global::System.Collections.IStructuralEquatable, global::System.IComparable<global::Velvilio.Volumes.Api.AnimationKind>, global::System.IComparable, global::System.Collections.IStructuralComparable
{
    /// <summary>
    /// The tag passed in must match the runtime case. The Is* properties and the switches below
    /// read the tag without checking the type, then cast on it, so a mismatched tag would make
    /// those casts throw.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal AnimationKind(int _tag)
    {
        this._tag = _tag;
    }

    /// <summary>
    /// Holds the case number, 0 to 7. It is readonly, so a value never changes case after
    /// construction.
    /// </summary>
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal readonly int _tag;

    /// <summary>
    /// Each data-free case has one shared instance, so every Linear is the same object. This lets
    /// the ReferenceEquals shortcut in the typed Equals answer without reading tags.
    /// </summary>
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal static readonly global::Velvilio.Volumes.Api.AnimationKind _unique_Linear = new global::Velvilio.Volumes.Api.AnimationKind(0);

    /// <summary>
    /// Returns the shared instance instead of allocating. The CompilationMapping index 0 on the
    /// getter matches the tag 0 stored in that instance.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    public static global::Velvilio.Volumes.Api.AnimationKind Linear
    {
        [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 0)]
        get { return global::Velvilio.Volumes.Api.AnimationKind._unique_Linear; }
    }

    /// <summary>
    /// Tests the tag rather than the runtime type. Every Is* property below follows the same
    /// pattern, each with its own case number.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    public bool IsLinear
    {
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        get { return this.Tag == 0; }
    }

    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal static readonly global::Velvilio.Volumes.Api.AnimationKind _unique_QuadInOut = new global::Velvilio.Volumes.Api.AnimationKind(1);

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    public static global::Velvilio.Volumes.Api.AnimationKind QuadInOut
    {
        [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 1)]
        get { return global::Velvilio.Volumes.Api.AnimationKind._unique_QuadInOut; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    public bool IsQuadInOut
    {
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        get { return this.Tag == 1; }
    }

    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal static readonly global::Velvilio.Volumes.Api.AnimationKind _unique_Parametric = new global::Velvilio.Volumes.Api.AnimationKind(2);

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    public static global::Velvilio.Volumes.Api.AnimationKind Parametric
    {
        [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 2)]
        get { return global::Velvilio.Volumes.Api.AnimationKind._unique_Parametric; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    public bool IsParametric
    {
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        get { return this.Tag == 2; }
    }

    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal static readonly global::Velvilio.Volumes.Api.AnimationKind _unique_Cubic = new global::Velvilio.Volumes.Api.AnimationKind(3);

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    public static global::Velvilio.Volumes.Api.AnimationKind Cubic
    {
        [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 3)]
        get { return global::Velvilio.Volumes.Api.AnimationKind._unique_Cubic; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    public bool IsCubic
    {
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        get { return this.Tag == 3; }
    }

    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal static readonly global::Velvilio.Volumes.Api.AnimationKind _unique_Exp = new global::Velvilio.Volumes.Api.AnimationKind(4);

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    public static global::Velvilio.Volumes.Api.AnimationKind Exp
    {
        [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 4)]
        get { return global::Velvilio.Volumes.Api.AnimationKind._unique_Exp; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    public bool IsExp
    {
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        get { return this.Tag == 4; }
    }

    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal static readonly global::Velvilio.Volumes.Api.AnimationKind _unique_Tanh = new global::Velvilio.Volumes.Api.AnimationKind(5);

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    public static global::Velvilio.Volumes.Api.AnimationKind Tanh
    {
        [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 5)]
        get { return global::Velvilio.Volumes.Api.AnimationKind._unique_Tanh; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    public bool IsTanh
    {
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        get { return this.Tag == 5; }
    }

    /// <summary>
    /// Allocates a new Spring on each call, so two Springs with the same frequency are different
    /// objects that still compare equal through Equals. The frequency is stored as given, with no
    /// range check.
    /// </summary>
    [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 6)]
    public static AnimationKind NewSpring(double _frequency) { return new global::Velvilio.Volumes.Api.AnimationKind.Spring(_frequency); }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    public bool IsSpring
    {
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        get { return this.Tag == 6; }
    }

    /// <summary>
    /// Allocates a new Pow on each call and stores the exponent unchecked. NaN, infinities and
    /// negative values are all accepted here.
    /// </summary>
    [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 7)]
    public static AnimationKind NewPow(double _exp) { return new global::Velvilio.Volumes.Api.AnimationKind.Pow(_exp); }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    public bool IsPow
    {
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        get { return this.Tag == 7; }
    }

    /// <summary>
    /// Public view of _tag. F# pattern matching and the switches in this class branch on it.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    public int Tag
    {
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        get { return _tag; }
    }

    /// <summary>
    /// Feeds the DebuggerDisplay attribute by formatting this value with the F# %+0.8A printf
    /// pattern.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.SpecialName()]
    internal object __DebugDisplay()
    {
        return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<global::Microsoft.FSharp.Core.FSharpFunc<global::Velvilio.Volumes.Api.AnimationKind, System.String>>(new global::Microsoft.FSharp.Core.PrintfFormat<global::Microsoft.FSharp.Core.FSharpFunc<global::Velvilio.Volumes.Api.AnimationKind, System.String>, global::Microsoft.FSharp.Core.Unit, System.String, System.String, System.String>("%+0.8A")).Invoke(this);
    }

    /// <summary>
    /// Uses the F# %+A structured format, so the text follows F# printing of the union case and its
    /// payload.
    /// </summary>
    public override string ToString()
    {
        return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<global::Microsoft.FSharp.Core.FSharpFunc<global::Velvilio.Volumes.Api.AnimationKind, System.String>>(new global::Microsoft.FSharp.Core.PrintfFormat<global::Microsoft.FSharp.Core.FSharpFunc<global::Velvilio.Volumes.Api.AnimationKind, System.String>, global::Microsoft.FSharp.Core.Unit, System.String, System.String, global::Velvilio.Volumes.Api.AnimationKind>("%+A")).Invoke(this);
    }

    /// <summary>
    /// Typed ordering. The result comes entirely from Comparers.CompareAnimationKinds, which
    /// receives this, obj and a null third argument, so any handling of a null obj happens there.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public int CompareTo(global::Velvilio.Volumes.Api.AnimationKind obj)
    {
        if (this == null)
        {
            return (obj == null) ? 0 : -1;
        }

        else
        {
            // The order of cases and the comparison of Spring and Pow payloads are both decided
            // inside CompareAnimationKinds, not in this class.
            return global::Comparison.Comparers.CompareAnimationKinds(this, obj, null);
        }

    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public int CompareTo(object obj)
    {
        // A non-AnimationKind argument makes this cast throw InvalidCastException instead of
        // returning a sign. A null argument passes through the cast as null.
        global::Velvilio.Volumes.Api.AnimationKind _unionEqualsOpt = (global::Velvilio.Volumes.Api.AnimationKind)obj;
        return this.CompareTo(_unionEqualsOpt);
    }

    /// <summary>
    /// Comparer-aware ordering used by IStructuralComparable. It passes the supplied comparer, the
    /// original object and the cast value on together.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public int CompareTo(object obj, global::System.Collections.IComparer comp)
    {
        // The same cast rule applies here: any object of another type throws before comparison
        // starts.
        global::Velvilio.Volumes.Api.AnimationKind _unionEqualsOpt = (global::Velvilio.Volumes.Api.AnimationKind)obj;
        if (this == null)
        {
            return (_unionEqualsOpt == null) ? 0 : -1;
        }

        else
        {
            // Both obj and its cast form are handed over, so CompareAnimationKindsWithComparer can
            // use either the typed or the untyped value.
            return global::Comparison.Comparers.CompareAnimationKindsWithComparer(comp, this, obj, _unionEqualsOpt, null);
        }

    }

    /// <summary>
    /// Hash for IStructuralEquatable. Data-free cases hash to their tag, so Linear gives 0 and Tanh
    /// gives 5. Spring and Pow mix their tag with the comparer's hash of the double.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public int GetHashCode(global::System.Collections.IEqualityComparer comp)
    {
        if (this == null)
        {
            return 0;
        }

        else
        {
            // The starting 0 is a placeholder: each payload case overwrites it with its tag before
            // mixing.
            int hashed = 0;
            switch (this.Tag)
            {
                case 6:
                    {
                        global::Velvilio.Volumes.Api.AnimationKind.Spring _tagged__obj = (global::Velvilio.Volumes.Api.AnimationKind.Spring)this;
                        hashed = 6;
                        // Worked example of the mixing step: with hashed = 6, (6 << 6) + (6 >> 2)
                        // is 384 + 1 = 385. The result is -1640531527 + (hash of frequency + 385),
                        // and the int arithmetic wraps on overflow in the default unchecked
                        // context.
                        hashed = -1640531527 + ((global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, _tagged__obj._frequency) + ((hashed << 6) + (hashed >> 2))));
                        return hashed;
                    }

                case 7:
                    {
                        global::Velvilio.Volumes.Api.AnimationKind.Pow _tagged__obj = (global::Velvilio.Volumes.Api.AnimationKind.Pow)this;
                        hashed = 7;
                        // The same step with tag 7: (7 << 6) + (7 >> 2) is 448 + 1 = 449, added to
                        // the hash of exp before the constant.
                        hashed = -1640531527 + ((global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, _tagged__obj._exp) + ((hashed << 6) + (hashed >> 2))));
                        return hashed;
                    }

                default:
                    // Data-free cases need no mixing, because the tag alone tells them apart and
                    // each has only one shared instance.
                    return this._tag;
            }

        }

    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public override sealed int GetHashCode()
    {
        // Routes through the comparer overload using FSharp.Core's GenericEqualityComparer, so
        // both hash paths run the same switch.
        return this.GetHashCode(global::Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);
    }

    /// <summary>
    /// This structural equality does not use the supplied comparer for the payloads. It compares
    /// the doubles with ==, so two NaN frequencies are unequal here, whereas the typed Equals below
    /// treats NaN as equal to NaN.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public bool Equals(object obj, global::System.Collections.IEqualityComparer comp)
    {
        if (this == null)
        {
            return obj == null;
        }

        else
        {
            // The 'as' cast turns any object of another type into null, so mismatched types return
            // false rather than throwing.
            global::Velvilio.Volumes.Api.AnimationKind _unionEqualsOpt = obj as global::Velvilio.Volumes.Api.AnimationKind;
            if (_unionEqualsOpt == null)
            {
                return false;
            }

            else
            {
                int tag1 = this._tag;
                int tag2 = _unionEqualsOpt._tag;
                // The tags must match first; only then is it sound to cast both sides to the same
                // nested case class.
                if (tag1 == tag2)
                {
                    switch (this.Tag)
                    {
                        case 6:
                            {
                                global::Velvilio.Volumes.Api.AnimationKind.Spring _tagged__obj = (global::Velvilio.Volumes.Api.AnimationKind.Spring)this;
                                global::Velvilio.Volumes.Api.AnimationKind.Spring _tagged__obj_ = (global::Velvilio.Volumes.Api.AnimationKind.Spring)_unionEqualsOpt;
                                // For example, Spring 2.0 against Spring 2.0 is true, Spring 2.0
                                // against Spring 3.0 is false, and 0.0 against -0.0 is true under
                                // ==.
                                return _tagged__obj._frequency == _tagged__obj_._frequency;
                            }

                        case 7:
                            {
                                global::Velvilio.Volumes.Api.AnimationKind.Pow _tagged__obj = (global::Velvilio.Volumes.Api.AnimationKind.Pow)this;
                                global::Velvilio.Volumes.Api.AnimationKind.Pow _tagged__obj_ = (global::Velvilio.Volumes.Api.AnimationKind.Pow)_unionEqualsOpt;
                                return _tagged__obj._exp == _tagged__obj_._exp;
                            }

                        default:
                            // Equal tags on a data-free case mean equal values, since those cases
                            // carry nothing else.
                            return true;
                    }

                }

                else
                {
                    return false;
                }

            }

        }

    }

    /// <summary>
    /// Typed equality, reached from Equals(object) and through IEquatable. It differs from the
    /// comparer overload in its reference shortcut and in treating NaN payloads as equal.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public bool Equals(global::Velvilio.Volumes.Api.AnimationKind obj)
    {
        if (this == null)
        {
            return obj == null;
        }

        else
        {
            // The same reference is equal at once. This covers comparisons between the shared
            // data-free instances and any Spring or Pow compared with itself.
            if (!object.ReferenceEquals(this, obj))
            {
                if (obj == null)
                {
                    return false;
                }

                else
                {
                    int tag1 = this._tag;
                    int tag2 = obj._tag;
                    if (tag1 == tag2)
                    {
                        switch (this.Tag)
                        {
                            case 6:
                                {
                                    global::Velvilio.Volumes.Api.AnimationKind.Spring _tagged__obj = (global::Velvilio.Volumes.Api.AnimationKind.Spring)this;
                                    global::Velvilio.Volumes.Api.AnimationKind.Spring _tagged__obj_ = (global::Velvilio.Volumes.Api.AnimationKind.Spring)obj;
                                    double x = _tagged__obj._frequency;
                                    double y = _tagged__obj_._frequency;
                                    // Example: Spring NaN against Spring NaN fails the == test,
                                    // reaches the IsNaN check and returns true, so a NaN payload
                                    // still equals itself.
                                    if (x == y)
                                    {
                                        return true;
                                    }

                                    else
                                    {
                                        // Only reached when == failed. If x is not NaN, the values
                                        // truly differ; if x is NaN, the result depends only on
                                        // whether y is NaN too.
                                        if (double.IsNaN(x))
                                        {
                                            return double.IsNaN(y);
                                        }

                                        else
                                        {
                                            return false;
                                        }

                                    }
                                }

                            case 7:
                                {
                                    global::Velvilio.Volumes.Api.AnimationKind.Pow _tagged__obj = (global::Velvilio.Volumes.Api.AnimationKind.Pow)this;
                                    global::Velvilio.Volumes.Api.AnimationKind.Pow _tagged__obj_ = (global::Velvilio.Volumes.Api.AnimationKind.Pow)obj;
                                    double x = _tagged__obj._exp;
                                    double y = _tagged__obj_._exp;
                                    if (x == y)
                                    {
                                        return true;
                                    }

                                    else
                                    {
                                        // Pow exponents follow the same rule: NaN equals only NaN,
                                        // and 0.0 equals -0.0 because == treats them as equal.
                                        if (double.IsNaN(x))
                                        {
                                            return double.IsNaN(y);
                                        }

                                        else
                                        {
                                            return false;
                                        }

                                    }
                                }

                            default:
                                // Data-free cases with matching tags are equal, even when the
                                // reference check above did not already return.
                                return true;
                        }

                    }

                    else
                    {
                        return false;
                    }

                }

            }

            else
            {
                // Reached when both references point to the same object.
                return true;
            }

        }

    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public override sealed bool Equals(object obj)
    {
        // Any object that is not an AnimationKind becomes null through 'as' and so compares
        // unequal.
        return this.Equals(obj as global::Velvilio.Volumes.Api.AnimationKind);
    }

    /// <summary>
    /// Case 6, holding one double. Instances come only from NewSpring because the constructor is
    /// internal, and the debugger shows them through SpringDebugProxy.
    /// </summary>
    [global::System.Runtime.CompilerServices.SpecialName()]
    [global::System.Serializable()]
    [global::System.Diagnostics.DebuggerDisplayAttribute("{__DebugDisplay(),nq}")]
    [global::System.Diagnostics.DebuggerTypeProxyAttribute(typeof(global::Velvilio.Volumes.Api.AnimationKind.SpringDebugProxy))]
    public class Spring : global::Velvilio.Volumes.Api.AnimationKind
    {
        /// <summary>
        /// Passes tag 6 to the base, so Tag, IsSpring and the case 6 branches in hashing and
        /// equality recognise this subclass.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        internal Spring(double _frequency) : 
                base(6)
        {
            this._frequency = _frequency;
        }

        /// <summary>
        /// Immutable payload read by GetHashCode and both Equals overloads. It is hidden from the
        /// debugger in favour of the public property.
        /// </summary>
        [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal readonly double _frequency;

        /// <summary>
        /// Public read-only view of the payload. The Field mapping (case 6, field 0) marks it as
        /// the first and only field of the case.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 6, 0)]
        public double frequency
        {
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            get { return this._frequency; }
        }

    }

    /// <summary>
    /// Case 7, with the same shape as Spring but with the double named exp. It is created only
    /// through NewPow.
    /// </summary>
    [global::System.Runtime.CompilerServices.SpecialName()]
    [global::System.Serializable()]
    [global::System.Diagnostics.DebuggerDisplayAttribute("{__DebugDisplay(),nq}")]
    [global::System.Diagnostics.DebuggerTypeProxyAttribute(typeof(global::Velvilio.Volumes.Api.AnimationKind.PowDebugProxy))]
    public class Pow : global::Velvilio.Volumes.Api.AnimationKind
    {
        /// <summary>
        /// Tag 7 must stay in step with the case 7 branches in GetHashCode and Equals, which cast
        /// on that tag.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        internal Pow(double _exp) : 
                base(7)
        {
            this._exp = _exp;
        }

        /// <summary>
        /// Immutable exponent used by hashing and equality. Equality treats a NaN exponent as equal
        /// only to another NaN.
        /// </summary>
        [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal readonly double _exp;

        /// <summary>
        /// Public read-only view of the exponent. The Field mapping (case 7, field 0) ties it to
        /// the single field of the case.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 7, 0)]
        public double exp
        {
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            get { return this._exp; }
        }

    }

    /// <summary>
    /// Debugger view for Spring. It holds the instance and exposes frequency as a plain property,
    /// because _frequency itself is hidden from the debugger.
    /// </summary>
    [global::System.Runtime.CompilerServices.SpecialName()]
    internal class SpringDebugProxy
    {
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public SpringDebugProxy(global::Velvilio.Volumes.Api.AnimationKind.Spring obj)
        {
            this._obj = obj;
        }

        /// <summary>
        /// Set once by the constructor. The property reads the field on each access rather than
        /// copying the value.
        /// </summary>
        [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal global::Velvilio.Volumes.Api.AnimationKind.Spring _obj;

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 6, 0)]
        public double frequency
        {
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            get { return this._obj._frequency; }
        }
    }

    /// <summary>
    /// Debugger view for Pow, built like SpringDebugProxy but exposing exp.
    /// </summary>
    [global::System.Runtime.CompilerServices.SpecialName()]
    internal class PowDebugProxy
    {
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public PowDebugProxy(global::Velvilio.Volumes.Api.AnimationKind.Pow obj)
        {
            this._obj = obj;
        }

        [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal global::Velvilio.Volumes.Api.AnimationKind.Pow _obj;

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 7, 0)]
        public double exp
        {
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            get { return this._obj._exp; }
        }
    }

}
