/*
 * Keeps a mutable, observable mirror of two immutable records, ImportModel and Model, so that
 * dependent adaptive computations re-run only for the fields that changed. Each mirror holds one
 * changeable cell per record field, plus the last record it saw and an adaptive value for the
 * record as a whole. Update is the only path that writes these cells: it returns at once when the
 * incoming record is shallow-equal to the stored one, and otherwise stores it, marks the
 * whole-record value and pushes every field into its cell. AdaptiveModel also passes its nested
 * parts (camera, annotations, import state) on to their own Update methods, and consumers read all
 * of it through read-only adaptive views.
 */
using System;
namespace VolumeViewer
{
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    [global::System.Serializable]
    public partial class AdaptiveImportModel
    {
        /// <summary>
        /// One changeable cell per ImportModel field; Update is the only place in this class that
        /// assigns them, and the public properties hand them out only as read-only IAdaptiveValue
        /// views.
        /// </summary>
        internal global::FSharp.Data.Adaptive.ChangeableValue<global::Microsoft.FSharp.Core.FSharpOption<global::VolumeViewer.VolumeSource>> _source_;
        internal global::FSharp.Data.Adaptive.ChangeableValue<global::Microsoft.FSharp.Core.FSharpOption<global::Aardvark.Volumes.VolumeInfo>> _volumeInfo_;
        internal global::FSharp.Data.Adaptive.ChangeableValue<global::Microsoft.FSharp.Core.FSharpOption<string>> _outputFile_;
        internal global::FSharp.Data.Adaptive.ChangeableValue<global::Microsoft.FSharp.Core.FSharpOption<double>> _progress_;
        internal global::FSharp.Data.Adaptive.ChangeableValue<global::Microsoft.FSharp.Core.FSharpOption<string>> _completed_;
        internal global::FSharp.Data.Adaptive.ChangeableValue<global::Aardvark.Base.V3i> _customSize_;
        internal global::FSharp.Data.Adaptive.ChangeableValue<bool> _imported_;
        /// <summary>
        /// Holds the thread pool value from the record as a single opaque cell, so a new pool
        /// instance replaces the old one wholesale rather than being diffed.
        /// </summary>
        internal global::FSharp.Data.Adaptive.ChangeableValue<global::FSharp.Data.Adaptive.ThreadPool<global::VolumeViewer.ImportMessage>> _threads_;
        /// <summary>
        /// The last record passed to Update; the next Update compares against it to decide whether
        /// anything needs to be pushed.
        /// </summary>
        internal global::VolumeViewer.ImportModel __value;
        /// <summary>
        /// Adaptive view of the whole record, exposed as Current; Update marks it outdated whenever
        /// a different record arrives, so observers of the whole record are notified even if they
        /// read no individual field.
        /// </summary>
        internal global::FSharp.Data.Adaptive.IAdaptiveValue<global::VolumeViewer.ImportModel> __adaptive;
        /// <summary>
        /// Factory taking the initial record; it only wraps the constructor, so the result is a new
        /// mirror on every call.
        /// </summary>
        public static global::VolumeViewer.AdaptiveImportModel Create(global::VolumeViewer.ImportModel value)
        {
            return (new global::VolumeViewer.AdaptiveImportModel(value));
        }
        /// <summary>
        /// Pairs a creation closure and an update closure so generic code can build and refresh
        /// this mirror without naming the type; each get builds a new Unpersist wrapping the shared
        /// Instance singletons.
        /// </summary>
        public static global::Adaptify.Unpersist<global::VolumeViewer.ImportModel, global::VolumeViewer.AdaptiveImportModel> Unpersist
        {
            get
            {
                return (new global::Adaptify.Unpersist<global::VolumeViewer.ImportModel, global::VolumeViewer.AdaptiveImportModel>(global::ViewerSupport.Closures.AdaptiveClosures.ImportModelToAdaptive.Instance, global::ViewerSupport.Closures.AdaptiveClosures.AdaptiveImportModelUpdater.Instance));
            }
        }
        /// <summary>
        /// Must run inside a running adaptive transaction, because setting Value on a
        /// ChangeableValue and Transaction.Mark both act on the current transaction.
        /// </summary>
        public void Update(global::VolumeViewer.ImportModel value)
        {
            // Shallow comparison rather than structural equality: handing back the very same
            // record leaves every cell untouched and costs nothing, while a structurally equal but
            // distinct record still goes through the assignments below.
            if (global::FSharp.Data.Adaptive.ShallowEqualityComparer<global::VolumeViewer.ImportModel>.ShallowEquals(value, this.__value))
            {
            }
            else
            {
                // Stored before the cells are written, so a later Update that receives this same
                // record takes the empty branch above.
                this.__value = value;
                // Marks the whole-record adaptive value outdated in the current transaction, so
                // dependents of Current re-evaluate once the transaction ends.
                global::FSharp.Data.Adaptive.Transaction.Mark(((global::FSharp.Data.Adaptive.IAdaptiveObject)(this.__adaptive)));
                // Each assignment goes to a ChangeableValue, which compares the new value with the
                // old one and marks dependents only when they differ, so fields that kept their
                // value trigger no recomputation even though every line runs.
                this._source_.Value = value.sourceOption;
                this._volumeInfo_.Value = value.volumeInfoOption;
                this._outputFile_.Value = value.outputFileOption;
                this._progress_.Value = value.progressOption;
                this._completed_.Value = value.completedOption;
                // V3i is a value type, so this cell changes only when one of its three components
                // actually differs.
                this._customSize_.Value = value.customSizeValue;
                this._imported_.Value = value.importedFlag;
                this._threads_.Value = value.threadPool;
            }
        }
        /// <summary>
        /// Returns the whole-record adaptive value rather than a cell; reading it makes a
        /// computation depend on every field at once, so prefer the field properties when only one
        /// is needed.
        /// </summary>
        public global::FSharp.Data.Adaptive.IAdaptiveValue<global::VolumeViewer.ImportModel> Current
        {
          get
          {
            return this.__adaptive;
          }
        }
        /// <summary>
        /// The cast exposes the changeable cell as a read-only IAdaptiveValue, so consumers can
        /// observe the value but cannot assign it and bypass Update.
        /// </summary>
        public global::FSharp.Data.Adaptive.IAdaptiveValue<global::Microsoft.FSharp.Core.FSharpOption<global::VolumeViewer.VolumeSource>> source
        {
          get
          {
            return ((global::FSharp.Data.Adaptive.IAdaptiveValue<global::Microsoft.FSharp.Core.FSharpOption<global::VolumeViewer.VolumeSource>>)(this._source_));
          }
        }
        public global::FSharp.Data.Adaptive.IAdaptiveValue<global::Microsoft.FSharp.Core.FSharpOption<global::Aardvark.Volumes.VolumeInfo>> volumeInfo
        {
          get
          {
            return ((global::FSharp.Data.Adaptive.IAdaptiveValue<global::Microsoft.FSharp.Core.FSharpOption<global::Aardvark.Volumes.VolumeInfo>>)(this._volumeInfo_));
          }
        }
        public global::FSharp.Data.Adaptive.IAdaptiveValue<global::Microsoft.FSharp.Core.FSharpOption<string>> outputFile
        {
          get
          {
            return ((global::FSharp.Data.Adaptive.IAdaptiveValue<global::Microsoft.FSharp.Core.FSharpOption<string>>)(this._outputFile_));
          }
        }
        public global::FSharp.Data.Adaptive.IAdaptiveValue<global::Microsoft.FSharp.Core.FSharpOption<double>> progress
        {
          get
          {
            return ((global::FSharp.Data.Adaptive.IAdaptiveValue<global::Microsoft.FSharp.Core.FSharpOption<double>>)(this._progress_));
          }
        }
        public global::FSharp.Data.Adaptive.IAdaptiveValue<global::Microsoft.FSharp.Core.FSharpOption<string>> completed
        {
          get
          {
            return ((global::FSharp.Data.Adaptive.IAdaptiveValue<global::Microsoft.FSharp.Core.FSharpOption<string>>)(this._completed_));
          }
        }
        public global::FSharp.Data.Adaptive.IAdaptiveValue<global::Aardvark.Base.V3i> customSize
        {
          get
          {
            return ((global::FSharp.Data.Adaptive.IAdaptiveValue<global::Aardvark.Base.V3i>)(this._customSize_));
          }
        }
        public global::FSharp.Data.Adaptive.IAdaptiveValue<bool> imported
        {
          get
          {
            return ((global::FSharp.Data.Adaptive.IAdaptiveValue<bool>)(this._imported_));
          }
        }
        /// <summary>
        /// Same read-only view as the other field properties; the thread pool is observed as one
        /// value, so any replacement of the pool invalidates all its readers.
        /// </summary>
        public global::FSharp.Data.Adaptive.IAdaptiveValue<global::FSharp.Data.Adaptive.ThreadPool<global::VolumeViewer.ImportMessage>> threads
        {
          get
          {
            return ((global::FSharp.Data.Adaptive.IAdaptiveValue<global::FSharp.Data.Adaptive.ThreadPool<global::VolumeViewer.ImportMessage>>)(this._threads_));
          }
        }
    }
}
namespace VolumeViewer
{
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    [global::System.Serializable]
    public partial class AdaptiveModel
    {
        /// <summary>
        /// Cells for the Model fields; most are plain ChangeableValue, while camera, annotations
        /// and import state are nested adaptive objects that Update refreshes through their own
        /// Update methods rather than by replacement.
        /// </summary>
        internal global::FSharp.Data.Adaptive.ChangeableValue<global::VolumeViewer.BellaRel> _bellaRel_;
        /// <summary>
        /// A nested adaptive object, not a cell: it is kept for the mirror's lifetime and updated
        /// in place, so readers of camera keep a stable reference.
        /// </summary>
        internal global::Velvilio.Volumes.Api.AdaptiveOrbitState _camera_;
        internal global::FSharp.Data.Adaptive.ChangeableValue<global::VolumeViewer.VolumeInfo[]> _datasets_;
        /// <summary>
        /// A changeable hash map rather than a single cell, so readers see per-key changes to the
        /// dataset names instead of a whole new map.
        /// </summary>
        internal global::FSharp.Data.Adaptive.ChangeableHashMap<int, string> _datasetNames_;
        internal global::FSharp.Data.Adaptive.ChangeableValue<int> _dataIndex_;
        internal global::FSharp.Data.Adaptive.ChangeableValue<global::Microsoft.FSharp.Core.FSharpOption<global::VolumeViewer.VolumeInfo>> _data_;
        internal global::FSharp.Data.Adaptive.ChangeableValue<global::Microsoft.FSharp.Core.FSharpOption<global::VolumeViewer.FileOpenInfo>> _file_;
        /// <summary>
        /// The full array of transfer coordinate lists is one cell; replacing the array invalidates
        /// every reader of transfers, even if only one list changed.
        /// </summary>
        internal global::FSharp.Data.Adaptive.ChangeableValue<global::Microsoft.FSharp.Collections.FSharpList<global::Aardvark.Volumes.Coord>[]> _transfers_;
        internal global::FSharp.Data.Adaptive.ChangeableHashMap<int, string> _transferNames_;
        internal global::FSharp.Data.Adaptive.ChangeableValue<global::Microsoft.FSharp.Core.FSharpOption<int>> _transferIndex_;
        internal global::FSharp.Data.Adaptive.ChangeableValue<global::Microsoft.FSharp.Collections.FSharpList<global::Aardvark.Volumes.Coord>> _transfer_;
        internal global::FSharp.Data.Adaptive.ChangeableValue<global::Microsoft.FSharp.Collections.FSharpList<global::Aardvark.Volumes.Coord>> _currentTranfer_;
        /// <summary>
        /// The wrapper type decides what counts as a change when this cell compares old and new
        /// values on assignment.
        /// </summary>
        internal global::FSharp.Data.Adaptive.ChangeableValue<global::Velvilio.Volumes.Api.RefEqual<global::Velvilio.Volumes.Api.DataRanges>> _dataRanges_;
        internal global::FSharp.Data.Adaptive.ChangeableValue<double> _threshold_;
        internal global::FSharp.Data.Adaptive.ChangeableValue<global::Aardvark.Volumes.VolumeRenderMode> _mode_;
        internal global::FSharp.Data.Adaptive.ChangeableValue<global::Microsoft.FSharp.Core.FSharpOption<global::Aardvark.Volumes.VolumeRenderMode>> _lastRenderMode_;
        internal global::FSharp.Data.Adaptive.ChangeableValue<double> _eyeSeparation_;
        internal global::FSharp.Data.Adaptive.ChangeableValue<double> _cameraSpeed_;
        internal global::FSharp.Data.Adaptive.ChangeableValue<double> _subsampling_;
        internal global::FSharp.Data.Adaptive.ChangeableValue<global::VolumeViewer.CameraMode> _cameraMode_;
        internal global::FSharp.Data.Adaptive.ChangeableValue<global::Microsoft.FSharp.Core.FSharpOption<global::VolumeViewer.Position>> _cursor_;
        internal global::FSharp.Data.Adaptive.ChangeableValue<bool> _secondHit_;
        internal global::FSharp.Data.Adaptive.ChangeableValue<global::Microsoft.FSharp.Core.FSharpOption<global::VolumeViewer.Measurement>> _currentMeasurement_;
        /// <summary>
        /// Keeps one AdaptiveAnnotation per Annotation in the record's list; the list's own Update
        /// matches entries and updates the existing adaptive elements rather than rebuilding them
        /// all.
        /// </summary>
        internal global::FSharp.Data.Traceable.ChangeableModelList<global::VolumeBrowser.Annotation, global::VolumeBrowser.AdaptiveAnnotation, global::VolumeBrowser.AdaptiveAnnotation> _annotations_;
        internal global::FSharp.Data.Adaptive.ChangeableValue<global::Microsoft.FSharp.Core.FSharpOption<global::FSharp.Data.Adaptive.Index>> _selectedAnnotation_;
        internal global::FSharp.Data.Adaptive.ChangeableValue<global::VolumeViewer.Clipping> _clipping_;
        internal global::FSharp.Data.Adaptive.ChangeableValue<double> _clipDistance_;
        internal global::FSharp.Data.Adaptive.ChangeableValue<global::Velvilio.Volumes.Api.Interaction> _interaction_;
        /// <summary>
        /// Nested mirror of the import state; the same instance is kept and refreshed by its
        /// Update, so it follows the ImportModel rules above.
        /// </summary>
        internal global::VolumeViewer.AdaptiveImportModel _importModel_;
        /// <summary>
        /// Last Model passed to Update, used as the baseline for the next shallow comparison.
        /// </summary>
        internal global::VolumeViewer.Model __value;
        internal global::FSharp.Data.Adaptive.IAdaptiveValue<global::VolumeViewer.Model> __adaptive;
        /// <summary>
        /// Wraps the constructor with the initial Model; every call builds an independent mirror
        /// tree, including the nested camera, annotation and import mirrors.
        /// </summary>
        public static global::VolumeViewer.AdaptiveModel Create(global::VolumeViewer.Model value)
        {
            return (new global::VolumeViewer.AdaptiveModel(value));
        }
        /// <summary>
        /// Factory pair for generic code: the first closure builds an AdaptiveModel from a Model,
        /// the second applies a new Model to an existing one; each get returns a new wrapper around
        /// the same Instance singletons.
        /// </summary>
        public static global::Adaptify.Unpersist<global::VolumeViewer.Model, global::VolumeViewer.AdaptiveModel> Unpersist
        {
            get
            {
                return (new global::Adaptify.Unpersist<global::VolumeViewer.Model, global::VolumeViewer.AdaptiveModel>(global::ViewerSupport.Closures.AdaptiveClosures.ModelToAdaptive.Instance, global::ViewerSupport.Closures.AdaptiveClosures.AdaptiveModelUpdater.Instance));
            }
        }
        /// <summary>
        /// Pushes a new Model into the mirror; like the import variant it needs a running
        /// transaction and does nothing when the record is the same one already stored.
        /// </summary>
        public void Update(global::VolumeViewer.Model value)
        {
            // A shallow match skips the whole tree, including the nested Update calls below, so an
            // unchanged parent record never reaches the camera, annotation or import mirrors.
            if (global::FSharp.Data.Adaptive.ShallowEqualityComparer<global::VolumeViewer.Model>.ShallowEquals(value, this.__value))
            {
            }
            else
            {
                // Recorded first so a repeated Update with this record is a no-op; the field
                // pushes that follow all read from the incoming value, not from this field.
                this.__value = value;
                // Invalidates the whole-record view once per changed record, in addition to
                // whatever per-field cells change below.
                global::FSharp.Data.Adaptive.Transaction.Mark(((global::FSharp.Data.Adaptive.IAdaptiveObject)(this.__adaptive)));
                this._bellaRel_.Value = value.shareData;
                // Delegates to the nested camera mirror, which applies its own comparison to the
                // orbit state rather than replacing the camera object.
                this._camera_.Update(value.orbitState);
                this._datasets_.Value = value.volumeInfos;
                // Assigning Value on a ChangeableHashMap replaces the whole map contents with the
                // record's labels, so keys missing from the new map are removed.
                this._datasetNames_.Value = value.datasetLabels;
                this._dataIndex_.Value = value.activeDataIndex;
                this._data_.Value = value.dataInfo;
                this._file_.Value = value.fileOpenInfo;
                this._transfers_.Value = value.transferLists;
                this._transferNames_.Value = value.transferLabels;
                this._transferIndex_.Value = value.transferSelection;
                this._transfer_.Value = value.transferCoords;
                this._currentTranfer_.Value = value.currentTransferCoords;
                this._dataRanges_.Value = value.rangesRef;
                this._threshold_.Value = value.thresholdValue;
                this._mode_.Value = value.renderMode;
                this._lastRenderMode_.Value = value.previousRenderMode;
                this._eyeSeparation_.Value = value.eyeGap;
                this._cameraSpeed_.Value = value.cameraStep;
                this._subsampling_.Value = value.sampleRate;
                this._cameraMode_.Value = value.cameraKind;
                this._cursor_.Value = value.cursorPosition;
                this._secondHit_.Value = value.hasSecondHit;
                this._currentMeasurement_.Value = value.measurement;
                // The model list compares the new annotation list with its current contents and
                // updates, adds or removes adaptive annotations to match, so readers of
                // annotations see element changes rather than a new list.
                this._annotations_.Update(value.annotationList);
                this._selectedAnnotation_.Value = value.selectedIndex;
                this._clipping_.Value = value.clipState;
                this._clipDistance_.Value = value.clipOffset;
                this._interaction_.Value = value.interactionState;
                // Runs last, and the nested Update does its own shallow check, so an unchanged
                // import record leaves all import cells alone even when other Model fields
                // changed.
                this._importModel_.Update(value.importSource);
            }
        }
        /// <summary>
        /// Whole-record adaptive value; Update marks it on every distinct incoming Model, so
        /// anything reading it recomputes on any change at all.
        /// </summary>
        public global::FSharp.Data.Adaptive.IAdaptiveValue<global::VolumeViewer.Model> Current
        {
          get
          {
            return this.__adaptive;
          }
        }
        public global::FSharp.Data.Adaptive.IAdaptiveValue<global::VolumeViewer.BellaRel> bellaRel
        {
          get
          {
            return ((global::FSharp.Data.Adaptive.IAdaptiveValue<global::VolumeViewer.BellaRel>)(this._bellaRel_));
          }
        }
        /// <summary>
        /// Returned without an interface view because the camera is itself an adaptive mirror whose
        /// own properties are what consumers observe.
        /// </summary>
        public global::Velvilio.Volumes.Api.AdaptiveOrbitState camera
        {
          get
          {
            return ((global::Velvilio.Volumes.Api.AdaptiveOrbitState)(this._camera_));
          }
        }
        public global::FSharp.Data.Adaptive.IAdaptiveValue<global::VolumeViewer.VolumeInfo[]> datasets
        {
          get
          {
            return ((global::FSharp.Data.Adaptive.IAdaptiveValue<global::VolumeViewer.VolumeInfo[]>)(this._datasets_));
          }
        }
        /// <summary>
        /// Exposed as IAdaptiveHashMap so readers can follow key-level changes and cannot write to
        /// the map.
        /// </summary>
        public global::FSharp.Data.Adaptive.IAdaptiveHashMap<int, string> datasetNames
        {
          get
          {
            return ((global::FSharp.Data.Adaptive.IAdaptiveHashMap<int, string>)(this._datasetNames_));
          }
        }
        public global::FSharp.Data.Adaptive.IAdaptiveValue<int> dataIndex
        {
          get
          {
            return ((global::FSharp.Data.Adaptive.IAdaptiveValue<int>)(this._dataIndex_));
          }
        }
        public global::FSharp.Data.Adaptive.IAdaptiveValue<global::Microsoft.FSharp.Core.FSharpOption<global::VolumeViewer.VolumeInfo>> data
        {
          get
          {
            return ((global::FSharp.Data.Adaptive.IAdaptiveValue<global::Microsoft.FSharp.Core.FSharpOption<global::VolumeViewer.VolumeInfo>>)(this._data_));
          }
        }
        public global::FSharp.Data.Adaptive.IAdaptiveValue<global::Microsoft.FSharp.Core.FSharpOption<global::VolumeViewer.FileOpenInfo>> file
        {
          get
          {
            return ((global::FSharp.Data.Adaptive.IAdaptiveValue<global::Microsoft.FSharp.Core.FSharpOption<global::VolumeViewer.FileOpenInfo>>)(this._file_));
          }
        }
        public global::FSharp.Data.Adaptive.IAdaptiveValue<global::Microsoft.FSharp.Collections.FSharpList<global::Aardvark.Volumes.Coord>[]> transfers
        {
          get
          {
            return ((global::FSharp.Data.Adaptive.IAdaptiveValue<global::Microsoft.FSharp.Collections.FSharpList<global::Aardvark.Volumes.Coord>[]>)(this._transfers_));
          }
        }
        public global::FSharp.Data.Adaptive.IAdaptiveHashMap<int, string> transferNames
        {
          get
          {
            return ((global::FSharp.Data.Adaptive.IAdaptiveHashMap<int, string>)(this._transferNames_));
          }
        }
        public global::FSharp.Data.Adaptive.IAdaptiveValue<global::Microsoft.FSharp.Core.FSharpOption<int>> transferIndex
        {
          get
          {
            return ((global::FSharp.Data.Adaptive.IAdaptiveValue<global::Microsoft.FSharp.Core.FSharpOption<int>>)(this._transferIndex_));
          }
        }
        public global::FSharp.Data.Adaptive.IAdaptiveValue<global::Microsoft.FSharp.Collections.FSharpList<global::Aardvark.Volumes.Coord>> transfer
        {
          get
          {
            return ((global::FSharp.Data.Adaptive.IAdaptiveValue<global::Microsoft.FSharp.Collections.FSharpList<global::Aardvark.Volumes.Coord>>)(this._transfer_));
          }
        }
        public global::FSharp.Data.Adaptive.IAdaptiveValue<global::Microsoft.FSharp.Collections.FSharpList<global::Aardvark.Volumes.Coord>> currentTranfer
        {
          get
          {
            return ((global::FSharp.Data.Adaptive.IAdaptiveValue<global::Microsoft.FSharp.Collections.FSharpList<global::Aardvark.Volumes.Coord>>)(this._currentTranfer_));
          }
        }
        public global::FSharp.Data.Adaptive.IAdaptiveValue<global::Velvilio.Volumes.Api.RefEqual<global::Velvilio.Volumes.Api.DataRanges>> dataRanges
        {
          get
          {
            return ((global::FSharp.Data.Adaptive.IAdaptiveValue<global::Velvilio.Volumes.Api.RefEqual<global::Velvilio.Volumes.Api.DataRanges>>)(this._dataRanges_));
          }
        }
        public global::FSharp.Data.Adaptive.IAdaptiveValue<double> threshold
        {
          get
          {
            return ((global::FSharp.Data.Adaptive.IAdaptiveValue<double>)(this._threshold_));
          }
        }
        public global::FSharp.Data.Adaptive.IAdaptiveValue<global::Aardvark.Volumes.VolumeRenderMode> mode
        {
          get
          {
            return ((global::FSharp.Data.Adaptive.IAdaptiveValue<global::Aardvark.Volumes.VolumeRenderMode>)(this._mode_));
          }
        }
        public global::FSharp.Data.Adaptive.IAdaptiveValue<global::Microsoft.FSharp.Core.FSharpOption<global::Aardvark.Volumes.VolumeRenderMode>> lastRenderMode
        {
          get
          {
            return ((global::FSharp.Data.Adaptive.IAdaptiveValue<global::Microsoft.FSharp.Core.FSharpOption<global::Aardvark.Volumes.VolumeRenderMode>>)(this._lastRenderMode_));
          }
        }
        public global::FSharp.Data.Adaptive.IAdaptiveValue<double> eyeSeparation
        {
          get
          {
            return ((global::FSharp.Data.Adaptive.IAdaptiveValue<double>)(this._eyeSeparation_));
          }
        }
        public global::FSharp.Data.Adaptive.IAdaptiveValue<double> cameraSpeed
        {
          get
          {
            return ((global::FSharp.Data.Adaptive.IAdaptiveValue<double>)(this._cameraSpeed_));
          }
        }
        public global::FSharp.Data.Adaptive.IAdaptiveValue<double> subsampling
        {
          get
          {
            return ((global::FSharp.Data.Adaptive.IAdaptiveValue<double>)(this._subsampling_));
          }
        }
        public global::FSharp.Data.Adaptive.IAdaptiveValue<global::VolumeViewer.CameraMode> cameraMode
        {
          get
          {
            return ((global::FSharp.Data.Adaptive.IAdaptiveValue<global::VolumeViewer.CameraMode>)(this._cameraMode_));
          }
        }
        public global::FSharp.Data.Adaptive.IAdaptiveValue<global::Microsoft.FSharp.Core.FSharpOption<global::VolumeViewer.Position>> cursor
        {
          get
          {
            return ((global::FSharp.Data.Adaptive.IAdaptiveValue<global::Microsoft.FSharp.Core.FSharpOption<global::VolumeViewer.Position>>)(this._cursor_));
          }
        }
        public global::FSharp.Data.Adaptive.IAdaptiveValue<bool> secondHit
        {
          get
          {
            return ((global::FSharp.Data.Adaptive.IAdaptiveValue<bool>)(this._secondHit_));
          }
        }
        public global::FSharp.Data.Adaptive.IAdaptiveValue<global::Microsoft.FSharp.Core.FSharpOption<global::VolumeViewer.Measurement>> currentMeasurement
        {
          get
          {
            return ((global::FSharp.Data.Adaptive.IAdaptiveValue<global::Microsoft.FSharp.Core.FSharpOption<global::VolumeViewer.Measurement>>)(this._currentMeasurement_));
          }
        }
        /// <summary>
        /// Read-only index-list view of the annotation mirrors; each element is an
        /// AdaptiveAnnotation, so readers can track both list changes and per-annotation field
        /// changes.
        /// </summary>
        public global::FSharp.Data.Adaptive.IAdaptiveIndexList<global::VolumeBrowser.AdaptiveAnnotation> annotations
        {
          get
          {
            return ((global::FSharp.Data.Adaptive.IAdaptiveIndexList<global::VolumeBrowser.AdaptiveAnnotation>)(this._annotations_));
          }
        }
        public global::FSharp.Data.Adaptive.IAdaptiveValue<global::Microsoft.FSharp.Core.FSharpOption<global::FSharp.Data.Adaptive.Index>> selectedAnnotation
        {
          get
          {
            return ((global::FSharp.Data.Adaptive.IAdaptiveValue<global::Microsoft.FSharp.Core.FSharpOption<global::FSharp.Data.Adaptive.Index>>)(this._selectedAnnotation_));
          }
        }
        public global::FSharp.Data.Adaptive.IAdaptiveValue<global::VolumeViewer.Clipping> clipping
        {
          get
          {
            return ((global::FSharp.Data.Adaptive.IAdaptiveValue<global::VolumeViewer.Clipping>)(this._clipping_));
          }
        }
        public global::FSharp.Data.Adaptive.IAdaptiveValue<double> clipDistance
        {
          get
          {
            return ((global::FSharp.Data.Adaptive.IAdaptiveValue<double>)(this._clipDistance_));
          }
        }
        public global::FSharp.Data.Adaptive.IAdaptiveValue<global::Velvilio.Volumes.Api.Interaction> interaction
        {
          get
          {
            return ((global::FSharp.Data.Adaptive.IAdaptiveValue<global::Velvilio.Volumes.Api.Interaction>)(this._interaction_));
          }
        }
        /// <summary>
        /// Gives out the nested import mirror directly; callers should read its adaptive properties
        /// and leave updating to this class's Update, which refreshes it from the Model.
        /// </summary>
        public global::VolumeViewer.AdaptiveImportModel importModel
        {
          get
          {
            return this._importModel_;
          }
        }
    }
}
