/*
 * Offline submenu. It replaces the main menu's items with ARCADE and VERSUS, which store the
 * chosen mode in started (1 or 2) and flag a selection; back returns to a new MainMenu.
 */
using Microsoft.Xna.Framework;
using MovieClips;
using AvatarFighter;

namespace Menus
{
    public class OfflineMenu : MainMenu
    {
        public OfflineMenu()
        {
            Clear();
            addChild(new MenuItem(new Vector2(450, 410), "ARCADE", () => { started = 1; selectionMade = true; }, this, FontAlignment.Left));
            addChild(new MenuItem(new Vector2(450, 462), "VERSUS", () => { started = 2; selectionMade = true; }, this, FontAlignment.Left));
            back_Func = () => { Game1.Menus.replaceChildren(new MainMenu()); };
        }
    }
}
