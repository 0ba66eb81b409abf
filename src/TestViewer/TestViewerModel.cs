/*
 * Defines the test viewer's state as immutable values and mirrors that state into adaptive cells.
 * Each choice type is a sealed class with one shared instance per case, and it compares and hashes
 * by its integer tag alone. Model bundles the camera, those choices, the eye separation, the
 * optional cursor point and the annotation list, with structural equality and a hash that folds
 * every field. AdaptiveModel is built once from a Model, giving each field its own changeable cell
 * (the camera gets an AdaptiveOrbitState). Each later Update either returns early or writes every
 * field of the new Model into those cells.
 */
using System;
using System.Collections;
using Aardvark.Base;
using FSharp.Data.Adaptive;
using Microsoft.FSharp.Core;
using Velvilio.Volumes.Api;

namespace TestViewer
{
    /// <summary>
    /// The test scene shown: nothing (tag 0, an empty scene graph) or the cube that every other case shows.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public sealed class Scene : IEquatable<Scene>, IStructuralEquatable
    {
        /// <summary>
        /// The case number of this instance. Equality and hashing read only this value, so two
        /// Scene objects with the same tag are equal even if neither is the shared instance.
        /// </summary>
        internal readonly int _tag;
        /// <summary>
        /// The shared instances handed out by the static properties. Their tags, 0 and 1, match the
        /// UnionCase numbers on the getters.
        /// </summary>
        internal static readonly Scene _unique_Empty = new Scene(0);
        internal static readonly Scene _unique_Cube = new Scene(1);

        /// <summary>
        /// The tag is stored as given, with no range check, so any int passed here becomes a Scene
        /// that equals no named case.
        /// </summary>
        internal Scene(int _tag) { this._tag = _tag; }

        public static Scene Empty {
            [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
            get { return _unique_Empty; }
        }

        public static Scene Cube {
            [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
            get { return _unique_Cube; }
        }

        public int Tag => _tag;

        /// <summary>
        /// The comparer is ignored and the hash is the tag itself, so Empty hashes to 0 and Cube to
        /// 1.
        /// </summary>
        public int GetHashCode(IEqualityComparer comp) => _tag;

        public override int GetHashCode() => _tag;

        /// <summary>
        /// A null or non-Scene argument fails the pattern and gives false. The comparer plays no
        /// part.
        /// </summary>
        public bool Equals(object obj, IEqualityComparer comp) => obj is Scene other && other._tag == _tag;

        public bool Equals(Scene obj) => obj != null && obj._tag == _tag;

        /// <summary>
        /// The as cast turns an object of another type into null, which the typed overload answers
        /// with false.
        /// </summary>
        public override bool Equals(object obj) => Equals(obj as Scene);
    }

    /// <summary>
    /// How the 3D cursor is placed.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public sealed class CursorKind : IEquatable<CursorKind>, IStructuralEquatable
    {
        internal readonly int _tag;
        /// <summary>
        /// This type has a single case, so every instance obtained through the property has tag 0
        /// and all of them are equal.
        /// </summary>
        internal static readonly CursorKind _unique_ReprojectWorld = new CursorKind(0);

        internal CursorKind(int _tag) { this._tag = _tag; }

        public static CursorKind ReprojectWorld {
            [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
            get { return _unique_ReprojectWorld; }
        }

        /// <summary>
        /// The tag exposed for switching on the case. For CursorKind it is 0 whenever the instance
        /// came from ReprojectWorld.
        /// </summary>
        public int Tag => _tag;

        public int GetHashCode(IEqualityComparer comp) => _tag;

        public override int GetHashCode() => _tag;

        public bool Equals(object obj, IEqualityComparer comp) => obj is CursorKind other && other._tag == _tag;

        public bool Equals(CursorKind obj) => obj != null && obj._tag == _tag;

        public override bool Equals(object obj) => Equals(obj as CursorKind);
    }

    /// <summary>
    /// Which projection the pick buffer is read back through: tag 0 reads channel 0 (the first eye's
    /// projection), Center (tag 1) the centre projection (channel 2), tag 2 the second eye (channel 1).
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public sealed class Readback : IEquatable<Readback>, IStructuralEquatable
    {
        internal readonly int _tag;
        /// <summary>
        /// Left, Center and Right take tags 0, 1 and 2, and the UnionCase numbers on the getters
        /// below use the same values.
        /// </summary>
        internal static readonly Readback _unique_Left = new Readback(0);
        internal static readonly Readback _unique_Center = new Readback(1);
        internal static readonly Readback _unique_Right = new Readback(2);

        internal Readback(int _tag) { this._tag = _tag; }

        public static Readback Left {
            [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
            get { return _unique_Left; }
        }

        public static Readback Center {
            [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
            get { return _unique_Center; }
        }

        public static Readback Right {
            [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
            get { return _unique_Right; }
        }

        /// <summary>
        /// Code that switches on Readback.Tag sees 0, 1 or 2 for the named cases. Any other value
        /// can only come from the internal constructor.
        /// </summary>
        public int Tag => _tag;

        public int GetHashCode(IEqualityComparer comp) => _tag;

        public override int GetHashCode() => _tag;

        /// <summary>
        /// Like the other case types, this ignores the comparer and compares tags only.
        /// </summary>
        public bool Equals(object obj, IEqualityComparer comp) => obj is Readback other && other._tag == _tag;

        public bool Equals(Readback obj) => obj != null && obj._tag == _tag;

        public override bool Equals(object obj) => Equals(obj as Readback);
    }

    /// <summary>
    /// How the eye images are composited (a uniform of the compositing shader).
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public sealed class DisplayMode : IEquatable<DisplayMode>, IStructuralEquatable
    {
        internal readonly int _tag;
        /// <summary>
        /// DisplayMode has one case, so its hash and tag are always 0 for the named instance.
        /// </summary>
        internal static readonly DisplayMode _unique_Stereo = new DisplayMode(0);

        internal DisplayMode(int _tag) { this._tag = _tag; }

        public static DisplayMode Stereo {
            [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
            get { return _unique_Stereo; }
        }

        public int Tag => _tag;

        public int GetHashCode(IEqualityComparer comp) => _tag;

        public override int GetHashCode() => _tag;

        public bool Equals(object obj, IEqualityComparer comp) => obj is DisplayMode other && other._tag == _tag;

        public bool Equals(DisplayMode obj) => obj != null && obj._tag == _tag;

        public override bool Equals(object obj) => Equals(obj as DisplayMode);
    }

    /// <summary>
    /// The field of view of the projection: tag 0 from the physical screen size, Perspective (tag 1)
    /// a fixed 60 degrees.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public sealed class FovMode : IEquatable<FovMode>, IStructuralEquatable
    {
        internal readonly int _tag;
        /// <summary>
        /// Physical is tag 0 and Perspective is tag 1, so FovMode hashes are 0 and 1.
        /// </summary>
        internal static readonly FovMode _unique_Physical = new FovMode(0);
        internal static readonly FovMode _unique_Perspective = new FovMode(1);

        internal FovMode(int _tag) { this._tag = _tag; }

        public static FovMode Physical {
            [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
            get { return _unique_Physical; }
        }

        public static FovMode Perspective {
            [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
            get { return _unique_Perspective; }
        }

        public int Tag => _tag;

        public int GetHashCode(IEqualityComparer comp) => _tag;

        public override int GetHashCode() => _tag;

        public bool Equals(object obj, IEqualityComparer comp) => obj is FovMode other && other._tag == _tag;

        public bool Equals(FovMode obj) => obj != null && obj._tag == _tag;

        public override bool Equals(object obj) => Equals(obj as FovMode);
    }

    /// <summary>
    /// Whether the system cursor is hidden (tag 0) over a picked point, or left as it is.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public sealed class SystemCursor : IEquatable<SystemCursor>, IStructuralEquatable
    {
        internal readonly int _tag;
        /// <summary>
        /// Hide is tag 0 and Show is tag 1. Equality depends on the tag, not on instance identity.
        /// </summary>
        internal static readonly SystemCursor _unique_Hide = new SystemCursor(0);
        internal static readonly SystemCursor _unique_Show = new SystemCursor(1);

        internal SystemCursor(int _tag) { this._tag = _tag; }

        public static SystemCursor Hide {
            [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
            get { return _unique_Hide; }
        }

        public static SystemCursor Show {
            [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
            get { return _unique_Show; }
        }

        public int Tag => _tag;

        public int GetHashCode(IEqualityComparer comp) => _tag;

        public override int GetHashCode() => _tag;

        public bool Equals(object obj, IEqualityComparer comp) => obj is SystemCursor other && other._tag == _tag;

        public bool Equals(SystemCursor obj) => obj != null && obj._tag == _tag;

        public override bool Equals(object obj) => Equals(obj as SystemCursor);
    }

    /// <summary>
    /// The geometry of the 3D cursor: sphere (tag 0), coordinate cross (tag 1) or arrow (tag 2).
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public sealed class CursorStyle : IEquatable<CursorStyle>, IStructuralEquatable
    {
        internal readonly int _tag;
        /// <summary>
        /// The three styles take tags 0, 1 and 2 in the order Sphere, CoordinateCross, Arrow.
        /// </summary>
        internal static readonly CursorStyle _unique_Sphere = new CursorStyle(0);
        internal static readonly CursorStyle _unique_CoordinateCross = new CursorStyle(1);
        internal static readonly CursorStyle _unique_Arrow = new CursorStyle(2);

        internal CursorStyle(int _tag) { this._tag = _tag; }

        public static CursorStyle Sphere {
            [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
            get { return _unique_Sphere; }
        }

        public static CursorStyle CoordinateCross {
            [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
            get { return _unique_CoordinateCross; }
        }

        public static CursorStyle Arrow {
            [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
            get { return _unique_Arrow; }
        }

        public int Tag => _tag;

        public int GetHashCode(IEqualityComparer comp) => _tag;

        public override int GetHashCode() => _tag;

        public bool Equals(object obj, IEqualityComparer comp) => obj is CursorStyle other && other._tag == _tag;

        public bool Equals(CursorStyle obj) => obj != null && obj._tag == _tag;

        public override bool Equals(object obj) => Equals(obj as CursorStyle);
    }

    /// <summary>
    /// How the border of the eye images is faded (a uniform of the compositing shader).
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public sealed class FadeBorder : IEquatable<FadeBorder>, IStructuralEquatable
    {
        internal readonly int _tag;
        /// <summary>
        /// A single case, so NoFading always carries tag 0.
        /// </summary>
        internal static readonly FadeBorder _unique_NoFading = new FadeBorder(0);

        internal FadeBorder(int _tag) { this._tag = _tag; }

        public static FadeBorder NoFading {
            [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
            get { return _unique_NoFading; }
        }

        public int Tag => _tag;

        public int GetHashCode(IEqualityComparer comp) => _tag;

        public override int GetHashCode() => _tag;

        public bool Equals(object obj, IEqualityComparer comp) => obj is FadeBorder other && other._tag == _tag;

        public bool Equals(FadeBorder obj) => obj != null && obj._tag == _tag;

        public override bool Equals(object obj) => Equals(obj as FadeBorder);
    }

    /// <summary>
    /// The test viewer's settings and state: the orbit camera, the choices of the settings page, the
    /// eye separation, the picked cursor point (None is null) and the annotated points. Immutable;
    /// TestViewerApp.update builds a new one for each change.
    /// </summary>
    [Serializable]
    [Adaptify.ModelType]
    public sealed class Model : IEquatable<Model>, IStructuralEquatable
    {
        /// <summary>
        /// The backing fields are internal so that AdaptiveModel can read them directly instead of
        /// going through the public properties.
        /// </summary>
        internal OrbitState cameraField;
        internal Scene sceneField;
        internal CursorKind cursorKindField;
        internal Readback readbackField;
        internal DisplayMode displayModeField;
        internal FovMode cameraModeField;
        internal double eyeSeparationField;
        internal SystemCursor systemCursorField;
        internal CursorStyle cursorStyleField;
        internal FadeBorder fadeBorderField;
        /// <summary>
        /// The optional cursor point. Unlike the other reference fields, it is hashed and compared
        /// through F# generic helpers rather than by calling its own methods, since calling a
        /// method on a null None would throw.
        /// </summary>
        internal FSharpOption<V3d> cursorField;
        internal IndexList<V3d> annotationsField;

        public OrbitState camera => cameraField;
        public Scene scene => sceneField;
        public CursorKind cursorKind => cursorKindField;
        public Readback readback => readbackField;
        public DisplayMode displayMode => displayModeField;
        public FovMode cameraMode => cameraModeField;
        public double eyeSeparation => eyeSeparationField;
        public SystemCursor systemCursor => systemCursorField;
        public CursorStyle cursorStyle => cursorStyleField;
        public FadeBorder fadeBorder => fadeBorderField;
        public FSharpOption<V3d> cursor => cursorField;
        public IndexList<V3d> annotations => annotationsField;

        /// <summary>
        /// Arguments are stored without null checks. Hashing and equality later call methods on
        /// every reference field except the cursor, so a null camera, choice or annotation list
        /// makes those calls throw NullReferenceException.
        /// </summary>
        public Model(OrbitState camera, Scene scene, CursorKind cursorKind, Readback readback, DisplayMode displayMode, FovMode cameraMode, double eyeSeparation, SystemCursor systemCursor, CursorStyle cursorStyle, FadeBorder fadeBorder, FSharpOption<V3d> cursor, IndexList<V3d> annotations)
        {
            cameraField = camera; sceneField = scene; cursorKindField = cursorKind; readbackField = readback; displayModeField = displayMode; cameraModeField = cameraMode;
            eyeSeparationField = eyeSeparation; systemCursorField = systemCursor; cursorStyleField = cursorStyle; fadeBorderField = fadeBorder; cursorField = cursor; annotationsField = annotations;
        }

        /// <summary>
        /// Combines a running hash with a field hash in unchecked wrapping int arithmetic, where
        /// &gt;&gt; keeps the sign. Example: Mix(1, 2) = -1640531527 + (2 + (64 + 0)) =
        /// -1640531461.
        /// </summary>
        static int Mix(int num, int h) => -1640531527 + (h + ((num << 6) + (num >> 2)));

        /// <summary>Fields are folded in reverse declaration order, annotations first and the camera last.</summary>
        public int GetHashCode(IEqualityComparer comp)
        {
            // The fold starts at 0, so the first step, Mix(0, h), is just h - 1640531527.
            int num = 0;
            num = Mix(num, annotationsField.GetHashCode(comp));
            // Using the generic helper lets a null cursor be hashed without dereferencing it. The
            // comparer is passed through so it applies to the V3d inside.
            num = Mix(num, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<V3d>>(comp, cursorField));
            num = Mix(num, fadeBorderField.GetHashCode(comp));
            num = Mix(num, cursorStyleField.GetHashCode(comp));
            num = Mix(num, systemCursorField.GetHashCode(comp));
            // The double is hashed through the F# generic hash with the same comparer, not through
            // double.GetHashCode directly.
            num = Mix(num, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<double>(comp, eyeSeparationField));
            num = Mix(num, cameraModeField.GetHashCode(comp));
            num = Mix(num, displayModeField.GetHashCode(comp));
            num = Mix(num, readbackField.GetHashCode(comp));
            num = Mix(num, cursorKindField.GetHashCode(comp));
            num = Mix(num, sceneField.GetHashCode(comp));
            // Mix is not commutative, so reordering these steps changes every hash value. Equality
            // stays consistent as long as the same fields take part in both the hash and Equals.
            return Mix(num, cameraField.GetHashCode(comp));
        }

        /// <summary>
        /// The parameterless hash delegates to the comparer form with F#'s generic equality
        /// comparer, so both overloads give the same number for that comparer.
        /// </summary>
        public override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);

        /// <summary>The eye separation is compared with ==, so a NaN separation is unequal here (unlike Equals(Model)).</summary>
        public bool Equals(object obj, IEqualityComparer comp)
        {
            // A null argument or an object of another type becomes null here and gives false.
            var m = obj as Model;
            // The && chain short-circuits in field order, camera first, so later fields are not
            // compared once an earlier one differs.
            return m != null
                && cameraField.Equals(m.cameraField, comp) && sceneField.Equals(m.sceneField, comp) && cursorKindField.Equals(m.cursorKindField, comp)
                && readbackField.Equals(m.readbackField, comp) && displayModeField.Equals(m.displayModeField, comp) && cameraModeField.Equals(m.cameraModeField, comp)
                && eyeSeparationField == m.eyeSeparationField && systemCursorField.Equals(m.systemCursorField, comp) && cursorStyleField.Equals(m.cursorStyleField, comp)
                && fadeBorderField.Equals(m.fadeBorderField, comp)
                && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<V3d>>(comp, cursorField, m.cursorField)
                && annotationsField.Equals(m.annotationsField, comp);
        }

        public bool Equals(Model m)
        {
            // Here the separation uses double.Equals, which treats NaN as equal to NaN, and the
            // cursor uses F# ER generic equality. Two models with NaN separations are therefore
            // equal through this overload but not through the comparer overload.
            return m != null
                && cameraField.Equals(m.cameraField) && sceneField.Equals(m.sceneField) && cursorKindField.Equals(m.cursorKindField)
                && readbackField.Equals(m.readbackField) && displayModeField.Equals(m.displayModeField) && cameraModeField.Equals(m.cameraModeField)
                && eyeSeparationField.Equals(m.eyeSeparationField) && systemCursorField.Equals(m.systemCursorField) && cursorStyleField.Equals(m.cursorStyleField)
                && fadeBorderField.Equals(m.fadeBorderField)
                && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpOption<V3d>>(cursorField, m.cursorField)
                && annotationsField.Equals(m.annotationsField);
        }

        /// <summary>
        /// Object equality routes to the typed overload, so it follows the NaN-equal rule rather
        /// than the comparer form.
        /// </summary>
        public override bool Equals(object obj) => Equals(obj as Model);
    }

    /// <summary>
    /// The adaptive copy of a Model that the page and the render loop read: one cell per setting, the
    /// camera as its own adaptive object. Update writes a later Model into the cells (within the
    /// app's transaction); the same Model instance again changes nothing.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public sealed class AdaptiveModel
    {
        /// <summary>
        /// The camera is held as its own adaptive object, updated through its Update method, rather
        /// than as one cell holding the whole OrbitState.
        /// </summary>
        internal AdaptiveOrbitState _camera_;
        internal ChangeableValue<Scene> _scene_;
        internal ChangeableValue<CursorKind> _cursorKind_;
        internal ChangeableValue<Readback> _readback_;
        internal ChangeableValue<DisplayMode> _displayMode_;
        internal ChangeableValue<FovMode> _cameraMode_;
        internal ChangeableValue<double> _eyeSeparation_;
        internal ChangeableValue<SystemCursor> _systemCursor_;
        internal ChangeableValue<CursorStyle> _cursorStyle_;
        internal ChangeableValue<FadeBorder> _fadeBorder_;
        /// <summary>
        /// The cursor cell holds the option value as is, so a None (null) cursor is stored and
        /// written like any other value.
        /// </summary>
        internal ChangeableValue<FSharpOption<V3d>> _cursor_;
        internal ChangeableValue<IndexList<V3d>> _annotations_;
        /// <summary>
        /// The Model last written into the cells. Update compares the incoming Model against this
        /// reference before doing any work.
        /// </summary>
        internal Model __value;

        /// <summary>
        /// Each cell starts from the matching field of value. The constructor keeps no other copy
        /// of the Model beyond __value.
        /// </summary>
        public AdaptiveModel(Model value)
        {
            __value = value;
            // The camera's adaptive object is built from the camera field alone and manages its
            // own inner cells.
            _camera_ = new AdaptiveOrbitState(value.cameraField);
            _scene_ = new ChangeableValue<Scene>(value.sceneField);
            _cursorKind_ = new ChangeableValue<CursorKind>(value.cursorKindField);
            _readback_ = new ChangeableValue<Readback>(value.readbackField);
            _displayMode_ = new ChangeableValue<DisplayMode>(value.displayModeField);
            _cameraMode_ = new ChangeableValue<FovMode>(value.cameraModeField);
            _eyeSeparation_ = new ChangeableValue<double>(value.eyeSeparationField);
            _systemCursor_ = new ChangeableValue<SystemCursor>(value.systemCursorField);
            _cursorStyle_ = new ChangeableValue<CursorStyle>(value.cursorStyleField);
            _fadeBorder_ = new ChangeableValue<FadeBorder>(value.fadeBorderField);
            _cursor_ = new ChangeableValue<FSharpOption<V3d>>(value.cursorField);
            _annotations_ = new ChangeableValue<IndexList<V3d>>(value.annotationsField);
        }

        public void Update(Model value)
        {
            // When the shallow check matches, no cell is touched and __value keeps the old
            // instance.
            if (ShallowEqualityComparer<Model>.ShallowEquals(value, __value)) return;
            // The new Model is stored before the cell writes, so a repeated call with this same
            // instance returns at the check above.
            __value = value;
            // Camera changes are delegated to AdaptiveOrbitState.Update instead of replacing the
            // camera object, so code already holding _camera_ keeps a valid reference.
            _camera_.Update(value.cameraField);
            // Every remaining field is written even if only one of them differs, each as a plain
            // Value assignment on its own cell.
            _scene_.Value = value.sceneField;
            _cursorKind_.Value = value.cursorKindField;
            _readback_.Value = value.readbackField;
            _displayMode_.Value = value.displayModeField;
            _cameraMode_.Value = value.cameraModeField;
            _eyeSeparation_.Value = value.eyeSeparationField;
            _systemCursor_.Value = value.systemCursorField;
            _cursorStyle_.Value = value.cursorStyleField;
            _fadeBorder_.Value = value.fadeBorderField;
            _cursor_.Value = value.cursorField;
            // The annotation list is assigned as a whole value. The cell does not patch individual
            // elements.
            _annotations_.Value = value.annotationsField;
        }
    }
}
