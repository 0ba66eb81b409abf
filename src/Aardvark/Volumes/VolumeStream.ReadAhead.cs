/*
 * Serves the z slices of a volume, each as an X by Y by channel Volume<T>, from a raw file or from
 * one image file per slice. Open builds a FileVolumeStream<T> for the format's element type by
 * reflection. Its constructor opens the raw file and starts a background thread that reads slices
 * in order into a bounded queue. ReadSlice goes through take, which answers from the buffer map,
 * then from the queue, and otherwise reads directly with Read. syncRoot guards buffer and
 * nextAhead, and raw's own lock guards file positioning.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using Aardvark.Base;
using Microsoft.FSharp.Core;

namespace Aardvark.Volumes
{
    public abstract partial class VolumeStream
    {
        /// <summary>A stream of the z slices of info's raw file or slice images, read ahead on a thread.</summary>
        public static VolumeStream Open(VolumeInfo info) =>
            (VolumeStream)Activator.CreateInstance(typeof(FileVolumeStream<>).MakeGenericType(info.Format.Type), info);
    }

    public abstract partial class VolumeStream<T>
    {
        internal CancellationTokenSource cancel;
        /// <summary>
        /// One past the last slice index taken from the queue, 0 at start; take compares the
        /// requested index with it to know whether the queue can still deliver that slice.
        /// </summary>
        internal int nextAhead;

        /// <summary>
        /// Starts the reader thread: it reads slices from 0 up into the queue, at most bufferSize
        /// ahead of the consumer, until the last slice or Release.
        /// </summary>
        protected void StartReadAhead()
        {
            syncRoot = new object();
            buffer = MapExt<int, Volume<T>>.Empty;
            // Bounded by bufferSize: Add blocks once that many slices wait, so the reader runs at
            // most bufferSize slices ahead of take.
            slices = new System.Collections.Concurrent.BlockingCollection<Tuple<int, Volume<T>>>(bufferSize);
            cancel = new CancellationTokenSource();
            var count = Info.Size.Z;
            thread = new Thread(() =>
            {
                // Cancellation ends the loop silently and any other failure ends it with a
                // warning; CompleteAdding in finally lets a waiting TryTake in take return false
                // instead of blocking forever.
                try
                {
                    for (int z = 0; z < count && !cancel.IsCancellationRequested; z++)
                    {
                        var vol = new Volume<T>(SliceInfo());
                        NativeVolume<T>.Using(vol, FSharpFunc<NativeVolume<T>, Unit>.FromConverter(n => { Read(z, n); return null; }));
                        // Passing the token lets Release interrupt an Add that is blocked on a
                        // full queue.
                        slices.Add(Tuple.Create(z, vol), cancel.Token);
                    }
                }
                catch (OperationCanceledException) { }
                catch (Exception e) { Report.Warn("{0}", new VolumeReadError(e).Message); }
                finally { slices.CompleteAdding(); }
            }) { IsBackground = true, Name = "VolumeStreamReadAhead" };
            thread.Start();
        }

        internal Aardvark.Base.VolumeInfo SliceInfo()
        {
            var s = Info.Size; var c = Info.Format.ChannelCount;
            // Channels are interleaved with x fastest: for X = 4 and 3 channels the deltas are (3,
            // 12, 1), so sample (x, y, ch) sits at x*3 + y*12 + ch.
            return new Aardvark.Base.VolumeInfo(0L, new V3l(s.X, s.Y, c), new V3l(c, (long)s.X * c, 1));
        }

        /// <summary>
        /// Slice index from the read-ahead queue (slices read before it are dropped unless cache is
        /// set); a slice behind the queue, or one the queue never reaches, is read directly.
        /// </summary>
        internal Volume<T> take(int index)
        {
            lock (syncRoot)
            {
                var hit = buffer.TryFind(index);
                if (hit != null) return hit.Value;
                // Example: with nextAhead 3 and index 5, slices 3 and 4 are taken (dropped unless
                // cache is set) and 5 is returned; index 1 skips the loop and is read below.
                // TryTake returns false once the queue is completed and empty.
                while (index >= nextAhead && slices.TryTake(out var item, Timeout.Infinite))
                {
                    nextAhead = item.Item1 + 1;
                    if (cache || item.Item1 >= index) buffer = buffer.Add(item.Item1, item.Item2);
                    if (item.Item1 == index) return item.Item2;
                }
            }
            // Direct reads run outside syncRoot and are not added to buffer.
            var vol = new Volume<T>(SliceInfo());
            NativeVolume<T>.Using(vol, FSharpFunc<NativeVolume<T>, Unit>.FromConverter(n => { Read(index, n); return null; }));
            return vol;
        }
    }

    /// <summary>Slices of a raw file (x fastest, channels interleaved) or of one image file per slice.</summary>
    [Serializable]
    internal sealed class FileVolumeStream<T> : VolumeStream<T> where T : unmanaged
    {
        readonly VolumeInfo info;
        readonly FileStream raw;

        public FileVolumeStream(VolumeInfo info)
        {
            this.info = info;
            if (info.Source is VolumeDataSource.Raw r) raw = new FileStream(r.Item, FileMode.Open, FileAccess.Read, FileShare.Read);
            // Called last, because the reader thread calls Read, which needs info and raw to be
            // set.
            StartReadAhead();
        }

        public override VolumeInfo Info => info;

        public override unsafe void Read(int index, NativeVolume<T> dst)
        {
            var s = info.Size; var c = info.Format.ChannelCount;
            // Elements per slice; for 256 by 256 with one ushort channel that is 65536 elements
            // and 131072 bytes, so slice 3 starts at byte 393216.
            var count = (long)s.X * s.Y * c;
            var data = new T[count];
            try
            {
                if (raw != null)
                {
                    var bytes = new byte[count * sizeof(T)];
                    // Seek and read must stay together: the reader thread and direct reads from
                    // take may call Read at the same time.
                    lock (raw)
                    {
                        raw.Position = index * bytes.LongLength;
                        var read = 0;
                        while (read < bytes.Length)
                        {
                            // Read may return fewer bytes than asked; 0 means the file ended
                            // before the slice did.
                            var n = raw.Read(bytes, read, bytes.Length - read);
                            if (n <= 0) throw new VolumeStoreUtils.StreamTooShort();
                            read += n;
                        }
                    }
                    Buffer.BlockCopy(bytes, 0, data, 0, bytes.Length);
                }
                else
                {
                    var img = PixImage.Load(((VolumeDataSource.Slices)info.Source).Item[index]);
                    // An image of another element type is converted through its generic ToPixImage
                    // method.
                    var typed = img as PixImage<T> ?? (PixImage<T>)img.GetType().GetMethod("ToPixImage").MakeGenericMethod(typeof(T)).Invoke(img, null);
                    data = typed.Data;
                }
            }
            catch (Exception e)
            {
                // On the reader thread this error is caught and logged as a warning; in a direct
                // read from take it reaches the caller.
                throw new VolumeReadError(e);
            }
            NativeVolume<T>.Using(new Volume<T>(data, SliceInfo()), FSharpFunc<NativeVolume<T>, Unit>.FromConverter(src => { src.CopyTo(dst); return null; }));
        }

        public override void ReadSlice<T1>(int index, NativeVolume<T1> dst)
        {
            var vol = take(index);
            // T1 must be T at runtime; otherwise the cast through object throws
            // InvalidCastException.
            NativeVolume<T>.Using(vol, FSharpFunc<NativeVolume<T>, Unit>.FromConverter(src => { src.CopyTo((NativeVolume<T>)(object)dst); return null; }));
        }

        public override void Release()
        {
            cancel.Cancel();
            raw?.Dispose();
        }
    }
}
