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
}
