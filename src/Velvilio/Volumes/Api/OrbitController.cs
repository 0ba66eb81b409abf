/*
 * Defines the orbit camera's input messages and its state transitions. OrbitMessage cases carry
 * tags 0 to 15, and OrbitController.update switches on the tag without ever mutating the incoming
 * state. Pointer and wheel messages move only the target angles and radius; Rendered eases the
 * current values toward those targets and samples the center animation; the Set messages jump
 * directly. OrbitStateModule.create builds a resting state, and withView derives the camera view
 * from center, phi, theta and radius; every update path that changes the current values ends with
 * withView. KeyEvent and Interaction are small value types with their own ordering, equality and
 * hashing.
 */
using System;
using System.Collections;
using Aardvark.Base;
using Aardvark.Application;
using Aardvark.Rendering;
using Microsoft.FSharp.Core;

namespace Velvilio.Volumes.Api
{
    /// <summary>
    /// Modifier keys held during an input event. Ordering goes field by field: ctrl, shift, alt,
    /// meta.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class KeyEvent : IEquatable<KeyEvent>, IComparable<KeyEvent>, IComparable, IStructuralComparable
    {
        internal bool ctrl;
        internal bool shift;
        internal bool alt;
        internal bool meta;

        public KeyEvent(bool ctrl, bool shift, bool alt, bool meta)
        {
            this.ctrl = ctrl;
            this.shift = shift;
            this.alt = alt;
            this.meta = meta;
        }

        /// <summary>
        /// A null other sorts first, so any KeyEvent compares greater than null.
        /// </summary>
        public int CompareTo(KeyEvent obj) => obj == null ? 1 : Comparison.OrbitMessageHelpers.CompareKeyEventsDirect(this, obj, null);
        /// <summary>
        /// The argument is cast, so a non-KeyEvent throws InvalidCastException, while null falls
        /// through to the null check above.
        /// </summary>
        public int CompareTo(object obj) => CompareTo((KeyEvent)obj);
        public int CompareTo(object obj, IComparer comp) => obj == null ? 1 : Comparison.OrbitMessageHelpers.CompareKeyEventsGeneric(this, (KeyEvent)obj, null);
        /// <summary>
        /// Equal exactly when the comparison gives 0, which keeps equality and ordering in step.
        /// </summary>
        public bool Equals(KeyEvent obj) => obj != null && CompareTo(obj) == 0;
        public override bool Equals(object obj) => Equals(obj as KeyEvent);
        /// <summary>
        /// One bit per flag (ctrl 1, shift 2, alt 4, meta 8), so ctrl+alt hashes to 5 and each of
        /// the sixteen combinations gets its own hash.
        /// </summary>
        public override int GetHashCode() => (ctrl ? 1 : 0) | (shift ? 2 : 0) | (alt ? 4 : 0) | (meta ? 8 : 0);
    }

