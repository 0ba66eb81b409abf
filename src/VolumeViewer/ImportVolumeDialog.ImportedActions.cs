using System;
using Aardvark.Base;
using Aardvark.UI;
using FSharp.Data.Adaptive;
using Microsoft.FSharp.Core;

namespace VolumeViewer
{
    public static partial class ImportVolumeDialog
    {
        /// <summary>The voxel format as shown in the dialog, e.g. "UInt16 Gray".</summary>
        public static string formatToString(PixFormat format) => format.Type.Name + " " + format.Format;

        /// <summary>The footer after an import: Close resets the dialog, Open opens the imported store.</summary>
        private static IAdaptiveIndexList<DomNode<Message>> ImportedActions() =>
            AListModule.single(Element("div", Attributes(StringAttribute<Message>("class", "actions")),
                Element("div",
                    Attributes(StringAttribute<Message>("class", "ui deny button"),
                        Events.onClick<Message>(FuncConvert.FromFunc<Unit, Message>(_ => Message.NewImportMessage(ImportMessage.Reset)))),
                    TextSpan<Message>("Close")),
                Element("div",
                    Attributes(StringAttribute<Message>("class", "ui positive right labeled icon button"),
                        Events.onClick<Message>(FuncConvert.FromFunc<Unit, Message>(_ => Message.ActivateImportedFile))),
                    TextSpan<Message>("Open"),
                    Element("i", Attributes(StringAttribute<Message>("class", "checkmark icon"))))));
    }
}
