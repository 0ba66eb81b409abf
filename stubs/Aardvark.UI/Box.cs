// Plain stand-in for Aardvark.UI.Primitives' Sg.box: the triangles of a box with the given colour and
// bounds (the stand-in renderer draws nothing).
using System.Linq;
using Aardvark.Base;
using Aardvark.Rendering;
using FSharp.Data.Adaptive;
using Microsoft.FSharp.Core;
using SgF = Aardvark.SceneGraph.SgFSharp.Sg;

namespace Aardvark.UI
{
    public static partial class SgPrimitives
    {
        public static partial class Sg
        {
            public static ISg<msg> box<msg>(IAdaptiveValue<C4b> color, IAdaptiveValue<Box3d> bounds)
            {
                // corner i takes Max on x, y, z where bit 0, 1, 2 of i is set
                var positions = AValModule.map(FuncConvert.FromFunc<Box3d, V3f[]>(b => Enumerable.Range(0, 8).Select(i => new V3f(new V3d(
                    (i & 1) == 0 ? b.Min.X : b.Max.X, (i & 2) == 0 ? b.Min.Y : b.Max.Y, (i & 4) == 0 ? b.Min.Z : b.Max.Z))).ToArray()), bounds);
                var colors = AValModule.map(FuncConvert.FromFunc<C4b, C4f[]>(c =>
                    Enumerable.Repeat(new C4f(c.R / 255.0, c.G / 255.0, c.B / 255.0, c.A / 255.0), 8).ToArray()), color);
                var indices = new[] { 0, 2, 1, 1, 2, 3, 4, 5, 6, 5, 7, 6, 0, 1, 4, 1, 5, 4, 2, 6, 3, 3, 6, 7, 0, 4, 2, 2, 4, 6, 1, 3, 5, 3, 7, 5 };
                return SceneGraphUi.Sg.noEvents<msg>(
                    SgF.vertexAttribute(DefaultSemantic.Positions, positions,
                    SgF.vertexAttribute(DefaultSemantic.Colors, colors,
                    SgF.index(AValModule.constant(indices), SgF.render(IndexedGeometryMode.TriangleList, new DrawCallInfo(indices.Length))))));
            }
        }
    }
}
