/*
 * Builds part of the settings view as adaptive DOM nodes and turns UI events, keys and file
 * dialogs into Message values. DomNodeSequence and ControlNodeSequence are step-by-step sequences
 * that emit DOM nodes. ControlNodeSequence emits a reset-icon overlay and then an item div, and it
 * fills that div by enumerating a fresh DomNodeSequence over the same AdaptiveModel. The transfer
 * editor's inputs are adaptive maps over Model._dataRanges_, Model._transfer_ and
 * Model._threshold_, so they follow changes to those fields. The handlers that open file dialogs
 * run when invoked and return Message.Nop when no path comes back.
 */
using Aardvark.Application;
using Aardvark.Base;
using Aardvark.UI;
using Aardvark.Volumes;
using Velvilio.Volumes.Api;
using FSharp.Data.Adaptive;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Core.CompilerServices;
using System;
using System.Collections.Generic;

namespace VolumeViewer {
  public static partial class SettingsApp {
    internal sealed partial class DomNodeSequence : GeneratedSequenceBase<DomNode<Message>> {
      /// <summary>
      /// Yields exactly one node. State 0 builds the transfer editor and moves to 1, state 1 moves
      /// to 2 and ends, and state 2 ends at once, so a second call always returns 0 with current
      /// set to null.
      /// </summary>
      public override int GenerateNext(ref IEnumerable<DomNode<Message>> next) {
        switch (ProgramCounter) {
          case 1:
            ProgramCounter = 2;
            break;
          case 2:
            break;
          default: {
            // Each input below is a separate adaptive map over Model._dataRanges_, so each is
            // recomputed only when that model field changes, not on every render.
            var histogram = AValModule.map<RefEqual<DataRanges>, FSharpOption<double[]>>(
              SmallHistogramSelector.SmallHistogramSelectorInstance, Model._dataRanges_);
            var histogramLength = AValModule.map<RefEqual<DataRanges>, double>(
              HistogramLengthSelector.HistogramLengthSelectorInstance, Model._dataRanges_);
            var thresholdRange = AValModule.map<RefEqual<DataRanges>, Range1d>(
              ThresholdRangeSelector.ThresholdRangeSelectorInstance, Model._dataRanges_);
            var dataRange = AValModule.map<RefEqual<DataRanges>, Range1i>(
              DataRangeSelector.DataRangeSelectorInstance, Model._dataRanges_);
            var valueRange = AValModule.map<RefEqual<DataRanges>, Range1d>(
              ThresholdRangeSelectorCopy.ThresholdRangeSelectorCopyInstance, Model._dataRanges_);
            // map2 recomputes the option-valued list whenever either the transfer coordinates or
            // the threshold range changes.
            var normalizedTransfer = AValModule.map2<FSharpList<Coord>, Range1d, FSharpOption<FSharpList<Coord>>>(
              NormalizeTransferFunction.NormalizeTransferFunctionInstance, Model._transfer_, thresholdRange);
            // Both message mappers hold thresholdRange, so the values the editor sends back are
            // turned into messages with the range as it stands at that time.
            FSharpFunc<FSharpList<Coord>, Message> transferMessage = new TransferFunctionMessageMapper(thresholdRange);
            FSharpFunc<double, Message> thresholdMessage = new ThresholdMessageMapper(thresholdRange);
            // The threshold shown in the editor is Model._threshold_ passed through a remapper
            // that also holds thresholdRange.
            var threshold = AValModule.map<double, double>(
              new ThresholdRemapper(thresholdRange), Model._threshold_);
            var otsuThreshold = AValModule.map<RefEqual<DataRanges>, double>(
              new OtsuThresholdSelector(thresholdRange), Model._dataRanges_);
            // The counter is advanced before the node is published so that the next GenerateNext
            // call takes case 1 and ends the sequence.
            ProgramCounter = 1;
            // transferUi gets one style attribute that sizes it to fill its parent, minus 25pt of
            // width and 10px of height. It also gets the mappers, a factory that makes Nop
            // messages, and the adaptive inputs in the order its parameters expect.
            current = Velvilio.Volumes.Api.UI.transferUi<Message>(
              FSharpList<Tuple<string, AttributeValue<Message>>>.Cons(
                new Tuple<string, AttributeValue<Message>>("style", AttributeValue<Message>.NewString("position: absolute; width: calc(100% - 25pt); height: calc(100% - 10px)")),
                FSharpList<Tuple<string, AttributeValue<Message>>>.Empty)
              , transferMessage
              , thresholdMessage
              , NopMessageFactory.NopMessageFactoryInstance
              , normalizedTransfer
              , histogram
              , dataRange
              , otsuThreshold
              , threshold
              , histogramLength
              , valueRange
            );
            return 1;
          }
        }
        current = null;
        return 0;
      }

