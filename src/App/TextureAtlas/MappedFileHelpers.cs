/*
 * Supports background flushing for MappedFileNew. Writers record dirty ranges with MarkDirty or
 * queue completion sources with EnqueueWaiter, both under self.dirtyLock, and a consumer blocks in
 * TakeNextDirtyWork until one of them pulses it. A separate budget, flushQueueFree under
 * flushLock, throttles producers: WaitForFlushSpace blocks until enough is free and reserves it,
 * and ReleaseFlushSpace returns it and wakes every waiter. FlushLoop separately forces OS file
 * buffers to disk on a timer. The nested classes capture state so that these loops and curried F#
 * functions can be reached through delegates and F# function values.
 */
using Aardvark.Base;
using Aardvark.Volumes;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using DirtyWork = Aardvark.Base.Prelude.Either<System.Tuple<Aardvark.Volumes.RangeSet, Microsoft.FSharp.Collections.FSharpList<System.Threading.Tasks.TaskCompletionSource<Microsoft.FSharp.Core.Unit>>>, Microsoft.FSharp.Collections.FSharpList<Aardvark.Base.Range1l>>;

namespace App.TextureAtlas
{
    internal static partial class MappedFileHelpers
    {
        /// periodically forces the file's buffered writes to disk while the file is open
        internal static void FlushLoop(MappedFileNew self, FileStream stream, Unit unitVar0)
        {
            // One trigger serves the whole loop, and each pass waits for its next tick before
            // flushing.
            var timer = new MultimediaTimer.Trigger(1500);
            // running is checked only before each wait. After it turns false, the loop may still
            // finish one more wait and flush before it exits.
            while (self.running)
            {
                timer.Wait();
                // A failed flush is only reported. The loop keeps going and tries again on the
                // next tick.
                if (!Win32.FlushFileBuffers(stream.SafeFileHandle.DangerousGetHandle()))
                {
                    Report.Warn("[MappedFile] FlushFileBuffers failed");
                }
            }
        }

        /// waits for dirty ranges or waiters; yields either all ranges with their waiters or a single range
        internal static FSharpOption<DirtyWork> TakeNextDirtyWork(MappedFileNew self, Unit unitVar0)
        {
            // Monitor.Wait requires the caller to hold self.dirtyLock. Count / 2 == 0 means the
            // store has fewer than two entries. The loop re-tests its condition after every
            // wake-up and leaves only when the file stops running, the store reaches two entries,
            // or a waiter is queued.
            while (self.running && self.dirtyRanges.store.Count / 2 == 0 && self.tcs.IsEmpty)
            {
                Monitor.Wait(self.dirtyLock);
            }

            if (self.running)
            {
                var waiters = self.tcs;
                // With no waiters, work is handed out one range at a time. The first range in
                // enumeration order is removed and returned as Right in a one-element list, and
                // the rest are left for later calls.
                if (waiters.IsEmpty)
                {
                    var first = SeqModule.Head<Range1l>(self.dirtyRanges);
                    self.dirtyRanges = self.dirtyRanges.Remove(first);
                    return FSharpOption<DirtyWork>.Some(DirtyWork.NewRight(FSharpList<Range1l>.Cons(first, FSharpList<Range1l>.Empty)));
                }

                // When waiters exist, all pending ranges and all waiters are taken together as
                // Left and both fields are reset. The consumer therefore gets one batch covering
                // everything dirtied so far.
                var ranges = self.dirtyRanges;
                self.dirtyRanges = RangeSetModule.empty;
                self.tcs = FSharpList<TaskCompletionSource<Unit>>.Empty;
                return FSharpOption<DirtyWork>.Some(DirtyWork.NewLeft(Tuple.Create(ranges, waiters)));
            }

            // After stopping, pending ranges and waiters are discarded and null is returned, which
            // is how F# represents None.
            self.dirtyRanges = RangeSetModule.empty;
            self.tcs = FSharpList<TaskCompletionSource<Unit>>.Empty;
            return null;
        }

        internal static void ReleaseFlushSpace(MappedFileNew self, object flushLock, FSharpRef<long> totalSize, Unit unitVar0)
        {
            // The caller must hold flushLock. PulseAll is used because each waiter may need a
            // different threshold, so a single woken thread might still be blocked while another
            // could proceed.
            self.flushQueueFree = self.flushQueueFree + totalSize.Value;
            Monitor.PulseAll(flushLock);
        }

