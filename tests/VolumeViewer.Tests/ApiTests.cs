using System;
using Aardvark.Base;
using Aardvark.Volumes;
using Microsoft.FSharp.Core;
using Velvilio.Volumes.Api;
using Xunit;

namespace VolumeViewer.Tests
{
    public class ApiTests
    {
        static readonly FSharpFunc<double, FSharpFunc<double, FSharpFunc<double, double>>> Lerp =
            FuncConvert.FromFunc<double, double, double, double>((a, b, t) => a + (b - a) * t);

        static double Sample(AnimationKind kind, double seconds) =>
            Animation.SampleAt(Lerp, 0, MicroTime.FromSeconds(seconds),
                new Animation<double>(kind, MicroTime.FromSeconds(0.0), MicroTime.FromSeconds(10.0), 0.0, 100.0));

        [Fact]
        public void AnimationSamplesEachEasingAndClampsOutsideItsSpan()
        {
            Assert.Equal(0.0, Sample(AnimationKind.Linear, -1.0));
            Assert.Equal(100.0, Sample(AnimationKind.Linear, 11.0));
            Assert.Equal(100.0, Sample(AnimationKind.Linear, 10.0));
            Assert.Equal(50.0, Sample(AnimationKind.Linear, 5.0), 9);
            Assert.Equal(12.5, Sample(AnimationKind.QuadInOut, 2.5), 9);
            Assert.Equal(87.5, Sample(AnimationKind.QuadInOut, 7.5), 9);
            Assert.Equal(10.0, Sample(AnimationKind.Parametric, 2.5), 9);
            Assert.Equal(50.0, Sample(AnimationKind.Cubic, 5.0), 9);
            Assert.Equal(100.0 * (1.0 - Math.Exp(-8.0)), Sample(AnimationKind.Exp, 10.0), 9);
            Assert.Equal(50.0, Sample(AnimationKind.Tanh, 5.0), 9);
            Assert.Equal(100.0 * (1.0 + Math.Exp(-3.0)), Sample(AnimationKind.NewSpring(1.0), 5.0), 9);
            Assert.Equal(12.5, Sample(AnimationKind.NewPow(3.0), 5.0), 9);
            // a zero-length animation sampled at its start gives its last value
            var instant = new Animation<double>(AnimationKind.Linear, MicroTime.FromSeconds(5.0), MicroTime.FromSeconds(5.0), 0.0, 100.0);
            Assert.Equal(100.0, Animation.SampleAt(Lerp, 0, MicroTime.FromSeconds(5.0), instant));
            Assert.Equal(100.0, Animation.SampleClamped(Lerp, MicroTime.FromSeconds(5.0), instant));
        }

        [Fact]
        public void TransferFunParsesColourStopsAndDropsABrokenList()
        {
            var tf = TransferFun.parse("[{\"color\":\"ff0000\",\"density\":0.2,\"opacity\":0.5},{\"color\":\"00ff00 \",\"density\":0.8,\"opacity\":1}]");
            Assert.Equal(new[] { new Coord(0.2, new C3f(1.0f, 0.0f, 0.0f), 0.5), new Coord(0.8, new C3f(0.0f, 1.0f, 0.0f), 1.0) }, tf);
            Assert.Empty(TransferFun.parse("[{\"color\":\"ff0000\",\"density\":0.2,\"opacity\":0.5},{\"color\":\"#f\",\"density\":0.3,\"opacity\":0.5}]"));
            Assert.Empty(TransferFun.parse("not json"));
        }

        [Fact]
        public void TrimZerosCutsLeadingAndTrailingZeros()
        {
            var r = Velvilio.Volumes.Api.Array.TrimZeros(new long[] { 0, 0, 5, 0, 7, 0 });
            Assert.Equal(2, r.Item1);
            Assert.Equal(4, r.Item2);
            Assert.Equal(new long[] { 5, 0, 7 }, r.Item3);
            Assert.Empty(Velvilio.Volumes.Api.Array.TrimZeros(new long[] { 0, 0 }).Item3);
        }

        [Fact]
        public void DownsampleFitsTheImageIntoTheMaximumSize()
        {
            var img = new PixImage<byte>(Col.Format.Gray, new V2i(40, 20));
            for (int i = 0; i < img.Data.Length; i++) img.Data[i] = 200;
            var small = Utilities.downsample(new V2i(10, 10), img);
            Assert.Equal(new V2i(10, 5), small.Size);
            Assert.All(small.Data, v => Assert.Equal(200, v));
        }

        [Fact]
        public void ClipLineKeepsThePartInsideTheHull()
        {
            var cube = new Hull3d(new[] {
                new Plane3d(V3d.XAxis, 1.0), new Plane3d(-V3d.XAxis, 0.0),
                new Plane3d(V3d.YAxis, 1.0), new Plane3d(-V3d.YAxis, 0.0),
                new Plane3d(V3d.ZAxis, 1.0), new Plane3d(-V3d.ZAxis, 0.0) });
            var clipped = GeoemtryExtensions.clipLine(new Line3d(new V3d(-1.0, 0.5, 0.5), new V3d(2.0, 0.5, 0.5)), cube).Value;
            Assert.Equal(0.0, clipped.P0.X, 9);
            Assert.Equal(1.0, clipped.P1.X, 9);
            Assert.Equal(0.5, clipped.P1.Y, 9);
            Assert.Null(GeoemtryExtensions.clipLine(new Line3d(new V3d(2.0, 0.5, 0.5), new V3d(3.0, 0.5, 0.5)), cube));
        }
    }
}
