using System;
using Aardvark.Application;
using Aardvark.Rendering;
using FSharp.Data.Adaptive;
using Microsoft.FSharp.Core;

public static partial class Program
{
    public static partial class CameraController
    {
        /// <summary>
        /// Triggers move the camera along Sky: the right trigger up, the left one down, rebuilt
        /// whenever a trigger value changes.
        /// </summary>
        public static IAdaptiveValue<AdaptiveFunc<CameraView>> controlPadUpDown(ChangeableValue<double> speed, IAdaptiveValue<DateTime> time, XBoxController pad)
        {
            return AValModule.map2<double, double, AdaptiveFunc<CameraView>>(new Program.CameraController.UpDownFunc(speed, time), pad.LeftTrigger, pad.RightTrigger);
        }

        internal sealed partial class UpDownClosure
        {
            public override CameraView Invoke(DateTime o, DateTime n, CameraView a)
            {
                return Program.CameraController.UpDownCamera(speed, v, o, n - o, a);
            }
        }

        internal sealed partial class UpDownFunc
        {
            /// <summary>Released triggers give Identity, so an idle pad creates no dependency on the clock.</summary>
            public override AdaptiveFunc<CameraView> Invoke(double left, double right)
            {
                double v = right - left;
                if (v != 0.0)
                {
                    return Aardvark.Application.AVal.withLast<DateTime, CameraView>(new Program.CameraController.UpDownClosure(speed, v), time);
                }
                return AdaptiveFunc<CameraView>.Identity;
            }
        }
    }
}