        internal static void WaitForFlushSpace(MappedFileNew self, object flushLock, long size, long waitForFreeSize, FSharpRef<bool> first, Unit unitVar0)
        {
            // The caller must hold flushLock. The threshold (waitForFreeSize) and the amount
            // reserved (size) are separate. With flushQueueFree 100, threshold 64 and size 64, the
            // loop is skipped and 36 remains. With flushQueueFree 40, it waits until releases
            // raise the value to at least 64.
            while (self.flushQueueFree < waitForFreeSize)
            {
                // first is cleared the first time this call has to wait, so afterwards the caller
                // can tell whether it blocked.
                if (first.Value)
                {
                    first.Value = false;
                }
                Monitor.Wait(flushLock);
            }
            self.flushQueueFree = self.flushQueueFree - size;
        }

        internal static void MarkDirty(MappedFileNew self, Range1l range, Unit unitVar0)
        {
            // The set returned by Add replaces the old one. Pulse wakes one thread waiting on
            // dirtyLock, and the caller must hold that lock.
            self.dirtyRanges = self.dirtyRanges.Add(range);
            Monitor.Pulse(self.dirtyLock);
        }

        internal static nint GetWriteView(MappedFileNew self, Unit unitVar0)
        {
            // views.GetOrCreate is keyed by MappedFileAccess.Write and uses ViewMapper to build
            // the view, which maps the whole file whatever the key.
            return self.views.GetOrCreate(MappedFileAccess.Write, new Func<MappedFileAccess, nint>(new ViewMapper { Self = self }.Invoke));
        }

        internal static void EnqueueWaiter(MappedFileNew self, TaskCompletionSource<Unit> mine, Unit unitVar0)
        {
            // Consing puts the newest waiter at the head, so the list is in reverse arrival order.
            // The Pulse requires the caller to hold dirtyLock.
            self.tcs = FSharpList<TaskCompletionSource<Unit>>.Cons(mine, self.tcs);
            Monitor.Pulse(self.dirtyLock);
        }

        /// <summary>
        /// Captures a MappedFile and its queue so FlushQueueLoop can run from a parameterless
        /// delegate, with null passed as the F# unit argument.
        /// </summary>
        internal sealed class FlushQueueClosure
        {
            public MappedFile Self;
            public BlockingCollection<Tuple<MappedFileRange, TaskCompletionSource<Unit>>> flushQueue;

            internal void Invoke()
            {
                FlushQueueLoop(Self, flushQueue, null);
            }
        }

        /// <summary>
        /// Forwards a one-argument MappedFileAccess function to its inner function unchanged.
        /// </summary>
        internal sealed class MappedAccessAction : FSharpFunc<MappedFileAccess, Unit>
        {
            public FSharpFunc<MappedFileAccess, Unit> inner;

            internal MappedAccessAction(FSharpFunc<MappedFileAccess, Unit> inner)
            {
                this.inner = inner;
            }

            public override Unit Invoke(MappedFileAccess access)
            {
                return inner.Invoke(access);
            }
        }

        /// <summary>
        /// Applying the first argument returns the inner partial result wrapped in
        /// MappedAccessAction, so both stages pass through wrapper types.
        /// </summary>
        internal sealed class MappedAccessActionCurried : FSharpFunc<MappedFileAccess, FSharpFunc<MappedFileAccess, Unit>>
        {
            public FSharpFunc<MappedFileAccess, FSharpFunc<MappedFileAccess, Unit>> inner;

            internal MappedAccessActionCurried(FSharpFunc<MappedFileAccess, FSharpFunc<MappedFileAccess, Unit>> inner)
            {
                this.inner = inner;
            }

            public override FSharpFunc<MappedFileAccess, Unit> Invoke(MappedFileAccess access)
            {
                var next = inner.Invoke(access);
                return new MappedAccessAction(next);
            }
        }

        /// <summary>
        /// Ignores the task it receives and reads res when invoked rather than when constructed. A
        /// value written into the ref cell before the task finished is therefore returned.
        /// </summary>
        internal sealed class ResultProvider<T>
        {
            public FSharpRef<T> res;

            public ResultProvider(FSharpRef<T> res)
            {
                this.res = res;
            }

            internal T Invoke(Task<Unit> t)
            {
                return res.Value;
            }
        }

        /// <summary>
        /// Single-stage forwarder for a function of long, used as the last step of the curried
        /// chain below.
        /// </summary>
        internal sealed class LongAction : FSharpFunc<long, Unit>
        {
            public FSharpFunc<long, Unit> inner;

            internal LongAction(FSharpFunc<long, Unit> inner)
            {
                this.inner = inner;
            }

            public override Unit Invoke(long value)
            {
                return inner.Invoke(value);
            }
        }

