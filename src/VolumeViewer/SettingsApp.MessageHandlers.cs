/*
 * Update handlers that turn the viewer's immutable Model into a new Model. Each handler copies
 * every field into a fresh Model and replaces only the ones it changes. Saving serializes the
 * active volume's project together with the model's live annotation list and writes it to disk.
 * Selecting an annotation clears the previous selection, marks the new one, retargets the orbit
 * camera and finishes through applyProjectAndSync. Other handlers record picked positions in
 * world, normalized and voxel coordinates, or replace the volume, threshold and transfer-function
 * settings; the trailing Unit parameters carry no data.
 */
using System;
using System.IO;
using System.Linq;
using Aardvark.Base;
using Aardvark.Rendering;
using Aardvark.SceneGraph;
using Aardvark.UI;
using Aardvark.UI.Primitives;
using Aardvark.Volumes;
using Velvilio.Volumes.Api;
using FSharp.Data.Adaptive;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using VolumeBrowser;
using File = System.IO.File;

namespace VolumeViewer;

public static partial class SettingsApp
{
    /// <summary>
    /// Saves the active volume's project back to its stored path and always returns the model
    /// unchanged. matchValue must be Some, because .Value is read without a check.
    /// </summary>
    internal static Model SaveProject(
        Model model, 
        FSharpOption<VolumeInfo> matchValue, 
        Unit unitVar)
    {
        var value = matchValue.Value;
        var pathOption = value.storePath;

        // A volume opened without a store path has no target file, so nothing is written and the
        // model comes back as is.
        if (pathOption == null)
        {
            return model;
        }

        var path = pathOption.Value;
        var creation = value.project.Creation;
        var dataInfo = value.project.DataInfo;
        var isoThreshold = value.project.IsoThreshold;
        var transferFunction = value.project.TransferFunction;
        var renderMode = value.project.RenderMode;
        var skipping = value.project.Skipping;
        var lighting = value.project.Lighting;
        var worldBox = value.project.WorldBox;
        var slices = value.project.Slices;
        var orbitCenter = value.project.OrbitCenter;
        var orbitRadius = value.project.OrbitRadius;
        var orbitPhi = value.project.OrbitPhi;
        var orbitTheta = value.project.OrbitTheta;
        // The annotations come from the model's editable list rather than from the loaded project,
        // so edits made in the session are the ones saved.
        var annotations = model.annotationList.AsList;
        var selectedAnnotation = value.project.SelectedAnnotation;

        // The other fields are copied from the loaded project, so only the annotation list differs
        // from what was loaded.
        var project = new Project(value.project.Version, creation, value.project.StorePath, value.project.Name, dataInfo, isoThreshold,
            renderMode, skipping, lighting, worldBox, slices, orbitCenter, orbitRadius, orbitPhi, orbitTheta, annotations, selectedAnnotation, transferFunction);
        var serialize = ProjectModule.serialize(project);

        // The file is only overwritten when it already exists; a path whose file has gone missing
        // is logged and skipped instead of being recreated.
        if (File.Exists(path))
        {
            PrintfModule.PrintFormatToStringThen<Unit, FSharpFunc<string, Unit>>(LogWriterFunc.ReportTimedOpenerInstance,
                new PrintfFormat<FSharpFunc<string, Unit>, Unit, string, Unit, string>("Writing to: %s")).Invoke(path);
            File.WriteAllText(path, serialize);
            // Report.End closes the report block opened by the formatted "Writing to" message just
            // above.
            Report.End();

            return model;
        }

        Log.Line("project file not found. did not save.");

        return model;
    }

