/*
 * Builds and updates the volume viewer's immutable Model. It makes the first model from
 * transfer-function curves embedded in the assembly, loads a volume store together with its
 * project settings, tracks two-click distance measurements, and writes viewer state back into a
 * project, either through the shared sync or to the project file. Every update copies each Model
 * field it does not change into a new Model. Some steps reuse others: LoadVolumeFile finishes by
 * calling applyProject, and EndMeasurement computes the end point and distance through
 * AddMeasurement. The only shared mutable state is the two static options, one of which lets
 * showTf start its window just once.
 */
namespace VolumeViewer {
    using System;
    using System.Threading.Tasks;
    using Microsoft.FSharp.Core;
    using Microsoft.FSharp.Control;
    using Microsoft.FSharp.Collections;
    using System.Diagnostics;
    using System.Reflection;
    using Aardvark.Base;
    using FSharp.Data.Adaptive;
    using VolumeBrowser;
    using OrbitState = Velvilio.Volumes.Api.OrbitState;
    using RefEqual = Velvilio.Volumes.Api.RefEqual<Velvilio.Volumes.Api.DataRanges>;

    [CompilationMapping(SourceConstructFlags.Module)]
    public static partial class SettingsApp {
        [CompilationMapping(SourceConstructFlags.Value)]
        public static FSharpOption<IDisposable> splash { get; set; }

        /// <summary>
        /// None (null) until showTf starts the transfer-function window. After that it holds the
        /// running task, so later showTf calls do nothing, since only a null value starts a new
        /// one.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.Value)]
        public static FSharpOption<Task<Unit>> runningTfFunction { get; set; }

        public static void showTf() {
            if (runningTfFunction == null) {
                // Delay makes the window opening run only when the workflow is started below, not
                // while it is being built.
                var workflow = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(OpenTransferFunctionWindow.OpenWindowInstance);
                // Passing null for the task options and the cancellation token starts the workflow
                // with default options and no cancellation. The task is stored as Some, which
                // keeps any later showTf call from starting a second window.
                runningTfFunction = FSharpOption<Task<Unit>>.Some(FSharpAsync.StartAsTask<Unit>(workflow, null, null));
            }
        }

