// Plain stand-in for OpenTK.Mathematics (the GL backend's maths namespace, opened by the test viewer; nothing from it is called).
namespace OpenTK.Mathematics
{
    public static partial class MathHelper { }
}
