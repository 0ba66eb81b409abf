/*
 * Builds, starts and serves the volume settings application, along with the small function objects
 * its model, update and view code pass around. `app` assembles the `App` record. `serve` starts
 * it, fills in the shared `emit` reference only after the mutable app exists, and hosts it with
 * embedded resources on a local Suave server. The remaining classes are reusable function values
 * that do several jobs: they map volumes and annotations, clear an annotation flag, select fields
 * from `DataRanges`, and rescale densities and thresholds between model units and
 * histogram-normalized units. Their static instances hold no state, so one instance can be shared
 * across calls.
 */
using System;
using System.Linq;
using System.Reflection;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Core.CompilerServices;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Adaptify;
using Aardvark.Base;
using Aardvark.Base.Incremental;
using Aardvark.Rendering;
using Aardvark.Volumes;
using Aardvark.UI;
using Aardvark.UI.Primitives;
using Suave;
using FSharp.Data.Adaptive;
using Velvilio.Volumes.Api;
using HttpContext = Suave.Http.HttpContext;

namespace VolumeViewer
{
    public static partial class SettingsApp
    {
        /// <summary>
        /// Renders through a `PageNode`, which defers the choice of content to
        /// `TransferFunctionRequestHandler`; the handler receives each `Request` and builds the DOM
        /// from the adaptive model `m` it captures.
        /// </summary>
        public static DomNode<Message> view(AdaptiveModel m)
        {
            // The handler keeps `m`, so pages it builds read the live adaptive state rather than a
            // snapshot.
            FSharpFunc<Request, DomNode<Message>> viewIfWantedOnSomePage = new TransferFunctionRequestHandler(m);
            return new PageNode<Message>(viewIfWantedOnSomePage);
        }

        /// <summary>
        /// `emit` is a shared mutable reference that the update function captures. Its contents can
        /// therefore be swapped after construction, which is how `serve` wires message dispatch
        /// once the running app exists.
        /// </summary>
        public static App<Model, AdaptiveModel, Message> app(FSharpRef<FSharpFunc<Message, Unit>> emit, BellaRel bellaRel, string dir)
        {
            // Arguments in order: the `Unpersist` pair converting between `Model` and
            // `AdaptiveModel`, the initial model built from `bellaRel` and `dir`, the thread pool
            // factory, the update function bound to `emit`, and the view function.
            return new App<Model, AdaptiveModel, Message>(
                new Unpersist<Model, AdaptiveModel>(AdaptiveModelFactory.Instance, AdaptiveModelUpdater.Instance),
                initial(bellaRel, dir),
                ImportThreadPoolFactory.Instance,
                new UpdateFunction(emit),
                ViewFunction.Instance);
        }

