/*
 * Holds fixed integer IDs and a two-value state enum, plus a base class whose virtual methods do
 * nothing unless a subclass overrides them.
 */
namespace SolidWorksImporter
{
    public class Constants
    {
        public const int ID_GROUP = 1;

        public const int ID_FILENAME = 2;

        public const int ID_MACRONAME = 3;

        public const int ID_FILENAMELABEL = 4;

        public const int ID_MACRONAMELABEL = 5;

        public enum swPageCmdState
        {
            swCmdCreate = 1,
            swCmdEdit = 2
        }
    }

    public class UserPMPage
    {
        /// <summary>
        /// Static, so every instance shares one handler.
        /// </summary>
        public static PMPHandler handler;

        public virtual void CreatePropertyManagerPage() { }

        protected virtual void AddControls() { }

        public virtual void Show() { }

        public virtual void Close() { }
    }
}
