// Replacement for the project server that the viewer shares projects with (no such server can be
// had): HttpListener on localhost. POST {key}/getFile {path, userId} answers the stored file,
// POST {key}/update {path, content, userId} stores it; files are kept in a folder, one per key.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace ProjectServer
{
    public sealed class Server : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        readonly string folder;

        public string Url { get; }

        public Server(int port, string folder)
        {
            this.folder = folder;
            Url = "http://localhost:" + port;
            listener.Prefixes.Add(Url + "/");
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = listener.GetContext(); } catch (Exception) { return; }
                try { Answer(ctx); }
                catch (Exception e) { Reply(ctx, 500, e.Message); }
            }
        }

        static string Field(JObject o, string name) => (string)o.GetValue(name, StringComparison.OrdinalIgnoreCase);

        void Answer(HttpListenerContext ctx)
        {
            var parts = ctx.Request.Url.AbsolutePath.Trim('/').Split('/');
            if (ctx.Request.HttpMethod != "POST" || parts.Length != 2) { Reply(ctx, 404, "not found"); return; }
            JObject body;
            using (var r = new StreamReader(ctx.Request.InputStream, Encoding.UTF8)) body = JObject.Parse(r.ReadToEnd());
            var path = Field(body, "path") ?? "";
            if (path.Contains("..")) { Reply(ctx, 400, "bad path"); return; }
            var file = Path.Combine(folder, parts[0], path.Replace('/', Path.DirectorySeparatorChar));
            switch (parts[1])
            {
                case "getFile":
                    if (File.Exists(file)) Reply(ctx, 200, File.ReadAllText(file));
                    else Reply(ctx, 404, "no such file");
                    break;
                case "update":
                    Directory.CreateDirectory(Path.GetDirectoryName(file));
                    File.WriteAllText(file, Field(body, "content") ?? "");
                    Console.WriteLine("[ProjectServer] {0} stored {1}", Field(body, "userId"), path);
                    Reply(ctx, 200, "");
                    break;
                default:
                    Reply(ctx, 404, "not found");
                    break;
            }
        }

        static void Reply(HttpListenerContext ctx, int status, string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            ctx.Response.StatusCode = status;
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            ctx.Response.Close();
        }

        public void Dispose() => listener.Close();

        /// <summary>ProjectServer.exe PORT [FOLDER]: serves until the process ends.</summary>
        static void Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0]) : 5000;
            var dir = args.Length > 1 ? args[1] : Path.Combine(Environment.CurrentDirectory, "projects");
            using (new Server(port, dir))
            {
                Console.WriteLine("[ProjectServer] serving {0} on http://localhost:{1}", dir, port);
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
