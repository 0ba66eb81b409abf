/*
 * Defines two immutable records used by the orbit camera code. The generic Animation holds a kind,
 * a start and stop MicroTime, and a start and stop value. OrbitState bundles the current angles,
 * radius, center and pan shift with their target values, optional center and pan animations,
 * active drag starts, a CameraView, and range and sensitivity settings. Both types have structural
 * equality and hashing, and Animation also has an ordering; several of these hand part of the
 * field-by-field work to helpers on Comparison.Comparers. OrbitState.animationRunning works out
 * from the current and target fields whether motion is still pending.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Reflection;
using Microsoft.FSharp.Control;

using Adaptify;
using Aardvark.Base;
using Aardvark;
using Aardvark.Rendering;
using Aardvark.Application;
using FSharp.Data.Adaptive;
using Aardvark.UI;
using Aardvark.UI.Primitives;


namespace Velvilio.Volumes.Api
{
    /// <summary>
    /// Pairs an AnimationKind with a time span and the value at each end; equality and hashing
    /// consider all five fields.
    /// </summary>
    [Serializable]
    public sealed class Animation<a> : IEquatable<Animation<a>>, IStructuralEquatable, IComparable<Animation<a>>, IComparable, IStructuralComparable
    {
        /// <summary>
        /// The fields are internal; the public properties below only read them.
        /// </summary>
        internal AnimationKind kindField;

        /// <summary>
        /// Start and end of the span; the typed Equals compares them by TotalNanoseconds rather
        /// than by MicroTime equality.
        /// </summary>
        internal MicroTime startTimeField;

        internal MicroTime stopTimeField;

        internal a startValueField;

        internal a stopValueField;

        public AnimationKind kind
        {
            get
            {
                return kindField;
            }
        }

        public MicroTime startTime
        {
            get
            {
                return startTimeField;
            }
        }

        public MicroTime stopTime
        {
            get
            {
                return stopTimeField;
            }
        }

        public a startValue
        {
            get
            {
                return startValueField;
            }
        }

        public a stopValue
        {
            get
            {
                return stopValueField;
            }
        }

        /// <summary>
        /// Stores the arguments as given; nothing checks that stopTime follows startTime or that
        /// the kind suits the values.
        /// </summary>
        public Animation(AnimationKind kind, MicroTime startTime, MicroTime stopTime, a startValue, a stopValue)
        {
            kindField = kind;
            startTimeField = startTime;
            stopTimeField = stopTime;
            startValueField = startValue;
            stopValueField = stopValue;
        }

        /// <summary>
        /// Renders the record with F#'s structured "%+A" format, which prints its fields by name.
        /// </summary>
        public override string ToString()
        {
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<Animation<a>, string>>(new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<Animation<a>, string>, Microsoft.FSharp.Core.Unit, string, string, Animation<a>>("%+A")).Invoke(this);
        }

        /// <summary>
        /// Orders by kind first and returns a negative kind result at once. Otherwise the kind
        /// result (zero or positive) and both animations go to
        /// Comparison.Comparers.CompareAnimations, which returns the final answer. A non-null
        /// animation sorts after null.
        /// </summary>
        public int CompareTo(Animation<a> obj)
        {
            if (this != null)
            {
                if (obj != null)
                {
                    int num;
                    IComparer genericComparer = LanguagePrimitives.GenericComparer;
                    AnimationKind animationKind = kindField;
                    AnimationKind other = obj.kindField;
                    num = animationKind.CompareTo(other, genericComparer);
                    if (num < 0)
                    {
                        return num;
                    }

                    return Comparison.Comparers.CompareAnimations<a>(this, obj, num, null);
                }

                return 1;
            }

            // Reached only when this is null: null sorts before any animation and ties with null.
            if (obj != null)
            {
                return -1;
            }

            return 0;
        }

        /// <summary>
        /// Casts first, so an argument of another type throws InvalidCastException, while null
        /// passes the cast and gets 1 from the typed overload.
        /// </summary>
        public int CompareTo(object obj)
        {
            return CompareTo((Animation<a>)obj);
        }

        /// <summary>
        /// Gives a lexicographic order over kind, start time, stop time, start value and stop
        /// value, each compared with comp; the first non-zero result decides. Example: equal kinds
        /// and start times with stop times of 2 s and 3 s give a negative result before any value
        /// is looked at. The stop value's result comes back only when the first four tie.
        /// </summary>
        public int CompareTo(object obj, IComparer comp)
        {
            // The cast throws for a non-Animation argument before any null check runs.
            Animation<a> animation = (Animation<a>)obj;
            if (this != null)
            {
                if ((Animation<a>)obj != null)
                {
                    int num;
                    AnimationKind animationKind = kindField;
                    AnimationKind other = animation.kindField;
                    num = animationKind.CompareTo(other, comp);
                    if (num < 0)
                    {
                        return num;
                    }

                    if (num > 0)
                    {
                        return num;
                    }

                    int num2;
                    MicroTime microTime = startTimeField;
                    MicroTime other2 = animation.startTimeField;
                    num2 = microTime.CompareTo(other2, comp);
                    if (num2 < 0)
                    {
                        return num2;
                    }

                    if (num2 > 0)
                    {
                        return num2;
                    }

                    microTime = stopTimeField;
                    other2 = animation.stopTimeField;
                    int num3 = microTime.CompareTo(other2, comp);
                    if (num3 < 0)
                    {
                        return num3;
                    }

                    if (num3 > 0)
                    {
                        return num3;
                    }

                    int num4;
                    _ = startValueField;
                    _ = animation.startValueField;
                    // The values have the generic type a, so they go through F#'s generic
                    // comparison with comp instead of a typed CompareTo.
                    num4 = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, startValueField, animation.startValueField);
                    if (num4 < 0)
                    {
                        return num4;
                    }

                    if (num4 > 0)
                    {
                        return num4;
                    }

                    a a = stopValueField;
                    _ = animation.stopValueField;
                    return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, a, animation.stopValueField);
                }

                return 1;
            }

            if ((Animation<a>)obj != null)
            {
                return -1;
            }

            return 0;
        }

        /// <summary>
        /// Combines the five field hashes, starting from zero and working in reverse order, stop
        /// value first and kind last. Each step adds the field's hash, the running value shifted
        /// left by 6 and right by 2, and a fixed constant. Because of the shifts, the same hashes
        /// in a different field order usually give a different result.
        /// </summary>
        public int GetHashCode(IEqualityComparer comp)
        {
            if (this != null)
            {
                int num = 0;
                // On this first step num is 0, so both shifts vanish and num becomes the constant
                // plus the stop value's hash.
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, stopValueField) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, startValueField) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (stopTimeField.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (startTimeField.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (kindField.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                return num;
            }

            return 0;
        }

        /// <summary>
        /// Hashes through the comparer overload above, using F#'s generic equality comparer.
        /// </summary>
        public sealed override int GetHashCode()
        {
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        /// <summary>
        /// Checks the five fields in the same order as the comparison, using comp, and stops at the
        /// first mismatch. An obj that is not an Animation&lt;a&gt;, null included, gives false.
        /// </summary>
        public bool Equals(object obj, IEqualityComparer comp)
        {
            if (this != null)
            {
                Animation<a> animation = obj as Animation<a>;
                if (animation != null)
                {
                    AnimationKind animationKind = kindField;
                    AnimationKind other = animation.kindField;
                    if (animationKind.Equals(other, comp))
                    {
                        MicroTime microTime = startTimeField;
                        MicroTime other2 = animation.startTimeField;
                        if (microTime.Equals(other2, comp))
                        {
                            microTime = stopTimeField;
                            other2 = animation.stopTimeField;
                            if (microTime.Equals(other2, comp))
                            {
                                _ = startValueField;
                                _ = animation.startValueField;
                                if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, startValueField, animation.startValueField))
                                {
                                    a a = stopValueField;
                                    _ = animation.stopValueField;
                                    return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, a, animation.stopValueField);
                                }

                                return false;
                            }

                            return false;
                        }

                        return false;
                    }

                    return false;
                }

                return false;
            }

            return !(obj != null);
        }

        /// <summary>
        /// Typed equality used by Equals(object). Kinds are compared with their own Equals and
        /// times by TotalNanoseconds as doubles. Values use F#'s equivalence-relation equality,
        /// under which NaN equals NaN.
        /// </summary>
        public bool Equals(Animation<a> obj)
        {
            if (this != null)
            {
                if (obj != null)
                {
                    if (kindField.Equals(obj.kindField))
                    {
                        _ = startTimeField;
                        // Comparing the nanosecond totals means two times are equal exactly when
                        // their durations convert to the same double.
                        double totalNanoseconds = startTimeField.TotalNanoseconds;
                        _ = obj.startTimeField;
                        double totalNanoseconds2 = obj.startTimeField.TotalNanoseconds;
                        if (totalNanoseconds == totalNanoseconds2)
                        {
                            _ = stopTimeField;
                            totalNanoseconds = stopTimeField.TotalNanoseconds;
                            _ = obj.stopTimeField;
                            totalNanoseconds2 = obj.stopTimeField.TotalNanoseconds;
                            if (totalNanoseconds == totalNanoseconds2)
                            {
                                _ = startValueField;
                                _ = obj.startValueField;
                                if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<a>(startValueField, obj.startValueField))
                                {
                                    a a = stopValueField;
                                    _ = obj.stopValueField;
                                    return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<a>(a, obj.stopValueField);
                                }

                                return false;
                            }

                            return false;
                        }

                        return false;
                    }

                    return false;
                }

                return false;
            }

            return !(obj != null);
        }

        /// <summary>
        /// Any argument that is not an Animation&lt;a&gt;, null included, is unequal; matching ones
        /// go through the typed overload.
        /// </summary>
        public sealed override bool Equals(object obj)
        {
            Animation<a> animation = obj as Animation<a>;
            if (animation != null)
            {
                return Equals(animation);
            }

            return false;
        }
    }

    /// <summary>
    /// Marked [ModelType] so Adaptify can build an adaptive counterpart of this record; the
    /// properties below expose the fields read-only.
    /// </summary>
    [Serializable]
    [ModelType]
    public sealed class OrbitState : IEquatable<OrbitState>, IStructuralEquatable
    {
        internal V3d skyField;

        internal V3d centerField;

        internal double phiField;

        internal double thetaField;

        internal double radiusField;

        internal V2d shiftField;

        /// <summary>
        /// None when no center animation is pending; animationRunning treats any value here as
        /// motion still in progress.
        /// </summary>
        internal FSharpOption<Animation<V3d>> centerAnimationField;

        internal FSharpOption<Animation<V2d>> panAnimationField;

        /// <summary>
        /// Targets for phi, theta and radius; animationRunning subtracts the current value from
        /// each to decide whether motion remains.
        /// </summary>
        internal double targetPhiField;

        internal double targetThetaField;

        internal double targetRadiusField;

        /// <summary>
        /// Stored separately from dragStarts; animationRunning reads only the map, never this flag.
        /// </summary>
        internal bool draggingField;

        internal bool lockedToSceneField;

        /// <summary>
        /// Keyed by int, each entry holding a pixel position and the mouse buttons; any entry keeps
        /// animationRunning true.
        /// </summary>
        internal MapExt<int, Tuple<V2i, MouseButtons>> dragStartsField;

        internal FSharpOption<MicroTime> lastRenderField;

        /// <summary>
        /// Stored alongside the angles and radius; nothing in this type derives it from them.
        /// </summary>
        internal CameraView viewField;

        /// <summary>
        /// Two-component ranges; nothing in this type clamps radius or theta to them.
        /// </summary>
        internal V2d radiusRangeField;

        internal V2d thetaRangeField;

        internal double moveSensitivityField;

        internal double zoomSensitivityField;

        internal double speedField;

        public V3d sky
        {
            get
            {
                return skyField;
            }
        }

        public V3d center
        {
            get
            {
                return centerField;
            }
        }

        public double phi
        {
            get
            {
                return phiField;
            }
        }

        public double theta
        {
            get
            {
                return thetaField;
            }
        }

        public double radius
        {
            get
            {
                return radiusField;
            }
        }

        public V2d shift
        {
            get
            {
                return shiftField;
            }
        }

        public FSharpOption<Animation<V3d>> centerAnimation
        {
            get
            {
                return centerAnimationField;
            }
        }

        public FSharpOption<Animation<V2d>> panAnimation
        {
            get
            {
                return panAnimationField;
            }
        }

        public double targetPhi
        {
            get
            {
                return targetPhiField;
            }
        }

        public double targetTheta
        {
            get
            {
                return targetThetaField;
            }
        }

        public double targetRadius
        {
            get
            {
                return targetRadiusField;
            }
        }

        public bool dragging
        {
            get
            {
                return draggingField;
            }
        }

        /// <summary>
        /// [NonAdaptive] keeps this field a plain value in the adaptive counterpart instead of a
        /// tracked cell.
        /// </summary>
        [NonAdaptive]
        public bool lockedToScene
        {
            get
            {
                return lockedToSceneField;
            }
        }

        public MapExt<int, Tuple<V2i, MouseButtons>> dragStarts
        {
            get
            {
                return dragStartsField;
            }
        }

        /// <summary>
        /// Also [NonAdaptive]; None means no render time is stored.
        /// </summary>
        [NonAdaptive]
        public FSharpOption<MicroTime> lastRender
        {
            get
            {
                return lastRenderField;
            }
        }

        public CameraView view
        {
            get
            {
                return viewField;
            }
        }

        public V2d radiusRange
        {
            get
            {
                return radiusRangeField;
            }
        }

        public V2d thetaRange
        {
            get
            {
                return thetaRangeField;
            }
        }

        public double moveSensitivity
        {
            get
            {
                return moveSensitivityField;
            }
        }

        public double zoomSensitivity
        {
            get
            {
                return zoomSensitivityField;
            }
        }

        public double speed
        {
            get
            {
                return speedField;
            }
        }

        /// <summary>
        /// Assigns all 21 arguments unchanged, with no clamping to the ranges and no validation.
        /// </summary>
        public OrbitState(V3d sky, V3d center, double phi, double theta, double radius, V2d shift, FSharpOption<Animation<V3d>> centerAnimation, FSharpOption<Animation<V2d>> panAnimation, double targetPhi, double targetTheta, double targetRadius, bool dragging, bool lockedToScene, MapExt<int, Tuple<V2i, MouseButtons>> dragStarts, FSharpOption<MicroTime> lastRender, CameraView view, V2d radiusRange, V2d thetaRange, double moveSensitivity, double zoomSensitivity, double speed)
        {
            skyField = sky;
            centerField = center;
            phiField = phi;
            thetaField = theta;
            radiusField = radius;
            shiftField = shift;
            centerAnimationField = centerAnimation;
            panAnimationField = panAnimation;
            targetPhiField = targetPhi;
            targetThetaField = targetTheta;
            targetRadiusField = targetRadius;
            draggingField = dragging;
            lockedToSceneField = lockedToScene;
            dragStartsField = dragStarts;
            lastRenderField = lastRender;
            viewField = view;
            radiusRangeField = radiusRange;
            thetaRangeField = thetaRange;
            moveSensitivityField = moveSensitivity;
            zoomSensitivityField = zoomSensitivity;
            speedField = speed;
        }

        /// <summary>
        /// Same structured "%+A" rendering as Animation, covering every field of the state.
        /// </summary>
        public override string ToString()
        {
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<OrbitState, string>>(new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<OrbitState, string>, Microsoft.FSharp.Core.Unit, string, string, OrbitState>("%+A")).Invoke(this);
        }

        /// <summary>
        /// Hands hashing entirely to Comparison.Comparers.HashOrbitState with comp; GetHashCode()
        /// below passes F#'s generic equality comparer.
        /// </summary>
        public int GetHashCode(IEqualityComparer comp)
        {
            if (this != null)
            {
                return Comparison.Comparers.HashOrbitState(comp, this, null);
            }

            return 0;
        }

        public sealed override int GetHashCode()
        {
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        /// <summary>
        /// Compares sky and center with comp, then phi and theta with plain ==, and leaves the
        /// remaining fields to Comparison.Comparers.EqualMiddleFields. A mismatch at any step
        /// returns false, as does an obj that is not an OrbitState.
        /// </summary>
        public bool Equals(object obj, IEqualityComparer comp)
        {
            if (this != null)
            {
                OrbitState orbitState = obj as OrbitState;
                if (orbitState != null)
                {
                    if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, skyField, orbitState.skyField))
                    {
                        if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, centerField, orbitState.centerField))
                        {
                            // Plain == here means a NaN phi or theta never matches, unlike the NaN
                            // handling in the typed Equals below.
                            if (phiField == orbitState.phiField)
                            {
                                if (thetaField == orbitState.thetaField)
                                {
                                    return Comparison.Comparers.EqualMiddleFields(this, orbitState, comp, null);
                                }

                                return false;
                            }

                            return false;
                        }

                        return false;
                    }

                    return false;
                }

                return false;
            }

            return !(obj != null);
        }

        /// <summary>
        /// Always returns 0 and reads no state.
        /// </summary>
        public int super
        {
            get
            {
                return 0;
            }
        }

        /// <summary>
        /// True while a center animation exists, the radius is more than 0.01 from its target,
        /// theta or phi is more than 0.1 from its target, or any drag start is recorded. Example:
        /// phi 1.00 with target 1.05 and radius 5.00 with target 5.02 counts as running because of
        /// the radius (0.02 &gt; 0.01), though phi is within 0.1. panAnimation is not consulted.
        /// </summary>
        public bool animationRunning
        {
            get
            {
                double num = targetPhiField - phiField;
                double num2 = targetThetaField - thetaField;
                double num3 = targetRadiusField - radiusField;
                // The differences are taken as absolute values, so overshooting a target counts
                // the same as falling short.
                if (centerAnimationField != null || Math.Abs(num3) > 0.01 || Math.Abs(num2) > 0.1 || Math.Abs(num) > 0.1)
                {
                    return true;
                }

                // With no animation or pending target left, only active drag starts keep this
                // true.
                return !MapExtModule.IsEmpty(dragStartsField);
            }
        }
        /// <summary>
        /// Typed equality used by Equals(object). Sky and center use F#'s equivalence-relation
        /// equality, then phi is compared, and the remaining fields are left to
        /// Comparison.Comparers.EqualLeadingFields.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute]
        public bool Equals(OrbitState obj) {
            if (this != null) {
                if (obj != null) {
                    if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Aardvark.Base.V3d>(skyField, obj.skyField)) {
                        if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Aardvark.Base.V3d>(centerField, obj.centerField)) {
                            double a = phiField;
                            double b = obj.phiField;
                            bool c;
                            if (a == b) {
                                c = true;
                            }
                            else if (a != a) {
                                c = !(b == b);
                            }
                            else {
                                c = false;
                            }
                            if (c) {
                                // Only sky, center and phi are checked here; everything else is
                                // decided by the helper.
                                return Comparison.Comparers.EqualLeadingFields(this, obj, null);
                            }
                            return false;
                        }
                        return false;
                    }
                    return false;
                }
                return false;
            }
            return !(obj != null);
        }

        /// <summary>
        /// Null or a non-OrbitState argument is unequal; matches go through the typed overload.
        /// </summary>
        public sealed override bool Equals(object obj)
        {
            OrbitState orbitState = obj as OrbitState;
            if (orbitState != null)
            {
                return Equals(orbitState);
            }

            return false;
        }
    }
}
