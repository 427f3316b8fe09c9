namespace TeltaZo.Platform
{
    public class Dbg
    {
        /// <summary>
        /// Does nothing; kept so callers can use it.
        /// </summary>
        public static void DXWindowShow()
        {
        }
        // Erase previously drawn temporary debug objects.
        public static void Erase()
        {
            // Clears the active viewport overlay.
            Global.ActiveViewport.ClearOverlay();
        }
    }
}
