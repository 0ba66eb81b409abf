/*
 * Reads and writes project state as JSON with System.Text.Json, storing every vector as a
 * three-number array. Annotations and transfer-function points have nested writer and reader
 * helpers, and the project reader calls those helpers. tryDeserialize reads a whole project and
 * uses its stored version (0 to 4) to decide which fields to expect; any failure is logged and
 * returned as None. tryOfStore instead builds a fresh version-4 project from a volume store's
 * info, with defaults derived from its Otsu threshold, histogram ranges and size.
 */
using Aardvark.Base;
using Aardvark.Volumes;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json;
using fs = VolumeBrowser.ProjectModule;

namespace VolumeBrowser {
    /// <summary>
    /// Contains functions for writing and reading projects.
    /// </summary>
    public static partial class ProjectModule {
        /// <summary>
        /// Emits a property name, so the writer must currently be inside an object; the value is
        /// the array [X, Y, Z], which ReadVector reads back.
        /// </summary>
        public static void WriteVector(Utf8JsonWriter x, string n, V3d v) {
            x.WritePropertyName(n);
            x.WriteStartArray();
            x.WriteNumberValue(v.X);
            x.WriteNumberValue(v.Y);
            x.WriteNumberValue(v.Z);
            x.WriteEndArray();
        }

        /// <summary>
        /// Only a three-element array is accepted and any other length throws; a non-array or
        /// non-numeric element also throws from System.Text.Json, so callers depend on an enclosing
        /// catch.
        /// </summary>
        public static V3d ReadVector(JsonElement a) {
            var len0 = a.GetArrayLength();
            if (len0 == 3)
            {
                var vx = a[0].GetDouble();
                var vy = a[1].GetDouble();
                var vz = a[2].GetDouble();
                return new V3d(vx, vy, vz);
            }
            throw new Exception("v3d with wrong number of array elements");
        }

        internal static class Annotation {
            /// <summary>
            /// Always stamps version 3, so deserialize will expect and read both showSphere and id.
            /// Point writes "p"; Line writes "p0" and "p1".
            /// </summary>
            internal static void writeTo(Utf8JsonWriter w, VolumeBrowser.Annotation anno) {
                w.WriteStartObject();

                w.WriteNumber("version", 3);
                {
                    var e = anno.kind;
                    if (e is AnnotationKind.Point pp)
                    {
                        w.WriteString("kind", "point");
                        fs.WriteVector(w, "p", pp._position);
                    }
                    else if (e is AnnotationKind.Line line)
                    {
                        w.WriteString("kind", "line");
                        fs.WriteVector(w, "p0", line._p0);
                        fs.WriteVector(w, "p1", line._p1);
                    }
                }

                w.WriteString("message", anno.message);
                fs.WriteVector(w, "camera", anno.camera);
                w.WriteBoolean("selected", anno.selected);
                w.WriteBoolean("showSphere", anno.showSphere);
                w.WriteString("id", anno.id); 

                w.WriteEndObject();
            }

            /// <summary>
            /// Which fields are required depends on the entry's version: showSphere exists from
            /// version 2 and id from version 3. An unknown kind string throws.
            /// </summary>
            internal static VolumeBrowser.Annotation deserialize(JsonElement json) {
                var version = json.GetProperty("version").GetInt32();
                var kind = json.GetProperty("kind").GetString() switch {
                    "line" => AnnotationKind.NewLine(fs.ReadVector(json.GetProperty("p0")), fs.ReadVector(json.GetProperty("p1"))),
                    "point" => AnnotationKind.NewPoint(fs.ReadVector(json.GetProperty("p"))),
                    var x => throw new Exception("kind " + x + " not recognized"),
                };

                var message = json.GetProperty("message").GetString();
                var camera = fs.ReadVector(json.GetProperty("camera"));
                var selected = json.GetProperty("selected").GetBoolean();
                
                bool showSphere;
                // Entries older than version 2 have no showSphere and default to false.
                if (version > 1)
                    showSphere = json.GetProperty("showSphere").GetBoolean();
                else
                    showSphere = false;
                
                string id;
                // Entries older than version 3 get a fresh GUID, so loading the same old file
                // twice yields different ids.
                if (version >= 3)
                    id = json.GetProperty("id").GetString();
                else
                    id = Guid.NewGuid().ToString(format: null, CultureInfo.InvariantCulture);

                return new VolumeBrowser.Annotation(kind, camera, message, selected, showSphere, id);
            }
        }