    /// <summary>
    /// Writes the project to a path the user chose and then makes that path the active volume's
    /// store path, so a later SaveProject writes to the same file.
    /// </summary>
    internal static Model SaveProjectAs(
        Model model,
        string file,
        FSharpOption<VolumeInfo> matchValue,
        Unit unitVar)
    {
        var value = matchValue.Value;
        // As in SaveProject, the model's annotation list replaces the project's own annotations,
        // and every other field is copied unchanged.
        var project = new Project(value.project.Version, value.project.Creation, value.project.StorePath, value.project.Name, value.project.DataInfo, value.project.IsoThreshold,
            value.project.RenderMode, value.project.Skipping, value.project.Lighting, value.project.WorldBox, value.project.Slices, value.project.OrbitCenter, value.project.OrbitRadius,
            value.project.OrbitPhi, value.project.OrbitTheta, model.annotationList.AsList, value.project.SelectedAnnotation, value.project.TransferFunction);
        var serialize = ProjectModule.serialize(project);

        PrintfModule.PrintFormatToStringThen<Unit, FSharpFunc<string, Unit>>(LogLoadFunc.ReportTimedBeginnerInstance,
            new PrintfFormat<FSharpFunc<string, Unit>, Unit, string, Unit, string>("Writing to: %s")).Invoke(file);
        // File.WriteAllText creates the file or overwrites it, so unlike SaveProject there is no
        // existence check here.
        File.WriteAllText(file, serialize);
        Report.End();

        // Only the fourth VolumeInfo argument changes, set to Some(file); name, storeInfo and
        // project stay as they were.
        var volumeInfo = new VolumeInfo(value.name, value.storeInfo, value.project, FSharpOption<string>.Some(file));
        // The new VolumeInfo goes into the dataInfo slot and every other model field is passed
        // through.
        var model_1 = new Model(model.shareData, model.orbitState, model.volumeInfos, model.datasetLabels, model.activeDataIndex, FSharpOption<VolumeInfo>.Some(volumeInfo),
            model.fileOpenInfo, model.transferLists, model.transferLabels, model.transferSelection, model.transferCoords, model.currentTransferCoords, model.rangesRef, model.thresholdValue, model.renderMode, model.previousRenderMode, model.eyeGap,
            model.cameraStep, model.sampleRate, model.cameraKind, model.cursorPosition, model.hasSecondHit, model.measurement, model.annotationList, model.selectedIndex, model.clipState,
            model.clipOffset, model.interactionState, model.importSource);

        return model_1;
    }

    /// <summary>
    /// Keeps the measurement in step with the picked point. With no picked point nothing changes.
    /// With a picked point but no measurement, a new one starts at it; with both, the measurement
    /// ends at the point (or, once ended, a new one starts there).
    /// </summary>
    internal static Model SyncMeasurement(Model model, Unit unitVar)
    {
        var measurement = model.measurement;
        var cursor = model.cursorPosition;

        if (measurement != null)
        {
            if (cursor == null)
            {
            }
            else
            {  var origin = measurement.Value;
                // The cursor and the open measurement are handed to EndMeasurement, which decides
                // the result.
                var end = cursor.Value;
                return EndMeasurement(model, origin, end, null);
            }
        }
        else
        {
            if (cursor == null)
            {
            }
            else
            {
                var position = cursor.Value;
                // The new measurement keeps both the physical and the plain position of the
                // cursor; its second point is left null and "-" fills the third field until it is
                // ended.
                var newMeasurement = new Measurement(position.physicalPosition, null, "-", false, position.position);
                var model_1 = new Model(model.shareData, model.orbitState, model.volumeInfos, model.datasetLabels, model.activeDataIndex, model.dataInfo, model.fileOpenInfo, model.transferLists,
                    model.transferLabels, model.transferSelection, model.transferCoords, model.currentTransferCoords, model.rangesRef, model.thresholdValue, model.renderMode, model.previousRenderMode, model.eyeGap, model.cameraStep, model.sampleRate,
                    model.cameraKind, model.cursorPosition, model.hasSecondHit, FSharpOption<Measurement>.Some(newMeasurement), model.annotationList, model.selectedIndex, model.clipState,
                    model.clipOffset, model.interactionState, model.importSource);
                return model_1;
            }
        }

        return model;
    }

