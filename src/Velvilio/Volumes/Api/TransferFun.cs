/*
 * Turns a JSON array of transfer-function points into an F# list of Coord values. Each element
 * supplies a hex color, a density and an opacity. Any failure is logged and yields an empty list
 * instead of an exception.
 */
using Aardvark.Base;
using Aardvark.Volumes;
using Microsoft.FSharp.Collections;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Globalization;
using System.Linq;

namespace Velvilio.Volumes.Api
{
    public static class TransferFun
    {
        public static FSharpList<Coord> parse(string json)
        {
            try
            {
                var rest = JArray.Parse(json);
        
                var parsed = ListModule.OfSeq(rest.ToList().Select(o => {
                    // An element that is not a JSON object throws here and ends up in the catch
                    // below.
                    var obj = (JObject)o;
                    // The color is read as six hex digits RRGGBB with no prefix; a leading '#' or
                    // a shorter string makes the parsing below throw.
                    var colStr = obj.GetValue("color").Value<string>().Trim();
                    byte r = byte.Parse(colStr.Substring(0,2), NumberStyles.HexNumber);
                    byte g = byte.Parse(colStr.Substring(2,2), NumberStyles.HexNumber);
                    byte b = byte.Parse(colStr.Substring(4,2), NumberStyles.HexNumber);
                    var density = obj.GetValue("density").Value<Double>();
                    var opacity = obj.GetValue("opacity").Value<Double>();
                    // The byte color is converted to float channels before being stored with the
                    // density and opacity.
                    return new Coord(density, (new C3b(r,g,b)).ToC3f(), opacity);
                        
                    }));
                return parsed;
                    
            }
            catch(Exception e)
            {
                // Bad JSON, a missing key or a malformed color all land here, and the whole list
                // is discarded rather than just the faulty entry.
                Log.Warn("{0}", e);
                return FSharpList<Coord>.Empty;
            }   
        }
    }
}
