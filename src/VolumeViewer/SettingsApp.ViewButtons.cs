/*
 * Builds the settings panel's button nodes for an adaptive UI. Two step-driven sequences hand out
 * one node per GenerateNext call, and small function objects turn the adaptive volume data, file
 * state and render mode into text nodes, conditional attributes and click messages. Each sequence
 * keeps its progress in StepIndex and the node just made in current; a caller reads current after
 * GenerateNext returns 1 and stops when it returns 0. The ISO and DVR buttons are driven by one
 * derived flag and its negation, so only one of them is green at a time.
 */
using System;
using System.Collections.Generic;
using Aardvark.Base;
using Aardvark.UI;
using Aardvark.Volumes;
using FSharp.Data.Adaptive;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Core.CompilerServices;

namespace VolumeViewer;

    public static partial class SettingsApp
    {
        /// <summary>
        /// Puts the caption in a span whose text is a constant adaptive value, and makes that span
        /// the only child of an element named by tag. Only the attributes passed in can change
        /// later; the caption cannot.
        /// </summary>
        private static DomNode<Message> SpanButton(string tag, AttributeMap<Message> attributes, string caption)
        {
            var span = new TextNode<Message>("span", null, AttributeMap<Message>.Empty, AValModule.constant<string>(caption));
            return new InnerNode<Message>(tag, null, attributes, AListModule.single<DomNode<Message>>(span));
        }

        internal sealed partial class OverlayStatLines : GeneratedSequenceBase<DomNode<Message>>
        {
            /// <summary>
            /// Each call moves StepIndex on by one, stores the next node in current and returns 1.
            /// The order is Open CT File, Save, Save As, Edit Color Mapping, Import volume, then
            /// the file info div, and after that it returns 0. For example, a fresh enumerator at
            /// step 0 falls into default, sets StepIndex to 1 and yields Open CT File; the next
            /// call hits case 1 and yields Save.
            /// </summary>
            public override int GenerateNext(ref IEnumerable<DomNode<Message>> next)
            {
                switch (StepIndex)
                {
                    case 1:
                        StepIndex = 2;
                        // The attributes are bound to Model.data through SaveButtonAttributes,
                        // which also holds Model, so they are recomputed whenever the loaded
                        // volume option changes.
                        var saveAttributes = new AttributeMap<Message>(
                            AMapModule.bind<FSharpOption<VolumeInfo>, string, AttributeValue<Message>>(new SaveButtonAttributes(Model), Model.data));
                        current = SpanButton("button", saveAttributes, "Save");
                        return 1;
                    case 2:
                        StepIndex = 3;
                        var saveAsAttributes = new AttributeMap<Message>(
                            AMapModule.bind<FSharpOption<VolumeInfo>, string, AttributeValue<Message>>(SaveAsButtonAttributes.Instance, Model.data));
                        current = SpanButton("button", saveAsAttributes, "Save As");
                        return 1;
                    case 3:
                        // showTf runs before the color mapping button is built. Any exception is
                        // written as a warning with the %A format and then swallowed, so a failure
                        // here still yields the button and lets the sequence go on.
                        try
                        {
                            showTf();
                        }
                        catch (Exception e)
                        {
                            var format = new PrintfFormat<FSharpFunc<Exception, Unit>, Unit, string, Unit, Exception>("%A");
                            PrintfModule.PrintFormatToStringThen<Unit, FSharpFunc<Exception, Unit>>(Log.WriteWarn, format).Invoke(e);
                        }
                        StepIndex = 4;
                        var colorMappingAttributes = AttributeMap.ofSeq<Message>(new[]
                        {
                            Tuple.Create("class", AttributeValue<Message>.NewString("ui inverted basic gey button")),
                            Tuple.Create("style", AttributeValue<Message>.NewString("width:170px;pointer-events:all")),
                            Events.onClick<Message>(ShowTransferFunctionHandler.Instance)
                        });
                        current = SpanButton("button", colorMappingAttributes, "Edit Color Mapping");
                        return 1;
                    case 4:
                        StepIndex = 5;
                        // This map has two click handlers: a client-side script that opens the
                        // import modal with closing disabled, and a click message sent to the app.
                        var importAttributes = AttributeMap.ofSeq<Message>(new[]
                        {
                            Tuple.Create("class", AttributeValue<Message>.NewString("ui inverted basic gey button")),
                            Tuple.Create("style", AttributeValue<Message>.NewString("width:140px;pointer-events:all")),
                            Events.clientEvent<Message>("onclick", "$('.importModal').modal('setting', 'closable', false).modal('show');"),
                            Events.onClick<Message>(ResetImportHandler.Instance)
                        });
                        current = SpanButton("button", importAttributes, "Import volume");
                        return 1;
                    case 5:
                        StepIndex = 6;
                        // The div is made once, but its children are bound to Model.file through
                        // OpenFileModalSequence, so they change with the file state.
                        var fileInfo = AListModule.bind<FSharpOption<FileOpenInfo>, DomNode<Message>>(OpenFileModalSequence.Instance, Model.file);
                        current = new InnerNode<Message>("div", null, AttributeMap<Message>.Empty, fileInfo);
                        return 1;
                    case 6:
                    // Steps 6 and 7 both finish the sequence. StepIndex stays at 7, so any further
                    // calls keep returning 0 with current set to null.
                    case 7:
                        StepIndex = 7;
                        current = null;
                        return 0;
                    default:
                        StepIndex = 1;
                        var openAttributes = AttributeMap.ofSeq<Message>(new[]
                        {
                            Tuple.Create("class", AttributeValue<Message>.NewString("ui inverted basic gey button")),
                            Tuple.Create("style", AttributeValue<Message>.NewString("pointer-events:all;margin-right:10px")),
                            Events.onClick<Message>(OpenFileHandler.Instance)
                        });
                        current = SpanButton("button", openAttributes, "Open CT File");
                        return 1;
                }
            }

            /// <summary>
            /// Jumps straight to the final step, so a later GenerateNext returns 0 without
            /// producing the remaining buttons.
            /// </summary>
            public override void Close()
            {
                StepIndex = 7;
            }

            public override bool CheckClose => false;

            public override DomNode<Message> LastGenerated => current;

            /// <summary>
            /// Starts at step 0 with no current node, so each new enumeration rebuilds every button
            /// and attribute map from Model.
            /// </summary>
            public override IEnumerator<DomNode<Message>> GetFreshEnumerator()
            {
                return new OverlayStatLines(Model, 0, null);
            }
        }

        internal sealed class DataInfoView : FSharpFunc<FSharpOption<VolumeInfo>, IAdaptiveIndexList<DomNode<Message>>>
        {
            internal static readonly DataInfoView Instance = new DataInfoView();

            internal DataInfoView()
            {
            }

            public override IAdaptiveIndexList<DomNode<Message>> Invoke(FSharpOption<VolumeInfo> d)
            {
                // F# represents a None option as null, so with no volume the list is empty and
                // nothing is shown.
                if (d == null)
                    return AListModule.empty<DomNode<Message>>();
                var dataInfo = d.Value.project.DataInfo;
                // The project's DataInfo is itself optional; when it is absent, the fixed fallback
                // text is shown instead.
                var text = dataInfo == null ? "No Info available." : dataInfo.Value;
                return AListModule.single<DomNode<Message>>(new TextNode<Message>("span", null, AttributeMap<Message>.Empty, AValModule.constant<string>(text)));
            }
        }

        internal sealed class CtiFileHandlers : FSharpFunc<FSharpOption<VolumeInfo>, IAdaptiveIndexList<DomNode<Message>>>
        {
            internal static readonly CtiFileHandlers Instance = new CtiFileHandlers();

            internal CtiFileHandlers()
            {
            }

            public override IAdaptiveIndexList<DomNode<Message>> Invoke(FSharpOption<VolumeInfo> d)
            {
                if (d == null)
                    return AListModule.empty<DomNode<Message>>();
                // Uses the same pattern as DataInfoView but reads storePath: no volume gives an
                // empty list, and a missing path gives the fallback text.
                var subTitleInfo = d.Value.storePath;
                var text = subTitleInfo == null ? "No Info available." : subTitleInfo.Value;
                return AListModule.single<DomNode<Message>>(new TextNode<Message>("span", null, AttributeMap<Message>.Empty, AValModule.constant<string>(text)));
            }
        }

        internal sealed class IsFirstRenderMode : FSharpFunc<VolumeRenderMode, bool>
        {
            internal static readonly IsFirstRenderMode Instance = new IsFirstRenderMode();

            internal IsFirstRenderMode()
            {
            }

            public override bool Invoke(VolumeRenderMode mode)
            {
                // ISO is the first mode: the ISO button is green in ISO mode, the DVR button
                // otherwise.
                return mode == VolumeRenderMode.Iso;
            }
        }

        /// <summary>
        /// Used by the ISO button. It sends the same ToggleMode message as the DVR button's
        /// handler, so clicking either button sends an identical message, whichever one is
        /// currently green.
        /// </summary>
        internal sealed class ToggleModeHandler : FSharpFunc<Unit, Message>
        {
            internal static readonly ToggleModeHandler Instance = new ToggleModeHandler();

            internal ToggleModeHandler()
            {
            }

            public override Message Invoke(Unit unitVar0)
            {
                return Message.ToggleMode;
            }
        }

        internal sealed class ToggleModeAlternateHandler : FSharpFunc<Unit, Message>
        {
            internal static readonly ToggleModeAlternateHandler Instance = new ToggleModeAlternateHandler();

            internal ToggleModeAlternateHandler()
            {
            }

            public override Message Invoke(Unit unitVar0)
            {
                return Message.ToggleMode;
            }
        }

        /// <summary>
        /// Turns the is-ISO flag into the DVR button's highlight condition.
        /// </summary>
        internal sealed class BoolNegation : FSharpFunc<bool, bool>
        {
            internal static readonly BoolNegation Instance = new BoolNegation();

            internal BoolNegation()
            {
            }

            public override bool Invoke(bool value)
            {
                return !value;
            }
        }

        /// <summary>
        /// Holds an adaptive condition and turns a name and value pair into an attribute that is
        /// present only while the condition is true. DvrSequence uses it with the negated ISO flag.
        /// </summary>
        internal sealed class ConditionalAttributeMapper : FSharpFunc<Tuple<string, AttributeValue<Message>>, Tuple<string, IAdaptiveValue<FSharpOption<AttributeValue<Message>>>>>
        {
            public IAdaptiveValue<bool> Condition;

            internal ConditionalAttributeMapper(IAdaptiveValue<bool> condition)
            {
                Condition = condition;
            }

            public override Tuple<string, IAdaptiveValue<FSharpOption<AttributeValue<Message>>>> Invoke(Tuple<string, AttributeValue<Message>> tupledArg)
            {
                return Events.onlyWhen<Message>(Condition, tupledArg.Item1, tupledArg.Item2);
            }
        }

        internal sealed partial class DvrSequence : GeneratedSequenceBase<DomNode<Message>>
        {
            public AdaptiveModel Model;
            /// <summary>
            /// Built in the default step and read in step 1, so it must outlive the call in
            /// between; step 2 sets it to null.
            /// </summary>
            public AttributeMap<Message> dvrAttributres;
            public int StepIndex;
            public DomNode<Message> current;

            public DvrSequence(AdaptiveModel model, AttributeMap<Message> dvrAttributres, int stepIndex, DomNode<Message> current)
            {
                Model = model;
                this.dvrAttributres = dvrAttributres;
                StepIndex = stepIndex;
                this.current = current;
            }

            /// <summary>
            /// Wraps a click handler as an entry that is always present, which is the form the
            /// conditional attribute maps expect.
            /// </summary>
            private static Tuple<string, IAdaptiveValue<FSharpOption<AttributeValue<Message>>>> AlwaysOnClick(FSharpFunc<Unit, Message> handler)
            {
                var click = Events.onClick<Message>(handler);
                return Events.always<Message>(click.Item1, click.Item2);
            }

            /// <summary>
            /// Step 0 builds both attribute maps and yields ISO, step 1 yields DVR, step 2 drops
            /// the saved map and returns 0, and step 3 keeps returning 0.
            /// </summary>
            public override int GenerateNext(ref IEnumerable<DomNode<Message>> next)
            {
                switch (StepIndex)
                {
                    case 1:
                        StepIndex = 2;
                        current = SpanButton("button", dvrAttributres, "DVR");
                        return 1;
                    case 2:
                        dvrAttributres = null;
                        StepIndex = 3;
                        current = null;
                        return 0;
                    case 3:
                        current = null;
                        return 0;
                    default:
                        // isFirstMode is true exactly when the mode is ISO. The ISO button turns
                        // green while it is true and the DVR button turns green while it is false,
                        // so exactly one button is green at any time.
                        var isFirstMode = AValModule.map<VolumeRenderMode, bool>(IsFirstRenderMode.Instance, Model.mode);
                        // The class "ui tiny button" and the click handler are always present,
                        // while "green" is present only while isFirstMode is true.
                        var isoAttributes = AttributeMap.ofSeqCond<Message>(new[]
                        {
                            Events.always<Message>("class", AttributeValue<Message>.NewString("ui tiny button")),
                            AlwaysOnClick(ToggleModeHandler.Instance),
                            Events.onlyWhen<Message>(isFirstMode, "class", AttributeValue<Message>.NewString("green"))
                        });

                        // Derived from isFirstMode and not from Model.mode directly, so the two
                        // highlights always come from the same value.
                        var notFirstMode = AValModule.map<bool, bool>(BoolNegation.Instance, isFirstMode);
                        var greenWhenNotFirst = new ConditionalAttributeMapper(notFirstMode);
                        dvrAttributres = AttributeMap.ofSeqCond<Message>(new[]
                        {
                            Events.always<Message>("class", AttributeValue<Message>.NewString("ui tiny button")),
                            AlwaysOnClick(ToggleModeAlternateHandler.Instance),
                            greenWhenNotFirst.Invoke(Tuple.Create("class", AttributeValue<Message>.NewString("green")))
                        });

                        // ISO is yielded first. The DVR map stays in dvrAttributres for the next
                        // call, which yields the DVR button from it.
                        StepIndex = 1;
                        current = SpanButton("button", isoAttributes, "ISO");
                        return 1;
                }
            }

            /// <summary>
            /// Moves to the final step, so later calls return 0 and the DVR button is not produced
            /// if it has not been yet.
            /// </summary>
            public override void Close()
            {
                StepIndex = 3;
            }
        }
    }