    /// <summary>
    /// Input and commands of the orbit camera. Equality and hashing go through
    /// Comparison.OrbitMessageHelpers.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public abstract class OrbitMessage : IEquatable<OrbitMessage>, IStructuralEquatable
    {
        /// <summary>
        /// The case number that update switches on; each subclass passes its fixed value to the
        /// base constructor.
        /// </summary>
        internal readonly int _tag;
        internal OrbitMessage(int tag) { _tag = tag; }
        public int Tag => _tag;

        public static OrbitMessage NewPointerDown(int id, MouseButtons button, bool isTouch, V2i pos) => new PointerDown(id, button, isTouch, pos);
        public static OrbitMessage NewPointerUp(int id, bool isTouch, V2i pos) => new PointerUp(id, isTouch, pos);
        public static OrbitMessage NewPointerMove(int id, MouseButtons button, bool isTouch, V2i pos) => new PointerMove(id, button, isTouch, pos);
        public static OrbitMessage NewWheel(bool shift, V2d delta) => new Wheel(shift, delta);
        /// <summary>
        /// Rendered carries no data, so one shared instance with tag 4 serves every frame message.
        /// </summary>
        public static readonly OrbitMessage Rendered = new Case(4);
        public static OrbitMessage NewSetTargetCenter(AnimationKind item1, V3d item2) => new SetTargetCenter(item1, item2);
        public static OrbitMessage NewSetTargetPhi(double item) => new SetTargetPhi(item);
        public static OrbitMessage NewSetTargetTheta(double item) => new SetTargetTheta(item);
        public static OrbitMessage NewSetTargetRadius(double item) => new SetTargetRadius(item);
        public static OrbitMessage NewSetPhi(double item) => new SetPhi(item);
        public static OrbitMessage NewSetTheta(double item) => new SetTheta(item);
        public static OrbitMessage NewSetRadius(double item) => new SetRadius(item);
        public static OrbitMessage NewSetCenter(V3d item) => new SetCenter(item);
        public static OrbitMessage NewSet(V3d center, double radius, double phi, double theta) => new Set(center, radius, phi, theta);
        public static OrbitMessage NewSetTarget(V3d center, double radius, double phi, double theta) => new SetTarget(center, radius, phi, theta);
        public static OrbitMessage NewUpdateCenter(V3d item) => new UpdateCenter(item);

        /// <summary>
        /// Messages with different tags are never equal; for the same tag, the helpers decide.
        /// </summary>
        public bool Equals(OrbitMessage obj) => obj != null && obj._tag == _tag && Comparison.OrbitMessageHelpers.OrbitMessagesEqual(this, obj, null);
        public override bool Equals(object obj) => Equals(obj as OrbitMessage);
        public bool Equals(object obj, IEqualityComparer comp) => obj is OrbitMessage o && o._tag == _tag && Comparison.OrbitMessageHelpers.OrbitMessagesEqualWithComparer(this, o, comp, null);
        public override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        public int GetHashCode(IEqualityComparer comp) => Comparison.OrbitMessageHelpers.HashOrbitMessage(comp, this, null);

        /// <summary>
        /// Case serves data-less tags, and Rendered is the only instance created here.
        /// </summary>
        internal sealed class Case : OrbitMessage { internal Case(int tag) : base(tag) { } }

        public sealed class PointerDown : OrbitMessage
        {
            internal readonly int _id; internal readonly MouseButtons _button; internal readonly bool _isTouch; internal readonly V2i _pos;
            internal PointerDown(int id, MouseButtons button, bool isTouch, V2i pos) : base(0) { _id = id; _button = button; _isTouch = isTouch; _pos = pos; }
        }

        public sealed class PointerUp : OrbitMessage
        {
            internal readonly int _id; internal readonly bool _isTouch; internal readonly V2i _pos;
            internal PointerUp(int id, bool isTouch, V2i pos) : base(1) { _id = id; _isTouch = isTouch; _pos = pos; }
        }

        public sealed class PointerMove : OrbitMessage
        {
            internal readonly int _id; internal readonly MouseButtons _button; internal readonly bool _isTouch; internal readonly V2i _pos;
            internal PointerMove(int id, MouseButtons button, bool isTouch, V2i pos) : base(2) { _id = id; _button = button; _isTouch = isTouch; _pos = pos; }
        }

        public sealed class Wheel : OrbitMessage
        {
            internal readonly bool _shift; internal readonly V2d _delta;
            internal Wheel(bool shift, V2d delta) : base(3) { _shift = shift; _delta = delta; }
        }

        public sealed class SetTargetCenter : OrbitMessage
        {
            internal readonly AnimationKind item1; internal readonly V3d item2;
            internal SetTargetCenter(AnimationKind item1, V3d item2) : base(5) { this.item1 = item1; this.item2 = item2; }
        }

        public sealed class SetTargetPhi : OrbitMessage { internal readonly double item; internal SetTargetPhi(double item) : base(6) { this.item = item; } }
        public sealed class SetTargetTheta : OrbitMessage { internal readonly double item; internal SetTargetTheta(double item) : base(7) { this.item = item; } }
        public sealed class SetTargetRadius : OrbitMessage { internal readonly double item; internal SetTargetRadius(double item) : base(8) { this.item = item; } }
        public sealed class SetPhi : OrbitMessage { internal readonly double item; internal SetPhi(double item) : base(9) { this.item = item; } }
        public sealed class SetTheta : OrbitMessage { internal readonly double item; internal SetTheta(double item) : base(10) { this.item = item; } }
        public sealed class SetRadius : OrbitMessage { internal readonly double item; internal SetRadius(double item) : base(11) { this.item = item; } }
        public sealed class SetCenter : OrbitMessage { internal readonly V3d item; internal SetCenter(V3d item) : base(12) { this.item = item; } }

        public sealed class Set : OrbitMessage
        {
            internal readonly V3d _center; internal readonly double _radius; internal readonly double _phi; internal readonly double _theta;
            internal Set(V3d center, double radius, double phi, double theta) : base(13) { _center = center; _radius = radius; _phi = phi; _theta = theta; }
        }

        public sealed class SetTarget : OrbitMessage
        {
            internal readonly V3d _center; internal readonly double _radius; internal readonly double _phi; internal readonly double _theta;
            internal SetTarget(V3d center, double radius, double phi, double theta) : base(14) { _center = center; _radius = radius; _phi = phi; _theta = theta; }
        }

        public sealed class UpdateCenter : OrbitMessage { internal readonly V3d item; internal UpdateCenter(V3d item) : base(15) { this.item = item; } }
    }

