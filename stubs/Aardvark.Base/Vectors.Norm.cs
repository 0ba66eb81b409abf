// Replacement for Aardvark.Base's vector norms (the members the project calls).
using System;

namespace Aardvark.Base
{
    public partial struct V3d
    {
        public double NormMax => Math.Max(Math.Abs(X), Math.Max(Math.Abs(Y), Math.Abs(Z)));
    }
}
