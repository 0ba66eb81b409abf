// Plain stand-in for Aardvark.Application's Keys (shared part: the key that the settings page reads;
// the window helper owns the type). Members are named like the browser's key names.
namespace Aardvark.Application
{
    public enum Keys { None = 0, Escape, Enter }
}