        internal sealed class LongActionCurried : FSharpFunc<long, FSharpFunc<long, Unit>>
        {
            public FSharpFunc<long, FSharpFunc<long, Unit>> inner;

            internal LongActionCurried(FSharpFunc<long, FSharpFunc<long, Unit>> inner)
            {
                this.inner = inner;
            }

            public override FSharpFunc<long, Unit> Invoke(long value)
            {
                var next = inner.Invoke(value);
                return new LongAction(next);
            }
        }

        /// <summary>
        /// Three-stage chain: Invoke(a) gives a LongActionCurried, its Invoke(b) gives a
        /// LongAction, and that one's Invoke(c) calls the innermost function and returns Unit.
        /// </summary>
        internal sealed class LongFunctionCurried : FSharpFunc<long, FSharpFunc<long, FSharpFunc<long, Unit>>>
        {
            public FSharpFunc<long, FSharpFunc<long, FSharpFunc<long, Unit>>> inner;

            internal LongFunctionCurried(FSharpFunc<long, FSharpFunc<long, FSharpFunc<long, Unit>>> inner)
            {
                this.inner = inner;
            }

            public override FSharpFunc<long, FSharpFunc<long, Unit>> Invoke(long value)
            {
                var next = inner.Invoke(value);
                return new LongActionCurried(next);
            }
        }

        /// <summary>
        /// Captures the file and stream so FlushLoop can start from a parameterless delegate.
        /// </summary>
        internal sealed class FlushLoopClosure
        {
            public MappedFileNew Self;
            public FileStream stream;

            internal void Invoke()
            {
                FlushLoop(Self, stream, null);
            }
        }

        /// <summary>
        /// Same pattern for FlushWriteLoop, which also receives the lock object captured here.
        /// </summary>
        internal sealed class FlushWriteClosure
        {
            public MappedFileNew Self;
            public FileStream stream;
            public object flushLock;

            internal void Invoke()
            {
                FlushWriteLoop(Self, stream, flushLock, null);
            }
        }

        internal sealed class FlushWaitClosure
        {
            public MappedFileNew Self;
            public object flushLock;

            internal void Invoke()
            {
                FlushWaitLoop(Self, flushLock, null);
            }
        }

        /// <summary>
        /// Two-argument closure over the file. Deriving from OptimizedClosures.FSharpFunc lets F#
        /// callers pass the pointer and the size to enqueue in a single call.
        /// </summary>
        internal sealed class EnqueueClosure : OptimizedClosures.FSharpFunc<nint, nint, Task<Unit>>
        {
            public MappedFileNew file;

            internal EnqueueClosure(MappedFileNew file)
            {
                this.file = file;
            }

            public override Task<Unit> Invoke(nint ptr, nint size)
            {
                return file.enqueue(ptr, size);
            }
        }

        /// <summary>
        /// Another forwarding pair with the same shape as MappedAccessAction and
        /// MappedAccessActionCurried.
        /// </summary>
        internal sealed class MappedAccessActionWrapper : FSharpFunc<MappedFileAccess, Unit>
        {
            public FSharpFunc<MappedFileAccess, Unit> inner;

            internal MappedAccessActionWrapper(FSharpFunc<MappedFileAccess, Unit> inner)
            {
                this.inner = inner;
            }

            public override Unit Invoke(MappedFileAccess access)
            {
                return inner.Invoke(access);
            }
        }

        internal sealed class MappedAccessActionCurriedWrapper : FSharpFunc<MappedFileAccess, FSharpFunc<MappedFileAccess, Unit>>
        {
            public FSharpFunc<MappedFileAccess, FSharpFunc<MappedFileAccess, Unit>> inner;

            internal MappedAccessActionCurriedWrapper(FSharpFunc<MappedFileAccess, FSharpFunc<MappedFileAccess, Unit>> inner)
            {
                this.inner = inner;
            }

            public override FSharpFunc<MappedFileAccess, Unit> Invoke(MappedFileAccess access)
            {
                var next = inner.Invoke(access);
                return new MappedAccessActionWrapper(next);
            }
        }

        internal sealed class ViewMapper
        {
            public MappedFileNew Self;

            /// maps a view of the whole file with full access (FILE_MAP_ALL_ACCESS)
            internal nint Invoke(MappedFileAccess access)
            {
                // Both offset parts are zero and the length is Self.size, so the view starts at
                // the beginning of the file. The access argument is not used.
                return Win32.MapViewOfFile(Self.mapped.SafeMemoryMappedFileHandle.DangerousGetHandle(), 0xF001F, 0u, 0u, (nint)Self.size);
            }
        }
    }
}
