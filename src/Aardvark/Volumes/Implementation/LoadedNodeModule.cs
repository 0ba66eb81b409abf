/*
 * Converts a LoaderNode tree into a LoadedNode tree, descending only into children whose task has
 * already completed successfully. Absent, pending, faulted or cancelled children give an empty
 * child list, so the result is a non-blocking snapshot. LoadedNodeMapper is one shared F# function
 * object whose Invoke calls back into BuildLoadedNode, letting ListModule.Map recurse through the
 * children.
 */
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;

namespace Aardvark.Volumes.Implementation {
    public static class LoadedNodeModule {
        internal static LoadedNode BuildLoadedNode(LoaderNode n) {
            FSharpFunc<LoaderNode, LoadedNode> f = LoadedNodeMapper.Instance;
            var children = n.children;
            if (children != null)
            {
                var tt = children.Value;
                // Checking the task first avoids blocking on Result; the node becomes a leaf until
                // its children have loaded.
                if (tt.IsCompletedSuccessfully)
                    return new LoadedNode(n, Microsoft.FSharp.Collections.ListModule.Map<LoaderNode, LoadedNode>(f, tt.Result));
                else
                    return new LoadedNode(n, Microsoft.FSharp.Collections.FSharpList<LoadedNode>.Empty);
            }
            else
                return new LoadedNode(n, Microsoft.FSharp.Collections.FSharpList<LoadedNode>.Empty);
        }

        internal sealed class LoadedNodeMapper : FSharpFunc<LoaderNode, LoadedNode> {
            internal static readonly LoadedNodeMapper Instance = new LoadedNodeMapper();

            internal LoadedNodeMapper() {
            }

            public override LoadedNode Invoke(LoaderNode n) {
                return BuildLoadedNode(n);
            }
        }
    }
}