        internal static class TransferFunction {
            /// <summary>
            /// Walks the F# list by Head and Tail until it is empty and writes one {density, r, g,
            /// b, opacity} object per point; an empty list produces [].
            /// </summary>
            internal static void writeTo(Utf8JsonWriter w, FSharpList<Aardvark.Volumes.Coord> tf) {
                w.WriteStartArray();

                for (var lp = tf; !lp.IsEmpty; lp = lp.Tail) {
                    var hx1 = lp.Head;
                    {
                        w.WriteStartObject();
                        w.WriteNumber("density", hx1.density);
                        w.WriteNumber("r", hx1.color.R);
                        w.WriteNumber("g", hx1.color.G);
                        w.WriteNumber("b", hx1.color.B);
                        w.WriteNumber("opacity", hx1.opacity);
                        w.WriteEndObject();
                    }
                }

                w.WriteEndArray();
            }

            /// <summary>
            /// Any non-array element gives None, and so does an item with a missing or mistyped
            /// field, because the catch swallows it. One bad point therefore discards the whole
            /// transfer function, not just that point.
            /// </summary>
            internal static FSharpOption<FSharpList<Aardvark.Volumes.Coord>> tryRead(JsonElement e) {
                switch (e.ValueKind) {
                    case JsonValueKind.Array:
                        try {
                            var len = e.GetArrayLength();
                            // List.init builds the list eagerly, so an exception from an item is
                            // raised inside the try rather than later when the list is used.
                            return FSharpOption<FSharpList<Aardvark.Volumes.Coord>>.Some(
                                ListModule.Initialize(len, FSharpFunc<int, Aardvark.Volumes.Coord>.FromConverter(
                                    i => {
                                        var item = e[i];
                                        var density = item.GetProperty("density").GetDouble();
                                        // The colour channels are read as single precision to fit
                                        // C3f, while density and opacity stay double.
                                        var r = item.GetProperty("r").GetSingle();
                                        var g = item.GetProperty("g").GetSingle();
                                        var b = item.GetProperty("b").GetSingle();
                                        var opacity = item.GetProperty("opacity").GetDouble();

                                        return new Aardvark.Volumes.Coord(density, new C3f(r, g, b), opacity);
                                    }
                                ))
                            );
                        }
                        catch {
                            return null;
                        }

                    default:
                        return null;
                }
            }
        }


