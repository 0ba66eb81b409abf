/*
 * Builds parts of an Aardvark.UI settings panel as small function objects and step-by-step node
 * sequences. Most function objects turn a control value, such as a slider position, a dropdown
 * choice or a click, into a Message. Others build plain div/span nodes for dropdown entries.
 * RenderModeOptions picks a row's cells from the render mode: a threshold slider for Iso, and the
 * row from BuildTransferRow for every other mode. ButtonRowSequence lazily yields an Annotation
 * button and a Measure button whose highlight follows the model's adaptive interaction value, so
 * its steps must run in order.
 */
using Aardvark.Base;
using Aardvark.UI;
using Aardvark.UI.Primitives;
using Aardvark.Volumes;
using Velvilio.Volumes.Api;
using FSharp.Data.Adaptive;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Core.CompilerServices;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

namespace VolumeViewer
{
  public static partial class SettingsApp
  {
    internal sealed partial class DvrSequence : GeneratedSequenceBase<DomNode<Message>>
    {
      /// <summary>
      /// Returns false whatever StepIndex holds, so no state of this sequence is reported as
      /// needing Close.
      /// </summary>
      public override bool CheckClose
      {
        get
        {
          switch (StepIndex)
          {
            case 0:
            case 3:
              return false;
            case 1:
              return false;
            case 2:
              return false;
            default:
              return false;
          }
        }
      }

      [DebuggerNonUserCode]
      public override DomNode<Message> LastGenerated
      {
        get
        {
          return current;
        }
      }

      [DebuggerNonUserCode]
      public override IEnumerator<DomNode<Message>> GetFreshEnumerator()
      {
        // Restarts at state 0 with the same Model and a null current node, so each enumeration
        // builds its nodes anew instead of sharing this instance's progress.
        return new DvrSequence(Model, null, 0, null);
      }
    }

    /// <summary>
    /// Callback for the Iso threshold slider: puts the slider value, unchanged, into a SetThreshold
    /// message with false as its second argument. It holds no state, so one shared Instance serves
    /// every use.
    /// </summary>
    [Serializable]
    internal sealed class ThresholdToMessage : FSharpFunc<double, Message>
    {
      internal static readonly ThresholdToMessage Instance = new ThresholdToMessage();

      [DebuggerNonUserCode]
      internal ThresholdToMessage()
      {
      }

      public override Message Invoke(double v)
      {
        return Message.NewSetThreshold(v, false);
      }
    }

    /// <summary>
    /// Builds one dropdown entry as a div with class "item" that wraps a span holding the entry
    /// text. The index argument fits the two-argument callback shape but is unused, so entries with
    /// equal text at different positions give identical nodes.
    /// </summary>
    [Serializable]
    internal sealed class DropdownOptionFactory : OptimizedClosures.FSharpFunc<int, string, DomNode<Message>>
    {
      internal static readonly DropdownOptionFactory Instance = new DropdownOptionFactory();

      [DebuggerNonUserCode]
      internal DropdownOptionFactory()
      {
      }

      public override DomNode<Message> Invoke(int index, string n)
      {
        // Attributes and children start as F# lists and become an attribute map and a constant
        // adaptive list.
        FSharpList<Tuple<string, AttributeValue<Message>>> attributes = ListModule.OfArray<Tuple<string, AttributeValue<Message>>>(new Tuple<string, AttributeValue<Message>>[1] { new Tuple<string, AttributeValue<Message>>("class", AttributeValue<Message>.NewString("item")) });
        FSharpList<DomNode<Message>> children = ListModule.OfArray<DomNode<Message>>(new DomNode<Message>[1]
        {
          new TextNode<Message>("span", null, AttributeMap<Message>.Empty, AValModule.constant<string>(n))
        });
        AttributeMap<Message> a = AttributeMap.ofSeq<Message>(attributes);
        IAdaptiveIndexList<DomNode<Message>> ofList = AListModule.ofList<DomNode<Message>>(children);
        return new InnerNode<Message>("div", null, a, ofList);
      }
    }

    /// <summary>
    /// Makes an optional selection always Some: None (null in F#) becomes Some(-1), and Some(x)
    /// stays Some(x). For example, None gives Some(-1) and Some(3) gives Some(3), so a reader of
    /// the result never sees None.
    /// </summary>
    [Serializable]
    internal sealed class OptionOrMinusOne : FSharpFunc<FSharpOption<int>, FSharpOption<int>>
    {
      internal static readonly OptionOrMinusOne Instance = new OptionOrMinusOne();

      [DebuggerNonUserCode]
      internal OptionOrMinusOne()
      {
      }