    /// <summary>What a click in the view does: place annotations, or measure (true while a first point is set).</summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public abstract class Interaction : IEquatable<Interaction>, IStructuralEquatable
    {
        internal readonly int _tag;
        internal Interaction(int tag) { _tag = tag; }
        public int Tag => _tag;
        public static readonly Interaction Annotations = new AnnotationsCase();
        public static Interaction NewMeasurements(bool item) => new Measurements(item);
        public bool IsAnnotations => _tag == 0;
        public bool IsMeasurements => _tag == 1;
        /// <summary>
        /// Annotations equals any Annotations, and two Measurements are equal when their flags
        /// match.
        /// </summary>
        public bool Equals(Interaction obj) => obj != null && obj._tag == _tag && (_tag == 0 || ((Measurements)this).item == ((Measurements)obj).item);
        public override bool Equals(object obj) => Equals(obj as Interaction);
        /// <summary>
        /// Annotations hashes to 0, Measurements(false) to 2 and Measurements(true) to 3, so equal
        /// values hash alike.
        /// </summary>
        public override int GetHashCode() => _tag == 0 ? 0 : (((Measurements)this).item ? 3 : 2);
        public bool Equals(object obj, IEqualityComparer comp) => Equals(obj as Interaction);
        public int GetHashCode(IEqualityComparer comp) => GetHashCode();

        internal sealed class AnnotationsCase : Interaction { internal AnnotationsCase() : base(0) { } }
        public sealed class Measurements : Interaction
        {
            internal readonly bool item;
            internal Measurements(bool item) : base(1) { this.item = item; }
            public bool Item => item;
        }
    }

    [CompilationMapping(SourceConstructFlags.Module)]
    public static class OrbitStateModule
    {
        /// <summary>A camera at rest on the given sphere around center, z up, with its view computed.</summary>
        public static OrbitState create(V3d center, double phi, double theta, double radius)
        {
            // Sky is +z, and the targets start equal to the current angles and radius, so Rendered
            // has nothing to ease. Radius stays within 0.1..100 and theta within about ±1.5608
            // rad, so the view direction never becomes parallel to the sky vector. Move
            // sensitivity is 1.0, zoom sensitivity 0.5 and speed 1.0.
            return withView(new OrbitState(V3d.OOI, center, phi, theta, radius, V2d.Zero, null, null, phi, theta, radius, false, false,
                MapExt<int, Tuple<V2i, MouseButtons>>.Empty, null, null, new V2d(0.1, 100.0), new V2d(-Math.PI / 2.0 + 0.01, Math.PI / 2.0 - 0.01),
                1.0, 0.5, 1.0));
        }

        /// <summary>Recomputes view from center, phi, theta and radius.</summary>
        public static OrbitState withView(OrbitState s)
        {
            // Spherical direction with phi as azimuth in the xy plane and theta as elevation: phi
            // = 0, theta = 0 and radius 5 put the eye at center + (5, 0, 0), looking back at
            // center.
            var dir = new V3d(Math.Cos(s.theta) * Math.Cos(s.phi), Math.Cos(s.theta) * Math.Sin(s.phi), Math.Sin(s.theta));
            // Copies first, so the given state is left untouched.
            var r = OrbitController.Copy(s);
            r.viewField = CameraView.LookAt(s.center + dir * s.radius, s.center, s.sky);
            return r;
        }
    }

    [CompilationMapping(SourceConstructFlags.Module)]
    public static partial class OrbitController
    {
        /// <summary>Seconds a SetTargetCenter animation takes.</summary>
        internal const double CenterAnimationSeconds = 0.5;

        public static OrbitState initial => Comparison.OrbitMessageHelpers.DefaultOrbitState;

        /// <summary>
        /// Every timestamp comes from one shared stopwatch, so the difference between two Now
        /// values is real elapsed time.
        /// </summary>
        internal static MicroTime Now => new MicroTime(Comparison.OrbitMessageHelpers.ClockWatch.Elapsed);