    /// <summary>
    /// Focuses one annotation: it sets the annotation's flag, records its index as the selection
    /// and moves the orbit target to it. matchValue must be Some.
    /// </summary>
    internal static Model FocusAnnotation(
        Model model,
        FSharp.Data.Adaptive.Index o,
        Annotation ann,
        FSharpOption<VolumeInfo> matchValue,
        Unit unitVar)
    {
        var info = matchValue.Value;
        // computeTarget takes the volume's storeInfo, the annotation and V3d.III; Item1 of its
        // result is a four-part tuple whose parts become the four SetTarget arguments.
        var target = Velvilio.Volumes.Api.Logics.computeTarget(info.storeInfo, ann, V3d.III);
        var orbitTarget = target.Item1;
        // The copy keeps every field of ann except the fourth, which is set to true.
        var newVal = new Annotation(ann.kind, ann.camera, ann.message, true, ann.showSphere, ann.id);
        // The entry at index o is replaced with the flagged copy, so the list keeps its order and
        // length.
        var annotations = model.annotationList.Set(o,
                 newVal);
        var selectedAnnotation = FSharpOption<FSharp.Data.Adaptive.Index>.Some(o);
        // The SetTarget message goes through OrbitController.update, and withView then recomputes
        // the view from the new orbit state.
        var model_1 = new Model(model.shareData, OrbitStateModule.withView(OrbitController.update(model.orbitState, Velvilio.Volumes.Api.OrbitMessage.NewSetTarget(orbitTarget.Item1, orbitTarget.Item2, orbitTarget.Item3, orbitTarget.Item4))),
            model.volumeInfos, model.datasetLabels, model.activeDataIndex, model.dataInfo, model.fileOpenInfo, model.transferLists,
            model.transferLabels, model.transferSelection, model.transferCoords, model.currentTransferCoords, model.rangesRef, model.thresholdValue, model.renderMode, model.previousRenderMode, model.eyeGap, model.cameraStep, model.sampleRate,
            model.cameraKind, model.cursorPosition, model.hasSecondHit, model.measurement, annotations, selectedAnnotation, model.clipState,
            model.clipOffset, model.interactionState, model.importSource);

        // The rebuilt model goes through applyProjectAndSync before it is returned.
        return applyProjectAndSync(model_1);
    }

    /// <summary>
    /// Clears any current selection, then focuses the annotation at idx if one is given.
    /// </summary>
    internal static Model FocusSelectedAnnotation(
        FSharpOption<FSharp.Data.Adaptive.Index> idx,
        Model model,
        Unit unitVar)
    {
        var matchValue = model.selectedIndex;
        // When something is selected, that entry is altered with AnnotationAlteration and
        // selectedIndex becomes None; with no selection the model is reused as it is.
        var model_2 = matchValue != null
            ? new Model(model.shareData, model.orbitState, model.volumeInfos, model.datasetLabels, model.activeDataIndex, model.dataInfo, model.fileOpenInfo,
                model.transferLists, model.transferLabels, model.transferSelection, model.transferCoords, model.currentTransferCoords, model.rangesRef, model.thresholdValue, model.renderMode, model.previousRenderMode, model.eyeGap,
                model.cameraStep, model.sampleRate, model.cameraKind, model.cursorPosition, model.hasSecondHit, model.measurement,
                IndexListModule.alter(matchValue.Value,
                    new AnnotationAlteration(AnnotationFlagClearerCopy.AnnotationFlagClearerCopyInstance), model.annotationList),
                FSharpOption<FSharp.Data.Adaptive.Index>.None, model.clipState, model.clipOffset, model.interactionState, model.importSource)
            : model;
        // The focus happens only when idx is Some, the list holds an entry at that index and a
        // volume is loaded; in every other case the cleared model is returned. Because the entry
        // is read from the cleared list, re-focusing the same index sees the altered annotation.
        var model_3 = idx != null
            ? model_2.annotationList.TryGet(idx.Value) is { } annotation
                ? model_2.dataInfo is { } data
                    ? FocusAnnotation(model_2, idx.Value,
                        annotation.Value,
                        data, null)
                    : model_2
                : model_2
            : model_2;

        return model_3;
    }

