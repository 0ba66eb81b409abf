/*
 * Turns gamepad stick input into camera-update functions that the adaptive system re-evaluates as
 * time advances. Each stick value is mapped to an AdaptiveFunc over CameraView. A centered stick
 * gives the identity; any other value gives a closure that withLast wires to the time value, so it
 * receives the previous and current time and moves or turns the camera by the elapsed seconds.
 * controlPad chains one pad's move, look and up/down functions, and allPads chains the results of
 * every pad in the map. The shared speed cell scales translation only, while the look rate is
 * fixed.
 */
using System;
using Aardvark.Base;
using Aardvark.Application;
using Aardvark.Rendering;
using FSharp.Data.Adaptive;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;

public static partial class Program
{
    public static partial class CameraController
    {
        /// <summary>
        /// Offsets the camera in its own plane: X moves along Right and Y moves against Forward.
        /// The offset is scaled by elapsed seconds and by speed, so the rate of motion does not
        /// depend on frame rate. Example: p = (0, -1), dt = 0.5 s and speed = 2 give 1.0 * Forward,
        /// one unit ahead. The DateTime argument is not used.
        /// </summary>
        internal static CameraView MoveCamera(ChangeableValue<double> speed, Aardvark.Base.V2d p, DateTime _arg1, TimeSpan dt, CameraView cam)
        {
            Aardvark.Base.V3d V3d = ((p.X * cam.Right) - (p.Y * cam.Forward));
            Aardvark.Base.V3d V3d1 = dt.TotalSeconds * V3d * speed.Value;
            // Only the location changes here; the orientation is left as it was.
            return cam.WithLocation(cam.Location + V3d1);
        }

        /// <summary>
        /// Re-maps whenever the left stick value changes. The mapped function itself follows the
        /// time value only while the stick is off center.
        /// </summary>
        public static IAdaptiveValue<AdaptiveFunc<CameraView>> controlPadMove(ChangeableValue<double> speed, IAdaptiveValue<DateTime> time, XBoxController pad)
        {
            // A fresh ControlPadMoveFunc captures the shared speed cell and time value for every
            // mapping.
            return AValModule.map<Aardvark.Base.V2d, AdaptiveFunc<CameraView>>(new Program.CameraController.ControlPadMoveFunc(speed, time), pad.LeftStick);
        }

        /// <summary>
        /// Turns the forward direction by angles proportional to elapsed time, at -2 radians per
        /// second per unit of stick deflection. Example: p = (1, 0) and dt = 0.1 s give a rotation
        /// of -0.2 around Sky and none around Right.
        /// </summary>
        internal static CameraView LookCamera(Aardvark.Base.V2d p, DateTime _arg1, TimeSpan dt, CameraView cam)
        {
            Aardvark.Base.V2d V2d = new Aardvark.Base.V2d((dt.TotalSeconds * p.X * -2.0), (dt.TotalSeconds * p.Y * -2.0));
            // In this product the Sky rotation acts on the vector first and the Right rotation
            // second. Both axes are taken from the camera as it was before this turn.
            Aardvark.Base.M44d m44d = Aardvark.Base.M44d.Rotation(cam.Right, V2d.Y) * Aardvark.Base.M44d.Rotation(cam.Sky, V2d.X);
            // Normalizing keeps Forward at unit length, so rounding error from repeated small
            // rotations does not build up into a scale.
            return cam.WithForward(Aardvark.Base.Mat.TransformDir(m44d, cam.Forward).Normalized);
        }

        public static IAdaptiveValue<AdaptiveFunc<CameraView>> controlPadLook(IAdaptiveValue<DateTime> time, XBoxController pad)
        {
            // Unlike the move variants, look takes no speed value, so its rate cannot be changed
            // at run time.
            return AValModule.map<Aardvark.Base.V2d, AdaptiveFunc<CameraView>>(new Program.CameraController.ControlPadLookFunc(time), pad.RightStick);
        }