        /// <summary>
        /// Tries to deserialize a project from a json string.
        /// </summary>
        public static FSharpOption<Project> tryDeserialize(string json) {
            // Every exception below, including a missing required property, is caught at the end,
            // logged and turned into None.
            try {
                var doc = JsonDocument.Parse(json);
                var j = doc.RootElement;

                var version = j.GetProperty("version").GetInt32();
                // Versions 0 to 4 pass this check, but version 0 is still rejected later when the
                // annotations are read.
                if (version < 0 || version > 4)
                    throw new Exception("bad version: " + version.ToString(CultureInfo.InvariantCulture));
                
                // created is parsed with the invariant culture; an unparsable string aborts the
                // load.
                var created = DateTime.Parse(j.GetProperty("created").GetString(), CultureInfo.InvariantCulture);               

                FSharpOption<string> name;
                // The name field exists from version 3; a null or empty name becomes None.
                if (version >= 3) {
                    var n = j.GetProperty("name").GetString();
                    if (string.IsNullOrEmpty(n)) name = null;
                    else name = FSharpOption<string>.Some(n);
                }
                else {
                    name = null;
                }

                var store = j.GetProperty("store").GetString();
                var iso = j.GetProperty("iso").GetDouble();
                // The mode is trimmed and lowercased before matching, so " DVR " gives Dvr; any
                // unrecognised value falls back to Iso instead of failing.
                var mode = j.GetProperty("renderMode").GetString().Trim().ToLower() switch {
                    "iso" => VolumeRenderMode.Iso,
                    "dvr" => VolumeRenderMode.Dvr,
                    "exp" => VolumeRenderMode.Experimental,
                    _ => VolumeRenderMode.Iso
                };
                var skipping = j.GetProperty("skipping").GetBoolean();
                var lighting = j.GetProperty("lighting").GetBoolean();
                
                // slices must be an array of exactly three integers, or the whole load fails.
                var slices = j.GetProperty("slices") switch 
                {
                    { ValueKind: JsonValueKind.Array } s when s.GetArrayLength() == 3 => 
                        new V3i(s[0].GetInt32(), s[1].GetInt32(), s[2].GetInt32()),
                    _ => throw new Exception("bad slices")
                };

                // orbit is a nested object holding a three-number center array plus radius, phi
                // and theta.
                var orbit = j.GetProperty("orbit");
                var orbitCenter = orbit.GetProperty("center") switch
                {
                    { ValueKind: JsonValueKind.Array } v when v.GetArrayLength() == 3 =>
                    new V3d(v[0].GetDouble(), v[1].GetDouble(), v[2].GetDouble()),
                    _ => throw new Exception("bad slices")
                };
                var orbitRadius = orbit.GetProperty("radius").GetDouble();
                var orbitPhi = orbit.GetProperty("phi").GetDouble();
                var orbitTheta = orbit.GetProperty("theta").GetDouble();


                FSharpOption<Box3d> bounds;
                // worldBounds exists from version 3; a box that Box3d reports as invalid becomes
                // None instead of failing the load.
                if (version >= 3) {
                    var p = j.GetProperty("worldBounds");
                    var pmin = fs.ReadVector(p.GetProperty("min"));
                    var pmax = fs.ReadVector(p.GetProperty("max"));
                    var pp = new Box3d(pmin, pmax);
                    if (pp.IsInvalid) bounds = null;
                    else bounds = FSharpOption<Box3d>.Some(pp);
                }
                else {
                    bounds = null;
                }

                FSharpList<VolumeBrowser.Annotation> annotations;
                // Version 1 has no annotations, version 2 and later read the array, and version 0
                // reaches the throw.
                if (version == 1)
                    annotations = FSharpList<VolumeBrowser.Annotation>.Empty;
                else if (version >= 2) {
                    var annotationsJson = j.GetProperty("annotations");
                    var len = annotationsJson.GetArrayLength();
                    // Fs is a lazy local iterator, but Seq.toList consumes it immediately, so
                    // annotation errors surface inside the try.
                    annotations = SeqModule.ToList(Fs());

                    IEnumerable<VolumeBrowser.Annotation> Fs() {
                        for (int x = 0; x <= len - 1; x++)
                            {
                                int i = x;
                                yield return fs.Annotation.deserialize(annotationsJson[i]);
                            }
                    }
                }
                else {
                    throw new Exception("wrong version");
                }

                FSharpOption<FSharpList<Aardvark.Volumes.Coord>> tf;
                // transfer, info and selectedAnnotation are optional at every version and are None
                // when absent. A malformed transfer becomes None through tryRead without failing
                // the project.
                if (j.TryGetProperty("transfer", out var t))
                    tf = fs.TransferFunction.tryRead(t);
                else
                    tf = null;

                FSharpOption<string> info;
                if (j.TryGetProperty("info", out var e))
                    info = FSharpOption<string>.Some(e.GetString());
                else
                    info = null;


                FSharpOption<string> selectedAnnotation;
                if (j.TryGetProperty("selectedAnnotation", out var ee))
                    selectedAnnotation = FSharpOption<string>.Some(ee.GetString());
                else
                    selectedAnnotation = null;


                // The stored version is passed through unchanged rather than raised to the current
                // one.
                return FSharpOption<Project>.Some(new Project(version, created, store, name, info,
                    iso, mode, skipping, lighting, bounds,
                    slices, orbitCenter, orbitRadius, orbitPhi, orbitTheta, annotations, selectedAnnotation,
                    tf));
            }
            catch (Exception e) {
                // The exception is logged as a warning and the caller only sees None.
                Log.Warn("[Project] could not parse json {0}", e);
                return null;
            }
        }

