// Replacement for Suave (as Aardvark.UI uses it): HTTP context, web parts (functions from a context to
// an optional answered context), a server on localhost over System.Net.HttpListener, and a web part
// serving an assembly's embedded resources.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;

namespace Suave.Http
{
    public sealed partial class HttpRequest
    {
        /// <summary>
        /// The method is a plain string such as "POST" here, whereas Suave's HttpRequest.method is
        /// its HttpMethod union.
        /// </summary>
        public string method { get; }
        /// <summary>The URL path, e.g. "/event".</summary>
        public string path { get; }
        public FSharpList<Tuple<string, string>> query { get; }
        /// <summary>The fields of a form-encoded body.</summary>
        public FSharpList<Tuple<string, string>> form { get; }

        public HttpRequest(string method, string path, FSharpList<Tuple<string, string>> query, FSharpList<Tuple<string, string>> form)
        {
            this.method = method;
            this.path = path;
            this.query = query;
            this.form = form;
        }

        /// <summary>Pairs of "a=1&amp;b=2" (URL-decoded).</summary>
        public static FSharpList<Tuple<string, string>> ParsePairs(string text)
        {
            string Decode(string s) => Uri.UnescapeDataString(s.Replace('+', ' '));
            return ListModule.OfSeq((text ?? "").TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries).Select(p =>
            {
                var i = p.IndexOf('=');
                // A pair without '=' gets the value "" here, whereas Suave's query and form hold
                // each value as a string option and give None for such a key.
                return i < 0 ? Tuple.Create(Decode(p), "") : Tuple.Create(Decode(p.Substring(0, i)), Decode(p.Substring(i + 1)));
            }));
        }
    }

    public sealed partial class HttpResult
    {
        public int status { get; }
        public string contentType { get; }
        public byte[] content { get; }

        public HttpResult(int status, string contentType, byte[] content)
        {
            this.status = status;
            this.contentType = contentType;
            this.content = content;
        }

        public static HttpResult Text(int status, string contentType, string text) =>
            new HttpResult(status, contentType + "; charset=utf-8", Encoding.UTF8.GetBytes(text));
    }

    public sealed partial class HttpContext
    {
        public HttpRequest request { get; }
        public HttpResult response { get; }

        public HttpContext(HttpRequest request, HttpResult response)
        {
            this.request = request;
            this.response = response;
        }

        /// <summary>This context answered with <paramref name="result"/>, as a web part returns it.</summary>
        public FSharpAsync<FSharpOption<HttpContext>> Answer(HttpResult result) =>
            ExtraTopLevelOperators.DefaultAsyncBuilder.Return(FSharpOption<HttpContext>.Some(new HttpContext(request, result)));

        /// <summary>This web part does not handle the request.</summary>
        public static FSharpAsync<FSharpOption<HttpContext>> Pass =>
            ExtraTopLevelOperators.DefaultAsyncBuilder.Return(FSharpOption<HttpContext>.None);
    }
}

namespace Suave
{
    using Suave.Http;

    public static partial class WebPart
    {
        /// <summary>
        /// Serves http://localhost:port/ until disposed: each request goes to the parts in order; the
        /// first that answers wins, none gives 404.
        /// </summary>
        public static IDisposable startServerLocalhost(int port, FSharpList<FSharpFunc<HttpContext, FSharpAsync<FSharpOption<HttpContext>>>> parts)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add("http://localhost:" + port + "/");
            listener.Start();
            var thread = new System.Threading.Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext c;
                    try { c = listener.GetContext(); }
                    catch (Exception) { return; }
                    System.Threading.ThreadPool.QueueUserWorkItem(_ => Handle(c, parts));
                }
            }) { IsBackground = true, Name = "http localhost:" + port };
            thread.Start();
            return new Stopper(listener);
        }

        sealed class Stopper : IDisposable
        {
            readonly HttpListener listener;
            internal Stopper(HttpListener listener) { this.listener = listener; }
            public void Dispose() { if (listener.IsListening) listener.Stop(); listener.Close(); }
        }

        static void Handle(HttpListenerContext c, FSharpList<FSharpFunc<HttpContext, FSharpAsync<FSharpOption<HttpContext>>>> parts)
        {
            HttpResult result;
            try
            {
                string body;
                using (var reader = new StreamReader(c.Request.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();
                var form = (c.Request.ContentType ?? "").StartsWith("application/x-www-form-urlencoded") ? HttpRequest.ParsePairs(body) : FSharpList<Tuple<string, string>>.Empty;
                // The context starts with a null response here, whereas a Suave context carries a
                // result record from the start.
                var context = new HttpContext(new HttpRequest(c.Request.HttpMethod, c.Request.Url.AbsolutePath, HttpRequest.ParsePairs(c.Request.Url.Query), form), null);
                // Each part's async is run to completion with RunSynchronously on a pool thread,
                // unlike Suave, which runs web parts asynchronously; because Select is lazy, the
                // parts after the first one that answers are never invoked.
                result = parts.Select(p => FSharpAsync.RunSynchronously(p.Invoke(context), null, null)).FirstOrDefault(r => r != null)?.Value.response
                         ?? HttpResult.Text(404, "text/plain", "not found: " + c.Request.Url.AbsolutePath);
            }
            catch (Exception e)
            {
                result = HttpResult.Text(500, "text/plain", e.ToString());
            }
            try
            {
                c.Response.StatusCode = result.status;
                c.Response.ContentType = result.contentType;
                c.Response.ContentLength64 = result.content.Length;
                c.Response.OutputStream.Write(result.content, 0, result.content.Length);
                c.Response.Close();
            }
            catch (Exception) { }
        }
    }

    public static partial class Reflection
    {
        static readonly Dictionary<string, string> types = new Dictionary<string, string>
        {
            [".js"] = "text/javascript", [".css"] = "text/css", [".html"] = "text/html", [".json"] = "application/json",
            [".png"] = "image/png", [".svg"] = "image/svg+xml", [".jpg"] = "image/jpeg", [".tf2"] = "text/plain"
        };

        /// <summary>
        /// Answers GET /a/b.js with the embedded resource named "a/b.js", or ending in ".a.b.js" or "/a/b.js".
        /// </summary>
        public static FSharpFunc<HttpContext, FSharpAsync<FSharpOption<HttpContext>>> assemblyWebPart(Assembly assembly) =>
            FuncConvert.FromFunc<HttpContext, FSharpAsync<FSharpOption<HttpContext>>>(ctx =>
            {
                var file = ctx.request.path.TrimStart('/');
                if (ctx.request.method != "GET" || file == "") return HttpContext.Pass;
                var name = assembly.GetManifestResourceNames().FirstOrDefault(n =>
                    n == file || n.EndsWith("." + file.Replace('/', '.')) || n.EndsWith("/" + file));
                if (name == null) return HttpContext.Pass;
                byte[] bytes;
                using (var s = assembly.GetManifestResourceStream(name))
                using (var m = new MemoryStream()) { s.CopyTo(m); bytes = m.ToArray(); }
                types.TryGetValue(Path.GetExtension(file).ToLowerInvariant(), out var type);
                return ctx.Answer(new HttpResult(200, type ?? "application/octet-stream", bytes));
            });
    }
}
