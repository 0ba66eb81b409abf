/*
 * Reads back single pixels from a GPU render texture and turns them into positions. Each public
 * function takes a reference on the texture's Vulkan image and rounds the requested point to a
 * pixel. It rejects an invalid image or a pixel outside the image, downloads a one-pixel region
 * and releases the reference. The color readers treat every RGBA channel below 1.0 as a depth,
 * unproject each one through the inverse of a view-projection transform and keep only the points
 * inside the cube from -1 to 1. readback does the same for one value from the depth attachment,
 * and readback2 returns the raw color; the nested classes are the F# sequence and function objects
 * these pipelines use.
 */
namespace Velvilio.Volumes
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.IO;
	using Microsoft.FSharp.Collections;
	using Microsoft.FSharp.Core;
	using Microsoft.FSharp.Core.CompilerServices;
	using Aardvark.Base;
	using Aardvark.Rendering;

	[Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Module)]
	public static class AppUtilities
	{
		/// <summary>
		/// Converts one screen pixel of layer 0 into world positions, one for each RGBA channel
		/// below 1.0, using the camera's own view and projection. It returns an empty list for an
		/// invalid image, an out-of-range pixel, no qualifying channel, or when every position
		/// falls outside the cube.
		/// </summary>
		[CompilationArgumentCounts(new int[] { 1, 1, 1 })]
		public static Microsoft.FSharp.Collections.FSharpList<Aardvark.Base.V3d> getWorldPostions(Aardvark.Rendering.IBackendTexture layers, Aardvark.Rendering.Camera cam, Aardvark.Base.V2d pixel)
		{
			// The cast throws InvalidCastException if the texture is not a Vulkan image; it runs
			// before the try, so no reference has been taken in that case.
			var unboxedLayers = (Aardvark.Rendering.Vulkan.Image)((object)layers);
			Microsoft.FSharp.Collections.FSharpList<Aardvark.Base.V3d> result;
			try
			{
				unboxedLayers.AddReference();
				var runtime = layers.Runtime;
				// Math.Round uses banker's rounding, so 2.5 becomes 2 and 3.5 becomes 4; for
				// example, pixel (399.6, 300.2) becomes (400, 300).
				var spos = new V2i(System.Math.Round(pixel.X), System.Math.Round(pixel.Y));
				Microsoft.FSharp.Collections.FSharpList<Aardvark.Base.V3d> positions;
				// An invalid image or a negative coordinate skips the download and yields an empty
				// list.
				if ((unboxedLayers.IsValid && Aardvark.Base.Vec.AllGreaterOrEqual(spos, 0)))
				{
					// The upper bound is exclusive: on an 800x600 image, x may be at most 799 and
					// y at most 599.
					if (Aardvark.Base.Vec.AllSmaller(spos, layers.Size.XY)){
						// A 1x1 RGBA float image receives the single pixel at offset spos, read
						// from level 0 and layer 0.
						Aardvark.Base.PixImage<float> image = new Aardvark.Base.PixImage<float>(Aardvark.Base.Col.Format.RGBA, Aardvark.Base.V2i.II);
						runtime.Download(layers, (Aardvark.Base.PixImage)image, 0, 0, spos, ((Aardvark.Base.PixImage)image).Size);
						var value = new V4d(image.GetMatrix<C4f>()[Aardvark.Base.V2i.Zero]);

						// Channels are taken in X, Y, Z, W order, and NaN channels fail the < 1.0
						// test and are dropped; for example, (0.3, 1.0, 0.7, 1.0) gives [0.3,
						// 0.7].
						Microsoft.FSharp.Collections.FSharpList<double> depth =
						  Microsoft.FSharp.Collections.SeqModule.ToList<double>(new AppUtilities.ComponentBelowOneSequence(value, 0, 0.0));

						if (depth.IsEmpty){
							positions = FSharpList<Aardvark.Base.V3d>.Empty;
						}else{
							// The pixel index is divided by the image size, so (400, 300) on an
							// 800x600 image gives (0.5, 0.5).
							var vc = (new Aardvark.Base.V2d(spos)) / (new Aardvark.Base.V2d(layers.Size.XY));
							// This is view followed by projection; DepthToWorldPoint applies the
							// inverse of this product to get from clip space back to world space.
							var vp = CameraViewModule.viewTrafo(cam.cameraView) * FrustumModule.projTrafo(cam.frustum);
							Microsoft.FSharp.Collections.FSharpList<V3d> worldPositions =
							Microsoft.FSharp.Collections.ListModule.Map(new AppUtilities.DepthToWorldPoint(vc, vp), depth);
							// Keeps only points whose coordinates all lie within -1 to 1.
							Microsoft.FSharp.Collections.FSharpList<V3d> filteredPositions = Microsoft.FSharp.Collections.ListModule.Filter(AppUtilities.UnitCubeContainment.Instance, worldPositions);
							// A non-empty depth list that leaves no point after filtering is
							// logged as a warning with the depths and the unfiltered positions,
							// and the empty list is still returned.
							if (filteredPositions.IsEmpty){
								Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Collections.FSharpList<double>, Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Collections.FSharpList<Aardvark.Base.V3d>, Microsoft.FSharp.Core.Unit>>, Microsoft.FSharp.Core.Unit, string, Microsoft.FSharp.Core.Unit, Tuple<Microsoft.FSharp.Collections.FSharpList<double>, Microsoft.FSharp.Collections.FSharpList<Aardvark.Base.V3d>>> arg24 =
								new PrintfFormat<FSharpFunc<FSharpList<double>, FSharpFunc<FSharpList<V3d>, Unit>>, Unit, string, Unit, Tuple<FSharpList<double>, FSharpList<V3d>>>("empty: %0A (%0A)");

								FSharpFunc<FSharpList<double>, FSharpList<V3d>>.InvokeFast<Unit>(
									PrintfModule.PrintFormatToStringThen<Unit, FSharpFunc<FSharpList<double>, FSharpFunc<FSharpList<V3d>, Unit>>>(FuncConvert.FromAction<string>(Aardvark.Base.Log.WriteWarn), arg24),
									depth, worldPositions);
							}
							positions = filteredPositions;
						}
					}else{
						positions = Microsoft.FSharp.Collections.FSharpList<Aardvark.Base.V3d>.Empty;
					}
				}else{
					positions = Microsoft.FSharp.Collections.FSharpList<Aardvark.Base.V3d>.Empty;
				}
				result = positions;
			}
			finally
			{
				// Runs on every exit, including an exception from the download, so the reference
				// taken at the start is released.
				unboxedLayers.Dispose();
			}
			return result;
		}
		/// <summary>
		/// Returns the RGB of one pixel from mip level 0 of the given layer as a one-element list,
		/// where tc is a normalized coordinate.
		/// </summary>
		[CompilationArgumentCounts(new int[] { 1, 1, 1, 1 })]
		public static Microsoft.FSharp.Collections.FSharpList<V3d> readback2(Aardvark.Rendering.IBackendTexture layers, int layer, Trafo3d vp, Aardvark.Base.V2d tc)
		{
			var unboxedLayers = (Aardvark.Rendering.Vulkan.Image)((object)layers);
			unboxedLayers.AddReference();
			var runtime = layers.Runtime;
			// tc is scaled by the image size and rounded, so (0.5, 0.25) on 512x512 gives (256,
			// 128); a tc of 1.0 gives 512, which the exclusive upper bound rejects, so the result
			// is empty.
			Aardvark.Base.V2i pixelCoord = new V2i(Aardvark.Base.V2d.Round(((new Aardvark.Base.V2d(layers.Size.XY))*tc)));
			if ((unboxedLayers.IsValid && Aardvark.Base.Vec.AllGreaterOrEqual(pixelCoord, 0)))
			{
				if (Aardvark.Base.Vec.AllSmaller(pixelCoord, layers.Size.XY))
				{
					// DownloadOrRelease disposes the image if the download throws, so the
					// reference is also released on that path.
					Aardvark.Base.PixImage image = DownloadOrRelease(unboxedLayers, () => runtime.Download(layers, 0, layer, Aardvark.Base.Box2i.FromMinAndSize(pixelCoord, Aardvark.Base.V2i.II)));

					// The reference taken above is released here and before the empty return below.
					unboxedLayers.Dispose();
					// Only XYZ of the downloaded pixel is returned, and alpha is dropped.
					var value = new V4d(image.ToPixImage<float>().GetMatrix<C4f>()[Aardvark.Base.V2i.Zero]);
					return FSharpList<V3d>.Cons(value.XYZ, FSharpList<V3d>.Empty);
				}
			}
			unboxedLayers.Dispose();
			return FSharpList<V3d>.Empty;
		}
		/// <summary>
		/// Reads one depth value at tc from the given layer's depth attachment, prints it to
		/// standard output and unprojects it through the inverse of vp into a single world
		/// position; unlike the color readers, it applies no cube filter.
		/// </summary>
		[CompilationArgumentCounts(new int[] { 1, 1, 1, 1 })]
		public static Microsoft.FSharp.Collections.FSharpList<Aardvark.Base.V3d> readback(Aardvark.Rendering.IBackendTexture layers, int layer, Trafo3d vp, Aardvark.Base.V2d tc)
		{
			var unboxedLayers = (Aardvark.Rendering.Vulkan.Image)((object)layers);
			unboxedLayers.AddReference();
			var runtime = layers.Runtime;
			Aardvark.Base.V2i pixelCoord = new V2i(Aardvark.Base.V2d.Round(((new Aardvark.Base.V2d(layers.Size.XY))*tc)));
			if ((unboxedLayers.IsValid && Aardvark.Base.Vec.AllGreaterOrEqual(pixelCoord, 0)))
			{
				if (Aardvark.Base.Vec.AllSmaller(pixelCoord, layers.Size.XY))
				{
					// DownloadDepth yields a float matrix covering the 1x1 box, and element (0, 0)
					// holds the depth at pixelCoord.
					var matrixImage = DownloadOrRelease(unboxedLayers, () => runtime.DownloadDepth(layers, 0, layer, Aardvark.Base.Box2i.FromMinAndSize(pixelCoord, Aardvark.Base.V2i.II)));
					unboxedLayers.Dispose();
					var depthfinally = matrixImage[Aardvark.Base.V2i.Zero];
					Microsoft.FSharp.Collections.FSharpList<float> depthList = Microsoft.FSharp.Collections.FSharpList<float>.Cons(depthfinally, FSharpList<float>.Empty);

					// Normalizes the pixel index by the image size, the same way getWorldPostions
					// does.
					var vc = (new Aardvark.Base.V2d(pixelCoord)) / (new Aardvark.Base.V2d(layers.Size.XY));
					Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<float, Unit>, TextWriter, Unit, Unit, float> printer =
							new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<float, Unit>, TextWriter, Unit, Unit, float>("%A");

					// Writes the raw depth to Console.Out with %A formatting on every call, apart
					// from the Log warnings used elsewhere.
					PrintfModule.PrintFormatLineToTextWriter<FSharpFunc<float, Unit>>(Console.Out, printer).Invoke(depthfinally);

					Microsoft.FSharp.Collections.FSharpList<V3d> worldPositions =
					Microsoft.FSharp.Collections.ListModule.Map(new AppUtilities.FloatDepthToWorldPoint(vp, vc), depthList);

					if (worldPositions.IsEmpty){
						Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Collections.FSharpList<float>, Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Collections.FSharpList<Aardvark.Base.V3d>, Microsoft.FSharp.Core.Unit>>, Microsoft.FSharp.Core.Unit, string, Microsoft.FSharp.Core.Unit, Tuple<Microsoft.FSharp.Collections.FSharpList<float>, Microsoft.FSharp.Collections.FSharpList<V3d>>> arg24 =
						new PrintfFormat<FSharpFunc<FSharpList<float>, FSharpFunc<FSharpList<V3d>, Unit>>, Unit, string, Unit, Tuple<FSharpList<float>, FSharpList<V3d>>>("empty: %0A (%0A)");

						FSharpFunc<FSharpList<float>, FSharpList<V3d>>.InvokeFast<Unit>(
							PrintfModule.PrintFormatToStringThen<Unit, FSharpFunc<FSharpList<float>, FSharpFunc<FSharpList<V3d>, Unit>>>(FuncConvert.FromAction<string>(Aardvark.Base.Log.WriteWarn), arg24),
							depthList, worldPositions);
					}
					return worldPositions;

				}
			}
			unboxedLayers.Dispose();
			return FSharpList<V3d>.Empty;
		}
		/// <summary>
		/// Works like getWorldPostions but reads a chosen layer and takes the view-projection as vp
		/// instead of building it from a camera; an empty depth list returns early without a
		/// warning.
		/// </summary>
		[CompilationArgumentCounts(new int[] { 1, 1, 1, 1 })]
		public static Microsoft.FSharp.Collections.FSharpList<V3d> ReadbackColorDepthSamples(Aardvark.Rendering.IBackendTexture layers, int layer, Trafo3d vp, Aardvark.Base.V2d tc)
		{
			var unboxedLayers = (Aardvark.Rendering.Vulkan.Image)((object)layers);
			unboxedLayers.AddReference();
			var runtime = layers.Runtime;
			Aardvark.Base.V2i pixelCoord = new V2i(Aardvark.Base.V2d.Round(((new Aardvark.Base.V2d(layers.Size.XY))*tc)));
			if ((unboxedLayers.IsValid && Aardvark.Base.Vec.AllGreaterOrEqual(pixelCoord, 0)))
			{
				if (Aardvark.Base.Vec.AllSmaller(pixelCoord, layers.Size.XY))
				{
					Aardvark.Base.PixImage<float> image = new Aardvark.Base.PixImage<float>(Aardvark.Base.Col.Format.RGBA, Aardvark.Base.V2i.II);
					// The download fills image in place, and the lambda returns it only so that
					// DownloadOrRelease has a value to pass through.
					DownloadOrRelease(unboxedLayers, () => { runtime.Download(layers, (Aardvark.Base.PixImage)image, 0, layer, pixelCoord, ((Aardvark.Base.PixImage)image).Size); return image; });
					unboxedLayers.Dispose();
					var value = new V4d(image.GetMatrix<C4f>()[Aardvark.Base.V2i.Zero]);

					Microsoft.FSharp.Collections.FSharpList<double> depthList =
						  Microsoft.FSharp.Collections.SeqModule.ToList<double>(new AppUtilities.ComponentBelowOneIterator(value, 0, 0.0));

					if (depthList.IsEmpty){
						return FSharpList<Aardvark.Base.V3d>.Empty;
					}
					var vc = (new Aardvark.Base.V2d(pixelCoord)) / (new Aardvark.Base.V2d(layers.Size.XY));


					Microsoft.FSharp.Collections.FSharpList<V3d> worldPositions =
					Microsoft.FSharp.Collections.ListModule.Map(new AppUtilities.DepthToWorldSample(vp, vc), depthList);
					// Uses the same -1 to 1 cube as getWorldPostions.
					Microsoft.FSharp.Collections.FSharpList<V3d> filteredPositions = Microsoft.FSharp.Collections.ListModule.Filter(AppUtilities.UnitCubeMembership.Instance, worldPositions);
					if (filteredPositions.IsEmpty){
						Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Collections.FSharpList<double>, Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Collections.FSharpList<Aardvark.Base.V3d>, Microsoft.FSharp.Core.Unit>>, Microsoft.FSharp.Core.Unit, string, Microsoft.FSharp.Core.Unit, Tuple<Microsoft.FSharp.Collections.FSharpList<double>, Microsoft.FSharp.Collections.FSharpList<V3d>>> arg24 =
						new PrintfFormat<FSharpFunc<FSharpList<double>, FSharpFunc<FSharpList<V3d>, Unit>>, Unit, string, Unit, Tuple<FSharpList<double>, FSharpList<V3d>>>("empty: %0A (%0A)");

						FSharpFunc<FSharpList<double>, FSharpList<V3d>>.InvokeFast<Unit>(
							PrintfModule.PrintFormatToStringThen<Unit, FSharpFunc<FSharpList<double>, FSharpFunc<FSharpList<V3d>, Unit>>>(FuncConvert.FromAction<string>(Aardvark.Base.Log.WriteWarn), arg24),
							depthList, worldPositions);
					}
					return filteredPositions;

				}
			}
			unboxedLayers.Dispose();
			return FSharpList<V3d>.Empty;
		}

		/// <summary>
		/// Runs download and returns its value; if it throws, it disposes image and rethrows with
		/// the original stack trace. On success it leaves the image alone, so the caller still
		/// holds the reference and must dispose it.
		/// </summary>
		private static T DownloadOrRelease<T>(Aardvark.Rendering.Vulkan.Image image, Func<T> download)
		{
			try
			{
				return download();
			}
			catch
			{
				image.Dispose();
				throw;
			}
		}

		/// <summary>
		/// A hand-written F# sequence state machine that yields each V4d component below 1.0.
		/// StateIndex holds the last component emitted (1 for X up to 4 for W), 0 before the first
		/// and 5 once finished; the StateIndex &lt; k guards keep a later call from revisiting
		/// earlier components.
		/// </summary>
		[Serializable]
		[CompilationMapping(SourceConstructFlags.Closure)]
		internal sealed class ComponentBelowOneSequence : GeneratedSequenceBase<double>
		{
			public Aardvark.Base.V4d value;
			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			public int StateIndex;
			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			public double current;


			public ComponentBelowOneSequence(Aardvark.Base.V4d value, int stateIndex, double current)
			{
				this.value = value;
				this.StateIndex = stateIndex;
				this.current = current;
			}
			/// <summary>
			/// Returns 1 after storing the next value in current and 0 when no component is left;
			/// next is never set, because this sequence never chains into another.
			/// </summary>
			public override int GenerateNext(ref IEnumerable<double> next)
			{
				if (this.StateIndex < 1 && this.value.X < 1.0)
				{
					this.StateIndex = 1;
					this.current = this.value.X;
					return 1;
				}
				if (this.StateIndex < 2 && this.value.Y < 1.0)
				{
					this.StateIndex = 2;
					this.current = this.value.Y;
					return 1;
				}
				if (this.StateIndex < 3 && this.value.Z < 1.0)
				{
					this.StateIndex = 3;
					this.current = this.value.Z;
					return 1;
				}
				if (this.StateIndex < 4 && this.value.W < 1.0)
				{
					this.StateIndex = 4;
					this.current = this.value.W;
					return 1;
				}
				// From state 5 every guard fails, so further calls keep returning 0.
				this.StateIndex = 5;
				this.current = 0.0;
				return 0;
			}
			public override void Close()
			{
				this.StateIndex = 5;
			}
			/// <summary>
			/// Every state reports false, so stopping early needs no cleanup.
			/// </summary>
			public override bool CheckClose
			{
				get
				{
					switch (this.StateIndex)
					{
					case 0:
					case 5:
						return false;
					case 1:
						return false;
					case 2:
						return false;
					case 3:
						return false;
					case 4:
						break;
					default:
						return false;
					}
					return false;
				}
			}
			[DebuggerNonUserCode]
			public override double LastGenerated
			{
				get
				{
					return this.current;
				}
			}
			[DebuggerNonUserCode]
			public override IEnumerator<double> GetFreshEnumerator()
			{
				return new AppUtilities.ComponentBelowOneSequence(this.value, 0, 0.0);
			}
		}
		/// <summary>
		/// Unprojects a depth at a fixed normalized pixel coordinate into world space.
		/// </summary>
		[Serializable]
		internal sealed class DepthToWorldPoint : FSharpFunc<double, Aardvark.Base.V3d>
		{
			public Aardvark.Base.V2d tc;
			public Aardvark.Base.Trafo3d vp;

			[DebuggerNonUserCode]
			internal DepthToWorldPoint(Aardvark.Base.V2d tc, Aardvark.Base.Trafo3d vp)
			{
				this.tc = tc;
				this.vp = vp;
			}
			public override V3d Invoke(double depth)
			{
				// x maps 0..1 to -1..1, and y is flipped so row 0 becomes +1; for example, tc
				// (0.25, 0.25) gives (-0.5, 0.5). The depth is used unchanged as NDC z.
				var screenNdc = new V3d(2.0 * this.tc.X - 1.0, 1.0 - 2.0 * this.tc.Y, depth);
				// TransformPosProj applies vp.Backward, the inverse view-projection, and then
				// divides by w.
				return Aardvark.Base.Mat.TransformPosProj(this.vp.Backward, screenNdc);
			}
		}
		[Serializable]
		internal sealed class UnitCubeContainment : FSharpFunc<V3d, bool>
		{
			[DebuggerNonUserCode]
			internal UnitCubeContainment()
			{
			}
			public override bool Invoke(V3d p)
			{
				// Centered at the origin with size 2 on each axis, giving the box from (-1,-1,-1)
				// to (1,1,1).
				var box = Box3d.FromCenterAndSize(Aardvark.Base.V3d.OOO, Aardvark.Base.V3d.III*2.0);
				return box.Contains(p);
			}
			/// <summary>
			/// The class holds no state, so one shared instance serves every filter call.
			/// </summary>
			internal static readonly UnitCubeContainment Instance = new AppUtilities.UnitCubeContainment();
		}
		/// <summary>
		/// Float counterpart of DepthToWorldPoint for depth-buffer values; its constructor takes vp
		/// before tc.
		/// </summary>
		[Serializable]
		internal sealed class FloatDepthToWorldPoint : FSharpFunc<float, Aardvark.Base.V3d>
		{
			public Aardvark.Base.Trafo3d vp;
			public Aardvark.Base.V2d tc;

			[DebuggerNonUserCode]
			internal FloatDepthToWorldPoint(Aardvark.Base.Trafo3d vp, Aardvark.Base.V2d tc)
			{
				this.vp = vp;
				this.tc = tc;
			}
			public override V3d Invoke(float depth)
			{
				var screenNdc = new V3d(2.0 * this.tc.X - 1.0, 1.0 - 2.0 * this.tc.Y, (double)depth);
				return Aardvark.Base.Mat.TransformPosProj(this.vp.Backward, screenNdc);
			}
		}
		/// <summary>
		/// The same state machine as ComponentBelowOneSequence, used by ReadbackColorDepthSamples.
		/// </summary>
		[Serializable]
		[CompilationMapping(SourceConstructFlags.Closure)]
		internal sealed class ComponentBelowOneIterator : GeneratedSequenceBase<double>
		{
			public Aardvark.Base.V4d value;
			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			public int StateIndex;
			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			public double current;


			public ComponentBelowOneIterator(Aardvark.Base.V4d value, int stateIndex, double current)
			{
				this.value = value;
				this.StateIndex = stateIndex;
				this.current = current;
			}
			public override int GenerateNext(ref IEnumerable<double> next)
			{
				if (this.StateIndex < 1 && this.value.X < 1.0)
				{
					this.StateIndex = 1;
					this.current = this.value.X;
					return 1;
				}
				if (this.StateIndex < 2 && this.value.Y < 1.0)
				{
					this.StateIndex = 2;
					this.current = this.value.Y;
					return 1;
				}
				if (this.StateIndex < 3 && this.value.Z < 1.0)
				{
					this.StateIndex = 3;
					this.current = this.value.Z;
					return 1;
				}
				if (this.StateIndex < 4 && this.value.W < 1.0)
				{
					this.StateIndex = 4;
					this.current = this.value.W;
					return 1;
				}
				this.StateIndex = 5;
				this.current = 0.0;
				return 0;
			}
			public override void Close()
			{
				this.StateIndex = 5;
			}
			public override bool CheckClose
			{
				get
				{
					switch (this.StateIndex)
					{
					case 0:
					case 5:
						return false;
					case 1:
						return false;
					case 2:
						return false;
					case 3:
						return false;
					case 4:
						break;
					default:
						return false;
					}
					return false;
				}
			}
			[DebuggerNonUserCode]
			public override double LastGenerated
			{
				get
				{
					return this.current;
				}
			}
			[DebuggerNonUserCode]
			public override IEnumerator<double> GetFreshEnumerator()
			{
				return new AppUtilities.ComponentBelowOneIterator(this.value, 0, 0.0);
			}
		}
		/// <summary>
		/// Performs the same unprojection as DepthToWorldPoint, with vp first in the constructor.
		/// </summary>
		[Serializable]
		internal sealed class DepthToWorldSample : FSharpFunc<double, Aardvark.Base.V3d>
		{
			public Aardvark.Base.Trafo3d vp;
			public Aardvark.Base.V2d tc;

			[DebuggerNonUserCode]
			internal DepthToWorldSample(Aardvark.Base.Trafo3d vp, Aardvark.Base.V2d tc)
			{
				this.vp = vp;
				this.tc = tc;
			}
			public override V3d Invoke(double depth)
			{
				var screenNdc = new V3d(2.0 * this.tc.X - 1.0, 1.0 - 2.0 * this.tc.Y, depth);
				return Aardvark.Base.Mat.TransformPosProj(this.vp.Backward, screenNdc);
			}
		}
		/// <summary>
		/// Performs the same cube test as UnitCubeContainment, used by ReadbackColorDepthSamples.
		/// </summary>
		[Serializable]
		internal sealed class UnitCubeMembership : FSharpFunc<V3d, bool>
		{
			[DebuggerNonUserCode]
			internal UnitCubeMembership()
			{
			}
			public override bool Invoke(V3d p)
			{
				var box = Box3d.FromCenterAndSize(Aardvark.Base.V3d.OOO, Aardvark.Base.V3d.III*2.0);
				return box.Contains(p);
			}
			internal static readonly UnitCubeMembership Instance = new AppUtilities.UnitCubeMembership();
		}
	}
}
