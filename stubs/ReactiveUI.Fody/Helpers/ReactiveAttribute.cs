// Stand-in for the unserved ReactiveUI.Fody package (the [Reactive] attribute).
using System;

namespace ReactiveUI.Fody.Helpers
{
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ReactiveAttribute : Attribute
    {
    }
}
