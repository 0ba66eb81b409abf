using Microsoft.FSharp.Core;

namespace Velvilio.Volumes.Api
{
    public static class RefEqual
    {
        /// <summary>
        /// Returns the wrapped value, not the wrapper.
        /// </summary>
        public static T value<T>(RefEqual<T> v) => v.Value;
    }

    /// <summary>
    /// Wraps a value so that equality and hashing go by the reference of the wrapped value, not
    /// its contents.
    /// </summary>
    public sealed class RefEqual<T>
    {
        public T Value { get; }

        public RefEqual(T value)
        {
            Value = value;
        }

        public override bool Equals(object obj) => obj is RefEqual<T> o && ReferenceEquals(Value, o.Value);

        public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(Value);
    }
}
