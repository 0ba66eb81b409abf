/*
 * Supplies F# function objects and shader helpers for a scene-graph viewer. The closures capture a
 * value (an effect builder, blend mode, depth test or transform) in their constructor for later
 * application. Invoke on the effect provider builds an effect list, and Invoke on the trafo
 * transform wraps a scene in a transform node. The Shader members are placeholders that FShade
 * turns into GLSL intrinsics or named uniform reads; called on the CPU, `layer` throws.
 */
using System.Runtime.CompilerServices;
using Aardvark.Base;
using Aardvark.Application;
using Aardvark.Rendering;
using Aardvark.SceneGraph;
using Silk.NET.Core;
using Aardvark.Service;
using OpenTK.Mathematics;
using Aardvark.UI;
using Aardvark.UI.Primitives;
using Aardvark.SceneGraph.Semantics;
using FShade;
using FSharp.Data.Adaptive;
using System.Text.Json;
using System.Collections.Concurrent;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Adaptify.FSharp.Core;
using Microsoft.FSharp.Quotations;

public static partial class TestViewerMain
{
    internal sealed class EffectListProvider : FSharpFunc<Unit, FSharpList<Effect>>
    {
        public Aardvark.UI.FShadeSceneGraph.SgEffectBuilder<object> Builder;

        internal EffectListProvider(Aardvark.UI.FShadeSceneGraph.SgEffectBuilder<object> builder)
        {
            Builder = builder;
        }

        /// <summary>
        /// The unit argument is ignored, so each call binds BrowserTextureFunc.Instance through the
        /// stored builder again, with a ReturnUnitThunk over the same builder as the continuation.
        /// </summary>
        public override FSharpList<Effect> Invoke(Unit unitVar)
        {
            return Builder.Bind<Program.Shader.Vertex, V4d>(BrowserTextureFunc.Instance, new ReturnUnitThunk(Builder));
        }
    }

    internal sealed partial class BlendModeSg : FSharpFunc<ISg, ISg>
    {
        public IAdaptiveValue<BlendMode> mode;

        internal BlendModeSg(IAdaptiveValue<BlendMode> mode)
        {
            this.mode = mode;
        }
    }

    internal sealed partial class DepthTestSg2 : FSharpFunc<ISg, ISg>
    {
        public IAdaptiveValue<DepthTest> test;

        internal DepthTestSg2(IAdaptiveValue<DepthTest> test)
        {
            this.test = test;
        }
    }

    internal sealed partial class ModelTrafoSg : FSharpFunc<ISg, ISg>
    {
        public Trafo3d Trafo;

        internal ModelTrafoSg(Trafo3d m)
        {
            Trafo = m;
        }
    }

    internal sealed partial class ViewTrafoSg : FSharpFunc<ISg, ISg>
    {
        public Trafo3d Trafo;

        internal ViewTrafoSg(Trafo3d m)
        {
            Trafo = m;
        }
    }

    internal sealed class TrafoSgTransform : FSharpFunc<ISg, ISg>
    {
        public Trafo3d Trafo;

        internal TrafoSgTransform(Trafo3d m)
        {
            Trafo = m;
        }

        public override ISg Invoke(ISg sg)
        {
            // Trafo is set only by the constructor, so every scene passed through this closure
            // gets the same transform.
            return Aardvark.SceneGraph.SgFSharp.Sg.transform(Trafo, sg);
        }
    }

    public static class DefaultSemantic
    {
        /// <summary>
        /// Each access calls Symbol.Create with the literal name instead of caching the result in a
        /// field.
        /// </summary>
        public static Symbol PickData => Symbol.Create("PickData");

        public static Symbol CustomId => Symbol.Create("CustomId");
    }

    public static partial class Shader
    {
        public static Sampler2d Sampler => App.Rendering.DiffuseSamplers.DiffuseSampler;

        public static Sampler2dArray stereo => App.Rendering.DiffuseSamplers.DiffuseSamplerArray;

        /// <summary>
        /// FShade emits gl_Layer wherever this method appears in shader code; the body runs only if
        /// it is called outside a shader.
        /// </summary>
        [GLSLIntrinsic("gl_Layer")]
        public static int layer()
        {
            string message = string.Format("[FShade] {0} can only be called in shaders", "gl_Layer");
            throw new FShade.Imperative.FShadeOnlyInShaderCodeException(message);
        }

        /// <summary>
        /// The counts mark a curried F# member, a scope group then an empty group; scope goes
        /// unused and the value comes from the uniform named "DisplayMode".
        /// </summary>
        [CompilationArgumentCounts(new int[] { 1, 0 })]
        public static TestViewer.DisplayMode DisplayModeUniform(UniformScope scope)
        {
            return UniformExtensions.op_Dynamic<TestViewer.DisplayMode>(UniformExtensions.uniform, "DisplayMode");
        }

        [CompilationArgumentCounts(new int[] { 1, 0 })]
        public static TestViewer.Scene SceneUniform(UniformScope scope)
        {
            // As above, the lookup is by the string "Scene", so it must match the uniform name the
            // renderer supplies.
            return UniformExtensions.op_Dynamic<TestViewer.Scene>(UniformExtensions.uniform, "Scene");
        }

        [CompilationArgumentCounts(new int[] { 1, 0 })]
        public static TestViewer.FadeBorder FadeBorderUniform(UniformScope scope)
        {
            return UniformExtensions.op_Dynamic<TestViewer.FadeBorder>(UniformExtensions.uniform, "FadeBorder");
        }
    }
}
