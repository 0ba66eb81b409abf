/*
 * Runs a browser-based viewer app on an immutable Model. update turns each Message into a new
 * Model by copying every field and replacing one, or by delegating to OrbitController. view builds
 * the page from the AdaptiveModel: a full-window orbit-camera area plus a settings table whose
 * controls send Messages. The Model, AdaptiveModel and App instances live on
 * App.Rendering.AppHost, and splash, initial and app only forward to that shared state. serve
 * starts that app, hosts it with a local Suave server, and returns a function that posts one
 * Message at a time.
 */
namespace TestViewer
{
    using Aardvark.Application;
    using Aardvark.Base;
    using Aardvark.UI;
    using Aardvark.UI.Primitives;
    using Velvilio.Volumes.Api;
    using FSharp.Data.Adaptive;
    using Microsoft.FSharp.Control;
    using System;
    using System.Collections;
    using System.IO;
    using System.Runtime.CompilerServices;
    using Microsoft.FSharp.Core;
    using Microsoft.FSharp.Collections;
    using Aardvark.Rendering;
    using Aardvark.UI.Generic;
    using Suave;
    using Aardvark.SceneGraph;
    using Adaptify;
    using Newtonsoft.Json;

    /// <summary>
    /// Static host for the app's update and view logic, its Message union, and the small FSharpFunc
    /// adapters that F# UI and app APIs need.
    /// </summary>
    public static class TestViewerApp
    {
        /// <summary>
        /// Reads and writes the optional disposable stored on AppHost. Because the state is shared,
        /// a write here replaces the value that any other code reading AppHost sees.
        /// </summary>
        public static FSharpOption<IDisposable> splash
        {
            get { return global::App.Rendering.AppHost.OptionalDisposable; }
            set { global::App.Rendering.AppHost.OptionalDisposable = value; }
        }

        /// <summary>
        /// Nothing is cached here; each read asks AppHost for its initial Model again.
        /// </summary>
        public static Model initial
        {
            get { return global::App.Rendering.AppHost.InitialModel; }
        }

        #region Update

        /// <summary>
        /// The Model constructor takes twelve fields in a fixed order: camera, scene, cursorKind,
        /// readback, displayMode, cameraMode, eyeSeparation, systemCursor, cursorStyle, fadeBorder,
        /// cursor, annotations. Each case copies all twelve and replaces one, so adding a field
        /// means editing every case. Tag order and argument order differ: SetEyeSeparation (tag 7)
        /// fills the seventh argument, while SetCursor (tag 6) fills the eleventh.
        /// </summary>
        public static Model update (Model model, Message msg)
        {
            // Each cast below to a case subclass is valid only because Tag identifies which
            // subclass the instance is.
            switch (msg.Tag) {
                case 0: return new Model(model.camera, ((Message.SetScene)msg).item, model.cursorKind, model.readback, model.displayMode, model.cameraMode, model.eyeSeparation, model.systemCursor, model.cursorStyle, model.fadeBorder, model.cursor, model.annotations);
                case 1: return new Model(model.camera, model.scene, ((Message.SetCursorKind)msg).item, model.readback, model.displayMode, model.cameraMode, model.eyeSeparation, model.systemCursor, model.cursorStyle, model.fadeBorder, model.cursor, model.annotations);
                case 2: return new Model(model.camera, model.scene, model.cursorKind, ((Message.SetReadback)msg).item, model.displayMode, model.cameraMode, model.eyeSeparation, model.systemCursor, model.cursorStyle, model.fadeBorder, model.cursor, model.annotations);
                case 3: return new Model(model.camera, model.scene, model.cursorKind, model.readback, ((Message.SetDisplayMode)msg).item, model.cameraMode, model.eyeSeparation, model.systemCursor, model.cursorStyle, model.fadeBorder, model.cursor, model.annotations);
                case 4: return new Model(model.camera, model.scene, model.cursorKind, model.readback, model.displayMode, ((Message.SetCameraMode)msg).item, model.eyeSeparation, model.systemCursor, model.cursorStyle, model.fadeBorder, model.cursor, model.annotations);
                // Camera messages go to OrbitController.update, which returns the new camera
                // state; every other field passes through unchanged.
                case 5: return new Model(
                            OrbitController.update(model.camera, ((Message.CameraMessage)msg).item),
                            model.scene, model.cursorKind, model.readback, model.displayMode, model.cameraMode, model.eyeSeparation, model.systemCursor, model.cursorStyle, model.fadeBorder, model.cursor, model.annotations);
                case 6: return new Model(model.camera, model.scene, model.cursorKind, model.readback, model.displayMode, model.cameraMode, model.eyeSeparation, model.systemCursor, model.cursorStyle, model.fadeBorder, ((Message.SetCursor)msg).item, model.annotations);
                case 7: return new Model(model.camera, model.scene, model.cursorKind, model.readback, model.displayMode, model.cameraMode, ((Message.SetEyeSeparation)msg).item, model.systemCursor, model.cursorStyle, model.fadeBorder, model.cursor, model.annotations);
                case 8: return new Model(model.camera, model.scene, model.cursorKind, model.readback, model.displayMode, model.cameraMode, model.eyeSeparation, ((Message.SetSystemCursor)msg).item, model.cursorStyle, model.fadeBorder, model.cursor, model.annotations);
                case 9: return new Model(model.camera, model.scene, model.cursorKind, model.readback, model.displayMode, model.cameraMode, model.eyeSeparation, model.systemCursor, ((Message.SetCursorStyle)msg).item, model.fadeBorder, model.cursor, model.annotations);
                case 10: return new Model(model.camera, model.scene, model.cursorKind, model.readback, model.displayMode, model.cameraMode, model.eyeSeparation, model.systemCursor, model.cursorStyle, ((Message.SetFadeBorder)msg).item, model.cursor, model.annotations);
                // AddAnnotation carries no payload and takes its point from the current cursor.
                case 11: {
                    // An F# option None is null at runtime, so with no cursor position the same
                    // model instance is returned and nothing is added.
                    if (model.cursor == null) return model;
                    var cp = model.cursor.Value;
                    // Passes the cursor position to annotations.Add and leaves the cursor itself
                    // set.
                    return new Model(model.camera, model.scene, model.cursorKind, model.readback, model.displayMode, model.cameraMode, model.eyeSeparation, model.systemCursor, model.cursorStyle, model.fadeBorder, model.cursor, model.annotations.Add(cp));
                    }
                case 12: {
                    // Uses the same guard as AddAnnotation: without a cursor position the camera
                    // stays where it is.
                    if (model.cursor == null) return model;
                    var cp = model.cursor.Value;
                    // Turns the request into an orbit SetTargetCenter message with Tanh animation,
                    // so the existing orbit controller handles moving the target to the cursor
                    // point.
                    return new Model(
                            OrbitController.update(model.camera, OrbitMessage.NewSetTargetCenter(AnimationKind.Tanh, cp)),
                             model.scene, model.cursorKind, model.readback, model.displayMode, model.cameraMode, model.eyeSeparation, model.systemCursor, model.cursorStyle, model.fadeBorder, model.cursor, model.annotations);
                }
                // Nop (13) and any tag outside 0..13 return the model unchanged.
                case 13:
                default: return model;
            }
        }

