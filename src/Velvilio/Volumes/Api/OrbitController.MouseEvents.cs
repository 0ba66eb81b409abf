using System;
using System.Collections.Generic;
using Aardvark.Base;
using Aardvark.Application;
using Aardvark.Rendering;
using Aardvark.UI;
using Aardvark.Volumes;
using FSharp.Data.Adaptive;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Velvilio.Volumes.Api
{
    /// <summary>The adaptive copy of an OrbitState; Update replaces the state and moves the view cell.</summary>
    public sealed class AdaptiveOrbitState
    {
        internal OrbitState __value;
        readonly ChangeableValue<CameraView> _view_;

        public AdaptiveOrbitState(OrbitState value)
        {
            __value = value;
            _view_ = new ChangeableValue<CameraView>(value.view);
        }

        public IAdaptiveValue<CameraView> view => _view_;

        public void Update(OrbitState value)
        {
            if (ReferenceEquals(__value, value)) return;
            __value = value;
            _view_.Value = value.view;
        }
    }

    /// <summary>A mouse event as the page reports it: button and position in the element.</summary>
    public sealed class MouseEvent
    {
        public MouseButtons button { get; }
        public V2i position { get; }
        public MouseEvent(MouseButtons button, V2i position) { this.button = button; this.position = position; }
    }

    public static class MissingUIThings
    {
        /// <summary>
        /// An event attribute whose handler gets the mouse event and gives the messages to send;
        /// with stopPropagation the event does not reach the enclosing elements.
        /// </summary>
        public static Tuple<string, AttributeValue<msg>> onSimple<msgs, msg>(string name, bool stopPropagation, FSharpFunc<MouseEvent, msgs> f) where msgs : IEnumerable<msg>
        {
            var args = ListModule.OfArray(new[] { "event.button", "event.offsetX", "event.offsetY" });
            return Tuple.Create(name, AttributeValue<msg>.NewEvent(new Event<msg>(
                FuncConvert.FromFunc<FSharpFunc<string, FSharpFunc<FSharpList<string>, string>>, string, string>((send, id) =>
                    (stopPropagation ? "event.stopPropagation(); " : "") + FSharpFunc<string, FSharpList<string>>.InvokeFast(send, name, args)),
                FuncConvert.FromFunc<Guid, string, FSharpList<string>, IEnumerable<msg>>((session, n, a) =>
                {
                    var v = ListModule.ToArray(a);
                    var button = v.Length > 0 && v[0] == "2" ? MouseButtons.Right : v.Length > 0 && v[0] == "1" ? MouseButtons.Middle : MouseButtons.Left;
                    var pos = v.Length > 2 ? new V2i((int)double.Parse(v[1], System.Globalization.CultureInfo.InvariantCulture), (int)double.Parse(v[2], System.Globalization.CultureInfo.InvariantCulture)) : V2i.Zero;
                    return f.Invoke(new MouseEvent(button, pos));
                }))));
        }
    }

    public static partial class OrbitController
    {
        /// <summary>The page's mouse events on the camera element, as orbit messages (mouse pointer id 0).</summary>
        public static AttributeMap<msg> getAttributes<msg>(AdaptiveOrbitState model, FSharpFunc<OrbitMessage, msg> f)
        {
            return AttributeMap.ofSeq<msg>(ListModule.OfArray(new[] {
                Events.onMouseDown<msg>(FuncConvert.FromFunc<MouseButtons, V2i, msg>((b, p) => f.Invoke(OrbitMessage.NewPointerDown(0, b, false, p)))),
                Events.onMouseUp<msg>(FuncConvert.FromFunc<MouseButtons, V2i, msg>((b, p) => f.Invoke(OrbitMessage.NewPointerUp(0, false, p)))),
                Events.onMouseMove<msg>(FSharpFunc<V2i, msg>.FromConverter(p => f.Invoke(OrbitMessage.NewPointerMove(0, MouseButtons.None, false, p)))),
                Events.onWheel<msg>(FSharpFunc<V2d, msg>.FromConverter(d => f.Invoke(OrbitMessage.NewWheel(false, d))))
            }));
        }
    }

    [CompilationMapping(SourceConstructFlags.Module)]
    public static class Logics
    {
        /// <summary>
        /// The orbit that looks at an annotation from where it was placed: center at the point (the
        /// middle of a line), radius and angles from the annotation's camera position, all scaled;
        /// with the scaled camera position.
        /// </summary>
        public static Tuple<Tuple<V3d, double, double, double>, V3d> computeTarget(VolumeStoreInfo info, VolumeBrowser.Annotation annotation, V3d scale)
        {
            var center = annotation.kind is VolumeBrowser.AnnotationKind.Point p ? p.position
                : (((VolumeBrowser.AnnotationKind.Line)annotation.kind).p0 + ((VolumeBrowser.AnnotationKind.Line)annotation.kind).p1) * 0.5;
            center = center * scale;
            var camera = annotation.camera * scale;
            var d = camera - center;
            var radius = d.Length;
            if (radius < 1.0e-9)
            {
                var size = new V3d(info.Size);
                radius = (size / size.NormMax * scale).NormMax * 1.5;
                d = new V3d(radius, 0.0, 0.0);
            }
            return Tuple.Create(Tuple.Create(center, radius, Math.Atan2(d.Y, d.X), Math.Asin(Math.Max(-1.0, Math.Min(1.0, d.Z / radius)))), camera);
        }
    }
}