        /// <summary>
        /// Returns the adaptive state, the server handle to dispose for shutdown, and a function
        /// that feeds one message into the app's update.
        /// </summary>
        public static Tuple<AdaptiveModel, IDisposable, FSharpFunc<Message, Unit>> serve(IRuntime runtime, BellaRel bellaRel, string dir)
        {
            // Starts with a placeholder emitter because the `MutableApp` that dispatches messages
            // does not exist until `startAndGetState` returns.
            var emit = new FSharpRef<FSharpFunc<Message, Unit>>(IgnoreMessage.Instance);
            var appAndState = SettingsApp.app(emit, bellaRel, dir).startAndGetState();
            AdaptiveModel state = appAndState.Item1;
            MutableApp<Model, Message> app = appAndState.Item2;
            // Swapping the contents of the shared reference redirects every later emit from the
            // update function to the running app. Messages emitted before this assignment reach
            // only the placeholder.
            emit.contents = new MessageDispatcher(app);
            var first = state;
            // The server listens on port 4322, the same port `OpenTransferFunctionWindow` points
            // its window at. The web parts list holds the embedded resources of three assemblies
            // first and the app's own web part last.
            var second = Suave.WebPart.startServerLocalhost(4322,
                                     FSharpList<FSharpFunc<HttpContext, FSharpAsync<FSharpOption<HttpContext>>>>.Cons(
                                            Suave.Reflection.assemblyWebPart(typeof(Velvilio.Volumes.Api.EmbeddedResources).Assembly),
                       FSharpList<FSharpFunc<HttpContext, FSharpAsync<FSharpOption<HttpContext>>>>.Cons(Suave.Reflection.assemblyWebPart(typeof(Aardvark.UI.Primitives.EmbeddedResources).Assembly),
                         FSharpList<FSharpFunc<HttpContext, FSharpAsync<FSharpOption<HttpContext>>>>.Cons(Suave.Reflection.assemblyWebPart(typeof(SettingsApp.AssemblyResources).Assembly),
                           FSharpList<FSharpFunc<HttpContext, FSharpAsync<FSharpOption<HttpContext>>>>.Cons(MutableApp.toWebPart<Model, Message>(runtime, false, app), FSharpList<FSharpFunc<HttpContext, FSharpAsync<FSharpOption<HttpContext>>>>.Empty)))));
            // `update` is called with `Guid.Empty` to get a message-taking updater, and the
            // returned emitter wraps that updater.
            var updater = app.update.Invoke(Guid.Empty);
            IDisposable third = second;
            FSharpFunc<Message, Unit> fourth = new SingleMessageEmitter(updater);
            return new Tuple<AdaptiveModel, IDisposable, FSharpFunc<Message, Unit>>(first, third, fourth);
        }

        /// <summary>
        /// Opens a desktop window of 1024 by 350 titled "Edit Color Map". The window loads the
        /// transfer function page from the local server started by `serve`.
        /// </summary>
        internal sealed class OpenTransferFunctionWindow : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            internal OpenTransferFunctionWindow()
            {
            }

            public override FSharpAsync<Unit> Invoke(Unit unitVar)
            {
                // The window settings are chained through the `Aardium` builder: `Yield`, then
                // `Url`, `Width`, `Height` and `Title`, and `Run` last.
                Aardium.Aardium.run.Run(Aardium.Aardium.run.Title(Aardium.Aardium.run.Height(Aardium.Aardium.run.Width(Aardium.Aardium.run.Url(Aardium.Aardium.run.Yield(null), "http://localhost:4322?page=transferFunction"), 1024), 350), "Edit Color Map"));
                // Clears the shared `runningTfFunction` field only after `Run` returns, so the
                // field stays set while `Run` is in progress.
                SettingsApp.runningTfFunction = null;
                // Hands back an empty async, so all the work above happens when `Invoke` is
                // called, not when the async is run.
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
            }

            internal static readonly OpenTransferFunctionWindow OpenWindowInstance = new OpenTransferFunctionWindow();
        }

        internal sealed partial class AssemblyResourceLookup : FSharpFunc<string, FSharpOption<Tuple<string, FSharpList<Coord>>>>
        {
            /// <summary>
            /// The assembly whose resources this lookup searches; it is stored at construction and
            /// never reassigned.
            /// </summary>
            public Assembly self;

            internal AssemblyResourceLookup(Assembly self)
            {
                this.self = self;
            }
        }

        /// <summary>
        /// Accepts resource names ending in ".tf2" regardless of case, because the name is
        /// lowercased before the check. For example, "Maps.Bone.TF2" passes and "maps.tf" does not.
        /// </summary>
        internal sealed class ResourceNameFilter : FSharpFunc<string, bool>
        {
            internal ResourceNameFilter()
            {
            }

            public override bool Invoke(string n)
            {
                return n.ToLower().EndsWith(".tf2");
            }

            internal static readonly ResourceNameFilter TransferFunctionFilterInstance = new ResourceNameFilter();
        }