        /// <summary>
        /// Builds the page once from adaptive fields of m, so text and control values follow the
        /// model through those fields. The local helpers below keep the node-building calls short.
        /// </summary>
        public static DomNode<Message> view (AdaptiveModel m)
        {
            // Pairs an attribute name with a plain string value.
            Tuple<string, AttributeValue<Message>> Attr(string name, string value) =>
                Tuple.Create(name, AttributeValue<Message>.NewString(value));

            // With no arguments this yields an empty attribute map.
            AttributeMap<Message> Attributes(params Tuple<string, AttributeValue<Message>>[] attributes) =>
                AttributeMap.ofSeq<Message>(attributes);

            // InnerNode takes its children as an adaptive list, so the array is converted to an F#
            // list and then to an alist. The namespace argument is null.
            DomNode<Message> Node(string tag, AttributeMap<Message> attributes, params DomNode<Message>[] children) =>
                new InnerNode<Message>(tag, null, attributes, AListModule.ofList(ListModule.OfArray(children)));

            // The text is adaptive: fixed labels pass AValModule.constant, and the eye-separation
            // label passes a mapped value.
            DomNode<Message> Text(string tag, IAdaptiveValue<string> text) =>
                new TextNode<Message>(tag, null, AttributeMap<Message>.Empty, text);

            // Returns a one-element adaptive list rather than a node, so rows can be joined later
            // with AListModule.append.
            IAdaptiveIndexList<DomNode<Message>> Row(params DomNode<Message>[] cells) =>
                AListModule.single(Node("tr", Attributes(), cells));

            // A two-column row: a label fixed at 100px wide and the control in the second cell.
            IAdaptiveIndexList<DomNode<Message>> SettingRow(string label, DomNode<Message> control) =>
                Row(
                    Node("td", Attributes(Attr("style", "width: 100px")), Text("span", AValModule.constant(label))),
                    Node("td", Attributes(), control));

            // Simple.dropDown takes its attributes as an F# list of pairs, not an AttributeMap, so
            // an empty list is reused for every dropdown.
            var noAttributes = FSharpList<Tuple<string, AttributeValue<Message>>>.Empty;

            // Merges the full-size style with the orbit controller's attributes;
            // CameraMessageFactory turns the controller's events into CameraMessage. The inner div
            // hides the system mouse pointer with cursor: none.
            var cameraView = Node("div",
                AttributeMap.union<Message>(
                    Attributes(Attr("style", "width: 100%; height: 100%")),
                    OrbitController.getAttributes<Message>(m._camera_, CameraMessageFactory.Instance)),
                Node("div", Attributes(Attr("style", "width: 100%; height: 100%; cursor: none"))));

            // The help cell uses colspan 2 so it spans both columns of the settings table.
            var helpRow = Row(
                Node("td", Attributes(Attr("colspan", "2")),
                    Text("h3", AValModule.constant("Help")),
                    Node("ul", Attributes(),
                        Text("li", AValModule.constant("use mouse drag to rotate")),
                        Text("li", AValModule.constant("use mouse wheel to zoom")),
                        Text("li", AValModule.constant("use double click to set center")),
                        Text("li", AValModule.constant("right click to measure")),
                        Text("li", AValModule.constant("press CTRL to pick second surface")))));

            // The slider ranges from 0.001 to 0.05 in steps of 0.0001 and is bound to
            // m._eyeSeparation_; each change sends SetEyeSeparation. The label below it shows the
            // same adaptive value with three decimals, so 0.05 reads "0.050".
            var eyeSeparationRow = Row(
                Node("td", Attributes(), Text("span", AValModule.constant("Eye Separation"))),
                Node("td", Attributes(),
                    SimplePrimitives.Incremental.slider<double, Message>(
                        new SimplePrimitives.SliderConfig<double>(0.001, 0.05, 0.0001),
                        Attributes(Attr("class", "ui red slider")),
                        m._eyeSeparation_,
                        SetEyeSeparationFactory.Instance),
                    new VoidNode<Message>("br", null, Attributes()),
                    Node("label", Attributes(),
                        Text("span", AValModule.map<double, string>(EyeSeparationFormatter.Instance, m._eyeSeparation_)))));

            // Array order is the top-to-bottom order of the panel. Each dropdown lists
            // Simple.allValues of its type and maps the chosen value to a Message through the
            // matching singleton factory.
            var rows = new[] {
                helpRow,
                SettingRow("Dataset", Simple.dropDown<Scene, Message>(noAttributes, m._scene_, SetSceneFactory.Instance, Simple.allValues<Scene>())),
                SettingRow("Cursor mode", Simple.dropDown<CursorKind, Message>(noAttributes, m._cursorKind_, SetCursorKindFactory.Instance, Simple.allValues<CursorKind>())),
                SettingRow("Readback", Simple.dropDown<Readback, Message>(noAttributes, m._readback_, SetReadbackFactory.Instance, Simple.allValues<Readback>())),
                SettingRow("Display Mode", Simple.dropDown<DisplayMode, Message>(noAttributes, m._displayMode_, SetDisplayModeFactory.Instance, Simple.allValues<DisplayMode>())),
                SettingRow("CameraMode Mode", Simple.dropDown<FovMode, Message>(noAttributes, m._cameraMode_, SetCameraModeFactory.Instance, Simple.allValues<FovMode>())),
                SettingRow("System Cursor", Simple.dropDown<SystemCursor, Message>(noAttributes, m._systemCursor_, SetSystemCursorFactory.Instance, Simple.allValues<SystemCursor>())),
                SettingRow("Cursor style", Simple.dropDown<CursorStyle, Message>(noAttributes, m._cursorStyle_, SetCursorStyleFactory.Instance, Simple.allValues<CursorStyle>())),
                SettingRow("Fade border", Simple.dropDown<FadeBorder, Message>(noAttributes, m._fadeBorder_, SetFadeBorderFactory.Instance, Simple.allValues<FadeBorder>())),
                eyeSeparationRow
            };

            // Seeds the list with the last row, then prepends each earlier row, so the original
            // order is kept. For rows [a, b, c] the list goes from c, to b c, to a b c. The loop
            // starts at Length - 2 because the last row is already the seed.
            IAdaptiveIndexList<DomNode<Message>> tableRows = rows[rows.Length - 1];
            for (int index = rows.Length - 2; index >= 0; index--) {
                tableRows = AListModule.append(rows[index], tableRows);
            }

            // InnerNode is used directly because tableRows is already an alist, while the Node
            // helper expects an array of children.
            DomNode<Message> table = new InnerNode<Message>("table", null,
                Attributes(Attr("class", "ui inverted striped table"), Attr("style", "width: 100%; height: 100%")),
                tableRows);

            // Pins the panel to the top-right corner at 350px wide; user-select: none stops drags
            // over the panel from selecting its text.
            var panel = Node("div",
                Attributes(
                    Attr("style", "position: absolute; right: 0px; top: 0px; width: 350px; margin: 0; border-top-right-radius: 0; border-top-left-radius: 0; border-bottom-right-radius: 0; user-select: none; font-size:small"),
                    Attr("class", "ui inverted segment")),
                table);

            // require attaches the Html.semui references to the body so the "ui ..." classes used
            // above get their styling. The body fills the window with no margin or padding and a
            // transparent background.
            return HigherOrderTags.require<Message>(Aardvark.UI.Html.semui,
                Node("body",
                    Attributes(Attr("style", "width: 100%; height: 100%; padding: 0; margin: 0; border: none; background: rgba(0,0,0,0)!important")),
                    cameraView,
                    panel));
        }

