/*
 * Lists four window display states, numbered 0 to 3.
 */
namespace Glfw
{
    public enum WindowState
    {
        Normal = 0,
        Minimized = 1,
        Maximized = 2,
        Invisible = 3,
    }
}
