/*
 * Builds the DOM tree for the volume viewer's 3D view. It has a full-size render area wired to
 * orbit-camera and Enter-key events, a fixed overlay of stat lines, and a right-hand settings
 * table, all inside a body together with the annotation UI and two dialogs. Local helper functions
 * wrap the Aardvark.UI node and attribute constructors so the tree reads as nested calls. Each
 * table section is its own adaptive list, and the sections are concatenated in array order.
 * Sections bound to model fields such as the data, mode or clipping values re-render when those
 * fields change.
 */
using Aardvark.UI;
using Aardvark.UI.Primitives;
using Aardvark.Volumes;
using Velvilio.Volumes.Api;
using FSharp.Data.Adaptive;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using System;
using System.Linq;

namespace VolumeViewer
{
    public static partial class SettingsApp
    {
        /// <summary>
        /// Rebuilds nothing per frame: it returns one node tree whose adaptive parts update
        /// themselves from the model.
        /// </summary>
        public static DomNode<Message> view3D(AdaptiveModel m)
        {
            Tuple<string, AttributeValue<Message>> Att(string name, string value) =>
                new Tuple<string, AttributeValue<Message>>(name, AttributeValue<Message>.NewString(value));
            AttributeMap<Message> Atts(params Tuple<string, AttributeValue<Message>>[] attributes) =>
                AttributeMap.ofSeq<Message>(attributes);
            // Node takes an adaptive child list, so its children can change. Elem below wraps a
            // fixed array into a list that never changes.
            DomNode<Message> Node(string tag, AttributeMap<Message> attributes, IAdaptiveIndexList<DomNode<Message>> children) =>
                new InnerNode<Message>(tag, null, attributes, children);
            DomNode<Message> Elem(string tag, AttributeMap<Message> attributes, params DomNode<Message>[] children) =>
                Node(tag, attributes, AListModule.ofSeq<DomNode<Message>>(children));
            // The text is a constant adaptive value, so these labels never update.
            DomNode<Message> Text(string tag, string text) =>
                new TextNode<Message>(tag, null, AttributeMap<Message>.Empty, AValModule.constant<string>(text));
            // Returns a one-element list rather than a node, so each labelled row can be appended
            // to the other table sections. The label goes in the first cell and the content in the
            // second.
            IAdaptiveIndexList<DomNode<Message>> Row(string label, IAdaptiveIndexList<DomNode<Message>> content) =>
                AListModule.single<DomNode<Message>>(
                    Elem("tr", Atts(),
                        Elem("td", Atts(), Text("span", label)),
                        Node("td", Atts(), content)));

            // Merges the local style and Enter-key handler with the orbit controller's attributes
            // for the camera. Without the camera attributes, dragging and zooming on this div
            // would do nothing.
            var atts = AttributeMap.union<Message>(
                Atts(
                    Att("style", "width: 100%; height: 100%"),
                    Events.onKeyDown<Message>(EnterKeyHandler.Instance)),
                OrbitController.getAttributes<Message>(m._camera_, CameraMessageMapper.Instance)
                );
            var extentsUI = ViewUI.annotationsUi<Message>(m._annotations_, AnnotationSelectHandlers.Instance, AnnotationIndexHandlers.Instance);
            var dependencies = SettingsApp.dependencies;
            // The outer div carries the camera and key events. The inner div only hides the cursor
            // over the render area.
            var view =
                Elem("div", atts,
                    Elem("div", Atts(Att("style", "width: 100%; height: 100%; cursor: none"))));

            // pointer-events:none lets clicks and drags pass through the stats overlay to the
            // render div underneath.
            var contentView =
                Node("div",
                    Atts(Att("style", "position: fixed; left: 50px; top: 50px; pointer-events:none;")),
                    AListModule.ofSeq<DomNode<Message>>(new OverlayStatLines(m, 0, null)));

            // colspan 2 makes the help cell span both columns of the Row layout.
            var helpRow = AListModule.single<DomNode<Message>>(
                Elem("tr", Atts(),
                    Elem("td", Atts(Att("colspan", "2")),
                        Text("h3", "Help"),
                        Elem("ul", Atts(),
                            Text("li", "use mouse drag to rotate"),
                            Text("li", "use mouse wheel to zoom"),
                            Text("li", "use double click to set center"),
                            Text("li", "right CTRL & click to annotate"),
                            Text("li", "right CTRL & click to start and end measure"),
                            Text("li", "press SHIFT to pick second surface")))));

            // The position in this array is the order on screen. The render-mode options row is a
            // bare tr with a fixed 100px height instead of a labelled Row, and its cells come from
            // binding RenderModeOptions to the mode field. The clip-distance slider covers 0.001
            // to 2.0, and eye separation covers 0.001 to 0.05, both in steps of 0.0001.
            var rows = new IAdaptiveIndexList<DomNode<Message>>[]
            {
                helpRow,
                Row("Dataset info",
                    AListModule.bind<FSharpOption<VolumeInfo>, DomNode<Message>>(DataInfoView.Instance, m._data_)),
                Row("CTI file",
                    AListModule.bind<FSharpOption<VolumeInfo>, DomNode<Message>>(CtiFileHandlers.Instance, m._data_)),
                Row("Rendering Mode",
                    AListModule.ofSeq<DomNode<Message>>(new DvrSequence(m, null, 0, null))),
                AListModule.single<DomNode<Message>>(
                    Node("tr", Atts(Att("style", "height: 100px")),
                        AListModule.bind<VolumeRenderMode, DomNode<Message>>(new RenderModeOptions(m), m._mode_))),
                Row("Interaction Mode",
                    AListModule.ofSeq<DomNode<Message>>(new ButtonRowSequence(m, null, 0, null))),
                Row("Clipping",
                    AListModule.ofSeq<DomNode<Message>>(new DomNode<Message>[]
                    {
                        Simple.dropDown<Clipping, Message>(
                            ListModule.OfArray(new[] { Att("class", "inverted") }),
                            m._clipping_,
                            ClippingHandlers.Instance,
                            Simple.allValues<Clipping>()),
                        new VoidNode<Message>("br", null, Atts()),
                        SimplePrimitives.Incremental.slider<double, Message>(
                            new SimplePrimitives.SliderConfig<double>(0.001, 2.0, 0.0001),
                            Atts(Att("class", "ui red slider")),
                            m._clipDistance_,
                            ClipDistanceHandlers.Instance)
                    })),
                Row("Eye Separation",
                    AListModule.ofSeq<DomNode<Message>>(new DomNode<Message>[]
                    {
                        SimplePrimitives.Incremental.slider<double, Message>(
                            new SimplePrimitives.SliderConfig<double>(0.001, 0.05, 0.0001),
                            Atts(Att("class", "ui red slider")),
                            m._eyeSeparation_,
                            EyeSeparationHandlers.Instance)
                    })),
                Row("Resolution",
                    AListModule.ofSeq<DomNode<Message>>(new DropdownResolutionSequence(m, 0, null)))
            };
            // Aggregate without a seed starts from helpRow and appends the eight other lists in
            // turn. It would throw on an empty array, but this array always has nine entries.
            var tableRows = rows.Aggregate((acc, row) => AListModule.append<DomNode<Message>>(acc, row));

            var table =
                Node("table",
                    Atts(
                        Att("class", "ui inverted striped table"),
                        Att("style", "width: 100%; height: 100%")),
                    tableRows);
            // Pinned to the top right at 350px wide. user-select: none keeps drags over the panel
            // from selecting table text.
            var sidePanel =
                Elem("div",
                    Atts(
                        Att("style", "position: absolute; right: 0px; top: 0px; width: 350px; margin: 0; border-top-right-radius: 0; border-top-left-radius: 0; border-bottom-right-radius: 0; user-select: none; font-size:medium"),
                        Att("class", "ui inverted segment")),
                    table);
            // The three children stack in this order: the render area, then the overlay, then the
            // side panel.
            var pusher =
                Elem("div",
                    Atts(
                        Att("class", "pusher"),
                        Att("style", "background: rgba(0,0,0,0) !important")),
                    view, contentView, sidePanel);
            // The annotation UI and both dialogs sit beside the pusher, outside it, so they are
            // not clipped by its layout.
            var body =
                Elem("body",
                    Atts(Att("style", "width: 100%; height: 100%; padding: 0; margin: 0; border: none; background: rgba(0,0,0,0)!important")),
                    extentsUI, pusher, ImportVolumeDialog.view(m), FileOpenModal.view(m));
            // Attaches the shared dependency list to the body, so the resources the table, slider
            // and dropdown classes rely on are loaded with the page.
            return HigherOrderTags.require<Message>(dependencies, body);
        }
    }
}
