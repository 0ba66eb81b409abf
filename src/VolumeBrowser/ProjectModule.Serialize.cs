/*
 * Turns a Project into indented UTF-8 JSON text. A Utf8JsonWriter writes the properties in a fixed
 * order into a MemoryStream, and nested records and annotations go through writer helpers of the
 * same module. The buffer is decoded to a string once the writer is closed. Optional fields (name,
 * world box, transfer function, info, selected annotation) are checked against null, which is how
 * F# represents None.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Json;
using Aardvark.Base;
using Aardvark.Volumes;
using fs = VolumeBrowser.ProjectModule;

namespace VolumeBrowser {
    public static partial class ProjectModule {
        /// <summary>
        /// Writes the project as the JSON that tryDeserialize reads: no world bounds are written as
        /// an empty box, missing options are left out.
        /// </summary>
        public static string serialize(Project p) {
            using (var stream = new MemoryStream()) {
                using (var w = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = true })) {
                    w.WriteStartObject();
                    w.WriteNumber("version", p.Version);
                    // The round-trip "o" format with the invariant culture keeps full precision
                    // and does not depend on the machine's locale.
                    w.WriteString("created", p.Creation.ToString("o", CultureInfo.InvariantCulture));
                    // A name of None is written as an empty string rather than left out.
                    w.WriteString("name", p.Name == null ? "" : p.Name.Value);
                    w.WriteString("store", p.StorePath);
                    w.WriteNumber("iso", p.IsoThreshold);
                    // Dvr becomes "dvr" and Experimental becomes "exp"; every other mode falls
                    // through to "iso".
                    w.WriteString("renderMode", p.RenderMode == VolumeRenderMode.Dvr ? "dvr" : p.RenderMode == VolumeRenderMode.Experimental ? "exp" : "iso");
                    w.WriteBoolean("skipping", p.Skipping);
                    w.WriteBoolean("lighting", p.Lighting);
                    w.WritePropertyName("slices");
                    w.WriteStartArray();
                    w.WriteNumberValue(p.Slices.X);
                    w.WriteNumberValue(p.Slices.Y);
                    w.WriteNumberValue(p.Slices.Z);
                    w.WriteEndArray();
                    w.WriteStartObject("orbit");
                    fs.WriteVector(w, "center", p.OrbitCenter);
                    w.WriteNumber("radius", p.OrbitRadius);
                    w.WriteNumber("phi", p.OrbitPhi);
                    w.WriteNumber("theta", p.OrbitTheta);
                    w.WriteEndObject();
                    // Min (1,1,1) lies above max (0,0,0), so the box written for None is inverted.
                    var bounds = p.WorldBox == null ? new Box3d(V3d.III, V3d.OOO) : p.WorldBox.Value;
                    w.WriteStartObject("worldBounds");
                    fs.WriteVector(w, "min", bounds.Min);
                    fs.WriteVector(w, "max", bounds.Max);
                    w.WriteEndObject();
                    w.WriteStartArray("annotations");
                    // Walks the F# list from head to tail, so annotations keep their list order,
                    // and an empty list gives [].
                    for (var l = p.Annotations; !l.IsEmpty; l = l.Tail)
                        fs.Annotation.writeTo(w, l.Head);
                    w.WriteEndArray();
                    if (p.TransferFunction != null) {
                        w.WritePropertyName("transfer");
                        fs.TransferFunction.writeTo(w, p.TransferFunction.Value);
                    }
                    if (p.DataInfo != null) w.WriteString("info", p.DataInfo.Value);
                    if (p.SelectedAnnotation != null) w.WriteString("selectedAnnotation", p.SelectedAnnotation.Value);
                    w.WriteEndObject();
                }
                // The inner using has ended here, so the writer is disposed and has flushed its
                // buffered output into the stream before ToArray reads it.
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }
    }
}