        /// <summary>
        /// Tries to create a project from a volume store.
        /// </summary>
        internal static FSharpOption<RangedProject<Velvilio.Volumes.Api.DataRanges, Project, VolumeStoreInfo>> BuildProject(string storePath, FSharpOption<VolumeStoreInfo> matchValue, Unit unitVar) {
            // Requires matchValue to be Some; tryOfStore only calls this after a non-null check.
            var info = matchValue.Value;

            // The Otsu threshold serves both as the initial iso value and as the peak of the
            // default transfer function.
            var iso = info.GetOtsuThreshold();
            var size = new V3d(info.Size);

            
            var ranges = Velvilio.Volumes.Api.Histogram.computeHistogramAndRanges(info);
            
            

            // Builds a tent of three points with opacities 0, 0.5 and 0 at iso - 0.15w, iso and
            // iso + 0.15w, where w is thresholdRange.Size and the outer densities are clamped to
            // [0, 1]. Example: iso 0.4 and w 1.0 give 0.25, 0.4 and 0.55; iso 0.1 gives a lower
            // point of 0.0, since -0.05 is clamped.
            var tf =
                FSharpList<Aardvark.Volumes.Coord>.Cons(
                    new Aardvark.Volumes.Coord(Math.Max(0.0, iso - 0.15*(ranges.thresholdRange.Size)), C3f.White, 0.0),
                    FSharpList<Aardvark.Volumes.Coord>.Cons(
                        new Aardvark.Volumes.Coord(iso, C3f.White, 0.5), 
                        FSharpList<Aardvark.Volumes.Coord>.Cons(
                            new Aardvark.Volumes.Coord(Math.Min(1.0, iso + 0.15*(ranges.thresholdRange.Size)), C3f.White, 0.0), 
                            FSharpList<Aardvark.Volumes.Coord>.Empty
                            )
                        )
                    );

            V3i slices;
            // Each slice starts at the middle index by integer division, for example size 101
            // gives 50.
            slices = new V3i(info.Size.X / 2, info.Size.Y / 2, info.Size.Z / 2);
            // bb scales the volume so that its longest side is 1; size (200,100,50) gives size
            // (1,0.5,0.25) and centre (0.5,0.25,0.125), and the orbit radius becomes 4.0.
            Box3d bb = new Box3d(V3d.Zero, size/size.NormMax);
            var orbitRadius = bb.Size.NormMax * 4.0;
            // Unlike bb, the world bounds stay in voxel units.
            var bounds = new Box3d(V3d.Zero, size);

            // The project name is the store's file name without its extension.
            string name = System.IO.Path.GetFileNameWithoutExtension(storePath);
            // The new project has version 4, the local creation time, Iso mode, skipping off and
            // lighting on, with no info, no annotations and no selected annotation.
            return FSharpOption<RangedProject<Velvilio.Volumes.Api.DataRanges, Project, VolumeStoreInfo>>.Some(new RangedProject<Velvilio.Volumes.Api.DataRanges, Project, VolumeStoreInfo>(
                ranges,
                new Project(4, DateTime.Now, storePath, FSharpOption<string>.Some(name), null, iso, VolumeRenderMode.Iso, false, true, FSharpOption<Box3d>.Some(bounds),
                slices, bb.Center, orbitRadius, 0.0, 0.0, FSharpList<VolumeBrowser.Annotation>.Empty, null, FSharpOption<FSharpList<Aardvark.Volumes.Coord>>.Some(tf)),
                info
            ));
        }

        /// <summary>
        /// Tries to create a project from a volume store, by looking at the specified path.
        /// </summary>
        public static FSharpOption<RangedProject<Velvilio.Volumes.Api.DataRanges, Project, VolumeStoreInfo>> tryOfStore(string storePath) {
            // TryOfFile returns None when the path does not yield store info, and this method then
            // returns None as well.
            var matchValue = VolumeStoreInfo.TryOfFile(storePath);
            if (matchValue != null)
                return fs.BuildProject(storePath, matchValue, null);
            else
                return null;
        }
    }
}
