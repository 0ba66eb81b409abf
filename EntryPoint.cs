using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("VolumeViewer.Tests")]

namespace VolumeViewer
{
    /// <summary>C# needs a Main; the program's start is Program.main.</summary>
    internal static class EntryPoint
    {
        private static int Main(string[] argv) => Program.main(argv);
    }
}