        #endregion

        #region Serve

        /// <summary>
        /// Reads the app from AppHost each time; this class never builds its own App.
        /// </summary>
        public static App<Model, AdaptiveModel, Message> app
        {
            get { return global::App.Rendering.AppHost.ViewerApp; }
        }


        /// <summary>
        /// Returns three things: the running app's adaptive model, the disposable from the web
        /// server start, and a function that sends a single Message.
        /// </summary>
        public static Tuple<AdaptiveModel, IDisposable, FSharpFunc<Message, Unit>> serve(IRuntime runtime) {
            // startAndGetState returns a pair: Item1 is the adaptive model and Item2 is the
            // running MutableApp.
            var state = app.startAndGetState();
            var model = state.Item1;
            var myapp = state.Item2;
            var am = model;
            // Starts a server on localhost port 4322. The web-part list holds embedded resources
            // from three assemblies (the volumes API, the UI primitives, and this assembly, found
            // through the AssemblyResources type) plus the app's own web part built with the given
            // runtime.
            var disposable = Suave.WebPart.startServerLocalhost(4322, ListModule.OfSeq(new System.Collections.Generic.List<FSharpFunc<Suave.Http.HttpContext, Microsoft.FSharp.Control.FSharpAsync<FSharpOption<Suave.Http.HttpContext>>>>
            {
                Suave.Reflection.assemblyWebPart(typeof(Velvilio.Volumes.Api.EmbeddedResources).Assembly),
                Suave.Reflection.assemblyWebPart(typeof(Aardvark.UI.Primitives.EmbeddedResources).Assembly),
                Suave.Reflection.assemblyWebPart(typeof(TestViewerApp.AssemblyResources).Assembly),
                Aardvark.UI.MutableApp.toWebPart(runtime, false, myapp)
            }));
            // myapp.update takes a client Guid and returns a function over a batch of messages.
            // Guid.Empty is passed as that id, so every message sent through the returned function
            // carries the same sender id.
            var sendFunc = myapp.update.Invoke(Guid.Empty);

            // Wrapping the batch function in SingleMessageDispatcher lets callers post one Message
            // per call.
            return Tuple.Create(am, disposable, (FSharpFunc<Message, Unit>)new SingleMessageDispatcher(sendFunc));
        }
        #endregion

