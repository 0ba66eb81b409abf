/*
 * Holds one immutable snapshot of the volume viewer's state. The constructor stores twenty-nine
 * arguments in internal fields, and read-only properties expose them under their public names. No
 * member here writes a field afterwards, so a different state means a new Model. Equality and
 * hashing are structural over all twenty-nine fields along two paths: the IStructuralEquatable
 * pair passes a caller's comparer down into nested values, while Equals(Model) and Equals(object)
 * use F# equivalence-relation semantics, in which two NaN doubles count as equal. A new field must
 * go into the constructor, both Equals methods and GetHashCode, or equal models could hash
 * differently.
 */
using System;
using System.Collections;

namespace VolumeViewer {
    /// <summary>
    /// Marks the type for runtime serialization. Formatters that honour this attribute record the
    /// internal field names, such as shareData, rather than the property names, so renaming a field
    /// changes the stored shape even though the public properties stay the same.
    /// </summary>
    [Serializable]
    [Adaptify.ModelType]
    public sealed class Model : IEquatable<Model>, IStructuralEquatable {
        /// <summary>
        /// These fields back the public properties below. Each one is assigned once, in the
        /// constructor, and no member of this class reassigns it. They are internal rather than
        /// readonly, so other code in the assembly could still write them, and doing so would
        /// change the hash of an instance already sitting in a hash-based collection.
        /// </summary>
        internal BellaRel shareData;
        internal Velvilio.Volumes.Api.OrbitState orbitState;
        internal VolumeInfo[] volumeInfos;
        internal FSharp.Data.Adaptive.FSharpHashMap<int,string> datasetLabels;
        /// <summary>
        /// A plain int that is compared with == and added to the hash unchanged. Nothing here
        /// checks it against the length of volumeInfos or any other collection.
        /// </summary>
        internal int activeDataIndex;
        /// <summary>
        /// Option-typed fields like this one hold None or Some value. Both equality paths and the
        /// hash handle them through F#'s generic routines, which accept None without a separate
        /// null test on this side.
        /// </summary>
        internal Microsoft.FSharp.Core.FSharpOption<VolumeInfo> dataInfo;
        internal Microsoft.FSharp.Core.FSharpOption<FileOpenInfo> fileOpenInfo;
        /// <summary>
        /// An array of coordinate lists. F# generic equality compares arrays by length and elements
        /// rather than by reference, so two Models built from distinct but element-equal arrays
        /// compare equal. The array itself is kept as given, not copied.
        /// </summary>
        internal Microsoft.FSharp.Collections.FSharpList<Aardvark.Volumes.Coord>[] transferLists;
        internal FSharp.Data.Adaptive.FSharpHashMap<int,string> transferLabels;
        internal Microsoft.FSharp.Core.FSharpOption<int> transferSelection;
        internal Microsoft.FSharp.Collections.FSharpList<Aardvark.Volumes.Coord> transferCoords;
        internal Microsoft.FSharp.Collections.FSharpList<Aardvark.Volumes.Coord> currentTransferCoords;
        /// <summary>
        /// Held inside a RefEqual wrapper. Both equality paths and the hash go through F#'s generic
        /// routines on that wrapper, so whatever equality the wrapper defines decides whether two
        /// Models match on this field.
        /// </summary>
        internal Velvilio.Volumes.Api.RefEqual<Velvilio.Volumes.Api.DataRanges> rangesRef;
        /// <summary>
        /// One of five double fields, together with eyeGap, cameraStep, sampleRate and clipOffset.
        /// Their NaN handling differs between the comparer-based Equals and the typed Equals.
        /// </summary>
        internal double thresholdValue;
        /// <summary>
        /// Hashed by casting to int and compared with == in both Equals methods, so a comparer
        /// passed to the structural methods never sees this field.
        /// </summary>
        internal Aardvark.Volumes.VolumeRenderMode renderMode;
        internal Microsoft.FSharp.Core.FSharpOption<Aardvark.Volumes.VolumeRenderMode> previousRenderMode;
        internal double eyeGap;
        internal double cameraStep;
        internal double sampleRate;
        internal CameraMode cameraKind;
        internal Microsoft.FSharp.Core.FSharpOption<Position> cursorPosition;
        internal bool hasSecondHit;
        internal Microsoft.FSharp.Core.FSharpOption<Measurement> measurement;
        /// <summary>
        /// An IndexList of annotations that compares through its own Equals in both paths.
        /// selectedIndex below holds an optional Index value and is compared separately, through
        /// F#'s generic equality.
        /// </summary>
        internal FSharp.Data.Adaptive.IndexList<VolumeBrowser.Annotation> annotationList;
        internal Microsoft.FSharp.Core.FSharpOption<FSharp.Data.Adaptive.Index> selectedIndex;
        internal Clipping clipState;
        internal double clipOffset;
        internal Velvilio.Volumes.Api.Interaction interactionState;
        internal ImportModel importSource;
        /// <summary>
        /// Read-only views of the backing fields under their public names. There are no setters, so
        /// a caller can only get different values by building a new Model.
        /// </summary>
        public BellaRel bellaRel { get { return shareData; } }
        public Velvilio.Volumes.Api.OrbitState camera { get { return orbitState; } }
        public VolumeInfo[] datasets { get { return volumeInfos; } }
        public FSharp.Data.Adaptive.FSharpHashMap<int,string> datasetNames { get { return datasetLabels; } }
        public int dataIndex { get { return activeDataIndex; } }
        public Microsoft.FSharp.Core.FSharpOption<VolumeInfo> data { get { return dataInfo; } }
        public Microsoft.FSharp.Core.FSharpOption<FileOpenInfo> file { get { return fileOpenInfo; } }
        public Microsoft.FSharp.Collections.FSharpList<Aardvark.Volumes.Coord>[] transfers { get { return transferLists; } }
        public FSharp.Data.Adaptive.FSharpHashMap<int,string> transferNames { get { return transferLabels; } }
        public Microsoft.FSharp.Core.FSharpOption<int> transferIndex { get { return transferSelection; } }
        public Microsoft.FSharp.Collections.FSharpList<Aardvark.Volumes.Coord> transfer { get { return transferCoords; } }
        /// <summary>
        /// Returns currentTransferCoords, a separate field from the transferCoords behind the
        /// transfer property. The two are compared and hashed independently.
        /// </summary>
        public Microsoft.FSharp.Collections.FSharpList<Aardvark.Volumes.Coord> currentTranfer { get { return currentTransferCoords; } }
        public Velvilio.Volumes.Api.RefEqual<Velvilio.Volumes.Api.DataRanges> dataRanges { get { return rangesRef; } }
        public double threshold { get { return thresholdValue; } }
        public Aardvark.Volumes.VolumeRenderMode mode { get { return renderMode; } }
        public Microsoft.FSharp.Core.FSharpOption<Aardvark.Volumes.VolumeRenderMode> lastRenderMode { get { return previousRenderMode; } }
        public double eyeSeparation { get { return eyeGap; } }
        public double cameraSpeed { get { return cameraStep; } }
        public double subsampling { get { return sampleRate; } }
        public CameraMode cameraMode { get { return cameraKind; } }
        public Microsoft.FSharp.Core.FSharpOption<Position> cursor { get { return cursorPosition; } }
        public bool secondHit { get { return hasSecondHit; } }
        public Microsoft.FSharp.Core.FSharpOption<Measurement> currentMeasurement { get { return measurement; } }
        public FSharp.Data.Adaptive.IndexList<VolumeBrowser.Annotation> annotations { get { return annotationList; } }
        public Microsoft.FSharp.Core.FSharpOption<FSharp.Data.Adaptive.Index> selectedAnnotation { get { return selectedIndex; } }
        public Clipping clipping { get { return clipState; } }
        public double clipDistance { get { return clipOffset; } }
        public Velvilio.Volumes.Api.Interaction interaction { get { return interactionState; } }
        public ImportModel importModel { get { return importSource; } }
        /// <summary>
        /// Stores each argument in its field as given, with no null checks, range checks or
        /// copying. The datasets and transfers arrays are kept by reference, so writing into them
        /// after construction changes this instance's equality and hash.
        /// </summary>
        public Model(BellaRel bellaRel, Velvilio.Volumes.Api.OrbitState camera, VolumeInfo[] datasets, FSharp.Data.Adaptive.FSharpHashMap<int,string> datasetNames, int dataIndex, Microsoft.FSharp.Core.FSharpOption<VolumeInfo> data, Microsoft.FSharp.Core.FSharpOption<FileOpenInfo> file, Microsoft.FSharp.Collections.FSharpList<Aardvark.Volumes.Coord>[] transfers, FSharp.Data.Adaptive.FSharpHashMap<int,string> transferNames, Microsoft.FSharp.Core.FSharpOption<int> transferIndex, Microsoft.FSharp.Collections.FSharpList<Aardvark.Volumes.Coord> transfer, Microsoft.FSharp.Collections.FSharpList<Aardvark.Volumes.Coord> currentTranfer, Velvilio.Volumes.Api.RefEqual<Velvilio.Volumes.Api.DataRanges> dataRanges, double threshold, Aardvark.Volumes.VolumeRenderMode mode, Microsoft.FSharp.Core.FSharpOption<Aardvark.Volumes.VolumeRenderMode> lastRenderMode, double eyeSeparation, double cameraSpeed, double subsampling, CameraMode cameraMode, Microsoft.FSharp.Core.FSharpOption<Position> cursor, bool secondHit, Microsoft.FSharp.Core.FSharpOption<Measurement> currentMeasurement, FSharp.Data.Adaptive.IndexList<VolumeBrowser.Annotation> annotations, Microsoft.FSharp.Core.FSharpOption<FSharp.Data.Adaptive.Index> selectedAnnotation, Clipping clipping, double clipDistance, Velvilio.Volumes.Api.Interaction interaction, ImportModel importModel) {
            // Each assignment pairs a parameter with a differently named field. Several parameters
            // share a type, such as the five doubles and the two int-to-string hash maps, so
            // swapping two of them would compile yet mix up the values. Keep this mapping aligned
            // with the property getters.
            shareData = bellaRel;orbitState = camera;volumeInfos = datasets;datasetLabels = datasetNames;activeDataIndex = dataIndex;dataInfo = data;fileOpenInfo = file;transferLists = transfers;transferLabels = transferNames;transferSelection = transferIndex;transferCoords = transfer;currentTransferCoords = currentTranfer;rangesRef = dataRanges;thresholdValue = threshold;renderMode = mode;previousRenderMode = lastRenderMode;eyeGap = eyeSeparation;cameraStep = cameraSpeed;sampleRate = subsampling;cameraKind = cameraMode;cursorPosition = cursor;hasSecondHit = secondHit;measurement = currentMeasurement;annotationList = annotations;selectedIndex = selectedAnnotation;clipState = clipping;clipOffset = clipDistance;interactionState = interaction;importSource = importModel;}
        /// <summary>
        /// Formats the whole record with the F# "%+A" structured printer. The format object is
        /// constructed on every call, so each call pays for building it before Invoke(this) applies
        /// it to this Model.
        /// </summary>
        public override string ToString() {
            return Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<Microsoft.FSharp.Core.FSharpFunc<Model, string>>(new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<Model, string>, Microsoft.FSharp.Core.Unit, string, string, Model>("%+A")).Invoke(this);
        }
        /// <summary>
        /// Folds all twenty-nine field hashes into one int, starting from 0 and visiting fields in
        /// reverse declaration order: importSource first, shareData last. Each step computes
        /// constant + (fieldHash + (num &lt;&lt; 6) + (num &gt;&gt; 2)), so the running value is
        /// mixed in and the result depends on order. For example, with a running value of 100 the
        /// mix term is 6400 + 25 = 6425 before the field hash and the constant are added. The sums
        /// wrap on overflow unless the project enables checked arithmetic, and &gt;&gt; keeps the
        /// sign.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute]
        public int GetHashCode(IEqualityComparer comp) {
            // When the receiver is null the method returns 0 without touching any field.
            if (this as object != null) {
                int num = 0;
                // The comparer is handed to importSource's own hash method, so nested values are
                // hashed under the same comparer as the outer record.
                num = -1640531527 + (importSource.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (interactionState.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                // Doubles and option-typed fields are hashed through F#'s generic hash with the
                // comparer rather than by calling GetHashCode on them directly.
                num = -1640531527 + (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<double>(comp, clipOffset) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (clipState.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Microsoft.FSharp.Core.FSharpOption<FSharp.Data.Adaptive.Index>>(comp, selectedIndex) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (annotationList.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Microsoft.FSharp.Core.FSharpOption<Measurement>>(comp, measurement) + ((num << 6) + (num >> 2)));
                // The bool contributes 1 or 0 directly, without consulting the comparer.
                num = -1640531527 + ((hasSecondHit ? 1 : 0) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Microsoft.FSharp.Core.FSharpOption<Position>>(comp, cursorPosition) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (cameraKind.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<double>(comp, sampleRate) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<double>(comp, cameraStep) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<double>(comp, eyeGap) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Microsoft.FSharp.Core.FSharpOption<Aardvark.Volumes.VolumeRenderMode>>(comp, previousRenderMode) + ((num << 6) + (num >> 2)));
                // The enum contributes its int value and ignores the comparer, matching how both
                // Equals methods compare it with ==.
                num = -1640531527 + ((int) renderMode + ((num << 6) + (num >> 2)));
                num = -1640531527 + (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<double>(comp, thresholdValue) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Velvilio.Volumes.Api.RefEqual<Velvilio.Volumes.Api.DataRanges>>(comp, rangesRef) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (currentTransferCoords.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (transferCoords.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Microsoft.FSharp.Core.FSharpOption<int>>(comp, transferSelection) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharp.Data.Adaptive.FSharpHashMap<int,string>>(comp, transferLabels) + ((num << 6) + (num >> 2)));
                // Array fields are hashed by F#'s generic hash, which works on the array contents
                // rather than its reference. This is in line with the element-wise array equality
                // both Equals methods use.
                num = -1640531527 + (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Microsoft.FSharp.Collections.FSharpList<Aardvark.Volumes.Coord>[]>(comp, transferLists) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Microsoft.FSharp.Core.FSharpOption<FileOpenInfo>>(comp, fileOpenInfo) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Microsoft.FSharp.Core.FSharpOption<VolumeInfo>>(comp, dataInfo) + ((num << 6) + (num >> 2)));
                // The int is its own hash and is added directly.
                num = -1640531527 + (activeDataIndex + ((num << 6) + (num >> 2)));
                num = -1640531527 + (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharp.Data.Adaptive.FSharpHashMap<int,string>>(comp, datasetLabels) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<VolumeInfo[]>(comp, volumeInfos) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (orbitState.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                // After this last field the running value is the result. Reordering these steps
                // would change the numbers produced but not their agreement with Equals, which
                // only needs the same set of fields in both.
                num = -1640531527 + (shareData.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                return num;
            }
            else return 0;
        }
        /// <summary>
        /// Uses F#'s generic equality comparer. This parameterless hash is the one Dictionary,
        /// HashSet and similar collections pair with Equals(object).
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute]
        public sealed override int GetHashCode() { return GetHashCode(Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer); }
        /// <summary>
        /// Structural comparison with a caller-supplied comparer, as IStructuralEquatable defines
        /// it. Fields are checked in declaration order and the first mismatch returns false. Nested
        /// values receive comp through their own Equals(other, comp) or through F#'s generic
        /// equality with a comparer. Doubles are compared with plain ==, so NaN on both sides
        /// compares unequal here, unlike in Equals(Model), while 0.0 and -0.0 compare equal.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute]
        public bool Equals(object obj, IEqualityComparer comp) {
            // With a null receiver the result is true only when obj is also null.
            if (this as object != null) {
                // The as-cast yields null for a null argument or any other type, and that ends in
                // false. The class is sealed, so no subclass instance can reach this point.
                Model model = obj as Model;
                if (model != null) {
                    Model model1 = model as Model;
                    BellaRel bellaRel = this.shareData;
                    BellaRel bellaRel1 = model1.shareData;
                    // Nested records get the same comparer, so a custom comparer applies at every
                    // level of the structure.
                    if (bellaRel.Equals(bellaRel1, comp)) {
                        Velvilio.Volumes.Api.OrbitState camera = this.orbitState;
                        Velvilio.Volumes.Api.OrbitState camera1 = model1.orbitState;
                        if (camera.Equals(camera1, comp)) {
                            // Array fields are compared element by element with comp, so distinct
                            // arrays with equal contents match.
                            if (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<VolumeInfo[]>(comp, this.volumeInfos, model1.volumeInfos)) {
                                if (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharp.Data.Adaptive.FSharpHashMap<int,string>>(comp, this.datasetLabels, model1.datasetLabels)) {
                                    if (this.activeDataIndex == model1.activeDataIndex) {
                                        if (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Microsoft.FSharp.Core.FSharpOption<VolumeInfo>>(comp, this.dataInfo, model1.dataInfo)) {
                                            if (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Microsoft.FSharp.Core.FSharpOption<FileOpenInfo>>(comp, this.fileOpenInfo, model1.fileOpenInfo)) {
                                                if (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Microsoft.FSharp.Collections.FSharpList<Aardvark.Volumes.Coord>[]>(comp, this.transferLists, model1.transferLists)) {
                                                    if (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharp.Data.Adaptive.FSharpHashMap<int,string>>(comp, this.transferLabels, model1.transferLabels)) {
                                                        if (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Microsoft.FSharp.Core.FSharpOption<int>>(comp, this.transferSelection, model1.transferSelection)) {
                                                            Microsoft.FSharp.Collections.FSharpList<Aardvark.Volumes.Coord> fSharpList = this.transferCoords;
                                                            Microsoft.FSharp.Collections.FSharpList<Aardvark.Volumes.Coord> fSharpList1 = model1.transferCoords;
                                                            // Coordinate lists compare through their own
                                                            // comparer-aware Equals.
                                                            if (fSharpList.Equals(fSharpList1, comp)) {
                                                                Microsoft.FSharp.Collections.FSharpList<Aardvark.Volumes.Coord> fSharpList2 = this.currentTransferCoords;
                                                                Microsoft.FSharp.Collections.FSharpList<Aardvark.Volumes.Coord> fSharpList3 = model1.currentTransferCoords;
                                                                if (fSharpList2.Equals(fSharpList3, comp)) {
                                                                    if (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Velvilio.Volumes.Api.RefEqual<Velvilio.Volumes.Api.DataRanges>>(comp, this.rangesRef, model1.rangesRef)) {
                                                                        // This is an IEEE comparison: if either threshold is
                                                                        // NaN the result is false, even when both are NaN.
                                                                        // The remaining doubles in this method follow the
                                                                        // same rule.
                                                                        if (this.thresholdValue == model1.thresholdValue) {
                                                                            // Enum values compare by value with ==, without the
                                                                            // comparer.
                                                                            if (this.renderMode == model1.renderMode) {
                                                                                if (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Microsoft.FSharp.Core.FSharpOption<Aardvark.Volumes.VolumeRenderMode>>(comp, this.previousRenderMode, model1.previousRenderMode)) {
                                                                                    if (this.eyeGap == model1.eyeGap) {
                                                                                        if (this.cameraStep == model1.cameraStep) {
                                                                                            if (this.sampleRate == model1.sampleRate) {
                                                                                                CameraMode cameraMode = this.cameraKind;
                                                                                                CameraMode cameraMode1 = model1.cameraKind;
                                                                                                if (cameraMode.Equals(cameraMode1, comp)) {
                                                                                                    if (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Microsoft.FSharp.Core.FSharpOption<Position>>(comp, this.cursorPosition, model1.cursorPosition)) {
                                                                                                        if (this.hasSecondHit == model1.hasSecondHit) {
                                                                                                            if (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Microsoft.FSharp.Core.FSharpOption<Measurement>>(comp, this.measurement, model1.measurement)) {
                                                                                                                FSharp.Data.Adaptive.IndexList<VolumeBrowser.Annotation> annotations = this.annotationList;
                                                                                                                FSharp.Data.Adaptive.IndexList<VolumeBrowser.Annotation> annotations1 = model1.annotationList;
                                                                                                                if (annotations.Equals(annotations1, comp)) {
                                                                                                                    if (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Microsoft.FSharp.Core.FSharpOption<FSharp.Data.Adaptive.Index>>(comp, this.selectedIndex, model1.selectedIndex)) {
                                                                                                                        Clipping clipping = this.clipState;
                                                                                                                        Clipping clipping1 = model1.clipState;
                                                                                                                        if (clipping.Equals(clipping1, comp)) {
                                                                                                                            if (this.clipOffset == model1.clipOffset) {
                                                                                                                                Velvilio.Volumes.Api.Interaction interaction = this.interactionState;
                                                                                                                                Velvilio.Volumes.Api.Interaction interaction1 = model1.interactionState;
                                                                                                                                if (interaction.Equals(interaction1, comp)) {
                                                                                                                                    ImportModel importModel = this.importSource;
                                                                                                                                    ImportModel importModel1 = model1.importSource;
                                                                                                                                    // Reached only after every earlier field has
                                                                                                                                    // matched, so importSource's comparison decides the
                                                                                                                                    // result.
                                                                                                                                    return importModel.Equals(importModel1, comp);
                                                                                                                                }
                                                                                                                                else return false;
                                                                                                                            }
                                                                                                                            else return false;
                                                                                                                        }
                                                                                                                        else return false;
                                                                                                                    }
                                                                                                                    else return false;
                                                                                                                }
                                                                                                                else return false;
                                                                                                            }
                                                                                                            else return false;
                                                                                                        }
                                                                                                        else return false;
                                                                                                    }
                                                                                                    else return false;
                                                                                                }
                                                                                                else return false;
                                                                                            }
                                                                                            else return false;
                                                                                        }
                                                                                        else return false;
                                                                                    }
                                                                                    else return false;
                                                                                }
                                                                                else return false;
                                                                            }
                                                                            else return false;
                                                                        }
                                                                        else return false;
                                                                    }
                                                                    else return false;
                                                                }
                                                                else return false;
                                                            }
                                                            else return false;
                                                        }
                                                        else return false;
                                                    }
                                                    else return false;
                                                }
                                                else return false;
                                            }
                                            else return false;
                                        }
                                        else return false;
                                    }
                                    else return false;
                                }
                                else return false;
                            }
                            else return false;
                        }
                        else return false;
                    }
                    else return false;
                }
                else return false;
            }
            else return obj == null;
        }
        /// <summary>
        /// Typed equality with F# equivalence-relation semantics. Fields are checked in the same
        /// order as in the comparer overload. Generic fields go through GenericEqualityERIntrinsic,
        /// and nested records use their parameterless Equals. Each double passes if a == b, or if a
        /// and b are both NaN. For example, NaN against NaN: a == b is false, a != a is true and b
        /// != b is true, so they match. For 1.0 against NaN, a == b and a != a are both false, so
        /// the method returns false.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute]
        public bool Equals(Model obj) {
            if (this as object != null) {
                // A null argument gives false before any field is read.
                if (obj != null) {
                    // Nested records such as shareData, orbitState, cameraKind, clipState and
                    // interactionState use their own parameterless Equals here rather than a
                    // comparer.
                    if (this.shareData.Equals(obj.shareData)) {
                        if (this.orbitState.Equals(obj.orbitState)) {
                            // Equivalence-relation generic equality on arrays compares their
                            // lengths and elements, not their references.
                            if (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<VolumeInfo[]>(this.volumeInfos, obj.volumeInfos)) {
                                if (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharp.Data.Adaptive.FSharpHashMap<int,string>>(this.datasetLabels, obj.datasetLabels)) {
                                    if (this.activeDataIndex == obj.activeDataIndex) {
                                        if (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Microsoft.FSharp.Core.FSharpOption<VolumeInfo>>(this.dataInfo, obj.dataInfo)) {
                                            if (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Microsoft.FSharp.Core.FSharpOption<FileOpenInfo>>(this.fileOpenInfo, obj.fileOpenInfo)) {
                                                if (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Microsoft.FSharp.Collections.FSharpList<Aardvark.Volumes.Coord>[]>(this.transferLists, obj.transferLists)) {
                                                    if (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharp.Data.Adaptive.FSharpHashMap<int,string>>(this.transferLabels, obj.transferLabels)) {
                                                        if (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Microsoft.FSharp.Core.FSharpOption<int>>(this.transferSelection, obj.transferSelection)) {
                                                            if (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Microsoft.FSharp.Collections.FSharpList<Aardvark.Volumes.Coord>>(this.transferCoords, obj.transferCoords)) {
                                                                if (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Microsoft.FSharp.Collections.FSharpList<Aardvark.Volumes.Coord>>(this.currentTransferCoords, obj.currentTransferCoords)) {
                                                                    if (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Velvilio.Volumes.Api.RefEqual<Velvilio.Volumes.Api.DataRanges>>(this.rangesRef, obj.rangesRef)) {
                                                                        double leftDV = this.thresholdValue;
                                                                        double rightDV = obj.thresholdValue;
                                                                        // True when the values are equal, or when both are
                                                                        // NaN. For 2.5 against 2.5 the first test succeeds.
                                                                        // For NaN against 2.5 the left side is NaN but the
                                                                        // right equals itself, so the result is false.
                                                                        if (leftDV == rightDV ? true : leftDV != leftDV ? rightDV != rightDV : false) {
                                                                            if (this.renderMode == obj.renderMode) {
                                                                                if (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Microsoft.FSharp.Core.FSharpOption<Aardvark.Volumes.VolumeRenderMode>>(this.previousRenderMode, obj.previousRenderMode)) {
                                                                                    double leftDV1 = this.eyeGap;
                                                                                    double rightDV1 = obj.eyeGap;
                                                                                    if (leftDV1 == rightDV1 ? true : leftDV1 != leftDV1 ? rightDV1 != rightDV1 : false) {
                                                                                        double leftDV2 = this.cameraStep;
                                                                                        double rightDV2 = obj.cameraStep;
                                                                                        if (leftDV2 == rightDV2 ? true : leftDV2 != leftDV2 ? rightDV2 != rightDV2 : false) {
                                                                                            double leftDV3 = this.sampleRate;
                                                                                            double rightDV3 = obj.sampleRate;
                                                                                            if (leftDV3 == rightDV3 ? true : leftDV3 != leftDV3 ? rightDV3 != rightDV3 : false) {
                                                                                                if (this.cameraKind.Equals(obj.cameraKind)) {
                                                                                                    if (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Microsoft.FSharp.Core.FSharpOption<Position>>(this.cursorPosition, obj.cursorPosition)) {
                                                                                                        if (this.hasSecondHit == obj.hasSecondHit) {
                                                                                                            if (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Microsoft.FSharp.Core.FSharpOption<Measurement>>(this.measurement, obj.measurement)) {
                                                                                                                FSharp.Data.Adaptive.IndexList<VolumeBrowser.Annotation> annotations = this.annotationList;
                                                                                                                // The annotation lists compare through IndexList's
                                                                                                                // own Equals, which decides how entries and their
                                                                                                                // indices are matched.
                                                                                                                if (annotations.Equals(obj.annotationList)) {
                                                                                                                    if (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Microsoft.FSharp.Core.FSharpOption<FSharp.Data.Adaptive.Index>>(this.selectedIndex, obj.selectedIndex)) {
                                                                                                                        if (this.clipState.Equals(obj.clipState)) {
                                                                                                                            double leftDV4 = this.clipOffset;
                                                                                                                            double rightDV4 = obj.clipOffset;
                                                                                                                            // clipOffset uses the same NaN-tolerant test as the
                                                                                                                            // other doubles.
                                                                                                                            if (leftDV4 == rightDV4 ? true : leftDV4 != leftDV4 ? rightDV4 != rightDV4 : false) {
                                                                                                                                if (this.interactionState.Equals(obj.interactionState)) {
                                                                                                                                    // Every other field has matched once control reaches
                                                                                                                                    // here, so importSource's Equals gives the final
                                                                                                                                    // answer.
                                                                                                                                    return this.importSource.Equals(obj.importSource);
                                                                                                                                }
                                                                                                                                else return false;
                                                                                                                            }
                                                                                                                            else return false;
                                                                                                                        }
                                                                                                                        else return false;
                                                                                                                    }
                                                                                                                    else return false;
                                                                                                                }
                                                                                                                else return false;
                                                                                                            }
                                                                                                            else return false;
                                                                                                        }
                                                                                                        else return false;
                                                                                                    }
                                                                                                    else return false;
                                                                                                }
                                                                                                else return false;
                                                                                            }
                                                                                            else return false;
                                                                                        }
                                                                                        else return false;
                                                                                    }
                                                                                    else return false;
                                                                                }
                                                                                else return false;
                                                                            }
                                                                            else return false;
                                                                        }
                                                                        else return false;
                                                                    }
                                                                    else return false;
                                                                }
                                                                else return false;
                                                            }
                                                            else return false;
                                                        }
                                                        else return false;
                                                    }
                                                    else return false;
                                                }
                                                else return false;
                                            }
                                            else return false;
                                        }
                                        else return false;
                                    }
                                    else return false;
                                }
                                else return false;
                            }
                            else return false;
                        }
                        else return false;
                    }
                    else return false;
                }
                else return false;
            }
            else return obj == null;
        }
        /// <summary>
        /// The entry point for collections and object-typed callers. Anything that is not a Model,
        /// including null, is unequal. Otherwise the check runs through Equals(Model) with its
        /// NaN-equal rule, and it pairs with the parameterless GetHashCode that uses F#'s generic
        /// comparer.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute]
        public sealed override bool Equals(object obj) {
            Model model = obj as Model;
            if (model != null) return Equals(model);
            else return false;
        }
    }
}
