/*
 * Builds the starting state and app object for an Aardvark.UI viewer in a static constructor, and
 * defines F# function objects that connect a plain Model to its AdaptiveModel. The app receives an
 * Unpersist pair (create an adaptive model, then update it in place), an initial value, a thread
 * pool provider, an update function and a view function. The binding closures read the stored
 * value, wrap a Model in a new AdaptiveModel, or push a new Model into an existing one.
 */
using System;
using Aardvark.Base;
using Velvilio.Volumes.Api;
using FSharp.Data.Adaptive;
using Microsoft.FSharp.Core;
using TestViewer;

namespace App.Rendering
{
    internal static class AppHost
    {
        internal static FSharpOption<IDisposable> OptionalDisposable;

        internal static readonly Model InitialModel;

        internal static readonly Aardvark.UI.App<Model, AdaptiveModel, TestViewerApp.Message> ViewerApp;

        internal static int StartCount;

        static AppHost()
        {
            OptionalDisposable = null;

            // The viewer starts with a cube scene in stereo perspective, no cursor position and an
            // empty annotation list.
            InitialModel = new Model(
                camera: OrbitController.initial,
                scene: Scene.Cube,
                cursorKind: CursorKind.ReprojectWorld,
                readback: Readback.Center,
                displayMode: DisplayMode.Stereo,
                cameraMode: FovMode.Perspective,
                eyeSeparation: 0.01,
                systemCursor: SystemCursor.Hide,
                cursorStyle: CursorStyle.Sphere,
                fadeBorder: FadeBorder.NoFading,
                cursor: null,
                annotations: IndexList<V3d>.Empty
            );

            ViewerApp = new Aardvark.UI.App<Model, AdaptiveModel, TestViewerApp.Message>(
                new Adaptify.Unpersist<Model, AdaptiveModel>(
                    TestViewerApp.AdaptiveModelFactory.Instance,
                    TestViewerApp.AdaptiveModelUpdater.Instance),
                TestViewerApp.initial,
                TestViewerApp.EmptyThreadPoolProvider.Instance,
                TestViewerApp.ModelUpdateFunction.Instance,
                TestViewerApp.ViewFunction.Instance
            );
        }
    }
}

namespace ViewerHost.Bindings
{
    internal static class ModelBindings
    {
        [Serializable]
        internal sealed class AdaptiveModelGetter : FSharpFunc<AdaptiveToken, Model>
        {
            public AdaptiveModel @this;

            public override Model Invoke(AdaptiveToken token)
            {
                return @this.__value;
            }
        }

        [Serializable]
        internal sealed class ModelToAdaptive : FSharpFunc<Model, AdaptiveModel>
        {
            internal ModelToAdaptive()
            {
            }

            public override AdaptiveModel Invoke(Model value)
            {
                return new AdaptiveModel(value);
            }

            /// <summary>
            /// One shared instance is enough because the closure keeps no state.
            /// </summary>
            internal static readonly ModelToAdaptive Instance = new ModelToAdaptive();
        }

        [Serializable]
        internal sealed class AdaptiveModelUpdater : OptimizedClosures.FSharpFunc<AdaptiveModel, Model, Unit>
        {
            internal AdaptiveModelUpdater()
            {
            }

            /// <summary>
            /// Changes the given adaptive model in place rather than building a new one, then
            /// returns null, which is how F# represents unit.
            /// </summary>
            public override Unit Invoke(AdaptiveModel adaptive, Model value)
            {
                adaptive.Update(value);
                return null;
            }

            internal static readonly AdaptiveModelUpdater Instance = new AdaptiveModelUpdater();
        }
    }
}
