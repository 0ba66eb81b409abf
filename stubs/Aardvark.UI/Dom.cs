// Replacement for Aardvark.UI's DOM model: adaptive DOM nodes, attribute maps (class/style values and
// event handlers of one name are merged), attribute values, events, references, boot code and channels.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using FSharp.Data.Adaptive;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Aardvark.UI
{
    /// <summary>
    /// An event handler. clientSide gets a send function (event name -> argument expressions -> JS) and
    /// the element id and gives the JS run by the element's attribute; serverSide turns
    /// (session, event name, arguments) into messages.
    /// </summary>
    [Serializable]
    public sealed partial class Event<msg>
    {
        public FSharpFunc<FSharpFunc<string, FSharpFunc<FSharpList<string>, string>>, FSharpFunc<string, string>> clientSide { get; }
        public FSharpFunc<Guid, FSharpFunc<string, FSharpFunc<FSharpList<string>, IEnumerable<msg>>>> serverSide { get; }

        public Event(FSharpFunc<FSharpFunc<string, FSharpFunc<FSharpList<string>, string>>, FSharpFunc<string, string>> clientSide,
                     FSharpFunc<Guid, FSharpFunc<string, FSharpFunc<FSharpList<string>, IEnumerable<msg>>>> serverSide)
        {
            this.clientSide = clientSide;
            this.serverSide = serverSide;
        }

        internal static Event<msg> Create(Func<FSharpFunc<string, FSharpFunc<FSharpList<string>, string>>, string, string> client,
                                          Func<Guid, string, FSharpList<string>, IEnumerable<msg>> server) =>
            new Event<msg>(FuncConvert.FromFunc(client), FuncConvert.FromFunc(server));

        /// <summary>Both handlers run: client code one after the other (a failing part does not stop the next), messages of both in order.</summary>
        internal static Event<msg> Combine(Event<msg> a, Event<msg> b) =>
            Create((send, id) => string.Join(" ", new[] { a.Client(send, id), b.Client(send, id) }.Where(s => s != "").Select(s => "try { " + s + " } catch (e) { console.error(e); }")),
                   (session, name, args) => a.Server(session, name, args).Concat(b.Server(session, name, args)).ToArray());

        internal string Client(FSharpFunc<string, FSharpFunc<FSharpList<string>, string>> send, string id) =>
            FSharpFunc<FSharpFunc<string, FSharpFunc<FSharpList<string>, string>>, string>.InvokeFast(clientSide, send, id);

        internal IEnumerable<msg> Server(Guid session, string name, FSharpList<string> args) =>
            FSharpFunc<Guid, string>.InvokeFast(serverSide, session, name, args);
    }

    /// <summary>The value of an attribute: a string or an event handler.</summary>
    [Serializable]
    public abstract partial class AttributeValue<msg>
    {
        public static class Tags
        {
            public const int String = 0;
            public const int Event = 1;
        }

        public abstract int Tag { get; }
        public bool IsString => Tag == Tags.String;
        public bool IsEvent => Tag == Tags.Event;

        public static AttributeValue<msg> NewString(string item) => new String(item);
        public static AttributeValue<msg> NewEvent(Event<msg> item) => new Event(item);

        public sealed class String : AttributeValue<msg>
        {
            public string Item { get; }
            internal String(string item) { Item = item; }
            public override int Tag => Tags.String;
            public override bool Equals(object o) => o is String s && s.Item == Item;
            public override int GetHashCode() => Item == null ? 0 : Item.GetHashCode();
        }

        public sealed class Event : AttributeValue<msg>
        {
            public Event<msg> Item { get; }
            internal Event(Event<msg> item) { Item = item; }
            public override int Tag => Tags.Event;
        }

        /// <summary>Two values of one attribute name: classes join with a space, styles with ';', events both run, else the later wins.</summary>
        internal static AttributeValue<msg> Merge(string name, AttributeValue<msg> a, AttributeValue<msg> b)
        {
            if (a is String sa && b is String sb)
            {
                if (name == "class") return NewString(sa.Item + " " + sb.Item);
                if (name == "style") return NewString(sa.Item.TrimEnd(' ', ';') + "; " + sb.Item);
                return b;
            }
            if (a is Event ea && b is Event eb) return NewEvent(Event<msg>.Combine(ea.Item, eb.Item));
            return b;
        }
    }

    /// <summary>An element's attributes as an adaptive map from name to value.</summary>
    public sealed partial class AttributeMap<msg>
    {
        public IAdaptiveHashMap<string, AttributeValue<msg>> AMap { get; }

        public AttributeMap(IAdaptiveHashMap<string, AttributeValue<msg>> map) { AMap = map; }

        public static AttributeMap<msg> Empty { get; } = new AttributeMap<msg>(AMapModule.empty<string, AttributeValue<msg>>());

        internal static FSharpHashMap<string, AttributeValue<msg>> Add(FSharpHashMap<string, AttributeValue<msg>> map, string name, AttributeValue<msg> value)
        {
            var old = map.TryFind(name);
            return map.Add(name, old == null ? value : AttributeValue<msg>.Merge(name, old.Value, value));
        }
    }

    [CompilationMapping(SourceConstructFlags.Module)]
    public static partial class AttributeMap
    {
        static AttributeMap<msg> Of<msg>(Func<AdaptiveToken, FSharpHashMap<string, AttributeValue<msg>>> f) =>
            new AttributeMap<msg>(new AdaptiveHashMap<string, AttributeValue<msg>>(new AdaptiveValue<FSharpHashMap<string, AttributeValue<msg>>>(f)));

        public static AttributeMap<msg> ofSeq<msg>(IEnumerable<Tuple<string, AttributeValue<msg>>> attributes)
        {
            var map = FSharpHashMap<string, AttributeValue<msg>>.Empty;
            foreach (var a in attributes) map = AttributeMap<msg>.Add(map, a.Item1, a.Item2);
            return Of(_ => map);
        }

        /// <summary>Attributes that are present while their value is Some.</summary>
        public static AttributeMap<msg> ofSeqCond<msg>(IEnumerable<Tuple<string, IAdaptiveValue<FSharpOption<AttributeValue<msg>>>>> attributes)
        {
            var list = attributes.ToArray();
            return Of(t =>
            {
                var map = FSharpHashMap<string, AttributeValue<msg>>.Empty;
                foreach (var a in list)
                {
                    var v = a.Item2.GetValue(t);
                    if (v != null) map = AttributeMap<msg>.Add(map, a.Item1, v.Value);
                }
                return map;
            });
        }

        public static AttributeMap<msg> union<msg>(AttributeMap<msg> a, AttributeMap<msg> b) =>
            Of(t =>
            {
                var map = a.AMap.Content.GetValue(t);
                foreach (var kv in b.AMap.Content.GetValue(t)) map = AttributeMap<msg>.Add(map, kv.Item1, kv.Item2);
                return map;
            });
    }

    public enum ReferenceKind { Script, Stylesheet }

    /// <summary>A script or stylesheet that a part of the page needs.</summary>
    [Serializable]
    public sealed partial class Reference
    {
        public ReferenceKind kind { get; }
        public string name { get; }
        public string url { get; }

        public Reference(ReferenceKind kind, string name, string url)
        {
            this.kind = kind;
            this.name = name;
            this.url = url;
        }
    }

    /// <summary>The page request a PageNode chooses its content by.</summary>
    public sealed partial class Request
    {
        public FSharpMap<string, string> queryParams { get; }
        public Request(FSharpMap<string, string> queryParams) { this.queryParams = queryParams; }
    }

    /// <summary>A value sent to the page's boot code: the code sets name.onmessage and gets the value (as JSON).</summary>
    public abstract partial class Channel
    {
        internal abstract string Json(AdaptiveToken token);

        internal static string ToJson(object v)
        {
            switch (v)
            {
                case null: return "null";
                case string s:
                    var sb = new StringBuilder("\"");
                    foreach (var c in s)
                    {
                        if (c == '"' || c == '\\') sb.Append('\\').Append(c);
                        else if (c < ' ' || c == '<' || c == '>') sb.AppendFormat("\\u{0:x4}", (int)c);
                        else sb.Append(c);
                    }
                    return sb.Append('"').ToString();
                case bool b: return b ? "true" : "false";
                case double d: return d.ToString("R", CultureInfo.InvariantCulture);
                case float f: return f.ToString("R", CultureInfo.InvariantCulture);
                case IConvertible n when n.GetTypeCode() >= TypeCode.SByte && n.GetTypeCode() <= TypeCode.Decimal:
                    return n.ToString(CultureInfo.InvariantCulture);
            }
            var type = v.GetType();
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(FSharpOption<>))
                return "{\"Some\":" + ToJson(type.GetProperty("Value").GetValue(v)) + "}";
            return ToJson(v.ToString());
        }
    }

    internal sealed class ValueChannel<T> : Channel
    {
        readonly IAdaptiveValue<T> value;
        internal ValueChannel(IAdaptiveValue<T> value) { this.value = value; }
        internal override string Json(AdaptiveToken token) => ToJson(value.GetValue(token));
    }

    public static partial class ChannelThings
    {
        /// <summary>The channel of an adaptive value.</summary>
        public static Channel channel<T>(IAdaptiveValue<T> value) => new ValueChannel<T>(value);
    }

    /// <summary>A DOM element whose attributes, children and text are adaptive.</summary>
    public abstract partial class DomNode<msg>
    {
        static long lastId;

        /// <summary>The element id on the served page (events are posted back with it).</summary>
        public string Id { get; private set; }
        internal FSharpList<Reference> Required { get; private set; } = FSharpList<Reference>.Empty;
        internal FSharpList<Tuple<string, FSharpList<Tuple<string, Channel>>>> Boot { get; private set; } = FSharpList<Tuple<string, FSharpList<Tuple<string, Channel>>>>.Empty;

        protected DomNode() { Id = NewId(); }

        static string NewId() => "n" + Interlocked.Increment(ref lastId).ToString(CultureInfo.InvariantCulture);

        internal DomNode<msg> WithRequired(FSharpList<Reference> refs)
        {
            var n = (DomNode<msg>)MemberwiseClone();
            n.Id = NewId();
            n.Required = ListModule.Append(Required, refs);
            return n;
        }

        internal DomNode<msg> WithBoot(string code, FSharpList<Tuple<string, Channel>> channels)
        {
            var n = (DomNode<msg>)MemberwiseClone();
            n.Id = NewId();
            n.Boot = ListModule.Append(Boot, FSharpList<Tuple<string, FSharpList<Tuple<string, Channel>>>>.Cons(Tuple.Create(code, channels), FSharpList<Tuple<string, FSharpList<Tuple<string, Channel>>>>.Empty));
            return n;
        }
    }

    public sealed partial class InnerNode<msg> : DomNode<msg>
    {
        public string Tag { get; }
        public FSharpOption<string> Namespace { get; }
        public AttributeMap<msg> Attributes { get; }
        public IAdaptiveIndexList<DomNode<msg>> Children { get; }

        public InnerNode(string tag, FSharpOption<string> ns, AttributeMap<msg> attributes, IAdaptiveIndexList<DomNode<msg>> children)
        {
            Tag = tag;
            Namespace = ns;
            Attributes = attributes;
            Children = children;
        }
    }

    public sealed partial class TextNode<msg> : DomNode<msg>
    {
        public string Tag { get; }
        public FSharpOption<string> Namespace { get; }
        public AttributeMap<msg> Attributes { get; }
        public IAdaptiveValue<string> Text { get; }

        public TextNode(string tag, FSharpOption<string> ns, AttributeMap<msg> attributes, IAdaptiveValue<string> text)
        {
            Tag = tag;
            Namespace = ns;
            Attributes = attributes;
            Text = text;
        }
    }

    public sealed partial class VoidNode<msg> : DomNode<msg>
    {
        public string Tag { get; }
        public FSharpOption<string> Namespace { get; }
        public AttributeMap<msg> Attributes { get; }

        public VoidNode(string tag, FSharpOption<string> ns, AttributeMap<msg> attributes)
        {
            Tag = tag;
            Namespace = ns;
            Attributes = attributes;
        }
    }

    /// <summary>A node whose content depends on the page request (its query parameters).</summary>
    public sealed partial class PageNode<msg> : DomNode<msg>
    {
        public FSharpFunc<Request, DomNode<msg>> Content { get; }
        public PageNode(FSharpFunc<Request, DomNode<msg>> content) { Content = content; }
    }

    public static partial class HigherOrderTags
    {
        /// <summary>The page loads <paramref name="refs"/> (scripts, stylesheets) for this node.</summary>
        public static DomNode<msg> require<msg>(FSharpList<Reference> refs, DomNode<msg> node) => node.WithRequired(refs);

        /// <summary>Runs <paramref name="boot"/> on the page once the node exists; '__ID__' stands for its id.</summary>
        public static DomNode<msg> onBoot<msg>(string boot, DomNode<msg> node) => node.WithBoot(boot, FSharpList<Tuple<string, Channel>>.Empty);

        /// <summary>onBoot' of F#: boot code that also gets the named channels.</summary>
        public static DomNode<msg> onBootChannels<msg>(FSharpList<Tuple<string, Channel>> channels, string boot, DomNode<msg> node) =>
            node.WithBoot(boot, channels);
    }

    public static partial class Html
    {
        /// <summary>Semantic UI's scripts and styles: none are shipped, so the page stays unstyled.</summary>
        public static FSharpList<Reference> semui => FSharpList<Reference>.Empty;
    }
}