      public override FSharpOption<int> Invoke(FSharpOption<int> option)
      {
        FSharpOption<int> fSharpOption = option;
        int result = -1;
        if (fSharpOption != null)
          result = fSharpOption.Value;
        return FSharpOption<int>.Some(result);
      }
    }

    /// <summary>
    /// Passes a dropdown selection, None included, unchanged into a SetTransfer message.
    /// </summary>
    [Serializable]
    internal sealed class SelectionMessageFactory : FSharpFunc<FSharpOption<int>, Message>
    {
      internal static readonly SelectionMessageFactory Instance = new SelectionMessageFactory();

      [DebuggerNonUserCode]
      internal SelectionMessageFactory()
      {
      }

      public override Message Invoke(FSharpOption<int> selection)
      {
        return Message.NewSetTransfer(selection);
      }
    }

    /// <summary>
    /// Chooses the cells of one settings row from the render mode. Model is kept so the Iso slider
    /// can bind to the model's threshold and every other mode can hand it to BuildTransferRow.
    /// </summary>
    [Serializable]
    internal sealed class RenderModeOptions : FSharpFunc<VolumeRenderMode, IAdaptiveIndexList<DomNode<Message>>>
    {
      public AdaptiveModel Model;

      [DebuggerNonUserCode]
      internal RenderModeOptions(AdaptiveModel model)
      {
        this.Model = model;
      }

      public override IAdaptiveIndexList<DomNode<Message>> Invoke(VolumeRenderMode mode)
      {
        switch (mode)
        {
          // Iso gives a "Threshold" label cell followed by a slider cell. Append keeps that order,
          // so the label sits left of the slider.
          case VolumeRenderMode.Iso:
          {
            IAdaptiveIndexList<DomNode<Message>> labelCell = AListModule.single<DomNode<Message>>(
              new InnerNode<Message>(
                "td",
                null,
                AttributeMap<Message>.Empty,
                AListModule.ofList<DomNode<Message>>(ListModule.OfArray<DomNode<Message>>(new DomNode<Message>[1]
                {
                  new TextNode<Message>("span", null, AttributeMap<Message>.Empty, AValModule.constant<string>("Threshold"))
                }))));
            // The slider runs from 0.0 to 1.0 in steps of 0.01, which gives 101 positions: 0.00,
            // 0.01, …, 1.00.
            SimplePrimitives.SliderConfig<double> cfg =
              new SimplePrimitives.SliderConfig<double>(0.0, 1.0, 0.01);
            AttributeMap<Message> attribs =
              AttributeMap.ofSeq<Message>(ListModule.OfArray<Tuple<string, AttributeValue<Message>>>(new Tuple<string, AttributeValue<Message>>[1]
              {
                new Tuple<string, AttributeValue<Message>>(
                  "class",
                  AttributeValue<Message>.NewString("ui red slider"))
              }));
            // The incremental slider reads Model._threshold_ adaptively and, for each new value,
            // sends ThresholdToMessage's SetThreshold.
            DomNode<Message> innerNode =
              SimplePrimitives.Incremental.slider<double, Message>(cfg, attribs, Model._threshold_, ThresholdToMessage.Instance);
            // The slider cell gets an empty attribute map, built from a zero-length array.
            IAdaptiveIndexList<DomNode<Message>> sliderCell =
              AListModule.single<DomNode<Message>>(
                new InnerNode<Message>(
                  "td",
                  null,
                  AttributeMap.ofSeq<Message>(ListModule.OfArray<Tuple<string, AttributeValue<Message>>>(new Tuple<string, AttributeValue<Message>>[0])),
                  AListModule.ofList<DomNode<Message>>(ListModule.OfArray<DomNode<Message>>(new DomNode<Message>[1] { innerNode }))));
            return AListModule.append<DomNode<Message>>(labelCell, sliderCell);
          }
          // Any mode other than Iso gets its row from BuildTransferRow, with null as the second
          // argument.
          default:
            return SettingsApp.BuildTransferRow(Model, null);
        }
      }
    }

    /// <summary>
    /// Predicate on the interaction value: true only for the Annotations case and false for any
    /// other case, such as Measurements.
    /// </summary>
    [Serializable]
    internal sealed class IsAnnotationsMode : FSharpFunc<Interaction, bool>
    {
      internal static readonly IsAnnotationsMode Instance = new IsAnnotationsMode();

      [DebuggerNonUserCode]
      internal IsAnnotationsMode()
      {
      }

      public override bool Invoke(Interaction interaction)
      {
        if (interaction.IsAnnotations)
          return true;
        return false;
      }
    }

