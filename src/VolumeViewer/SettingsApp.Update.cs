/*
 * Implements the viewer's message handler: update takes the current Model and a Message, switches
 * on the message tag and returns a new Model. Model is not changed in place. Each case builds a
 * fresh Model through its positional constructor, copying every field and replacing only the ones
 * the message changes. ToggleMode, DeleteAnnotation and the transfer function cases pass that
 * model through applyProjectAndSync, while plain setters such as eye gap, subsampling or clipping
 * return it directly. Loading, saving, cursor placement and annotation work are handed to helpers
 * such as LoadProject, PlacePosition and SaveProject, and a few cases call update again with a
 * follow-up message. The file also builds the threshold transfer function, converts values to and
 * from the histogram range, and builds the transfer function view node.
 */
using System;
using FSharp.Data.Adaptive;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using VolumeBrowser;
using Aardvark.Base;
using Aardvark.UI;
using Velvilio.Volumes.Api;
using Aardvark.Volumes;
using App.Rendering;

namespace VolumeViewer
{
    public static partial class SettingsApp
    {
        /// <summary>
        /// Builds a three-point tent around thresholdValue and stores it as currentTransferCoords,
        /// leaving transferCoords untouched. The half-width is 15% of the current thresholdRange
        /// size. Both ends are clamped to [0,1] and carry 0.0 as their third value, and the peak
        /// carries 0.5. Example: size 0.4 and threshold 0.3 give points at 0.24, 0.3 and 0.36. With
        /// threshold 0.95, the right end is clamped from 1.01 to 1.0. The threshold itself is not
        /// clamped.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal static Model SetThresholdTransferFunction(Model _model, Microsoft.FSharp.Core.Unit unitVar)
        {
            FSharpList<Coord> transferFunction;
            var range = _model.rangesRef.Value.thresholdRange;
            double size = range.Size;
            double position = _model.thresholdValue;
            double leftX = position - 0.15 * size;
            Coord item = new Coord(Math.Max(0.0, leftX), C3f.White, 0.0);
            Coord item_ = new Coord(position, C3f.White, 0.5);
            double rightX = position + 0.15 * size;
            Coord item_1 = new Coord(Math.Min(1.0, rightX), C3f.White, 0.0);

            // Cons builds the list from the back, so the order is left end, peak, right end. The
            // positions ascend for any threshold in [0,1] and a non-negative range size.
            transferFunction = FSharpList<Coord>.Cons(item, FSharpList<Coord>.Cons(item_, FSharpList<Coord>.Cons(item_1, FSharpList<Coord>.Empty)));

            // Only currentTransferCoords changes. The constructor takes all 29 fields by position,
            // so any change to Model's field list must be mirrored in every such call in this
            // file, in the same order.
            return applyProjectAndSync(new Model(_model.shareData, _model.orbitState, _model.volumeInfos, _model.datasetLabels, _model.activeDataIndex, _model.dataInfo, _model.fileOpenInfo, _model.transferLists, _model.transferLabels, _model.transferSelection, _model.transferCoords, transferFunction, _model.rangesRef, _model.thresholdValue, _model.renderMode, _model.previousRenderMode, _model.eyeGap, _model.cameraStep, _model.sampleRate, _model.cameraKind, _model.cursorPosition, _model.hasSecondHit, _model.measurement, _model.annotationList, _model.selectedIndex, _model.clipState, _model.clipOffset, _model.interactionState, _model.importSource));
        }