      /// <summary>
      /// Moving to state 2 makes any later GenerateNext return 0 without building nodes.
      /// </summary>
      public override void Close() {
        ProgramCounter = 2;
      }

      public override bool CheckClose => false;

      public override DomNode<Message> LastGenerated => current;

      /// <summary>
      /// Each new enumeration starts at state 0 with no current node, so enumerating again rebuilds
      /// the editor from the same Model.
      /// </summary>
      public override IEnumerator<DomNode<Message>> GetFreshEnumerator() {
        return new DomNodeSequence(Model, 0, null);
      }
    }

    /// <summary>
    /// Sequence of two DOM nodes: first the absolutely positioned reset icon, then the item div
    /// that holds the transfer editor.
    /// </summary>
    internal sealed class ControlNodeSequence : GeneratedSequenceBase<DomNode<Message>> {
      public AdaptiveModel Model;
      /// <summary>
      /// Step state: 0 is not started, 1 is after the icon, 2 is after the item div, and 3 is
      /// finished.
      /// </summary>
      public int StepState;
      public DomNode<Message> current;

      public ControlNodeSequence(AdaptiveModel model, int stepState, DomNode<Message> current) {
        this.Model = model;
        this.StepState = stepState;
        this.current = current;
      }

      /// <summary>
      /// Returns 1 while it has produced a node into current and 0 once it is finished. The icon
      /// comes first because the default branch runs before case 1.
      /// </summary>
      public override int GenerateNext(ref IEnumerable<DomNode<Message>> next) {
        switch (StepState) {
          case 1: {
            // The item div has class "item" and a fixed height of 180pt at full width, and it is
            // the positioned parent that the editor's absolute style is measured against.
            var itemAttributes = new AttributeMap<Message>(AMapModule.union<string, AttributeValue<Message>>(
              AMapModule.single<string, AttributeValue<Message>>("class", AttributeValue<Message>.NewString("item")),
              AMapModule.single<string, AttributeValue<Message>>("style", AttributeValue<Message>.NewString("position: relative; height: 180pt; width: 100%"))));
            StepState = 2;
            // Enumerating DomNodeSequence to a list runs its one step, so children holds a single
            // transfer editor node.
            var children = SeqModule.ToList<DomNode<Message>>(new DomNodeSequence(Model, 0, null));
            current = new InnerNode<Message>("div", FSharpOption<string>.None, itemAttributes, AListModule.ofList<DomNode<Message>>(children));
            return 1;
          }
          case 2:
            // Step 2 ends the sequence; states 2 and 3 both fall through to the null and 0 return.
            StepState = 3;
            break;
          case 3:
            break;
          default: {
            StepState = 1;
            // The container sits at top 30px and left 10px with z-index 100, so it is drawn above
            // the editor that follows it.
            var containerAttributes = FSharpList<Tuple<string, AttributeValue<Message>>>.Cons(
              new Tuple<string, AttributeValue<Message>>("style", AttributeValue<Message>.NewString("position: absolute; top: 30px; left: 10px; z-index: 100; cursor: pointer")),
              FSharpList<Tuple<string, AttributeValue<Message>>>.Empty);
            // A click on the trash icon sends ResetTransferFunction. Events.onClick returns a name
            // and value pair, which is put in front of the class attribute in the list.
            var iconAttributes = FSharpList<Tuple<string, AttributeValue<Message>>>.Cons(
              new Tuple<string, AttributeValue<Message>>("class", AttributeValue<Message>.NewString("ui inverted white small times trash icon")),
              FSharpList<Tuple<string, AttributeValue<Message>>>.Cons(
                Events.onClick<Message>(ResetTransferFunctionMessage.ResetTransferFunctionInstance),
                FSharpList<Tuple<string, AttributeValue<Message>>>.Empty));
            DomNode<Message> icon = new InnerNode<Message>("i", FSharpOption<string>.None,
              AttributeMap.ofSeq<Message>(iconAttributes),
              AListModule.ofList<DomNode<Message>>(FSharpList<DomNode<Message>>.Empty));
            var children = FSharpList<DomNode<Message>>.Cons(icon, FSharpList<DomNode<Message>>.Empty);
            current = new InnerNode<Message>("div", FSharpOption<string>.None,
              AttributeMap.ofSeq<Message>(containerAttributes),
              AListModule.ofList<DomNode<Message>>(children));
            return 1;
          }
        }
        current = null;
        return 0;
      }

