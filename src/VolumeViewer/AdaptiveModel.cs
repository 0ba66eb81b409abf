/*
 * Builds the adaptive mirrors of the import and viewer models. Each constructor copies one
 * record's fields into changeable cells, seeded with the record's current values, so that views
 * can depend on single fields. Nested parts get adaptive objects of their own: the orbit state,
 * the annotation list and the import model, which the viewer constructor builds through the other
 * constructor. Each constructor keeps the record in __value and, as its last step, creates
 * __adaptive from a getter closure that is given this.
 */
using FSharp.Data.Adaptive;
using FSharp.Data.Traceable;
using ViewerSupport.Closures;

namespace VolumeViewer
{
    public partial class AdaptiveImportModel
    {
        /// <summary>One cell per field of the import model, holding its current values.</summary>
        public AdaptiveImportModel(ImportModel value)
        {
            // Option fields hold null for None, as F# represents it, so a missing source starts as
            // a null cell value.
            _source_ = new ChangeableValue<Microsoft.FSharp.Core.FSharpOption<VolumeSource>>(value.sourceOption);
            _volumeInfo_ = new ChangeableValue<Microsoft.FSharp.Core.FSharpOption<Aardvark.Volumes.VolumeInfo>>(value.volumeInfoOption);
            _outputFile_ = new ChangeableValue<Microsoft.FSharp.Core.FSharpOption<string>>(value.outputFileOption);
            _progress_ = new ChangeableValue<Microsoft.FSharp.Core.FSharpOption<double>>(value.progressOption);
            _completed_ = new ChangeableValue<Microsoft.FSharp.Core.FSharpOption<string>>(value.completedOption);
            _customSize_ = new ChangeableValue<Aardvark.Base.V3i>(value.customSizeValue);
            _imported_ = new ChangeableValue<bool>(value.importedFlag);
            // The thread pool is held in a cell like any plain value, not given an adaptive object
            // of its own.
            _threads_ = new ChangeableValue<ThreadPool<ImportMessage>>(value.threadPool);
            __value = value;
            // Placed after every cell and __value are assigned, so the closure is handed a fully
            // filled object.
            __adaptive = AValModule.custom(new AdaptiveClosures.ImportModelGetter { @this = this });
        }
    }

    public partial class AdaptiveModel
    {
        /// <summary>
        /// One cell per field of the viewer model; the camera, the annotations and the import state
        /// get their own adaptive objects.
        /// </summary>
        public AdaptiveModel(Model value)
        {
            _bellaRel_ = new ChangeableValue<BellaRel>(value.shareData);
            // The camera gets an AdaptiveOrbitState built from the orbit state, rather than one
            // cell for the whole record.
            _camera_ = new Velvilio.Volumes.Api.AdaptiveOrbitState(value.orbitState);
            _datasets_ = new ChangeableValue<VolumeInfo[]>(value.volumeInfos);
            // Labels sit in a ChangeableHashMap keyed by int, so one entry can be added or changed
            // without replacing the whole map.
            _datasetNames_ = new ChangeableHashMap<int, string>(value.datasetLabels);
            _dataIndex_ = new ChangeableValue<int>(value.activeDataIndex);
            _data_ = new ChangeableValue<Microsoft.FSharp.Core.FSharpOption<VolumeInfo>>(value.dataInfo);
            _file_ = new ChangeableValue<Microsoft.FSharp.Core.FSharpOption<FileOpenInfo>>(value.fileOpenInfo);
            _transfers_ = new ChangeableValue<Microsoft.FSharp.Collections.FSharpList<Aardvark.Volumes.Coord>[]>(value.transferLists);
            _transferNames_ = new ChangeableHashMap<int, string>(value.transferLabels);
            _transferIndex_ = new ChangeableValue<Microsoft.FSharp.Core.FSharpOption<int>>(value.transferSelection);
            _transfer_ = new ChangeableValue<Microsoft.FSharp.Collections.FSharpList<Aardvark.Volumes.Coord>>(value.transferCoords);
            _currentTranfer_ = new ChangeableValue<Microsoft.FSharp.Collections.FSharpList<Aardvark.Volumes.Coord>>(value.currentTransferCoords);
            _dataRanges_ = new ChangeableValue<Velvilio.Volumes.Api.RefEqual<Velvilio.Volumes.Api.DataRanges>>(value.rangesRef);
            _threshold_ = new ChangeableValue<double>(value.thresholdValue);
            _mode_ = new ChangeableValue<Aardvark.Volumes.VolumeRenderMode>(value.renderMode);
            _lastRenderMode_ = new ChangeableValue<Microsoft.FSharp.Core.FSharpOption<Aardvark.Volumes.VolumeRenderMode>>(value.previousRenderMode);
            _eyeSeparation_ = new ChangeableValue<double>(value.eyeGap);
            _cameraSpeed_ = new ChangeableValue<double>(value.cameraStep);
            _subsampling_ = new ChangeableValue<double>(value.sampleRate);
            _cameraMode_ = new ChangeableValue<CameraMode>(value.cameraKind);
            _cursor_ = new ChangeableValue<Microsoft.FSharp.Core.FSharpOption<Position>>(value.cursorPosition);
            _secondHit_ = new ChangeableValue<bool>(value.hasSecondHit);
            _currentMeasurement_ = new ChangeableValue<Microsoft.FSharp.Core.FSharpOption<Measurement>>(value.measurement);
            // Each annotation gets its own AdaptiveAnnotation, built, updated and matched through
            // the three closure instances, instead of one cell holding the whole list.
            _annotations_ = new ChangeableModelList<VolumeBrowser.Annotation, VolumeBrowser.AdaptiveAnnotation, VolumeBrowser.AdaptiveAnnotation>(value.annotationList,
                AdaptiveClosures.AnnotationToAdaptive.Instance, AdaptiveClosures.AdaptiveAnnotationUpdater.Instance, AdaptiveClosures.AdaptiveAnnotationIdentity.Instance);
            _selectedAnnotation_ = new ChangeableValue<Microsoft.FSharp.Core.FSharpOption<Index>>(value.selectedIndex);
            _clipping_ = new ChangeableValue<Clipping>(value.clipState);
            _clipDistance_ = new ChangeableValue<double>(value.clipOffset);
            _interaction_ = new ChangeableValue<Velvilio.Volumes.Api.Interaction>(value.interactionState);
            // The import state is mirrored field by field through the AdaptiveImportModel
            // constructor above, not held in a single cell.
            _importModel_ = new AdaptiveImportModel(value.importSource);
            __value = value;
            // As in the import model, this comes last, so the getter is handed this with every
            // cell already set.
            __adaptive = AValModule.custom(new AdaptiveClosures.ModelGetter { @this = this });
        }
    }
}
