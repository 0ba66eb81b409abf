/*
 * Wires a Loader to its brick store, job queue and node tree through small closure classes and a
 * monitor-based version handshake. LoadJob factories put a job with an unset TaskCompletionSource
 * on Loader.queue and return it at once, so callers wait on the job's task. Allocation
 * continuations turn a completed slot index into a LoaderNode. Freer classes return slots to the
 * store. Release and trigger continuations act on node lists once their tasks finish. PulseLoader
 * and WaitForVersionChange both use x.tree as the monitor, so callers must hold its lock.
 */
using Aardvark.Base;
using Aardvark.Volumes.Implementation;
using App.Volumes;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Aardvark.Volumes.Implementation {
    /// <summary>
    /// Returns the same ref cell on every call, so readers see any later change made through
    /// LoaderCountRef.
    /// </summary>
    public static class Diagnose {
        public static FSharpRef<int> loaderCount {
            get { return LoaderSync.LoaderCountRef; }
        }
    }
}

namespace App.Volumes {
    internal static partial class LoaderSync {
        internal static readonly FSharpRef<int> LoaderCountRef;

        internal static int LoaderCounter;

        /// <summary>
        /// Monitor.PulseAll throws unless the caller owns the lock on x.tree. The version is bumped
        /// before waking, so woken waiters find it changed.
        /// </summary>
        internal static void PulseLoader(Loader x, Unit unit) {
            x.version = x.version + 1;
            Monitor.PulseAll(x.tree);
        }

        /// <summary>
        /// The loop re-checks after each wake-up, so only a real change ends the wait. Example: v =
        /// 3, PulseLoader sets version to 4, Wait returns and the loop exits. The lock on x.tree
        /// must be held.
        /// </summary>
        internal static void WaitForVersionChange(Loader x, int v, Unit unit) {
            while (x.version == v) {
                Monitor.Wait(x.tree);
            }
        }

        static LoaderSync() {
            LoaderCountRef = new FSharpRef<int>(0);
        }

        internal sealed class UintContinuation {
            public FSharpFunc<uint, Unit> action;

            public UintContinuation(FSharpFunc<uint, Unit> action) {
                this.action = action;
            }

            /// <summary>
            /// Result rethrows if the allocation task faulted, so action then never runs.
            /// </summary>
            internal void Invoke(Task<uint> tr) {
                action.Invoke(tr.Result);
            }
        }

        internal sealed class BrickSizeFunc {
            public long brickSizeInBytes;

            public BrickSizeFunc(long brickSizeInBytes) {
                this.brickSizeInBytes = brickSizeInBytes;
            }

            /// <summary>
            /// The id is ignored, so every brick reports the size given at construction.
            /// </summary>
            internal long Invoke(V4i id) {
                return brickSizeInBytes;
            }
        }

        internal sealed class BrickVolumeGetter {
            public Loader Loader;

            internal Aardvark.Volumes.VolumeData Invoke(V4i id) {
                // The id is split: X goes as the first argument and YZW as the second.
                return Loader.data.GetBrickVolume(id.X, id.YZW);
            }
        }

        internal static class VolumeDisposer {
            internal static void Invoke(V4i id, Aardvark.Volumes.VolumeData d) {
                d.Dispose();
            }
        }

        internal sealed class LoadJobFactory {
            public Loader Loader;

            /// <summary>
            /// The returned job's task stays incomplete until something takes the job from the
            /// queue and sets tcs.
            /// </summary>
            internal LoadJob Invoke(V4i index) {
                var tt = new TaskCompletionSource<uint>();
                var job = new LoadJob { index = index, tcs = tt };
                Loader.queue.Add(job);
                return job;
            }
        }

        internal sealed class LoaderNodeFactory {
            public Loader Loader;
            public FSharpRef<Loader> SelfRef;

            internal LoaderNode Invoke(Task<uint> t) {
                // CheckThis throws if the self reference is still unset, so this must only run
                // once the Loader is fully constructed. The slot index comes from t.Result and
                // Loader.tree becomes the parent.
                return new LoaderNode(LanguagePrimitives.IntrinsicFunctions.CheckThis<Loader>(SelfRef.contents), t.Result, Loader.tree);
            }
        }

        internal sealed class BrickFreer : FSharpFunc<uint, Unit> {
            public Aardvark.Volumes.BrickStore store;

            internal BrickFreer(Aardvark.Volumes.BrickStore store) {
                this.store = store;
            }

            /// <summary>
            /// The slot goes back to the captured store; null is F#'s unit value.
            /// </summary>
            public override Unit Invoke(uint index) {
                store.Free(index);
                return null;
            }
        }

        internal sealed class LoadJobQueuer {
            public Loader x;

            public LoadJobQueuer(Loader x) {
                this.x = x;
            }

            /// <summary>
            /// Works like LoadJobFactory, except that the loader comes in through the constructor.
            /// </summary>
            internal LoadJob Invoke(V4i index) {
                var tt = new TaskCompletionSource<uint>();
                var job = new LoadJob { index = index, tcs = tt };
                x.queue.Add(job);
                return job;
            }
        }

        internal sealed class StoreFreer : FSharpFunc<uint, Unit> {
            public Loader x;

            internal StoreFreer(Loader x) {
                this.x = x;
            }

