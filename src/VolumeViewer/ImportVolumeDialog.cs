/*
 * Runs the volume import dialog in the Elm style: `update` turns each `ImportMessage` into a new
 * immutable `ImportModel`, and `view` builds the adaptive DOM from the matching `AdaptiveModel`.
 * The user picks a source (a folder of images or a raw file) and the metadata is read from it. For
 * raw files of unknown size the user types the dimensions. After an output file is chosen,
 * `StartImport` runs `ImportVolumeStore` on a new thread. That thread posts `Progress` messages
 * back through the shared `emit` reference and ends with `Finished`. The view shows numbered
 * steps, each one only once the state needed for it exists.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Aardvark.Base;
using Aardvark.UI;
using Aardvark.UI.Primitives;
using Aardvark.Volumes;
using FSharp.Data.Adaptive;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace VolumeViewer
{
    public static partial class ImportVolumeDialog
    {
        /// <summary>
        /// Recomputes the volume info for a raw file from the size the user typed, and returns the
        /// model unchanged for any other source. If `tryOfFileWithSize` gives None, the model is
        /// returned as is, so the previous `volumeInfoOption` stays in place rather than being
        /// cleared.
        /// </summary>
        public static ImportModel applyManualDimension(ImportModel m)
        {
            if (m.sourceOption != null && m.sourceOption.Value is VolumeSource.RawFile rawFile)
            {
                var info = VolumeInfoModule.tryOfFileWithSize(m.customSizeValue, new FileInfo(rawFile.Item));
                if (info == null)
                    return m;
                // The `ImportModel` constructor is positional: source, volume info, output file,
                // progress, completed, custom size, imported flag, thread pool. Every copy in this
                // file keeps that order and swaps out just one or two slots.
                return new ImportModel(m.sourceOption, FSharpOption<Aardvark.Volumes.VolumeInfo>.Some(info.Value), m.outputFileOption, m.progressOption, m.completedOption, m.customSizeValue, m.importedFlag, m.threadPool);
            }
            return m;
        }

        /// <summary>
        /// Pure reducer over the current model. Each case copies `m` with the changed fields, and
        /// any tag not listed falls through and returns `m` unchanged. `emit` is used only by the
        /// import thread that `StartImport` launches.
        /// </summary>
        public static ImportModel update(FSharpRef<FSharpFunc<Message, Unit>> emit, ImportMessage msg, ImportModel m)
        {
            switch (msg.Tag)
            {
                case ImportMessage.Tags.OpenDirectory:
                {
                    var folder = ((ImportMessage.OpenDirectory)msg).Item;
                    // A cancelled dialog produces None, which shows up here as null, so the
                    // current selection is kept.
                    if (folder == null)
                        return m;
                    // A folder becomes an image-stack source. If no volume info can be read from
                    // its matching images, the source is still set, so step 2 of the view appears
                    // but has no rows.
                    return new ImportModel(
                        FSharpOption<VolumeSource>.Some(VolumeSource.NewImageStack(folder.Value)),
                        VolumeInfoModule.tryOfFolder(folder.Value, VolumeInfoModule.ImageFilePattern),
                        m.outputFileOption, m.progressOption, m.completedOption, m.customSizeValue, m.importedFlag, m.threadPool);
                }

                case ImportMessage.Tags.OpenFile:
                {
                    var file = ((ImportMessage.OpenFile)msg).Item;
                    if (file == null)
                        return m;
                    // A raw file becomes the source, and its info comes from the file alone. When
                    // that gives None, the view falls back to manual size inputs, whose changes go
                    // through `applyManualDimension`.
                    return new ImportModel(
                        FSharpOption<VolumeSource>.Some(VolumeSource.NewRawFile(file.Value)),
                        VolumeInfoModule.tryOfFileInfo(new FileInfo(file.Value)),
                        m.outputFileOption, m.progressOption, m.completedOption, m.customSizeValue, m.importedFlag, m.threadPool);
                }

                case ImportMessage.Tags.SetOutputFile:
                {
                    var outputFile = ((ImportMessage.SetOutputFile)msg).Item;
                    if (outputFile == null)
                        return m;
                    return new ImportModel(m.sourceOption, m.volumeInfoOption, FSharpOption<string>.Some(outputFile.Value), m.progressOption, m.completedOption, m.customSizeValue, m.importedFlag, m.threadPool);
                }

                case ImportMessage.Tags.Progress:
                {
                    // `p` is a fraction, with 0.0 at the start and 1.0 when done. The view
                    // multiplies it by 100 for display.
                    var p = ((ImportMessage.Progress)msg).Item;
                    return new ImportModel(m.sourceOption, m.volumeInfoOption, m.outputFileOption, FSharpOption<double>.Some(p), m.completedOption, m.customSizeValue, m.importedFlag, m.threadPool);
                }

                case ImportMessage.Tags.StartImport:
                {
                    // The delayed proclist first switches to a new thread and only then calls
                    // `ImportVolumeStore`, so the store is built off the update loop. It captures
                    // `m` as it is now, which means the source, info and output file in force at
                    // the moment of the click.
                    var importProc = ProcListModule.delay(FuncConvert.FromFunc<Unit, ProcList<ImportMessage, Unit>>(_ =>
                        ProcListModule.bind(FuncConvert.FromFunc<Unit, ProcList<ImportMessage, Unit>>(__ => ImportVolumeStore(emit, m)), Proc.SwitchToNewThread())));
                    // The started pool takes the place of `m.threadPool`, and the other fields are
                    // copied unchanged.
                    return new ImportModel(m.sourceOption, m.volumeInfoOption, m.outputFileOption, m.progressOption, m.completedOption, m.customSizeValue, m.importedFlag,
                        ThreadPoolModule.start(importProc, ThreadPool<ImportMessage>.Empty));
                }

                case ImportMessage.Tags.Finished:
                    // Forces the progress to 1.0 and sets the imported flag. That flag switches
                    // the dialog's action bar to `ImportedActions`.
                    return new ImportModel(m.sourceOption, m.volumeInfoOption, m.outputFileOption, FSharpOption<double>.Some(1.0), m.completedOption, m.customSizeValue, true, m.threadPool);

                case ImportMessage.Tags.Reset:
                    return ImportModelModule.initial;

                case ImportMessage.Tags.SetSizeX:
                {
                    var x = ((ImportMessage.SetSizeX)msg).Item;
                    // Replaces one size component and keeps the other two. For example, a custom
                    // size of (0,256,256) with SetSizeX 512 gives (512,256,256), which
                    // `applyManualDimension` then tries against the raw file. The Y and Z cases
                    // below work the same way.
                    return applyManualDimension(new ImportModel(m.sourceOption, m.volumeInfoOption, m.outputFileOption, m.progressOption, m.completedOption, new V3i(x, m.customSizeValue.Y, m.customSizeValue.Z), m.importedFlag, m.threadPool));
                }

                case ImportMessage.Tags.SetSizeY:
                {
                    var y = ((ImportMessage.SetSizeY)msg).Item;
                    return applyManualDimension(new ImportModel(m.sourceOption, m.volumeInfoOption, m.outputFileOption, m.progressOption, m.completedOption, new V3i(m.customSizeValue.X, y, m.customSizeValue.Z), m.importedFlag, m.threadPool));
                }

                case ImportMessage.Tags.SetSizeZ:
                {
                    var z = ((ImportMessage.SetSizeZ)msg).Item;
                    return applyManualDimension(new ImportModel(m.sourceOption, m.volumeInfoOption, m.outputFileOption, m.progressOption, m.completedOption, new V3i(m.customSizeValue.X, m.customSizeValue.Y, z), m.importedFlag, m.threadPool));
                }
            }
            return m;
        }

        /// <summary>
        /// Builds the volume store and yields a single `Finished` message. If the output file or
        /// the volume info is None, it yields nothing and no progress is reported.
        /// </summary>
        private static ProcList<ImportMessage, Unit> ImportVolumeStore(FSharpRef<FSharpFunc<Message, Unit>> emit, ImportModel m)
        {
            if (m.outputFileOption != null && m.volumeInfoOption != null)
            {
                var info = m.volumeInfoOption.Value;
                var file = m.outputFileOption.Value;
                // Progress is posted straight through `emit` instead of being yielded by the
                // proclist, so the bar shows 0 before `VolumeStore.Create` starts.
                emit.Value.Invoke(Message.NewImportMessage(ImportMessage.NewProgress(0.0)));

                // Callback that `VolumeStore.Create` uses to report progress. Each report waits 20
                // ms before emitting and 200 ms after, so one call blocks the caller for at least
                // 220 ms.
                var reportProgress = FuncConvert.FromFunc<double, Unit>(p =>
                {
                    Thread.Sleep(20);
                    emit.Value.Invoke(Message.NewImportMessage(ImportMessage.NewProgress(p)));
                    Thread.Sleep(200);
                    return null;
                });

                // `V3i.III * 128` gives (128,128,128). The other option values are passed through
                // to `VolumeStore.Create` as they stand.
                var store = VolumeStore.Create(file, info,
                    FSharpOption<bool>.Some(true),
                    FSharpOption<V3i>.Some(V3i.III * 128),
                    FSharpOption<int>.Some(2),
                    FSharpOption<bool>.Some(false),
                    FSharpOption<bool>.Some(false),
                    FSharpOption<bool>.Some(true),
                    FSharpOption<FSharpFunc<double, Unit>>.Some(reportProgress));

                // Once the store has been created, `Finished` is the proclist's only message.
                return VolumeStoreUtils.UsingList<VolumeStore, ImportMessage, Unit>(
                    FSharp.Data.Adaptive.ProcListBuilderModule.proclist,
                    store,
                    FuncConvert.FromFunc<VolumeStore, ProcList<ImportMessage, Unit>>(_ => ProcListModule.single<ImportMessage, Unit>(ImportMessage.Finished)));
            }
            return ProcList<ImportMessage, Unit>.Empty;
        }

        /// <summary>
        /// Builds a progress bar driven by the jQuery `.progress` plugin. The value channel sends
        /// the option to the browser, the element is hidden while the value is None, and `name` is
        /// shown as the label text.
        /// </summary>
        public static DomNode<nodeMsg> progress<msg, nodeMsg>(FSharpFunc<Unit, msg> cancel, IAdaptiveValue<string> name, IAdaptiveValue<FSharpOption<double>> value)
        {
            // Two boot statements joined by ';'. `__ID__` refers to this element's id. A Some
            // value arrives as an object with a `Some` field, so 0.42 is drawn as 42 percent, and
            // None resets the bar to 0.
            var boot = string.Join(";", new[]
            {
                "$('#__ID__').progress({ autoSuccess: false });",
                "value.onmessage = function(v) { if(v) { $('#__ID__').progress({ autoSuccess: false, percent: 100.0 * v.Some }); } else { $('#__ID__').progress({ autoSuccess: false, percent: 0.0 }); } };"
            });

            // True exactly while there is no progress value. Through `onlyWhen` this adds
            // `display: none`.
            var hidden = AValModule.map(FuncConvert.FromFunc<FSharpOption<double>, bool>(option => option == null), value);
            var attributes = AttributeMap.ofSeqCond<nodeMsg>(new[]
            {
                Events.always<nodeMsg>("class", AttributeValue<nodeMsg>.NewString("ui inverted indicating progress")),
                Events.onlyWhen<nodeMsg>(hidden, "style", AttributeValue<nodeMsg>.NewString("display: none"))
            });

            var channels = ListModule.OfArray(new[]
            {
                Tuple.Create("value", Aardvark.UI.ChannelThings.channel<FSharpOption<double>>(value))
            });

            var bar = Element("div", Attributes(StringAttribute<nodeMsg>("class", "bar")));
            var label = Element("div",
                Attributes(
                    StringAttribute<nodeMsg>("class", "label"),
                    StringAttribute<nodeMsg>("style", "user-select: none; cursor: default; color: rgba(0, 0, 0, 0.9); font-weight: normal")),
                new TextNode<nodeMsg>("span", null, Attributes<nodeMsg>(), name));

            // The channel is named "value", which matches the `value.onmessage` handler in the
            // boot script.
            return Aardvark.UI.HigherOrderTags.onBootChannels<nodeMsg>(channels, boot, Element("div", attributes, bar, label));
        }

        /// <summary>
        /// Metadata rows for a raw file whose size is known. Only `UShortGray` counts as supported;
        /// any other format is shown in red with ", not supported" after its name.
        /// </summary>
        internal static IAdaptiveIndexList<DomNode<Message>> RawVolumeRows(V3i size, PixFormat format, string file)
        {
            var supported = format.Equals(PixFormat.UShortGray);
            var formatAttributes = supported
                ? Attributes<Message>()
                : Attributes(StringAttribute<Message>("style", "color: red"));
            var formatText = supported
                ? formatToString(format)
                : $"{formatToString(format)}, not supported";

            return AListModule.ofArray(new[]
            {
                Row(Cell(TextSpan<Message>("Raw file: ")), Cell(TextSpan<Message>(file))),
                Row(Cell(TextSpan<Message>("Voxel resolution: ")), Cell(TextSpan<Message>($"{size.X} x {size.Y} x {size.Z}"))),
                Row(Cell(TextSpan<Message>("Format: ")), Element("td", formatAttributes, TextSpan<Message>(formatText)))
            });
        }

        /// <summary>
        /// Rows shown when a raw file is selected but its size could not be found. There is one
        /// integer input for each axis, limited to 0..16184. Each input shows its component of
        /// `customSize` and sends the matching SetSize message.
        /// </summary>
        internal static IAdaptiveIndexList<DomNode<Message>> RawUnknownDimensionRows(AdaptiveModel m, string file)
        {
            var customSize = m.importModel.customSize;
            return AListModule.ofArray(new[]
            {
                Row(
                    Element("td", Attributes(StringAttribute<Message>("style", "color:red")), TextSpan<Message>("Raw file (unknown voxel dimensions): ")),
                    Cell(TextSpan<Message>(file))),
                Row(
                    Cell(TextSpan<Message>("Manually specify resolution: ")),
                    Cell(
                        Simple.integerInput<Message>("Size X", 0, 16184,
                            FuncConvert.FromFunc<int, Message>(x => Message.NewImportMessage(ImportMessage.NewSetSizeX(x))),
                            AValModule.map(FuncConvert.FromFunc<V3i, int>(v => v.X), customSize)),
                        Simple.integerInput<Message>("Size Y", 0, 16184,
                            FuncConvert.FromFunc<int, Message>(x => Message.NewImportMessage(ImportMessage.NewSetSizeY(x))),
                            AValModule.map(FuncConvert.FromFunc<V3i, int>(v => v.Y), customSize)),
                        Simple.integerInput<Message>("Size Z", 0, 16184,
                            FuncConvert.FromFunc<int, Message>(x => Message.NewImportMessage(ImportMessage.NewSetSizeZ(x))),
                            AValModule.map(FuncConvert.FromFunc<V3i, int>(v => v.Z), customSize))))
            });
        }

        /// <summary>
        /// Metadata rows for an image stack. The source shown is the directory of `files[0]`, so
        /// the array needs at least one entry; an empty array throws here.
        /// </summary>
        internal static IAdaptiveIndexList<DomNode<Message>> SliceVolumeRows(V3i size, PixFormat format, string[] files)
        {
            return AListModule.ofArray(new[]
            {
                Row(Cell(TextSpan<Message>("Raw file: ")), Cell(TextSpan<Message>(Path.GetDirectoryName(files[0])))),
                Row(Cell(TextSpan<Message>("Voxel resolution: ")), Cell(TextSpan<Message>($"{size.X} x {size.Y} x {size.Z}"))),
                Row(Cell(TextSpan<Message>("Format: ")), Cell(TextSpan<Message>(formatToString(format))))
            });
        }

        public static DomNode<Message> view(AdaptiveModel m)
        {
            // The metadata step is shown as soon as a source is chosen or volume info exists. This
            // covers a raw file whose info could not be read.
            var showMetadata = AValModule.map2(
                FuncConvert.FromFunc<FSharpOption<Aardvark.Volumes.VolumeInfo>, FSharpOption<VolumeSource>, bool>((info, source) => info != null || source != null),
                m.importModel.volumeInfo,
                m.importModel.source);

            // Root of a chain of binds (`MetadataBinder`, then `ReadyToImportBinder`, then
            // `ContentBuilder`). Each bind adds one adaptive value as a plain argument, and the
            // inner content is rebuilt whenever any of those values changes.
            return Element("div",
                Attributes(StringAttribute<Message>("class", "ui modal importModal")),
                AListModule.bind(FuncConvert.FromFunc<bool, IAdaptiveIndexList<DomNode<Message>>>(show => MetadataBinder(m, show)), showMetadata));
        }

        private static IAdaptiveIndexList<DomNode<Message>> MetadataBinder(AdaptiveModel m, bool showMetadata)
        {
            // Import can start only when both volume info and an output file are present.
            var readyToImport = AValModule.map2(
                FuncConvert.FromFunc<FSharpOption<Aardvark.Volumes.VolumeInfo>, FSharpOption<string>, bool>((info, outputFile) => info != null && outputFile != null),
                m.importModel.volumeInfo,
                m.importModel.outputFile);

            return AListModule.bind(FuncConvert.FromFunc<bool, IAdaptiveIndexList<DomNode<Message>>>(ready => ReadyToImportBinder(m, showMetadata, ready)), readyToImport);
        }

        private static IAdaptiveIndexList<DomNode<Message>> ReadyToImportBinder(AdaptiveModel m, bool showMetadata, bool readyToImport)
        {
            return AListModule.bind(
                FuncConvert.FromFunc<FSharpOption<Aardvark.Volumes.VolumeInfo>, IAdaptiveIndexList<DomNode<Message>>>(info => ContentBuilder(m, showMetadata, readyToImport, info)),
                m.importModel.volumeInfo);
        }

        /// <summary>
        /// Assembles the modal from three parts in order: header, content, then actions. The body
        /// iterator runs to the end right away through `ToArray`, using the bound values passed in.
        /// </summary>
        private static IAdaptiveIndexList<DomNode<Message>> ContentBuilder(AdaptiveModel m, bool showMetadata, bool readyToImport, FSharpOption<Aardvark.Volumes.VolumeInfo> info)
        {
            var header = AListModule.single(Element("div", Attributes(StringAttribute<Message>("class", "header")), TextSpan<Message>("Import CT Data")));
            var content = AListModule.single(Element("div", Attributes(StringAttribute<Message>("class", "content")), ImportDialogBodySequence(m, showMetadata, readyToImport, info).ToArray()));
            // The action bar is bound separately, so only that part changes when the imported flag
            // flips.
            var actions = AListModule.bind(FuncConvert.FromFunc<bool, IAdaptiveIndexList<DomNode<Message>>>(imported => ImportedActionsBuilder(m, imported)), m.importModel.imported);
            return AListModule.append(header, AListModule.append(content, actions));
        }

        private static IAdaptiveIndexList<DomNode<Message>> ImportedActionsBuilder(AdaptiveModel m, bool imported)
        {
            // After a successful import, the Cancel/Open bar from `ActionsSequence` is replaced.
            if (imported)
                return ImportedActions();

            return AListModule.single(Element("div", Attributes(StringAttribute<Message>("class", "actions")), ActionsSequence(m).ToArray()));
        }

        /// <summary>
        /// Yields the dialog's numbered steps in order. The body stops early at the first step
        /// whose precondition fails: metadata needs `showMetadata`, output needs `info`, and import
        /// needs `readyToImport`.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<DomNode<Message>> ImportDialogBodySequence(AdaptiveModel m, bool showMetadata, bool readyToImport, FSharpOption<Aardvark.Volumes.VolumeInfo> info)
        {
            yield return DividerHeader("1. Data Source");

            yield return Element("div", Attributes(StringAttribute<Message>("class", "ui segment")),
                Element("div", Attributes(StringAttribute<Message>("class", "ui two column very relaxed grid")),
                    Element("div", Attributes(StringAttribute<Message>("class", "ui vertical divider")), TextSpan<Message>("or")),
                    Element("div", Attributes(StringAttribute<Message>("class", "column")),
                        Element("button",
                            Attributes(
                                StringAttribute<Message>("class", "ui small button"),
                                StringAttribute<Message>("tabindex", "-1"),
                                Events.onClick<Message>(FuncConvert.FromFunc<Unit, Message>(_ => Message.NewImportMessage(ImportMessage.NewOpenDirectory(Helpers.FileDialog.openFolder()))))),
                            TextSpan<Message>("Open folder (image stack)"))),
                    Element("div", Attributes(StringAttribute<Message>("class", "column")),
                        Element("button",
                            Attributes(
                                StringAttribute<Message>("class", "ui small button"),
                                StringAttribute<Message>("tabindex", "-1"),
                                Events.onClick<Message>(FuncConvert.FromFunc<Unit, Message>(_ => Message.NewImportMessage(ImportMessage.NewOpenFile(Helpers.FileDialog.openDialog("raw volume (*.raw)|*.raw|All files (*.*)|*.*")))))),
                            TextSpan<Message>("Open raw file")))));

            if (!showMetadata)
                yield break;

            yield return DividerHeader("2. Check Metadata");

            // The rows are bound to `volumeInfo` again inside the table, so they can change
            // without the steps around them being rebuilt.
            yield return Element("table", Attributes(StringAttribute<Message>("class", "ui definition table")),
                Element("tbody", Attributes<Message>(),
                    AListModule.bind(
                        FuncConvert.FromFunc<FSharpOption<Aardvark.Volumes.VolumeInfo>, IAdaptiveIndexList<DomNode<Message>>>(volumeInfo => VolumeInfoRowsBuilder(m, volumeInfo)),
                        m.importModel.volumeInfo)));

            // Without volume info, an output file cannot be chosen. A raw file of unknown size
            // stops here until valid dimensions are entered.
            if (info == null)
                yield break;

            yield return DividerHeader("3. Set output file:");

            yield return Element("button",
                Attributes(
                    StringAttribute<Message>("class", "ui small button"),
                    StringAttribute<Message>("tabindex", "-1"),
                    Events.onClick<Message>(FuncConvert.FromFunc<Unit, Message>(_ => Message.NewImportMessage(ImportMessage.NewSetOutputFile(Helpers.FileDialog.openSaveDialog("Velvilio Volume Store (*.store)|*.store")))))),
                TextSpan<Message>("Set output file"));

            yield return new VoidNode<Message>("br", null, Attributes<Message>());

            // Shows the chosen path, or an empty string when none has been set.
            yield return new TextNode<Message>("span", null, Attributes<Message>(),
                AValModule.map(
                    FuncConvert.FromFunc<FSharpOption<string>, string>(outputFile => outputFile != null ? $"output file path: {outputFile.Value}" : ""),
                    m.importModel.outputFile));

            if (!readyToImport)
                yield break;

            yield return DividerHeader("4. Import");

            var startClick = Events.onClick<Message>(FuncConvert.FromFunc<Unit, Message>(_ => Message.NewImportMessage(ImportMessage.StartImport)));
            // Merges the fixed class and click handler with a style entry that depends on
            // progress. As soon as progress is Some, starting with the 0.0 sent at the beginning
            // of the import, the Start button is hidden.
            var startAttributes = new AttributeMap<Message>(
                AMapModule.union(
                    AMapModule.single("class", AttributeValue<Message>.NewString("ui small button")),
                    AMapModule.union(
                        AMapModule.single(startClick.Item1, startClick.Item2),
                        AMapModule.bind(
                            FuncConvert.FromFunc<FSharpOption<double>, IAdaptiveHashMap<string, AttributeValue<Message>>>(p =>
                                p == null
                                    ? AMapModule.empty<string, AttributeValue<Message>>()
                                    : AMapModule.single("style", AttributeValue<Message>.NewString("display:none"))),
                            m.importModel.progress))));

            yield return Element("button", startAttributes, TextSpan<Message>("Start Import"));

            // Formats the fraction as a percentage with six decimals using the invariant culture,
            // for example 0.25 becomes "25.000000%". None gives an empty label.
            var percent = AValModule.map(
                FuncConvert.FromFunc<FSharpOption<double>, string>(p =>
                    p != null ? (p.Value * 100.0).ToString("F6", CultureInfo.InvariantCulture) + "%" : ""),
                m.importModel.progress);

            // The formatted percent string is passed as the bar's label, and the raw progress
            // option drives the bar's fill.
            yield return progress<Message, Message>(FuncConvert.FromFunc<Unit, Message>(_ => Message.Nop), percent, m.importModel.progress);
        }

        private static IAdaptiveIndexList<DomNode<Message>> VolumeInfoRowsBuilder(AdaptiveModel m, FSharpOption<Aardvark.Volumes.VolumeInfo> volumeInfo)
        {
            return AListModule.bind(
                FuncConvert.FromFunc<FSharpOption<VolumeSource>, IAdaptiveIndexList<DomNode<Message>>>(source => SourceRowsBuilder(m, volumeInfo, source)),
                m.importModel.source);
        }

        /// <summary>
        /// Picks the metadata rows in this order: known info by data kind (raw or slices), then a
        /// raw source without info (manual size inputs), and otherwise nothing. A spacer row always
        /// comes first.
        /// </summary>
        private static IAdaptiveIndexList<DomNode<Message>> SourceRowsBuilder(AdaptiveModel m, FSharpOption<Aardvark.Volumes.VolumeInfo> volumeInfo, FSharpOption<VolumeSource> source)
        {
            var spacer = AListModule.single(Row(
                Element("td", Attributes(StringAttribute<Message>("class", "two wide column"))),
                Cell()));

            IAdaptiveIndexList<DomNode<Message>> rows;
            if (volumeInfo != null)
            {
                // Any data-source kind other than Raw or Slices gives no rows after the spacer.
                switch (volumeInfo.Value.Source)
                {
                    case VolumeDataSource.Raw raw:
                        rows = RawVolumeRows(volumeInfo.Value.Size, volumeInfo.Value.Format, raw.Item);
                        break;
                    case VolumeDataSource.Slices slices:
                        rows = SliceVolumeRows(volumeInfo.Value.Size, volumeInfo.Value.Format, slices.Item);
                        break;
                    default:
                        rows = AListModule.empty<DomNode<Message>>();
                        break;
                }
            }
            else if (source != null && source.Value is VolumeSource.RawFile rawFile)
            {
                rows = RawUnknownDimensionRows(m, rawFile.Item);
            }
            else
            {
                rows = AListModule.empty<DomNode<Message>>();
            }

            return AListModule.append(spacer, rows);
        }

        private static System.Collections.Generic.IEnumerable<DomNode<Message>> ActionsSequence(AdaptiveModel m)
        {
            // While an import is in progress, Cancel gets the `disabled` class. It is enabled
            // again only when progress goes back to None, for example after Reset.
            var cancelAttributes = new AttributeMap<Message>(
                AMapModule.bind(
                    FuncConvert.FromFunc<FSharpOption<double>, IAdaptiveHashMap<string, AttributeValue<Message>>>(p =>
                        p == null
                            ? AMapModule.single("class", AttributeValue<Message>.NewString("ui deny button"))
                            : AMapModule.single("class", AttributeValue<Message>.NewString("ui disabled deny button"))),
                    m.importModel.progress));

            yield return Element("div", cancelAttributes, TextSpan<Message>("Cancel"));

            // The Open button is built with the `disabled` class in every case here.
            yield return Element("div", Attributes(StringAttribute<Message>("class", "ui positive disabled right labeled icon button")),
                TextSpan<Message>("Open"),
                Element("i", Attributes(StringAttribute<Message>("class", "checkmark icon"))));
        }

        private static DomNode<Message> DividerHeader(string title) =>
            Element("h4", Attributes(StringAttribute<Message>("class", "ui horizontal divider header")), TextSpan<Message>(title));

        /// <summary>
        /// Wraps the given cells in a `tr` with no attributes. `Cell` does the same with `td`.
        /// </summary>
        private static DomNode<Message> Row(params DomNode<Message>[] cells) =>
            Element("tr", Attributes<Message>(), cells);

        private static DomNode<Message> Cell(params DomNode<Message>[] content) =>
            Element("td", Attributes<Message>(), content);

        private static Tuple<string, AttributeValue<T>> StringAttribute<T>(string name, string value) =>
            Tuple.Create(name, AttributeValue<T>.NewString(value));

        private static AttributeMap<T> Attributes<T>(params Tuple<string, AttributeValue<T>>[] attributes) =>
            AttributeMap.ofSeq<T>(attributes);

        /// <summary>
        /// The overload taking an adaptive list is used where the children change with the model.
        /// The params overload wraps a fixed array with `AListModule.ofArray`.
        /// </summary>
        private static DomNode<T> Element<T>(string tag, AttributeMap<T> attributes, IAdaptiveIndexList<DomNode<T>> children) =>
            new InnerNode<T>(tag, null, attributes, children);

        private static DomNode<T> Element<T>(string tag, AttributeMap<T> attributes, params DomNode<T>[] children) =>
            new InnerNode<T>(tag, null, attributes, AListModule.ofArray(children));

        /// <summary>
        /// A span whose text is constant. Adaptive text uses `TextNode` directly, as in the
        /// output-path and progress labels.
        /// </summary>
        private static DomNode<T> TextSpan<T>(string text) =>
            new TextNode<T>("span", null, Attributes<T>(), AValModule.constant(text));
    }
}
