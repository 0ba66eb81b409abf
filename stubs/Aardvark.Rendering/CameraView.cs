// Plain stand-in for Aardvark.Rendering's CameraView: a camera's location and axes, compared by value.
using System;
using Aardvark.Base;

namespace Aardvark.Rendering
{
    [Serializable]
    public sealed partial class CameraView : IEquatable<CameraView>
    {
        public V3d Sky { get; }
        public V3d Location { get; }
        public V3d Forward { get; }
        public V3d Up { get; }
        public V3d Right { get; }
        public V3d Backward => -Forward;

        public CameraView(V3d sky, V3d location, V3d forward, V3d up, V3d right)
        {
            Sky = sky; Location = location; Forward = forward; Up = up; Right = right;
        }

        public static CameraView LookAt(V3d location, V3d center, V3d sky)
        {
            var forward = (center - location).Normalized;
            var right = V3d.Cross(forward, sky).Normalized;
            var up = V3d.Cross(right, forward);
            return new CameraView(sky, location, forward, up, right);
        }

        public bool Equals(CameraView o) => !(o is null) && Sky == o.Sky && Location == o.Location && Forward == o.Forward && Up == o.Up && Right == o.Right;
        public override bool Equals(object o) => Equals(o as CameraView);
        public override int GetHashCode() => Location.GetHashCode() ^ (Forward.GetHashCode() * 31) ^ (Up.GetHashCode() * 961);
    }
}
