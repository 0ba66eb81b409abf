using System;
using System.Collections;
using Aardvark.Base;
using Aardvark.Volumes;
using Microsoft.FSharp.Core;
using VolumeBrowser;

namespace VolumeViewer
{
    /// <summary>
    /// The opened volume: its label, the store it shows, the project (threshold, mode, annotations,
    /// transfer function) and the .cti file the project is saved to (None until saved as).
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class VolumeInfo : IEquatable<VolumeInfo>, IStructuralEquatable
    {
        internal string nameField;
        internal VolumeStoreInfo storeInfoField;
        internal Project projectField;
        internal FSharpOption<string> storePathField;

        public string name => nameField;
        public VolumeStoreInfo storeInfo => storeInfoField;
        public Project project => projectField;
        /// <summary>The project (.cti) file; None for a store opened directly.</summary>
        public FSharpOption<string> storePath => storePathField;

        public VolumeInfo(string name, VolumeStoreInfo storeInfo, Project project, FSharpOption<string> storePath)
        {
            nameField = name;
            storeInfoField = storeInfo;
            projectField = project;
            storePathField = storePath;
        }

        public bool Equals(VolumeInfo obj) =>
            obj != null && nameField == obj.nameField && Equals(storeInfoField, obj.storeInfoField) &&
            Equals(projectField, obj.projectField) && Equals(storePathField, obj.storePathField);
        public override bool Equals(object obj) => Equals(obj as VolumeInfo);
        public bool Equals(object obj, IEqualityComparer comp) => Equals(obj as VolumeInfo);
        public override int GetHashCode() => (nameField ?? "").GetHashCode() ^ (storePathField == null ? 0 : storePathField.Value.GetHashCode());
        public int GetHashCode(IEqualityComparer comp) => GetHashCode();
    }

    /// <summary>A picked point: in the scene (the volume scaled to a longest side of 1), normalised to 0..1 in the volume, and in voxels.</summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class Position : IEquatable<Position>, IStructuralEquatable
    {
        internal V3d positionField;
        internal V3d normalizedPositionField;
        internal V3d physicalPositionField;

        public V3d position => positionField;
        public V3d normalizedPosition => normalizedPositionField;
        public V3d physicalPosition => physicalPositionField;

        public Position(V3d position, V3d normalizedPosition, V3d physicalPosition)
        {
            positionField = position;
            normalizedPositionField = normalizedPosition;
            physicalPositionField = physicalPosition;
        }

        public bool Equals(Position obj) =>
            obj != null && positionField == obj.positionField && normalizedPositionField == obj.normalizedPositionField && physicalPositionField == obj.physicalPositionField;
        public override bool Equals(object obj) => Equals(obj as Position);
        public bool Equals(object obj, IEqualityComparer comp) => Equals(obj as Position);
        public override int GetHashCode() => positionField.GetHashCode();
        public int GetHashCode(IEqualityComparer comp) => GetHashCode();
    }

    /// <summary>
    /// A distance measurement: its first point (voxels) and its start in the scene, the end in the
    /// scene once a second point is picked, and the length text.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class Measurement : IEquatable<Measurement>, IStructuralEquatable
    {
        internal V3d firstPointField;
        internal FSharpOption<V3d> endField;
        internal string messageField;
        internal bool isMeasuredField;
        internal V3d startField;

        public V3d firstPoint => firstPointField;
        public FSharpOption<V3d> end_ => endField;
        public string message => messageField;
        public bool isMeasured => isMeasuredField;
        public V3d start => startField;

        public Measurement(V3d firstPoint, FSharpOption<V3d> end_, string message, bool isMeasured, V3d start)
        {
            firstPointField = firstPoint;
            endField = end_;
            messageField = message;
            isMeasuredField = isMeasured;
            startField = start;
        }

        public bool Equals(Measurement obj) =>
            obj != null && firstPointField == obj.firstPointField && Equals(endField, obj.endField) && messageField == obj.messageField &&
            isMeasuredField == obj.isMeasuredField && startField == obj.startField;
        public override bool Equals(object obj) => Equals(obj as Measurement);
        public bool Equals(object obj, IEqualityComparer comp) => Equals(obj as Measurement);
        public override int GetHashCode() => firstPointField.GetHashCode() ^ (messageField ?? "").GetHashCode();
        public int GetHashCode(IEqualityComparer comp) => GetHashCode();
    }

