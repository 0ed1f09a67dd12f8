// Stand-in for EasyButtons (the [Button] attribute that shows a method as an Inspector button).
using System;

namespace EasyButtons
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ButtonAttribute : Attribute
    {
    }
}
