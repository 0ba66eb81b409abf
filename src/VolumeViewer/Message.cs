/*
 * Models a closed set of 32 message cases, tags 0 to 31, as an F# union that C# code can build,
 * inspect and compare. Twelve cases carry no data and are shared singletons made with the base
 * constructor. The other twenty are nested subclasses that pass a fixed tag to the base and keep
 * their payload in readonly fields. Callers create values through the New* factories or the static
 * singleton properties, test the case with Tag or an Is* property, and then cast to the nested
 * class to read fields. Equality and hashing switch on the tag, cast both sides to the matching
 * subclass, and compare or mix its fields. Nested proxy classes only shape the debugger view.
 */
using Adaptify;
using Aardvark.Base;
using Aardvark.UI;
using Aardvark.Volumes;
using Velvilio.Volumes.Api;
using FSharp.Data.Adaptive;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using System.Collections.Generic;
using System;
using Index = FSharp.Data.Adaptive.Index;

namespace VolumeViewer
{
    /// <summary>
    /// C# representation of the F# Message discriminated union type.
    /// </summary>
    [Serializable]
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    [System.Diagnostics.DebuggerDisplayAttribute("{__DebugDisplay(),nq}")]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public partial class Message : System.IEquatable<Message>, System.Collections.IStructuralEquatable
    {
        /// <summary>
        /// This field alone picks the case. Subclasses carry the payload, and every Is* property
        /// and switch in this class branches on it.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        internal readonly int _tag;

        /// <summary>
        /// Cases without a payload are shared singletons, so every ToggleMode is one and the same
        /// instance. Never create a second instance of these tags, because callers may compare them
        /// by reference.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        internal static readonly Message _unique_ToggleMode = new Message(1);

        /// <summary>
        /// Tag 3 sits between the payload cases 2 and 5, so tags follow case order rather than
        /// grouping the payload-free cases together. The number here must equal the UnionCase index
        /// on the ActivateImportedFile getter and the value that IsActivateImportedFile compares
        /// against. If any one of the three drifts, the property returns an object that its own Is*
        /// test rejects.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        internal static readonly Message _unique_ActivateImportedFile = new Message(3);

        /// <summary>
        /// Static readonly fields are set during type initialization, which the runtime runs
        /// exactly once before the type is first used. IsoDone therefore hands out this one object
        /// even when several threads touch it for the first time at once, and there is no lazy
        /// creation that could race.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        internal static readonly Message _unique_IsoDone = new Message(4);

        /// <summary>
        /// Equality for tag 13 rests on the tag alone. Any other object carrying tag 13 would still
        /// compare equal to this one under both Equals overloads, even though a reference
        /// comparison against it would fail.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        internal static readonly Message _unique_SetCenter = new Message(13);

        /// <summary>
        /// GetHashCode returns the tag for payload-free cases. LoadFile therefore always hashes to
        /// 16, whichever comparer is passed, and that hash is the same in every process.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        internal static readonly Message _unique_LoadFile = new Message(16);

        /// <summary>
        /// ToString and the debugger display show only the case name for this instance, because
        /// there are no fields for the %A formatter to print after it.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        internal static readonly Message _unique_AddAnnotation = new Message(17);

        /// <summary>
        /// _tag is readonly and these cases hold no other state. One instance shared by every
        /// caller cannot be altered by any of them, so handing the same object to many places needs
        /// no copying.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        internal static readonly Message _unique_CancelMeasurement = new Message(20);

        /// <summary>
        /// Tag 22 carries nothing, while tag 23, SetTransferFunction, carries a Coord list. Even
        /// SetTransferFunction with an empty list is a different message, because the tag check in
        /// Equals fails before any field is looked at.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        internal static readonly Message _unique_ResetTransferFunction = new Message(22);

        /// <summary>
        /// Save (26), SaveCti (27) and SaveAsCti (28) are three separate tags, and only 28 holds a
        /// path. A Save never equals a SaveAsCti, because unequal tags return false at once in both
        /// Equals overloads.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        internal static readonly Message _unique_Save = new Message(26);

        /// <summary>
        /// Hashes to 27, one more than Save, so the two payload-free save cases never share a hash
        /// code.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        internal static readonly Message _unique_SaveCti = new Message(27);

        /// <summary>
        /// Tag 30 appears in the payload-free list of both Equals overloads and in its own arm of
        /// GetHashCode. Giving this case data would mean editing all three places as well as adding
        /// a subclass and a factory.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        internal static readonly Message _unique_ToggleBellaRelEnabled = new Message(30);

        /// <summary>
        /// Tag 31 is the highest tag. GetHashCode has an explicit arm for it that returns the tag,
        /// and the default arm treats any larger value the same way, so hashing never throws for an
        /// unexpected tag.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        internal static readonly Message _unique_Nop = new Message(31);

        /// <summary>
        /// This constructor is internal so the only way to build a Message is through the static
        /// New* factories, the singleton properties or the nested case classes. That keeps the tag
        /// and the runtime type in step, which the casts in Equals and GetHashCode depend on.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal Message(int _tag)
        {
            // This single assignment is the only write to _tag. The case of a message is therefore
            // fixed for its whole life, and every switch below can rely on it matching the
            // subclass that was constructed.
            this._tag = _tag;
        }

        /// <summary>
        /// Each call allocates a new ImportMessage. Two calls with equal items give two distinct
        /// references that Equals still reports as equal, because the comparison goes to the
        /// wrapped items, not to the references.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
        public static Message NewImportMessage(VolumeViewer.ImportMessage item)
        {
            return new Message.ImportMessage(item);
        }

        /// <summary>
        /// Tests the tag, not the runtime type. A true result is what makes a cast to
        /// Message.ImportMessage succeed. Casting without checking first throws
        /// InvalidCastException for any other case, since those are different subclasses or the
        /// plain base class.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute,
        System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        public bool IsImportMessage { [System.Diagnostics.DebuggerNonUserCodeAttribute] get { return (Tag == 0); } }

        /// <summary>
        /// Returns the shared instance. It never allocates, so repeated use gives the same
        /// reference.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute,
        System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        public static Message ToggleMode { [CompilationMapping(SourceConstructFlags.UnionCase, 1)] get { return _unique_ToggleMode; } }

        /// <summary>
        /// Prefer this tag test over a reference comparison with ToggleMode. The tag test holds for
        /// every tag-1 instance, while the reference check depends on the shared singleton being
        /// the only one.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute,
        System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        public bool IsToggleMode { [System.Diagnostics.DebuggerNonUserCodeAttribute] get { return (Tag == 1); } }

        /// <summary>
        /// The threshold case holds two fields, and both take part in equality and hashing. Two
        /// messages with the same value but different temporarilySwitchMode flags are not equal.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
        public static Message NewSetThreshold(double item1, bool _temporarilySwitchMode)
        {
            // Neither argument is checked, so NaN or infinite thresholds are stored as given. The
            // flag is kept in the field _temporarilySwitchMode and read back through the property
            // temporarilySwitchMode, without the underscore.
            return new Message.SetThreshold(item1, _temporarilySwitchMode);
        }

        /// <summary>
        /// Only after this returns true can the value be cast to Message.SetThreshold to read Item1
        /// and temporarilySwitchMode. The base class exposes neither field, so there is no other
        /// way to reach them.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute,
        System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        public bool IsSetThreshold { [System.Diagnostics.DebuggerNonUserCodeAttribute] get { return (Tag == 2); } }

        /// <summary>
        /// Returns the field filled at type initialization. As with every payload-free property in
        /// this class, the UnionCase mapping sits on the getter rather than on the property itself.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute,
        System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        public static Message ActivateImportedFile { [CompilationMapping(SourceConstructFlags.UnionCase, 3)] get { return _unique_ActivateImportedFile; } }

        [System.Diagnostics.DebuggerNonUserCodeAttribute,
        System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        public bool IsActivateImportedFile { [System.Diagnostics.DebuggerNonUserCodeAttribute] get { return (Tag == 3); } }

        [System.Diagnostics.DebuggerNonUserCodeAttribute,
        System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        public static Message IsoDone { [CompilationMapping(SourceConstructFlags.UnionCase, 4)] get { return _unique_IsoDone; } }

        [System.Diagnostics.DebuggerNonUserCodeAttribute,
        System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        public bool IsIsoDone { [System.Diagnostics.DebuggerNonUserCodeAttribute] get { return (Tag == 4); } }

        /// <summary>
        /// No range check happens here, so negative or out-of-range values are stored as given and
        /// reach hashing unchanged. For example, SetDataset(-1) hashes to -1640531527 + (-1 + 321)
        /// = -1640531207.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.UnionCase, 5)]
        public static Message NewSetDataset(int _index)
        {
            return new Message.SetDataset(_index);
        }

        [System.Diagnostics.DebuggerNonUserCodeAttribute,
        System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        public bool IsSetDataset { [System.Diagnostics.DebuggerNonUserCodeAttribute] get { return (Tag == 5); } }

        /// <summary>
        /// A null option reference is how F# represents None here, so passing null is a valid "no
        /// index" value.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.UnionCase, 6)]
        public static Message NewSetTransfer(FSharpOption<int> _index)
        {
            // Some(0) and None (null) are different payloads and compare unequal on both equality
            // paths. Only the presence and value of the index decide equality.
            return new Message.SetTransfer(_index);
        }

        [System.Diagnostics.DebuggerNonUserCodeAttribute,
        System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        public bool IsSetTransfer { [System.Diagnostics.DebuggerNonUserCodeAttribute] get { return (Tag == 6); } }

        [CompilationMapping(SourceConstructFlags.UnionCase, 7)]
        public static Message NewSetEyeSeparation(double item)
        {
            // The value is stored as given. On both equality paths 0.0 and -0.0 compare equal,
            // because the == test that each path starts with treats them as equal.
            return new Message.SetEyeSeparation(item);
        }

        [System.Diagnostics.DebuggerNonUserCodeAttribute,
        System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        public bool IsSetEyeSeparation { [System.Diagnostics.DebuggerNonUserCodeAttribute] get { return (Tag == 7); } }

        [CompilationMapping(SourceConstructFlags.UnionCase, 8)]
        public static Message NewSetCameraSpeed(double item)
        {
            // SetCameraSpeed(x) and SetSubsampling(x) carry the same double, yet they never
            // compare equal, because their tags differ and the tag is compared before any field is
            // read.
            return new Message.SetCameraSpeed(item);
        }

        [System.Diagnostics.DebuggerNonUserCodeAttribute,
        System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        public bool IsSetCameraSpeed { [System.Diagnostics.DebuggerNonUserCodeAttribute] get { return (Tag == 8); } }

        [CompilationMapping(SourceConstructFlags.UnionCase, 9)]
        public static Message NewSetSubsampling(double item)
        {
            // Like the other three double cases, this factory accepts any double, including NaN
            // and the infinities, and stores it unchanged.
            return new Message.SetSubsampling(item);
        }

        [System.Diagnostics.DebuggerNonUserCodeAttribute,
        System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        public bool IsSetSubsampling { [System.Diagnostics.DebuggerNonUserCodeAttribute] get { return (Tag == 9); } }

        [CompilationMapping(SourceConstructFlags.UnionCase, 10)]
        public static Message NewCameraMessage(OrbitMessage item)
        {
            // Hashing and equality call the wrapped OrbitMessage's own GetHashCode(comp) and
            // Equals methods. Its rules alone decide when two CameraMessage values match.
            return new Message.CameraMessage(item);
        }

        [System.Diagnostics.DebuggerNonUserCodeAttribute,
        System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        public bool IsCameraMessage { [System.Diagnostics.DebuggerNonUserCodeAttribute] get { return (Tag == 10); } }

        /// <summary>
        /// Null means None, that is, no cursor position.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.UnionCase, 11)]
        public static Message NewSetCursor(FSharpOption<V3d> item)
        {
            // A Some value wraps a V3d, which is compared through F#'s generic equality. Building
            // a new Some with equal coordinates therefore gives a message equal to the old one.
            return new Message.SetCursor(item);
        }

        [System.Diagnostics.DebuggerNonUserCodeAttribute,
        System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        public bool IsSetCursor { [System.Diagnostics.DebuggerNonUserCodeAttribute] get { return (Tag == 11); } }

        [CompilationMapping(SourceConstructFlags.UnionCase, 12)]
        public static Message NewSetSecondHit(bool item)
        {
            // Only two payloads exist, so there are at most two distinct SetSecondHit values. Each
            // call still allocates a new object rather than reusing a cached one, so reference
            // comparison between them is meaningless.
            return new Message.SetSecondHit(item);
        }

        [System.Diagnostics.DebuggerNonUserCodeAttribute,
        System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        public bool IsSetSecondHit { [System.Diagnostics.DebuggerNonUserCodeAttribute] get { return (Tag == 12); } }

        /// <summary>
        /// Like every payload-free property, this never allocates. The getter carries UnionCase 13
        /// to match the tag stored in _unique_SetCenter.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute,
        System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        public static Message SetCenter { [CompilationMapping(SourceConstructFlags.UnionCase, 13)] get { return _unique_SetCenter; } }

        [System.Diagnostics.DebuggerNonUserCodeAttribute,
        System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        public bool IsSetCenter { [System.Diagnostics.DebuggerNonUserCodeAttribute] get { return (Tag == 13); } }

        [CompilationMapping(SourceConstructFlags.UnionCase, 14)]
        public static Message NewOpenFile(string item)
        {
            // Null and an empty string are different payloads. The static string.Equals reports
            // them unequal, and only null contributes 0 to the hash.
            return new Message.OpenFile(item);
        }

        [System.Diagnostics.DebuggerNonUserCodeAttribute,
        System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        public bool IsOpenFile { [System.Diagnostics.DebuggerNonUserCodeAttribute] get { return (Tag == 14); } }

        [CompilationMapping(SourceConstructFlags.UnionCase, 15)]
        public static Message NewLocateStore(string item)
        {
            // Paths are compared with the static string.Equals, which is ordinal and
            // case-sensitive. Two spellings of the same location that differ in letter case or in
            // separators therefore give unequal messages.
            return new Message.LocateStore(item);
        }

        [System.Diagnostics.DebuggerNonUserCodeAttribute,
        System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        public bool IsLocateStore { [System.Diagnostics.DebuggerNonUserCodeAttribute] get { return (Tag == 15); } }

        [System.Diagnostics.DebuggerNonUserCodeAttribute,
        System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        public static Message LoadFile { [CompilationMapping(SourceConstructFlags.UnionCase, 16)] get { return _unique_LoadFile; } }

        [System.Diagnostics.DebuggerNonUserCodeAttribute,
        System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        public bool IsLoadFile { [System.Diagnostics.DebuggerNonUserCodeAttribute] get { return (Tag == 16); } }

        [System.Diagnostics.DebuggerNonUserCodeAttribute,
        System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        public static Message AddAnnotation { [CompilationMapping(SourceConstructFlags.UnionCase, 17)] get { return _unique_AddAnnotation; } }

        [System.Diagnostics.DebuggerNonUserCodeAttribute,
        System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        public bool IsAddAnnotation { [System.Diagnostics.DebuggerNonUserCodeAttribute] get { return (Tag == 17); } }

        /// <summary>
        /// Null means None, that is, no annotation selected.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.UnionCase, 18)]
        public static Message NewSelectAnnotation(FSharpOption<Index> item)
        {
            // Two SelectAnnotation(None) messages compare equal on both equality paths, because
            // each holds a null option and F#'s generic equality treats two nulls as equal.
            return new Message.SelectAnnotation(item);
        }

        [System.Diagnostics.DebuggerNonUserCodeAttribute,
        System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        public bool IsSelectAnnotation { [System.Diagnostics.DebuggerNonUserCodeAttribute] get { return (Tag == 18); } }

        /// <summary>
        /// The alias at the top of the file resolves Index to FSharp.Data.Adaptive.Index. Without
        /// it the name would clash with System.Index, which comes in through the System import.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.UnionCase, 19)]
        public static Message NewDeleteAnnotation(Index item)
        {
            return new Message.DeleteAnnotation(item);
        }

        [System.Diagnostics.DebuggerNonUserCodeAttribute,
        System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        public bool IsDeleteAnnotation { [System.Diagnostics.DebuggerNonUserCodeAttribute] get { return (Tag == 19); } }

        [System.Diagnostics.DebuggerNonUserCodeAttribute,
        System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        public static Message CancelMeasurement { [CompilationMapping(SourceConstructFlags.UnionCase, 20)] get { return _unique_CancelMeasurement; } }

        [System.Diagnostics.DebuggerNonUserCodeAttribute,
        System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        public bool IsCancelMeasurement { [System.Diagnostics.DebuggerNonUserCodeAttribute] get { return (Tag == 20); } }

        [CompilationMapping(SourceConstructFlags.UnionCase, 21)]
        public static Message NewSetInteraction(Interaction item)
        {
            // The Interaction value is compared and hashed through its own Equals and
            // GetHashCode(comp) methods, so its definition of equality carries over unchanged.
            return new Message.SetInteraction(item);
        }

        [System.Diagnostics.DebuggerNonUserCodeAttribute,
        System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        public bool IsSetInteraction { [System.Diagnostics.DebuggerNonUserCodeAttribute] get { return (Tag == 21); } }

        [System.Diagnostics.DebuggerNonUserCodeAttribute,
        System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        public static Message ResetTransferFunction { [CompilationMapping(SourceConstructFlags.UnionCase, 22)] get { return _unique_ResetTransferFunction; } }

        [System.Diagnostics.DebuggerNonUserCodeAttribute,
        System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        public bool IsResetTransferFunction { [System.Diagnostics.DebuggerNonUserCodeAttribute] get { return (Tag == 22); } }

        [CompilationMapping(SourceConstructFlags.UnionCase, 23)]
        public static Message NewSetTransferFunction(FSharpList<Coord> item)
        {
            // An empty list is a valid payload. It still differs from ResetTransferFunction,
            // because that is a separate tag with no list at all.
            return new Message.SetTransferFunction(item);
        }

        [System.Diagnostics.DebuggerNonUserCodeAttribute,
        System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        public bool IsSetTransferFunction { [System.Diagnostics.DebuggerNonUserCodeAttribute] get { return (Tag == 23); } }

        [CompilationMapping(SourceConstructFlags.UnionCase, 24)]
        public static Message NewSetClipping(Clipping item)
        {
            // Clipping is hashed and compared through its own GetHashCode(comp) and Equals
            // methods.
            return new Message.SetClipping(item);
        }

        [System.Diagnostics.DebuggerNonUserCodeAttribute,
        System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        public bool IsSetClipping { [System.Diagnostics.DebuggerNonUserCodeAttribute] get { return (Tag == 24); } }

        [CompilationMapping(SourceConstructFlags.UnionCase, 25)]
        public static Message NewSetClipdistance(double item)
        {
            // The distance is stored as given. Zero, negative, infinite and NaN values are all
            // accepted by this factory.
            return new Message.SetClipdistance(item);
        }

        [System.Diagnostics.DebuggerNonUserCodeAttribute,
        System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        public bool IsSetClipdistance { [System.Diagnostics.DebuggerNonUserCodeAttribute] get { return (Tag == 25); } }

        [System.Diagnostics.DebuggerNonUserCodeAttribute,
        System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        public static Message Save { [CompilationMapping(SourceConstructFlags.UnionCase, 26)] get { return _unique_Save; } }

        [System.Diagnostics.DebuggerNonUserCodeAttribute,
        System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        public bool IsSave { [System.Diagnostics.DebuggerNonUserCodeAttribute] get { return (Tag == 26); } }

        [System.Diagnostics.DebuggerNonUserCodeAttribute,
        System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        public static Message SaveCti { [CompilationMapping(SourceConstructFlags.UnionCase, 27)] get { return _unique_SaveCti; } }

        [System.Diagnostics.DebuggerNonUserCodeAttribute,
        System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        public bool IsSaveCti { [System.Diagnostics.DebuggerNonUserCodeAttribute] get { return (Tag == 27); } }

        [CompilationMapping(SourceConstructFlags.UnionCase, 28)]
        public static Message NewSaveAsCti(string item)
        {
            // The path is stored as given. With a null path the message hashes to -1640531527 +
            // 1799 = -1640529728, where 1799 is (28 << 6) + (28 >> 2).
            return new Message.SaveAsCti(item);
        }

        [System.Diagnostics.DebuggerNonUserCodeAttribute,
        System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        public bool IsSaveAsCti { [System.Diagnostics.DebuggerNonUserCodeAttribute] get { return (Tag == 28); } }

        [CompilationMapping(SourceConstructFlags.UnionCase, 29)]
        public static Message NewUpdateState(VolumeBrowser.Project item)
        {
            // The whole Project is wrapped by reference, and its own Equals and GetHashCode(comp)
            // decide when two UpdateState messages match.
            return new Message.UpdateState(item);
        }

        [System.Diagnostics.DebuggerNonUserCodeAttribute,
        System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        public bool IsUpdateState { [System.Diagnostics.DebuggerNonUserCodeAttribute] get { return (Tag == 29); } }

        [System.Diagnostics.DebuggerNonUserCodeAttribute,
        System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        public static Message ToggleBellaRelEnabled { [CompilationMapping(SourceConstructFlags.UnionCase, 30)] get { return _unique_ToggleBellaRelEnabled; } }

        [System.Diagnostics.DebuggerNonUserCodeAttribute,
        System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        public bool IsToggleBellaRelEnabled { [System.Diagnostics.DebuggerNonUserCodeAttribute] get { return (Tag == 30); } }

        [System.Diagnostics.DebuggerNonUserCodeAttribute,
        System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        public static Message Nop { [CompilationMapping(SourceConstructFlags.UnionCase, 31)] get { return _unique_Nop; } }

        [System.Diagnostics.DebuggerNonUserCodeAttribute,
        System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        public bool IsNop { [System.Diagnostics.DebuggerNonUserCodeAttribute] get { return (Tag == 31); } }

        /// <summary>
        /// Public view of _tag. The Is* properties, the hash switch and the Equals switches read
        /// Tag, while the tag comparison at the start of each Equals reads _tag directly. Both give
        /// the same value.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute,
        System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        public int Tag { [System.Diagnostics.DebuggerNonUserCodeAttribute] get { return _tag; } }

        /// <summary>
        /// Used by the DebuggerDisplay attribute. The "%+0.8A" format prints the case and its
        /// fields for the watch window.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        [System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal object __DebugDisplay()
        {
            // Returns object so that the attribute expression {__DebugDisplay(),nq} can show it,
            // and the nq specifier drops the surrounding quotes. A new format object is built on
            // every call.
            return Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<Microsoft.FSharp.Core.FSharpFunc<Message, string>>(new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<Message, string>, Microsoft.FSharp.Core.Unit, string, string, string>("%+0.8A")).Invoke(this);
        }

        /// <summary>
        /// Prints the case name and its fields with "%+A". Collection fields may be shortened by
        /// that formatter, so do not parse this output or use it as a key.
        /// </summary>
        public override string ToString()
        {
            // Like __DebugDisplay, this builds a new format object per call, but without the 0.8
            // flags. Its output for large payloads, such as a long Coord list or a Project, can
            // therefore be longer than the watch-window text.
            return Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<Microsoft.FSharp.Core.FSharpFunc<Message, string>>(new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<Message, string>, Microsoft.FSharp.Core.Unit, string, string>("%+A")).Invoke(this);
        }

        /// <summary>
        /// Cases without a payload hash to their tag alone. Payload cases mix the field hash with
        /// the tag as -1640531527 + (fieldHash + ((tag &lt;&lt; 6) + (tag &gt;&gt; 2))). The
        /// arithmetic is unchecked, so it wraps instead of throwing. Example for SetDataset(3): tag
        /// 5 gives 320 + 1 = 321, 3 + 321 = 324, and the result is -1640531527 + 324 = -1640531203.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute]
        public int GetHashCode(System.Collections.IEqualityComparer comp)
        {
            if (this != null)
            {
                // num is the running seed. Each payload arm sets it to the tag before mixing, and
                // only SetThreshold reuses it for a second round.
                int num = 0;
                int tag = Tag;
                // Arms are listed from high tag to low. Each tag reaches exactly one arm, so the
                // order has no effect on the result.
                switch (tag)
                {
                    // All payload-free cases land here. Returning the tag keeps their hashes
                    // distinct from each other.
                    case 31:
                        return _tag;
                    case 30:
                        return _tag;
                    // The offset for tag 29 is (29 << 6) + (29 >> 2) = 1856 + 7 = 1863. It is
                    // added to the Project's own comparer-aware hash.
                    case 29:
                        {
                            Message.UpdateState structural = (Message.UpdateState)this;
                            num = 29;
                            return -1640531527 + (structural.item.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                        }
                    case 28:
                        {
                            // The offset for tag 28 is 1792 + 7 = 1799. The string's own
                            // GetHashCode is used and comp is ignored, which matches the ordinal
                            // string.Equals in both Equals overloads. String hashes can differ
                            // between processes on runtimes that randomize them, so hashes of the
                            // path cases should not be stored or compared across runs.
                            Message.SaveAsCti structural2 = (Message.SaveAsCti)this;
                            num = 28;
                            // A null path string hashes to 0, the same as an empty contribution,
                            // so null and a string whose hash is 0 collide but are still told
                            // apart by Equals.
                            return -1640531527 + (((structural2.item == null) ? 0 : structural2.item.GetHashCode()) + ((num << 6) + (num >> 2)));
                        }
                    case 27:
                        return _tag;
                    case 26:
                        return _tag;
                    case 25:
                        {
                            // The offset for tag 25 is (25 << 6) + (25 >> 2) = 1600 + 6 = 1606.
                            Message.SetClipdistance structural3 = (Message.SetClipdistance)this;
                            num = 25;
                            // Double fields go through the comparer-aware generic hash, so the
                            // hash follows the comparer's rules for the value.
                            return -1640531527 + (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<double>(comp, structural3.item) + ((num << 6) + (num >> 2)));
                        }
                    case 24:
                        {
                            // The offset for tag 24 is 1536 + 6 = 1542. The Clipping value
                            // supplies the rest through its own comparer-aware hash.
                            Message.SetClipping structural4 = (Message.SetClipping)this;
                            num = 24;
                            return -1640531527 + (structural4.item.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                        }
                    case 23:
                        {
                            // The offset for tag 23 is 1472 + 5 = 1477. The list's comparer-aware
                            // hash visits its elements, so the same Coord points in a different
                            // order usually give a different hash.
                            Message.SetTransferFunction structural5 = (Message.SetTransferFunction)this;
                            num = 23;
                            return -1640531527 + (structural5.item.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                        }
                    case 22:
                        return _tag;
                    case 21:
                        {
                            // The offset for tag 21 is 1344 + 5 = 1349. Interaction supplies its
                            // own hash, using the same comparer.
                            Message.SetInteraction structural6 = (Message.SetInteraction)this;
                            num = 21;
                            return -1640531527 + (structural6.item.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                        }
                    case 20:
                        return _tag;
                    case 19:
                        {
                            // The offset for tag 19 is 1216 + 4 = 1220. Index is hashed through
                            // F#'s generic hash with the comparer, not by a direct method call on
                            // it.
                            Message.DeleteAnnotation structural7 = (Message.DeleteAnnotation)this;
                            num = 19;
                            return -1640531527 + (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Index>(comp, structural7.item) + ((num << 6) + (num >> 2)));
                        }
                    case 18:
                        {
                            // The offset for tag 18 is 1152 + 4 = 1156. The whole option, which is
                            // null for None, goes to the generic hash.
                            Message.SelectAnnotation structural8 = (Message.SelectAnnotation)this;
                            num = 18;
                            return -1640531527 + (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<Index>>(comp, structural8.item) + ((num << 6) + (num >> 2)));
                        }
                    case 17:
                        return _tag;
                    case 16:
                        return _tag;
                    case 15:
                        {
                            // The offset for tag 15 is 960 + 3 = 963, so LocateStore with a null
                            // path hashes to -1640531527 + 963 = -1640530564.
                            Message.LocateStore structural9 = (Message.LocateStore)this;
                            num = 15;
                            return -1640531527 + (((structural9.item == null) ? 0 : structural9.item.GetHashCode()) + ((num << 6) + (num >> 2)));
                        }
                    case 14:
                        {
                            // The offset for tag 14 is 896 + 3 = 899. OpenFile and LocateStore
                            // with the same path get hashes that differ by exactly 64, with
                            // wrapping, because only their offsets differ.
                            Message.OpenFile structural10 = (Message.OpenFile)this;
                            num = 14;
                            return -1640531527 + (((structural10.item == null) ? 0 : structural10.item.GetHashCode()) + ((num << 6) + (num >> 2)));
                        }
                    case 13:
                        return _tag;
                    case 12:
                        {
                            Message.SetSecondHit structural11 = (Message.SetSecondHit)this;
                            num = 12;
                            // A bool contributes 1 for true and 0 for false. Example:
                            // SetSecondHit(true) gives 12 << 6 = 768, 12 >> 2 = 3, 1 + 771 = 772,
                            // and the hash is -1640531527 + 772 = -1640530755.
                            return -1640531527 + ((structural11.item ? 1 : 0) + ((num << 6) + (num >> 2)));
                        }
                    case 11:
                        {
                            // The offset for tag 11 is 704 + 2 = 706. The optional V3d, which is
                            // null for None, goes to the generic hash with the comparer.
                            Message.SetCursor structural12 = (Message.SetCursor)this;
                            num = 11;
                            return -1640531527 + (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<V3d>>(comp, structural12.item) + ((num << 6) + (num >> 2)));
                        }
                    case 10:
                        {
                            // The offset for tag 10 is 640 + 2 = 642. OrbitMessage supplies the
                            // field hash, using the same comparer.
                            Message.CameraMessage structural13 = (Message.CameraMessage)this;
                            num = 10;
                            return -1640531527 + (structural13.item.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                        }
                    case 9:
                        {
                            // The offset for tag 9 is 576 + 2 = 578.
                            Message.SetSubsampling structural14 = (Message.SetSubsampling)this;
                            num = 9;
                            return -1640531527 + (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<double>(comp, structural14.item) + ((num << 6) + (num >> 2)));
                        }
                    case 8:
                        {
                            // The offset for tag 8 is 512 + 2 = 514, which is 64 below
                            // SetSubsampling's 578. For the same double, the two cases' hashes
                            // therefore always differ by exactly 64.
                            Message.SetCameraSpeed structural15 = (Message.SetCameraSpeed)this;
                            num = 8;
                            return -1640531527 + (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<double>(comp, structural15.item) + ((num << 6) + (num >> 2)));
                        }
                    case 7:
                        {
                            // The offset for tag 7 is 448 + 1 = 449, the smallest offset among the
                            // four single-double cases.
                            Message.SetEyeSeparation structural16 = (Message.SetEyeSeparation)this;
                            num = 7;
                            return -1640531527 + (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<double>(comp, structural16.item) + ((num << 6) + (num >> 2)));
                        }
                    case 6:
                        {
                            // The offset for tag 6 is 384 + 1 = 385. This case reads the field
                            // _index, while most single-field cases name their field item.
                            Message.SetTransfer structural17 = (Message.SetTransfer)this;
                            num = 6;
                            return -1640531527 + (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<int>>(comp, structural17._index) + ((num << 6) + (num >> 2)));
                        }
                    case 5:
                        {
                            Message.SetDataset structural18 = (Message.SetDataset)this;
                            num = 5;
                            // An int field is used directly as its own hash.
                            return -1640531527 + (structural18._index + ((num << 6) + (num >> 2)));
                        }
                    case 4:
                        return _tag;
                    case 3:
                        return _tag;
                    case 2:
                        {
                            Message.SetThreshold structural19 = (Message.SetThreshold)this;
                            // Two fields are folded in order. The bool goes in first and its
                            // result becomes the seed for the double. Example with the flag true:
                            // 128 + 0 + 1 = 129, so num = -1640531527 + 129 = -1640531398. That
                            // num is then shifted and added to the double's hash. Swapping the
                            // order changes every hash of this case.
                            num = 2;
                            // With the flag false, the first round gives 128 + 0 = 128, so the
                            // seed becomes -1640531527 + 128 = -1640531399, one below the value
                            // for a true flag.
                            num = -1640531527 + ((structural19._temporarilySwitchMode ? 1 : 0) + ((num << 6) + (num >> 2)));
                            // The seed from the flag round is shifted and added here where the tag
                            // would otherwise go. The double's hash is therefore mixed with the
                            // flag's result rather than with tag 2 directly.
                            return -1640531527 + (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<double>(comp, structural19.item1) + ((num << 6) + (num >> 2)));
                        }
                    case 1:
                        return _tag;
                    case 0:
                        {
                            // With tag 0 the offset is (0 << 6) + (0 >> 2) = 0, so an
                            // ImportMessage hashes to -1640531527 plus its item's comparer-aware
                            // hash.
                            Message.ImportMessage structural20 = (Message.ImportMessage)this;
                            num = 0;
                            return -1640531527 + (structural20.item.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                        }
                    default:
                        // Tags outside 0 to 31 never come from the factories in this class. This
                        // arm only keeps the switch total.
                        return _tag;
                }
            }
            // An instance method always has a non-null receiver, so this line is not reached
            // through normal calls.
            return 0;
        }

        /// <summary>
        /// Uses F#'s generic equality comparer, so this hash matches the Equals(Message) overload
        /// that sealed Equals(object) forwards to.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute]
        public sealed override int GetHashCode()
        {
            // Dictionary and HashSet keyed by Message with the default comparer call this
            // overload, which passes the shared F# comparer to the comparer-aware form above.
            return GetHashCode(Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);
        }

        /// <summary>
        /// This is the comparer-aware form, used for structural equality. Different tags are never
        /// equal. Payload-free cases with equal tags are equal. Payload cases compare their fields.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute]
        public bool Equals(object obj, System.Collections.IEqualityComparer comp)
        {
            if (this != null)
            {
                // 'as' gives null both for a null obj and for an object of another type, so both
                // reach the false result below instead of throwing.
                Message structural = obj as Message;
                if (structural != null)
                {
                    int tag = _tag;
                    int tag2 = structural._tag;
                    // Tags are compared before the switch so that each cast below pairs two
                    // objects of the same subclass. Without this check, the cast of the other
                    // object could throw InvalidCastException.
                    if (tag == tag2)
                    {
                        switch (Tag)
                        {
                            // These are the payload-free tags. Falling through to "return true" is
                            // correct only because they carry no fields. A case that gains a field
                            // must move out of this list.
                            case 31:
                            case 30:
                            case 26:
                            case 27:
                            case 22:
                            case 20:
                            case 17:
                            case 16:
                            case 13:
                            case 4:
                            case 3:
                            case 1:
                                break;
                            // Project's comparer-aware Equals decides this case, with the same
                            // comp passed through.
                            case 29:
                                {
                                    Message.UpdateState structural2 = (Message.UpdateState)this;
                                    Message.UpdateState structural3 = (Message.UpdateState)structural;
                                    return structural2.item.Equals(structural3.item, comp);
                                }
                            case 28:
                                {
                                    Message.SaveAsCti structural4 = (Message.SaveAsCti)this;
                                    Message.SaveAsCti structural5 = (Message.SaveAsCti)structural;
                                    // The static string.Equals treats two null paths as equal and
                                    // null against non-null as unequal.
                                    return string.Equals(structural4.item, structural5.item);
                                }
                            case 25:
                                {
                                    Message.SetClipdistance structural6 = (Message.SetClipdistance)this;
                                    Message.SetClipdistance structural7 = (Message.SetClipdistance)structural;
                                    double item = structural6.item;
                                    double item2 = structural7.item;
                                    // Plain == is used here, so under this overload a NaN value
                                    // never equals another NaN. This differs from Equals(Message)
                                    // below.
                                    return item == item2;
                                }
                            // Clipping compares itself with the comparer passed in.
                            case 24:
                                {
                                    Message.SetClipping structural8 = (Message.SetClipping)this;
                                    Message.SetClipping structural9 = (Message.SetClipping)structural;
                                    return structural8.item.Equals(structural9.item, comp);
                                }
                            // The list compares itself through its comparer-aware Equals, element
                            // by element, using comp for each Coord.
                            case 23:
                                {
                                    Message.SetTransferFunction structural10 = (Message.SetTransferFunction)this;
                                    Message.SetTransferFunction structural11 = (Message.SetTransferFunction)structural;
                                    return structural10.item.Equals(structural11.item, comp);
                                }
                            case 21:
                                {
                                    Message.SetInteraction structural12 = (Message.SetInteraction)this;
                                    Message.SetInteraction structural13 = (Message.SetInteraction)structural;
                                    return structural12.item.Equals(structural13.item, comp);
                                }
                            // Index values go through F#'s generic equality with the given
                            // comparer.
                            case 19:
                                {
                                    Message.DeleteAnnotation structural14 = (Message.DeleteAnnotation)this;
                                    Message.DeleteAnnotation structural15 = (Message.DeleteAnnotation)structural;
                                    return Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Index>(comp, structural14.item, structural15.item);
                                }
                            // The selection options are compared generically with comp, so Some(i)
                            // equals Some(j) exactly when comp finds i and j equal.
                            case 18:
                                {
                                    Message.SelectAnnotation structural16 = (Message.SelectAnnotation)this;
                                    Message.SelectAnnotation structural17 = (Message.SelectAnnotation)structural;
                                    return Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<Index>>(comp, structural16.item, structural17.item);
                                }
                            // This is a case-sensitive ordinal comparison, the same rule as for
                            // OpenFile and SaveAsCti, and comp is not consulted.
                            case 15:
                                {
                                    Message.LocateStore structural18 = (Message.LocateStore)this;
                                    Message.LocateStore structural19 = (Message.LocateStore)structural;
                                    return string.Equals(structural18.item, structural19.item);
                                }
                            case 14:
                                {
                                    Message.OpenFile structural20 = (Message.OpenFile)this;
                                    Message.OpenFile structural21 = (Message.OpenFile)structural;
                                    return string.Equals(structural20.item, structural21.item);
                                }
                            // A plain bool comparison. comp is not consulted here, nor for the int
                            // in SetDataset.
                            case 12:
                                {
                                    Message.SetSecondHit structural22 = (Message.SetSecondHit)this;
                                    Message.SetSecondHit structural23 = (Message.SetSecondHit)structural;
                                    return structural22.item == structural23.item;
                                }
                            // The optional cursor goes through F#'s generic equality with comp.
                            case 11:
                                {
                                    Message.SetCursor structural24 = (Message.SetCursor)this;
                                    Message.SetCursor structural25 = (Message.SetCursor)structural;
                                    return Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<V3d>>(comp, structural24.item, structural25.item);
                                }
                            // OrbitMessage compares itself with the comparer passed in.
                            case 10:
                                {
                                    Message.CameraMessage structural26 = (Message.CameraMessage)this;
                                    Message.CameraMessage structural27 = (Message.CameraMessage)structural;
                                    return structural26.item.Equals(structural27.item, comp);
                                }
                            // This uses the same plain == as tag 25. Under this overload 0.0 and
                            // -0.0 are equal, while a NaN is unequal even to itself.
                            case 9:
                                {
                                    Message.SetSubsampling structural28 = (Message.SetSubsampling)this;
                                    Message.SetSubsampling structural29 = (Message.SetSubsampling)structural;
                                    double item = structural28.item;
                                    double item2 = structural29.item;
                                    return item == item2;
                                }
                            case 8:
                                {
                                    Message.SetCameraSpeed structural30 = (Message.SetCameraSpeed)this;
                                    Message.SetCameraSpeed structural31 = (Message.SetCameraSpeed)structural;
                                    double item = structural30.item;
                                    double item2 = structural31.item;
                                    return item == item2;
                                }
                            case 7:
                                {
                                    Message.SetEyeSeparation structural32 = (Message.SetEyeSeparation)this;
                                    Message.SetEyeSeparation structural33 = (Message.SetEyeSeparation)structural;
                                    double item = structural32.item;
                                    double item2 = structural33.item;
                                    return item == item2;
                                }
                            // The optional transfer index is compared generically with comp,
                            // reading the _index field.
                            case 6:
                                {
                                    Message.SetTransfer structural34 = (Message.SetTransfer)this;
                                    Message.SetTransfer structural35 = (Message.SetTransfer)structural;
                                    return Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<int>>(comp, structural34._index, structural35._index);
                                }
                            // A plain int comparison; equal indices give equal messages.
                            case 5:
                                {
                                    Message.SetDataset structural36 = (Message.SetDataset)this;
                                    Message.SetDataset structural37 = (Message.SetDataset)structural;
                                    return structural36._index == structural37._index;
                                }
                            // The threshold uses plain ==, and && skips the flag comparison once
                            // the values differ. A NaN threshold therefore makes this return
                            // false, whatever the flag.
                            case 2:
                                {
                                    Message.SetThreshold structural38 = (Message.SetThreshold)this;
                                    Message.SetThreshold structural39 = (Message.SetThreshold)structural;
                                    double item = structural38.item1;
                                    double item2 = structural39.item1;
                                    return (item == item2) && (structural38._temporarilySwitchMode == structural39._temporarilySwitchMode);
                                }
                            // The ImportMessage item compares itself with the same comp.
                            case 0:
                                {
                                    Message.ImportMessage structural40 = (Message.ImportMessage)this;
                                    Message.ImportMessage structural41 = (Message.ImportMessage)structural;
                                    return structural40.item.Equals(structural41.item, comp);
                                }
                        }
                        // Reached by the payload-free tags that break out of the switch and by any
                        // tag without an arm. Every payload tag returns inside its own arm.
                        return true;
                    }
                    // Both are Messages, but of different cases.
                    return false;
                }
                // obj was null or not a Message.
                return false;
            }
            // This is reached only for a null receiver. For any real instance the method returns
            // above.
            return obj == null;
        }

        /// <summary>
        /// This is the strongly typed equality used by Equals(object) and IEquatable. Unlike the
        /// comparer form, it treats two NaN doubles as equal. That keeps it consistent with
        /// GetHashCode, which gives every NaN the same hash.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute]
        public bool Equals(Message obj)
        {
            if (this != null)
            {
                // A null argument is unequal to any instance, and no field is looked at.
                if (obj != null)
                {
                    int tag = _tag;
                    int tag2 = obj._tag;
                    if (tag == tag2)
                    {
                        switch (Tag)
                        {
                            case 31:
                            case 30:
                            case 26:
                            case 27:
                            case 22:
                            case 20:
                            case 17:
                            case 16:
                            case 13:
                            case 4:
                            case 3:
                            case 1:
                                break;
                            // Uses Project's Equals without a comparer, unlike the comparer
                            // overload. The two overloads can therefore disagree here only where
                            // Project's own two Equals methods disagree.
                            case 29:
                                {
                                    Message.UpdateState structural = (Message.UpdateState)this;
                                    Message.UpdateState structural2 = (Message.UpdateState)obj;
                                    return structural.item.Equals(structural2.item);
                                }
                            // The same ordinal, case-sensitive rule as in the comparer overload.
                            case 28:
                                {
                                    Message.SaveAsCti structural3 = (Message.SaveAsCti)this;
                                    Message.SaveAsCti structural4 = (Message.SaveAsCti)obj;
                                    return string.Equals(structural3.item, structural4.item);
                                }
                            case 25:
                                {
                                    Message.SetClipdistance structural5 = (Message.SetClipdistance)this;
                                    Message.SetClipdistance structural6 = (Message.SetClipdistance)obj;
                                    double item = structural5.item;
                                    double item2 = structural6.item;
                                    // item != item holds only for NaN. So this returns true when
                                    // both values are equal or both are NaN. A NaN compared with a
                                    // number is unequal.
                                    return (item == item2) || ((item != item) && (item2 != item2));
                                }
                            // Clipping's plain Equals decides this case.
                            case 24:
                                {
                                    Message.SetClipping structural7 = (Message.SetClipping)this;
                                    Message.SetClipping structural8 = (Message.SetClipping)obj;
                                    return structural7.item.Equals(structural8.item);
                                }
                            case 23:
                                {
                                    Message.SetTransferFunction structural9 = (Message.SetTransferFunction)this;
                                    Message.SetTransferFunction structural10 = (Message.SetTransferFunction)obj;
                                    // The transfer function points are compared element by
                                    // element. Lists of different length or order are unequal.
                                    return Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpList<Coord>>(structural9.item, structural10.item);
                                }
                            // Interaction's plain Equals decides this case.
                            case 21:
                                {
                                    Message.SetInteraction structural11 = (Message.SetInteraction)this;
                                    Message.SetInteraction structural12 = (Message.SetInteraction)obj;
                                    return structural11.item.Equals(structural12.item);
                                }
                            // ER is F#'s equivalence-relation equality, in which NaN equals NaN.
                            // The typed overload uses it for every generically compared field: the
                            // list, the Index, both Index options, the cursor option and the
                            // transfer option.
                            case 19:
                                {
                                    Message.DeleteAnnotation structural13 = (Message.DeleteAnnotation)this;
                                    Message.DeleteAnnotation structural14 = (Message.DeleteAnnotation)obj;
                                    return Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Index>(structural13.item, structural14.item);
                                }
                            // The selection options use ER equality too. Two None values are both
                            // null and compare equal.
                            case 18:
                                {
                                    Message.SelectAnnotation structural15 = (Message.SelectAnnotation)this;
                                    Message.SelectAnnotation structural16 = (Message.SelectAnnotation)obj;
                                    return Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpOption<Index>>(structural15.item, structural16.item);
                                }
                            case 15:
                                {
                                    Message.LocateStore structural17 = (Message.LocateStore)this;
                                    Message.LocateStore structural18 = (Message.LocateStore)obj;
                                    return string.Equals(structural17.item, structural18.item);
                                }
                            // Same ordinal, case-sensitive rule as LocateStore above.
                            case 14:
                                {
                                    Message.OpenFile structural19 = (Message.OpenFile)this;
                                    Message.OpenFile structural20 = (Message.OpenFile)obj;
                                    return string.Equals(structural19.item, structural20.item);
                                }
                            // A plain bool comparison, identical in both overloads.
                            case 12:
                                {
                                    Message.SetSecondHit structural21 = (Message.SetSecondHit)this;
                                    Message.SetSecondHit structural22 = (Message.SetSecondHit)obj;
                                    return structural21.item == structural22.item;
                                }
                            // The optional cursor uses ER equality here rather than the comparer
                            // form.
                            case 11:
                                {
                                    Message.SetCursor structural23 = (Message.SetCursor)this;
                                    Message.SetCursor structural24 = (Message.SetCursor)obj;
                                    return Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpOption<V3d>>(structural23.item, structural24.item);
                                }
                            // OrbitMessage's plain Equals decides this case.
                            case 10:
                                {
                                    Message.CameraMessage structural25 = (Message.CameraMessage)this;
                                    Message.CameraMessage structural26 = (Message.CameraMessage)obj;
                                    return structural25.item.Equals(structural26.item);
                                }
                            // This is the same NaN-aware test as for tag 25. Worked example: item
                            // = NaN and item2 = NaN make item == item2 false, but item != item and
                            // item2 != item2 are both true, so the result is true. With item = 1.0
                            // and item2 = NaN, the first part is false and item != item is false,
                            // so the result is false.
                            case 9:
                                {
                                    Message.SetSubsampling structural27 = (Message.SetSubsampling)this;
                                    Message.SetSubsampling structural28 = (Message.SetSubsampling)obj;
                                    double item = structural27.item;
                                    double item2 = structural28.item;
                                    return (item == item2) || ((item != item) && (item2 != item2));
                                }
                            // The same NaN-aware test. For item = 2.0 and item2 = 2.0 the first
                            // part is already true, and the NaN checks are skipped.
                            case 8:
                                {
                                    Message.SetCameraSpeed structural29 = (Message.SetCameraSpeed)this;
                                    Message.SetCameraSpeed structural30 = (Message.SetCameraSpeed)obj;
                                    double item = structural29.item;
                                    double item2 = structural30.item;
                                    return (item == item2) || ((item != item) && (item2 != item2));
                                }
                            // The same NaN-aware test as the other double cases. 0.0 against -0.0
                            // is true through the first part alone.
                            case 7:
                                {
                                    Message.SetEyeSeparation structural31 = (Message.SetEyeSeparation)this;
                                    Message.SetEyeSeparation structural32 = (Message.SetEyeSeparation)obj;
                                    double item = structural31.item;
                                    double item2 = structural32.item;
                                    return (item == item2) || ((item != item) && (item2 != item2));
                                }
                            // The optional transfer index uses ER equality on the _index field.
                            case 6:
                                {
                                    Message.SetTransfer structural33 = (Message.SetTransfer)this;
                                    Message.SetTransfer structural34 = (Message.SetTransfer)obj;
                                    return Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpOption<int>>(structural33._index, structural34._index);
                                }
                            // A plain int comparison, identical in both overloads.
                            case 5:
                                {
                                    Message.SetDataset structural35 = (Message.SetDataset)this;
                                    Message.SetDataset structural36 = (Message.SetDataset)obj;
                                    return structural35._index == structural36._index;
                                }
                            case 2:
                                {
                                    Message.SetThreshold structural37 = (Message.SetThreshold)this;
                                    Message.SetThreshold structural38 = (Message.SetThreshold)obj;
                                    double item = structural37.item1;
                                    double item2 = structural38.item1;
                                    // Both fields must match. The double uses the NaN-equals-NaN
                                    // rule, and the flag must be identical.
                                    return ((item == item2) || ((item != item) && (item2 != item2))) && (structural37._temporarilySwitchMode == structural38._temporarilySwitchMode);
                                }
                            // ImportMessage's plain Equals decides this case.
                            case 0:
                                {
                                    Message.ImportMessage structural39 = (Message.ImportMessage)this;
                                    Message.ImportMessage structural40 = (Message.ImportMessage)obj;
                                    return structural39.item.Equals(structural40.item);
                                }
                        }
                        // Reached by the payload-free tags and by any tag without an arm. Payload
                        // tags return inside their arms.
                        return true;
                    }
                    return false;
                }
                return false;
            }
            // Mirrors the comparer overload: a null receiver would equal only a null argument.
            return obj == null;
        }

        /// <summary>
        /// Any object that is not a Message, including null, gives false. A Message goes to the
        /// typed overload, so NaN payloads compare equal through this path.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute]
        public sealed override bool Equals(object obj)
        {
            // 'as' accepts every case subclass, since each nested case class derives from Message.
            // A null obj or any other type gives null here.
            Message message = obj as Message;
            if (message != null)
            {
                // This goes to the typed overload, never to the comparer form, so this path uses
                // ER equality for the generically compared fields.
                return Equals(message);
            }
            return false;
        }

        /// <summary>
        /// This is the payload subclass for tag 0. It is built only by NewImportMessage. The
        /// debugger proxy shows its hidden field.
        /// </summary>
        [Serializable]
        [System.Runtime.CompilerServices.SpecialName]
        [System.Diagnostics.DebuggerTypeProxyAttribute(typeof(ImportMessageProxy)),
        System.Diagnostics.DebuggerDisplayAttribute("{__DebugDisplay(),nq}")]
        public class ImportMessage : Message
        {
            /// <summary>
            /// Internal, so Equals, GetHashCode and the proxy in the outer class can read it
            /// directly. Code elsewhere reads it through Item.
            /// </summary>
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal readonly VolumeViewer.ImportMessage item;

            /// <summary>
            /// base(0) fixes the tag at construction. Because this constructor is internal, code
            /// outside this assembly must use NewImportMessage.
            /// </summary>
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal ImportMessage(VolumeViewer.ImportMessage item)
                : base(0)
            {
                this.item = item;
            }

            /// <summary>
            /// The field mapping (0, 0) means case 0, field 0, the only field of this case.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.Field, 0, 0),
            System.Diagnostics.DebuggerNonUserCodeAttribute]
            public VolumeViewer.ImportMessage Item
            {
                [System.Diagnostics.DebuggerNonUserCodeAttribute]
                get
                {
                    return item;
                }
            }
        }

        /// <summary>
        /// This subclass holds the threshold value and the flag that says whether to switch mode
        /// temporarily. Both are readonly, so a message cannot change after it is created.
        /// </summary>
        [Serializable]
        [System.Runtime.CompilerServices.SpecialName]
        [System.Diagnostics.DebuggerTypeProxyAttribute(typeof(SetThresholdProxy)),
        System.Diagnostics.DebuggerDisplayAttribute("{__DebugDisplay(),nq}")]
        public class SetThreshold : Message
        {
            /// <summary>
            /// The threshold value. It is compared with == in the comparer path and with the
            /// NaN-aware test in the typed path.
            /// </summary>
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal readonly double item1;

            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal readonly bool _temporarilySwitchMode;

            /// <summary>
            /// base(2) pairs this subclass with tag 2, the tag that every switch casts to
            /// SetThreshold.
            /// </summary>
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal SetThreshold(double item1, bool _temporarilySwitchMode)
                : base(2)
            {
                this.item1 = item1;
                this._temporarilySwitchMode = _temporarilySwitchMode;
            }

            /// <summary>
            /// Field indices (2, 0) and (2, 1) give the declaration order, tag 2 first field then
            /// second. They must match the order used in hashing and equality.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.Field, 2, 0),
            System.Diagnostics.DebuggerNonUserCodeAttribute]
            public double Item1
            {
                [System.Diagnostics.DebuggerNonUserCodeAttribute]
                get
                {
                    return item1;
                }
            }

            /// <summary>
            /// Exposed under the label temporarilySwitchMode, with a lower-case initial, while the
            /// first field keeps the positional name Item1.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.Field, 2, 1),
            System.Diagnostics.DebuggerNonUserCodeAttribute]
            public bool temporarilySwitchMode
            {
                [System.Diagnostics.DebuggerNonUserCodeAttribute]
                get
                {
                    return _temporarilySwitchMode;
                }
            }
        }

        /// <summary>
        /// SetDataset(-321) hashes to -1640531527 + (-321 + 321) = -1640531527. The int is its own
        /// hash, so this value cancels the tag offset exactly.
        /// </summary>
        [Serializable]
        [System.Runtime.CompilerServices.SpecialName]
        [System.Diagnostics.DebuggerTypeProxyAttribute(typeof(SetDatasetProxy)),
        System.Diagnostics.DebuggerDisplayAttribute("{__DebugDisplay(),nq}")]
        public class SetDataset : Message
        {
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal readonly int _index;

            /// <summary>
            /// base(5) pairs this subclass with tag 5.
            /// </summary>
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal SetDataset(int _index)
                : base(5)
            {
                this._index = _index;
            }

            /// <summary>
            /// The property name index is lower case, matching the field label rather than the Item
            /// convention used by the single-field cases.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.Field, 5, 0),
            System.Diagnostics.DebuggerNonUserCodeAttribute]
            public int index
            {
                [System.Diagnostics.DebuggerNonUserCodeAttribute]
                get
                {
                    return _index;
                }
            }
        }

        /// <summary>
        /// The index is optional, and None is stored as a null reference.
        /// </summary>
        [Serializable]
        [System.Runtime.CompilerServices.SpecialName]
        [System.Diagnostics.DebuggerTypeProxyAttribute(typeof(SetTransferProxy)),
        System.Diagnostics.DebuggerDisplayAttribute("{__DebugDisplay(),nq}")]
        public class SetTransfer : Message
        {
            /// <summary>
            /// Named _index like SetDataset's field, but of option type. Check for null before
            /// reading Value, since None is stored as null.
            /// </summary>
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal readonly FSharpOption<int> _index;

            /// <summary>
            /// base(6) pairs this subclass with tag 6. The option reference is stored without
            /// inspection.
            /// </summary>
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal SetTransfer(FSharpOption<int> _index)
                : base(6)
            {
                this._index = _index;
            }

            [CompilationMapping(SourceConstructFlags.Field, 6, 0),
            System.Diagnostics.DebuggerNonUserCodeAttribute]
            public FSharpOption<int> index
            {
                [System.Diagnostics.DebuggerNonUserCodeAttribute]
                get
                {
                    return _index;
                }
            }
        }

        /// <summary>
        /// One of four single-double cases, tags 7, 8, 9 and 25, all with the same layout. Only the
        /// tag tells them apart.
        /// </summary>
        [Serializable]
        [System.Runtime.CompilerServices.SpecialName]
        [System.Diagnostics.DebuggerTypeProxyAttribute(typeof(SetEyeSeparationProxy)),
        System.Diagnostics.DebuggerDisplayAttribute("{__DebugDisplay(),nq}")]
        public class SetEyeSeparation : Message
        {
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal readonly double item;

            /// <summary>
            /// base(7) pairs this subclass with tag 7.
            /// </summary>
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal SetEyeSeparation(double item)
                : base(7)
            {
                this.item = item;
            }

            [CompilationMapping(SourceConstructFlags.Field, 7, 0),
            System.Diagnostics.DebuggerNonUserCodeAttribute]
            public double Item
            {
                [System.Diagnostics.DebuggerNonUserCodeAttribute]
                get
                {
                    return item;
                }
            }
        }

        /// <summary>
        /// Same shape as SetEyeSeparation. The constructor below pairs it with tag 8.
        /// </summary>
        [Serializable]
        [System.Runtime.CompilerServices.SpecialName]
        [System.Diagnostics.DebuggerTypeProxyAttribute(typeof(SetCameraSpeedProxy)),
        System.Diagnostics.DebuggerDisplayAttribute("{__DebugDisplay(),nq}")]
        public class SetCameraSpeed : Message
        {
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal readonly double item;

            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal SetCameraSpeed(double item)
                : base(8)
            {
                this.item = item;
            }

            [CompilationMapping(SourceConstructFlags.Field, 8, 0),
            System.Diagnostics.DebuggerNonUserCodeAttribute]
            public double Item
            {
                [System.Diagnostics.DebuggerNonUserCodeAttribute]
                get
                {
                    return item;
                }
            }
        }

        /// <summary>
        /// Same shape as the other double cases, with tag 9.
        /// </summary>
        [Serializable]
        [System.Runtime.CompilerServices.SpecialName]
        [System.Diagnostics.DebuggerTypeProxyAttribute(typeof(SetSubsamplingProxy)),
        System.Diagnostics.DebuggerDisplayAttribute("{__DebugDisplay(),nq}")]
        public class SetSubsampling : Message
        {
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal readonly double item;

            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal SetSubsampling(double item)
                : base(9)
            {
                this.item = item;
            }

            [CompilationMapping(SourceConstructFlags.Field, 9, 0),
            System.Diagnostics.DebuggerNonUserCodeAttribute]
            public double Item
            {
                [System.Diagnostics.DebuggerNonUserCodeAttribute]
                get
                {
                    return item;
                }
            }
        }

        /// <summary>
        /// Wraps one OrbitMessage under tag 10.
        /// </summary>
        [Serializable]
        [System.Runtime.CompilerServices.SpecialName]
        [System.Diagnostics.DebuggerTypeProxyAttribute(typeof(CameraMessageProxy)),
        System.Diagnostics.DebuggerDisplayAttribute("{__DebugDisplay(),nq}")]
        public class CameraMessage : Message
        {
            /// <summary>
            /// Hidden from the debugger, because CameraMessageProxy shows it as Item instead.
            /// </summary>
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal readonly OrbitMessage item;

            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal CameraMessage(OrbitMessage item)
                : base(10)
            {
                this.item = item;
            }

            [CompilationMapping(SourceConstructFlags.Field, 10, 0),
            System.Diagnostics.DebuggerNonUserCodeAttribute]
            public OrbitMessage Item
            {
                [System.Diagnostics.DebuggerNonUserCodeAttribute]
                get
                {
                    return item;
                }
            }
        }

        /// <summary>
        /// The cursor position is optional, and None is stored as a null reference.
        /// </summary>
        [Serializable]
        [System.Runtime.CompilerServices.SpecialName]
        [System.Diagnostics.DebuggerTypeProxyAttribute(typeof(SetCursorProxy)),
        System.Diagnostics.DebuggerDisplayAttribute("{__DebugDisplay(),nq}")]
        public class SetCursor : Message
        {
            /// <summary>
            /// An option reference that is null for None. Read Item and test it for null before
            /// taking the position.
            /// </summary>
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal readonly FSharpOption<V3d> item;

            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal SetCursor(FSharpOption<V3d> item)
                : base(11)
            {
                this.item = item;
            }

            [CompilationMapping(SourceConstructFlags.Field, 11, 0),
            System.Diagnostics.DebuggerNonUserCodeAttribute]
            public FSharpOption<V3d> Item
            {
                [System.Diagnostics.DebuggerNonUserCodeAttribute]
                get
                {
                    return item;
                }
            }
        }

        /// <summary>
        /// Holds a single bool under tag 12.
        /// </summary>
        [Serializable]
        [System.Runtime.CompilerServices.SpecialName]
        [System.Diagnostics.DebuggerTypeProxyAttribute(typeof(SetSecondHitProxy)),
        System.Diagnostics.DebuggerDisplayAttribute("{__DebugDisplay(),nq}")]
        public class SetSecondHit : Message
        {
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal readonly bool item;

            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal SetSecondHit(bool item)
                : base(12)
            {
                this.item = item;
            }

            [CompilationMapping(SourceConstructFlags.Field, 12, 0),
            System.Diagnostics.DebuggerNonUserCodeAttribute]
            public bool Item
            {
                [System.Diagnostics.DebuggerNonUserCodeAttribute]
                get
                {
                    return item;
                }
            }
        }

        /// <summary>
        /// The path string may be null. Hashing and equality both accept null.
        /// </summary>
        [Serializable]
        [System.Runtime.CompilerServices.SpecialName]
        [System.Diagnostics.DebuggerTypeProxyAttribute(typeof(OpenFileProxy)),
        System.Diagnostics.DebuggerDisplayAttribute("{__DebugDisplay(),nq}")]
        public class OpenFile : Message
        {
            /// <summary>
            /// Stored exactly as passed, with no trimming or normalisation, so formatting
            /// differences alone make two messages unequal.
            /// </summary>
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal readonly string item;

            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal OpenFile(string item)
                : base(14)
            {
                this.item = item;
            }

            [CompilationMapping(SourceConstructFlags.Field, 14, 0),
            System.Diagnostics.DebuggerNonUserCodeAttribute]
            public string Item
            {
                [System.Diagnostics.DebuggerNonUserCodeAttribute]
                get
                {
                    return item;
                }
            }
        }

        /// <summary>
        /// Same layout as OpenFile (14) and SaveAsCti (28). LocateStore("a") and OpenFile("a") are
        /// unequal, since tags are compared first.
        /// </summary>
        [Serializable]
        [System.Runtime.CompilerServices.SpecialName]
        [System.Diagnostics.DebuggerTypeProxyAttribute(typeof(LocateStoreProxy)),
        System.Diagnostics.DebuggerDisplayAttribute("{__DebugDisplay(),nq}")]
        public class LocateStore : Message
        {
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal readonly string item;

            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal LocateStore(string item)
                : base(15)
            {
                this.item = item;
            }

            [CompilationMapping(SourceConstructFlags.Field, 15, 0),
            System.Diagnostics.DebuggerNonUserCodeAttribute]
            public string Item
            {
                [System.Diagnostics.DebuggerNonUserCodeAttribute]
                get
                {
                    return item;
                }
            }
        }

        /// <summary>
        /// The annotation index is optional, and None is stored as a null reference.
        /// </summary>
        [Serializable]
        [System.Runtime.CompilerServices.SpecialName]
        [System.Diagnostics.DebuggerTypeProxyAttribute(typeof(SelectAnnotationProxy)),
        System.Diagnostics.DebuggerDisplayAttribute("{__DebugDisplay(),nq}")]
        public class SelectAnnotation : Message
        {
            /// <summary>
            /// An option reference; null stands for no selection.
            /// </summary>
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal readonly FSharpOption<Index> item;

            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal SelectAnnotation(FSharpOption<Index> item)
                : base(18)
            {
                this.item = item;
            }

            [CompilationMapping(SourceConstructFlags.Field, 18, 0),
            System.Diagnostics.DebuggerNonUserCodeAttribute]
            public FSharpOption<Index> Item
            {
                [System.Diagnostics.DebuggerNonUserCodeAttribute]
                get
                {
                    return item;
                }
            }
        }

        [Serializable]
        [System.Runtime.CompilerServices.SpecialName]
        [System.Diagnostics.DebuggerTypeProxyAttribute(typeof(DeleteAnnotationProxy)),
        System.Diagnostics.DebuggerDisplayAttribute("{__DebugDisplay(),nq}")]
        public class DeleteAnnotation : Message
        {
            /// <summary>
            /// A non-optional Index, unlike SelectAnnotation's option, under tag 19.
            /// </summary>
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal readonly Index item;

            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal DeleteAnnotation(Index item)
                : base(19)
            {
                this.item = item;
            }

            [CompilationMapping(SourceConstructFlags.Field, 19, 0),
            System.Diagnostics.DebuggerNonUserCodeAttribute]
            public Index Item
            {
                [System.Diagnostics.DebuggerNonUserCodeAttribute]
                get
                {
                    return item;
                }
            }
        }

        [Serializable]
        [System.Runtime.CompilerServices.SpecialName]
        [System.Diagnostics.DebuggerTypeProxyAttribute(typeof(SetInteractionProxy)),
        System.Diagnostics.DebuggerDisplayAttribute("{__DebugDisplay(),nq}")]
        public class SetInteraction : Message
        {
            /// <summary>
            /// Tag 21. Interaction handles its own equality and hashing.
            /// </summary>
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal readonly Interaction item;

            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal SetInteraction(Interaction item)
                : base(21)
            {
                this.item = item;
            }

            [CompilationMapping(SourceConstructFlags.Field, 21, 0),
            System.Diagnostics.DebuggerNonUserCodeAttribute]
            public Interaction Item
            {
                [System.Diagnostics.DebuggerNonUserCodeAttribute]
                get
                {
                    return item;
                }
            }
        }

        /// <summary>
        /// This holds the complete list of transfer function points. The list is immutable, so
        /// sharing it between messages is harmless.
        /// </summary>
        [Serializable]
        [System.Runtime.CompilerServices.SpecialName]
        [System.Diagnostics.DebuggerTypeProxyAttribute(typeof(SetTransferFunctionProxy)),
        System.Diagnostics.DebuggerDisplayAttribute("{__DebugDisplay(),nq}")]
        public class SetTransferFunction : Message
        {
            /// <summary>
            /// Tag 23. The list reference is stored as passed.
            /// </summary>
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal readonly FSharpList<Coord> item;

            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal SetTransferFunction(FSharpList<Coord> item)
                : base(23)
            {
                this.item = item;
            }

            [CompilationMapping(SourceConstructFlags.Field, 23, 0),
            System.Diagnostics.DebuggerNonUserCodeAttribute]
            public FSharpList<Coord> Item
            {
                [System.Diagnostics.DebuggerNonUserCodeAttribute]
                get
                {
                    return item;
                }
            }
        }

        [Serializable]
        [System.Runtime.CompilerServices.SpecialName]
        [System.Diagnostics.DebuggerTypeProxyAttribute(typeof(SetClippingProxy)),
        System.Diagnostics.DebuggerDisplayAttribute("{__DebugDisplay(),nq}")]
        public class SetClipping : Message
        {
            /// <summary>
            /// Tag 24. Clipping handles its own equality and hashing.
            /// </summary>
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal readonly Clipping item;

            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal SetClipping(Clipping item)
                : base(24)
            {
                this.item = item;
            }

            [CompilationMapping(SourceConstructFlags.Field, 24, 0),
            System.Diagnostics.DebuggerNonUserCodeAttribute]
            public Clipping Item
            {
                [System.Diagnostics.DebuggerNonUserCodeAttribute]
                get
                {
                    return item;
                }
            }
        }

        [Serializable]
        [System.Runtime.CompilerServices.SpecialName]
        [System.Diagnostics.DebuggerTypeProxyAttribute(typeof(SetClipdistanceProxy)),
        System.Diagnostics.DebuggerDisplayAttribute("{__DebugDisplay(),nq}")]
        public class SetClipdistance : Message
        {
            /// <summary>
            /// Tag 25, the highest of the four single-double cases.
            /// </summary>
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal readonly double item;

            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal SetClipdistance(double item)
                : base(25)
            {
                this.item = item;
            }

            [CompilationMapping(SourceConstructFlags.Field, 25, 0),
            System.Diagnostics.DebuggerNonUserCodeAttribute]
            public double Item
            {
                [System.Diagnostics.DebuggerNonUserCodeAttribute]
                get
                {
                    return item;
                }
            }
        }

        [Serializable]
        [System.Runtime.CompilerServices.SpecialName]
        [System.Diagnostics.DebuggerTypeProxyAttribute(typeof(SaveAsCtiProxy)),
        System.Diagnostics.DebuggerDisplayAttribute("{__DebugDisplay(),nq}")]
        public class SaveAsCti : Message
        {
            /// <summary>
            /// Tag 28. A null path is allowed and contributes 0 before the offset is added.
            /// </summary>
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal readonly string item;

            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal SaveAsCti(string item)
                : base(28)
            {
                this.item = item;
            }

            [CompilationMapping(SourceConstructFlags.Field, 28, 0),
            System.Diagnostics.DebuggerNonUserCodeAttribute]
            public string Item
            {
                [System.Diagnostics.DebuggerNonUserCodeAttribute]
                get
                {
                    return item;
                }
            }
        }

        [Serializable]
        [System.Runtime.CompilerServices.SpecialName]
        [System.Diagnostics.DebuggerTypeProxyAttribute(typeof(UpdateStateProxy)),
        System.Diagnostics.DebuggerDisplayAttribute("{__DebugDisplay(),nq}")]
        public class UpdateState : Message
        {
            /// <summary>
            /// Tag 29. The whole Project is held by reference.
            /// </summary>
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal readonly VolumeBrowser.Project item;

            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal UpdateState(VolumeBrowser.Project item)
                : base(29)
            {
                this.item = item;
            }

            [CompilationMapping(SourceConstructFlags.Field, 29, 0),
            System.Diagnostics.DebuggerNonUserCodeAttribute]
            public VolumeBrowser.Project Item
            {
                [System.Diagnostics.DebuggerNonUserCodeAttribute]
                get
                {
                    return item;
                }
            }
        }

        /// <summary>
        /// These proxies exist only for the debugger. Each one exposes the hidden readonly fields
        /// of one case through the DebuggerTypeProxy attribute on that case, and holds nothing of
        /// its own.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        internal class ImportMessageProxy
        {
            /// <summary>
            /// Hidden so that the watch window lists only the field properties below, not the
            /// wrapped instance a second time.
            /// </summary>
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal Message.ImportMessage _obj;

            /// <summary>
            /// The debugger passes in the instance being inspected. The proxy only keeps that
            /// reference and reads the fields on demand.
            /// </summary>
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            public ImportMessageProxy(Message.ImportMessage obj)
            {
                _obj = obj;
            }

            /// <summary>
            /// Carries the same CompilationMapping as ImportMessage.Item, so both views report
            /// field 0 of case 0.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.Field, 0, 0),
            System.Diagnostics.DebuggerNonUserCodeAttribute]
            public VolumeViewer.ImportMessage Item
            {
                [System.Diagnostics.DebuggerNonUserCodeAttribute]
                get
                {
                    return _obj.item;
                }
            }
        }

        [System.Runtime.CompilerServices.SpecialName]
        internal class SetThresholdProxy
        {
            /// <summary>
            /// Holds the SetThreshold being inspected, hidden for the same reason as in the other
            /// proxies.
            /// </summary>
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal Message.SetThreshold _obj;

            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            public SetThresholdProxy(Message.SetThreshold obj)
            {
                _obj = obj;
            }

            /// <summary>
            /// Reads the internal field directly and shows the same value as SetThreshold.Item1.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.Field, 2, 0),
            System.Diagnostics.DebuggerNonUserCodeAttribute]
            public double Item1
            {
                [System.Diagnostics.DebuggerNonUserCodeAttribute]
                get
                {
                    return _obj.item1;
                }
            }

            /// <summary>
            /// The second field of case 2, matching the (2, 1) mapping on SetThreshold.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.Field, 2, 1),
            System.Diagnostics.DebuggerNonUserCodeAttribute]
            public bool temporarilySwitchMode
            {
                [System.Diagnostics.DebuggerNonUserCodeAttribute]
                get
                {
                    return _obj._temporarilySwitchMode;
                }
            }
        }

        [System.Runtime.CompilerServices.SpecialName]
        internal class SetDatasetProxy
        {
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal Message.SetDataset _obj;

            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            public SetDatasetProxy(Message.SetDataset obj)
            {
                _obj = obj;
            }

            /// <summary>
            /// The lower-case name matches SetDataset.index, so the debugger shows the same label.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.Field, 5, 0),
            System.Diagnostics.DebuggerNonUserCodeAttribute]
            public int index
            {
                [System.Diagnostics.DebuggerNonUserCodeAttribute]
                get
                {
                    return _obj._index;
                }
            }
        }

        [System.Runtime.CompilerServices.SpecialName]
        internal class SetTransferProxy
        {
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal Message.SetTransfer _obj;

            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            public SetTransferProxy(Message.SetTransfer obj)
            {
                _obj = obj;
            }

            /// <summary>
            /// Shows null when the transfer index is None.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.Field, 6, 0),
            System.Diagnostics.DebuggerNonUserCodeAttribute]
            public FSharpOption<int> index
            {
                [System.Diagnostics.DebuggerNonUserCodeAttribute]
                get
                {
                    return _obj._index;
                }
            }
        }

        [System.Runtime.CompilerServices.SpecialName]
        internal class SetEyeSeparationProxy
        {
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal Message.SetEyeSeparation _obj;

            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            public SetEyeSeparationProxy(Message.SetEyeSeparation obj)
            {
                _obj = obj;
            }

            /// <summary>
            /// Shows the stored double as it is, including NaN.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.Field, 7, 0),
            System.Diagnostics.DebuggerNonUserCodeAttribute]
            public double Item
            {
                [System.Diagnostics.DebuggerNonUserCodeAttribute]
                get
                {
                    return _obj.item;
                }
            }
        }

        [System.Runtime.CompilerServices.SpecialName]
        internal class SetCameraSpeedProxy
        {
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal Message.SetCameraSpeed _obj;

            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            public SetCameraSpeedProxy(Message.SetCameraSpeed obj)
            {
                _obj = obj;
            }

            /// <summary>
            /// Same pattern as SetEyeSeparationProxy, for tag 8.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.Field, 8, 0),
            System.Diagnostics.DebuggerNonUserCodeAttribute]
            public double Item
            {
                [System.Diagnostics.DebuggerNonUserCodeAttribute]
                get
                {
                    return _obj.item;
                }
            }
        }

        [System.Runtime.CompilerServices.SpecialName]
        internal class SetSubsamplingProxy
        {
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal Message.SetSubsampling _obj;

            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            public SetSubsamplingProxy(Message.SetSubsampling obj)
            {
                _obj = obj;
            }

            /// <summary>
            /// The field mapping (9, 0) means case 9, its first and only field.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.Field, 9, 0),
            System.Diagnostics.DebuggerNonUserCodeAttribute]
            public double Item
            {
                [System.Diagnostics.DebuggerNonUserCodeAttribute]
                get
                {
                    return _obj.item;
                }
            }
        }

        [System.Runtime.CompilerServices.SpecialName]
        internal class CameraMessageProxy
        {
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal Message.CameraMessage _obj;

            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            public CameraMessageProxy(Message.CameraMessage obj)
            {
                _obj = obj;
            }

            /// <summary>
            /// Exposes the wrapped OrbitMessage under the name Item.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.Field, 10, 0),
            System.Diagnostics.DebuggerNonUserCodeAttribute]
            public OrbitMessage Item
            {
                [System.Diagnostics.DebuggerNonUserCodeAttribute]
                get
                {
                    return _obj.item;
                }
            }
        }

        [System.Runtime.CompilerServices.SpecialName]
        internal class SetCursorProxy
        {
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal Message.SetCursor _obj;

            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            public SetCursorProxy(Message.SetCursor obj)
            {
                _obj = obj;
            }

            /// <summary>
            /// Shows null for a None cursor.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.Field, 11, 0),
            System.Diagnostics.DebuggerNonUserCodeAttribute]
            public FSharpOption<V3d> Item
            {
                [System.Diagnostics.DebuggerNonUserCodeAttribute]
                get
                {
                    return _obj.item;
                }
            }
        }

        [System.Runtime.CompilerServices.SpecialName]
        internal class SetSecondHitProxy
        {
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal Message.SetSecondHit _obj;

            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            public SetSecondHitProxy(Message.SetSecondHit obj)
            {
                _obj = obj;
            }

            /// <summary>
            /// The field mapping (12, 0) matches SetSecondHit.Item.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.Field, 12, 0),
            System.Diagnostics.DebuggerNonUserCodeAttribute]
            public bool Item
            {
                [System.Diagnostics.DebuggerNonUserCodeAttribute]
                get
                {
                    return _obj.item;
                }
            }
        }

        [System.Runtime.CompilerServices.SpecialName]
        internal class OpenFileProxy
        {
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal Message.OpenFile _obj;

            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            public OpenFileProxy(Message.OpenFile obj)
            {
                _obj = obj;
            }

            /// <summary>
            /// Shows the path exactly as stored, null included.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.Field, 14, 0),
            System.Diagnostics.DebuggerNonUserCodeAttribute]
            public string Item
            {
                [System.Diagnostics.DebuggerNonUserCodeAttribute]
                get
                {
                    return _obj.item;
                }
            }
        }

        [System.Runtime.CompilerServices.SpecialName]
        internal class LocateStoreProxy
        {
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal Message.LocateStore _obj;

            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            public LocateStoreProxy(Message.LocateStore obj)
            {
                _obj = obj;
            }

            /// <summary>
            /// Same as OpenFileProxy, but for tag 15.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.Field, 15, 0),
            System.Diagnostics.DebuggerNonUserCodeAttribute]
            public string Item
            {
                [System.Diagnostics.DebuggerNonUserCodeAttribute]
                get
                {
                    return _obj.item;
                }
            }
        }

        [System.Runtime.CompilerServices.SpecialName]
        internal class SelectAnnotationProxy
        {
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal Message.SelectAnnotation _obj;

            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            public SelectAnnotationProxy(Message.SelectAnnotation obj)
            {
                _obj = obj;
            }

            /// <summary>
            /// Null here means no annotation is selected.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.Field, 18, 0),
            System.Diagnostics.DebuggerNonUserCodeAttribute]
            public FSharpOption<Index> Item
            {
                [System.Diagnostics.DebuggerNonUserCodeAttribute]
                get
                {
                    return _obj.item;
                }
            }
        }

        [System.Runtime.CompilerServices.SpecialName]
        internal class DeleteAnnotationProxy
        {
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal Message.DeleteAnnotation _obj;

            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            public DeleteAnnotationProxy(Message.DeleteAnnotation obj)
            {
                _obj = obj;
            }

            /// <summary>
            /// The mapping (19, 0) matches DeleteAnnotation.Item.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.Field, 19, 0),
            System.Diagnostics.DebuggerNonUserCodeAttribute]
            public Index Item
            {
                [System.Diagnostics.DebuggerNonUserCodeAttribute]
                get
                {
                    return _obj.item;
                }
            }
        }

        [System.Runtime.CompilerServices.SpecialName]
        internal class SetInteractionProxy
        {
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal Message.SetInteraction _obj;

            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            public SetInteractionProxy(Message.SetInteraction obj)
            {
                _obj = obj;
            }

            /// <summary>
            /// The mapping (21, 0) matches SetInteraction.Item.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.Field, 21, 0),
            System.Diagnostics.DebuggerNonUserCodeAttribute]
            public Interaction Item
            {
                [System.Diagnostics.DebuggerNonUserCodeAttribute]
                get
                {
                    return _obj.item;
                }
            }
        }

        [System.Runtime.CompilerServices.SpecialName]
        internal class SetTransferFunctionProxy
        {
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal Message.SetTransferFunction _obj;

            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            public SetTransferFunctionProxy(Message.SetTransferFunction obj)
            {
                _obj = obj;
            }

            /// <summary>
            /// Shows the same list reference that the message holds.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.Field, 23, 0),
            System.Diagnostics.DebuggerNonUserCodeAttribute]
            public FSharpList<Coord> Item
            {
                [System.Diagnostics.DebuggerNonUserCodeAttribute]
                get
                {
                    return _obj.item;
                }
            }
        }

        [System.Runtime.CompilerServices.SpecialName]
        internal class SetClippingProxy
        {
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal Message.SetClipping _obj;

            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            public SetClippingProxy(Message.SetClipping obj)
            {
                _obj = obj;
            }

            /// <summary>
            /// The mapping (24, 0) matches SetClipping.Item.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.Field, 24, 0),
            System.Diagnostics.DebuggerNonUserCodeAttribute]
            public Clipping Item
            {
                [System.Diagnostics.DebuggerNonUserCodeAttribute]
                get
                {
                    return _obj.item;
                }
            }
        }

        [System.Runtime.CompilerServices.SpecialName]
        internal class SetClipdistanceProxy
        {
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal Message.SetClipdistance _obj;

            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            public SetClipdistanceProxy(Message.SetClipdistance obj)
            {
                _obj = obj;
            }

            /// <summary>
            /// The mapping (25, 0) matches SetClipdistance.Item.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.Field, 25, 0),
            System.Diagnostics.DebuggerNonUserCodeAttribute]
            public double Item
            {
                [System.Diagnostics.DebuggerNonUserCodeAttribute]
                get
                {
                    return _obj.item;
                }
            }
        }

        [System.Runtime.CompilerServices.SpecialName]
        internal class SaveAsCtiProxy
        {
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal Message.SaveAsCti _obj;

            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            public SaveAsCtiProxy(Message.SaveAsCti obj)
            {
                _obj = obj;
            }

            /// <summary>
            /// Shows the save path exactly as stored, null included.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.Field, 28, 0),
            System.Diagnostics.DebuggerNonUserCodeAttribute]
            public string Item
            {
                [System.Diagnostics.DebuggerNonUserCodeAttribute]
                get
                {
                    return _obj.item;
                }
            }
        }

        [System.Runtime.CompilerServices.SpecialName]
        internal class UpdateStateProxy
        {
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal Message.UpdateState _obj;

            /// <summary>
            /// The last of the twenty proxies, one per case subclass. It receives the UpdateState
            /// under inspection.
            /// </summary>
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            public UpdateStateProxy(Message.UpdateState obj)
            {
                _obj = obj;
            }

            /// <summary>
            /// The mapping (29, 0) is the field of the highest tag that carries data.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.Field, 29, 0),
            System.Diagnostics.DebuggerNonUserCodeAttribute]
            public VolumeBrowser.Project Item
            {
                [System.Diagnostics.DebuggerNonUserCodeAttribute]
                get
                {
                    return _obj.item;
                }
            }
        }
    }
}