        /// <summary>
        /// Vertical counterpart of MoveCamera: it moves along Sky by v, scaled by elapsed seconds
        /// and speed. Example: v = -1, dt = 0.25 s and speed = 4 move one unit against Sky.
        /// </summary>
        internal static CameraView UpDownCamera(ChangeableValue<double> speed, double v, DateTime _arg1, TimeSpan dt, CameraView cam)
        {
            Aardvark.Base.V3d V3d = v * cam.Sky;
            Aardvark.Base.V3d V3d1 = dt.TotalSeconds * V3d * speed.Value;
            return cam.WithLocation(cam.Location + V3d1);
        }

        public static IAdaptiveValue<AdaptiveFunc<CameraView>> controlPad(ChangeableValue<double> speed, IAdaptiveValue<DateTime> time, XBoxController pad)
        {
            // map3 rebuilds the combined function whenever any of the three sources changes.
            // CombineCameraFuncs runs move, then look, then up/down, so the translation uses the
            // forward direction from before this step's rotation.
            return AValModule.map3<AdaptiveFunc<CameraView>, AdaptiveFunc<CameraView>, AdaptiveFunc<CameraView>, AdaptiveFunc<CameraView>>(Program.CameraController.CombineThreeFuncs.Instance, controlPadMove(speed, time, pad), controlPadLook(time, pad), controlPadUpDown(speed, time, pad));
        }

        public static IAdaptiveValue<AdaptiveFunc<CameraView>> allPads(ChangeableValue<double> speed, IAdaptiveValue<DateTime> time, IAdaptiveHashMap<int, XBoxController> pads)
        {
            // Rebuilds the whole list of controllers whenever the pad map changes, instead of
            // patching it.
            return AValModule.map<FSharpHashMap<int, XBoxController>, AdaptiveFunc<CameraView>>(new Program.CameraController.AllPadsFunc(speed, time), pads.Content);
        }

        /// <summary>
        /// Closure for the move step. It holds the speed cell and the stick value captured when the
        /// stick last changed, and it is invoked with the previous time, the current time and the
        /// camera.
        /// </summary>
        [Serializable]
        internal sealed class MoveClosure : OptimizedClosures.FSharpFunc<DateTime, DateTime, CameraView, CameraView>
        {
            public ChangeableValue<double> speed;

            public Aardvark.Base.V2d p;

            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal MoveClosure(ChangeableValue<double> speed, Aardvark.Base.V2d p)
            {
                this.speed = speed;
                this.p = p;
            }

            /// <summary>
            /// o is the previous time and n the current one, so n - o is the interval since the
            /// last evaluation.
            /// </summary>
            public override CameraView Invoke(DateTime o, DateTime n, CameraView a)
            {
                return Program.CameraController.MoveCamera(speed, p, o, n - o, a);
            }
        }

        /// <summary>
        /// Maps a left-stick value to a camera function. A new MoveClosure is created for each
        /// non-zero stick value.
        /// </summary>
        [Serializable]
        internal sealed class ControlPadMoveFunc : FSharpFunc<Aardvark.Base.V2d, AdaptiveFunc<CameraView>>
        {
            public ChangeableValue<double> speed;

            public IAdaptiveValue<DateTime> time;

            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal ControlPadMoveFunc(ChangeableValue<double> speed, IAdaptiveValue<DateTime> time)
            {
                this.speed = speed;
                this.time = time;
            }

            public override AdaptiveFunc<CameraView> Invoke(Aardvark.Base.V2d p)
            {
                Aardvark.Base.V2d objTemp = Aardvark.Base.V2d.Zero;

                // Uses F# generic equality against V2d.Zero, so only an exactly centered stick
                // gives the identity; a stick resting slightly off center still moves the camera.
                // The identity branch never touches time, so a centered stick produces a function
                // that does not read the clock.
                if (!LanguagePrimitives.HashCompare.GenericEqualityIntrinsic(p, objTemp))
                {
                    // withLast gives the closure the previous and the current value of time,
                    // together with the camera it is applied to.
                    return Aardvark.Application.AVal.withLast<DateTime, CameraView>(new Program.CameraController.MoveClosure(speed, p), time);
                }
                else
                {
                    return AdaptiveFunc<CameraView>.Identity;
                }
            }
        }