    /// <summary>
    /// Acts as a toggle. Requesting a different index moves the selection to it, requesting the
    /// current index deselects it, and requesting None while nothing is selected changes nothing
    /// beyond the mapping below.
    /// </summary>
    internal static Model HandleSelectAnnotation(Model model, Message msg, Unit unitVar)
    {
        var selectedIdx = ((Message.SelectAnnotation)msg).item;
        // Every annotation is first passed through AnnotationMapper, whichever branch follows.
        var model_1 = new Model(model.shareData, model.orbitState, model.volumeInfos, model.datasetLabels, model.activeDataIndex, model.dataInfo, model.fileOpenInfo, model.transferLists,
            model.transferLabels, model.transferSelection, model.transferCoords, model.currentTransferCoords, model.rangesRef, model.thresholdValue, model.renderMode, model.previousRenderMode, model.eyeGap, model.cameraStep, model.sampleRate,
            model.cameraKind, model.cursorPosition, model.hasSecondHit, model.measurement,
            model.annotationList.Map<Annotation>(AnnotationMapper.AnnotationMapperInstance), model.selectedIndex, model.clipState, model.clipOffset, model.interactionState, model.importSource);

        // GenericEqualityIntrinsic compares the two options structurally. Example: with Some(i)
        // selected, a message carrying Some(j) goes to FocusSelectedAnnotation, while Some(i)
        // falls through and deselects.
        if (!LanguagePrimitives.HashCompare.GenericEqualityIntrinsic(model_1.selectedIndex, selectedIdx))
        {
            var model_4 = FocusSelectedAnnotation(selectedIdx, model_1, null);

            return model_4;
        }

        var idx = model_1.selectedIndex;

        // The requested index equals the current one here, so None on both sides means there is
        // nothing to toggle off.
        if (idx == null)
        {
            return model_1;
        }

        var index = idx.Value;

        // Deselects the current entry through AnnotationDeselection and clears selectedIndex,
        // without moving the camera.
        var model_2 = new Model(model_1.shareData, model_1.orbitState, model_1.volumeInfos, model_1.datasetLabels, model_1.activeDataIndex, model_1.dataInfo, model_1.fileOpenInfo, model_1.transferLists,
            model_1.transferLabels, model_1.transferSelection, model_1.transferCoords, model_1.currentTransferCoords, model_1.rangesRef, model_1.thresholdValue, model_1.renderMode, model_1.previousRenderMode, model_1.eyeGap, model_1.cameraStep, model_1.sampleRate,
            model_1.cameraKind, model_1.cursorPosition, model_1.hasSecondHit, model_1.measurement,
            IndexListModule.alter(index, new AnnotationDeselection(AnnotationFlagClearer.AnnotationFlagClearerInstance), model_1.annotationList),
            FSharpOption<FSharp.Data.Adaptive.Index>.None, model_1.clipState, model_1.clipOffset, model_1.interactionState, model_1.importSource);

        return model_2;
    }

    /// <summary>
    /// Stores a picked world position as the cursor in three coordinate systems and then updates
    /// the measurement from it.
    /// </summary>
    internal static Model PlacePosition(
        Model model,
        V3d worldPos,
        VolumeInfo volumeInfo,
        Unit unitVar)
    {
        var volInfo = volumeInfo.storeInfo;
        var volSize = new V3d(volInfo.Size);
        // The volume is laid out in a box whose longest side is 1. Example: a 512×256×128 volume
        // gives a box from the origin to (1, 0.5, 0.25).
        var meterLayout = new Box3d(V3d.Zero, volSize / volSize.NormMax);
        var centerNBbox = new Box3d(meterLayout.Min * 1.0, meterLayout.Max * 1.0);
        // The box starts at the origin, so this divides each axis by the box size. Example: world
        // (0.5, 0.25, 0.1) in the box above gives normalized (0.5, 0.5, 0.4).
        var normalizedPos = (worldPos - centerNBbox.Min) / centerNBbox.Size;
        // Scaling by the voxel size gives voxel coordinates; the example becomes (256, 128, 51.2).
        var volumePos = normalizedPos * new V3d(volInfo.Size);
        var position = new Position(worldPos,
                         normalizedPos,
                         volumePos);
        var model_1 = new Model(model.shareData, model.orbitState, model.volumeInfos, model.datasetLabels, model.activeDataIndex, model.dataInfo, model.fileOpenInfo, model.transferLists,
            model.transferLabels, model.transferSelection, model.transferCoords, model.currentTransferCoords, model.rangesRef, model.thresholdValue, model.renderMode, model.previousRenderMode, model.eyeGap, model.cameraStep, model.sampleRate,
            model.cameraKind, FSharpOption<Position>.Some(position), model.hasSecondHit, model.measurement,
            model.annotationList, model.selectedIndex, model.clipState, model.clipOffset, model.interactionState, model.importSource);

        // The model passed on already holds the new cursor, so updateMeasurement works from both
        // the position and the updated model.
        var model_3 = updateMeasurement(position,
                          model_1);

        return model_3;
    }

