// Plain stand-in for Offler (the embedded browser surface): it keeps the address and size, resizes,
// and reports cursor changes; it draws nothing.
using System;
using Microsoft.FSharp.Control;

namespace Offler
{
    [Serializable]
    public sealed partial class OfflerConfig
    {
        public string url { get; }
        public int width { get; }
        public int height { get; }
        public bool incremental { get; }
        public OfflerConfig(string url, int width, int height, bool incremental) { this.url = url; this.width = width; this.height = height; this.incremental = incremental; }
    }

    public sealed partial class Offler : IDisposable
    {
        public string Url { get; }
        public int Width { get; private set; }
        public int Height { get; private set; }

        /// <summary>The page's cursor name ("default", "pointer", "none", ...).</summary>
        public event FSharpHandler<string> CursorChanged;

        public Offler(OfflerConfig config) { Url = config.url; Width = config.width; Height = config.height; }

        public void Resize(int width, int height) { Width = width; Height = height; }

        /// <summary>Drives the surface: the page shows another cursor.</summary>
        public void ChangeCursor(string name) => CursorChanged?.Invoke(this, name);

        public void Dispose() { }
    }
}