    /// <summary>Fieldless union cases as F# compiles them: one shared instance per case, told apart by Tag.</summary>
    [Serializable]
    public abstract class FieldlessUnion<T> : IEquatable<T>, IStructuralEquatable where T : FieldlessUnion<T>
    {
        internal readonly int _tag;
        internal FieldlessUnion(int tag) { _tag = tag; }
        public int Tag => _tag;
        public bool Equals(T obj) => obj != null && obj._tag == _tag;
        public override bool Equals(object obj) => Equals(obj as T);
        public bool Equals(object obj, IEqualityComparer comp) => Equals(obj as T);
        public override int GetHashCode() => _tag;
        public int GetHashCode(IEqualityComparer comp) => _tag;
    }

    /// <summary>Clipping of the volume: none, or the plane z = distance (facing -Z).</summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public sealed class Clipping : FieldlessUnion<Clipping>
    {
        public static class Tags
        {
            public const int Off = 0;
            public const int Plane = 1;
        }

        Clipping(int tag) : base(tag) { }
        public static Clipping Off { get; } = new Clipping(Tags.Off);
        public static Clipping Plane { get; } = new Clipping(Tags.Plane);
        public bool IsOff => _tag == Tags.Off;
        public bool IsPlane => _tag == Tags.Plane;
        public override string ToString() => IsOff ? "Off" : "Plane";
    }

    /// <summary>How the camera is driven; the page's orbit camera is the only mode.</summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public sealed class CameraMode : FieldlessUnion<CameraMode>
    {
        CameraMode(int tag) : base(tag) { }
        public static CameraMode Orbit { get; } = new CameraMode(0);
        public override string ToString() => "Orbit";
    }

    /// <summary>A .cti project chosen to open: the project, its file and the store it names (None while the store is not found).</summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class FileOpenInfo : IEquatable<FileOpenInfo>, IStructuralEquatable
    {
        internal Project projectField;
        internal string projectPathField;
        internal FSharpOption<string> storePathField;

        public Project project => projectField;
        public string projectPath => projectPathField;
        public FSharpOption<string> storePath => storePathField;

        public FileOpenInfo(Project project, string projectPath, FSharpOption<string> storePath)
        {
            projectField = project;
            projectPathField = projectPath;
            storePathField = storePath;
        }

        public bool Equals(FileOpenInfo obj) =>
            obj != null && Equals(projectField, obj.projectField) && projectPathField == obj.projectPathField && Equals(storePathField, obj.storePathField);
        public override bool Equals(object obj) => Equals(obj as FileOpenInfo);
        public bool Equals(object obj, IEqualityComparer comp) => Equals(obj as FileOpenInfo);
        public override int GetHashCode() => (projectPathField ?? "").GetHashCode();
        public int GetHashCode(IEqualityComparer comp) => GetHashCode();
    }

    /// <summary>
    /// Sharing the project with a BellaRel project server: the server URL, the key of the shared
    /// space, the user (whose home folder holds the project files) and whether sharing is on.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class BellaRel : IEquatable<BellaRel>, IStructuralEquatable
    {
        internal string connectionField;
        internal string sessionField;
        internal string userField;
        internal bool bellaRelModeField;

        public string connection => connectionField;
        public string session => sessionField;
        public string user => userField;
        public bool bellaRelMode => bellaRelModeField;
        /// <summary>Sharing is on and there is a server to share with.</summary>
        public bool ready => bellaRelModeField && !string.IsNullOrEmpty(connectionField);

        public BellaRel(string connection, string session, string user, bool bellaRelMode)
        {
            connectionField = connection;
            sessionField = session;
            userField = user;
            bellaRelModeField = bellaRelMode;
        }

        public bool Equals(BellaRel obj) =>
            obj != null && connectionField == obj.connectionField && sessionField == obj.sessionField && userField == obj.userField && bellaRelModeField == obj.bellaRelModeField;
        public override bool Equals(object obj) => Equals(obj as BellaRel);
        public bool Equals(object obj, IEqualityComparer comp) => Equals(obj as BellaRel);
        public override int GetHashCode() => (connectionField ?? "").GetHashCode() ^ (userField ?? "").GetHashCode() ^ (bellaRelModeField ? 1 : 0);
        public int GetHashCode(IEqualityComparer comp) => GetHashCode();
    }
}