    /// <summary>
    /// Sets the iso threshold from the message. When the message asks to switch modes temporarily,
    /// it also records the current render mode as the previous one.
    /// </summary>
    internal static Model HandleSetThreshold(
        Model model,
        Message msg,
        Unit unitVar)
    {
        var iso = ((Message.SetThreshold)msg).item1;
        var temp = ((Message.SetThreshold)msg)._temporarilySwitchMode;
        // The threshold is logged with four decimals at warning level.
        Log.Warn(ExtraTopLevelOperators.PrintFormatToString(
            new PrintfFormat<FSharpFunc<double, string>, Unit, string, string, double>("threshold: %.4f")).Invoke(iso));
        var model_1 = new Model(model.shareData, model.orbitState, model.volumeInfos, model.datasetLabels, model.activeDataIndex, model.dataInfo, model.fileOpenInfo, model.transferLists,
            model.transferLabels, model.transferSelection, model.transferCoords, model.currentTransferCoords, model.rangesRef, iso, model.renderMode, model.previousRenderMode, model.eyeGap, model.cameraStep, model.sampleRate,
            model.cameraKind, model.cursorPosition, model.hasSecondHit, model.measurement,
            model.annotationList, model.selectedIndex, model.clipState, model.clipOffset, model.interactionState, model.importSource);

        // For a permanent change the new threshold is stored and nothing else happens; only the
        // temporary path goes through applyProjectAndSync.
        if (!temp)
        {
            return model_1;
        }

        // renderMode is left as it is while a copy of it goes into previousRenderMode, so the mode
        // in use before the switch can be found again.
        return applyProjectAndSync(new Model(model_1.shareData, model_1.orbitState, model_1.volumeInfos, model_1.datasetLabels, model_1.activeDataIndex, model_1.dataInfo, model_1.fileOpenInfo,
            model_1.transferLists, model_1.transferLabels, model_1.transferSelection, model_1.transferCoords, model_1.currentTransferCoords, model_1.rangesRef, iso, model_1.renderMode,
            FSharpOption<VolumeRenderMode>.Some(model_1.renderMode), model_1.eyeGap, model_1.cameraStep, model_1.sampleRate, model_1.cameraKind, model_1.cursorPosition, model_1.hasSecondHit,
            model_1.measurement, model_1.annotationList, model_1.selectedIndex, model_1.clipState, model_1.clipOffset, model_1.interactionState, model_1.importSource));
    }

    /// <summary>
    /// Makes the volume at index the active dataset and loads its project's settings, resetting the
    /// camera, measurement and clipping.
    /// </summary>
    internal static Model ApplyVolumeAt(
        Model model,
        int index,
        Unit unitVar)
    {
        // The index wraps around the list of volumes, so 5 with three volumes selects entry 2. At
        // least one volume is required, because the modulo by zero throws.
        var dataIndex = index % model.volumeInfos.Length;
        var volInfo = model.volumeInfos[dataIndex];
        var volSize = new V3d(volInfo.storeInfo.Size);
        var meterLayout = new Box3d(V3d.Zero, volSize / volSize.NormMax);
        var layoutSize = meterLayout.Size;
        var maxLen = layoutSize.NormMax;
        // The orbit is centred on the layout box, and both its radius and its target radius are
        // four times the longest side. Example: the longest side is 1 after layout, so the radius
        // is 4.
        var orbitState = OrbitStateModule.withView(new OrbitState(model.orbitState.sky,
                 meterLayout.Center, model.orbitState.phi, model.orbitState.theta, maxLen * 4.0, model.orbitState.shift, model.orbitState.centerAnimation, model.orbitState.panAnimation, model.orbitState.targetPhi,
                 model.orbitState.targetTheta, maxLen * 4.0, model.orbitState.dragging, model.orbitState.lockedToScene, model.orbitState.dragStarts, model.orbitState.lastRender,
                 model.orbitState.view, new V2d(0.0001, 100.0), model.orbitState.thetaRange, model.orbitState.moveSensitivity, model.orbitState.zoomSensitivity, model.orbitState.speed));
        var newVol = FSharpOption<VolumeInfo>.Some(volInfo);
        // When the project carries a transfer function, it replaces both the transfer coordinates
        // and the current ones, and the list selection is cleared. Otherwise the model's
        // coordinates and selection are kept.
        var newTransfer = volInfo.project.TransferFunction != null
                ? volInfo.project.TransferFunction.Value
                : model.transferCoords;
        var newTransfers = volInfo.project.TransferFunction != null
            ? volInfo.project.TransferFunction.Value
            : model.transferCoords;
        var newTransIdx = volInfo.project.TransferFunction == null
            ? model.transferSelection
            : FSharpOption<int>.None;
        var newIso = volInfo.project.IsoThreshold;
        var newMeasure = FSharpOption<Measurement>.None;

        // The project's annotations are added one by one to an empty IndexList, so their order is
        // preserved.
        var values_2 = volInfo.project.Annotations.Aggregate(IndexList<Annotation>.Empty, (current, annotation) =>
            current.Add(annotation));
        var newRenderMode = volInfo.project.RenderMode;
        // The histogram and ranges are computed again for the new volume, the measurement is
        // cleared, clipping is switched off and the clip offset goes back to 1.0.
        var model_5 = new Model(model.shareData, orbitState,
            model.volumeInfos, model.datasetLabels, dataIndex, newVol, model.fileOpenInfo, model.transferLists, model.transferLabels, newTransIdx,
            newTransfer, newTransfers, new RefEqual<DataRanges>(Histogram.computeHistogramAndRanges(volInfo.storeInfo)),
            newIso, newRenderMode, model.previousRenderMode, model.eyeGap, model.cameraStep, model.sampleRate, model.cameraKind, model.cursorPosition, model.hasSecondHit,
            newMeasure, values_2,
            model.selectedIndex, Clipping.Off,
            1.0, model.interactionState, model.importSource);

        return model_5;
    }