        #region Messages

        /// <summary>
        /// Hashes the payload with comp, then mixes in the tag as -1640531527 + (itemHash + ((tag
        /// &lt;&lt; 6) + (tag &gt;&gt; 2))). For SetEyeSeparation, tag 7 gives (7 &lt;&lt; 6) = 448
        /// and (7 &gt;&gt; 2) = 1, so the result is -1640531527 + itemHash + 449. The arithmetic is
        /// unchecked and wraps on overflow.
        /// </summary>
        internal static int ComputeStructuralHash(IEqualityComparer comp, Message @this)
        {
            int itemHash;
            switch (@this.Tag) {
                case 0: itemHash = ((Message.SetScene)@this).item.GetHashCode(comp); break;
                case 1: itemHash = ((Message.SetCursorKind)@this).item.GetHashCode(comp); break;
                case 2: itemHash = ((Message.SetReadback)@this).item.GetHashCode(comp); break;
                case 3: itemHash = ((Message.SetDisplayMode)@this).item.GetHashCode(comp); break;
                case 4: itemHash = ((Message.SetCameraMode)@this).item.GetHashCode(comp); break;
                case 5: itemHash = ((Message.CameraMessage)@this).item.GetHashCode(comp); break;
                // The option and double payloads go through F#'s generic hash with the same
                // comparer; the other payloads use their own GetHashCode(comp).
                case 6: itemHash = LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<V3d>>(comp, ((Message.SetCursor)@this).item); break;
                case 7: itemHash = LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<double>(comp, ((Message.SetEyeSeparation)@this).item); break;
                case 8: itemHash = ((Message.SetSystemCursor)@this).item.GetHashCode(comp); break;
                case 9: itemHash = ((Message.SetCursorStyle)@this).item.GetHashCode(comp); break;
                case 10: itemHash = ((Message.SetFadeBorder)@this).item.GetHashCode(comp); break;
                // The payload-less cases return their tag as the hash: AddAnnotation 11, SetCenter
                // 12, Nop 13.
                default: return @this._tag;
            }
            int tag = @this.Tag;
            return -1640531527 + (itemHash + ((tag << 6) + (tag >> 2)));
        }

        /// <summary>
        /// Precondition: both messages have the same tag, or the casts of that throw
        /// InvalidCastException. Equals(object, IEqualityComparer) checks the tags before calling
        /// this.
        /// </summary>
        internal static bool StructurallyEquals(Message @this, Message that, IEqualityComparer comp)
        {
            switch (@this.Tag) {
                case 0: return ((Message.SetScene)@this).item.Equals((object)((Message.SetScene)that).item, comp);
                case 1: return ((Message.SetCursorKind)@this).item.Equals((object)((Message.SetCursorKind)that).item, comp);
                case 2: return ((Message.SetReadback)@this).item.Equals((object)((Message.SetReadback)that).item, comp);
                case 3: return ((Message.SetDisplayMode)@this).item.Equals((object)((Message.SetDisplayMode)that).item, comp);
                case 4: return ((Message.SetCameraMode)@this).item.Equals((object)((Message.SetCameraMode)that).item, comp);
                case 5: return ((Message.CameraMessage)@this).item.Equals((object)((Message.CameraMessage)that).item, comp);
                case 6: return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<V3d>>(comp, ((Message.SetCursor)@this).item, ((Message.SetCursor)that).item);
                // This compares with ==, so NaN is unequal to NaN here. EqualsSameCase uses
                // double.Equals, which reports NaN equal to NaN.
                case 7: return ((Message.SetEyeSeparation)@this).item == ((Message.SetEyeSeparation)that).item;
                case 8: return ((Message.SetSystemCursor)@this).item.Equals((object)((Message.SetSystemCursor)that).item, comp);
                case 9: return ((Message.SetCursorStyle)@this).item.Equals((object)((Message.SetCursorStyle)that).item, comp);
                case 10: return ((Message.SetFadeBorder)@this).item.Equals((object)((Message.SetFadeBorder)that).item, comp);
                // For payload-less cases, a matching tag alone means the messages are equal.
                default: return true;
            }
        }

