/*
 * Online submenu built on MainMenu. CREATE MATCH opens CreateMatchMenu, and each other entry opens
 * a NetInProgressMenu in its own state. JOIN LOBBY appears only when lobbies are enabled, and
 * entries past maxShown start hidden.
 */
using Microsoft.Xna.Framework;
using MovieClips;
using AvatarFighter;

namespace Menus
{
    public class XboxLiveMenu : MainMenu
    {
        public XboxLiveMenu()
        {
            Clear();
            AddItem("QUICK MATCH", NetInProgressMenu.GameState.QuickJoining);
            AddItem("FIND MATCH", NetInProgressMenu.GameState.Finding);
            // The y position is taken from Count before adding, so entries stack scrollHeight
            // apart from y 410 in the order added.
            addChild(new MenuItem(new Vector2(450, Count * scrollHeight + 410), "CREATE MATCH", () => { Game1.Menus.replaceChildren(new CreateMatchMenu()); }, this, FontAlignment.Left));
            if (Game1.LobbyEnabled)
                AddItem("JOIN LOBBY", NetInProgressMenu.GameState.JoinRoom);
            AddItem("STAND BY", NetInProgressMenu.GameState.StandBy);
            for (int i = maxShown; i < Count; ++i)
                this[i].visible = false;
            back_Func = () => { Game1.Menus.replaceChildren(new MainMenu()); };
        }

        void AddItem(string text, NetInProgressMenu.GameState st)
        {
            addChild(new MenuItem(new Vector2(450, Count * scrollHeight + 410), text, () => { Game1.Menus.replaceChildren(new NetInProgressMenu(st)); }, this, FontAlignment.Left));
        }
    }
}
