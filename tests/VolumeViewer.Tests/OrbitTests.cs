/*
 * Drives the orbit camera controller as a pure update over messages. Pointer and wheel messages
 * only change target values, and `Rendered` messages advance the camera towards them by elapsed
 * wall-clock time, which is why the tests sleep between frames.
 */
using System.Threading;
using Aardvark.Application;
using Aardvark.Base;
using Velvilio.Volumes.Api;
using Xunit;

namespace VolumeViewer.Tests
{
    public class OrbitTests
    {
        [Fact]
        public void DragTurnsAndWheelZoomsTheCameraOnceFramesAreRendered()
        {
            var s0 = OrbitController.initial;
            // A 100-pixel drag to the right lowers `targetPhi` by 1, which is 0.01 rad per pixel.
            // A wheel delta of 100 later scales the radius by e^0.5.
            var s = OrbitController.update(s0, OrbitMessage.NewPointerDown(1, MouseButtons.Left, false, new V2i(100, 100)));
            s = OrbitController.update(s, OrbitMessage.NewPointerMove(1, MouseButtons.Left, false, new V2i(200, 100)));
            s = OrbitController.update(s, OrbitMessage.NewPointerUp(1, false, new V2i(200, 100)));
            s = OrbitController.update(s, OrbitMessage.NewWheel(false, new V2d(0.0, 100.0)));
            Assert.Equal(s0.phi - 1.0, s.targetPhi, 9);
            Assert.False(s.dragging);
            // Until a `Rendered` message arrives, the view stays unchanged.
            Assert.Equal(s0.view, s.view);

            s = OrbitController.update(s, OrbitMessage.Rendered);
            // 700 ms lets the animation finish. `lastRender` is then cleared because nothing is
            // left to animate.
            Thread.Sleep(700);
            s = OrbitController.update(s, OrbitMessage.Rendered);
            Assert.Equal(s0.phi - 1.0, s.phi, 9);
            Assert.Equal(s0.radius * System.Math.Exp(0.5), s.radius, 9);
            Assert.Null(s.lastRender);
            var dir = (s.view.Location - s.center).Normalized;
            // The eye sits at spherical angles phi and theta around the center.
            Assert.Equal(System.Math.Cos(s.theta) * System.Math.Cos(s.phi), dir.X, 9);
        }

        [Fact]
        public void SetTargetCenterAnimatesTheCenterUntilItArrives()
        {
            var s = OrbitController.update(OrbitController.initial, OrbitMessage.NewSetTargetCenter(AnimationKind.Linear, new V3d(1.0, 2.0, 3.0)));
            // The first `Rendered` starts the centre animation. After 600 ms the centre has
            // arrived, the animation is cleared, and the eye stays one radius from the new centre.
            s = OrbitController.update(s, OrbitMessage.Rendered);
            Assert.NotNull(s.centerAnimation);
            Assert.NotEqual(new V3d(1.0, 2.0, 3.0), s.center);
            Thread.Sleep(600);
            s = OrbitController.update(s, OrbitMessage.Rendered);
            Assert.Equal(new V3d(1.0, 2.0, 3.0), s.center);
            Assert.Null(s.centerAnimation);
            Assert.Equal(s.radius, (s.view.Location - new V3d(1.0, 2.0, 3.0)).Length, 9);
        }
    }
}
