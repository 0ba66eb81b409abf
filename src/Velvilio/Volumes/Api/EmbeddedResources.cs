namespace Velvilio.Volumes.Api
{
    /// <summary>Marks the assembly whose embedded resources the settings pages serve.</summary>
    public sealed class EmbeddedResources { }
}
