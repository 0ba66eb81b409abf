using System.Collections;

namespace VolumeBrowser
{
    /// <summary>Structural equality as the settings messages (UpdateState) compare a project.</summary>
    public sealed partial class Project : IStructuralEquatable
    {
        public bool Equals(object other, IEqualityComparer comparer) => Equals(other as Project);
        public int GetHashCode(IEqualityComparer comparer) => GetHashCode();
    }
}
