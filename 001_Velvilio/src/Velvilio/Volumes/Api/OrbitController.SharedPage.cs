using System.Collections;

namespace Velvilio.Volumes.Api
{
    /// <summary>Structural equality as the settings model and messages compare the interaction mode.</summary>
    public abstract partial class Interaction : IStructuralEquatable
    {
        public bool Equals(object other, IEqualityComparer comparer) => Equals(other as Interaction);
        public int GetHashCode(IEqualityComparer comparer) => GetHashCode();
    }
}
