// Replacement for Adaptify's attributes: they mark model types and fields that stay non-adaptive.
using System;

namespace Adaptify
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
    public sealed class ModelTypeAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class NonAdaptiveAttribute : Attribute { }
}