        /// <summary>
        /// Look counterpart of MoveClosure. It carries only the stick value, because look speed is
        /// fixed.
        /// </summary>
        [Serializable]
        internal sealed class LookClosure : OptimizedClosures.FSharpFunc<DateTime, DateTime, CameraView, CameraView>
        {
            public Aardvark.Base.V2d p;

            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal LookClosure(Aardvark.Base.V2d p)
            {
                this.p = p;
            }

            public override CameraView Invoke(DateTime o, DateTime n, CameraView a)
            {
                return Program.CameraController.LookCamera(p, o, n - o, a);
            }
        }

        [Serializable]
        internal sealed class ControlPadLookFunc : FSharpFunc<Aardvark.Base.V2d, AdaptiveFunc<CameraView>>
        {
            public IAdaptiveValue<DateTime> time;

            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal ControlPadLookFunc(IAdaptiveValue<DateTime> time)
            {
                this.time = time;
            }

            public override AdaptiveFunc<CameraView> Invoke(Aardvark.Base.V2d p)
            {
                Aardvark.Base.V2d objTemp = Aardvark.Base.V2d.Zero;

                // Same zero test as the move path: a centered right stick yields the identity.
                if (!LanguagePrimitives.HashCompare.GenericEqualityIntrinsic(p, objTemp))
                {
                    return Aardvark.Application.AVal.withLast<DateTime, CameraView>(new Program.CameraController.LookClosure(p), time);
                }
                else
                {
                    return AdaptiveFunc<CameraView>.Identity;
                }
            }
        }

        [Serializable]
        internal sealed partial class UpDownClosure : OptimizedClosures.FSharpFunc<DateTime, DateTime, CameraView, CameraView>
        {
            /// <summary>
            /// This is the same speed cell that controlPad hands to the move path, so one setting
            /// scales both horizontal and vertical movement.
            /// </summary>
            public ChangeableValue<double> speed;

            /// <summary>
            /// Vertical input value captured when this closure is built.
            /// </summary>
            public double v;

            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal UpDownClosure(ChangeableValue<double> speed, double v)
            {
                this.speed = speed;
                this.v = v;
            }
        }

        [Serializable]
        internal sealed partial class UpDownFunc : OptimizedClosures.FSharpFunc<double, double, AdaptiveFunc<CameraView>>
        {
            public ChangeableValue<double> speed;

            public IAdaptiveValue<DateTime> time;

            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal UpDownFunc(ChangeableValue<double> speed, IAdaptiveValue<DateTime> time)
            {
                this.speed = speed;
                this.time = time;
            }
        }

        /// <summary>
        /// Sequential composition of three camera functions under one adaptive token.
        /// </summary>
        [Serializable]
        internal sealed class CombineCameraFuncs : OptimizedClosures.FSharpFunc<AdaptiveToken, CameraView, CameraView>
        {
            public AdaptiveFunc<CameraView> a;

            public AdaptiveFunc<CameraView> b;

            public AdaptiveFunc<CameraView> c;

            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal CombineCameraFuncs(AdaptiveFunc<CameraView> a, AdaptiveFunc<CameraView> b, AdaptiveFunc<CameraView> c)
            {
                this.a = a;
                this.b = b;
                this.c = c;
            }

            /// <summary>
            /// Runs a on the incoming camera, passes its result to b, and passes b's result to c.
            /// All three runs use the same token, so their dependencies are tracked by the same
            /// caller.
            /// </summary>
            public override CameraView Invoke(AdaptiveToken t, CameraView cam)
            {
                CameraView value;
                AdaptiveFunc<CameraView> value2 = c;
                AdaptiveToken t2 = t;

                AdaptiveFunc<CameraView> value3 = b;
                AdaptiveFunc<CameraView> value5 = a;
                AdaptiveToken t3 = t;
                CameraView cam2 = cam;
                CameraView cam3 = value5.Run(t3, cam2);
                CameraView cam4;
                AdaptiveToken t4 = t;
                cam4 = cam3;
                CameraView cam5 = value3.Run(t4, cam4);
                value = cam5;
                CameraView cam6 = value2.Run(t2, value);
                return cam6;
            }
        }

