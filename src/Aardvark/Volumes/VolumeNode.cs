/*
 * Defines a scene-graph node that draws a volume from an adaptive store over an opaque solid
 * scene, and the rule that turns the node into render objects. The rule first renders the solid
 * scene offscreen. It clears to the node's clear colour, then draws the solid scene, into colour
 * and depth texture arrays that follow the viewport size and the signature's layer count. The
 * resulting colour and depth textures go to a factory, together with the scope's model, view and
 * projection transforms. The factory builds the volume render objects, and the set is rebuilt
 * whenever the store value changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Aardvark.Base;
using Aardvark.Base.Ag;
using Aardvark.Rendering;
using Aardvark.SceneGraph;
using Aardvark.SceneGraph.Semantics;
using App.Volumes;
using FSharp.Data.Adaptive;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Aardvark.Volumes
{
    [CompilationMapping(SourceConstructFlags.Module)]
    public static partial class Sg
    {
        /// <summary>
        /// The volume of the store (none: nothing), rendered with level of detail in front of the
        /// solid scene, which is drawn first into textures of the signature's formats cleared to
        /// clear.
        /// </summary>
        public sealed class VolumeNode : ISg
        {
            /// <summary>
            /// The rule reads this with Value, so a node rendered without a signature fails at its
            /// first step.
            /// </summary>
            internal FSharpOption<IFramebufferSignature> signatureValue;
            /// <summary>
            /// Each change of this adaptive value makes the rule build a new set of volume render
            /// objects through the bind at the end of RenderObjects.
            /// </summary>
            internal IAdaptiveValue<FSharpOption<VolumeStoreInfo>> storeValue;
            internal ISg solidValue;
            internal IAdaptiveValue<C4f> clearValue;
            internal VolumeLodConfig configValue;

            public FSharpOption<IFramebufferSignature> signature => signatureValue;
            public IAdaptiveValue<FSharpOption<VolumeStoreInfo>> store => storeValue;
            public ISg solid => solidValue;
            public IAdaptiveValue<C4f> clear => clearValue;
            public VolumeLodConfig config => configValue;

            /// <summary>
            /// Stores the arguments as given; nothing is checked until RenderObjects runs.
            /// </summary>
            public VolumeNode(FSharpOption<IFramebufferSignature> signature, IAdaptiveValue<FSharpOption<VolumeStoreInfo>> store, ISg solid, IAdaptiveValue<C4f> clear, VolumeLodConfig config)
            {
                this.signatureValue = signature;
                this.storeValue = store;
                this.solidValue = solid;
                this.clearValue = clear;
                this.configValue = config;
            }
        }

        /// <summary>
        /// RenderObjects is evaluated with the node and the scope it sits in, so the transforms and
        /// viewport size come from the surrounding scene graph.
        /// </summary>
        [Rule]
        public sealed class VolumeNodeSemantics
        {
            /// <summary>
            /// Renders the solid scene at the viewport size (the scope's "ViewportSize") into a
            /// colour and a depth texture with the signature's layers, and gives the render objects
            /// of a renderer for the store that is open at the moment (a new one each time the
            /// store changes).
            /// </summary>
            public IAdaptiveHashSet<IRenderObject> RenderObjects(VolumeNode node, Scope scope)
            {
                var signature = node.signature.Value;
                // Cast to the Vulkan runtime because its Device is passed to the render-object
                // factory; a signature from any other runtime type throws InvalidCastException
                // here.
                var runtime = (Aardvark.Rendering.Vulkan.Runtime)signature.Runtime;
                // One shared ref cell holds the layer count, so the colour texture, the depth
                // texture and the factory all see the same value.
                var layers = new FSharpRef<int>(signature.LayerCount);
                // Takes the first scope uniform provider that ViewportSizeLookup picks; Value
                // fails when no provider answers, so the node needs a viewport size in scope.
                var size = AValModule.map(LoaderSplitter.ClampToOneV2i.Instance, ListModule.TryPick(new LoaderSplitter.ViewportSizeLookup(scope), scope.Uniforms()).Value);

                // First throws when the signature has no Colors attachment; the colour texture
                // copies that attachment's format so the framebuffer matches the signature.
                var colorFormat = signature.ColorAttachments.Values.First(a => a.Item1 == DefaultSemantic.Colors).Item2;
                // Both textures have one mip level and the signature's sample and layer counts,
                // and they are resized whenever size changes.
                var color = runtime.CreateTexture2DArray(size, colorFormat, 1, signature.Samples, layers.contents);
                // DepthStencilAttachment.Value requires the signature to declare a depth
                // attachment.
                var depth = runtime.CreateTexture2DArray(size, signature.DepthStencilAttachment.Value, 1, signature.Samples, layers.contents);
                // Attaches level 0 of each texture; because the outputs are mapped from the
                // adaptive textures, a resized texture yields a new output view.
                var framebuffer = runtime.CreateFramebuffer(signature, new[]
                {
                    new KeyValuePair<Symbol, IAdaptiveValue<IFramebufferOutput>>(DefaultSemantic.Colors,
                        AValModule.map(FuncConvert.FromFunc<IBackendTexture, IFramebufferOutput>(t => t.GetOutputView(TextureAspect.Color, 0, null, null)), color)),
                    new KeyValuePair<Symbol, IAdaptiveValue<IFramebufferOutput>>(DefaultSemantic.DepthStencil,
                        AValModule.map(FuncConvert.FromFunc<IBackendTexture, IFramebufferOutput>(t => t.GetOutputView(TextureAspect.DepthStencil, 0, null, null)), depth)),
                });
                // The clear must come before the solid render, so that each frame starts from the
                // node's clear colour rather than the previous frame.
                var task = RenderTaskModule.ofList(new[]
                {
                    runtime.CompileClear(signature, AValModule.map(LoaderSplitter.ClearValuesFactory.Instance, node.clear)),
                    runtime.CompileRender(signature, node.solid),
                });
                var rendered = RenderTaskModule.renderTo(task, framebuffer);
                // Both selectors depend on rendered, so reading solidColor or solidDepth makes the
                // solid pass run first.
                var solidColor = AdaptiveResource.map(new LoaderSplitter.ColorTextureSelector(color), rendered);
                var solidDepth = AdaptiveResource.map(new LoaderSplitter.DepthTextureSelector(depth), rendered);

                // The bind makes a new render-object set from the factory for each store value and
                // drops the set built for the previous one.
                return ASetModule.bind(
                    new LoaderSplitter.VolumeRenderObjectSetFactory(node, scope, runtime.Device, scope.ModelTrafo(), scope.ViewTrafo(), scope.ProjTrafo(), layers, solidColor, solidDepth),
                    node.store);
            }
        }
    }
}