      /// <summary>
      /// State 3 makes any later GenerateNext return 0.
      /// </summary>
      public override void Close() {
        StepState = 3;
      }

      public override bool CheckClose => false;

      public override DomNode<Message> LastGenerated => current;

      public override IEnumerator<DomNode<Message>> GetFreshEnumerator() {
        return new ControlNodeSequence(Model, 0, null);
      }
    }

    internal sealed class EnterKeyHandler : FSharpFunc<Keys, Message> {
      internal EnterKeyHandler() {
      }

      /// <summary>
      /// Maps Escape to CancelMeasurement and every other key to Nop.
      /// </summary>
      public override Message Invoke(Keys k) {
        if (k == Keys.Escape) {
          return Message.CancelMeasurement;
        }
        return Message.Nop;
      }

      internal static readonly EnterKeyHandler Instance = new EnterKeyHandler();
    }

    internal sealed class CameraMessageMapper : FSharpFunc<OrbitMessage, Message> {
      internal CameraMessageMapper() {
      }

      /// <summary>
      /// Wraps an orbit camera message in the app's Message so that camera events go through the
      /// same update path.
      /// </summary>
      public override Message Invoke(OrbitMessage message) {
        return Message.NewCameraMessage(message);
      }

      internal static readonly CameraMessageMapper Instance = new CameraMessageMapper();
    }

    internal sealed class AnnotationSelectHandlers : FSharpFunc<FSharpOption<FSharp.Data.Adaptive.Index>, Message> {
      internal AnnotationSelectHandlers() {
      }

      /// <summary>
      /// Passes the optional index through unchanged, so None is sent on as a SelectAnnotation with
      /// no index.
      /// </summary>
      public override Message Invoke(FSharpOption<FSharp.Data.Adaptive.Index> index) {
        return Message.NewSelectAnnotation(index);
      }

      internal static readonly AnnotationSelectHandlers Instance = new AnnotationSelectHandlers();
    }

    internal sealed class AnnotationIndexHandlers : FSharpFunc<FSharp.Data.Adaptive.Index, Message> {
      internal AnnotationIndexHandlers() {
      }

      public override Message Invoke(FSharp.Data.Adaptive.Index index) {
        return Message.NewDeleteAnnotation(index);
      }

      internal static readonly AnnotationIndexHandlers Instance = new AnnotationIndexHandlers();
    }

    internal sealed class OpenFileHandler : FSharpFunc<Unit, Message> {
      internal OpenFileHandler() {
      }

