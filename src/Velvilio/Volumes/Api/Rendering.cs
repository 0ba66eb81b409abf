using System;
using Aardvark.Base;
using Aardvark.Rendering;
using Aardvark.UI;
using FSharp.Data.Adaptive;
using Microsoft.FSharp.Core;
using SgF = Aardvark.SceneGraph.SgFSharp.Sg;

namespace Velvilio.Volumes.Api
{
    [CompilationMapping(SourceConstructFlags.Module)]
    public static class Rendering
    {
        /// <summary>
        /// A measurement arrow from p0 to p1: the shaft and a head whose barbs lie across the
        /// viewing direction, so the head stays visible as the camera turns. The message is the
        /// arrow's label; the scene graph has no text node, so the page shows it.
        /// </summary>
        public static ISg<msg> mkMeasurementArrow<msg>(IAdaptiveValue<CameraView> view, V3d p0, V3d p1, string message)
        {
            var lines = AValModule.map(FuncConvert.FromFunc<CameraView, V3f[]>(cam =>
            {
                var d = p1 - p0;
                var length = d.Length;
                var dir = length > 0.0 ? d / length : V3d.Zero;
                var side = V3d.Cross(dir, cam.Forward);
                side = side.Length > 0.0 ? side.Normalized * (0.05 * length) : V3d.Zero;
                var back = p1 - dir * (0.1 * length);
                return new[] { new V3f(p0), new V3f(p1), new V3f(back + side), new V3f(p1), new V3f(back - side), new V3f(p1) };
            }), view);
            return SceneGraphUi.Sg.noEvents<msg>(
                SgF.vertexAttribute(DefaultSemantic.Positions, lines, SgF.render(IndexedGeometryMode.LineList, new DrawCallInfo(6))));
        }
    }
}