    /// <summary>
    /// Click handler for the Annotation button: it ignores its Unit argument and always selects
    /// Annotations.
    /// </summary>
    [Serializable]
    internal sealed class AnnotationsInteractionMessage : FSharpFunc<Unit, Message>
    {
      internal static readonly AnnotationsInteractionMessage Instance = new AnnotationsInteractionMessage();

      [DebuggerNonUserCode]
      internal AnnotationsInteractionMessage()
      {
      }

      public override Message Invoke(Unit unit)
      {
        return Message.NewSetInteraction(Interaction.Annotations);
      }
    }

    /// <summary>
    /// Click handler for the Measure button: it always selects Measurements with true, whatever the
    /// current interaction is.
    /// </summary>
    [Serializable]
    internal sealed class MeasurementsInteractionMessage : FSharpFunc<Unit, Message>
    {
      internal static readonly MeasurementsInteractionMessage Instance = new MeasurementsInteractionMessage();

      [DebuggerNonUserCode]
      internal MeasurementsInteractionMessage()
      {
      }

      public override Message Invoke(Unit unit)
      {
        return Message.NewSetInteraction(Interaction.NewMeasurements(true));
      }
    }

    /// <summary>
    /// Inverts isAnnotating, so the Measure button is highlighted exactly when the Annotation
    /// button is not.
    /// </summary>
    [Serializable]
    internal sealed class NegateBool : FSharpFunc<bool, bool>
    {
      internal static readonly NegateBool Instance = new NegateBool();

      [DebuggerNonUserCode]
      internal NegateBool()
      {
      }

      public override bool Invoke(bool value)
      {
        return !value;
      }
    }

    /// <summary>
    /// Turns a fixed attribute into a conditional one that is present only while enabled is true,
    /// by handing its name and value to Events.onlyWhen.
    /// </summary>
    [Serializable]
    internal sealed class OnlyWhenMapper : FSharpFunc<Tuple<string, AttributeValue<Message>>, Tuple<string, IAdaptiveValue<FSharpOption<AttributeValue<Message>>>>>
    {
      /// <summary>
      /// This adaptive flag is captured at construction, so every attribute mapped through one
      /// instance follows the same flag.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public IAdaptiveValue<bool> enabled;

      [DebuggerNonUserCode]
      internal OnlyWhenMapper(IAdaptiveValue<bool> enabled)
      {
        this.enabled = enabled;
      }

      public override Tuple<string, IAdaptiveValue<FSharpOption<AttributeValue<Message>>>> Invoke(Tuple<string, AttributeValue<Message>> attribute)
      {
        return Events.onlyWhen<Message>(enabled, attribute.Item1, attribute.Item2);
      }
    }

    /// <summary>
    /// Yields two buttons, Annotation then Measure, one per GenerateNext call. State 0 builds both
    /// attribute maps, keeps the Measure map and yields Annotation. State 1 yields Measure from the
    /// stored map. State 2 drops the map and ends, and state 3 stays ended.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.Closure)]
    internal sealed class ButtonRowSequence : GeneratedSequenceBase<DomNode<Message>>
    {
      public AdaptiveModel Model;

      /// <summary>
      /// Written in state 0 and read in state 1. A fresh instance starts with null here, which
      /// works only because state 0 always fills the field before state 1 runs.
      /// </summary>
      public AttributeMap<Message> measurementAttribs;

      /// <summary>
      /// Step counter from 0 to 3. Close also sets it to 3.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public int stateIndex;

      /// <summary>
      /// Node from the latest step, exposed through LastGenerated. It is set back to null once the
      /// sequence ends.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public DomNode<Message> current;

      public ButtonRowSequence(AdaptiveModel m, AttributeMap<Message> measurementAttribs, int pc, DomNode<Message> current)
      {
        this.Model = m;
        this.measurementAttribs = measurementAttribs;
        this.stateIndex = pc;
        this.current = current;
      }

