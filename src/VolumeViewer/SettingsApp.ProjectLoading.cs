using System;
using System.IO;
using System.Reflection;
using Aardvark.Base;
using Aardvark.Volumes;
using FSharp.Data.Adaptive;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Velvilio.Volumes.Api;
using VolumeBrowser;

namespace VolumeViewer
{
    public static partial class SettingsApp
    {
        /// <summary>Closes the splash screen, if one is shown; later calls do nothing.</summary>
        public static void closeSplash()
        {
            var s = splash;
            if (s != null)
            {
                splash = null;
                s.Value.Dispose();
            }
        }

        /// <summary>
        /// Writes the model's settings into the project of the open volume (and to the project
        /// server while sharing, see SelectVolume); without an open volume the model is kept.
        /// </summary>
        public static Model applyProjectAndSync(Model model) =>
            model.dataInfo != null ? SelectVolume(model, model.dataInfo, null) : model;

        /// <summary>While a measurement is being placed, its end follows the picked point.</summary>
        internal static Model updateMeasurement(Position position, Model model)
        {
            var m = model.measurement;
            if (m != null && !m.Value.isMeasured)
                return AddMeasurement(position, model, m, null);
            return model;
        }

        /// <summary>
        /// Adds a point annotation at the picked point, remembering the camera position it was
        /// placed from. Without a picked point or an open volume nothing changes.
        /// </summary>
        internal static Model SyncAnnotation(Model model, Unit unitVar)
        {
            var cursor = model.cursorPosition;
            if (cursor == null || model.dataInfo == null)
                return model;
            var annotation = new Annotation(AnnotationKind.NewPoint(cursor.Value.position), model.orbitState.view.Location,
                "Annotation " + (model.annotationList.Count + 1), false, true, Guid.NewGuid().ToString());
            return applyProjectAndSync(new Model(model.shareData, model.orbitState, model.volumeInfos, model.datasetLabels, model.activeDataIndex, model.dataInfo, model.fileOpenInfo, model.transferLists, model.transferLabels, model.transferSelection, model.transferCoords, model.currentTransferCoords, model.rangesRef, model.thresholdValue, model.renderMode, model.previousRenderMode, model.eyeGap, model.cameraStep, model.sampleRate, model.cameraKind, model.cursorPosition, model.hasSecondHit, model.measurement, model.annotationList.Add(annotation), model.selectedIndex, model.clipState, model.clipOffset, model.interactionState, model.importSource));
        }

        /// <summary>
        /// A .cti project was opened: it is shown in the file dialog of the page with the store it
        /// names (None when that store is not there, so it can be located) until LoadFile loads it.
        /// </summary>
        internal static Model LoadProject(Model model, string path, FSharpOption<Project> project, Unit unitVar)
        {
            var p = project.Value;
            var storePath = p.StorePath != null && File.Exists(p.StorePath) ? FSharpOption<string>.Some(p.StorePath) : null;
            var file = FSharpOption<FileOpenInfo>.Some(new FileOpenInfo(p, path, storePath));
            return new Model(model.shareData, model.orbitState, model.volumeInfos, model.datasetLabels, model.activeDataIndex, model.dataInfo, file, model.transferLists, model.transferLabels, model.transferSelection, model.transferCoords, model.currentTransferCoords, model.rangesRef, model.thresholdValue, model.renderMode, model.previousRenderMode, model.eyeGap, model.cameraStep, model.sampleRate, model.cameraKind, model.cursorPosition, model.hasSecondHit, model.measurement, model.annotationList, model.selectedIndex, model.clipState, model.clipOffset, model.interactionState, model.importSource);
        }