        /// <summary>
        /// Builds the starting model around the first volume. Precondition: infos has at least one
        /// element, because infos[0] is read without a check. The camera is centred on that volume,
        /// and a transfer curve is picked from the project or from the embedded list.
        /// </summary>
        [DebuggerNonUserCode]
        internal static Model CreateModelFromVolumes(BellaRel bellaRel, Tuple<string, FSharpList<Aardvark.Volumes.Coord>>[] transferFunctions, VolumeInfo[] infos, FSharpList<Aardvark.Volumes.Coord> emptyTransfer, Unit unitVar) {
            var info = infos[0];
            var size = new V3d(info.storeInfo.Size);
            // Dividing by the longest side scales the volume to at most 1 on every axis. For
            // example, a store of 512×256×128 becomes a box from 0 to (1, 0.5, 0.25) with centre
            // (0.5, 0.25, 0.125).
            var scaledBox = new Box3d(V3d.Zero, size / size.NormMax);
            // In that example the box's longest side is 1, so the orbit radius is 3.
            var radius = scaledBox.Size.NormMax * 3.0;
            var initialOrbit = Velvilio.Volumes.Api.OrbitController.initial;
            // Copies the controller's initial orbit, replacing the centre, both radius slots and
            // the V2d slot (set to 0.0001 and 100.0), and negating zoomSensitivity. The result is
            // then passed through withView.
            OrbitState orbitState = Velvilio.Volumes.Api.OrbitStateModule.withView(new OrbitState(initialOrbit.sky, scaledBox.Center, initialOrbit.phi, initialOrbit.theta, radius, initialOrbit.shift, initialOrbit.centerAnimation, initialOrbit.panAnimation, initialOrbit.targetPhi, initialOrbit.targetTheta, radius, initialOrbit.dragging, initialOrbit.lockedToScene, initialOrbit.dragStarts, initialOrbit.lastRender, initialOrbit.view, new V2d(0.0001, 100.0), initialOrbit.thetaRange, initialOrbit.moveSensitivity, -initialOrbit.zoomSensitivity, initialOrbit.speed));
            FSharpList<Aardvark.Volumes.Coord> transferFunction;
            // Order of preference: the project's own curve, then the first embedded curve, then
            // the two-point emptyTransfer.
            var projectTransfer = info.project.TransferFunction;
            if (projectTransfer != null) {
                transferFunction = projectTransfer.Value;
            } else if (transferFunctions.Length > 0) {
                transferFunction = transferFunctions[0].Item2;
            } else {
                transferFunction = emptyTransfer;
            }
            // The selection index is Some 0 only when the curve came from the embedded list. A
            // project curve is not one of the list entries, and with an empty list there is
            // nothing to select, so both of those cases give None.
            FSharpOption<int> transferFunctionIndex = info.project.TransferFunction == null ? (transferFunctions.Length > 0 ? FSharpOption<int>.Some(0) : null) : null;
            var transferLists = new FSharpList<Aardvark.Volumes.Coord>[transferFunctions.Length];
            for (int i = 0; i < transferLists.Length; i++) {
                transferLists[i] = transferFunctions[i].Item2;
            }
            // Both label maps are keyed by array position, so a key names the same element in
            // infos or in transferFunctions.
            var datasetLabels = FSharpHashMap<int, string>.OfArray(ArrayModule.MapIndexed<VolumeInfo, Tuple<int, string>>(VolumeIndexMapper.VolumeIndexNameInstance, infos));
            var transferLabels = FSharpHashMap<int, string>.OfArray(ArrayModule.MapIndexed<Tuple<string, FSharpList<Aardvark.Volumes.Coord>>, Tuple<int, string>>(PairIndexWithName.PairIndexWithNameInstance, transferFunctions));
            // activeDataIndex 0 and dataInfo Some info both point at the first volume. The chosen
            // curve fills both transferCoords and currentTransferCoords, so the two start out
            // equal.
            return new Model(bellaRel, orbitState, infos, datasetLabels, 0, FSharpOption<VolumeInfo>.Some(info), null, transferLists,
                transferLabels, transferFunctionIndex, transferFunction, transferFunction,
                new RefEqual(Velvilio.Volumes.Api.Histogram.emptyDataRanges), info.project.IsoThreshold, info.project.RenderMode, null, 0.01, 1.0, 0.5, CameraMode.Orbit, null,
                false, null, IndexList<Annotation>.Empty, null, Clipping.Off, 1.0, Velvilio.Volumes.Api.Interaction.Annotations, ImportModelModule.initial);
        }

        [CompilationArgumentCounts(new int[] { 1, 1 })]
        public static Model initial(BellaRel bellaRel, string dir) {
            // Transfer curves are read from manifest resources of the assembly that contains
            // Message.
            var assembly = typeof(Message).Assembly;
            // The resource names are filtered first. Choose then drops every name for which
            // AssemblyResourceLookup returns None, so unreadable entries leave no gap in the
            // array.
            var transferFunctions = ArrayModule.Choose<string, Tuple<string, FSharpList<Aardvark.Volumes.Coord>>>(new AssemblyResourceLookup(assembly), ArrayModule.Filter<string>(ResourceNameFilter.TransferFunctionFilterInstance, assembly.GetManifestResourceNames()));
            VolumeInfo[] infos = Array.Empty<VolumeInfo>();
            // Fallback curve made of two white control points, at 0 and at 1, used when neither a
            // project nor the embedded list supplies one.
            var emptyTransfer = FSharpList<Aardvark.Volumes.Coord>.Cons(new Aardvark.Volumes.Coord(0, C3f.White, 0), FSharpList<Aardvark.Volumes.Coord>.Cons(new Aardvark.Volumes.Coord(1, C3f.White, 1), FSharpList<Aardvark.Volumes.Coord>.Empty));
            // CreateModelFromVolumes needs at least one volume, and this length check guarantees
            // it. Otherwise the model is built by CreateEmptyModel.
            if (infos.Length > 0) {
                return CreateModelFromVolumes(bellaRel, transferFunctions, infos, emptyTransfer, null);
            }
            return CreateEmptyModel(bellaRel, transferFunctions, emptyTransfer, null);
        }

