/*
 * Holds F# closure objects that convert between immutable values (ImportModel, Model, Annotation)
 * and their adaptive wrappers. For each type, one closure builds a new wrapper from a value and
 * another pushes a new value into an existing wrapper through Update. Getter closures return a
 * wrapper's current __value. Closures without state share one static Instance. Getters keep their
 * wrapper in a public @this field that must be set before Invoke. Updaters derive from
 * OptimizedClosures.FSharpFunc, so a call with both arguments goes straight to the two-argument
 * Invoke and no partial-application object is built.
 */
namespace ViewerSupport.Closures
{
    internal static class AdaptiveClosures
    {
        [System.Serializable]
        internal sealed class ImportModelGetter : global::Microsoft.FSharp.Core.FSharpFunc<global::FSharp.Data.Adaptive.AdaptiveToken, global::VolumeViewer.ImportModel>
        {
            /// <summary>
            /// Starts out null and must be assigned by whoever creates the closure, because Invoke
            /// dereferences it without a check.
            /// </summary>
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public global::VolumeViewer.AdaptiveImportModel @this;
            public override global::VolumeViewer.ImportModel Invoke(global::FSharp.Data.Adaptive.AdaptiveToken token)
            {
                return this.@this.__value;
            }
        }
        /// <summary>
        /// Wraps a plain ImportModel in a new AdaptiveImportModel. Each call allocates a separate
        /// wrapper, so two calls with the same value give two distinct objects.
        /// </summary>
        [System.Serializable]
        internal sealed class ImportModelToAdaptive : global::Microsoft.FSharp.Core.FSharpFunc<global::VolumeViewer.ImportModel, global::VolumeViewer.AdaptiveImportModel>
        {
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal ImportModelToAdaptive()
            {
            }
            public override global::VolumeViewer.AdaptiveImportModel Invoke(global::VolumeViewer.ImportModel value)
            {
                return new global::VolumeViewer.AdaptiveImportModel(value);
            }
            /// <summary>
            /// The class has no fields, so this one shared object can serve every caller.
            /// </summary>
            internal static readonly global::ViewerSupport.Closures.AdaptiveClosures.ImportModelToAdaptive Instance = new global::ViewerSupport.Closures.AdaptiveClosures.ImportModelToAdaptive();
        }
        /// <summary>
        /// Pushes a new ImportModel into an existing wrapper in place rather than replacing the
        /// wrapper.
        /// </summary>
        [System.Serializable]
        internal sealed class AdaptiveImportModelUpdater : global::Microsoft.FSharp.Core.OptimizedClosures.FSharpFunc<global::VolumeViewer.AdaptiveImportModel, global::VolumeViewer.ImportModel, global::Microsoft.FSharp.Core.Unit>
        {
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal AdaptiveImportModelUpdater()
            {
            }
            /// <summary>
            /// Returns null because F# represents unit as null, so callers get unit after the
            /// wrapper has been updated.
            /// </summary>
            public override global::Microsoft.FSharp.Core.Unit Invoke(global::VolumeViewer.AdaptiveImportModel adaptive, global::VolumeViewer.ImportModel value)
            {
                adaptive.Update(value);
                return null;
            }
            internal static readonly global::ViewerSupport.Closures.AdaptiveClosures.AdaptiveImportModelUpdater Instance = new global::ViewerSupport.Closures.AdaptiveClosures.AdaptiveImportModelUpdater();
        }
        /// <summary>
        /// Same pattern as ImportModelToAdaptive for annotations: each call returns a fresh
        /// AdaptiveAnnotation built from the given value.
        /// </summary>
        [System.Serializable]
        internal sealed class AnnotationToAdaptive : global::Microsoft.FSharp.Core.FSharpFunc<global::VolumeBrowser.Annotation, global::VolumeBrowser.AdaptiveAnnotation>
        {
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal AnnotationToAdaptive()
            {
            }
            public override global::VolumeBrowser.AdaptiveAnnotation Invoke(global::VolumeBrowser.Annotation v)
            {
                return new global::VolumeBrowser.AdaptiveAnnotation(v);
            }
            internal static readonly global::ViewerSupport.Closures.AdaptiveClosures.AnnotationToAdaptive Instance = new global::ViewerSupport.Closures.AdaptiveClosures.AnnotationToAdaptive();
        }
        /// <summary>
        /// Unlike the two model updaters, this returns a wrapper, so it fits a (wrapper, value)
        /// -&gt; wrapper signature. For example, calling it with wrapper m and value v updates m in
        /// place and returns m itself, not a new object.
        /// </summary>
        [System.Serializable]
        internal sealed class AdaptiveAnnotationUpdater : global::Microsoft.FSharp.Core.OptimizedClosures.FSharpFunc<global::VolumeBrowser.AdaptiveAnnotation, global::VolumeBrowser.Annotation, global::VolumeBrowser.AdaptiveAnnotation>
        {
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal AdaptiveAnnotationUpdater()
            {
            }
            public override global::VolumeBrowser.AdaptiveAnnotation Invoke(global::VolumeBrowser.AdaptiveAnnotation m, global::VolumeBrowser.Annotation v)
            {
                m.Update(v);
                return m;
            }
            internal static readonly global::ViewerSupport.Closures.AdaptiveClosures.AdaptiveAnnotationUpdater Instance = new global::ViewerSupport.Closures.AdaptiveClosures.AdaptiveAnnotationUpdater();
        }
        /// <summary>
        /// Returns its argument unchanged. It can stand wherever a wrapper-to-wrapper function is
        /// needed but no change is wanted.
        /// </summary>
        [System.Serializable]
        internal sealed class AdaptiveAnnotationIdentity : global::Microsoft.FSharp.Core.FSharpFunc<global::VolumeBrowser.AdaptiveAnnotation, global::VolumeBrowser.AdaptiveAnnotation>
        {
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal AdaptiveAnnotationIdentity()
            {
            }
            public override global::VolumeBrowser.AdaptiveAnnotation Invoke(global::VolumeBrowser.AdaptiveAnnotation m)
            {
                return m;
            }
            internal static readonly global::ViewerSupport.Closures.AdaptiveClosures.AdaptiveAnnotationIdentity Instance = new global::ViewerSupport.Closures.AdaptiveClosures.AdaptiveAnnotationIdentity();
        }
        /// <summary>
        /// Same as ImportModelGetter for the whole Model: it returns the wrapper's stored value and
        /// ignores the token.
        /// </summary>
        [System.Serializable]
        internal sealed class ModelGetter : global::Microsoft.FSharp.Core.FSharpFunc<global::FSharp.Data.Adaptive.AdaptiveToken, global::VolumeViewer.Model>
        {
            /// <summary>
            /// Must be set before Invoke runs, which reads __value through it.
            /// </summary>
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public global::VolumeViewer.AdaptiveModel @this;
            public override global::VolumeViewer.Model Invoke(global::FSharp.Data.Adaptive.AdaptiveToken token)
            {
                return this.@this.__value;
            }
        }
        /// <summary>
        /// Builds a new AdaptiveModel from each Model passed in. The result is never cached, so
        /// repeated calls do not share a wrapper.
        /// </summary>
        [System.Serializable]
        internal sealed class ModelToAdaptive : global::Microsoft.FSharp.Core.FSharpFunc<global::VolumeViewer.Model, global::VolumeViewer.AdaptiveModel>
        {
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal ModelToAdaptive()
            {
            }
            public override global::VolumeViewer.AdaptiveModel Invoke(global::VolumeViewer.Model value)
            {
                return new global::VolumeViewer.AdaptiveModel(value);
            }
            internal static readonly global::ViewerSupport.Closures.AdaptiveClosures.ModelToAdaptive Instance = new global::ViewerSupport.Closures.AdaptiveClosures.ModelToAdaptive();
        }
        /// <summary>
        /// Two-argument updater for the main model. It mutates the given AdaptiveModel and returns
        /// unit.
        /// </summary>
        [System.Serializable]
        internal sealed class AdaptiveModelUpdater : global::Microsoft.FSharp.Core.OptimizedClosures.FSharpFunc<global::VolumeViewer.AdaptiveModel, global::VolumeViewer.Model, global::Microsoft.FSharp.Core.Unit>
        {
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal AdaptiveModelUpdater()
            {
            }
            public override global::Microsoft.FSharp.Core.Unit Invoke(global::VolumeViewer.AdaptiveModel adaptive, global::VolumeViewer.Model value)
            {
                // The wrapper's own Update method brings its state into line with the new value,
                // and this closure adds no logic of its own.
                adaptive.Update(value);
                return null;
            }
            internal static readonly global::ViewerSupport.Closures.AdaptiveClosures.AdaptiveModelUpdater Instance = new global::ViewerSupport.Closures.AdaptiveClosures.AdaptiveModelUpdater();
        }
    }
}