        /// <summary>
        /// A .store was opened: its default project (threshold from Otsu, a peak transfer function)
        /// and ranges replace the shown volume. It has no project file until saved as one.
        /// </summary>
        internal static Model LoadStoreProject(Model model, string path, FSharpOption<RangedProject<DataRanges, Project, VolumeStoreInfo>> store, Unit unitVar)
        {
            var loaded = store.Value;
            var storeInfo = loaded.storeInfo;
            var project = loaded.project;
            var size = new V3d(storeInfo.Size);
            var scaledBox = new Box3d(V3d.Zero, size / size.NormMax);
            // Same camera placement as LoadVolumeFile: centred on the volume, 4 times its extent away.
            var radius = scaledBox.Size.NormMax * 4.0;
            var orbit = model.orbitState;
            var orbitState = OrbitStateModule.withView(
                new OrbitState(orbit.sky, scaledBox.Center, orbit.phi, orbit.theta, radius, orbit.shift,
                orbit.centerAnimation, orbit.panAnimation, orbit.targetPhi, orbit.targetTheta, radius, orbit.dragging,
                orbit.lockedToScene, orbit.dragStarts, orbit.lastRender, orbit.view, new V2d(0.0001, 100), orbit.thetaRange, orbit.moveSensitivity,
                orbit.zoomSensitivity, orbit.speed));
            var model_1 = applyProject(project, new Model(model.shareData, orbitState, model.volumeInfos, model.datasetLabels, model.activeDataIndex, null, model.fileOpenInfo, model.transferLists, model.transferLabels, model.transferSelection, model.transferCoords, model.currentTransferCoords,
                new RefEqual<DataRanges>(loaded.ranges), model.thresholdValue, model.renderMode, model.previousRenderMode, model.eyeGap, model.cameraStep, model.sampleRate, model.cameraKind, model.cursorPosition, model.hasSecondHit, null,
                model.annotationList, null, Clipping.Off, 1.0, model.interactionState, model.importSource));
            var label = project.Name != null ? project.Name.Value : Path.GetFileName(path);
            var volumeInfo = new VolumeInfo(label, storeInfo, project, null);
            return new Model(model_1.shareData, model_1.orbitState, model_1.volumeInfos, model_1.datasetLabels, model_1.activeDataIndex, FSharpOption<VolumeInfo>.Some(volumeInfo), model_1.fileOpenInfo, model_1.transferLists, model_1.transferLabels, model_1.transferSelection, model_1.transferCoords, model_1.currentTransferCoords, model_1.rangesRef, model_1.thresholdValue, model_1.renderMode, model_1.previousRenderMode, model_1.eyeGap, model_1.cameraStep, model_1.sampleRate, model_1.cameraKind, model_1.cursorPosition, model_1.hasSecondHit, model_1.measurement, model_1.annotationList, model_1.selectedIndex, model_1.clipState, model_1.clipOffset, model_1.interactionState, model_1.importSource);
        }

        /// <summary>
        /// The model before any volume is open: the orbit camera at its start, the transfer-function
        /// presets (the first one selected) or the white ramp when there are none.
        /// </summary>
        internal static Model CreateEmptyModel(BellaRel bellaRel, Tuple<string, FSharpList<Coord>>[] transferFunctions, FSharpList<Coord> emptyTransfer, Unit unitVar)
        {
            var transferLists = new FSharpList<Coord>[transferFunctions.Length];
            for (int i = 0; i < transferLists.Length; i++)
                transferLists[i] = transferFunctions[i].Item2;
            var transfer = transferLists.Length > 0 ? transferLists[0] : emptyTransfer;
            var transferIndex = transferLists.Length > 0 ? FSharpOption<int>.Some(0) : null;
            var transferLabels = FSharpHashMap<int, string>.OfArray(ArrayModule.MapIndexed<Tuple<string, FSharpList<Coord>>, Tuple<int, string>>(PairIndexWithName.PairIndexWithNameInstance, transferFunctions));
            return new Model(bellaRel, OrbitController.initial, new VolumeInfo[0], FSharpHashMap<int, string>.Empty, 0, null, null, transferLists,
                transferLabels, transferIndex, transfer, transfer,
                new RefEqual<DataRanges>(Histogram.emptyDataRanges), 0.0, VolumeRenderMode.Iso, null, 0.01, 1.0, 0.5, CameraMode.Orbit, null,
                false, null, IndexList<Annotation>.Empty, null, Clipping.Off, 1.0, Interaction.Annotations, ImportModelModule.initial);
        }

        internal sealed partial class AssemblyResourceLookup
        {
            /// <summary>
            /// Reads the embedded transfer function (FsPickler JSON, opacities remapped as for a .tf2
            /// file) and names it after the resource, e.g. "bone.tf2" gives "bone".
            /// </summary>
            public override FSharpOption<Tuple<string, FSharpList<Coord>>> Invoke(string name)
            {
                string text;
                using (var s = self.GetManifestResourceStream(name))
                using (var r = new StreamReader(s))
                    text = r.ReadToEnd();
                var coords = TransferFunction.tryOfString<FSharpList<Coord>>(text);
                if (coords == null)
                    return null;
                var label = Path.GetFileNameWithoutExtension(name);
                return FSharpOption<Tuple<string, FSharpList<Coord>>>.Some(Tuple.Create(label.Substring(label.LastIndexOf('.') + 1),
                    ListModule.Map(TransferFunction.OpacityAdjuster.OpacityAdjusterInstance, coords.Value)));
            }
        }
    }
}
