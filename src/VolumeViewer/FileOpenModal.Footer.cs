using Aardvark.UI;
using FSharp.Data.Adaptive;
using Microsoft.FSharp.Core;

namespace VolumeViewer;

public static partial class FileOpenModal {
    /// <summary>Footer while no file is open: only Close.</summary>
    internal static IAdaptiveIndexList<DomNode<Message>> NoFileActions(Unit unitVar) =>
        AListModule.single<DomNode<Message>>(Element("div", ClassAttribute("actions"), CloseButton()));

    /// <summary>Footer while the project's store is not found: Load stays disabled until it is located.</summary>
    internal static IAdaptiveIndexList<DomNode<Message>> StoreMissingActions(Unit unitVar) =>
        AListModule.single<DomNode<Message>>(Element("div", ClassAttribute("actions"), CloseButton(),
            Element("div", ClassAttribute("ui positive disabled button"), Text("Load"))));

    /// <summary>Footer with a store to load: Load sends LoadFile.</summary>
    internal static IAdaptiveIndexList<DomNode<Message>> LoadActions(Unit unitVar) =>
        AListModule.single<DomNode<Message>>(Element("div", ClassAttribute("actions"), CloseButton(),
            Element("div", Microsoft.FSharp.Collections.FSharpList<System.Tuple<string, AttributeValue<Message>>>.Cons(
                Aardvark.UI.Events.onClick<Message>(LoadFileHandler.Instance), ClassAttribute("ui positive button")), Text("Load"))));

    private static DomNode<Message> CloseButton() =>
        Element("div", ClassAttribute("ui deny button"), Text("Close"));
}
