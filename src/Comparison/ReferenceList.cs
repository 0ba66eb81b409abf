/*
 * Holds a fixed F# list of seven web page references, scripts and stylesheets with relative paths,
 * which is built once by the static constructor the first time the class is used.
 */
using System;
using Aardvark.Base;
using Aardvark.Rendering;

namespace Comparison
{
    static class ReferenceList
    {
        /// <summary>
        /// Assigned only in the static constructor and read-only afterwards; the head of the list
        /// is the first entry written below.
        /// </summary>
        internal static readonly Microsoft.FSharp.Collections.FSharpList<global::Aardvark.UI.Reference> References;
                
        static ReferenceList()
        {
            // The nested Cons calls build the list from the inside out, ending in Empty, so
            // toastrjs comes first and dropjs last. Each entry pairs a kind with a name and a
            // relative path, and the toastr, spectrum and tfStuff entries each come as a script
            // and stylesheet pair.
            References = Microsoft.FSharp.Collections.FSharpList<global::Aardvark.UI.Reference>.Cons(new global::Aardvark.UI.Reference(global::Aardvark.UI.ReferenceKind.Script, "toastrjs", "./toastrmin.js"), Microsoft.FSharp.Collections.FSharpList<global::Aardvark.UI.Reference>.Cons(new global::Aardvark.UI.Reference(global::Aardvark.UI.ReferenceKind.Stylesheet, "toastrcss", "./toastrmin.css"), Microsoft.FSharp.Collections.FSharpList<global::Aardvark.UI.Reference>.Cons(new global::Aardvark.UI.Reference(global::Aardvark.UI.ReferenceKind.Script, "specjs", "./spectrum.js"), Microsoft.FSharp.Collections.FSharpList<global::Aardvark.UI.Reference>.Cons(new global::Aardvark.UI.Reference(global::Aardvark.UI.ReferenceKind.Stylesheet, "speccss", "./spectrum.css"), Microsoft.FSharp.Collections.FSharpList<global::Aardvark.UI.Reference>.Cons(new global::Aardvark.UI.Reference(global::Aardvark.UI.ReferenceKind.Script, "transferStuffjs", "./tfStuff.js"), Microsoft.FSharp.Collections.FSharpList<global::Aardvark.UI.Reference>.Cons(new global::Aardvark.UI.Reference(global::Aardvark.UI.ReferenceKind.Stylesheet, "transferStuffcss", "./tfStuff.css"), Microsoft.FSharp.Collections.FSharpList<global::Aardvark.UI.Reference>.Cons(new global::Aardvark.UI.Reference(global::Aardvark.UI.ReferenceKind.Script, "dropjs", "./drop.js"), Microsoft.FSharp.Collections.FSharpList<global::Aardvark.UI.Reference>.Empty)))))));
        }
    }
}
