// Replacement for Aardvark.UI.Primitives' controls: drop-downs, number input and slider as plain
// HTML form elements whose change event posts the chosen value back.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using FSharp.Data.Adaptive;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Aardvark.UI.Primitives
{
    /// <summary>Marks this library's assembly, whose embedded resources the server offers.</summary>
    public sealed class EmbeddedResources { }

    internal static class Controls
    {
        internal static Tuple<string, AttributeValue<msg>> Attr<msg>(string name, string value) =>
            Tuple.Create(name, AttributeValue<msg>.NewString(value));

        internal static string Text(object value) =>
            value is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : value?.ToString() ?? "";

        /// <summary>The change event of a form element: its value arrives as the first argument.</summary>
        internal static Tuple<string, AttributeValue<msg>> OnChange<msg>(Func<string, IEnumerable<msg>> f) =>
            Tuple.Create("onchange", AttributeValue<msg>.NewEvent(Event<msg>.Create(
                (send, id) => FSharpFunc<string, FSharpList<string>>.InvokeFast(send, "onchange", ListModule.OfArray(new[] { "this.value" })),
                (session, name, args) => f(args.IsEmpty ? "" : args.Head))));

        internal static IAdaptiveValue<FSharpOption<AttributeValue<msg>>> Selected<msg>(IAdaptiveValue<bool> on) =>
            Events.onlyWhen(on, "selected", AttributeValue<msg>.NewString("selected")).Item2;

        internal static DomNode<msg> Option<msg>(string value, IAdaptiveValue<bool> selected, DomNode<msg> content) =>
            new InnerNode<msg>("option", null,
                AttributeMap.ofSeqCond(new[] { Events.always("value", AttributeValue<msg>.NewString(value)), Tuple.Create("selected", Selected<msg>(selected)) }),
                AListModule.single(content));

        internal static DomNode<msg> Label<msg>(string text) =>
            new TextNode<msg>("span", null, AttributeMap<msg>.Empty, AValModule.constant(text));
    }

    public static partial class Simple
    {
        /// <summary>
        /// The values of an enum or of a union's cases without fields (its public static members of
        /// its own type), with their names, in declaration order.
        /// </summary>
        public static FSharpList<Tuple<T, string>> allValues<T>()
        {
            var t = typeof(T);
            if (t.IsEnum)
                return ListModule.OfSeq(Enum.GetValues(t).Cast<T>().Select(v => Tuple.Create(v, Enum.GetName(t, v))));
            var members =
                t.GetProperties(BindingFlags.Public | BindingFlags.Static).Where(p => p.PropertyType == t && p.GetIndexParameters().Length == 0)
                 .Select(p => Tuple.Create((T)p.GetValue(null), p.Name))
                 .Concat(t.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == t)
                 .Select(f => Tuple.Create((T)f.GetValue(null), f.Name)));
            return ListModule.OfSeq(members);
        }

        /// <summary>A select element: each value is an option named by its label; choosing one sends update(value).</summary>
        public static DomNode<msg> dropDown<T, msg>(FSharpList<Tuple<string, AttributeValue<msg>>> attributes, IAdaptiveValue<T> current, FSharpFunc<T, msg> update, FSharpList<Tuple<T, string>> values)
        {
            var change = Controls.OnChange<msg>(label =>
                values.Where(v => v.Item2 == label).Take(1).Select(v => update.Invoke(v.Item1)).ToArray());
            var options = values.Select(v => Controls.Option<msg>(v.Item2,
                AValModule.map(FuncConvert.FromFunc<T, bool>(c => EqualityComparer<T>.Default.Equals(c, v.Item1)), current),
                Controls.Label<msg>(v.Item2)));
            return new InnerNode<msg>("select", null, AttributeMap.ofSeq(attributes.Concat(new[] { change })), AListModule.ofSeq(options));
        }

        /// <summary>A number input between min and max; a typed value is clamped to them, text that is no integer sends nothing.</summary>
        public static DomNode<msg> integerInput<msg>(string placeholder, int min, int max, FSharpFunc<int, msg> changed, IAdaptiveValue<int> value)
        {
            var change = Controls.OnChange<msg>(s =>
                int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out var i)
                    ? new[] { changed.Invoke(Math.Max(min, Math.Min(max, i))) }
                    : new msg[0]);
            return new VoidNode<msg>("input", null, AttributeMap.ofSeqCond(new[]
            {
                Events.always("type", AttributeValue<msg>.NewString("number")),
                Events.always("min", AttributeValue<msg>.NewString(Controls.Text(min))),
                Events.always("max", AttributeValue<msg>.NewString(Controls.Text(max))),
                Events.always("step", AttributeValue<msg>.NewString("1")),
                Events.always("placeholder", AttributeValue<msg>.NewString(placeholder)),
                Tuple.Create("value", AValModule.map(FuncConvert.FromFunc<int, FSharpOption<AttributeValue<msg>>>(
                    v => FSharpOption<AttributeValue<msg>>.Some(AttributeValue<msg>.NewString(Controls.Text(v)))), value)),
                Events.always(change.Item1, change.Item2)
            }));
        }
    }

    public static partial class SimplePrimitives
    {
        [Serializable]
        public sealed partial class SliderConfig<T>
        {
            public T min { get; }
            public T max { get; }
            public T step { get; }

            public SliderConfig(T min, T max, T step)
            {
                this.min = min;
                this.max = max;
                this.step = step;
            }
        }

        [Serializable]
        public sealed partial class DropdownConfig
        {
            public bool allowEmpty { get; }
            public string placeholder { get; }

            public DropdownConfig(bool allowEmpty, string placeholder)
            {
                this.allowEmpty = allowEmpty;
                this.placeholder = placeholder;
            }
        }

        public static partial class Incremental
        {
            /// <summary>A range input inside a div carrying <paramref name="attributes"/>; moving it sends update(value).</summary>
            public static DomNode<msg> slider<T, msg>(SliderConfig<T> config, AttributeMap<msg> attributes, IAdaptiveValue<T> value, FSharpFunc<T, msg> update)
            {
                var change = Controls.OnChange<msg>(s =>
                    double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var d)
                        ? new[] { update.Invoke((T)Convert.ChangeType(d, typeof(T), CultureInfo.InvariantCulture)) }
                        : new msg[0]);
                var input = new VoidNode<msg>("input", null, AttributeMap.ofSeqCond(new[]
                {
                    Events.always("type", AttributeValue<msg>.NewString("range")),
                    Events.always("min", AttributeValue<msg>.NewString(Controls.Text(config.min))),
                    Events.always("max", AttributeValue<msg>.NewString(Controls.Text(config.max))),
                    Events.always("step", AttributeValue<msg>.NewString(Controls.Text(config.step))),
                    Tuple.Create("value", AValModule.map(FuncConvert.FromFunc<T, FSharpOption<AttributeValue<msg>>>(
                        v => FSharpOption<AttributeValue<msg>>.Some(AttributeValue<msg>.NewString(Controls.Text(v)))), value)),
                    Events.always(change.Item1, change.Item2)
                }));
                return new InnerNode<msg>("div", null, attributes, AListModule.single<DomNode<msg>>(input));
            }

            /// <summary>
            /// A select element with one option per item (keys in order); choosing one sends
            /// update(Some key), the empty option (when allowed) update(None).
            /// </summary>
            public static DomNode<msg> dropdown<msg, T>(DropdownConfig config, AttributeMap<msg> attributes, IAdaptiveHashMap<T, DomNode<msg>> items, IAdaptiveValue<FSharpOption<T>> selected, FSharpFunc<FSharpOption<T>, msg> update)
            {
                var change = Controls.OnChange<msg>(s =>
                {
                    if (s == "") return config.allowEmpty ? new[] { update.Invoke(null) } : new msg[0];
                    var keys = items.Content.GetValue(AdaptiveToken.Top).ToKeySeq().Where(k => Controls.Text(k) == s).Take(1);
                    return keys.Select(k => update.Invoke(FSharpOption<T>.Some(k))).ToArray();
                });
                var options = AListModule.bind(FuncConvert.FromFunc<FSharpHashMap<T, DomNode<msg>>, IAdaptiveIndexList<DomNode<msg>>>(map =>
                {
                    var entries = map.OrderBy(kv => kv.Item1, Comparer<T>.Default).Select(kv => Controls.Option<msg>(Controls.Text(kv.Item1),
                        AValModule.map(FuncConvert.FromFunc<FSharpOption<T>, bool>(o => o != null && EqualityComparer<T>.Default.Equals(o.Value, kv.Item1)), selected),
                        kv.Item2));
                    if (config.allowEmpty)
                        entries = new[] { Controls.Option<msg>("", AValModule.map(FuncConvert.FromFunc<FSharpOption<T>, bool>(o => o == null), selected), Controls.Label<msg>(config.placeholder)) }.Concat(entries);
                    return AListModule.ofSeq(entries);
                }), items.Content);
                return new InnerNode<msg>("select", null, AttributeMap.union(attributes, AttributeMap.ofSeq(new[] { change })), options);
            }
        }
    }
}
