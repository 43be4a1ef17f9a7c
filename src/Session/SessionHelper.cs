/*
 * Keeps a per-process flag for whether the intro was shown. It is not persisted, so it resets to
 * false on restart.
 */
namespace WeltaTix.Session
{
    public static class SessionHelper
    {
        private static bool _userHasSeenIntro;

        public static void IntroViewed()
        {
            _userHasSeenIntro = true;
        }

        public static bool HasUserSeenTheIntro()
        {
            return _userHasSeenIntro;
        }
    }
}