      /// <summary>
      /// The filter string lists description and pattern pairs separated by '|'. A null result is
      /// F#'s None, meaning no path came back, and yields Nop.
      /// </summary>
      public override Message Invoke(Unit unit) {
        var path = Helpers.FileDialog.openDialog("Velvilio Volume Info (*.cti)|*.cti|Velvilio Volume Store (*.store)|*.store");
        if (path == null) {
          return Message.Nop;
        }
        return Message.NewOpenFile(path.Value);
      }

      internal static readonly OpenFileHandler Instance = new OpenFileHandler();
    }

    internal sealed class SaveCtiHandler : FSharpFunc<Unit, Message> {
      public AdaptiveModel Model;

      internal SaveCtiHandler(AdaptiveModel model) {
        this.Model = model;
      }

      /// <summary>
      /// Reads the current data with AdaptiveToken.Top, which takes the value at click time without
      /// adding a dependency. With no data it returns Nop; with a known store path it saves in
      /// place; otherwise it asks for a .cti path and saves there, or returns Nop if none is given.
      /// </summary>
      public override Message Invoke(Unit unit) {
        var data = Model._data_.GetValue(AdaptiveToken.Top);
        if (data != null) {
          if (data.Value.storePath != null) {
            return Message.SaveCti;
          }
          var path = Helpers.FileDialog.openSaveDialog("Velvilio Volume Info (*.cti)|*.cti");
          if (path != null) {
            return Message.NewSaveAsCti(path.Value);
          }
          return Message.Nop;
        }
        return Message.Nop;
      }
    }

    internal sealed class SaveButtonAttributes : FSharpFunc<FSharpOption<VolumeInfo>, IAdaptiveHashMap<string, AttributeValue<Message>>> {
      public AdaptiveModel Model;

      internal SaveButtonAttributes(AdaptiveModel model) {
        this.Model = model;
      }

      /// <summary>
      /// Enabled only when a volume is loaded and its storePath is set; otherwise the same classes
      /// are used with "disabled" added. The result is the union of three single-entry maps: class,
      /// style and the click handler.
      /// </summary>
      public override IAdaptiveHashMap<string, AttributeValue<Message>> Invoke(FSharpOption<VolumeInfo> volume) {
        IAdaptiveHashMap<string, AttributeValue<Message>> classAttribute;
        if (volume != null && volume.Value.storePath != null) {
          classAttribute = AMapModule.single<string, AttributeValue<Message>>("class", AttributeValue<Message>.NewString("ui inverted basic gey button"));
        } else {
          classAttribute = AMapModule.single<string, AttributeValue<Message>>("class", AttributeValue<Message>.NewString("ui disabled inverted basic gey button"));
        }
        var style = AMapModule.single<string, AttributeValue<Message>>("style", AttributeValue<Message>.NewString("pointer-events:all;margin-right:10px"));
        // A new SaveCtiHandler is built on each call with this Model, so the click reads the data
        // as it is when the user clicks.
        var click = Events.onClick<Message>(new SaveCtiHandler(Model));
        return AMapModule.union<string, AttributeValue<Message>>(classAttribute,
          AMapModule.union<string, AttributeValue<Message>>(style,
            AMapModule.single<string, AttributeValue<Message>>(click.Item1, click.Item2)));
      }
    }

    internal sealed class SaveAsCtiHandler : FSharpFunc<Unit, Message> {
      internal SaveAsCtiHandler() {
      }

      /// <summary>
      /// Always prompts for a .cti path, whether or not the volume has a store path, and returns
      /// Nop if no path comes back.
      /// </summary>
      public override Message Invoke(Unit unit) {
        var path = Helpers.FileDialog.openSaveDialog("Velvilio Volume Info (*.cti)|*.cti");
        if (path == null) {
          return Message.Nop;
        }
        return Message.NewSaveAsCti(path.Value);
      }

      internal static readonly SaveAsCtiHandler Instance = new SaveAsCtiHandler();
    }

    internal sealed class SaveAsButtonAttributes : FSharpFunc<FSharpOption<VolumeInfo>, IAdaptiveHashMap<string, AttributeValue<Message>>> {
      internal SaveAsButtonAttributes() {
      }

