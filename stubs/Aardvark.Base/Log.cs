// Replacement for Aardvark.Base's logging (Log, Report): writes to the console.
using System;

namespace Aardvark.Base
{
    public static partial class Log
    {
        public static void Line(string format, params object[] args) => Console.WriteLine(args.Length == 0 ? format : string.Format(format, args));
        public static void Warn(string format, params object[] args) => Console.WriteLine("WARNING: " + (args.Length == 0 ? format : string.Format(format, args)));
    }

    public static partial class Fun
    {
        public static double Power(double x, double y) => Math.Pow(x, y);
    }
}
