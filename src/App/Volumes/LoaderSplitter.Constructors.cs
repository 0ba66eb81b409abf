/*
 * Constructors of two LoaderSplitter classes that only store their arguments. One pairs a volume
 * store with its level-of-detail renderer. The other keeps what it needs to build render objects:
 * the volume node, scope, Vulkan device, model, view and projection trafos, layer count, and the
 * solid scene's colour and depth textures.
 */
using Aardvark.Base.Ag;
using Aardvark.Rendering;
using Aardvark.Volumes;
using Aardvark.Volumes.Implementation;
using FSharp.Data.Adaptive;
using Aardvark.Base;
using Microsoft.FSharp.Core;
using VolumeNode = Aardvark.Volumes.Sg.VolumeNode;

namespace App.Volumes
{
    internal static partial class LoaderSplitter
    {
        internal sealed partial class VolumeResourcesDisposable
        {
            internal VolumeResourcesDisposable(VolumeStore data, VolumeLodRenderer renderer)
            {
                this.data = data;
                this.renderer = renderer;
            }
        }

        internal sealed partial class VolumeRenderObjectSet
        {
            internal VolumeRenderObjectSet(VolumeNode node, Scope scope, Aardvark.Rendering.Vulkan.Device device, IAdaptiveValue<Trafo3d> model, IAdaptiveValue<Trafo3d> view, IAdaptiveValue<Trafo3d> proj,
                FSharpRef<int> layers, IAdaptiveResource<IBackendTexture> solidColor, IAdaptiveResource<IBackendTexture> solidDepth, VolumeStore data)
            {
                this.node = node;
                this.scope = scope;
                this.device = device;
                this.model = model;
                this.view = view;
                this.proj = proj;
                // layers is an F# ref cell, so this object sees later changes made through the
                // same cell.
                this.layers = layers;
                this.solidColor = solidColor;
                this.solidDepth = solidDepth;
                this.data = data;
            }
        }
    }
}
