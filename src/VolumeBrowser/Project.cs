/*
 * Immutable value types for the volume viewer: a point-or-line annotation kind, an annotation
 * built on it, a project holding view settings, annotations and an optional transfer function, and
 * a generic triple that pairs a project with ranges and store info. AdaptiveAnnotation mirrors one
 * Annotation into one changeable cell per field, and Update pushes a newer instance into those
 * cells. Equality compares field values. Each hash code uses only some of the fields that Equals
 * compares, so equal values still hash alike.
 */
using System;
using System.Collections;
using Aardvark.Base;
using Aardvark.Volumes;
using FSharp.Data.Adaptive;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace VolumeBrowser
{
    /// <summary>Where an annotation sits: at one point, or along a line (a measurement).</summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public abstract class AnnotationKind : IEquatable<AnnotationKind>
    {
        /// <summary>
        /// 0 for Point and 1 for Line, set by the nested constructors; Equals checks it before
        /// casting the other value to the same case.
        /// </summary>
        internal readonly int _tag;
        /// <summary>
        /// Internal, so Point and Line below are the only cases that can set a tag.
        /// </summary>
        internal AnnotationKind(int tag) { _tag = tag; }
        public int Tag => _tag;

        public static AnnotationKind NewPoint(V3d position) => new Point(position);
        public static AnnotationKind NewLine(V3d p0, V3d p1) => new Line(p0, p1);

        /// <summary>
        /// A null argument gives false. Once the tags match, Point compares positions and Line
        /// compares endpoints in order, so Line(a, b) does not equal Line(b, a).
        /// </summary>
        public bool Equals(AnnotationKind obj) =>
            obj != null && obj._tag == _tag &&
            (this is Point p ? p._position == ((Point)obj)._position : ((Line)this)._p0 == ((Line)obj)._p0 && ((Line)this)._p1 == ((Line)obj)._p1);
        public override bool Equals(object obj) => Equals(obj as AnnotationKind);
        /// <summary>
        /// For a Line, the endpoint hashes are combined as h0 * 31 + h1 + 1, so swapping the
        /// endpoints usually changes the hash, which matches the ordered comparison in Equals.
        /// </summary>
        public override int GetHashCode() => this is Point p ? p._position.GetHashCode() : ((Line)this)._p0.GetHashCode() * 31 + ((Line)this)._p1.GetHashCode() + 1;

        public sealed class Point : AnnotationKind
        {
            internal readonly V3d _position;
            /// <summary>
            /// Tag 0 marks the point case for Equals and GetHashCode.
            /// </summary>
            internal Point(V3d position) : base(0) { _position = position; }
            public V3d position => _position;
        }

        public sealed class Line : AnnotationKind
        {
            internal readonly V3d _p0;
            internal readonly V3d _p1;
            /// <summary>
            /// Tag 1; the endpoints are stored in the order given, and equality and hashing depend
            /// on that order.
            /// </summary>
            internal Line(V3d p0, V3d p1) : base(1) { _p0 = p0; _p1 = p1; }
            public V3d p0 => _p0;
            public V3d p1 => _p1;
        }
    }

    /// <summary>A note placed in the volume, with the camera position it was placed from.</summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class Annotation : IEquatable<Annotation>
    {
        /// <summary>
        /// Written only by the constructor and read through the properties below, so an Annotation
        /// never changes once built.
        /// </summary>
        internal AnnotationKind kindField;
        internal V3d cameraField;
        internal string messageField;
        internal bool selectedField;
        internal bool showSphereField;
        internal string idField;

        public AnnotationKind kind => kindField;
        public V3d camera => cameraField;
        public string message => messageField;
        public bool selected => selectedField;
        public bool showSphere => showSphereField;
        public string id => idField;

        public Annotation(AnnotationKind kind, V3d camera, string message, bool selected, bool showSphere, string id)
        {
            kindField = kind;
            cameraField = camera;
            messageField = message;
            selectedField = selected;
            showSphereField = showSphere;
            idField = id;
        }

        /// <summary>
        /// Compares every field, including selected and showSphere, so an annotation that differs
        /// only in its selection state is not equal. Strings are compared by value.
        /// </summary>
        public bool Equals(Annotation obj) =>
            obj != null && kindField.Equals(obj.kindField) && cameraField == obj.cameraField && messageField == obj.messageField &&
            selectedField == obj.selectedField && showSphereField == obj.showSphereField && idField == obj.idField;
        public override bool Equals(object obj) => Equals(obj as Annotation);
        /// <summary>
        /// Only id and kind feed the hash, and a null id hashes as an empty string. Both are also
        /// compared in Equals, so equal annotations get equal hashes.
        /// </summary>
        public override int GetHashCode() => (idField ?? "").GetHashCode() ^ kindField.GetHashCode();
    }

    /// <summary>The adaptive copy of an Annotation: one changeable cell per field, updated in place.</summary>
    public sealed class AdaptiveAnnotation
    {
        /// <summary>
        /// The instance last applied; Update compares against it by reference.
        /// </summary>
        internal Annotation __value;
        readonly ChangeableValue<AnnotationKind> _kind_;
        readonly ChangeableValue<V3d> _camera_;
        readonly ChangeableValue<string> _message_;
        readonly ChangeableValue<bool> _selected_;
        readonly ChangeableValue<bool> _showSphere_;
        readonly ChangeableValue<string> _id_;

        /// <summary>
        /// Each cell starts with the matching field of the given annotation.
        /// </summary>
        public AdaptiveAnnotation(Annotation value)
        {
            __value = value;
            _kind_ = new ChangeableValue<AnnotationKind>(value.kind);
            _camera_ = new ChangeableValue<V3d>(value.camera);
            _message_ = new ChangeableValue<string>(value.message);
            _selected_ = new ChangeableValue<bool>(value.selected);
            _showSphere_ = new ChangeableValue<bool>(value.showSphere);
            _id_ = new ChangeableValue<string>(value.id);
        }

        public IAdaptiveValue<AnnotationKind> kind => _kind_;
        public IAdaptiveValue<V3d> camera => _camera_;
        public IAdaptiveValue<string> message => _message_;
        public IAdaptiveValue<bool> selected => _selected_;
        public IAdaptiveValue<bool> showSphere => _showSphere_;
        public IAdaptiveValue<string> id => _id_;

        /// <summary>
        /// Copies a newer annotation into the existing cells, so anything already reading these
        /// cells keeps its references.
        /// </summary>
        public void Update(Annotation value)
        {
            // This is a reference check, not Equals, so a distinct but equal instance still
            // reassigns all six cells and replaces the stored reference.
            if (ReferenceEquals(__value, value)) return;
            __value = value;
            _kind_.Value = value.kind;
            _camera_.Value = value.camera;
            _message_.Value = value.message;
            _selected_.Value = value.selected;
            _showSphere_.Value = value.showSphere;
            _id_.Value = value.id;
        }
    }

    /// <summary>A viewer project: the store it shows and how (.cti file, JSON through ProjectModule).</summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class Project : IEquatable<Project>, IStructuralEquatable
    {
        public int Version { get; }
        public DateTime Creation { get; }
        public string StorePath { get; }
        public FSharpOption<string> Name { get; }
        public FSharpOption<string> DataInfo { get; }
        public double IsoThreshold { get; }
        public VolumeRenderMode RenderMode { get; }
        public bool Skipping { get; }
        public bool Lighting { get; }
        public FSharpOption<Box3d> WorldBox { get; }
        public V3i Slices { get; }
        public V3d OrbitCenter { get; }
        public double OrbitRadius { get; }
        public double OrbitPhi { get; }
        public double OrbitTheta { get; }
        /// <summary>
        /// An immutable F# list; Project.Equals compares it element by element through
        /// Annotation.Equals.
        /// </summary>
        public FSharpList<Annotation> Annotations { get; }
        public FSharpOption<string> SelectedAnnotation { get; }
        public FSharpOption<FSharpList<Coord>> TransferFunction { get; }

        public Project(int version, DateTime creation, string storePath, FSharpOption<string> name, FSharpOption<string> dataInfo,
            double isoThreshold, VolumeRenderMode renderMode, bool skipping, bool lighting, FSharpOption<Box3d> worldBox,
            V3i slices, V3d orbitCenter, double orbitRadius, double orbitPhi, double orbitTheta, FSharpList<Annotation> annotations,
            FSharpOption<string> selectedAnnotation, FSharpOption<FSharpList<Coord>> transferFunction)
        {
            Version = version; Creation = creation; StorePath = storePath; Name = name; DataInfo = dataInfo;
            IsoThreshold = isoThreshold; RenderMode = renderMode; Skipping = skipping; Lighting = lighting; WorldBox = worldBox;
            Slices = slices; OrbitCenter = orbitCenter; OrbitRadius = orbitRadius; OrbitPhi = orbitPhi; OrbitTheta = orbitTheta;
            Annotations = annotations; SelectedAnnotation = selectedAnnotation; TransferFunction = transferFunction;
        }

        /// <summary>
        /// Options and lists go through the static object.Equals, which accepts null, so None
        /// (null) on both sides counts as equal. Doubles are compared with ==, so a NaN field makes
        /// two projects unequal.
        /// </summary>
        public bool Equals(Project o) =>
            o != null && Version == o.Version && Creation == o.Creation && StorePath == o.StorePath && Equals(Name, o.Name) &&
            Equals(DataInfo, o.DataInfo) && IsoThreshold == o.IsoThreshold && RenderMode == o.RenderMode && Skipping == o.Skipping &&
            Lighting == o.Lighting && Equals(WorldBox, o.WorldBox) && Slices == o.Slices && OrbitCenter == o.OrbitCenter &&
            OrbitRadius == o.OrbitRadius && OrbitPhi == o.OrbitPhi && OrbitTheta == o.OrbitTheta && Equals(Annotations, o.Annotations) &&
            Equals(SelectedAnnotation, o.SelectedAnnotation) && Equals(TransferFunction, o.TransferFunction);
        public override bool Equals(object obj) => Equals(obj as Project);
        /// <summary>
        /// Uses only StorePath, with null hashed as empty, and Creation. Both are compared in
        /// Equals, so equal projects hash alike.
        /// </summary>
        public override int GetHashCode() => (StorePath ?? "").GetHashCode() ^ Creation.GetHashCode();
        /// <summary>
        /// The structural interface ignores the comparer it is given and uses the ordinary Equals
        /// and GetHashCode.
        /// </summary>
        public bool Equals(object obj, IEqualityComparer comp) => Equals(obj as Project);
        public int GetHashCode(IEqualityComparer comp) => GetHashCode();
    }

    /// <summary>A project together with the data ranges and store info it was made from.</summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class RangedProject<R, P, S>
    {
        /// <summary>
        /// The type parameters have no constraints, and the constructor stores its arguments
        /// without checks.
        /// </summary>
        public R ranges { get; }
        public P project { get; }
        public S storeInfo { get; }

        public RangedProject(R ranges, P project, S storeInfo)
        {
            this.ranges = ranges;
            this.project = project;
            this.storeInfo = storeInfo;
        }
    }
}