        /// <summary>
        /// Precondition: matchValue is Some. It returns a copy of model in which only the
        /// measurement changes, now spanning from its first point to the cursor, with a formatted
        /// length. The other measurement fields are carried over unchanged.
        /// </summary>
        [DebuggerNonUserCode]
        internal static Model AddMeasurement(Position cursor, Model model, FSharpOption<Measurement> matchValue, Unit unitVar) {
            var isMeasured = matchValue.Value.isMeasured;
            var start = matchValue.Value.start;
            var firstPoint = matchValue.Value.firstPoint;
            // The length is measured in physical space, from the stored first point to the
            // cursor's physical position.
            var length = (firstPoint - cursor.physicalPosition).Length;
            string lengthText;
            // Lengths below 0.01 are shown in μm with two decimals, after multiplying by 1000.
            // Longer ones are shown in mm with three decimals. For example, 0.0042 becomes
            // "4.20μm" and 1.23456 becomes "1.235mm".
            if (length < 0.01) {
                lengthText = PrintfModule.PrintFormatToStringThen<FSharpFunc<double, string>>(new PrintfFormat<FSharpFunc<double, string>, Unit, string, string, double>("%.2fμm")).Invoke(length * 1000);
            } else {
                lengthText = PrintfModule.PrintFormatToStringThen<FSharpFunc<double, string>>(new PrintfFormat<FSharpFunc<double, string>, Unit, string, string, double>("%.3fmm")).Invoke(length);
            }
            // The end is stored as cursor.position, while the first point and the length use the
            // physical position.
            var measurement = new Measurement(firstPoint, FSharpOption<V3d>.Some(cursor.position), lengthText, isMeasured, start);
            return new Model(model.shareData, model.orbitState, model.volumeInfos, model.datasetLabels, model.activeDataIndex, model.dataInfo, model.fileOpenInfo, model.transferLists, model.transferLabels, model.transferSelection, model.transferCoords, model.currentTransferCoords, model.rangesRef, model.thresholdValue, model.renderMode, model.previousRenderMode, model.eyeGap, model.cameraStep, model.sampleRate, model.cameraKind, model.cursorPosition, model.hasSecondHit, FSharpOption<Measurement>.Some(measurement), model.annotationList, model.selectedIndex, model.clipState, model.clipOffset, model.interactionState, model.importSource);
        }

        /// <summary>
        /// The click that ends a measurement: its end is fixed at the picked point with its
        /// distance, and it is marked measured, so cursor moves leave it alone. A click on a
        /// finished measurement starts a new one at the picked point.
        /// </summary>
        internal static Model EndMeasurement(Model model, Measurement measurement, Position position, Unit unitVar) {
            Measurement next;
            if (measurement.isMeasured) {
                // The new measurement starts at the clicked point: its first point is physical,
                // start is position.position, there is no end yet, and the text is "-".
                next = new Measurement(position.physicalPosition, null, "-", false, position.position);
            } else {
                // Only the measurement is taken from the model that AddMeasurement returns. It is
                // then rebuilt with isMeasured set to true, and the rest of that model is dropped.
                var ended = AddMeasurement(position, model, FSharpOption<Measurement>.Some(measurement), null).measurement.Value;
                next = new Measurement(ended.firstPoint, ended.end_, ended.message, true, ended.start);
            }
            return new Model(model.shareData, model.orbitState, model.volumeInfos, model.datasetLabels, model.activeDataIndex, model.dataInfo, model.fileOpenInfo, model.transferLists, model.transferLabels, model.transferSelection, model.transferCoords, model.currentTransferCoords, model.rangesRef, model.thresholdValue, model.renderMode, model.previousRenderMode, model.eyeGap, model.cameraStep, model.sampleRate, model.cameraKind, model.cursorPosition, model.hasSecondHit, FSharpOption<Measurement>.Some(next), model.annotationList, model.selectedIndex, model.clipState, model.clipOffset, model.interactionState, model.importSource);
        }