        /// <summary>
        /// Pairs a volume's list position with its name, for example (2, "skull") for the third
        /// entry. It suits indexed mapping over a volume list to build index/name choices.
        /// </summary>
        internal sealed class VolumeIndexMapper : OptimizedClosures.FSharpFunc<int, VolumeInfo, Tuple<int, string>>
        {
            internal VolumeIndexMapper()
            {
            }

            public override Tuple<int, string> Invoke(int i, VolumeInfo d)
            {
                return new Tuple<int, string>(i, d.name);
            }

            internal static readonly VolumeIndexMapper VolumeIndexNameInstance = new VolumeIndexMapper();
        }

        /// <summary>
        /// Like `VolumeIndexMapper`, but for (name, coordinates) tuples: only the name is kept, and
        /// the coordinate list is dropped.
        /// </summary>
        internal sealed class PairIndexWithName : OptimizedClosures.FSharpFunc<int, Tuple<string, FSharpList<Coord>>, Tuple<int, string>>
        {
            internal PairIndexWithName()
            {
            }

            public override Tuple<int, string> Invoke(int i, Tuple<string, FSharpList<Coord>> tupledArg)
            {
                string name = tupledArg.Item1;
                return new Tuple<int, string>(i, name);
            }

            internal static readonly PairIndexWithName PairIndexWithNameInstance = new PairIndexWithName();
        }

        /// <summary>
        /// Used as an indexed chooser over annotations: it yields the index of every annotation
        /// whose `id` equals the captured `id`, and `None` for all others.
        /// </summary>
        internal sealed class AnnotationIdMatcher : OptimizedClosures.FSharpFunc<FSharp.Data.Adaptive.Index, VolumeBrowser.Annotation, FSharpOption<FSharp.Data.Adaptive.Index>>
        {
            public string id;

            internal AnnotationIdMatcher(string id)
            {
                this.id = id;
            }

            public override FSharpOption<FSharp.Data.Adaptive.Index> Invoke(FSharp.Data.Adaptive.Index i, VolumeBrowser.Annotation e)
            {
                // `string.Equals` is ordinal and tolerates nulls, so a null `id` on both sides
                // counts as a match.
                if (string.Equals(e.id, id))
                {
                    return FSharpOption<FSharp.Data.Adaptive.Index>.Some(i);
                }
                return FSharpOption<FSharp.Data.Adaptive.Index>.None;
            }
        }

        /// <summary>
        /// Gives the volume at `model.activeDataIndex` the captured `Project`, and leaves every
        /// other entry untouched. If the active index is outside the list, no entry changes.
        /// </summary>
        internal sealed class ProjectVolumeMapper : OptimizedClosures.FSharpFunc<int, VolumeInfo, VolumeInfo>
        {
            public Model model;
            public VolumeBrowser.Project Project;

            internal ProjectVolumeMapper(Model model, VolumeBrowser.Project project)
            {
                this.model = model;
                Project = project;
            }

            public override VolumeInfo Invoke(int i, VolumeInfo p)
            {
                if (i == model.activeDataIndex)
                {
                    // Builds a new `VolumeInfo` rather than mutating it; name, `storeInfo` and
                    // `storePath` are carried over and only the project changes.
                    return new VolumeInfo(p.name, p.storeInfo, Project, p.storePath);
                }
                return p;
            }
        }

        /// <summary>
        /// Opens a timed report section labelled with `str`. The matching end of the section is not
        /// issued here.
        /// </summary>
        internal sealed class ReportTimedStarter : FSharpFunc<string, Unit>
        {
            internal ReportTimedStarter()
            {
            }

            public override Unit Invoke(string str)
            {
                // `str` goes in as an argument to "{0}" rather than as the format string, so
                // braces inside it are printed literally rather than parsed as placeholders.
                Report.BeginTimed("{0}", str);
                // Returning null is how F# `unit` is represented.
                return null;
            }

            internal static readonly ReportTimedStarter ReportTimedStarterInstance = new ReportTimedStarter();
        }

