// Plain stand-in for Aardvark.Application's input devices: keys, cursors, pixel positions, a keyboard
// and a mouse that code drives (PressKey/ReleaseKey, Move/Press/Release/Click/Scroll) so the
// program's handlers see Ctrl, clicks and pointer moves; adaptive functions (AVal.withLast).
using System;
using System.Collections.Generic;
using Aardvark.Base;
using Aardvark.Rendering;
using FSharp.Data.Adaptive;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;

namespace Aardvark.Application
{
    public enum Keys
    {
        /// <summary>
        /// This stub has only these keys, with no digit, function or numpad keys, unlike the
        /// library's Keys enum, which has many more; here the values simply count up from zero in
        /// the order written.
        /// </summary>
        None = 0, Escape, Enter, Space, Back, Tab, Delete, LeftCtrl, RightCtrl, LeftShift, RightShift, LeftAlt, RightAlt,
        Left, Right, Up, Down, A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
    }

    /// <summary>A mouse cursor shape of the window.</summary>
    public sealed partial class Cursor
    {
        public string Name { get; }
        Cursor(string name) { Name = name; }
        public static Cursor Default { get; } = new Cursor("Default");
        public static Cursor None { get; } = new Cursor("None");
        public static Cursor Hand { get; } = new Cursor("Hand");
        public override string ToString() => Name;
    }

    static class InputEvents
    {
        public static IEvent<FSharpHandler<T>, T> Get<K, T>(Dictionary<K, FSharpEvent<T>> d, K key)
        {
            lock (d)
            {
                if (!d.TryGetValue(key, out var e)) { e = new FSharpEvent<T>(); d[key] = e; }
                return e.Publish;
            }
        }

        public static void Raise<K, T>(Dictionary<K, FSharpEvent<T>> d, K key, T value)
        {
            FSharpEvent<T> e;
            lock (d) d.TryGetValue(key, out e);
            e?.Trigger(value);
        }
    }

    public sealed partial class EventKeyboard
    {
        readonly Dictionary<Keys, FSharpEvent<Unit>> downs = new Dictionary<Keys, FSharpEvent<Unit>>(), ups = new Dictionary<Keys, FSharpEvent<Unit>>();
        readonly Dictionary<Keys, ChangeableValue<bool>> isDown = new Dictionary<Keys, ChangeableValue<bool>>();
        readonly FSharpEvent<Keys> down = new FSharpEvent<Keys>(), up = new FSharpEvent<Keys>();
        readonly ChangeableValue<bool> control = new ChangeableValue<bool>(false);

        /// <summary>True while a Ctrl key is down.</summary>
        public IAdaptiveValue<bool> Control => control;
        public IEvent<FSharpHandler<Keys>, Keys> Down => down.Publish;
        public IEvent<FSharpHandler<Keys>, Keys> Up => up.Publish;
        public IEvent<FSharpHandler<Unit>, Unit> KeyDown(Keys k) => InputEvents.Get(downs, k);
        public IEvent<FSharpHandler<Unit>, Unit> KeyUp(Keys k) => InputEvents.Get(ups, k);

        public IAdaptiveValue<bool> IsDown(Keys k)
        {
            lock (isDown) { if (!isDown.TryGetValue(k, out var v)) { v = new ChangeableValue<bool>(false); isDown[k] = v; } return v; }
        }

        void Set(Keys k, bool value)
        {
            var v = (ChangeableValue<bool>)IsDown(k);
            TransactionModule.transact(FuncConvert.FromAction(() =>
            {
                v.Value = value;
                control.Value = IsDown(Keys.LeftCtrl).GetValue(AdaptiveToken.Top) || IsDown(Keys.RightCtrl).GetValue(AdaptiveToken.Top);
            }));
        }

        /// <summary>Drives the keyboard: the key goes down (Control follows the Ctrl keys), then Down and KeyDown(k) fire.</summary>
        public void PressKey(Keys k) { Set(k, true); down.Trigger(k); InputEvents.Raise(downs, k, (Unit)null); }

        public void ReleaseKey(Keys k) { Set(k, false); up.Trigger(k); InputEvents.Raise(ups, k, (Unit)null); }
    }

    public sealed partial class EventMouse
    {
        readonly ChangeableValue<PixelPosition> position;
        readonly FSharpEvent<MouseButtons> down = new FSharpEvent<MouseButtons>(), up = new FSharpEvent<MouseButtons>(), click = new FSharpEvent<MouseButtons>(), doubleClick = new FSharpEvent<MouseButtons>();
        readonly FSharpEvent<Tuple<PixelPosition, PixelPosition>> move = new FSharpEvent<Tuple<PixelPosition, PixelPosition>>();
        readonly FSharpEvent<double> scroll = new FSharpEvent<double>();
        readonly Func<V2i> viewportSize;

        public EventMouse(Func<V2i> viewportSize)
        {
            this.viewportSize = viewportSize;
            position = new ChangeableValue<PixelPosition>(new PixelPosition(V2i.Zero, viewportSize()));
        }

        public IAdaptiveValue<PixelPosition> Position => position;
        public IEvent<FSharpHandler<MouseButtons>, MouseButtons> Down => down.Publish;
        public IEvent<FSharpHandler<MouseButtons>, MouseButtons> Up => up.Publish;
        public IEvent<FSharpHandler<MouseButtons>, MouseButtons> Click => click.Publish;
        public IEvent<FSharpHandler<MouseButtons>, MouseButtons> DoubleClick => doubleClick.Publish;
        /// <summary>(previous, current) position.</summary>
        public IEvent<FSharpHandler<Tuple<PixelPosition, PixelPosition>>, Tuple<PixelPosition, PixelPosition>> Move => move.Publish;
        public IEvent<FSharpHandler<double>, double> Scroll => scroll.Publish;

        /// <summary>Drives the mouse: the pointer moves to the pixel, then Move fires.</summary>
        public void MoveTo(V2i pixel)
        {
            var last = position.Value;
            var p = new PixelPosition(pixel, viewportSize());
            TransactionModule.transact(FuncConvert.FromAction(() => position.Value = p));
            move.Trigger(Tuple.Create(last, p));
        }

        public void Press(MouseButtons b) => down.Trigger(b);
        public void Release(MouseButtons b) => up.Trigger(b);
        /// <summary>Down, Up, then Click of the button.</summary>
        public void ClickButton(MouseButtons b) { Press(b); Release(b); click.Trigger(b); }
        /// <summary>Two clicks of the button, then DoubleClick.</summary>
        public void DoubleClickButton(MouseButtons b) { ClickButton(b); ClickButton(b); doubleClick.Trigger(b); }

        public void ScrollBy(double delta) => scroll.Trigger(delta);
    }

}