        /// <summary>
        /// Has the same same-tag precondition as StructurallyEquals, but compares payloads with
        /// their own Equals and no comparer.
        /// </summary>
        internal static bool EqualsSameCase(Message @this, Message obj)
        {
            switch (@this.Tag) {
                case 0: return ((Message.SetScene)@this).item.Equals(((Message.SetScene)obj).item);
                case 1: return ((Message.SetCursorKind)@this).item.Equals(((Message.SetCursorKind)obj).item);
                case 2: return ((Message.SetReadback)@this).item.Equals(((Message.SetReadback)obj).item);
                case 3: return ((Message.SetDisplayMode)@this).item.Equals(((Message.SetDisplayMode)obj).item);
                case 4: return ((Message.SetCameraMode)@this).item.Equals(((Message.SetCameraMode)obj).item);
                case 5: return ((Message.CameraMessage)@this).item.Equals(((Message.CameraMessage)obj).item);
                // The cursor option is compared with F#'s ER equality intrinsic, the form used for
                // plain Equals.
                case 6: return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpOption<V3d>>(((Message.SetCursor)@this).item, ((Message.SetCursor)obj).item);
                case 7: return ((Message.SetEyeSeparation)@this).item.Equals(((Message.SetEyeSeparation)obj).item);
                case 8: return ((Message.SetSystemCursor)@this).item.Equals(((Message.SetSystemCursor)obj).item);
                case 9: return ((Message.SetCursorStyle)@this).item.Equals(((Message.SetCursorStyle)obj).item);
                case 10: return ((Message.SetFadeBorder)@this).item.Equals(((Message.SetFadeBorder)obj).item);
                default: return true;
            }
        }

        /// <summary>
        /// Union of fourteen cases told apart by Tag 0..13. Cases 0–10 are subclasses that each
        /// hold one readonly item. Cases 11–13 carry no data and each is one shared instance. All
        /// constructors are internal, so instances come only from the New... methods and the static
        /// properties.
        /// </summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.SumType)]
        public class Message : IEquatable<Message>, IStructuralEquatable
        {
            /// <summary>
            /// Fixed at construction; every switch in this class and every Is... property reads
            /// this field.
            /// </summary>
            internal readonly int _tag;
            /// <summary>
            /// The three payload-less cases are allocated once, so every AddAnnotation, SetCenter
            /// or Nop is the same object.
            /// </summary>
            internal static readonly Message _unique_AddAnnotation = new Message(11);
            internal static readonly Message _unique_SetCenter = new Message(12);
            internal static readonly Message _unique_Nop = new Message(13);

            /// <summary>
            /// Subclasses pass their fixed case number here.
            /// </summary>
            internal Message(int _tag) {
                this._tag = _tag;
            }

            /// <summary>
            /// Each New... method returns the matching subclass, and the paired Is... property only
            /// compares Tag.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
            public static Message NewSetScene(Scene item) => new SetScene(item);
            public bool IsSetScene => Tag == 0;