        /// <summary>
        /// emit is a ref cell holding the message sink. Here it is only forwarded to
        /// ImportVolumeDialog.update and to the recursive update calls. Any tag not matched by a
        /// case falls through to default and returns the model unchanged.
        /// </summary>
        public static Model update(FSharpRef<FSharpFunc<Message, Microsoft.FSharp.Core.Unit>> emit, Model model, Message msg)
        {
            // Runs on every message before any case is chosen, including messages that end up
            // leaving the model as it was.
            closeSplash();

            switch (msg.Tag)
            {
                case Message.Tags.ImportMessage:
                {
                    var importMessage = ((Message.ImportMessage)msg).Item;
                    // The import dialog keeps its whole state in importSource, and only that field
                    // is replaced with the dialog's result. Nothing is synced here.
                    return new Model(model.shareData, model.orbitState, model.volumeInfos, model.datasetLabels, model.activeDataIndex, model.dataInfo, model.fileOpenInfo, model.transferLists, model.transferLabels, model.transferSelection, model.transferCoords, model.currentTransferCoords, model.rangesRef, model.thresholdValue, model.renderMode, model.previousRenderMode, model.eyeGap, model.cameraStep, model.sampleRate, model.cameraKind, model.cursorPosition, model.hasSecondHit, model.measurement, model.annotationList, model.selectedIndex, model.clipState, model.clipOffset, model.interactionState, ImportVolumeDialog.update(emit, importMessage, model.importSource));
                }

                case Message.Tags.ToggleMode:
                {
                    // Any mode other than Dvr, not only Iso, becomes Dvr. previousRenderMode is
                    // carried over unchanged, so IsoDone still sees whatever was stored before.
                    VolumeRenderMode renderMode = model.renderMode == VolumeRenderMode.Dvr ? VolumeRenderMode.Iso : VolumeRenderMode.Dvr;
                    return applyProjectAndSync(new Model(model.shareData, model.orbitState, model.volumeInfos, model.datasetLabels, model.activeDataIndex, model.dataInfo, model.fileOpenInfo, model.transferLists, model.transferLabels, model.transferSelection, model.transferCoords, model.currentTransferCoords, model.rangesRef, model.thresholdValue, renderMode, model.previousRenderMode, model.eyeGap, model.cameraStep, model.sampleRate, model.cameraKind, model.cursorPosition, model.hasSecondHit, model.measurement, model.annotationList, model.selectedIndex, model.clipState, model.clipOffset, model.interactionState, model.importSource));
                }

                case Message.Tags.SetThreshold:
                    // The whole message goes to HandleSetThreshold, which decides how the
                    // threshold and transfer function change.
                    return HandleSetThreshold(model, msg, null);

                case Message.Tags.ActivateImportedFile:
                {
                    Report.Warn("implement activate file");
                    // The file opens only when the import state has both an output file and the
                    // imported flag set. The open goes back through update as an OpenFile message,
                    // so it follows the OpenFile path below, including its extension check and
                    // error message box.
                    FSharpOption<string> activateFile = model.importSource.outputFile;
                    bool dialogShown = model.importSource.imported;
                    if (activateFile != null && dialogShown)
                    {
                        return update(emit, model, Message.NewOpenFile(activateFile.Value));
                    }
                    return model;
                }

                case Message.Tags.IsoDone:
                {
                    FSharpOption<VolumeRenderMode> previous = model.previousRenderMode;
                    // With no stored mode the message is ignored.
                    if (previous == null)
                    {
                        return model;
                    }
                    // This restores the stored mode and clears previousRenderMode, so a second
                    // IsoDone does nothing until a previous mode is stored again.
                    return new Model(model.shareData, model.orbitState, model.volumeInfos, model.datasetLabels, model.activeDataIndex, model.dataInfo, model.fileOpenInfo, model.transferLists, model.transferLabels, model.transferSelection, model.transferCoords, model.currentTransferCoords, model.rangesRef, model.thresholdValue, previous.Value, null, model.eyeGap, model.cameraStep, model.sampleRate, model.cameraKind, model.cursorPosition, model.hasSecondHit, model.measurement, model.annotationList, model.selectedIndex, model.clipState, model.clipOffset, model.interactionState, model.importSource);
                }

                case Message.Tags.SetDataset:
                {
                    int index = ((Message.SetDataset)msg).index;
                    // With no volumes loaded the message is ignored. Otherwise the index is handed
                    // to ApplyVolumeAt as given.
                    if (model.volumeInfos.Length > 0)
                    {
                        return ApplyVolumeAt(model, index, null);
                    }
                    return model;
                }

                case Message.Tags.SetTransfer:
                    return HandleSetTransfer(model, msg, null);

                case Message.Tags.SetEyeSeparation:
                {
                    var eyeSeparation = ((Message.SetEyeSeparation)msg).Item;
                    // Stored as given, with no range check and no sync call. Camera speed and
                    // subsampling below are handled the same way.
                    return new Model(model.shareData, model.orbitState, model.volumeInfos, model.datasetLabels, model.activeDataIndex, model.dataInfo, model.fileOpenInfo, model.transferLists, model.transferLabels, model.transferSelection, model.transferCoords, model.currentTransferCoords, model.rangesRef, model.thresholdValue, model.renderMode, model.previousRenderMode, eyeSeparation, model.cameraStep, model.sampleRate, model.cameraKind, model.cursorPosition, model.hasSecondHit, model.measurement, model.annotationList, model.selectedIndex, model.clipState, model.clipOffset, model.interactionState, model.importSource);
                }

                case Message.Tags.SetCameraSpeed:
                {
                    var speed = ((Message.SetCameraSpeed)msg).Item;
                    return new Model(model.shareData, model.orbitState, model.volumeInfos, model.datasetLabels, model.activeDataIndex, model.dataInfo, model.fileOpenInfo, model.transferLists, model.transferLabels, model.transferSelection, model.transferCoords, model.currentTransferCoords, model.rangesRef, model.thresholdValue, model.renderMode, model.previousRenderMode, model.eyeGap, speed, model.sampleRate, model.cameraKind, model.cursorPosition, model.hasSecondHit, model.measurement, model.annotationList, model.selectedIndex, model.clipState, model.clipOffset, model.interactionState, model.importSource);
                }

                case Message.Tags.SetSubsampling:
                {
                    var subsampling = ((Message.SetSubsampling)msg).Item;
                    return new Model(model.shareData, model.orbitState, model.volumeInfos, model.datasetLabels, model.activeDataIndex, model.dataInfo, model.fileOpenInfo, model.transferLists, model.transferLabels, model.transferSelection, model.transferCoords, model.currentTransferCoords, model.rangesRef, model.thresholdValue, model.renderMode, model.previousRenderMode, model.eyeGap, model.cameraStep, subsampling, model.cameraKind, model.cursorPosition, model.hasSecondHit, model.measurement, model.annotationList, model.selectedIndex, model.clipState, model.clipOffset, model.interactionState, model.importSource);
                }

                case Message.Tags.CameraMessage:
                {
                    OrbitMessage orbitMessage = ((Message.CameraMessage)msg).Item;
                    // OrbitController.update computes the new orbitState from the old one and the
                    // camera message. No other field of the model changes.
                    return new Model(model.shareData, OrbitController.update(model.orbitState, orbitMessage), model.volumeInfos, model.datasetLabels, model.activeDataIndex, model.dataInfo, model.fileOpenInfo, model.transferLists, model.transferLabels, model.transferSelection, model.transferCoords, model.currentTransferCoords, model.rangesRef, model.thresholdValue, model.renderMode, model.previousRenderMode, model.eyeGap, model.cameraStep, model.sampleRate, model.cameraKind, model.cursorPosition, model.hasSecondHit, model.measurement, model.annotationList, model.selectedIndex, model.clipState, model.clipOffset, model.interactionState, model.importSource);
                }

                case Message.Tags.SetCursor:
                {
                    FSharpOption<V3d> cursor = ((Message.SetCursor)msg).Item;
                    FSharpOption<VolumeInfo> volume = model.dataInfo;
                    // There are three outcomes. A cursor with a loaded volume goes to
                    // PlacePosition. An absent cursor clears cursorPosition, even when no volume
                    // is loaded. A cursor without a volume leaves the model unchanged.
                    if (volume != null && cursor != null)
                    {
                        return PlacePosition(model, cursor.Value, volume.Value, null);
                    }
                    if (cursor == null)
                    {
                        return new Model(model.shareData, model.orbitState, model.volumeInfos, model.datasetLabels, model.activeDataIndex, model.dataInfo, model.fileOpenInfo, model.transferLists, model.transferLabels, model.transferSelection, model.transferCoords, model.currentTransferCoords, model.rangesRef, model.thresholdValue, model.renderMode, model.previousRenderMode, model.eyeGap, model.cameraStep, model.sampleRate, model.cameraKind, null, model.hasSecondHit, model.measurement, model.annotationList, model.selectedIndex, model.clipState, model.clipOffset, model.interactionState, model.importSource);
                    }
                    return model;
                }

                case Message.Tags.SetSecondHit:
                {
                    var secondHit = ((Message.SetSecondHit)msg).Item;
                    return new Model(model.shareData, model.orbitState, model.volumeInfos, model.datasetLabels, model.activeDataIndex, model.dataInfo, model.fileOpenInfo, model.transferLists, model.transferLabels, model.transferSelection, model.transferCoords, model.currentTransferCoords, model.rangesRef, model.thresholdValue, model.renderMode, model.previousRenderMode, model.eyeGap, model.cameraStep, model.sampleRate, model.cameraKind, model.cursorPosition, secondHit, model.measurement, model.annotationList, model.selectedIndex, model.clipState, model.clipOffset, model.interactionState, model.importSource);
                }

                case Message.Tags.SetCenter:
                {
                    // Centres the orbit on the stored cursor position with a Tanh animation.
                    // Without a cursor the message is ignored.
                    FSharpOption<Position> cursorPosition = model.cursorPosition;
                    if (cursorPosition == null)
                    {
                        return model;
                    }
                    Position target = cursorPosition.Value;
                    return new Model(model.shareData, OrbitController.update(model.orbitState, OrbitMessage.NewSetTargetCenter(AnimationKind.Tanh, target.position)), model.volumeInfos, model.datasetLabels, model.activeDataIndex, model.dataInfo, model.fileOpenInfo, model.transferLists, model.transferLabels, model.transferSelection, model.transferCoords, model.currentTransferCoords, model.rangesRef, model.thresholdValue, model.renderMode, model.previousRenderMode, model.eyeGap, model.cameraStep, model.sampleRate, model.cameraKind, model.cursorPosition, model.hasSecondHit, model.measurement, model.annotationList, model.selectedIndex, model.clipState, model.clipOffset, model.interactionState, model.importSource);
                }

                case Message.Tags.OpenFile:
                {
                    string prevFilePath = ((Message.OpenFile)msg).Item;
                    // string.Equals compares ordinally and is case-sensitive, so only a lowercase
                    // .store extension takes the store path. Every other path, including one
                    // ending in .STORE, is read as project JSON.
                    if (string.Equals(System.IO.Path.GetExtension(prevFilePath), ".store"))
                    {
                        FSharpOption<RangedProject<DataRanges, Project, VolumeStoreInfo>> store = ProjectModule.tryOfStore(prevFilePath);
                        // A store that tryOfStore cannot read returns the model unchanged, without
                        // the message box that failed project files get.
                        if (store == null)
                        {
                            return model;
                        }
                        return LoadStoreProject(model, prevFilePath, store, null);
                    }
                    // A missing or unreadable path shows the message box, as does JSON that does
                    // not parse into a project.
                    FSharpOption<Project> project = null;
                    // Only IOException, which covers missing files and folders, and
                    // UnauthorizedAccessException are swallowed. Any other exception type thrown
                    // while reading or deserialising propagates out of update.
                    try
                    {
                        project = ProjectModule.tryDeserialize(System.IO.File.ReadAllText(prevFilePath));
                    }
                    catch (Exception e) when (e is System.IO.IOException || e is UnauthorizedAccessException)
                    {
                    }
                    if (project != null)
                    {
                        return LoadProject(model, prevFilePath, project, null);
                    }
                    // The message shows the path exactly as it arrived in the message.
                    Helpers.MessageBox.show($"could not open file: {prevFilePath}");
                    return model;
                }

                case Message.Tags.LocateStore:
                {
                    string file = ((Message.LocateStore)msg).Item;
                    FSharpOption<FileOpenInfo> current = model.fileOpenInfo;
                    // Relocating a store needs a project to be open already. With no fileOpenInfo,
                    // the chosen file is discarded.
                    if (current == null)
                    {
                        return model;
                    }
                    FileOpenInfo p = current.Value;
                    // This keeps the project and its file, so a later LoadFile opens the relocated
                    // store with that project.
                    FileOpenInfo fileInfo = new FileOpenInfo(p.project, p.projectPath, FSharpOption<string>.Some(file));
                    return new Model(model.shareData, model.orbitState, model.volumeInfos, model.datasetLabels, model.activeDataIndex, model.dataInfo, FSharpOption<FileOpenInfo>.Some(fileInfo), model.transferLists, model.transferLabels, model.transferSelection, model.transferCoords, model.currentTransferCoords, model.rangesRef, model.thresholdValue, model.renderMode, model.previousRenderMode, model.eyeGap, model.cameraStep, model.sampleRate, model.cameraKind, model.cursorPosition, model.hasSecondHit, model.measurement, model.annotationList, model.selectedIndex, model.clipState, model.clipOffset, model.interactionState, model.importSource);
                }

                case Message.Tags.LoadFile:
                {
                    FSharpOption<FileOpenInfo> current = model.fileOpenInfo;
                    // Nothing happens unless there is a fileOpenInfo and its storePath is set.
                    if (current != null && current.Value.storePath != null)
                    {
                        FileOpenInfo fileInfo = current.Value;
                        FSharpOption<VolumeStoreInfo> storeInfo = VolumeStoreInfo.TryOfFile(fileInfo.storePath.Value);
                        // A store path that TryOfFile cannot read is reported only as a warning in
                        // the log, not in a message box, and the model is kept.
                        if (storeInfo == null)
                        {
                            Report.Warn("could not load - after dialog could not load volume store.");
                            return model;
                        }
                        return LoadVolumeFile(model, fileInfo, storeInfo, null);
                    }
                    return model;
                }

                case Message.Tags.AddAnnotation:
                    // In measurement interaction, adding finishes a measurement through
                    // SyncMeasurement. In any other interaction state, it goes to SyncAnnotation.
                    if (model.interactionState.IsMeasurements)
                    {
                        return SyncMeasurement(model, null);
                    }
                    return SyncAnnotation(model, null);

                case Message.Tags.SelectAnnotation:
                    return HandleSelectAnnotation(model, msg, null);

                case Message.Tags.DeleteAnnotation:
                {
                    FSharp.Data.Adaptive.Index item = ((Message.DeleteAnnotation)msg).Item;
                    // Removal is by the list's Index key, so the remaining annotations keep their
                    // own keys. selectedIndex is copied as it was.
                    return applyProjectAndSync(new Model(model.shareData, model.orbitState, model.volumeInfos, model.datasetLabels, model.activeDataIndex, model.dataInfo, model.fileOpenInfo, model.transferLists, model.transferLabels, model.transferSelection, model.transferCoords, model.currentTransferCoords, model.rangesRef, model.thresholdValue, model.renderMode, model.previousRenderMode, model.eyeGap, model.cameraStep, model.sampleRate, model.cameraKind, model.cursorPosition, model.hasSecondHit, model.measurement, model.annotationList.Remove(item), model.selectedIndex, model.clipState, model.clipOffset, model.interactionState, model.importSource));
                }

                case Message.Tags.CancelMeasurement:
                    // Clears the measurement (null is the empty option). The cursor position and
                    // hasSecondHit stay as they are.
                    return new Model(model.shareData, model.orbitState, model.volumeInfos, model.datasetLabels, model.activeDataIndex, model.dataInfo, model.fileOpenInfo, model.transferLists, model.transferLabels, model.transferSelection, model.transferCoords, model.currentTransferCoords, model.rangesRef, model.thresholdValue, model.renderMode, model.previousRenderMode, model.eyeGap, model.cameraStep, model.sampleRate, model.cameraKind, model.cursorPosition, model.hasSecondHit, null, model.annotationList, model.selectedIndex, model.clipState, model.clipOffset, model.interactionState, model.importSource);

                case Message.Tags.SetInteraction:
                {
                    var interaction = ((Message.SetInteraction)msg).Item;
                    // Only interactionState changes. A measurement in progress is kept across the
                    // switch.
                    return new Model(model.shareData, model.orbitState, model.volumeInfos, model.datasetLabels, model.activeDataIndex, model.dataInfo, model.fileOpenInfo, model.transferLists, model.transferLabels, model.transferSelection, model.transferCoords, model.currentTransferCoords, model.rangesRef, model.thresholdValue, model.renderMode, model.previousRenderMode, model.eyeGap, model.cameraStep, model.sampleRate, model.cameraKind, model.cursorPosition, model.hasSecondHit, model.measurement, model.annotationList, model.selectedIndex, model.clipState, model.clipOffset, interaction, model.importSource);
                }

                case Message.Tags.ResetTransferFunction:
                    // A reset rebuilds the tent from the current thresholdValue and threshold
                    // range; it does not restore a saved list.
                    return SetThresholdTransferFunction(model, null);

                case Message.Tags.SetTransferFunction:
                {
                    FSharpList<Coord> transferFunction = ((Message.SetTransferFunction)msg).Item;
                    // The list from the message is stored as given, without sorting or clamping,
                    // and then synced.
                    return applyProjectAndSync(new Model(model.shareData, model.orbitState, model.volumeInfos, model.datasetLabels, model.activeDataIndex, model.dataInfo, model.fileOpenInfo, model.transferLists, model.transferLabels, model.transferSelection, model.transferCoords, transferFunction, model.rangesRef, model.thresholdValue, model.renderMode, model.previousRenderMode, model.eyeGap, model.cameraStep, model.sampleRate, model.cameraKind, model.cursorPosition, model.hasSecondHit, model.measurement, model.annotationList, model.selectedIndex, model.clipState, model.clipOffset, model.interactionState, model.importSource));
                }

                case Message.Tags.SetClipping:
                {
                    var clipping = ((Message.SetClipping)msg).Item;
                    // Clip settings are stored without a sync call. clipState and clipOffset are
                    // set by separate messages and change independently.
                    return new Model(model.shareData, model.orbitState, model.volumeInfos, model.datasetLabels, model.activeDataIndex, model.dataInfo, model.fileOpenInfo, model.transferLists, model.transferLabels, model.transferSelection, model.transferCoords, model.currentTransferCoords, model.rangesRef, model.thresholdValue, model.renderMode, model.previousRenderMode, model.eyeGap, model.cameraStep, model.sampleRate, model.cameraKind, model.cursorPosition, model.hasSecondHit, model.measurement, model.annotationList, model.selectedIndex, clipping, model.clipOffset, model.interactionState, model.importSource);
                }

                case Message.Tags.SetClipdistance:
                {
                    var clipDistance = ((Message.SetClipdistance)msg).Item;
                    return new Model(model.shareData, model.orbitState, model.volumeInfos, model.datasetLabels, model.activeDataIndex, model.dataInfo, model.fileOpenInfo, model.transferLists, model.transferLabels, model.transferSelection, model.transferCoords, model.currentTransferCoords, model.rangesRef, model.thresholdValue, model.renderMode, model.previousRenderMode, model.eyeGap, model.cameraStep, model.sampleRate, model.cameraKind, model.cursorPosition, model.hasSecondHit, model.measurement, model.annotationList, model.selectedIndex, model.clipState, clipDistance, model.interactionState, model.importSource);
                }

                case Message.Tags.Save:
                    // Saving needs activeDataIndex to point into volumeInfos, that is from 0 to
                    // Length - 1. A negative index or an empty list leaves the model unchanged.
                    if (model.activeDataIndex >= 0 && model.activeDataIndex < model.volumeInfos.Length)
                    {
                        return SaveProject(model, null);
                    }
                    return model;

                case Message.Tags.SaveCti:
                {
                    // SaveCti and SaveAsCti need a loaded dataInfo instead. They pass it to the
                    // SaveProject overloads that take a volume.
                    FSharpOption<VolumeInfo> volume = model.dataInfo;
                    if (volume != null)
                    {
                        return SaveProject(model, volume, null);
                    }
                    return model;
                }

                case Message.Tags.SaveAsCti:
                {
                    string filename = ((Message.SaveAsCti)msg).Item;
                    FSharpOption<VolumeInfo> volume = model.dataInfo;
                    if (volume != null)
                    {
                        return SaveProjectAs(model, filename, volume, null);
                    }
                    return model;
                }

                case Message.Tags.UpdateState:
                {
                    Project project = ((Message.UpdateState)msg).Item;
                    // Incoming project state is applied only while bellaRelMode is on and a volume
                    // is loaded. Otherwise the project is dropped and the model stays as it was.
                    if (model.shareData.bellaRelMode)
                    {
                        if (model.dataInfo == null)
                        {
                            return model;
                        }
                        Model updated = applyProject(project, model);
                        // The selection is read from the project against the old model. If one is
                        // found, update runs again on the already updated model with a
                        // SelectAnnotation message, so the selection goes through the normal
                        // SelectAnnotation handler.
                        FSharpOption<FSharp.Data.Adaptive.Index> selection = applyAnnotationSelection(project, model);
                        if (selection != null)
                        {
                            return update(emit, updated, Message.NewSelectAnnotation(FSharpOption<FSharp.Data.Adaptive.Index>.Some(selection.Value)));
                        }
                        return updated;
                    }
                    return model;
                }

                case Message.Tags.ToggleBellaRelEnabled:
                {
                    BellaRel share = model.shareData;
                    // Builds a new BellaRel with the same connection, session and user and the
                    // mode flag inverted. Each toggle flips the flag, so two toggles restore it.
                    return new Model(new BellaRel(share.connection, share.session, share.user, !model.shareData.bellaRelMode), model.orbitState, model.volumeInfos, model.datasetLabels, model.activeDataIndex, model.dataInfo, model.fileOpenInfo, model.transferLists, model.transferLabels, model.transferSelection, model.transferCoords, model.currentTransferCoords, model.rangesRef, model.thresholdValue, model.renderMode, model.previousRenderMode, model.eyeGap, model.cameraStep, model.sampleRate, model.cameraKind, model.cursorPosition, model.hasSecondHit, model.measurement, model.annotationList, model.selectedIndex, model.clipState, model.clipOffset, model.interactionState, model.importSource);
                }

                default:
                    // Unmatched tags leave the model unchanged.
                    return model;
            }
        }