        /// <summary>
        /// A field-for-field copy; update changes only such copies.
        /// </summary>
        internal static OrbitState Copy(OrbitState s) =>
            new OrbitState(s.sky, s.center, s.phi, s.theta, s.radius, s.shift, s.centerAnimation, s.panAnimation, s.targetPhi, s.targetTheta,
                s.targetRadius, s.dragging, s.lockedToScene, s.dragStarts, s.lastRender, s.view, s.radiusRange, s.thetaRange,
                s.moveSensitivity, s.zoomSensitivity, s.speed);

        /// <summary>
        /// Linear interpolation a + (b - a)·t, curried for Animation.SampleClamped: t = 0 gives a
        /// and t = 1 gives b.
        /// </summary>
        static readonly FSharpFunc<V3d, FSharpFunc<V3d, FSharpFunc<double, V3d>>> LerpV3d =
            FuncConvert.FromFunc<V3d, V3d, double, V3d>((a, b, t) => a + (b - a) * t);

        /// <summary>
        /// Keeps v within range.X..range.Y; for example, 150 with range (0.1, 100) gives 100.
        /// </summary>
        static double Clamp(double v, V2d range) => Math.Max(range.X, Math.Min(range.Y, v));

        static void AnimateCenter(OrbitState r, AnimationKind kind, V3d target)
        {
            // The animation runs from the current center to target over CenterAnimationSeconds
            // starting now. lastRender is set to now so the next Rendered measures its step from
            // this moment instead of using 0.
            var now = Now;
            r.centerAnimationField = FSharpOption<Animation<V3d>>.Some(new Animation<V3d>(kind, now, now + MicroTime.FromSeconds(CenterAnimationSeconds), r.centerField, target));
            r.lastRenderField = FSharpOption<MicroTime>.Some(now);
        }