        /// <summary>
        /// Stateless combiner handed to map3. The shared Instance is reused on every call, so no
        /// combiner is allocated.
        /// </summary>
        [Serializable]
        internal sealed class CombineThreeFuncs : OptimizedClosures.FSharpFunc<AdaptiveFunc<CameraView>, AdaptiveFunc<CameraView>, AdaptiveFunc<CameraView>, AdaptiveFunc<CameraView>>
        {
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal CombineThreeFuncs()
            {
            }

            public override AdaptiveFunc<CameraView> Invoke(AdaptiveFunc<CameraView> a, AdaptiveFunc<CameraView> b, AdaptiveFunc<CameraView> c)
            {
                return new AdaptiveFunc<CameraView>(new Program.CameraController.CombineCameraFuncs(a, b, c));
            }

            internal static readonly Program.CameraController.CombineThreeFuncs Instance = new Program.CameraController.CombineThreeFuncs();
        }

        /// <summary>
        /// Adapter that lets Seq.map build the combined controller of each pad with the shared
        /// speed and time.
        /// </summary>
        [Serializable]
        internal sealed class ControlPadFunc : FSharpFunc<XBoxController, IAdaptiveValue<AdaptiveFunc<CameraView>>>
        {
            public ChangeableValue<double> speed;

            public IAdaptiveValue<DateTime> time;

            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal ControlPadFunc(ChangeableValue<double> speed, IAdaptiveValue<DateTime> time)
            {
                this.speed = speed;
                this.time = time;
            }

            public override IAdaptiveValue<AdaptiveFunc<CameraView>> Invoke(XBoxController pad)
            {
                return Program.CameraController.controlPad(speed, time, pad);
            }
        }

        /// <summary>
        /// Passes a camera through every pad's current function in array order.
        /// </summary>
        [Serializable]
        internal sealed class ApplyControllers : OptimizedClosures.FSharpFunc<AdaptiveToken, CameraView, CameraView>
        {
            public IAdaptiveValue<AdaptiveFunc<CameraView>>[] controllers;

            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal ApplyControllers(IAdaptiveValue<AdaptiveFunc<CameraView>>[] controllers)
            {
                this.controllers = controllers;
            }

            /// <summary>
            /// An empty array returns the camera unchanged. Each controller's function is read with
            /// the same token just before it runs, so a change in any pad's function invalidates
            /// the result.
            /// </summary>
            public override CameraView Invoke(AdaptiveToken t, CameraView cam)
            {
                CameraView cam2 = cam;
                int i = 0;

                while (i < controllers.Length)
                {
                    IAdaptiveValue<AdaptiveFunc<CameraView>> value = controllers[i];
                    i = i + 1;
                    AdaptiveFunc<CameraView> value5 = value.GetValue(t);
                    AdaptiveToken t2 = t;
                    cam2 = value5.Run(t2, cam2);
                }

                return cam2;
            }
        }

        [Serializable]
        internal sealed class AllPadsFunc : FSharpFunc<FSharpHashMap<int, XBoxController>, AdaptiveFunc<CameraView>>
        {
            public ChangeableValue<double> speed;

            public IAdaptiveValue<DateTime> time;

            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal AllPadsFunc(ChangeableValue<double> speed, IAdaptiveValue<DateTime> time)
            {
                this.speed = speed;
                this.time = time;
            }

            public override AdaptiveFunc<CameraView> Invoke(FSharpHashMap<int, XBoxController> pads)
            {
                // ToArray materializes the adaptive values once per snapshot, so ApplyControllers
                // walks a fixed list. The order follows the value sequence of the hash map.
                IAdaptiveValue<AdaptiveFunc<CameraView>>[] a = SeqModule.ToArray(SeqModule.Map(new Program.CameraController.ControlPadFunc(speed, time), pads.ToValueSeq()));
                return new AdaptiveFunc<CameraView>(new Program.CameraController.ApplyControllers(a));
            }
        }
    }
}