        /// <summary>
        /// These properties read AppState on each access and hold no value of their own.
        /// </summary>
        public static string TransferFunctionId => AppState.ApplicationTitle;

        internal static Guid ActionGuid => AppState.WindowGuid;

        internal static Guid StateGuid => AppState.SessionGuid;

        /// <summary>
        /// Maps v linearly onto the current histogram range as (v - Min) / Size. For a range of 100
        /// to 300, v = 150 gives 50 / 200 = 0.25. Values outside the range give results below 0 or
        /// above 1, and a zero-size range divides a double by zero, giving infinity or NaN. Reading
        /// with AdaptiveToken.Top takes the current value without recording a dependency.
        /// </summary>
        internal static double NormalizeToHistogram(IAdaptiveValue<Range1d> histogramRange, double v)
        {
            Range1d range = histogramRange.GetValue(AdaptiveToken.Top);
            double invariantSubtraction = v - range.Min;
            return invariantSubtraction / range.Size;
        }

        /// <summary>
        /// Inverse of NormalizeToHistogram: on the range 100 to 300, 0.25 gives 0.25 * 200 + 100 =
        /// 150. Each call reads the range at call time, so a round trip returns the input only if
        /// both calls see the same range.
        /// </summary>
        internal static double DenormalizeFromHistogram(IAdaptiveValue<Range1d> histogramRange, double v)
        {
            Range1d range = histogramRange.GetValue(AdaptiveToken.Top);
            return v * range.Size + range.Min;
        }

        /// <summary>
        /// Returns a div with no attributes. The child nodes come from ControlNodeSequence and are
        /// enumerated once into a list before being wrapped as an adaptive list. The list of
        /// children is therefore fixed when this method runs.
        /// </summary>
        public static DomNode<Message> TransferFunctionView(AdaptiveModel m)
        {
            FSharpList<Tuple<string, AttributeValue<Message>>> empty = FSharpList<Tuple<string, AttributeValue<Message>>>.Empty;
            FSharpList<DomNode<Message>> children = SeqModule.ToList<DomNode<Message>>((System.Collections.Generic.IEnumerable<DomNode<Message>>)(new SettingsApp.ControlNodeSequence(m, 0, null)));
            AttributeMap<Message> attributes = AttributeMap.ofSeq<Message>((System.Collections.Generic.IEnumerable<Tuple<string, AttributeValue<Message>>>)empty);
            IAdaptiveIndexList<DomNode<Message>> content = AListModule.ofList<DomNode<Message>>(children);
            FSharpOption<string> tag = null;
            return new InnerNode<Message>("div", tag, attributes, content);
        }

        /// <summary>
        /// Reads AppState.References on every access.
        /// </summary>
        public static FSharpList<Reference> dependencies => AppState.References;
    }
}