        /// <summary>
        /// Same behaviour as `ReportTimedStarter`: it begins a timed report section named by `str`.
        /// </summary>
        internal sealed class LogWriterFunc : FSharpFunc<string, Unit>
        {
            internal LogWriterFunc()
            {
            }

            public override Unit Invoke(string str)
            {
                Report.BeginTimed("{0}", str);
                return null;
            }

            internal static readonly LogWriterFunc ReportTimedOpenerInstance = new LogWriterFunc();
        }

        /// <summary>
        /// Same behaviour again: it begins a timed report section labelled with the given string.
        /// </summary>
        internal sealed class LogLoadFunc : FSharpFunc<string, Unit>
        {
            internal LogLoadFunc()
            {
            }

            public override Unit Invoke(string str)
            {
                Report.BeginTimed("{0}", str);
                return null;
            }

            internal static readonly LogLoadFunc ReportTimedBeginnerInstance = new LogLoadFunc();
        }

        /// <summary>
        /// Indexed form of `AnnotationFlagClearer` for index-keyed annotation collections; the
        /// `Index` is ignored.
        /// </summary>
        internal sealed class AnnotationMapper : OptimizedClosures.FSharpFunc<FSharp.Data.Adaptive.Index, VolumeBrowser.Annotation, VolumeBrowser.Annotation>
        {
            internal AnnotationMapper()
            {
            }

            public override VolumeBrowser.Annotation Invoke(FSharp.Data.Adaptive.Index index, VolumeBrowser.Annotation v)
            {
                return AnnotationFlagClearer.AnnotationFlagClearerInstance.Invoke(v);
            }

            internal static readonly AnnotationMapper AnnotationMapperInstance = new AnnotationMapper();
        }

        /// <summary>
        /// Copies an annotation with its fourth constructor field forced to false. Kind, camera,
        /// message, `showSphere` and `id` are copied unchanged.
        /// </summary>
        internal sealed class AnnotationFlagClearer : FSharpFunc<VolumeBrowser.Annotation, VolumeBrowser.Annotation>
        {
            internal AnnotationFlagClearer()
            {
            }

            public override VolumeBrowser.Annotation Invoke(VolumeBrowser.Annotation a)
            {
                return new VolumeBrowser.Annotation(a.kind, a.camera, a.message, false, a.showSphere, a.id);
            }

            internal static readonly AnnotationFlagClearer AnnotationFlagClearerInstance = new AnnotationFlagClearer();
        }

        /// <summary>
        /// Lifts `mapping` over an optional annotation: `None` stays `None`, and `Some a` becomes
        /// `Some (mapping a)`.
        /// </summary>
        internal sealed class AnnotationDeselection : FSharpFunc<FSharpOption<VolumeBrowser.Annotation>, FSharpOption<VolumeBrowser.Annotation>>
        {
            public FSharpFunc<VolumeBrowser.Annotation, VolumeBrowser.Annotation> mapping;

            internal AnnotationDeselection(FSharpFunc<VolumeBrowser.Annotation, VolumeBrowser.Annotation> mapping)
            {
                this.mapping = mapping;
            }

            public override FSharpOption<VolumeBrowser.Annotation> Invoke(FSharpOption<VolumeBrowser.Annotation> option)
            {
                return OptionModule.Map(mapping, option);
            }
        }

        /// <summary>
        /// Identical to `AnnotationFlagClearer`: the copy has its fourth field set to false and
        /// every other field kept.
        /// </summary>
        internal sealed class AnnotationFlagClearerCopy : FSharpFunc<VolumeBrowser.Annotation, VolumeBrowser.Annotation>
        {
            internal AnnotationFlagClearerCopy()
            {
            }

            public override VolumeBrowser.Annotation Invoke(VolumeBrowser.Annotation a)
            {
                return new VolumeBrowser.Annotation(a.kind, a.camera, a.message, false, a.showSphere, a.id);
            }

