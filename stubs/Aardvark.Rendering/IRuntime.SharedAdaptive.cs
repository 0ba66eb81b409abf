// Plain stand-in for Aardvark.Rendering's IRuntime (shared part: the type that MutableApp.toWebPart
// takes; the renderer helper owns it).
namespace Aardvark.Rendering
{
    public partial interface IRuntime { }
}