      /// <summary>
      /// Returns 1 when a new node is in current and 0 when no nodes remain. None of the states
      /// writes the next argument.
      /// </summary>
      public override int GenerateNext(ref IEnumerable<DomNode<Message>> next)
      {
        switch (stateIndex)
        {
          case 1:
            stateIndex = 2;
            current = new InnerNode<Message>(
              "button",
              null,
              measurementAttribs,
              AListModule.ofList<DomNode<Message>>(ListModule.OfArray<DomNode<Message>>(new DomNode<Message>[1]
              {
                new TextNode<Message>("span", null, AttributeMap<Message>.Empty, AValModule.constant<string>("Measure"))
              })));
            return 1;
          case 2:
            // Clears the stored map and node, so the finished sequence no longer refers to them.
            measurementAttribs = null;
            stateIndex = 3;
            current = null;
            return 0;
          // Already finished, for example after Close, so each further call keeps reporting the
          // end.
          case 3:
            current = null;
            return 0;
          default:
          {
            // isAnnotating is recomputed whenever Model._interaction_ changes, so both highlights
            // update without the buttons being rebuilt.
            IAdaptiveValue<bool> isAnnotating = AValModule.map<Interaction, bool>(IsAnnotationsMode.Instance, Model._interaction_);
            Tuple<string, AttributeValue<Message>> annotationClick = Events.onClick<Message>(AnnotationsInteractionMessage.Instance);
            // The Annotation button always has the classes "ui tiny button" and its click handler,
            // and gains a "green" class entry only while annotating.
            AttributeMap<Message> annotationAttribs = AttributeMap.ofSeqCond<Message>(ListModule.OfArray<Tuple<string, IAdaptiveValue<FSharpOption<AttributeValue<Message>>>>>(new Tuple<string, IAdaptiveValue<FSharpOption<AttributeValue<Message>>>>[3]
            {
              Events.always<Message>("class", AttributeValue<Message>.NewString("ui tiny button")),
              Events.always<Message>(annotationClick.Item1, annotationClick.Item2),
              Events.onlyWhen<Message>(isAnnotating, "class", AttributeValue<Message>.NewString("green"))
            }));

            Tuple<string, AttributeValue<Message>> measurementClick = Events.onClick<Message>(MeasurementsInteractionMessage.Instance);
            // Measure gets the same "green" entry, but it depends on the negation of isAnnotating,
            // so exactly one of the two buttons carries it at any time.
            FSharpFunc<Tuple<string, AttributeValue<Message>>, Tuple<string, IAdaptiveValue<FSharpOption<AttributeValue<Message>>>>> onlyWhenMeasuring =
              new OnlyWhenMapper(AValModule.map<bool, bool>(NegateBool.Instance, isAnnotating));
            measurementAttribs = AttributeMap.ofSeqCond<Message>(ListModule.OfArray<Tuple<string, IAdaptiveValue<FSharpOption<AttributeValue<Message>>>>>(new Tuple<string, IAdaptiveValue<FSharpOption<AttributeValue<Message>>>>[3]
            {
              Events.always<Message>("class", AttributeValue<Message>.NewString("ui tiny button")),
              Events.always<Message>(measurementClick.Item1, measurementClick.Item2),
              onlyWhenMeasuring.Invoke(new Tuple<string, AttributeValue<Message>>("class", AttributeValue<Message>.NewString("green")))
            }));
            // The next call continues at state 1 and yields the Measure button.
            stateIndex = 1;
            current = new InnerNode<Message>(
              "button",
              null,
              annotationAttribs,
              AListModule.ofList<DomNode<Message>>(ListModule.OfArray<DomNode<Message>>(new DomNode<Message>[1]
              {
                new TextNode<Message>("span", null, AttributeMap<Message>.Empty, AValModule.constant<string>("Annotation"))
              })));
            return 1;
          }
        }
      }

      /// <summary>
      /// Jumps to the end state, so a later GenerateNext returns 0 without ever yielding the
      /// Measure button.
      /// </summary>
      public override void Close()
      {
        stateIndex = 3;
      }

      /// <summary>
      /// Returns false in every state, as DvrSequence does.
      /// </summary>
      public override bool CheckClose
      {
        get
        {
          switch (stateIndex)
          {
            case 0:
            case 3:
              return false;
            case 1:
              return false;
            case 2:
              return false;
            default:
              return false;
          }
        }
      }

      [DebuggerNonUserCode]
      public override DomNode<Message> LastGenerated
      {
        get
        {
          // Null on a fresh enumerator before its first step, and null again after the sequence
          // ends.
          return current;
        }
      }

      [DebuggerNonUserCode]
      public override IEnumerator<DomNode<Message>> GetFreshEnumerator()
      {
        // A new enumeration starts at 0 with measurementAttribs null. State 0 rebuilds both maps
        // from the same Model, so each enumeration creates its own adaptive values.
        return new ButtonRowSequence(Model, null, 0, null);
      }
    }

    /// <summary>
    /// Callback for the clipping control: puts the chosen value, unchanged, into SetClipping.
    /// </summary>
    [Serializable]
    internal sealed class ClippingHandlers : FSharpFunc<Clipping, Message>
    {
      internal static readonly ClippingHandlers Instance = new ClippingHandlers();

      [DebuggerNonUserCode]
      internal ClippingHandlers()
      {
      }