            internal static readonly AnnotationFlagClearerCopy AnnotationFlagClearerCopyInstance = new AnnotationFlagClearerCopy();
        }

        /// <summary>
        /// Same option lifting as `AnnotationDeselection`, applied with whatever `mapping` it is
        /// constructed with.
        /// </summary>
        internal sealed class AnnotationAlteration : FSharpFunc<FSharpOption<VolumeBrowser.Annotation>, FSharpOption<VolumeBrowser.Annotation>>
        {
            public FSharpFunc<VolumeBrowser.Annotation, VolumeBrowser.Annotation> mapping;

            internal AnnotationAlteration(FSharpFunc<VolumeBrowser.Annotation, VolumeBrowser.Annotation> mapping)
            {
                this.mapping = mapping;
            }

            public override FSharpOption<VolumeBrowser.Annotation> Invoke(FSharpOption<VolumeBrowser.Annotation> option)
            {
                return OptionModule.Map(mapping, option);
            }
        }

        /// <summary>
        /// Ignores its input and always produces `ResetTransferFunction`, which makes it suitable
        /// as a no-argument event handler.
        /// </summary>
        internal sealed class ResetTransferFunctionMessage : FSharpFunc<Unit, Message>
        {
            internal ResetTransferFunctionMessage()
            {
            }

            public override Message Invoke(Unit unitVar)
            {
                return Message.ResetTransferFunction;
            }

            internal static readonly ResetTransferFunctionMessage ResetTransferFunctionInstance = new ResetTransferFunctionMessage();
        }

        /// <summary>
        /// Always wraps the value in `Some`, even when `smallHistogram` has no entries.
        /// </summary>
        internal sealed class SmallHistogramSelector : FSharpFunc<RefEqual<DataRanges>, FSharpOption<double[]>>
        {
            internal SmallHistogramSelector()
            {
            }

            public override FSharpOption<double[]> Invoke(RefEqual<DataRanges> dr)
            {
                return FSharpOption<double[]>.Some(dr.Value.smallHistogram);
            }

            internal static readonly SmallHistogramSelector SmallHistogramSelectorInstance = new SmallHistogramSelector();
        }

        /// <summary>
        /// Returns the histogram's bin count as a double, for example 256.0 for a 256-entry
        /// histogram.
        /// </summary>
        internal sealed class HistogramLengthSelector : FSharpFunc<RefEqual<DataRanges>, double>
        {
            internal HistogramLengthSelector()
            {
            }

            public override double Invoke(RefEqual<DataRanges> dr)
            {
                return dr.Value.histogram.Length;
            }

            internal static readonly HistogramLengthSelector HistogramLengthSelectorInstance = new HistogramLengthSelector();
        }

        /// <summary>
        /// Unwraps the `RefEqual` box and returns the threshold range.
        /// </summary>
        internal sealed class ThresholdRangeSelector : FSharpFunc<RefEqual<DataRanges>, Range1d>
        {
            internal ThresholdRangeSelector()
            {
            }

            public override Range1d Invoke(RefEqual<DataRanges> ranges)
            {
                return ranges.Value.thresholdRange;
            }

            internal static readonly ThresholdRangeSelector ThresholdRangeSelectorInstance = new ThresholdRangeSelector();
        }

        /// <summary>
        /// Returns the integer data range, as opposed to the double threshold range.
        /// </summary>
        internal sealed class DataRangeSelector : FSharpFunc<RefEqual<DataRanges>, Range1i>
        {
            internal DataRangeSelector()
            {
            }

            public override Range1i Invoke(RefEqual<DataRanges> ranges)
            {
                return ranges.Value.dataRange;
            }

            internal static readonly DataRangeSelector DataRangeSelectorInstance = new DataRangeSelector();
        }