        /// <summary>
        /// Copies a project's settings into the model: transfer curve, iso threshold, render mode
        /// and annotations. It also swaps the project into dataInfo. The orbit, measurement,
        /// clipping and selectedIndex are kept as they are.
        /// </summary>
        [CompilationArgumentCounts(new int[] { 1, 1 })]
        public static Model applyProject(VolumeBrowser.Project project, Model model) {
            FSharpList<Aardvark.Volumes.Coord> transferFunction;
            if (project.TransferFunction != null) {
                transferFunction = project.TransferFunction.Value;
            } else {
                transferFunction = model.transferCoords;
            }
            FSharpList<Aardvark.Volumes.Coord> tf;
            // Same choice as transferFunction above. The two values fill transferCoords and
            // currentTransferCoords, so both end up holding the same curve.
            if (project.TransferFunction != null) {
                tf = project.TransferFunction.Value;
            } else {
                tf = model.transferCoords;
            }
            FSharpOption<int> transferFunctionIndex;
            // A curve taken from the project matches no list entry, so the selection is cleared.
            // When the model's curve is kept, its selection is kept too.
            if (project.TransferFunction == null) {
                transferFunctionIndex = model.transferSelection;
            } else {
                transferFunctionIndex = null;
            }
            var isoThreshold = project.IsoThreshold;
            var annotations = IndexListModule.ofList<Annotation>(project.Annotations);
            var renderMode = project.RenderMode;
            FSharpOption<VolumeInfo> currentInfo;
            // With no current dataInfo there is nothing to attach the project to, and dataInfo
            // stays None.
            if (model.dataInfo != null) {
                var info = model.dataInfo.Value;
                currentInfo = FSharpOption<VolumeInfo>.Some(new VolumeInfo(info.name, info.storeInfo, project, info.storePath));
            } else {
                currentInfo = null;
            }

            return new Model(model.shareData, model.orbitState, model.volumeInfos, model.datasetLabels, model.activeDataIndex, currentInfo, model.fileOpenInfo, model.transferLists, model.transferLabels, transferFunctionIndex, transferFunction, tf, model.rangesRef, isoThreshold, renderMode, model.previousRenderMode, model.eyeGap, model.cameraStep, model.sampleRate, model.cameraKind, model.cursorPosition, model.hasSecondHit, model.measurement, annotations, model.selectedIndex, model.clipState, model.clipOffset, model.interactionState, model.importSource);
        }

        /// <summary>
        /// Precondition: matchValue is Some. It writes the model's threshold, render mode,
        /// annotations, current transfer curve and selected annotation id into the volume's
        /// project. It saves the result through the shared sync when that is ready, and stores it
        /// in dataInfo. volumeInfos is left unchanged.
        /// </summary>
        [DebuggerNonUserCode]
        internal static Model SelectVolume(Model model, FSharpOption<VolumeInfo> matchValue, Unit unitVar) {
            var info = matchValue.Value;
            var project = info.project;
            var annotations = model.annotationList.AsList;
            var transferFunctions = FSharpOption<FSharpList<Aardvark.Volumes.Coord>>.Some(model.currentTransferCoords);
            FSharpOption<string> selectedAnnotation = null;
            // The selection is saved by annotation id rather than by Index. If selectedIndex no
            // longer resolves in annotationList, no selection is saved.
            var annotationIndex = model.selectedIndex;
            if (annotationIndex != null) {
                var annotation = model.annotationList.TryGet(annotationIndex.Value);
                if (annotation != null) {
                    selectedAnnotation = FSharpOption<string>.Some(annotation.Value.id);
                }
            }
            var updatedProject = new VolumeBrowser.Project(project.Version, project.Creation, project.StorePath, project.Name, project.DataInfo, model.thresholdValue, model.renderMode, project.Skipping, project.Lighting, project.WorldBox, project.Slices, project.OrbitCenter, project.OrbitRadius, project.OrbitPhi, project.OrbitTheta, annotations, selectedAnnotation, transferFunctions);
            var storepath = info.storePath;
            // Both conditions must hold for saving: the shared data must be ready and the volume
            // must have a storePath. Otherwise the updated project only reaches dataInfo.
            if (model.shareData.ready) {
                if (storepath != null) {
                    Velvilio.BellaRel.Synchronization.saveProject(model.shareData, storepath.Value, updatedProject);
                }
            }
            VolumeInfo volumeInfo = new VolumeInfo(info.name, info.storeInfo, updatedProject, info.storePath);
            return new Model(model.shareData, model.orbitState, model.volumeInfos, model.datasetLabels, model.activeDataIndex, FSharpOption<VolumeInfo>.Some(volumeInfo), model.fileOpenInfo, model.transferLists, model.transferLabels, model.transferSelection, model.transferCoords, model.currentTransferCoords, model.rangesRef, model.thresholdValue, model.renderMode, model.previousRenderMode, model.eyeGap, model.cameraStep, model.sampleRate, model.cameraKind, model.cursorPosition, model.hasSecondHit, model.measurement, model.annotationList, model.selectedIndex, model.clipState, model.clipOffset, model.interactionState, model.importSource);
        }

