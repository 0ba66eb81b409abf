using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Aardvark.Base;
using App.TextureAtlas;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Aardvark.Volumes
{
    [Flags]
    public enum MappedFileAccess
    {
        None = 0,
        Read = 1,
        Write = 2,
        Execute = 4
    }

    /// <summary>A byte range of a mapped file: offset and length.</summary>
    [Serializable]
    public struct MappedFileRange : IEquatable<MappedFileRange>
    {
        public readonly long Offset;
        public readonly long Size;
        public MappedFileRange(long offset, long size) { Offset = offset; Size = size; }
        public bool Equals(MappedFileRange o) => Offset == o.Offset && Size == o.Size;
        public override bool Equals(object o) => o is MappedFileRange r && Equals(r);
        public override int GetHashCode() => Offset.GetHashCode() * 31 + Size.GetHashCode();
    }

    /// <summary>
    /// A set of long ranges (Max inclusive), kept merged: overlapping or touching ranges become one.
    /// store holds a start and an end boundary per range, so it has twice as many entries as ranges.
    /// </summary>
    [Serializable]
    public sealed class RangeSet : IEnumerable<Range1l>
    {
        /// <summary>Boundary positions: true at a range's Min, false at its Max.</summary>
        public readonly MapExt<long, bool> store;
        internal RangeSet(MapExt<long, bool> store) { this.store = store; }

        IEnumerable<Range1l> Ranges()
        {
            long start = 0;
            foreach (var kv in store)
                if (kv.Value) start = kv.Key; else yield return new Range1l(start, kv.Key);
        }

        static RangeSet OfRanges(IEnumerable<Range1l> ranges)
        {
            var merged = new List<Range1l>();
            foreach (var r in ranges.OrderBy(r => r.Min))
            {
                if (merged.Count > 0 && r.Min <= merged[merged.Count - 1].Max + 1)
                {
                    var last = merged[merged.Count - 1];
                    merged[merged.Count - 1] = new Range1l(last.Min, Math.Max(last.Max, r.Max));
                }
                else merged.Add(r);
            }
            var map = MapExt<long, bool>.Empty;
            foreach (var r in merged)
                map = r.Min == r.Max ? map.Add(r.Min, true) : map.Add(r.Min, true).Add(r.Max, false);
            return new RangeSet(map);
        }

        public RangeSet Add(Range1l r) => OfRanges(Ranges().Concat(new[] { r }));

        /// <summary>The set without the positions of r.</summary>
        public RangeSet Remove(Range1l r) => OfRanges(Ranges().SelectMany(x =>
        {
            var parts = new List<Range1l>();
            if (x.Min < r.Min) parts.Add(new Range1l(x.Min, Math.Min(x.Max, r.Min - 1)));
            if (x.Max > r.Max) parts.Add(new Range1l(Math.Max(x.Min, r.Max + 1), x.Max));
            return x.Max < r.Min || x.Min > r.Max ? new[] { x } : parts.ToArray();
        }));

        public IEnumerator<Range1l> GetEnumerator() => Ranges().GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    [CompilationMapping(SourceConstructFlags.Module)]
    public static class RangeSetModule
    {
        public static RangeSet empty => new RangeSet(MapExt<long, bool>.Empty);
    }

    /// <summary>
    /// The two operating-system calls of the mapped files. Flushing a file goes to fsync (Unix) or
    /// FlushFileBuffers (Windows); views are mapped through System.IO.MemoryMappedFiles, for the
    /// files registered by their mapping handle.
    /// </summary>
    internal static class Win32
    {
        [DllImport("libc", EntryPoint = "fsync", SetLastError = true)]
        static extern int fsync(int fd);

        [DllImport("kernel32.dll", EntryPoint = "FlushFileBuffers", SetLastError = true)]
        static extern bool flushFileBuffers(nint handle);

        static readonly ConcurrentDictionary<nint, MemoryMappedFile> mappings = new ConcurrentDictionary<nint, MemoryMappedFile>();
        static readonly ConcurrentDictionary<nint, MemoryMappedViewAccessor> views = new ConcurrentDictionary<nint, MemoryMappedViewAccessor>();

        internal static bool FlushFileBuffers(nint handle)
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT) return flushFileBuffers(handle);
            return fsync((int)handle) == 0;
        }

        internal static void Register(MemoryMappedFile file) => mappings[file.SafeMemoryMappedFileHandle.DangerousGetHandle()] = file;
        internal static void Unregister(MemoryMappedFile file) => mappings.TryRemove(file.SafeMemoryMappedFileHandle.DangerousGetHandle(), out _);

        /// <summary>Maps bytes of the registered mapping at the offset (high and low 32 bits); 0 when that fails.</summary>
        internal static unsafe nint MapViewOfFile(nint mapping, uint desiredAccess, uint offsetHigh, uint offsetLow, nint bytes)
        {
            if (!mappings.TryGetValue(mapping, out var file)) return 0;
            var access = (desiredAccess & 0x2) != 0 || desiredAccess == 0xF001F ? MemoryMappedFileAccess.ReadWrite : MemoryMappedFileAccess.Read;
            var view = file.CreateViewAccessor(((long)offsetHigh << 32) | offsetLow, (long)bytes, access);
            byte* p = null;
            view.SafeMemoryMappedViewHandle.AcquirePointer(ref p);
            var ptr = (nint)(p + view.PointerOffset);
            views[ptr] = view;
            return ptr;
        }

        /// <summary>Writes the view's changed pages to the file.</summary>
        internal static void FlushViewOfFile(nint view)
        {
            if (views.TryGetValue(view, out var v)) v.Flush();
        }

        internal static void UnmapViewOfFile(nint view)
        {
            if (views.TryRemove(view, out var v))
            {
                v.SafeMemoryMappedViewHandle.ReleasePointer();
                v.Dispose();
            }
        }
    }

    /// <summary>
    /// A file of fixed size mapped into memory for writing; Flush(offset, size) queues a range to be
    /// written to disk and completes once it is.
    /// </summary>
    public sealed partial class MappedFile
    {
        internal readonly FileStream stream;
        internal readonly MemoryMappedFile mapped;
        internal readonly long size;
        internal readonly nint view;
        internal readonly BlockingCollection<Tuple<MappedFileRange, TaskCompletionSource<Unit>>> flushQueue = new BlockingCollection<Tuple<MappedFileRange, TaskCompletionSource<Unit>>>();
        internal readonly Thread flushThread;

        public MappedFile(string path, long size, MappedFileAccess access = MappedFileAccess.Read | MappedFileAccess.Write)
        {
            this.size = size;
            stream = new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read);
            if (stream.Length < size) stream.SetLength(size);
            mapped = MemoryMappedFile.CreateFromFile(stream, null, size, toMemoryMappedFileAccess.Invoke(access), HandleInheritability.None, true);
            Win32.Register(mapped);
            view = Win32.MapViewOfFile(mapped.SafeMemoryMappedFileHandle.DangerousGetHandle(), 0xF001F, 0u, 0u, (nint)size);
            flushThread = new Thread(new MappedFileHelpers.FlushQueueClosure { Self = this, flushQueue = flushQueue }.Invoke) { IsBackground = true, Name = "MappedFileFlush" };
            flushThread.Start();
        }

        public nint Pointer => view;
        public long Size => size;

        public Task<Unit> Flush(long offset, long count)
        {
            var tcs = new TaskCompletionSource<Unit>();
            flushQueue.Add(Tuple.Create(new MappedFileRange(offset, count), tcs));
            return tcs.Task;
        }

        /// <summary>Writes what is queued, then unmaps and closes the file.</summary>
        public void Dispose()
        {
            flushQueue.CompleteAdding();
            flushThread.Join();
            Win32.UnmapViewOfFile(view);
            Win32.Unregister(mapped);
            mapped.Dispose();
            stream.Dispose();
        }
    }

    /// <summary>
    /// A mapped file whose dirty ranges a writer thread takes in batches; enqueue(ptr, size) marks a
    /// range and completes when everything marked before it is on disk. A second thread forces
    /// buffered writes out every 1.5 s while the file is open.
    /// </summary>
    public sealed partial class MappedFileNew
    {
        internal readonly FileStream stream;
        internal readonly MemoryMappedFile mapped;
        internal readonly long size;
        internal readonly Dictionary<MappedFileAccess, nint> views = new Dictionary<MappedFileAccess, nint>();
        internal readonly object dirtyLock = new object();
        internal readonly object flushLock = new object();
        internal volatile bool running = true;
        internal RangeSet dirtyRanges = RangeSetModule.empty;
        internal FSharpList<TaskCompletionSource<Unit>> tcs = FSharpList<TaskCompletionSource<Unit>>.Empty;
        internal readonly long flushQueueSize;
        internal long flushQueueFree;
        /// <summary>Flush space each waiter reserved, given back when its batch is written.</summary>
        internal readonly ConcurrentDictionary<TaskCompletionSource<Unit>, long> reserved = new ConcurrentDictionary<TaskCompletionSource<Unit>, long>();
        readonly Thread writeThread, flushThread;

        public MappedFileNew(string path, long size, long flushQueueSize = 64L << 20)
        {
            this.size = size;
            this.flushQueueSize = flushQueueSize;
            flushQueueFree = flushQueueSize;
            stream = new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read);
            if (stream.Length < size) stream.SetLength(size);
            mapped = MemoryMappedFile.CreateFromFile(stream, null, size, toMemoryMappedFileAccess.Invoke(MappedFileAccess.Read | MappedFileAccess.Write), HandleInheritability.None, true);
            Win32.Register(mapped);
            writeThread = new Thread(new MappedFileHelpers.FlushWriteClosure { Self = this, stream = stream, flushLock = flushLock }.Invoke) { IsBackground = true, Name = "MappedFileWrite" };
            flushThread = new Thread(new MappedFileHelpers.FlushLoopClosure { Self = this, stream = stream }.Invoke) { IsBackground = true, Name = "MappedFileFlush" };
            writeThread.Start();
            flushThread.Start();
        }

        /// <summary>Start of the whole file, mapped for writing.</summary>
        public nint Pointer => MappedFileHelpers.GetWriteView(this, null);
        public long Size => size;

        /// <summary>
        /// Marks the bytes [ptr, ptr + count) of the write view dirty; the task completes when they,
        /// and everything marked before, are written. Waits while more than the flush queue's size
        /// is pending.
        /// </summary>
        internal Task<Unit> enqueue(nint ptr, nint count)
        {
            var offset = (long)(ptr - Pointer);
            var first = new FSharpRef<bool>(true);
            var space = Math.Min((long)count, flushQueueSize);
            lock (flushLock) MappedFileHelpers.WaitForFlushSpace(this, flushLock, space, space, first, null);
            var mine = new TaskCompletionSource<Unit>();
            reserved[mine] = space;
            lock (dirtyLock)
            {
                MappedFileHelpers.MarkDirty(this, new Range1l(offset, offset + (long)count - 1), null);
                MappedFileHelpers.EnqueueWaiter(this, mine, null);
            }
            return mine.Task;
        }

        /// <summary>The curried form (pointer, size) of enqueue.</summary>
        public FSharpFunc<nint, FSharpFunc<nint, Task<Unit>>> Enqueue => new MappedFileHelpers.EnqueueClosure(this);

        /// <summary>Waits for the pending writes, stops both threads, unmaps and closes the file.</summary>
        public void Dispose()
        {
            new MappedFileHelpers.FlushWaitClosure { Self = this, flushLock = flushLock }.Invoke();
            lock (dirtyLock)
            {
                running = false;
                System.Threading.Monitor.PulseAll(dirtyLock);
            }
            writeThread.Join();
            flushThread.Join();
            foreach (var v in views.Values) Win32.UnmapViewOfFile(v);
            Win32.Unregister(mapped);
            mapped.Dispose();
            stream.Dispose();
        }
    }
}

