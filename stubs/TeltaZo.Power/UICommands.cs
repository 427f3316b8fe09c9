// Stand-in for TeltaZo.Power (outside scene-graph framework): interface commands and viewport layouts.
using System;
using System.Windows.Input;

namespace TeltaZo.Power
{
    public enum UICommandType
    {
        Command,
        CheckBox,
        Button,
    }

    /// <summary>Marks a command-mode method or property as a sub-command shown in menus and bound to a key.</summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property, AllowMultiple = false)]
    public sealed class UICommandAttribute : Attribute
    {
        public UICommandAttribute(UICommandType commandType, string category, string commandName, Key key, string description)
        {
            CommandName = commandName;
            Key = key;
        }

        public string CommandName { get; private set; }

        public Key Key { get; private set; }
    }

    public enum ViewportLayoutType
    {
        UserDefinedLayout,
        SingleViewport,
        FourQuadViewports,
        BigOnLeft3SmallOnRight,
        BigOnTop7SmallOnBottom,
    }
}
