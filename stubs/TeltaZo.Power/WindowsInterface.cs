// Stand-in for TeltaZo.Power.WindowsInterface (outside framework's keyboard access). No keyboard
// device can be read here, so no key is ever reported as held.
namespace TeltaZo.Power.WindowsInterface
{
    /// <summary>Virtual-key codes of the keys the platform asks about.</summary>
    public enum WindowsKey
    {
        Back = 0x08,
        TabKey = 0x09,
        ShiftKey = 0x10,
        ControlKey = 0x11,
        Control = ControlKey,
        AltKey = 0x12,
        Num0 = 0x30,
        Num1 = 0x31,
        Num2 = 0x32,
        Num3 = 0x33,
        Num4 = 0x34,
        Num5 = 0x35,
        Num6 = 0x36,
        Num7 = 0x37,
        Num8 = 0x38,
        Num9 = 0x39,
        tilda = 0xC0,
    }

    public static class NativeMethods
    {
        /// <summary>Always false: there is no keyboard state to read.</summary>
        public static bool IsKeyDown(WindowsKey key)
        {
            return false;
        }
    }
}
