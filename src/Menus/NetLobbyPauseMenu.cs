/*
 * A pause menu over the lobby: RESUME closes all menus, LEAVE LOBBY closes them and quits the
 * lobby game, and Back acts like RESUME. Render draws the panel, a translucent black full-screen
 * overlay and a hint line before the items.
 */
using Microsoft.Xna.Framework;
using MovieClips;
using AvatarFighter;

namespace Menus
{
    public class NetLobbyPauseMenu : Menu
    {
        public NetLobbyPauseMenu(int player, NetLobbyGame game) : base(player)
        {
            addChild(new MenuItem(new Vector2(640, 300), "RESUME", delegate { Game1.Menus.Clear(); }, this, FontAlignment.CenterWidth));
            addChild(new MenuItem(new Vector2(640, 348), "LEAVE LOBBY", delegate { Game1.Menus.Clear(); game.Quit(); }, this, FontAlignment.CenterWidth));
            back_Func = delegate { Game1.Menus.Clear(); };
        }

        public override void Render(Vector2 offs)
        {
            DrawRoundedRectangle(new Rectangle(340, 240, 600, 230));
            SpriteBatch.Draw(Game1.pixel, new Rectangle(0, 0, 1280, 720), new Color(0, 0, 0, .4f));
            MyDrawString(Game1.pixelFontSml, "\u0088 SELECT " + "\u008B BACK", new Vector2(640, 420), FontAlignment.CenterWidth, Color.White);
            base.Render(offs);
        }
    }
}
