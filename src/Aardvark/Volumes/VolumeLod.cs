using System;
using Aardvark.Base;

namespace Aardvark.Volumes
{
    /// <summary>
    /// Settings of the level-of-detail selection: bricks whose largest value is below threshold are
    /// not refined, and a brick is refined until one of its voxels spans at most targetAngle
    /// degrees of the view.
    /// </summary>
    [Serializable]
    public sealed class VolumeLodConfig : IEquatable<VolumeLodConfig>
    {
        internal double thresholdValue;
        internal double targetAngleValue;

        public double threshold => thresholdValue;
        public double targetAngle => targetAngleValue;

        public VolumeLodConfig(double threshold, double targetAngle)
        {
            this.thresholdValue = threshold;
            this.targetAngleValue = targetAngle;
        }

        public bool Equals(VolumeLodConfig o) => o != null && thresholdValue == o.thresholdValue && targetAngleValue == o.targetAngleValue;
        public override bool Equals(object o) => Equals(o as VolumeLodConfig);
        public override int GetHashCode() => -1640531527 + (targetAngleValue.GetHashCode() + ((thresholdValue.GetHashCode() << 6) + (thresholdValue.GetHashCode() >> 2)));
    }

    /// <summary>
    /// What the quality of a brick is measured against: the config and the camera, both in the
    /// space of the scaled volume box ([0,1]^3 texture coordinates times textureSizeInPixels), so
    /// viewTrafo takes that space to view space and its inverse holds the eye.
    /// </summary>
    public sealed class VolumeLodInfo
    {
        internal VolumeLodConfig lodConfig;
        internal V3d sizeInPixels;
        internal Trafo3d view;

        public VolumeLodConfig config => lodConfig;
        public V3d textureSizeInPixels => sizeInPixels;
        public Trafo3d viewTrafo => view;

        /// <summary>
        /// The volume's texture coordinates are scaled by scale into model space, so model space is
        /// the measuring space and modelView its view transform. The projection does not enter:
        /// voxel sizes are measured as angles at the eye.
        /// </summary>
        public VolumeLodInfo(VolumeLodConfig config, Trafo3d modelView, Trafo3d proj, V3d scale)
        {
            this.lodConfig = config;
            this.sizeInPixels = scale;
            this.view = modelView;
        }
    }
}
