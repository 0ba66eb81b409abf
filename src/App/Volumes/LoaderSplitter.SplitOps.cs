/*
 * Wraps QueueLoaderSplit as a stateless three-argument F# function value that F# code can pass
 * around and call with all three arguments at once; the shared Instance serves every caller.
 */
namespace App.Volumes
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using Microsoft.FSharp.Core;
	using Aardvark.Volumes.Implementation;

	internal static partial class LoaderSplitter
	{
		[Serializable]
		internal sealed class LoaderSplitOps : OptimizedClosures.FSharpFunc<List<Tuple<double, LoaderNode>>, FilteredVolmeStoreNode, LoaderNode, Unit>
		{
			internal static readonly LoaderSplitOps Instance = new LoaderSplitOps();

			[DebuggerNonUserCode]
			internal LoaderSplitOps()
			{
			}

			public override Unit Invoke(List<Tuple<double, LoaderNode>> splits, FilteredVolmeStoreNode target, LoaderNode loader)
			{
				QueueLoaderSplit(splits, target, loader);
				// Null is how F# represents unit at runtime, so F# callers see a normal unit
				// result.
				return null;
			}
		}
	}
}
