/*
 * Wraps a slice read of a volume as an F# function, one class per axis, each copying slice 0 into
 * an image given at construction. Each reader takes ownership of the VolumeData passed to Invoke
 * and disposes it in a finally block, so the volume is released whether the read succeeds or
 * throws. The volume can't be used after the call, while the image keeps the copied pixels.
 */
using System;
using Aardvark.Base;
using Aardvark.Volumes;
using Microsoft.FSharp.Core;

namespace App.TextureAtlas
{
    internal static class SliceReaders
    {
        [Serializable]
        internal sealed class SliceXReader : FSharpFunc<VolumeData, Unit>
        {
            /// <summary>
            /// Filled in place, and still holds the pixels after the volume is disposed.
            /// </summary>
            public PixImage dst;

            [System.Diagnostics.DebuggerNonUserCode]
            internal SliceXReader(PixImage dst)
            {
                this.dst = dst;
            }

            public override Unit Invoke(VolumeData vol)
            {
                // The finally block frees the volume even when ReadSliceX throws, before the
                // exception leaves this call.
                try
                {
                    vol.ReadSliceX(0, dst);
                }
                finally
                {
                    vol.Dispose(disposing: true);
                }
                // null is the F# unit value.
                return null;
            }
        }

        [Serializable]
        internal sealed class SliceYReader : FSharpFunc<VolumeData, Unit>
        {
            public PixImage dst;

            [System.Diagnostics.DebuggerNonUserCode]
            internal SliceYReader(PixImage dst)
            {
                this.dst = dst;
            }

            public override Unit Invoke(VolumeData vol)
            {
                try
                {
                    vol.ReadSliceY(0, dst);
                }
                finally
                {
                    // Disposal happens on every call, so a caller must not pass a volume it still
                    // needs.
                    vol.Dispose(disposing: true);
                }
                return null;
            }
        }

        [Serializable]
        internal sealed class SliceZReader : FSharpFunc<VolumeData, Unit>
        {
            public PixImage dst;

            [System.Diagnostics.DebuggerNonUserCode]
            internal SliceZReader(PixImage dst)
            {
                this.dst = dst;
            }

            public override Unit Invoke(VolumeData vol)
            {
                try
                {
                    // Slice index 0 is fixed here; only the axis differs between the three
                    // readers.
                    vol.ReadSliceZ(0, dst);
                }
                finally
                {
                    vol.Dispose(disposing: true);
                }
                return null;
            }
        }
    }
}
