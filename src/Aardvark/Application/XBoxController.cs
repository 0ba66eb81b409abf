/*
 * Describes a game controller as adaptive values: stick positions as 2D vectors, trigger values as
 * doubles and the pressed buttons as an adaptive hash set. It also has two F# events that carry an
 * XBoxButton. The button enum numbers fourteen buttons from 0 to 13.
 */
using Aardvark.Base;
using FSharp.Data.Adaptive;

namespace Aardvark.Application
{
    public enum XBoxButton
    {
        A = 0,
        B = 1,
        X = 2,
        Y = 3,
        LeftShoulder = 4,
        RightShoulder = 5,
        Select = 6,
        Start = 7,
        LeftStick = 8,
        RightStick = 9,
        Up = 10,
        Right = 11,
        Down = 12,
        Left = 13,
    }
    
    public interface XBoxController
    {
        int Id { get; }
        string Name { get; }

        IAdaptiveValue<V2d> LeftStick { get; }

        IAdaptiveValue<V2d> RightStick { get; }

        IAdaptiveValue<double> LeftTrigger { get; }

        IAdaptiveValue<double> RightTrigger { get; }

        /// <summary>
        /// Buttons is a set that can be observed as it changes over time, while ButtonDown and
        /// ButtonUp each deliver a single button value to their handlers.
        /// </summary>
        IAdaptiveHashSet<XBoxButton> Buttons { get; }

        Microsoft.FSharp.Control.IEvent<Microsoft.FSharp.Control.FSharpHandler<XBoxButton>, XBoxButton> ButtonDown { get; }
        Microsoft.FSharp.Control.IEvent<Microsoft.FSharp.Control.FSharpHandler<XBoxButton>, XBoxButton> ButtonUp { get; }
    }
}
