// Stand-in for TeltaZo.UtilityToolkit.Input.BuildingBlocks (outside utility library): interface building blocks.
using System;

namespace TeltaZo.UtilityToolkit.Input.BuildingBlocks
{
    /// <summary>Marks a class whose parameters are shown in the interface.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class UIClassAttribute : Attribute
    {
    }
}