        /// <summary>
        /// Same as `ThresholdRangeSelector`: it returns `thresholdRange` from the wrapped
        /// `DataRanges`.
        /// </summary>
        internal sealed class ThresholdRangeSelectorCopy : FSharpFunc<RefEqual<DataRanges>, Range1d>
        {
            internal ThresholdRangeSelectorCopy()
            {
            }

            public override Range1d Invoke(RefEqual<DataRanges> ranges)
            {
                return ranges.Value.thresholdRange;
            }

            internal static readonly ThresholdRangeSelectorCopy ThresholdRangeSelectorCopyInstance = new ThresholdRangeSelectorCopy();
        }

        /// <summary>
        /// Maps a density into the unit interval of `Range`. With `Range` [10, 50] and density 30,
        /// the result is (30 - 10) / 40 = 0.5. Color and opacity pass through unchanged. A
        /// zero-size range divides by zero.
        /// </summary>
        internal sealed class DensityNormalizer : FSharpFunc<Coord, Coord>
        {
            public Range1d Range;

            internal DensityNormalizer(Range1d range)
            {
                Range = range;
            }

            public override Coord Invoke(Coord v)
            {
                return new Coord((v.density - Range.Min) / Range.Size, v.color, v.opacity);
            }
        }

        /// <summary>
        /// Rescales every control point's density into range `r` and always returns `Some`; an
        /// empty list gives `Some` of an empty list.
        /// </summary>
        internal sealed class NormalizeTransferFunction : OptimizedClosures.FSharpFunc<FSharpList<Coord>, Range1d, FSharpOption<FSharpList<Coord>>>
        {
            internal NormalizeTransferFunction()
            {
            }

            public override FSharpOption<FSharpList<Coord>> Invoke(FSharpList<Coord> tf, Range1d r)
            {
                return FSharpOption<FSharpList<Coord>>.Some(ListModule.Map(new DensityNormalizer(r), tf));
            }

            internal static readonly NormalizeTransferFunction NormalizeTransferFunctionInstance = new NormalizeTransferFunction();
        }

        /// <summary>
        /// Same arithmetic as `DensityNormalizer`. For example, range [0, 200] and density 50 give
        /// 0.25.
        /// </summary>
        internal sealed class DensityNormalizerCopy : FSharpFunc<Coord, Coord>
        {
            public Range1d Range;

            internal DensityNormalizerCopy(Range1d range)
            {
                Range = range;
            }

            public override Coord Invoke(Coord v)
            {
                return new Coord((v.density - Range.Min) / Range.Size, v.color, v.opacity);
            }
        }

        /// <summary>
        /// Same as `NormalizeTransferFunction`, but built on `DensityNormalizerCopy`.
        /// </summary>
        internal sealed class NormalizeTransferFunctionCopy : OptimizedClosures.FSharpFunc<FSharpList<Coord>, Range1d, FSharpOption<FSharpList<Coord>>>
        {
            internal NormalizeTransferFunctionCopy()
            {
            }

            public override FSharpOption<FSharpList<Coord>> Invoke(FSharpList<Coord> tf, Range1d r)
            {
                return FSharpOption<FSharpList<Coord>>.Some(ListModule.Map(new DensityNormalizerCopy(r), tf));
            }

            internal static readonly NormalizeTransferFunctionCopy NormalizeTransferFunctionCopyInstance = new NormalizeTransferFunctionCopy();
        }

        /// <summary>
        /// Converts a control point's density back from normalized units using the current
        /// histogram range. Color and opacity are kept as they are.
        /// </summary>
        internal sealed class HistogramDensityNormalizer : FSharpFunc<Coord, Coord>
        {
            public IAdaptiveValue<Range1d> histogramRange;

            internal HistogramDensityNormalizer(IAdaptiveValue<Range1d> histogramRange)
            {
                this.histogramRange = histogramRange;
            }

