// Plain stand-in for Aardvark.Application's game-pad provider: no pad is connected unless code connects
// one; a connected pad's sticks, triggers and buttons are driven by code.
using System;
using System.Collections.Generic;
using Aardvark.Base;
using FSharp.Data.Adaptive;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;

namespace Aardvark.Application
{
    /// <summary>A game pad with buttons of type TButton (the program derives its controller type from it).</summary>
    public abstract partial class GamePad<TButton>
    {
        readonly ChangeableValue<V2d> leftStick = new ChangeableValue<V2d>(V2d.Zero), rightStick = new ChangeableValue<V2d>(V2d.Zero);
        readonly ChangeableValue<double> leftTrigger = new ChangeableValue<double>(0.0), rightTrigger = new ChangeableValue<double>(0.0);
        readonly ChangeableValue<FSharpSet<TButton>> pressed = new ChangeableValue<FSharpSet<TButton>>(SetModule.Empty<TButton>());
        readonly FSharpEvent<TButton> buttonDown = new FSharpEvent<TButton>(), buttonUp = new FSharpEvent<TButton>();

        public int Id { get; internal set; }
        public string Name { get; internal set; }
        public IAdaptiveValue<V2d> LeftStick => leftStick;
        public IAdaptiveValue<V2d> RightStick => rightStick;
        public IAdaptiveValue<double> LeftTrigger => leftTrigger;
        public IAdaptiveValue<double> RightTrigger => rightTrigger;
        /// <summary>The buttons held down.</summary>
        public IAdaptiveValue<FSharpSet<TButton>> PressedButtons => pressed;
        public IEvent<FSharpHandler<TButton>, TButton> ButtonDown => buttonDown.Publish;
        public IEvent<FSharpHandler<TButton>, TButton> ButtonUp => buttonUp.Publish;

        static void Set<T>(ChangeableValue<T> c, T v) => TransactionModule.transact(FuncConvert.FromAction(() => c.Value = v));

        public void SetSticks(V2d left, V2d right) { Set(leftStick, left); Set(rightStick, right); }
        public void SetTriggers(double left, double right) { Set(leftTrigger, left); Set(rightTrigger, right); }
        public void Press(TButton b) { Set(pressed, pressed.Value.Add(b)); buttonDown.Trigger(b); }
        public void Release(TButton b) { Set(pressed, pressed.Value.Remove(b)); buttonUp.Trigger(b); }
    }

    /// <summary>The connected pads of type TPad, by id.</summary>
    public static partial class GamePads<TPad, TButton> where TPad : GamePad<TButton>, new()
    {
        static readonly ChangeableValue<FSharpMap<int, TPad>> connected = new ChangeableValue<FSharpMap<int, TPad>>(MapModule.Empty<int, TPad>());
        static int nextId;

        public static IAdaptiveValue<FSharpMap<int, TPad>> Connected => connected;

        /// <summary>Connects a new pad (as a user plugging one in would).</summary>
        public static TPad Connect(string name)
        {
            var pad = new TPad { Id = System.Threading.Interlocked.Increment(ref nextId) - 1, Name = name };
            TransactionModule.transact(FuncConvert.FromAction(() => connected.Value = connected.Value.Add(pad.Id, pad)));
            return pad;
        }

        public static void Disconnect(int id) =>
            TransactionModule.transact(FuncConvert.FromAction(() => connected.Value = connected.Value.Remove(id)));
    }
}