            [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
            public static Message NewSetCursorKind(CursorKind item) => new SetCursorKind(item);
            public bool IsSetCursorKind => Tag == 1;

            [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
            public static Message NewSetReadback(Readback item) => new SetReadback(item);
            public bool IsSetReadback => Tag == 2;

            [CompilationMapping(SourceConstructFlags.UnionCase, 3)]
            public static Message NewSetDisplayMode(DisplayMode item) => new SetDisplayMode(item);
            public bool IsSetDisplayMode => Tag == 3;

            [CompilationMapping(SourceConstructFlags.UnionCase, 4)]
            public static Message NewSetCameraMode(FovMode item) => new SetCameraMode(item);
            public bool IsSetCameraMode => Tag == 4;

            [CompilationMapping(SourceConstructFlags.UnionCase, 5)]
            public static Message NewCameraMessage(OrbitMessage item) => new CameraMessage(item);
            public bool IsCameraMessage => Tag == 5;

            [CompilationMapping(SourceConstructFlags.UnionCase, 6)]
            public static Message NewSetCursor(FSharpOption<V3d> item) => new SetCursor(item);
            public bool IsSetCursor => Tag == 6;

            [CompilationMapping(SourceConstructFlags.UnionCase, 7)]
            public static Message NewSetEyeSeparation(double item) => new SetEyeSeparation(item);
            public bool IsSetEyeSeparation => Tag == 7;

            [CompilationMapping(SourceConstructFlags.UnionCase, 8)]
            public static Message NewSetSystemCursor(SystemCursor item) => new SetSystemCursor(item);
            public bool IsSetSystemCursor => Tag == 8;

            [CompilationMapping(SourceConstructFlags.UnionCase, 9)]
            public static Message NewSetCursorStyle(CursorStyle item) => new SetCursorStyle(item);
            public bool IsSetCursorStyle => Tag == 9;

            [CompilationMapping(SourceConstructFlags.UnionCase, 10)]
            public static Message NewSetFadeBorder(FadeBorder item) => new SetFadeBorder(item);
            public bool IsSetFadeBorder => Tag == 10;

            /// <summary>
            /// Returns the shared instance; no new object is created.
            /// </summary>
            public static Message AddAnnotation {
                [CompilationMapping(SourceConstructFlags.UnionCase, 11)]
                get { return _unique_AddAnnotation; }
            }
            public bool IsAddAnnotation => Tag == 11;

            public static Message SetCenter {
                [CompilationMapping(SourceConstructFlags.UnionCase, 12)]
                get { return _unique_SetCenter; }
            }
            public bool IsSetCenter => Tag == 12;

            public static Message Nop {
                [CompilationMapping(SourceConstructFlags.UnionCase, 13)]
                get { return _unique_Nop; }
            }
            public bool IsNop => Tag == 13;

            public int Tag => _tag;

            /// <summary>
            /// Formats with F#'s %+A, which prints the case name and its payload.
            /// </summary>
            public override string ToString() {
                return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<Message, string>>(new PrintfFormat<FSharpFunc<Message, string>, Unit, string, string, Message>("%+A")).Invoke(this);
            }

            public int GetHashCode(IEqualityComparer comp) {
                return ComputeStructuralHash(comp, this);
            }

            /// <summary>
            /// Uses F#'s GenericEqualityComparer, so this gives the same value as the structural
            /// hash with that comparer.
            /// </summary>
            public sealed override int GetHashCode() {
                return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Returns false for null or a non-Message. The tag comparison runs first so the casts
            /// inside StructurallyEquals are valid.
            /// </summary>
            public bool Equals(object obj, IEqualityComparer comp) {
                var other = obj as Message;
                if (other == null) return false;
                return _tag == other._tag && StructurallyEquals(this, other, comp);
            }

            /// <summary>
            /// Returns false for null, and compares payloads only after the tags match, for the
            /// same reason as above.
            /// </summary>
            public bool Equals(Message obj) {
                if (obj == null) return false;
                return _tag == obj._tag && EqualsSameCase(this, obj);
            }

            /// <summary>
            /// Returns false for any argument that is not a Message; otherwise defers to the typed
            /// Equals.
            /// </summary>
            public sealed override bool Equals(object obj) {
                var other = obj as Message;
                return other != null && Equals(other);
            }

            /// <summary>
            /// Case 0: item is read directly by update and the equality helpers, while Item exposes
            /// it publicly. The other payload cases below follow the same pattern with their own
            /// tag.
            /// </summary>
            [Serializable]
            public class SetScene : Message {
                internal readonly Scene item;
                internal SetScene(Scene item) : base(0) { this.item = item; }
                [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
                public Scene Item => item;
            }

            [Serializable]
            public class SetCursorKind : Message {
                internal readonly CursorKind item;
                internal SetCursorKind(CursorKind item) : base(1) { this.item = item; }
                [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
                public CursorKind Item => item;
            }

            [Serializable]
            public class SetReadback : Message {
                internal readonly Readback item;
                internal SetReadback(Readback item) : base(2) { this.item = item; }
                [CompilationMapping(SourceConstructFlags.Field, 2, 0)]
                public Readback Item => item;
            }

            [Serializable]
            public class SetDisplayMode : Message {
                internal readonly DisplayMode item;
                internal SetDisplayMode(DisplayMode item) : base(3) { this.item = item; }
                [CompilationMapping(SourceConstructFlags.Field, 3, 0)]
                public DisplayMode Item => item;
            }

            [Serializable]
            public class SetCameraMode : Message {
                internal readonly FovMode item;
                internal SetCameraMode(FovMode item) : base(4) { this.item = item; }
                [CompilationMapping(SourceConstructFlags.Field, 4, 0)]
                public FovMode Item => item;
            }

            [Serializable]
            public class CameraMessage : Message {
                internal readonly OrbitMessage item;
                internal CameraMessage(OrbitMessage item) : base(5) { this.item = item; }
                [CompilationMapping(SourceConstructFlags.Field, 5, 0)]
                public OrbitMessage Item => item;
            }

            [Serializable]
            public class SetCursor : Message {
                internal readonly FSharpOption<V3d> item;
                internal SetCursor(FSharpOption<V3d> item) : base(6) { this.item = item; }
                [CompilationMapping(SourceConstructFlags.Field, 6, 0)]
                public FSharpOption<V3d> Item => item;
            }

            [Serializable]
            public class SetEyeSeparation : Message {
                internal readonly double item;
                internal SetEyeSeparation(double item) : base(7) { this.item = item; }
                [CompilationMapping(SourceConstructFlags.Field, 7, 0)]
                public double Item => item;
            }

            [Serializable]
            public class SetSystemCursor : Message {
                internal readonly SystemCursor item;
                internal SetSystemCursor(SystemCursor item) : base(8) { this.item = item; }
                [CompilationMapping(SourceConstructFlags.Field, 8, 0)]
                public SystemCursor Item => item;
            }

            [Serializable]
            public class SetCursorStyle : Message {
                internal readonly CursorStyle item;
                internal SetCursorStyle(CursorStyle item) : base(9) { this.item = item; }
                [CompilationMapping(SourceConstructFlags.Field, 9, 0)]
                public CursorStyle Item => item;
            }

            [Serializable]
            public class SetFadeBorder : Message {
                internal readonly FadeBorder item;
                internal SetFadeBorder(FadeBorder item) : base(10) { this.item = item; }
                [CompilationMapping(SourceConstructFlags.Field, 10, 0)]
                public FadeBorder Item => item;
            }
        }

        /// <summary>
        /// Adapts Message.NewCameraMessage into an FSharpFunc so OrbitController.getAttributes can
        /// wrap orbit events; one shared instance is reused.
        /// </summary>
        [Serializable]
        internal sealed class CameraMessageFactory : FSharpFunc<OrbitMessage, Message> {
            internal static readonly CameraMessageFactory Instance = new CameraMessageFactory();
            public override Message Invoke(OrbitMessage message) => Message.NewCameraMessage(message);
        }

        /// <summary>
        /// Passed to the dataset dropdown so that a chosen Scene becomes SetScene.
        /// </summary>
        [Serializable]
        internal sealed class SetSceneFactory : FSharpFunc<Scene, Message> {
            internal static readonly SetSceneFactory Instance = new SetSceneFactory();
            public override Message Invoke(Scene scene) => Message.NewSetScene(scene);
        }

        [Serializable]
        internal sealed class SetCursorKindFactory : FSharpFunc<CursorKind, Message> {
            internal static readonly SetCursorKindFactory Instance = new SetCursorKindFactory();
            public override Message Invoke(CursorKind cursorKind) => Message.NewSetCursorKind(cursorKind);
        }

        [Serializable]
        internal sealed class SetReadbackFactory : FSharpFunc<Readback, Message> {
            internal static readonly SetReadbackFactory Instance = new SetReadbackFactory();
            public override Message Invoke(Readback readback) => Message.NewSetReadback(readback);
        }

        [Serializable]
        internal sealed class SetDisplayModeFactory : FSharpFunc<DisplayMode, Message> {
            internal static readonly SetDisplayModeFactory Instance = new SetDisplayModeFactory();
            public override Message Invoke(DisplayMode displayMode) => Message.NewSetDisplayMode(displayMode);
        }

        [Serializable]
        internal sealed class SetCameraModeFactory : FSharpFunc<FovMode, Message> {
            internal static readonly SetCameraModeFactory Instance = new SetCameraModeFactory();
            public override Message Invoke(FovMode cameraMode) => Message.NewSetCameraMode(cameraMode);
        }

        [Serializable]
        internal sealed class SetSystemCursorFactory : FSharpFunc<SystemCursor, Message> {
            internal static readonly SetSystemCursorFactory Instance = new SetSystemCursorFactory();
            public override Message Invoke(SystemCursor systemCursor) => Message.NewSetSystemCursor(systemCursor);
        }

        [Serializable]
        internal sealed class SetCursorStyleFactory : FSharpFunc<CursorStyle, Message> {
            internal static readonly SetCursorStyleFactory Instance = new SetCursorStyleFactory();
            public override Message Invoke(CursorStyle cursorStyle) => Message.NewSetCursorStyle(cursorStyle);
        }

        [Serializable]
        internal sealed class SetFadeBorderFactory : FSharpFunc<FadeBorder, Message> {
            internal static readonly SetFadeBorderFactory Instance = new SetFadeBorderFactory();
            public override Message Invoke(FadeBorder fadeBorder) => Message.NewSetFadeBorder(fadeBorder);
        }

        /// <summary>
        /// Passed to the slider so that each new value becomes SetEyeSeparation.
        /// </summary>
        [Serializable]
        internal sealed class SetEyeSeparationFactory : FSharpFunc<double, Message> {
            internal static readonly SetEyeSeparationFactory Instance = new SetEyeSeparationFactory();
            public override Message Invoke(double eyeSeparation) => Message.NewSetEyeSeparation(eyeSeparation);
        }

        /// <summary>
        /// Formats with F#'s "%.3f", so 0.001 reads "0.001" and 0.05 reads "0.050".
        /// </summary>
        [Serializable]
        internal sealed class EyeSeparationFormatter : FSharpFunc<double, string> {
            internal static readonly EyeSeparationFormatter Instance = new EyeSeparationFormatter();
            public override string Invoke(double s) {
                return PrintfModule.PrintFormatToStringThen<FSharpFunc<double, string>>(new PrintfFormat<FSharpFunc<double, string>, Unit, string, string, double>("%.3f")).Invoke(s);
            }
        }

        /// <summary>
        /// Builds a new AdaptiveModel from a Model.
        /// </summary>
        [Serializable]
        internal sealed class AdaptiveModelFactory : FSharpFunc<Model, AdaptiveModel> {
            internal static readonly AdaptiveModelFactory Instance = new AdaptiveModelFactory();
            public override AdaptiveModel Invoke(Model m) => new AdaptiveModel(m);
        }

        /// <summary>
        /// Pushes a new Model into an existing AdaptiveModel in place. It returns null because F#
        /// unit is null at runtime.
        /// </summary>
        [Serializable]
        internal sealed class AdaptiveModelUpdater : OptimizedClosures.FSharpFunc<AdaptiveModel, Model, Unit> {
            internal static readonly AdaptiveModelUpdater Instance = new AdaptiveModelUpdater();
            public override Unit Invoke(AdaptiveModel mm, Model m) {
                mm.Update(m);
                return null;
            }
        }

        /// <summary>
        /// Returns ThreadPool.Empty for every model, so no background threads are requested.
        /// </summary>
        [Serializable]
        internal sealed class EmptyThreadPoolProvider : FSharpFunc<Model, ThreadPool<Message>> {
            internal static readonly EmptyThreadPoolProvider Instance = new EmptyThreadPoolProvider();
            public override ThreadPool<Message> Invoke(Model model) => ThreadPool<Message>.Empty;
        }

        /// <summary>
        /// Exposes update as a two-argument F# function.
        /// </summary>
        [Serializable]
        internal sealed class ModelUpdateFunction : OptimizedClosures.FSharpFunc<Model, Message, Model> {
            internal static readonly ModelUpdateFunction Instance = new ModelUpdateFunction();
            public override Model Invoke(Model model, Message msg) => update(model, msg);
        }

        /// <summary>
        /// Exposes view as an F# function.
        /// </summary>
        [Serializable]
        internal sealed class ViewFunction : FSharpFunc<AdaptiveModel, DomNode<Message>> {
            internal static readonly ViewFunction Instance = new ViewFunction();
            public override DomNode<Message> Invoke(AdaptiveModel m) => view(m);
        }

        /// <summary>
        /// A single-case union. serve uses only its type, through typeof(...).Assembly, to find
        /// this assembly's embedded resources. Every instance is equal to every other.
        /// </summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.SumType)]
        public sealed class AssemblyResources : IEquatable<AssemblyResources>, IStructuralEquatable, IComparable<AssemblyResources>, IComparable, IStructuralComparable
        {
            /// <summary>
            /// The one instance that Instance returns.
            /// </summary>
            internal static readonly AssemblyResources _unique_AssemblyResources = new AssemblyResources();

            internal AssemblyResources() {
            }

            public static AssemblyResources Instance {
                [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
                get { return _unique_AssemblyResources; }
            }

            public int Tag => 0;

            public override string ToString() {
                return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<AssemblyResources, string>>(new PrintfFormat<FSharpFunc<AssemblyResources, string>, Unit, string, string, AssemblyResources>("%+A")).Invoke(this);
            }

            /// <summary>
            /// Any non-null argument compares as equal (0); a null argument returns 1, so this
            /// instance sorts after null.
            /// </summary>
            public int CompareTo(AssemblyResources obj) {
                return obj != null ? 0 : 1;
            }

            /// <summary>
            /// The cast throws InvalidCastException for any argument that is neither null nor an
            /// AssemblyResources.
            /// </summary>
            public int CompareTo(object obj) {
                return CompareTo((AssemblyResources)obj);
            }

            /// <summary>
            /// The comparer is ignored; this gives the same result as the untyped CompareTo.
            /// </summary>
            public int CompareTo(object obj, IComparer comp) {
                return CompareTo((AssemblyResources)obj);
            }

            /// <summary>
            /// The constant 0 is consistent with all instances being equal.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp) {
                return 0;
            }

            public override int GetHashCode() {
                return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// The comparer is ignored; any AssemblyResources counts as equal.
            /// </summary>
            public bool Equals(object obj, IEqualityComparer comp) {
                return obj is AssemblyResources;
            }

            public bool Equals(AssemblyResources obj) {
                return obj != null;
            }

            public override bool Equals(object obj) {
                var other = obj as AssemblyResources;
                return other != null && Equals(other);
            }
        }

        /// <summary>
        /// Adapts a batch-sending function into a per-message one. Each Invoke sends a one-element
        /// sequence, so n calls make n separate batches.
        /// </summary>
        [Serializable]
        internal sealed class SingleMessageDispatcher : FSharpFunc<Message, Unit> {
            /// <summary>
            /// A public, non-readonly field: replacing it sends later calls to the new function.
            /// </summary>
            public FSharpFunc<System.Collections.Generic.IEnumerable<Message>, Unit> dispatch;

            internal SingleMessageDispatcher(FSharpFunc<System.Collections.Generic.IEnumerable<Message>, Unit> dispatch) {
                this.dispatch = dispatch;
            }

            public override Unit Invoke(Message x) {
                return dispatch.Invoke(SeqModule.Singleton(x));
            }
        }

        #endregion
    }
}