            public override Coord Invoke(Coord c)
            {
                return new Coord(SettingsApp.DenormalizeFromHistogram(histogramRange, c.density), c.color, c.opacity);
            }
        }

        /// <summary>
        /// Turns an edited transfer function into a `SetTransferFunction` message, first
        /// denormalizing every point so the model receives densities in data units.
        /// </summary>
        internal sealed class TransferFunctionMessageMapper : FSharpFunc<FSharpList<Coord>, Message>
        {
            public IAdaptiveValue<Range1d> histogramRange;

            internal TransferFunctionMessageMapper(IAdaptiveValue<Range1d> histogramRange)
            {
                this.histogramRange = histogramRange;
            }

            public override Message Invoke(FSharpList<Coord> tf)
            {
                return Message.NewSetTransferFunction(ListModule.Map(new HistogramDensityNormalizer(histogramRange), tf));
            }
        }

        /// <summary>
        /// Converts a normalized threshold from the UI into data units and sends it as
        /// `SetThreshold` with the flag set to true.
        /// </summary>
        internal sealed class ThresholdMessageMapper : FSharpFunc<double, Message>
        {
            public IAdaptiveValue<Range1d> histogramRange;

            internal ThresholdMessageMapper(IAdaptiveValue<Range1d> histogramRange)
            {
                this.histogramRange = histogramRange;
            }

            public override Message Invoke(double value)
            {
                return Message.NewSetThreshold(SettingsApp.DenormalizeFromHistogram(histogramRange, value), true);
            }
        }

        /// <summary>
        /// Reverse direction of `ThresholdMessageMapper`: it maps a model threshold into
        /// histogram-normalized units for display.
        /// </summary>
        internal sealed class ThresholdRemapper : FSharpFunc<double, double>
        {
            public IAdaptiveValue<Range1d> histogramRange;

            internal ThresholdRemapper(IAdaptiveValue<Range1d> histogramRange)
            {
                this.histogramRange = histogramRange;
            }

            public override double Invoke(double t)
            {
                return SettingsApp.NormalizeToHistogram(histogramRange, t);
            }
        }

        /// <summary>
        /// Gives the Otsu threshold in histogram-normalized units, so it lines up with thresholds
        /// produced by `ThresholdRemapper`.
        /// </summary>
        internal sealed class OtsuThresholdSelector : FSharpFunc<RefEqual<DataRanges>, double>
        {
            public IAdaptiveValue<Range1d> histogramRange;

            internal OtsuThresholdSelector(IAdaptiveValue<Range1d> histogramRange)
            {
                this.histogramRange = histogramRange;
            }

            public override double Invoke(RefEqual<DataRanges> ranges)
            {
                return SettingsApp.NormalizeToHistogram(histogramRange, ranges.Value.otsu);
            }
        }

        /// <summary>
        /// Produces `Nop` regardless of input, for handlers that must return a message but need no
        /// update.
        /// </summary>
        internal sealed class NopMessageFactory : FSharpFunc<Unit, Message>
        {
            internal NopMessageFactory()
            {
            }

            public override Message Invoke(Unit unitVar)
            {
                return Message.Nop;
            }

            internal static readonly NopMessageFactory NopMessageFactoryInstance = new NopMessageFactory();
        }

        internal sealed partial class DomNodeSequence : GeneratedSequenceBase<DomNode<Message>>
        {
            /// <summary>
            /// The adaptive model the sequence reads its nodes from.
            /// </summary>
            public AdaptiveModel Model;
            /// <summary>
            /// Records the position in the sequence, so iteration can resume at the right step.
            /// </summary>
            public int ProgramCounter;
            /// <summary>
            /// The node most recently produced, returned as the sequence's current element.
            /// </summary>
            public DomNode<Message> current;

            public DomNodeSequence(AdaptiveModel model, int programCounter, DomNode<Message> current)
            {
                Model = model;
                ProgramCounter = programCounter;
                this.current = current;
            }
        }
    }
}
