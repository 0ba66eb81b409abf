// Replacement for Aardvark.Service (the app's web endpoint): pages of a running app, rendered
// adaptively, and the event route that feeds controls' events back into the app.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using Aardvark.UI;
using Aardvark.UI.Generic;
using FSharp.Data.Adaptive;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Suave.Http;

namespace Aardvark.Service
{
    public sealed partial class AppService<model, msg>
    {
        sealed class Page
        {
            internal HtmlPage<msg> html;
            internal IAdaptiveValue<string> content;
            internal string last;
            internal IDisposable watch;
        }

        readonly MutableApp<model, msg> app;
        readonly Dictionary<string, Page> pages = new Dictionary<string, Page>();
        int version;

        public AppService(MutableApp<model, msg> app) { this.app = app; }

        public FSharpFunc<HttpContext, FSharpAsync<FSharpOption<HttpContext>>> WebPart =>
            FuncConvert.FromFunc<HttpContext, FSharpAsync<FSharpOption<HttpContext>>>(Handle);

        string Version => version.ToString(CultureInfo.InvariantCulture);

        FSharpAsync<FSharpOption<HttpContext>> Handle(HttpContext ctx)
        {
            var r = ctx.request;
            if (r.method == "GET" && (r.path == "/" || r.path == "/index.html"))
            {
                var html = GetPage(r.query).content.GetValue(AdaptiveToken.Top).Replace(HtmlPage<msg>.VersionMark, Version);
                return ctx.Answer(HttpResult.Text(200, "text/html", html));
            }
            if (r.method == "GET" && r.path == "/version")
                return ctx.Answer(HttpResult.Text(200, "text/plain", Version));
            // Events arrive here as plain HTTP posts and are answered with the page version,
            // whereas Aardvark.Service receives them over the page's websocket connection.
            if (r.method == "POST" && r.path == "/event")
            {
                var fields = ListModule.Append(r.form, r.query);
                string Field(string name) => fields.Where(f => f.Item1 == name).Select(f => f.Item2).FirstOrDefault();
                var id = Field("id");
                var name = Field("name");
                var args = ListModule.OfSeq(fields.Where(f => f.Item1 == "arg").Select(f => f.Item2));
                var attributes = Control(id);
                if (attributes == null) return ctx.Answer(HttpResult.Text(404, "text/plain", "no control with id " + id));
                var value = name == null ? null : attributes.AMap.Content.GetValue(AdaptiveToken.Top).TryFind(name);
                if (value == null || !(value.Value is AttributeValue<msg>.Event e))
                    return ctx.Answer(HttpResult.Text(404, "text/plain", "control " + id + " has no event " + name));
                var messages = e.Item.Server(Guid.Empty, name, args).ToArray();
                // Every event is passed on with Guid.Empty as its session, where Aardvark.Service
                // passes the id of the client session that sent it.
                FSharpFunc<Guid, IEnumerable<msg>>.InvokeFast(app.update, Guid.Empty, messages);
                return ctx.Answer(HttpResult.Text(200, "text/plain", Version));
            }
            return HttpContext.Pass;
        }

        /// <summary>The page of a query (by its sorted parameters), rendered again whenever something it shows changed.</summary>
        Page GetPage(FSharpList<Tuple<string, string>> query)
        {
            var key = string.Join("&", query.Select(q => q.Item1 + "=" + q.Item2).OrderBy(s => s, StringComparer.Ordinal));
            lock (pages)
            {
                if (pages.TryGetValue(key, out var page)) return page;
                var request = new Request(MapModule.OfSeq(query));
                page = new Page { html = new HtmlPage<msg>(request) };
                page.content = new AdaptiveValue<string>(t => page.html.Render(app.ui, t));
                pages[key] = page;
                page.watch = page.content.AddCallback(FuncConvert.FromFunc<string, Unit>(html =>
                {
                    if (page.last != null && page.last != html) Interlocked.Increment(ref version);
                    page.last = html;
                    return null;
                }));
                return page;
            }
        }

        /// <summary>The attributes of the element <paramref name="id"/> on a served page (rendered again if needed).</summary>
        AttributeMap<msg> Control(string id)
        {
            Page[] all;
            lock (pages) all = pages.Values.ToArray();
            foreach (var p in all)
            {
                p.content.GetValue(AdaptiveToken.Top);
                if (id != null && p.html.Controls.TryGetValue(id, out var a)) return a;
            }
            return null;
        }
    }
}
