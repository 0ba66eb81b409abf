/*
 * Builds the adaptive table row for choosing a transfer entry: a label cell reading "Transfer"
 * next to a dropdown cell. The dropdown lists every entry of the model's transfer names plus an
 * extra "default" entry under key -1. Its current selection follows the model's transfer index
 * after passing through OptionOrMinusOne. Changes of selection go out as messages built by
 * SelectionMessageFactory.
 */
using Microsoft.FSharp.Core;
using static Microsoft.FSharp.Core.ExtraTopLevelOperators;
using Aardvark.Base;
using Aardvark.Rendering;
using Aardvark.SceneGraph;
using Aardvark.UI;
using Aardvark.UI.Primitives;
using System;
using FSharp.Data.Adaptive;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;

namespace VolumeViewer {
  public static partial class SettingsApp {
    /// <summary>
    /// Takes the adaptive model and returns both table cells as one adaptive list, so the row
    /// updates whenever the names or the index change.
    /// </summary>
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal static IAdaptiveIndexList<DomNode<Message>> BuildTransferRow(AdaptiveModel m, Unit unitVar) {
        // Adds the key -1 "default" entry beside the real names; being adaptive, the combined map
        // updates whenever the transfer names change.
        IAdaptiveHashMap<int, string> arg10_1 = AMapModule.union<int, string>(m._transferNames_, AMapModule.ofList<int, string>(FSharpList<Tuple<int, string>>.Cons(new Tuple<int, string>(-1, "default"), FSharpList<Tuple<int, string>>.Empty)));
        // The label cell gets no attributes.
        FSharpList<Tuple<string, AttributeValue<Message>>> arg10_7 = FSharpList<Tuple<string, AttributeValue<Message>>>.Empty;
            // Appends the label cell and the dropdown cell, giving exactly two cells in that
            // order; DropdownOptionFactory turns each key and name pair into one option node.
            return AListModule.append<DomNode<Message>>(
                AListModule.single<DomNode<Message>>(new InnerNode<Message>("td", null, AttributeMap.ofSeq<Message>(arg10_7), AListModule.ofList<DomNode<Message>>(FSharpList<DomNode<Message>>.Cons(new TextNode<Message>("span", null, AttributeMap<Message>.Empty, AValModule.constant<string>("Transfer")), FSharpList<DomNode<Message>>.Empty)))),
                AListModule.single<DomNode<Message>>(new InnerNode<Message>("td", null, AttributeMap.ofSeq<Message>(FSharpList<Tuple<string, AttributeValue<Message>>>.Empty), AListModule.ofList<DomNode<Message>>(FSharpList<DomNode<Message>>.Cons(SimplePrimitives.Incremental.dropdown<Message, int>(new SimplePrimitives.DropdownConfig(false, "transfer"), AttributeMap.ofSeq<Message>(FSharpList<Tuple<string, AttributeValue<Message>>>.Cons(new Tuple<string, AttributeValue<Message>>("class", AttributeValue<Message>.NewString("ui inverted selection dropdown")), FSharpList<Tuple<string, AttributeValue<Message>>>.Empty)), AMapModule.map<int, string, DomNode<Message>>(DropdownOptionFactory.Instance, arg10_1), AValModule.map<FSharpOption<int>, FSharpOption<int>>(OptionOrMinusOne.Instance, m._transferIndex_), SelectionMessageFactory.Instance), FSharpList<DomNode<Message>>.Empty)))));
    }
  }
}
