// Plain stand-in for Aardium (the external browser window): running it logs the address it was asked
// to show and returns as if the window had been closed.
using System;
using Microsoft.FSharp.Core;

namespace Aardium
{
    [Serializable]
    public sealed partial class AardiumConfig
    {
        public string url { get; }
        public int width { get; }
        public int height { get; }
        public string title { get; }
        public AardiumConfig(string url, int width, int height, string title) { this.url = url; this.width = width; this.height = height; this.title = title; }
    }

    public sealed partial class AardiumBuilder
    {
        public AardiumConfig Yield(Unit unit) => new AardiumConfig("http://localhost:4321", 1024, 768, "Aardium");
        public AardiumConfig Url(AardiumConfig c, string url) => new AardiumConfig(url, c.width, c.height, c.title);
        public AardiumConfig Width(AardiumConfig c, int width) => new AardiumConfig(c.url, width, c.height, c.title);
        public AardiumConfig Height(AardiumConfig c, int height) => new AardiumConfig(c.url, c.width, height, c.title);
        public AardiumConfig Title(AardiumConfig c, string title) => new AardiumConfig(c.url, c.width, c.height, title);

        /// <summary>
        /// Only prints the config and returns, while the real Aardium shows a window until it is
        /// closed.
        /// </summary>
        public void Run(AardiumConfig c) =>
            Console.WriteLine("[Aardium] " + c.title + " (" + c.width + "x" + c.height + "): " + c.url);
    }

    [CompilationMapping(SourceConstructFlags.Module)]
    public static partial class Aardium
    {
        public static AardiumBuilder run { get; } = new AardiumBuilder();
    }
}