namespace App.TextureAtlas
{
    using Aardvark.Volumes;

    internal static partial class MappedFileHelpers
    {
        /// <summary>Writes each queued range of the view to disk and completes its task, until the queue is completed.</summary>
        internal static void FlushQueueLoop(MappedFile self, BlockingCollection<Tuple<MappedFileRange, TaskCompletionSource<Unit>>> flushQueue, Unit unitVar0)
        {
            foreach (var item in flushQueue.GetConsumingEnumerable())
            {
                try
                {
                    Win32.FlushViewOfFile(self.view);
                    if (!Win32.FlushFileBuffers(self.stream.SafeFileHandle.DangerousGetHandle())) Report.Warn("[MappedFile] FlushFileBuffers failed");
                    item.Item2.SetResult(null);
                }
                catch (Exception e)
                {
                    item.Item2.SetException(e);
                }
            }
        }

        /// <summary>
        /// Takes dirty work until the file stops: writes the view's pages and the file's buffers to
        /// disk, gives the reserved flush space back and completes the waiters of the batch.
        /// </summary>
        internal static void FlushWriteLoop(MappedFileNew self, FileStream stream, object flushLock, Unit unitVar0)
        {
            while (true)
            {
                FSharpOption<Aardvark.Base.Prelude.Either<Tuple<RangeSet, FSharpList<TaskCompletionSource<Unit>>>, FSharpList<Range1l>>> work;
                lock (self.dirtyLock) work = TakeNextDirtyWork(self, null);
                if (work == null) return;
                var ranges = work.Value is Aardvark.Base.Prelude.Either<Tuple<RangeSet, FSharpList<TaskCompletionSource<Unit>>>, FSharpList<Range1l>>.Left l
                    ? l.Item.Item1.ToList() : ((Aardvark.Base.Prelude.Either<Tuple<RangeSet, FSharpList<TaskCompletionSource<Unit>>>, FSharpList<Range1l>>.Right)work.Value).Item.ToList();
                var waiters = work.Value is Aardvark.Base.Prelude.Either<Tuple<RangeSet, FSharpList<TaskCompletionSource<Unit>>>, FSharpList<Range1l>>.Left l2
                    ? l2.Item.Item2 : FSharpList<TaskCompletionSource<Unit>>.Empty;
                try
                {
                    if (ranges.Count > 0) foreach (var v in self.views.Values) Win32.FlushViewOfFile(v);
                    if (!Win32.FlushFileBuffers(stream.SafeFileHandle.DangerousGetHandle())) Report.Warn("[MappedFile] FlushFileBuffers failed");
                    foreach (var w in waiters) w.TrySetResult(null);
                }
                catch (Exception e)
                {
                    foreach (var w in waiters) w.TrySetException(e);
                }
                finally
                {
                    var total = new FSharpRef<long>(waiters.Sum(w => self.reserved.TryRemove(w, out var r) ? r : 0L));
                    lock (flushLock) ReleaseFlushSpace(self, flushLock, total, null);
                }
            }
        }

        /// <summary>Waits until no reserved flush space is left, i.e. every enqueued range is written.</summary>
        internal static void FlushWaitLoop(MappedFileNew self, object flushLock, Unit unitVar0)
        {
            lock (flushLock)
                while (self.flushQueueFree < self.flushQueueSize) Monitor.Wait(flushLock);
        }
    }
}
