// Stand-in for ReactiveUI.Fody.Helpers: the attribute the local weaver in stubs/ReactiveUI.Fody looks for.
using System;

namespace ReactiveUI.Fody.Helpers
{
    /// <summary>
    /// Marks an auto-property whose setter the weaver turns into RaiseAndSetIfChanged.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ReactiveAttribute : Attribute
    {
    }
}