      public override Message Invoke(Clipping clipping)
      {
        return Message.NewSetClipping(clipping);
      }
    }

    /// <summary>
    /// Passes a clip-distance value straight into SetClipdistance, with no clamping or rounding
    /// here.
    /// </summary>
    [Serializable]
    internal sealed class ClipDistanceHandlers : FSharpFunc<double, Message>
    {
      internal static readonly ClipDistanceHandlers Instance = new ClipDistanceHandlers();

      [DebuggerNonUserCode]
      internal ClipDistanceHandlers()
      {
      }

      public override Message Invoke(double distance)
      {
        return Message.NewSetClipdistance(distance);
      }
    }

    /// <summary>
    /// Passes the eye-separation value unchanged to SetEyeSeparation. Any range limit depends on
    /// whatever produces the value.
    /// </summary>
    [Serializable]
    internal sealed class EyeSeparationHandlers : FSharpFunc<double, Message>
    {
      internal static readonly EyeSeparationHandlers Instance = new EyeSeparationHandlers();

      [DebuggerNonUserCode]
      internal EyeSeparationHandlers()
      {
      }

      public override Message Invoke(double separation)
      {
        return Message.NewSetEyeSeparation(separation);
      }
    }

    /// <summary>
    /// Builds the same div "item" and span node as DropdownOptionFactory, but takes a double as its
    /// first argument. That double is ignored, and only the text n reaches the node.
    /// </summary>
    [Serializable]
    internal sealed class MakeValueNode : OptimizedClosures.FSharpFunc<double, string, DomNode<Message>>
    {
      internal static readonly MakeValueNode Instance = new MakeValueNode();

      [DebuggerNonUserCode]
      internal MakeValueNode()
      {
      }

      public override DomNode<Message> Invoke(double value, string n)
      {
        FSharpList<DomNode<Message>> children = ListModule.OfArray<DomNode<Message>>(new DomNode<Message>[1]
        {
          new TextNode<Message>("span", null, AttributeMap<Message>.Empty, AValModule.constant<string>(n))
        });
        AttributeMap<Message> attributes = AttributeMap.ofSeq<Message>(ListModule.OfArray<Tuple<string, AttributeValue<Message>>>(new Tuple<string, AttributeValue<Message>>[1]
        {
          new Tuple<string, AttributeValue<Message>>(
            "class",
            AttributeValue<Message>.NewString("item"))
        }));
        IAdaptiveIndexList<DomNode<Message>> ofList = AListModule.ofList<DomNode<Message>>(children);
        return new InnerNode<Message>("div", null, attributes, ofList);
      }
    }

    /// <summary>
    /// Lifts a plain double into Some, so the value can feed a control that works with optional
    /// values. It never yields None.
    /// </summary>
    [Serializable]
    internal sealed class WrapSome : FSharpFunc<double, FSharpOption<double>>
    {
      internal static readonly WrapSome Instance = new WrapSome();

      [DebuggerNonUserCode]
      internal WrapSome()
      {
      }

      public override FSharpOption<double> Invoke(double value)
      {
        return FSharpOption<double>.Some(value);
      }
    }

    /// <summary>
    /// Unwraps with Option.get, which throws on None, so this handler must receive Some. For
    /// example, Some(0.5) gives SetSubsampling(0.5).
    /// </summary>
    [Serializable]
    internal sealed class SubsamplingToMessage : FSharpFunc<FSharpOption<double>, Message>
    {
      internal static readonly SubsamplingToMessage Instance = new SubsamplingToMessage();

      [DebuggerNonUserCode]
      internal SubsamplingToMessage()
      {
      }

      public override Message Invoke(FSharpOption<double> x)
      {
        return Message.NewSetSubsampling(OptionModule.GetValue<double>(x));
      }
    }

    [Serializable]
    [CompilationMapping(SourceConstructFlags.Closure)]
    internal sealed partial class DropdownResolutionSequence : GeneratedSequenceBase<DomNode<Message>>
    {
      /// <summary>
      /// Model from which the sequence's nodes are built.
      /// </summary>
      public AdaptiveModel Model;

      /// <summary>
      /// Step index of the sequence, set from the constructor's pc argument.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public int State;

      /// <summary>
      /// Last node produced, or whatever node the constructor was given.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public DomNode<Message> current;

      /// <summary>
      /// pc sets the starting step, and 0 starts from the beginning, as GetFreshEnumerator does for
      /// the other sequences.
      /// </summary>
      public DropdownResolutionSequence(AdaptiveModel m, int pc, DomNode<Message> current)
      {
        this.Model = m;
        this.State = pc;
        this.current = current;
      }
    }
  }
}
