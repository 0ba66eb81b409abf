/*
 * Builds the adaptive Aardvark.UI markup for a modal that describes the currently opened project
 * file and its volume store. The modal's children are bound to the model's _file_ value, so the
 * header, metadata tables and action buttons are rebuilt whenever that option changes. While no
 * file is open they collapse to empty text or empty row lists. The small helpers at the top wrap
 * F# lists, attribute maps and adaptive lists so the view code can nest elements like plain
 * constructors. The nested FSharpFunc subclasses are the mapping and event callbacks that those
 * adaptive combinators call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;

using FSharp.Data.Adaptive;
using Adaptify;
using Aardvark.UI;
using Aardvark.Volumes;

namespace VolumeViewer;

public static partial class FileOpenModal {
    /// <summary>
    /// A fresh empty attribute list, used wherever an element needs no attributes.
    /// </summary>
    private static FSharpList<Tuple<string, AttributeValue<Message>>> NoAttributes =>
        FSharpList<Tuple<string, AttributeValue<Message>>>.Empty;

    /// <summary>
    /// A one-entry attribute list holding only a "class" string. Callers use it for most of the
    /// styling.
    /// </summary>
    private static FSharpList<Tuple<string, AttributeValue<Message>>> ClassAttribute(string value) =>
        FSharpList<Tuple<string, AttributeValue<Message>>>.Cons(new Tuple<string, AttributeValue<Message>>("class", AttributeValue<Message>.NewString(value)), NoAttributes);

    /// <summary>
    /// Wraps the text in a span with no attributes. The span's content follows the adaptive value,
    /// so the DOM updates when the value changes.
    /// </summary>
    private static DomNode<Message> Text(IAdaptiveValue<string> text) =>
        new Aardvark.UI.TextNode<Message>("span", null, AttributeMap<Message>.Empty, text);

    /// <summary>
    /// Lifts a fixed string into a constant adaptive value so labels and changing text share one
    /// code path.
    /// </summary>
    private static DomNode<Message> Text(string text) =>
        Text(AValModule.constant<string>(text));

    private static DomNode<Message> Element(string tag, FSharpList<Tuple<string, AttributeValue<Message>>> attributes, IAdaptiveIndexList<DomNode<Message>> children) =>
        new InnerNode<Message>(tag, null, AttributeMap.ofSeq<Message>(attributes), children);

    /// <summary>
    /// Turns the params array into a constant adaptive list, so children passed this way are fixed
    /// once the element is built.
    /// </summary>
    private static DomNode<Message> Element(string tag, FSharpList<Tuple<string, AttributeValue<Message>>> attributes, params DomNode<Message>[] children) =>
        Element(tag, attributes, AListModule.ofList<DomNode<Message>>(ListModule.OfArray<DomNode<Message>>(children)));

    /// <summary>
    /// Makes a two-column table row: the label cell takes the given attributes and the value cell
    /// holds all the given nodes.
    /// </summary>
    private static DomNode<Message> Row(FSharpList<Tuple<string, AttributeValue<Message>>> labelAttributes, string label, params DomNode<Message>[] value) =>
        Element("tr", NoAttributes, Element("td", labelAttributes, Text(label)), Element("td", NoAttributes, value));

    /// <summary>
    /// Expects the open file's project to carry data info. FilePathRow only calls it in that case
    /// and passes null for the F# unit argument.
    /// </summary>
    internal static IAdaptiveIndexList<DomNode<Message>> FileInfoRows(FileOpenInfo v, Unit unitVar) {
        string created = PrintfModule.PrintFormatToStringThen<FSharpFunc<string, string>>(new PrintfFormat<FSharpFunc<string, string>, Unit, string, string, string>("%A")).Invoke(v.project.Creation.ToString());
        // The count is the annotations array length, so three annotations give "3 Annotations.".
        string annotations = PrintfModule.PrintFormatToStringThen<FSharpFunc<int, string>>(new PrintfFormat<FSharpFunc<int, string>, Unit, string, string, int>("%d Annotations.")).Invoke(v.project.Annotations.Length);
        return AListModule.append<DomNode<Message>>(
            AListModule.single<DomNode<Message>>(Row(NoAttributes, "Created on", Text(created))),
            AListModule.single<DomNode<Message>>(Row(NoAttributes, "Annotations", Text(annotations))));
    }

    /// <summary>
    /// Requires info to be Some; StoreInfoRows only calls it after TryOfFile has succeeded, because
    /// .Value on None would throw.
    /// </summary>
    internal static IAdaptiveIndexList<DomNode<Message>> VolumeDimensionRows(FSharpOption<VolumeStoreInfo> info, Unit unitVar) {
        VolumeStoreInfo store = info.Value;
        string dimensions = FSharpFunc<int, int>.InvokeFast<int, string>(
            PrintfModule.PrintFormatToStringThen<FSharpFunc<int, FSharpFunc<int, FSharpFunc<int, string>>>>(new PrintfFormat<FSharpFunc<int, FSharpFunc<int, FSharpFunc<int, string>>>, Unit, string, string, Tuple<int, int, int>>("%d x %d x %d")),
            store.Size.X, store.Size.Y, store.Size.Z);
        // Multiplies the extents as doubles so large volumes cannot overflow int, then applies a
        // factor of two and divides by 1024 three times. For 1024 x 1024 x 512 that is 536870912 ×
        // 2 / 1073741824 = 1.0, printed as "1.000000".
        string gigabytes = PrintfModule.PrintFormatToStringThen<FSharpFunc<double, string>>(new PrintfFormat<FSharpFunc<double, string>, Unit, string, string, double>("%f")).Invoke(((double)store.Size.X * (double)store.Size.Y * (double)store.Size.Z) * 2.0 / 1024.0 / 1024.0 / 1024.0);
        return AListModule.append<DomNode<Message>>(
            AListModule.single<DomNode<Message>>(Row(NoAttributes, "Voxel dimensions:", Text(dimensions))),
            AListModule.single<DomNode<Message>>(Row(NoAttributes, "Size (GB):", Text(gigabytes))));
    }

    /// <summary>
    /// The root div carries the modal classes, and its whole child list comes from binding _file_
    /// through FileOpenHeaderRows.
    /// </summary>
    public static DomNode<Message> view(AdaptiveModel m) {
        return new InnerNode<Message>("div", null,
            AttributeMap.ofSeq<Message>(ClassAttribute("ui modal openFileModal")),
            AListModule.bind<FSharpOption<FileOpenInfo>, DomNode<Message>>(new FileOpenHeaderRows(m), m._file_));
    }

    /// <summary>
    /// Yields table cells rather than a row; StoreInfoRows wraps whatever comes out in a single tr.
    /// A null option is F#'s None, meaning no store info could be read.
    /// </summary>
    private static IEnumerable<DomNode<Message>> VolumeInfoRows(AdaptiveModel m, FSharpOption<VolumeStoreInfo> info) {
        if (info == null) {
            FSharpList<Tuple<string, AttributeValue<Message>>> buttonAttributes =
                FSharpList<Tuple<string, AttributeValue<Message>>>.Cons(
                    new Tuple<string, AttributeValue<Message>>("class", AttributeValue<Message>.NewString("ui red button")),
                    FSharpList<Tuple<string, AttributeValue<Message>>>.Cons(Aardvark.UI.Events.onClick<Message>(LocateStoreAction.Instance), NoAttributes));
            // With no readable store, the row offers a single button whose click opens a file
            // picker through LocateStoreAction.
            yield return Element("td", ClassAttribute("volume file not found."), Element("button", buttonAttributes, Text("Locate volume file (*.store)")));
        } else {
            yield return Element("td", ClassAttribute("two wide column"), Text("Path:"));
            // The path text is mapped from the model's _file_ rather than from info, so it keeps
            // tracking the current store path.
            yield return Element("td", NoAttributes, Text(AValModule.map<FSharpOption<FileOpenInfo>, string>(PathOrEmpty.Instance, m._file_)));
        }
    }

    /// <summary>
    /// The button text and class both follow the BellaRel state, and clicking sends
    /// ToggleBellaRelEnabled.
    /// </summary>
    private static IEnumerable<DomNode<Message>> BellaRelToggleButton(AdaptiveModel m) {
        // onClick returns a key/value pair; its key and value are split out below to seed a
        // one-entry adaptive map.
        Tuple<string, AttributeValue<Message>> click = Aardvark.UI.Events.onClick<Message>(ToggleBellaRelHandler.Instance);
        // The click handler is constant while the class entry follows the BellaRel state. The
        // two maps use different keys, so the union keeps both.
        IAdaptiveHashMap<string, AttributeValue<Message>> attributes = AMapModule.union<string, AttributeValue<Message>>(
            AMapModule.single<string, AttributeValue<Message>>(click.Item1, click.Item2),
            AMapModule.bind<BellaRel, string, AttributeValue<Message>>(BellaRelButtonClass.Instance, m._bellaRel_));
        // The label follows the same BellaRel value as the class, so the text and the colour
        // change together.
        yield return new InnerNode<Message>("button", null, new AttributeMap<Message>(attributes),
            AListModule.single<DomNode<Message>>(Text(AValModule.map<BellaRel, string>(BellaRelStateText.Instance, m._bellaRel_))));
    }

    /// <summary>
    /// Yields three heading/table pairs in a fixed order: metadata, underlying data and
    /// collaboration. Each table body is bound to _file_ separately.
    /// </summary>
    private static IEnumerable<DomNode<Message>> MetadataRows(AdaptiveModel m) {
        // Mapped once here and shared with FilePathRow, so the path row text updates without
        // rebuilding the label.
        IAdaptiveValue<string> info = AValModule.map<FSharpOption<FileOpenInfo>, string>(InfoFileLabel.Instance, m._file_);

        yield return Element("h4", ClassAttribute("ui horizontal divider header"), Text("Metadata"));
        yield return Element("table", ClassAttribute("ui definition table"),
            Element("tbody", NoAttributes, AListModule.bind<FSharpOption<FileOpenInfo>, DomNode<Message>>(new FilePathRow(info), m._file_)));

        yield return Element("h4", ClassAttribute("ui horizontal divider header"), Text("Underlying data"));
        yield return Element("table", ClassAttribute("ui definition table"),
            Element("tbody", NoAttributes, AListModule.bind<FSharpOption<FileOpenInfo>, DomNode<Message>>(new StoreInfoRows(m), m._file_)));

        yield return Element("h4", ClassAttribute("ui horizontal divider header"), Text("Collaboration via BellaRel"));
        yield return Element("table", ClassAttribute("ui definition table"),
            Element("tbody", NoAttributes, AListModule.bind<FSharpOption<FileOpenInfo>, DomNode<Message>>(new BellaRelSection(m), m._file_)));
    }

    /// <summary>
    /// Mapping function used for the modal's header text.
    /// </summary>
    internal sealed class SettingsTitle : FSharpFunc<FSharpOption<FileOpenInfo>, string> {
        internal static readonly SettingsTitle Instance = new SettingsTitle();

        /// <summary>
        /// The title shows only the file name from projectPath and is empty while no file is open.
        /// </summary>
        public override string Invoke(FSharpOption<FileOpenInfo> file) {
            if (file == null) {
                return "";
            }
            // Path.GetFileName drops the directories, so a projectPath of "dir/scan.proj" gives
            // "Settings for 'scan.proj'".
            return PrintfModule.PrintFormatToStringThen<FSharpFunc<string, string>>(new PrintfFormat<FSharpFunc<string, string>, Unit, string, string, string>("Settings for '%s'")).Invoke(Path.GetFileName(file.Value.projectPath));
        }
    }

    internal sealed class InfoFileLabel : FSharpFunc<FSharpOption<FileOpenInfo>, string> {
        internal static readonly InfoFileLabel Instance = new InfoFileLabel();

        /// <summary>
        /// Unlike the title, this label keeps the full projectPath.
        /// </summary>
        public override string Invoke(FSharpOption<FileOpenInfo> file) {
            if (file == null) {
                return "";
            }
            // Keeps the directories, so the same path gives "Info File: 'dir/scan.proj'".
            return PrintfModule.PrintFormatToStringThen<FSharpFunc<string, string>>(new PrintfFormat<FSharpFunc<string, string>, Unit, string, string, string>("Info File: '%s'")).Invoke(file.Value.projectPath);
        }
    }

    /// <summary>
    /// Produces the rows of the metadata table for one value of _file_.
    /// </summary>
    internal sealed class FilePathRow : FSharpFunc<FSharpOption<FileOpenInfo>, IAdaptiveIndexList<DomNode<Message>>> {
        private readonly IAdaptiveValue<string> info;

        internal FilePathRow(IAdaptiveValue<string> info) {
            this.info = info;
        }

        public override IAdaptiveIndexList<DomNode<Message>> Invoke(FSharpOption<FileOpenInfo> f) {
            IAdaptiveIndexList<DomNode<Message>> pathRow = AListModule.single<DomNode<Message>>(Row(ClassAttribute("two wide column"), "File path:", Text(info)));
            IAdaptiveIndexList<DomNode<Message>> details;
            // The created and annotations rows are added only when a file is open and its project
            // has data info. Otherwise only the path row remains.
            if (f == null || f.Value.project.DataInfo == null) {
                details = AListModule.empty<DomNode<Message>>();
            } else {
                details = FileInfoRows(f.Value, null);
            }
            return AListModule.append<DomNode<Message>>(pathRow, details);
        }
    }

    /// <summary>
    /// Click callback for the locate button. It shows a dialog filtered to *.store files and turns
    /// the result into a message.
    /// </summary>
    internal sealed class LocateStoreAction : FSharpFunc<Unit, Message> {
        internal static readonly LocateStoreAction Instance = new LocateStoreAction();

        public override Message Invoke(Unit unitVar) {
            FSharpOption<string> match = Helpers.FileDialog.openDialog("Velvilio Volume (*.store)|*.store");
            // When openDialog returns None, Nop is sent so the update step receives a message that
            // asks for nothing.
            if (match == null) {
                return Message.Nop;
            }
            return Message.NewLocateStore(match.Value);
        }
    }

    /// <summary>
    /// Yields the store path as text, or "" when either the file or its storePath is None.
    /// </summary>
    internal sealed class PathOrEmpty : FSharpFunc<FSharpOption<FileOpenInfo>, string> {
        internal static readonly PathOrEmpty Instance = new PathOrEmpty();

        public override string Invoke(FSharpOption<FileOpenInfo> file) {
            if (file == null) {
                return "";
            }
            FSharpOption<string> option = file.Value.storePath;
            if (option == null) {
                return "";
            }
            return option.Value;
        }
    }

    /// <summary>
    /// Produces the rows of the underlying-data table, reading store information from disk each
    /// time _file_ changes.
    /// </summary>
    internal sealed class StoreInfoRows : FSharpFunc<FSharpOption<FileOpenInfo>, IAdaptiveIndexList<DomNode<Message>>> {
        private readonly AdaptiveModel Model;

        internal StoreInfoRows(AdaptiveModel m) {
            Model = m;
        }

        public override IAdaptiveIndexList<DomNode<Message>> Invoke(FSharpOption<FileOpenInfo> f) {
            FSharpOption<VolumeStoreInfo> storeInfo = null;
            // storeInfo stays None when no file is open, when there is no store path, or when
            // TryOfFile returns None. All three cases show the locate button.
            if (f != null && f.Value.storePath != null) {
                storeInfo = VolumeStoreInfo.TryOfFile(f.Value.storePath.Value);
            }
            // The path or button cells are materialised into an array and placed in one tr.
            IAdaptiveIndexList<DomNode<Message>> pathRow = AListModule.single<DomNode<Message>>(Element("tr", NoAttributes, VolumeInfoRows(Model, storeInfo).ToArray()));
            IAdaptiveIndexList<DomNode<Message>> dimensionRows = storeInfo == null
                ? AListModule.empty<DomNode<Message>>()
                : VolumeDimensionRows(storeInfo, null);
            return AListModule.append<DomNode<Message>>(pathRow, dimensionRows);
        }
    }

    /// <summary>
    /// Click callback that always yields ToggleBellaRelEnabled; the flag itself is flipped wherever
    /// that message is handled.
    /// </summary>
    internal sealed class ToggleBellaRelHandler : FSharpFunc<Unit, Message> {
        internal static readonly ToggleBellaRelHandler Instance = new ToggleBellaRelHandler();

        public override Message Invoke(Unit unitVar) {
            return Message.ToggleBellaRelEnabled;
        }
    }

    /// <summary>
    /// Returns a whole adaptive map rather than a string so it can be bound over _bellaRel_ and
    /// unioned with the click handler.
    /// </summary>
    internal sealed class BellaRelButtonClass : FSharpFunc<BellaRel, IAdaptiveHashMap<string, AttributeValue<Message>>> {
        internal static readonly BellaRelButtonClass Instance = new BellaRelButtonClass();

        /// <summary>
        /// The class string is chosen by the bellaRelMode flag, green when it is set and red otherwise.
        /// </summary>
        public override IAdaptiveHashMap<string, AttributeValue<Message>> Invoke(BellaRel v) {
            if (v.bellaRelMode) {
                return AMapModule.single<string, AttributeValue<Message>>("class", AttributeValue<Message>.NewString("ui green button"));
            }
            return AMapModule.single<string, AttributeValue<Message>>("class", AttributeValue<Message>.NewString("ui red button"));
        }
    }

    /// <summary>
    /// Gives the button label: "enabled" when bellaRelMode is set, "disabled" otherwise.
    /// </summary>
    internal sealed class BellaRelStateText : FSharpFunc<BellaRel, string> {
        internal static readonly BellaRelStateText Instance = new BellaRelStateText();

        public override string Invoke(BellaRel v) {
            if (v.bellaRelMode) {
                return "enabled";
            }
            return "disabled";
        }
    }

    internal sealed class BellaRelSection : FSharpFunc<FSharpOption<FileOpenInfo>, IAdaptiveIndexList<DomNode<Message>>> {
        private readonly AdaptiveModel Model;

        internal BellaRelSection(AdaptiveModel m) {
            Model = m;
        }

        /// <summary>
        /// The file argument is not read. The connection and user rows are fixed text, and only the
        /// toggle button follows the model.
        /// </summary>
        public override IAdaptiveIndexList<DomNode<Message>> Invoke(FSharpOption<FileOpenInfo> file) {
            IAdaptiveIndexList<DomNode<Message>> connectionRow = AListModule.single<DomNode<Message>>(Row(ClassAttribute("two wide column"), "BellaRel connection", Text("https://collab.example")));
            IAdaptiveIndexList<DomNode<Message>> userRow = AListModule.single<DomNode<Message>>(Row(NoAttributes, "User", Text("demo-user")));
            // The button sequence is materialised so Row can take it as its value cells.
            IAdaptiveIndexList<DomNode<Message>> statusRow = AListModule.single<DomNode<Message>>(Row(NoAttributes, "Collaboration", BellaRelToggleButton(Model).ToArray()));
            return AListModule.append<DomNode<Message>>(connectionRow, AListModule.append<DomNode<Message>>(userRow, statusRow));
        }
    }

    /// <summary>
    /// Click callback that always yields the LoadFile message.
    /// </summary>
    internal sealed class LoadFileHandler : FSharpFunc<Unit, Message> {
        internal static readonly LoadFileHandler Instance = new LoadFileHandler();

        public override Message Invoke(Unit unitVar) {
            return Message.LoadFile;
        }
    }

    /// <summary>
    /// Builds the whole modal body for one value of _file_: close icon, header, content and
    /// actions, in that order.
    /// </summary>
    internal sealed class FileOpenHeaderRows : FSharpFunc<FSharpOption<FileOpenInfo>, IAdaptiveIndexList<DomNode<Message>>> {
        private readonly AdaptiveModel Model;

        internal FileOpenHeaderRows(AdaptiveModel m) {
            Model = m;
        }

        public override IAdaptiveIndexList<DomNode<Message>> Invoke(FSharpOption<FileOpenInfo> f) {
            IAdaptiveIndexList<DomNode<Message>> closeIcon = AListModule.single<DomNode<Message>>(Element("i", ClassAttribute("close icon")));
            // The header maps _file_ again rather than using f, giving an adaptive text node
            // inside the bound list.
            IAdaptiveIndexList<DomNode<Message>> header = AListModule.single<DomNode<Message>>(Element("div", ClassAttribute("header"), Text(AValModule.map<FSharpOption<FileOpenInfo>, string>(SettingsTitle.Instance, Model._file_))));
            IAdaptiveIndexList<DomNode<Message>> content = AListModule.single<DomNode<Message>>(Element("div", ClassAttribute("content"), MetadataRows(Model).ToArray()));
            IAdaptiveIndexList<DomNode<Message>> actions;
            // The action set has three cases: no file open, a file whose storePath is None, and a
            // file with a store path.
            if (f == null) {
                actions = NoFileActions(null);
            } else if (f.Value.storePath == null) {
                actions = StoreMissingActions(null);
            } else {
                actions = LoadActions(null);
            }
            // The nested appends keep the close icon first and the actions last, in the order the
            // modal lays them out.
            return AListModule.append<DomNode<Message>>(closeIcon, AListModule.append<DomNode<Message>>(header, AListModule.append<DomNode<Message>>(content, actions)));
        }
    }
}