            /// <summary>
            /// Frees through x.store at call time, so it uses whatever store the loader holds then.
            /// </summary>
            public override Unit Invoke(uint s) {
                x.store.Free(s);
                return null;
            }
        }

        internal sealed class UnitActionInvoker {
            public FSharpFunc<Unit, Unit> f;

            public UnitActionInvoker(FSharpFunc<Unit, Unit> f) {
                this.f = f;
            }

            internal void Invoke() {
                f.Invoke(null);
            }
        }

        internal static class LoaderNodeReleaser {
            internal static void Invoke(Task<FSharpList<LoaderNode>> tr) {
                // Releases nodes from head to tail. If the task faulted, Result throws and no node
                // is released.
                var l = tr.Result;
                while (!l.IsEmpty)
                {
                    var h = l.HeadOrDefault;
                    h.Release();
                    l = l.TailOrNull;
                }
            }
        }

        internal sealed partial class LoaderNodeBuilder {
            public LoaderNode Node;
            public VolumeStoreNode Parent;

            internal LoaderNode Invoke(Task<uint> t) {
                return new LoaderNode(Node.loader, t.Result, Parent);
            }
        }

        internal sealed class LoaderNodeAllocator : FSharpFunc<VolumeStoreNode, Task<LoaderNode>> {
            public LoaderNode Node;

            public override Task<LoaderNode> Invoke(VolumeStoreNode c) {
                // Allocates a slot for the child's level and id, then builds a LoaderNode from
                // that slot with c as parent. If Alloc faults, the continuation rethrows through
                // t.Result.
                return Node.loader.Alloc(c.Level, c.Id).ContinueWith<LoaderNode>(new Func<Task<uint>, LoaderNode>(new LoaderNodeBuilder(Node, c).Invoke));
            }
        }

        internal sealed class TaskResultSelector : FSharpFunc<Task<LoaderNode>, LoaderNode> {
            internal static readonly TaskResultSelector Instance = new TaskResultSelector();

            internal TaskResultSelector() {
            }

            public override LoaderNode Invoke(Task<LoaderNode> c) {
                return c.Result;
            }
        }

        internal sealed class TaskListMapper {
            public FSharpList<Task<LoaderNode>> tasks;

            public TaskListMapper(FSharpList<Task<LoaderNode>> tasks) {
                this.tasks = tasks;
            }

            /// <summary>
            /// The completed task is ignored and each Result is read directly. Any still-pending
            /// task blocks here, and a faulted one throws.
            /// </summary>
            internal FSharpList<LoaderNode> Invoke(Task completed) {
                return ListModule.Map<Task<LoaderNode>, LoaderNode>(TaskResultSelector.Instance, tasks);
            }
        }

        internal sealed class LoaderTrigger {
            public LoaderNode Node;

            internal Unit Invoke(Task<FSharpList<LoaderNode>> t) {
                // Triggers the loader whatever the outcome of t, including a fault.
                Node.loader.Trigger();
                return null;
            }
        }

        internal sealed class IntToStringClosure : FSharpFunc<int, string> {
            public FSharpFunc<int, string> inner;

            internal IntToStringClosure(FSharpFunc<int, string> inner) {
                this.inner = inner;
            }

            public override string Invoke(int value) {
                return inner.Invoke(value);
            }
        }

        internal sealed class CurriedIntClosureTwo : FSharpFunc<int, FSharpFunc<int, string>> {
            public FSharpFunc<int, FSharpFunc<int, string>> inner;

            internal CurriedIntClosureTwo(FSharpFunc<int, FSharpFunc<int, string>> inner) {
                this.inner = inner;
            }

            public override FSharpFunc<int, string> Invoke(int value) {
                var next = inner.Invoke(value);
                return new IntToStringClosure(next);
            }
        }

        internal sealed class CurriedIntClosureThree : FSharpFunc<int, FSharpFunc<int, FSharpFunc<int, string>>> {
            public FSharpFunc<int, FSharpFunc<int, FSharpFunc<int, string>>> inner;

            internal CurriedIntClosureThree(FSharpFunc<int, FSharpFunc<int, FSharpFunc<int, string>>> inner) {
                this.inner = inner;
            }

            public override FSharpFunc<int, FSharpFunc<int, string>> Invoke(int value) {
                var next = inner.Invoke(value);
                return new CurriedIntClosureTwo(next);
            }
        }

        internal sealed class CurriedIntClosureFour : FSharpFunc<int, FSharpFunc<int, FSharpFunc<int, FSharpFunc<int, string>>>> {
            public FSharpFunc<int, FSharpFunc<int, FSharpFunc<int, FSharpFunc<int, string>>>> inner;

            internal CurriedIntClosureFour(FSharpFunc<int, FSharpFunc<int, FSharpFunc<int, FSharpFunc<int, string>>>> inner) {
                this.inner = inner;
            }

            /// <summary>
            /// Each curried layer applies one int and wraps what comes back in the next smaller
            /// wrapper. Four ints in a row reach the inner string function.
            /// </summary>
            public override FSharpFunc<int, FSharpFunc<int, FSharpFunc<int, string>>> Invoke(int value) {
                var next = inner.Invoke(value);
                return new CurriedIntClosureThree(next);
            }
        }
    }
}
