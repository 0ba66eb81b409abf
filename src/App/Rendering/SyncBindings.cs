/*
 * Keeps two process-wide F# function values, set once from the singleton Instance objects of
 * GetFileFromLocalServer and UpdateFileOnLocalServer reached through the static using of
 * Synchronization. StringTransform takes one string and returns a string. StringAction is curried
 * over two strings and returns unit.
 */
namespace App.Rendering
{
    using static Velvilio.BellaRel.Synchronization;

    internal static class SyncBindings
    {
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        internal static readonly global::Microsoft.FSharp.Core.FSharpFunc<string, string> StringTransform;
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        internal static readonly global::Microsoft.FSharp.Core.FSharpFunc<string, global::Microsoft.FSharp.Core.FSharpFunc<string, global::Microsoft.FSharp.Core.Unit>> StringAction;
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        internal static int SetupCount;
        /// <summary>
        /// The static constructor runs before any static member is first used, so both readonly
        /// fields hold their closures before anyone can read them.
        /// </summary>
        static SyncBindings()
        {
            StringTransform = GetFileFromLocalServer.Instance;
            StringAction = UpdateFileOnLocalServer.Instance;
        }
    }
}