        /// <summary>
        /// Returns the annotation index the project's selected id points to, but only when the
        /// model has a current selection that still resolves and has a different id. It returns
        /// None when the current annotation already has that id. It also returns None when the
        /// model has no selection, when the project names none, or when no annotation carries the
        /// id.
        /// </summary>
        [CompilationArgumentCounts(new int[] { 1, 1 })]
        internal static FSharpOption<Index> applyAnnotationSelection(VolumeBrowser.Project project, Model model) {
            var currentIndex = model.selectedIndex;
            var selectedAnnotation = project.SelectedAnnotation;
            if (currentIndex != null && selectedAnnotation != null) {
                string text = selectedAnnotation.Value;
                var annotation = model.annotationList.TryGet(currentIndex.Value);
                if (annotation != null) {
                    if (string.Equals(annotation.Value.id, text)) {
                        return null;
                    }
                    // Searches the whole list for the first annotation whose id matches the
                    // project's selected id.
                    var annotationIndex = IndexListModule.tryPick<Annotation, Index>(new AnnotationIdMatcher(text), model.annotationList);
                    if (annotationIndex != null) {
                        return FSharpOption<Index>.Some(annotationIndex.Value);
                    } else {
                        return null;
                    }
                }
                return null;
            }
            return null;
        }

        /// <summary>
        /// Precondition: matchValue is Some and fileInfo.storePath is Some, because both are read
        /// with .Value.
        /// </summary>
        [DebuggerNonUserCode]
        internal static Model LoadVolumeFile(Model model, FileOpenInfo fileInfo, FSharpOption<Aardvark.Volumes.VolumeStoreInfo> matchValue, Unit unitVar) {
            var storeInfo = matchValue.Value;
            var name = fileInfo.project.Name;
            string label;
            if (name != null) {
                label = name.Value;
            } else {
                // With no project name, the label falls back to the file name of the store path.
                // For example, "/data/scan01" gives "scan01".
                label = System.IO.Path.GetFileName(fileInfo.storePath.Value);
            }
            var size = new V3d(storeInfo.Size);
            var scaledBox = new Box3d(V3d.Zero, size / size.NormMax);
            // The framing matches CreateModelFromVolumes, but the radius is 4 times the longest
            // side instead of 3. The current orbit's angles and sensitivities are kept rather than
            // reset.
            var radius = scaledBox.Size.NormMax * 4.0;
            var orbit = model.orbitState;
            var orbitState = Velvilio.Volumes.Api.OrbitStateModule.withView(
                new OrbitState(orbit.sky, scaledBox.Center, orbit.phi, orbit.theta, radius, orbit.shift,
                orbit.centerAnimation, orbit.panAnimation, orbit.targetPhi, orbit.targetTheta, radius, orbit.dragging,
                orbit.lockedToScene, orbit.dragStarts, orbit.lastRender, orbit.view, new V2d(0.0001, 100), orbit.thetaRange, orbit.moveSensitivity,
                orbit.zoomSensitivity, orbit.speed));
            var source = fileInfo.project;
            // The project's store path becomes the store that was opened (possibly located anew),
            // while saves go to the project file.
            var project_1 = new VolumeBrowser.Project(source.Version, source.Creation, fileInfo.storePath.Value, source.Name, source.DataInfo, source.IsoThreshold, source.RenderMode, source.Skipping, source.Lighting, source.WorldBox, source.Slices, source.OrbitCenter, source.OrbitRadius, source.OrbitPhi, source.OrbitTheta, source.Annotations, source.SelectedAnnotation, source.TransferFunction);
            // Before the project is applied, the histogram and data ranges are recomputed from the
            // new store, the measurement is cleared, clipping is turned off and clipOffset is set
            // to 1.
            var model_1 = applyProject(project_1, new Model(model.shareData, orbitState, model.volumeInfos, model.datasetLabels, model.activeDataIndex, model.dataInfo, model.fileOpenInfo, model.transferLists, model.transferLabels, model.transferSelection, model.transferCoords, model.currentTransferCoords,
                new RefEqual(Velvilio.Volumes.Api.Histogram.computeHistogramAndRanges(storeInfo)), model.thresholdValue, model.renderMode, model.previousRenderMode, model.eyeGap, model.cameraStep, model.sampleRate, model.cameraKind, model.cursorPosition, model.hasSecondHit, null,
                model.annotationList, model.selectedIndex, Clipping.Off, 1, model.interactionState, model.importSource));
            // The VolumeInfo's storePath holds projectPath, the project file, which is the path
            // SaveProject later writes to.
            var volumeInfo = new VolumeInfo(label, storeInfo, project_1, FSharpOption<string>.Some(fileInfo.projectPath));
            // applyProject built its dataInfo from the previous volume, so dataInfo is replaced
            // here with the newly loaded volume.
            return new Model(model_1.shareData, model_1.orbitState, model_1.volumeInfos, model_1.datasetLabels, model_1.activeDataIndex, FSharpOption<VolumeInfo>.Some(volumeInfo), model_1.fileOpenInfo, model_1.transferLists, model_1.transferLabels, model_1.transferSelection, model_1.transferCoords, model_1.currentTransferCoords, model_1.rangesRef, model_1.thresholdValue, model_1.renderMode, model_1.previousRenderMode, model_1.eyeGap, model_1.cameraStep, model_1.sampleRate, model_1.cameraKind, model_1.cursorPosition, model_1.hasSecondHit, model_1.measurement, model_1.annotationList, model_1.selectedIndex, model_1.clipState, model_1.clipOffset, model_1.interactionState, model_1.importSource);
        }

