namespace Velvilio.Volumes.Api
{
    /// <summary>Marks the assembly whose embedded resources (the page's scripts and styles) the settings server offers.</summary>
    public sealed class EmbeddedResources { }
}
