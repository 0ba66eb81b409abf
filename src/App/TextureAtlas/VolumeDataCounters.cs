using System;
using System.Collections.Concurrent;
using Aardvark.Base;
using Aardvark.Volumes;
using FSharp.Data.Adaptive;
using Microsoft.FSharp.Core;

namespace App.TextureAtlas
{
    /// <summary>
    /// Live-volume counters (instances and bytes, read through VolumeDataDiagnostic) and the closures
    /// of VolumeData: lerp factory, crop failure, slice readers and the proc that opens a volume.
    /// </summary>
    internal static class VolumeDataCounters
    {
        /// <summary>Number of volumes whose native memory is allocated.</summary>
        internal static readonly FSharpRef<int> volumeDataInstances = new FSharpRef<int>(0);

        /// <summary>Bytes of native memory held by volumes.</summary>
        internal static readonly FSharpRef<long> bytesAllocated = new FSharpRef<long>(0L);

        [Serializable]
        internal sealed class LerpFactory<a> : FSharpFunc<Unit, FSharpFunc<double, FSharpFunc<a, FSharpFunc<a, a>>>>
        {
            internal static readonly LerpFactory<a> Instance = new LerpFactory<a>();
            public override FSharpFunc<double, FSharpFunc<a, FSharpFunc<a, a>>> Invoke(Unit unitVar) => VolumeStoreUtils.Lerp<a>.lerp;
        }

        /// <summary>Applies the failing formatter to the volume size, offset and crop size.</summary>
        [Serializable]
        internal sealed class CropErrorReporter : FSharpFunc<V3i, FSharpFunc<V3i, FSharpFunc<V3i, Unit>>>
        {
            public FSharpFunc<V3i, FSharpFunc<V3i, FSharpFunc<V3i, Unit>>> fail;
            internal CropErrorReporter(FSharpFunc<V3i, FSharpFunc<V3i, FSharpFunc<V3i, Unit>>> fail) { this.fail = fail; }
            public override FSharpFunc<V3i, FSharpFunc<V3i, Unit>> Invoke(V3i size) => fail.Invoke(size);
        }

        /// <summary>Copies the slice at x (y by z, all channels) into the image volume.</summary>
        [Serializable]
        internal sealed class SliceXReader<a> : FSharpFunc<NativeVolume<a>, Unit>
        {
            public VolumeData<a> vol;
            public int x;
            internal SliceXReader(VolumeData<a> vol, int x) { this.vol = vol; this.x = x; }
            public override Unit Invoke(NativeVolume<a> dst)
            {
                var t = vol.tensor;
                var d = t.Info.Delta;
                var src = new NativeVolume<a>(t.Address, new Aardvark.Base.VolumeInfo(t.Info.Index(x, 0, 0, 0), new V3l(t.SY, t.SZ, t.SW), new V3l(d.Y, d.Z, d.W)));
                VolumeStoreUtils.NativeVolume.copyFast(src, dst);
                return null;
            }
        }

        /// <summary>Copies the slice at y (x by z, all channels) into the image volume.</summary>
        [Serializable]
        internal sealed class SliceYReader<a> : FSharpFunc<NativeVolume<a>, Unit>
        {
            public VolumeData<a> vol;
            public int y;
            internal SliceYReader(VolumeData<a> vol, int y) { this.vol = vol; this.y = y; }
            public override Unit Invoke(NativeVolume<a> dst)
            {
                var t = vol.tensor;
                var d = t.Info.Delta;
                var src = new NativeVolume<a>(t.Address, new Aardvark.Base.VolumeInfo(t.Info.Index(0, y, 0, 0), new V3l(t.SX, t.SZ, t.SW), new V3l(d.X, d.Z, d.W)));
                VolumeStoreUtils.NativeVolume.copyFast(src, dst);
                return null;
            }
        }

        /// <summary>Copies the slice at z (x by y, all channels) into the image volume.</summary>
        [Serializable]
        internal sealed class SliceZReader<a> : FSharpFunc<NativeVolume<a>, Unit>
        {
            public VolumeData<a> vol;
            public int z;
            internal SliceZReader(VolumeData<a> vol, int z) { this.vol = vol; this.z = z; }
            public override Unit Invoke(NativeVolume<a> dst)
            {
                var t = vol.tensor;
                var d = t.Info.Delta;
                var src = new NativeVolume<a>(t.Address, new Aardvark.Base.VolumeInfo(t.Info.Index(0, 0, z, 0), new V3l(t.SX, t.SY, t.SW), new V3l(d.X, d.Y, d.W)));
                VolumeStoreUtils.NativeVolume.copyFast(src, dst);
                return null;
            }
        }

        /// <summary>
        /// Opens the volume on a new thread when the list runs; the list yields a progress message
        /// per slice read (when progress is given), then fin of the volume, or error of the failure.
        /// </summary>
        [Serializable]
        internal sealed class VolumeOpener2<a, msg> : FSharpFunc<Unit, ProcList<msg, Unit>>
        {
            public Aardvark.Volumes.VolumeInfo info;
            public FSharpFunc<VolumeData, object> fin;
            public FSharpOption<FSharpFunc<double, object>> progress;
            public FSharpFunc<Exception, object> error;

            internal VolumeOpener2(Aardvark.Volumes.VolumeInfo info, FSharpFunc<VolumeData, object> fin, FSharpOption<FSharpFunc<double, object>> progress, FSharpFunc<Exception, object> error)
            {
                this.info = info;
                this.fin = fin;
                this.progress = progress;
                this.error = error;
            }

            public override ProcList<msg, Unit> Invoke(Unit unitVar)
            {
                var queue = new BlockingCollection<Tuple<bool, msg>>();
                var thread = new System.Threading.Thread(() =>
                {
                    try
                    {
                        Action<double> report = null;
                        if (progress != null) report = p => queue.Add(Tuple.Create(false, (msg)progress.Value.Invoke(p)));
                        var data = VolumeData.openWithProgress<a>(info, report);
                        queue.Add(Tuple.Create(true, (msg)fin.Invoke(data)));
                    }
                    catch (Exception e)
                    {
                        queue.Add(Tuple.Create(true, (msg)error.Invoke(e)));
                    }
                }) { IsBackground = true };
                thread.Start();
                return Next(queue);
            }

            static ProcList<msg, Unit> Next(BlockingCollection<Tuple<bool, msg>> queue) =>
                ProcListModule.delay(FSharpFunc<Unit, ProcList<msg, Unit>>.FromConverter(_ =>
                {
                    var item = queue.Take();
                    var rest = item.Item1 ? ProcList<msg, Unit>.Empty : Next(queue);
                    return new ProcList<msg, Unit>(Proc.Create<ProcListValue<msg, Unit>, Unit>(ProcListValue<msg, Unit>.NewCons(item.Item2, rest)));
                }));
        }
    }
}