        /// <summary>
        /// Writes the active volume's project, with the model's annotation list, back to its
        /// project file. Precondition: activeDataIndex is a valid index into volumeInfos.
        /// </summary>
        [DebuggerNonUserCode]
        internal static Model SaveProject(Model model, Unit unitVar) {
            var info = model.volumeInfos[model.activeDataIndex];
            var source = info.project;
            var project_1 = new VolumeBrowser.Project(source.Version, source.Creation, source.StorePath, source.Name, source.DataInfo, source.IsoThreshold, source.RenderMode, source.Skipping, source.Lighting, source.WorldBox, source.Slices, source.OrbitCenter, source.OrbitRadius, source.OrbitPhi, source.OrbitTheta, model.annotationList.AsList, source.SelectedAnnotation, source.TransferFunction);
            // The project is serialized, and the infos mapped through ProjectVolumeMapper, before
            // the path checks. Those results are used only when the file is actually written.
            string text = ProjectModule.serialize(project_1);
            var infos_1 = ArrayModule.MapIndexed<VolumeInfo, VolumeInfo>(new ProjectVolumeMapper(model, project_1), model.volumeInfos);
            var storePath = info.storePath;
            // Without a path, the model is returned unchanged after a warning.
            if (storePath == null) {
                Log.Warn("no project path");
                return model;
            }
            var filepath = storePath.Value;
            // Only an existing file is overwritten. A missing file is never created; a message is
            // logged and the model is returned unchanged.
            if (System.IO.File.Exists(filepath)) {
                // Starts a timed report that Report.End closes after the write. If WriteAllText
                // throws, the exception leaves this method before Report.End runs and before any
                // model is returned.
                PrintfModule.PrintFormatToStringThen<Unit, FSharpFunc<string, Unit>>(ReportTimedStarter.ReportTimedStarterInstance, new PrintfFormat<FSharpFunc<string, Unit>, Unit, string, Unit, string>("Writing to: %s")).Invoke(filepath);
                System.IO.File.WriteAllText(filepath, text);
                Report.End();
                // Only volumeInfos changes, taking the infos mapped from the saved project.
                return new Model(model.shareData, model.orbitState, infos_1, model.datasetLabels, model.activeDataIndex, model.dataInfo, model.fileOpenInfo, model.transferLists, model.transferLabels, model.transferSelection, model.transferCoords, model.currentTransferCoords, model.rangesRef, model.thresholdValue, model.renderMode, model.previousRenderMode, model.eyeGap, model.cameraStep, model.sampleRate, model.cameraKind, model.cursorPosition, model.hasSecondHit, model.measurement, model.annotationList, model.selectedIndex, model.clipState, model.clipOffset, model.interactionState, model.importSource);
            }
            Log.Line("project file not found. did not save.");
            return model;
        }
    }
}
