/*
 * Mode switches for volume rendering: lighting, sampling filter, skipping and render technique.
 */
namespace Aardvark.Volumes
{
	public enum Lighting
	{
		Off = 0,
		On = 1,
	}

	public enum Sampling
	{
		Nearest = 0,
		Linear = 1,
	}

	public enum Skipping
	{
		NotAllowed = 0,
		Allowed = 1,
	}

	public enum VolumeRenderMode
	{
		Iso = 0,
		Dvr = 1,
		Experimental = 2,
	}
}
