using System;
using System.Collections.Generic;
using Aardvark.Base;
using Aardvark.Rendering;
using Aardvark.Rendering.Vulkan;

namespace Aardvark.Volumes
{
    /// <summary>
    /// The brick atlas: textureCount 3D textures of textureDim texels, each cut into a grid of
    /// equal slots that hold one brick with its border. A slot number counts the slots of texture
    /// 0 first (x fastest), then those of texture 1, and so on.
    /// </summary>
    public sealed class BrickStore
    {
        internal Device device;
        internal Image[] textures;
        internal Image dummyImage;
        internal V3i textureDim;
        internal int textureCount;
        internal int brickCountPerTexture;
        internal V3i slotsPerAxis;
        internal V3i slotSize;
        internal Stack<uint> free;

        public BrickStore(Device device, TextureFormat format, V3i slotSize, int textureCount, V3i slotsPerAxis)
        {
            this.device = device;
            this.slotSize = slotSize;
            this.textureCount = textureCount;
            this.slotsPerAxis = slotsPerAxis;
            this.brickCountPerTexture = slotsPerAxis.X * slotsPerAxis.Y * slotsPerAxis.Z;
            this.textureDim = slotSize * slotsPerAxis;
            this.textures = new Image[textureCount];
            for (var i = 0; i < textureCount; i++)
                textures[i] = device.CreateImage(textureDim, 1, 1, 1, TextureDimension.Texture3D, format);
            // Bound to the sampler slots that no atlas texture fills.
            this.dummyImage = device.CreateImage(V3i.III, 1, 1, 1, TextureDimension.Texture3D, format);
            // Popped from the top, so slot 0 is handed out first.
            this.free = new Stack<uint>();
            for (var s = textureCount * brickCountPerTexture - 1; s >= 0; s--) free.Push((uint)s);
        }

        /// <summary>Takes a free slot; throws when every slot is in use.</summary>
        internal uint Alloc()
        {
            lock (free)
            {
                if (free.Count == 0) throw new InvalidOperationException("[BrickStore] all " + textureCount * brickCountPerTexture + " slots are in use");
                return free.Pop();
            }
        }

        public void Free(uint slot)
        {
            lock (free) free.Push(slot);
        }

        /// <summary>The first texel of the slot (XYZ) and the texture that holds it (W).</summary>
        internal V4i GetSlotOrigin(uint slot)
        {
            var texture = (int)(slot / (uint)brickCountPerTexture);
            var i = (int)(slot % (uint)brickCountPerTexture);
            var cell = new V3i(i % slotsPerAxis.X, (i / slotsPerAxis.X) % slotsPerAxis.Y, i / (slotsPerAxis.X * slotsPerAxis.Y));
            return new V4i(cell * slotSize, texture);
        }

        /// <summary>Copies a brick (with its border, slotSize voxels) into the slot.</summary>
        internal void Upload(uint slot, VolumeData brick)
        {
            var origin = GetSlotOrigin(slot);
            device.Runtime.Upload(textures[origin.W], 0, 0, origin.XYZ, brick);
        }
    }
}
