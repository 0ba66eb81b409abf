/*
 * Holds shared static state for the rendering app: an optional subscription, an optional pending
 * F# task, a title, two GUIDs, a list of references and a mutable counter.
 */
using Aardvark.UI;

namespace App.Rendering
{
    internal static partial class AppState
    {
        /// <summary>
        /// In C#, an FSharpOption that is null is None, so a null here means no subscription is
        /// held.
        /// </summary>
        internal static Microsoft.FSharp.Core.FSharpOption<System.IDisposable> ActiveSubscription;

        internal static Microsoft.FSharp.Core.FSharpOption<System.Threading.Tasks.Task<Microsoft.FSharp.Core.Unit>>
            PendingTask;

        internal static readonly string ApplicationTitle;
        internal static readonly System.Guid WindowGuid;
        internal static readonly System.Guid SessionGuid;
        internal static readonly Microsoft.FSharp.Collections.FSharpList<Reference> References;
        internal static int ObjectCount;
    }
}
