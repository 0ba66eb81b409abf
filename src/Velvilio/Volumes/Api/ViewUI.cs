/*
 * Builds the annotation panel for an Aardvark.UI view: a translucent box fixed to the bottom-left
 * corner of the page, with one row for each annotation. The rows are derived from the adaptive
 * index list with AListModule.mapi, so adding or removing an annotation adds or removes only its
 * own row. Each row shows a pin icon, the annotation's message and a delete link. Clicking the
 * message sends the caller's select message with the row's Index wrapped in Some. Clicking the
 * delete icon sends the caller's delete message with that same Index. The only part of a row that
 * reacts to later changes is its class, which follows ann.selected, together with the message
 * text.
 */
namespace Velvilio.Volumes.Api {
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Immutable;
    using Microsoft.FSharp.Collections;
    using Microsoft.FSharp.Core;
    using Aardvark.Base;
    using FSharp.Data.Adaptive;
    using Aardvark.Rendering;
    using Aardvark.Application;
    using Aardvark.SceneGraph;
    using Aardvark.UI;
    using VolumeBrowser;

    /// <summary>
    /// Has no fields and keeps no state, so every call builds a separate node tree that is bound
    /// only to the list and the two functions passed in.
    /// </summary>
    public static class ViewUI {
        /// <summary>
        /// Generic in msg, so the caller's own message type flows through unchanged: the panel
        /// never makes a message itself and only calls selectAnnotation or deleteAnnotation. The
        /// Index values that these functions receive are the list's own keys for the entries, not
        /// row positions, so a key stays tied to its entry when entries before it are inserted or
        /// removed.
        /// </summary>
        public static DomNode<msg> annotationsUi<msg>(
            IAdaptiveIndexList<AdaptiveAnnotation> annotations,
            FSharpFunc<FSharpOption<Index>, msg> selectAnnotation,
            FSharpFunc<Index, msg> deleteAnnotation)
        {
            // Attributes of the outer div, built as an immutable F# list with Cons so that the
            // style comes first and the class second. The style fixes the panel to the bottom-left
            // corner at z-index 10 with a background that is 60% black. It rounds only the
            // top-right corner, because that is the only corner away from the page edges.
            var attr = FSharpList<Tuple<string, AttributeValue<msg>>>.Cons(
                new Tuple<string, AttributeValue<msg>>("style",
                    AttributeValue<msg>.NewString("position: fixed; left: 0px; bottom: 0px; background: rgba(0,0,0,0.6); " +
                    "padding: 6px; display: table; border-top-right-radius: 10px; margin-bottom: 0; z-index: 10")
                ),
                FSharpList<Tuple<string, AttributeValue<msg>>>.Cons(
                    new Tuple<string, AttributeValue<msg>>("class", AttributeValue<msg>.NewString("ui inverted selection list")),
                    FSharpList<Tuple<string, AttributeValue<msg>>>.Empty
                )
            );
            
            // The children of the outer div are a mapping of the adaptive list, not a fixed list.
            // mapi hands each callback the entry's Index together with its adaptive annotation.
            // The lambdas created inside therefore capture the Index of their own entry, which is
            // what the click handlers later pass back to the caller.
            return new InnerNode<msg>(
                "div",
                null,
                AttributeMap.ofSeq<msg>(attr),
                AListModule.mapi<AdaptiveAnnotation, DomNode<msg>>(FuncConvert.FromFunc<Index, AdaptiveAnnotation, DomNode<msg>>((idx, ann) => {
                    // ofSeqCond takes adaptive optional attributes; because the class depends on
                    // ann.selected, only this attribute is recomputed when the selection
                    // changes, and the entry's children are left untouched.
                    var annAttr = AttributeMap.ofSeqCond<msg>(
                        FSharpList<Tuple<string, IAdaptiveValue<FSharpOption<AttributeValue<msg>>>>>.Cons(
                            new Tuple<string, IAdaptiveValue<FSharpOption<AttributeValue<msg>>>>("class", AValModule.map(FuncConvert.FromFunc<bool, FSharpOption<AttributeValue<msg>>>(_arg2 => {
                                // _arg2 is the current value of ann.selected, and the result
                                // becomes the row's class. For example, true gives "active item"
                                // and false gives "item", so the selected row is set apart by the
                                // active class alone.
                                if (_arg2) {
                                    return FSharpOption<AttributeValue<msg>>.Some(AttributeValue<msg>.NewString("active item"));
                                }
                                // The unselected case also returns Some, never None, so the class
                                // attribute is always present. A change in selection only swaps
                                // the string, and the row keeps its item styling.
                                return FSharpOption<AttributeValue<msg>>.Some(AttributeValue<msg>.NewString("item"));
                            }), ann.selected)),
                            FSharpList<Tuple<string, IAdaptiveValue<FSharpOption<AttributeValue<msg>>>>>.Empty
                        )
                    );
                    
                    // Each row is a div whose children are fixed once the row is built: the pin
                    // icon first, then a content div that holds the message span followed by the
                    // delete link. Only the class above and the span's text, which comes from
                    // ann.message, can change afterwards. The delete link is a sibling of the
                    // message span and not inside it, and the row itself has no click handler. A
                    // click on the delete icon therefore fires only deleteAnnotation(idx) and does
                    // not also select the entry.
                    return new InnerNode<msg>(
                        "div",
                        null,
                        annAttr,
                        AListModule.ofList<DomNode<msg>>(
                            FSharpList<DomNode<msg>>.Cons(
                                new InnerNode<msg>(
                                    "i",
                                    null,
                                    AttributeMap.ofSeq<msg>(
                                        FSharpList<Tuple<string, AttributeValue<msg>>>.Cons(
                                            new Tuple<string, AttributeValue<msg>>("class", AttributeValue<msg>.NewString("map pin icon")),
                                            FSharpList<Tuple<string, AttributeValue<msg>>>.Empty
                                        )
                                    ),
                                    AListModule.ofList<DomNode<msg>>(
                                        FSharpList<DomNode<msg>>.Empty
                                    )),
                                FSharpList<DomNode<msg>>.Cons(
                                    new InnerNode<msg>(
                                        "div",
                                        null,
                                        AttributeMap.ofSeq<msg>(
                                            FSharpList<Tuple<string, AttributeValue<msg>>>.Cons(
                                                new Tuple<string, AttributeValue<msg>>("class", AttributeValue<msg>.NewString("content")),
                                                FSharpList<Tuple<string, AttributeValue<msg>>>.Empty
                                            )
                                        ),
                                        AListModule.ofList<DomNode<msg>>(
                                            FSharpList<DomNode<msg>>.Cons(
                                                new TextNode<msg>(
                                                    "span",
                                                    null,
                                                    AttributeMap.ofSeq<msg>(
                                                        FSharpList<Tuple<string, AttributeValue<msg>>>.Cons(
                                                            MissingUIThings.onSimple<FSharpList<msg>, msg>(
                                                                "onclick",
                                                                true,
                                                                FuncConvert.FromFunc<MouseEvent, FSharpList<msg>>(_arg1 => {
                                                                    // The handler ignores the mouse event and returns a
                                                                    // list with a single element, so one click on the
                                                                    // message gives exactly one select message carrying
                                                                    // Some(idx). The span's style turns off text
                                                                    // selection and shows a pointer cursor, so repeated
                                                                    // clicks do not highlight the message text.
                                                                    return FSharpList<msg>.Cons(
                                                                        selectAnnotation.Invoke(FSharpOption<Index>.Some(idx)), FSharpList<msg>.Empty);
                                                                })
                                                            ),
                                                            FSharpList<Tuple<string, AttributeValue<msg>>>.Cons(
                                                                new Tuple<string, AttributeValue<msg>>("style", AttributeValue<msg>.NewString("user-select:none; cursor: pointer")),
                                                                FSharpList<Tuple<string, AttributeValue<msg>>>.Empty
                                                            )
                                                        )
                                                    ),
                                                    ann.message),
                                                FSharpList<DomNode<msg>>.Cons(
                                                    new InnerNode<msg>(
                                                        "a",
                                                        null,
                                                        AttributeMap.ofSeq<msg>(
                                                            FSharpList<Tuple<string, AttributeValue<msg>>>.Cons(
                                                                new Tuple<string, AttributeValue<msg>>("style", AttributeValue<msg>.NewString("padding-left: 0.6em")),
                                                                FSharpList<Tuple<string, AttributeValue<msg>>>.Cons(
                                                                    Events.onClick<msg>(FuncConvert.FromFunc<Unit, msg>(_ => deleteAnnotation.Invoke(idx))),
                                                                    FSharpList<Tuple<string, AttributeValue<msg>>>.Empty
                                                                )
                                                            )
                                                        ),
                                                        AListModule.ofList<DomNode<msg>>(
                                                            FSharpList<DomNode<msg>>.Cons(
                                                                new InnerNode<msg>(
                                                                    "i",
                                                                    null,
                                                                    AttributeMap.ofSeq<msg>(
                                                                        FSharpList<Tuple<string, AttributeValue<msg>>>.Cons(
                                                                            new Tuple<string, AttributeValue<msg>>("class", AttributeValue<msg>.NewString("delete icon")),
                                                                            FSharpList<Tuple<string, AttributeValue<msg>>>.Empty
                                                                        )
                                                                    ),
                                                                    AListModule.ofList<DomNode<msg>>(
                                                                        FSharpList<DomNode<msg>>.Empty
                                                                    )),
                                                                FSharpList<DomNode<msg>>.Empty
                                                            )
                                                        )    
                                                    ),
                                                    FSharpList<DomNode<msg>>.Empty
                                                ))
                                        )
                                    ),
                                    FSharpList<DomNode<msg>>.Empty
                                ))
                        )    
                    );
                }), annotations)
            );
        }
    }
}