        /// <summary>
        /// Dragging and the wheel move the targets; Rendered moves phi, theta, radius towards them
        /// and the center along its animation, by the time passed since the last Rendered.
        /// </summary>
        public static OrbitState update(OrbitState model, OrbitMessage msg)
        {
            // All changes go to this copy, and model is read only for the old values.
            var r = Copy(model);
            switch (msg.Tag)
            {
                case 0:
                {
                    var m = (OrbitMessage.PointerDown)msg;
                    // Remembers where and with which button each pointer went down, keyed by
                    // pointer id; a second press with the same id replaces the entry.
                    r.dragStartsField = model.dragStarts.Add(m._id, Tuple.Create(m._pos, m._button));
                    r.draggingField = true;
                    return r;
                }
                case 1:
                {
                    var m = (OrbitMessage.PointerUp)msg;
                    r.dragStartsField = model.dragStarts.Remove(m._id);
                    // Dragging stays true while any other pointer is still down.
                    r.draggingField = !r.dragStartsField.IsEmpty;
                    return r;
                }
                case 2:
                {
                    var m = (OrbitMessage.PointerMove)msg;
                    var start = model.dragStarts.TryFind(m._id);
                    // A move from a pointer that is not down returns the same state object
                    // unchanged.
                    if (start == null) return model;
                    var delta = m._pos - start.Value.Item1;
                    // The stored position is replaced by the current one, so the next delta is
                    // measured from this move rather than from the press; the original button is
                    // kept.
                    r.dragStartsField = model.dragStarts.Add(m._id, Tuple.Create(m._pos, start.Value.Item2));
                    // Horizontal motion turns phi against the mouse: 10 px to the right with
                    // moveSensitivity 1 lowers targetPhi by 0.1 rad. Vertical motion raises
                    // targetTheta at the same rate, clamped to thetaRange, while phi stays
                    // unclamped.
                    r.targetPhiField = model.targetPhi - delta.X * model.moveSensitivity * 0.01;
                    r.targetThetaField = Clamp(model.targetTheta + delta.Y * model.moveSensitivity * 0.01, model.thetaRange);
                    return r;
                }
                case 3:
                {
                    var m = (OrbitMessage.Wheel)msg;
                    // Zoom is multiplicative: delta.Y = 100 with zoomSensitivity 0.5 multiplies
                    // targetRadius by e^0.5 ≈ 1.65, and the result is then clamped to radiusRange.
                    r.targetRadiusField = Clamp(model.targetRadius * Math.Exp(m._delta.Y * model.zoomSensitivity * 0.01), model.radiusRange);
                    return r;
                }
                case 4:
                {
                    var now = Now;
                    // With no last render time the step is 0, so the easing below moves nothing on
                    // that frame.
                    double dt = model.lastRender == null ? 0.0 : (now - model.lastRender.Value).TotalSeconds;
                    // Frame-rate independent easing: at speed 1 and dt = 1/60 s, a ≈ 0.153, so
                    // each frame covers about 15% of the remaining gap, and dt = 0 gives a = 0.
                    double a = 1.0 - Math.Exp(-10.0 * model.speed * dt);
                    r.phiField = model.phi + (model.targetPhi - model.phi) * a;
                    r.thetaField = model.theta + (model.targetTheta - model.theta) * a;
                    r.radiusField = model.radius + (model.targetRadius - model.radius) * a;
                    if (model.centerAnimation != null)
                    {
                        var anim = model.centerAnimation.Value;
                        // The center is sampled at now and clamped, so it sits at the target once
                        // the stop time has passed, and from then on the animation is dropped.
                        r.centerField = Animation.SampleClamped(LerpV3d, now, anim);
                        if (!(now < anim.stopTime)) r.centerAnimationField = null;
                    }
                    // animationRunning decides between keeping the clock for the next frame and
                    // ending the motion. When it is false, the current values snap to their
                    // targets and lastRender is cleared, so the next Rendered starts again with dt
                    // = 0.
                    if (r.animationRunning) r.lastRenderField = FSharpOption<MicroTime>.Some(now);
                    else
                    {
                        r.phiField = model.targetPhi;
                        r.thetaField = model.targetTheta;
                        r.radiusField = model.targetRadius;
                        r.lastRenderField = null;
                    }
                    return OrbitStateModule.withView(r);
                }
                case 5:
                {
                    var m = (OrbitMessage.SetTargetCenter)msg;
                    // The center itself moves only on later Rendered messages; here the animation
                    // is merely started.
                    AnimateCenter(r, m.item1, m.item2);
                    return r;
                }
                case 6: r.targetPhiField = ((OrbitMessage.SetTargetPhi)msg).item; return r;
                // Target setters only move targets, so Rendered eases toward them; theta and
                // radius are clamped, phi is not.
                case 7: r.targetThetaField = Clamp(((OrbitMessage.SetTargetTheta)msg).item, model.thetaRange); return r;
                case 8: r.targetRadiusField = Clamp(((OrbitMessage.SetTargetRadius)msg).item, model.radiusRange); return r;
                // Direct setters set the value and its target together, so Rendered has no gap to
                // ease and the view changes at once.
                case 9: r.phiField = r.targetPhiField = ((OrbitMessage.SetPhi)msg).item; return OrbitStateModule.withView(r);
                case 10: r.thetaField = r.targetThetaField = Clamp(((OrbitMessage.SetTheta)msg).item, model.thetaRange); return OrbitStateModule.withView(r);
                case 11: r.radiusField = r.targetRadiusField = Clamp(((OrbitMessage.SetRadius)msg).item, model.radiusRange); return OrbitStateModule.withView(r);
                case 12:
                    r.centerField = ((OrbitMessage.SetCenter)msg).item;
                    // Setting the center cancels any center animation, which would otherwise
                    // overwrite it on the next Rendered.
                    r.centerAnimationField = null;
                    return OrbitStateModule.withView(r);
                // Jumps center, angles and radius at once, clamping theta and radius, and leaves
                // no animation running.
                case 13:
                {
                    var m = (OrbitMessage.Set)msg;
                    r.centerField = m._center;
                    r.centerAnimationField = null;
                    r.phiField = r.targetPhiField = m._phi;
                    r.thetaField = r.targetThetaField = Clamp(m._theta, model.thetaRange);
                    r.radiusField = r.targetRadiusField = Clamp(m._radius, model.radiusRange);
                    return OrbitStateModule.withView(r);
                }
                case 14:
                {
                    var m = (OrbitMessage.SetTarget)msg;
                    // The animated counterpart of Set: the center glides with a Tanh animation
                    // while the angles and the radius ease through their targets.
                    AnimateCenter(r, AnimationKind.Tanh, m._center);
                    r.targetPhiField = m._phi;
                    r.targetThetaField = Clamp(m._theta, model.thetaRange);
                    r.targetRadiusField = Clamp(m._radius, model.radiusRange);
                    return r;
                }
                // UpdateCenter (tag 15) ends up here. Unlike SetCenter, it leaves a running center
                // animation in place, so the next Rendered can replace this center.
                default:
                    r.centerField = ((OrbitMessage.UpdateCenter)msg).item;
                    return OrbitStateModule.withView(r);
            }
        }
    }
}
