// Replacement for Aardvark.UI's event attributes: each gives an attribute whose client code posts the
// event (with the values of its argument expressions) and whose server side turns it into messages.
using System;
using System.Collections.Generic;
using System.Globalization;
using Aardvark.Application;
using Aardvark.Base;
using FSharp.Data.Adaptive;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Aardvark.UI
{
    public static partial class Events
    {
        /// <summary>
        /// An event attribute <paramref name="name"/>: the page sends the values of the JS expressions
        /// <paramref name="clientArgs"/>; <paramref name="server"/> maps the received strings to messages.
        /// </summary>
        public static Tuple<string, AttributeValue<msg>> onEvent<msg>(string name, FSharpList<string> clientArgs, FSharpFunc<FSharpList<string>, msg> server) =>
            On<msg>(name, clientArgs, args => new[] { server.Invoke(args) });

        static Tuple<string, AttributeValue<msg>> On<msg>(string name, FSharpList<string> clientArgs, Func<FSharpList<string>, IEnumerable<msg>> server) =>
            Tuple.Create(name, AttributeValue<msg>.NewEvent(Event<msg>.Create(
                (send, id) => FSharpFunc<string, FSharpList<string>>.InvokeFast(send, name, clientArgs),
                (session, _, args) => server(args))));

        static FSharpList<string> Args(params string[] expressions) => ListModule.OfArray(expressions);

        static double Number(FSharpList<string> args, int i) =>
            double.Parse(ListModule.Item(i, args), NumberStyles.Float, CultureInfo.InvariantCulture);

        static V2i Position(FSharpList<string> args, int i) =>
            new V2i((int)Math.Round(Number(args, i)), (int)Math.Round(Number(args, i + 1)));

        static MouseButtons Button(string jsButton) =>
            jsButton == "0" ? MouseButtons.Left : jsButton == "1" ? MouseButtons.Middle : jsButton == "2" ? MouseButtons.Right : MouseButtons.None;

        public static Tuple<string, AttributeValue<msg>> onClick<msg>(FSharpFunc<Unit, msg> f) =>
            On<msg>("onclick", Args(), _ => new[] { f.Invoke(null) });

        /// <summary>Sends the element's value (the first argument as it arrives).</summary>
        public static Tuple<string, AttributeValue<msg>> onChange<msg>(FSharpFunc<string, msg> f) =>
            On<msg>("onchange", Args("this.value"), args => new[] { f.Invoke(args.IsEmpty ? "" : args.Head) });

        /// <summary>The page sends the key's name; a name that is no member of Keys sends nothing.</summary>
        public static Tuple<string, AttributeValue<msg>> onKeyDown<msg>(FSharpFunc<Keys, msg> f) =>
            On<msg>("onkeydown", Args("event.key"), args =>
                !args.IsEmpty && Enum.TryParse<Keys>(args.Head, true, out var key) ? new[] { f.Invoke(key) } : new msg[0]);

        public static Tuple<string, AttributeValue<msg>> onWheel<msg>(FSharpFunc<V2d, msg> f) =>
            On<msg>("onwheel", Args("event.deltaX", "event.deltaY"), args => new[] { f.Invoke(new V2d(Number(args, 0), Number(args, 1))) });

        public static Tuple<string, AttributeValue<msg>> onMouseDown<msg>(FSharpFunc<MouseButtons, FSharpFunc<V2i, msg>> f) =>
            On<msg>("onmousedown", Args("event.button", "event.offsetX", "event.offsetY"), args =>
                new[] { FSharpFunc<MouseButtons, V2i>.InvokeFast(f, Button(args.Head), Position(args, 1)) });

        public static Tuple<string, AttributeValue<msg>> onMouseUp<msg>(FSharpFunc<MouseButtons, FSharpFunc<V2i, msg>> f) =>
            On<msg>("onmouseup", Args("event.button", "event.offsetX", "event.offsetY"), args =>
                new[] { FSharpFunc<MouseButtons, V2i>.InvokeFast(f, Button(args.Head), Position(args, 1)) });

        public static Tuple<string, AttributeValue<msg>> onMouseMove<msg>(FSharpFunc<V2i, msg> f) =>
            On<msg>("onmousemove", Args("event.offsetX", "event.offsetY"), args => new[] { f.Invoke(Position(args, 0)) });

        public static Tuple<string, AttributeValue<msg>> onDoubleClick<msg>(FSharpFunc<V2i, msg> f) =>
            On<msg>("ondblclick", Args("event.offsetX", "event.offsetY"), args => new[] { f.Invoke(Position(args, 0)) });

        /// <summary>An attribute that only runs <paramref name="code"/> on the page.</summary>
        public static Tuple<string, AttributeValue<msg>> clientEvent<msg>(string name, string code) =>
            Tuple.Create(name, AttributeValue<msg>.NewEvent(Event<msg>.Create((send, id) => code, (session, n, args) => new msg[0])));

        public static Tuple<string, IAdaptiveValue<FSharpOption<AttributeValue<msg>>>> always<msg>(string name, AttributeValue<msg> value) =>
            Tuple.Create(name, AValModule.constant(FSharpOption<AttributeValue<msg>>.Some(value)));

        /// <summary>The attribute is present while <paramref name="condition"/> is true.</summary>
        public static Tuple<string, IAdaptiveValue<FSharpOption<AttributeValue<msg>>>> onlyWhen<msg>(IAdaptiveValue<bool> condition, string name, AttributeValue<msg> value) =>
            Tuple.Create(name, AValModule.map(FuncConvert.FromFunc<bool, FSharpOption<AttributeValue<msg>>>(
                on => on ? FSharpOption<AttributeValue<msg>>.Some(value) : null), condition));
    }
}