      /// <summary>
      /// Unlike the Save button, this one is enabled whenever a volume is loaded, since saving-as
      /// needs no existing store path.
      /// </summary>
      public override IAdaptiveHashMap<string, AttributeValue<Message>> Invoke(FSharpOption<VolumeInfo> volume) {
        IAdaptiveHashMap<string, AttributeValue<Message>> classAttribute;
        if (volume != null) {
          classAttribute = AMapModule.single<string, AttributeValue<Message>>("class", AttributeValue<Message>.NewString("ui inverted basic gey button"));
        } else {
          classAttribute = AMapModule.single<string, AttributeValue<Message>>("class", AttributeValue<Message>.NewString("ui disabled inverted basic gey button"));
        }
        var style = AMapModule.single<string, AttributeValue<Message>>("style", AttributeValue<Message>.NewString("pointer-events:all;margin-right:10px"));
        var click = Events.onClick<Message>(SaveAsCtiHandler.Instance);
        return AMapModule.union<string, AttributeValue<Message>>(classAttribute,
          AMapModule.union<string, AttributeValue<Message>>(style,
            AMapModule.single<string, AttributeValue<Message>>(click.Item1, click.Item2)));
      }

      internal static readonly SaveAsButtonAttributes Instance = new SaveAsButtonAttributes();
    }

    internal sealed class ShowTransferFunctionHandler : FSharpFunc<Unit, Message> {
      internal ShowTransferFunctionHandler() {
      }

      /// <summary>
      /// Calls showTf for its side effect and returns Nop, so the model is not changed.
      /// </summary>
      public override Message Invoke(Unit unit) {
        SettingsApp.showTf();
        return Message.Nop;
      }

      internal static readonly ShowTransferFunctionHandler Instance = new ShowTransferFunctionHandler();
    }

    internal sealed class ResetImportHandler : FSharpFunc<Unit, Message> {
      internal ResetImportHandler() {
      }

      public override Message Invoke(Unit unit) {
        return Message.NewImportMessage(ImportMessage.Reset);
      }

      internal static readonly ResetImportHandler Instance = new ResetImportHandler();
    }

    internal sealed class OpenFileModalSequence : FSharpFunc<FSharpOption<FileOpenInfo>, IAdaptiveIndexList<DomNode<Message>>> {
      internal OpenFileModalSequence() {
      }

      /// <summary>
      /// The info value is not read. The result is always a one-element list holding an empty div
      /// wrapped in onBoot, which runs the script that shows the element with class openFileModal
      /// when the node is booted.
      /// </summary>
      public override IAdaptiveIndexList<DomNode<Message>> Invoke(FSharpOption<FileOpenInfo> info) {
        string f = "$('.openFileModal').modal('show');";
        var attributes = FSharpList<Tuple<string, AttributeValue<Message>>>.Empty;
        var elements = FSharpList<DomNode<Message>>.Empty;
        DomNode<Message> node = new InnerNode<Message>("div", FSharpOption<string>.None,
          AttributeMap.ofSeq<Message>(attributes),
          AListModule.ofList<DomNode<Message>>(elements));
        return AListModule.single<DomNode<Message>>(HigherOrderTags.onBoot<Message>(f, node));
      }

      internal static readonly OpenFileModalSequence Instance = new OpenFileModalSequence();
    }

    internal sealed partial class OverlayStatLines : GeneratedSequenceBase<DomNode<Message>> {
      public AdaptiveModel Model;
      /// <summary>
      /// Step state for the sequence, in the same way as the counters of the two sequences above.
      /// </summary>
      public int StepIndex;
      /// <summary>
      /// The node produced by the latest step.
      /// </summary>
      public DomNode<Message> current;

      public OverlayStatLines(AdaptiveModel model, int stepIndex, DomNode<Message> current) {
        this.Model = model;
        this.StepIndex = stepIndex;
        this.current = current;
      }
    }
  }
}
