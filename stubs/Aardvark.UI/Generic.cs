// Replacement for Aardvark.UI's page generation: renders an adaptive DOM to one HTML page. Each
// element gets its node id; an event attribute becomes JS that posts the event to /event; boot code
// runs at the end with its channels' current values; required scripts and styles go to the head.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using FSharp.Data.Adaptive;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Aardvark.UI.Generic
{
    public sealed partial class HtmlPage<msg>
    {
        /// <summary>Stands for the app's change counter in a rendered page; replaced when served.</summary>
        public const string VersionMark = "__AARDVARK_VERSION__";

        /// <summary>
        /// Events reach the server as form-encoded POSTs to /event, and the page polls /version
        /// every second and reloads when the counter differs. Aardvark.UI itself carries events and
        /// updates over a WebSocket and patches the DOM in place instead of reloading the page.
        /// </summary>
        const string Runtime = @"
var aardvark = {
  version: '" + VersionMark + @"',
  check: function (v) { if (v !== aardvark.version) location.reload(); },
  processEvent: function (id, name) {
    var body = 'id=' + encodeURIComponent(id) + '&name=' + encodeURIComponent(name);
    for (var i = 2; i < arguments.length; i++) {
      var a = arguments[i];
      body += '&arg=' + encodeURIComponent(typeof a === 'string' ? a : JSON.stringify(a));
    }
    var x = new XMLHttpRequest();
    x.open('POST', '/event');
    x.setRequestHeader('Content-Type', 'application/x-www-form-urlencoded');
    x.onload = function () { aardvark.check(x.responseText); };
    x.send(body);
  },
  channel: function (v) { return { value: v, onmessage: null }; },
  deliver: function (c) { if (c.onmessage) c.onmessage(c.value); }
};
setInterval(function () {
  var x = new XMLHttpRequest();
  x.open('GET', '/version');
  x.onload = function () { aardvark.check(x.responseText); };
  x.send();
}, 1000);
";

        readonly Request request;
        readonly Dictionary<PageNode<msg>, DomNode<msg>> pages = new Dictionary<PageNode<msg>, DomNode<msg>>();

        /// <summary>The attributes of the elements that have events, by element id, as last rendered.</summary>
        public Dictionary<string, AttributeMap<msg>> Controls { get; private set; } = new Dictionary<string, AttributeMap<msg>>();

        public HtmlPage(Request request) { this.request = request; }

        public string Render(DomNode<msg> root, AdaptiveToken token)
        {
            var r = new Renderer(this, token);
            r.Node(root);
            Controls = r.controls;

            var head = new StringBuilder("<!DOCTYPE html>\n<html>\n<head>\n<meta charset=\"utf-8\">\n");
            foreach (var reference in r.references)
                head.Append(reference.kind == ReferenceKind.Script
                    ? "<script src=\"" + Attr(reference.url) + "\"></script>\n"
                    : "<link rel=\"stylesheet\" href=\"" + Attr(reference.url) + "\">\n");
            head.Append("<script>").Append(Runtime).Append("</script>\n</head>\n");

            var body = r.html.ToString();
            var scripts = r.boot.Length == 0 ? "" : "<script>\n" + r.boot + "</script>\n";
            if (body.StartsWith("<body") && body.EndsWith("</body>"))
                body = body.Substring(0, body.Length - "</body>".Length) + scripts + "</body>";
            else
                body = "<body>" + body + scripts + "</body>";
            return head + body + "\n</html>\n";
        }

        static string Text(string s) => (s ?? "").Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;");
        static string Attr(string s) => Text(s).Replace("\"", "&quot;");
        static string Js(string s) => "'" + s.Replace("\\", "\\\\").Replace("'", "\\'") + "'";

        sealed class Renderer
        {
            readonly HtmlPage<msg> page;
            readonly AdaptiveToken token;
            internal readonly StringBuilder html = new StringBuilder();
            internal readonly StringBuilder boot = new StringBuilder();
            internal readonly List<Reference> references = new List<Reference>();
            internal readonly Dictionary<string, AttributeMap<msg>> controls = new Dictionary<string, AttributeMap<msg>>();

            internal Renderer(HtmlPage<msg> page, AdaptiveToken token) { this.page = page; this.token = token; }

            internal void Node(DomNode<msg> node)
            {
                foreach (var r in node.Required)
                    if (!references.Any(x => x.url == r.url)) references.Add(r);
                switch (node)
                {
                    case PageNode<msg> p:
                        if (!page.pages.TryGetValue(p, out var content))
                            page.pages[p] = content = p.Content.Invoke(page.request);
                        Node(content);
                        break;
                    case InnerNode<msg> n:
                        Open(n.Tag, node.Id, n.Attributes);
                        foreach (var child in n.Children.Content.GetValue(token)) Node(child);
                        html.Append("</").Append(n.Tag).Append('>');
                        break;
                    case TextNode<msg> t:
                        Open(t.Tag, node.Id, t.Attributes);
                        html.Append(Text(t.Text.GetValue(token))).Append("</").Append(t.Tag).Append('>');
                        break;
                    case VoidNode<msg> v:
                        Open(v.Tag, node.Id, v.Attributes);
                        break;
                }
                foreach (var b in node.Boot) Boot(node.Id, b.Item1, b.Item2);
            }

            void Open(string tag, string id, AttributeMap<msg> attributes)
            {
                html.Append('<').Append(tag).Append(" id=\"").Append(id).Append('"');
                var send = FuncConvert.FromFunc<string, FSharpList<string>, string>((name, args) =>
                    "aardvark.processEvent(" + string.Join(", ", new[] { Js(id), Js(name) }.Concat(args)) + ")");
                foreach (var a in attributes.AMap.Content.GetValue(token).OrderBy(a => a.Item1, StringComparer.Ordinal))
                {
                    string value;
                    if (a.Item2 is AttributeValue<msg>.String s) value = s.Item;
                    else
                    {
                        controls[id] = attributes;
                        var e = ((AttributeValue<msg>.Event)a.Item2).Item;
                        value = a.Item1.StartsWith("on") ? e.Client(send, id) : "";
                        if (value == "") continue;
                    }
                    html.Append(' ').Append(a.Item1).Append("=\"").Append(Attr(value)).Append('"');
                }
                html.Append('>');
            }

            /// <summary>
            /// Each channel holds only the value read at render time and is delivered once, right
            /// after the boot code runs. Aardvark.UI keeps pushing channel updates to the client,
            /// but here a later change reaches the page only through a reload.
            /// </summary>
            void Boot(string id, string code, FSharpList<Tuple<string, Channel>> channels)
            {
                boot.Append("(function () {\n");
                foreach (var c in channels)
                    boot.Append("var ").Append(c.Item1).Append(" = aardvark.channel(").Append(c.Item2.Json(token)).Append(");\n");
                boot.Append("try {\n").Append(code.Replace("__ID__", id)).Append("\n} catch (e) { console.error(e); }\n");
                foreach (var c in channels) boot.Append("aardvark.deliver(").Append(c.Item1).Append(");\n");
                boot.Append("})();\n");
            }
        }
    }
}
