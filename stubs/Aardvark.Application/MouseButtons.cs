// Plain stand-in for Aardvark.Application's input types.
using System;

namespace Aardvark.Application
{
    [Flags]
    public enum MouseButtons { None = 0, Left = 1, Right = 2, Middle = 4 }
}
