// Replacement for Aardvark.Base.Incremental and Aardvark.Base.Monads: namespaces that part 002 imports (their members come with the code that calls them).
namespace Aardvark.Base.Incremental
{
    public static partial class Mod { }
}

namespace Aardvark.Base.Monads
{
    public static partial class Option { }
}
