// Replacement for Aardvark.UI and Aardvark.UI.Primitives: the page's event helpers and controls
// (their members come with the settings page).
namespace Aardvark.UI
{
    public static partial class Events { }
}

namespace Aardvark.UI.Primitives
{
    public static partial class SimplePrimitives { }
}
