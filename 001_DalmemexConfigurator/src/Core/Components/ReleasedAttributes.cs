/*
 * Marker attributes without members; AttributeUsage limits each to a single target kind:
 * interfaces, fields such as enum members, delegates or classes.
 */
using System;

namespace Dalmemex.Configurator.Core.Components
{
    [AttributeUsage(AttributeTargets.Interface)]
    public sealed class ReleasedInterfaceAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class ReleasedEnumMemberAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Delegate)]
    public sealed class ReleasedDelegateAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ReleasedEventArgsAttribute : Attribute
    {
    }
}
