// Stand-in for Ceras' member attributes: Include adds a (private) field or property to serialization, Exclude leaves one out.
using System;

namespace Ceras
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class IncludeAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class ExcludeAttribute : Attribute
    {
    }
}
