/*
 * Pause menu for network play; it resumes music right after the base menu is built.
 */
using AvatarFighter;

namespace Menus
{
    public class NetPauseMenu : PauseMenu
    {
        public NetPauseMenu(int plyr) : base(plyr)
        {
            Sound.ResumeMusic();
        }
    }
}
