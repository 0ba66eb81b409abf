/*
 * Builds a transfer-function editor as an Aardvark.UI DOM node, turning adaptive curve, histogram,
 * iso and range values into JSON strings for the browser and browser events back into messages.
 * transferUi maps the inputs to strings, combines most of them into one versioned info message,
 * and sends it and the curve string over two channels named tfData and tfstr. A boot script passes
 * those messages to createTransfer and setTransfer. The script reports edits through the onchange,
 * onisochange and onisodone events that transferUi registers. Two reflective helpers bind generic
 * library functions to the needed type at run time.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using Aardvark.Base;
using Aardvark.UI;
using FSharp.Data.Adaptive;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

using Aardvark.Volumes;

namespace Velvilio.Volumes.Api
{

    public static partial class UI
    {
        /// <summary>
        /// Script references for the widget, passed to HigherOrderTags.require at the end of
        /// transferUi.
        /// </summary>
        internal static FSharpList<Reference> transferLib => Comparison.ReferenceList.References;

        /// <summary>
        /// Searches ChannelThings for the first public static generic method that returns Channel
        /// and takes one IAdaptiveValue&lt;&gt; parameter, closes it over T and invokes it
        /// statically; First throws InvalidOperationException if no method matches.
        /// </summary>
        static Channel ToChannel<T>(IAdaptiveValue<T> value)
        {
            var method = typeof(ChannelThings).GetMethods(BindingFlags.Public | BindingFlags.Static)
                .First(m =>
                    m.IsGenericMethodDefinition &&
                    m.ReturnType == typeof(Channel) &&
                    m.GetParameters().Length == 1 &&
                    m.GetParameters()[0].ParameterType.IsGenericType &&
                    m.GetParameters()[0].ParameterType.GetGenericTypeDefinition() == typeof(IAdaptiveValue<>));
            return (Channel)method.MakeGenericMethod(typeof(T)).Invoke(null, new object[] { value });
        }

        /// <summary>
        /// Resolves HigherOrderTags.onBootChannels by name, closes it over msg and invokes it with
        /// the channels, boot script and node.
        /// </summary>
        static DomNode<msg> OnBootWithChannels<msg>(FSharpList<Tuple<string, Channel>> channels, string boot, DomNode<msg> node)
        {
            var method = typeof(HigherOrderTags).GetMethod("onBootChannels", BindingFlags.Public | BindingFlags.Static);
            return (DomNode<msg>)method.MakeGenericMethod(typeof(msg)).Invoke(null, new object[] { channels, boot, node });
        }

        /// <summary>
        /// update receives curves parsed from onchange, updateIso receives values parsed from
        /// onisochange, and isoDone fires on onisodone; iso only triggers the iso string, whose
        /// text comes from realIso.
        /// </summary>
        public static DomNode<msg> transferUi<msg>
            (
                FSharpList<Tuple<string, AttributeValue<msg>>> att,
                FSharpFunc<FSharpList<Coord>, msg> update,
                FSharpFunc<double, msg> updateIso,
                FSharpFunc<Unit, msg> isoDone,
                IAdaptiveValue<FSharpOption<FSharpList<Coord>>> tf,
                IAdaptiveValue<FSharpOption<double[]>> histo,
                IAdaptiveValue<Range1i> histoRange,
                IAdaptiveValue<double> iso,
                IAdaptiveValue<double> realIso,
                IAdaptiveValue<double> maxValue,
                IAdaptiveValue<Range1d> interval
            )
        {

            IAdaptiveValue<string> tfText;
            // The counter is boxed so the map closure can increment it on every evaluation of
            // tfText.
            var i = new StrongBox<int>(0);
            tfText = AValModule.map<FSharpOption<FSharpList<Coord>>, string>(
                        FSharpFunc<FSharpOption<FSharpList<Coord>>, string>.FromConverter(tfOpt => { 
                            // ver goes into the first point only, as "dummy", so each
                            // recomputation yields a new string even when the curve is unchanged,
                            // for example version 3 and then 4 for the same points.
                            var ver = Interlocked.Increment(ref i.Value);

                                // An F# None option is null here, so a missing curve is sent as an
                                // empty array.
                                if (tfOpt != null)
                                {
                                    var cont = tfOpt.Value;
                                    var elements = ListModule.MapIndexed(FuncConvert.FromFunc<int, Coord, string>((index, p) => { 
                                        // The colour is written as six hex digits without a
                                        // prefix, so C3b(255,128,0) becomes "FF8000".
                                        var c = p.color.ToC3b();
                                        if (index == 0)
                                        {
                                            return string.Format(CultureInfo.InvariantCulture,
                                                "{{\"density\":{0:F6},\"opacity\":{1:F6},\"color\":\"{2:X2}{3:X2}{4:X2}\",\"dummy\":{5}}}",
                                                p.density, p.opacity, c.R, c.G, c.B, ver);
                                        }
                                        return string.Format(CultureInfo.InvariantCulture,
                                            "{{\"density\":{0:F6},\"opacity\":{1:F6},\"color\":\"{2:X2}{3:X2}{4:X2}\"}}",
                                            p.density, p.opacity, c.R, c.G, c.B);
                                    }), cont);

                                    return $"[{String.Join(",", elements)}]";
                                }
                                else
                                {
                                    return "[]";
                                }
                            })
                    ,
                    tf);
            // Each histogram bin is passed through ToHistogramValue and written with six decimals;
            // with no histogram, three zero bins are sent.
            var mhisto = AValModule.map<FSharpOption<double[]>, string>( 
                        FSharpFunc<FSharpOption<double[]>, string>.FromConverter(histoOpt => 
                            {
                                if (histoOpt != null) { 
                                    var h = histoOpt.Value;
                                    var elements = h.Map(d => ToHistogramValue(d).ToString("F6", CultureInfo.InvariantCulture));
                                    return $"[{String.Join(",", elements)}]";
                                }
                                else
                                {
                                    return "[0,0,0]";
                                }
                        }
                        )
                    ,
                    histo);
            // iso is the dependency, but realIso is read with AdaptiveToken.Top, so a change to
            // realIso alone does not recompute this string; it takes whatever realIso holds when
            // iso changes.
            var miso = AValModule.map<double, string>(FSharpFunc<double, string>.FromConverter(isoValue => realIso.GetValue(AdaptiveToken.Top).ToString("F6", CultureInfo.InvariantCulture))
                    ,
                    iso);
            // Separate counter that numbers each info message independently of the curve version.
            var infoVer = new StrongBox<int>(0);
            var info = AValModule.custom<string>(FSharpFunc<AdaptiveToken, string>.FromConverter(
                t =>
                {
                    // Dependencies are taken through t only for the histogram, iso string,
                    // histogram range and interval, so a change in any of them rebuilds info.
                    var h = mhisto.GetValue(t);
                    // The curve string is read with AdaptiveToken.Top, so info does not depend on
                    // tfText. A curve edit alone does not resend the full info message, which would
                    // make the page call createTransfer again. Curve updates go through the
                    // separate tfstr channel.
                    var tfStr = tfText.GetValue(AdaptiveToken.Top);
                    var isoStr = miso.GetValue(t);
                    var ver = Interlocked.Increment(ref infoVer.Value);
                    var hr = histoRange.GetValue(t);
                    var iv = interval.GetValue(t);
                    // Maps the fractional interval onto histogram indices, clamped below at 0 and
                    // above at hr.Max: with hr=[10,110] and iv=[0.2,0.5] this gives [30,60], and
                    // with iv=[-0.5,1.2] it gives [0,110].
                    var r = new Range1d(
                                // index of first visibke value in the histogram
                                Math.Max(0.0, iv.Min * hr.Size + hr.Min),
                                Math.Min(hr.Max, iv.Max * hr.Size + hr.Min)
                                );
                    // xdomain carries the raw histogram range and xrange the clamped visible range
                    // with six decimals.
                    return string.Format(CultureInfo.InvariantCulture,
                        "{{ \"version\": {0}, \"values\": {1}, \"initial\": {2}, \"iso\": {3}, \"xdomain\": {{ \"min\": {4}, \"max\": {5} }}, \"xrange\": {{ \"min\": {6:F6}, \"max\": {7:F6} }} }}",
                        ver, h, tfStr, isoStr, hr.Min, hr.Max, r.Min, r.Max);
                }));

        
            // On a tfData message the script builds the options and creates the widget. On a tfstr
            // message it only calls setTransfer, and it does so only after the first tfData
            // message has set self. Curve, iso and iso-done callbacks go back through
            // aardvark.processEvent under the event names registered below.
            var clientSide =
                String.Concat(new[] {
                    "(function() {",
                    "    var self = null;",
                    "    tfData.onmessage = function(ptsa) {",
                    "        var pts = JSON.parse(ptsa);",
                    "        var o = ",
                    "            { ",
                    "                values: pts.values,",
                    "                yrange: { min: 0.0, max: 1.0 },",
                    "                xdomain: pts.xdomain,",
                    "                initial: pts.initial,",
                    "                digits: 0, ",
                    "                changed: function(a) { aardvark.processEvent('__ID__', 'onchange', JSON.stringify(a)); },",
                    "                iso: pts.iso,",
                    "                isoChanged: function(i) { aardvark.processEvent('__ID__', 'onisochange', JSON.stringify(i)); },",
                    "                isoDone: function(i) { aardvark.processEvent('__ID__', 'onisodone'); }",
                    "            };",
                    "        self = createTransfer('__ID__', o);",
                    "    };",
                    "    tfstr.onmessage = function(tfa) {",
                    "        var tf = JSON.parse(tfa);",
                    "        if(self) self.setTransfer(tf);",
                    "    };",
                    "})();"
                });
            // The onchange payload is parsed by TransferFun.parse into coordinates before update
            // is called.
            var updateAtt = Events.onChange<msg>(FSharpFunc<string, msg>.FromConverter(str => update.Invoke(TransferFun.parse(str))));
            // Prepends the three widget events to the caller's attributes. onisochange parses only
            // its first argument with ParseIso and yields no message when there is none. onisodone
            // ignores its arguments and always yields one isoDone message.
            var atts =
                FSharpList<Tuple<string, AttributeValue<msg>>>.Cons(
                    updateAtt,
                    FSharpList<Tuple<string, AttributeValue<msg>>>.Cons(
                        new Tuple<string, AttributeValue<msg>>(
                            "onisochange",
                            AttributeValue<msg>.NewEvent(
                                new Event<msg>(
                                    FuncConvert.FromFunc<FSharpFunc<string, FSharpFunc<FSharpList<string>, string>>, string, string>((send, id) => ""),
                                    FuncConvert.FromFunc<Guid, string, FSharpList<string>, IEnumerable<msg>>((sender, name, args) =>
                                        OptionModule.ToList(OptionModule.Map(FSharpFunc<string, msg>.FromConverter(x => updateIso.Invoke(ParseIso(x))), ListModule.TryHead(args))))))),
                        FSharpList<Tuple<string, AttributeValue<msg>>>.Cons(
                            new Tuple<string, AttributeValue<msg>>(
                                "onisodone",
                                AttributeValue<msg>.NewEvent(
                                    new Event<msg>(
                                        FuncConvert.FromFunc<FSharpFunc<string, FSharpFunc<FSharpList<string>, string>>, string, string>((send, id) => ""),
                                        FuncConvert.FromFunc<Guid, string, FSharpList<string>, IEnumerable<msg>>((sender, name, args) => SeqModule.Singleton(isoDone.Invoke(null)))))),
                            att)));
            // Channel names must match the tfData and tfstr variables used in the boot script.
            var backChannels =
                FSharpList<Tuple<string, Channel>>.Cons(
                    new Tuple<string, Channel>("tfData", ToChannel(info)),
                    FSharpList<Tuple<string, Channel>>.Cons(
                        new Tuple<string, Channel>("tfstr", ToChannel(tfText)),
                        FSharpList<Tuple<string, Channel>>.Empty));
            // An empty div with no children that carries the event attributes and is the node the
            // boot script runs for.
            var node = new InnerNode<msg>("div", FSharpOption<string>.None, AttributeMap.ofSeq<msg>(atts), AListModule.ofList<DomNode<msg>>(FSharpList<DomNode<msg>>.Empty));
            // Wraps the booted node so that it requires the transferLib references.
            return HigherOrderTags.require<msg>(transferLib, OnBootWithChannels<msg>(backChannels, clientSide, node));
        }
    }
}