    /// <summary>
    /// Resets the transfer function and clears the list selection. It uses the loaded project's own
    /// function if it has one, otherwise the first list entry, otherwise the current coordinates;
    /// currentTransferCoords stays unchanged.
    /// </summary>
    internal static Model ResetTransferFunction(Model model, Unit unitVar)
    {
        var model_1 = new Model(model.shareData, model.orbitState, model.volumeInfos, model.datasetLabels, model.activeDataIndex, model.dataInfo, model.fileOpenInfo,
            model.transferLists, model.transferLabels,
            FSharpOption<int>.None,
            model.dataInfo is { } data && data.Value.project.TransferFunction != null
                ? data.Value.project.TransferFunction.Value
                : model.transferLists.Length > 0
                    ? model.transferLists[0]
                    : model.transferCoords, model.currentTransferCoords, model.rangesRef, model.thresholdValue, model.renderMode, model.previousRenderMode, model.eyeGap, model.cameraStep,
            model.sampleRate, model.cameraKind, model.cursorPosition, model.hasSecondHit, model.measurement,
            model.annotationList, model.selectedIndex, model.clipState, model.clipOffset, model.interactionState, model.importSource);

        return model_1;
    }

    /// <summary>
    /// Selects a transfer function from the list by index. No index, or one outside the list, falls
    /// back to ResetTransferFunction.
    /// </summary>
    internal static Model HandleSetTransfer(Model model, Message msg, Unit unitVar)
    {
        var valueOpt = ((Message.SetTransfer)msg)._index;

        if (valueOpt != null)
        {
            var index = valueOpt.Value;

            // The bounds check keeps the list lookup safe from exceptions. Example: with three
            // lists, index 2 is selected, while index 3 or -1 resets.
            if (index >= 0 && index < model.transferLists.Length)
            {
                var idx = index;

                var model_2 = new Model(model.shareData, model.orbitState, model.volumeInfos, model.datasetLabels, model.activeDataIndex, model.dataInfo,
                    model.fileOpenInfo, model.transferLists, model.transferLabels,
                    FSharpOption<int>.Some(idx), model.transferLists[idx], model.currentTransferCoords, model.rangesRef, model.thresholdValue, model.renderMode, model.previousRenderMode, model.eyeGap,
                    model.cameraStep, model.sampleRate, model.cameraKind, model.cursorPosition, model.hasSecondHit, model.measurement,
                    model.annotationList, model.selectedIndex, model.clipState, model.clipOffset, model.interactionState, model.importSource);

                return model_2;
            }
        }

        // This path is reached both when the message carries no index and when the index is out of
        // range.
        var model_1 = ResetTransferFunction(model, null);

        return model_1;
    }
}
