/*
 * Lists the sessions found by a search, one item per session labelled with the host's gamertag.
 * Choosing an item replaces the menus with a NetInProgressMenu in the CustomJoining state for that
 * session. Backing out disposes the session collection and returns to XboxLiveMenu. Each visible
 * row also shows the session's wins, points and, for rooms, how many gamers it holds.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;
using MovieClips;
using AvatarFighter;

namespace Menus
{
    public class NetFindGamesMenu : NetMenuInterface
    {
        public NetFindGamesMenu(AvailableNetworkSessionCollection sessions) : base()
        {
            ansc = sessions;
            font = Game1.pixelFontBig;
            menuWrapping = false;
            MovedUp += ScrollPastTopVisible;
            MovedDown += ScrollPastBottomVisible;
            foreach (AvailableNetworkSession s in sessions)
            {
                // Rows are spaced scrollHeight apart from y 410, using the item count before this
                // item is added.
                MenuItem m = new MenuItem(new Vector2(400, Count * scrollHeight + 410), s.HostGamertag, () =>
                {
                    Game1.Menus.replaceChildren(new NetInProgressMenu(NetInProgressMenu.GameState.CustomJoining, s));
                }, this, FontAlignment.Left);
                // Only the first maxShown rows start out visible.
                m.visible = Count < maxShown;
                // The tag holds the session so that Render can read its properties.
                m.tag = s;
                addChild(m);
            }
            back_Func = () =>
            {
                ansc.Dispose();
                Game1.Menus.replaceChildren(new XboxLiveMenu());
            };
        }

        public override void Render(Vector2 offs)
        {
            MovieClip.DrawRoundedRectangle(new Rectangle(305, 385, 688, 260));
            MovieClip.SpriteBatch.Draw(Menu.UI_MainBG, Vector2.Zero, Color.White);
            MovieClip.SpriteBatch.Draw(Menu.UI_Icon, new Vector2(345, SelectedItem.y + 17), new Rectangle(0, 86, 34, 34), Color.White);
            foreach (MenuItem m in this)
            {
                AvailableNetworkSession a = (AvailableNetworkSession)m.tag;
                // Room sessions add a "LOBBY current/capacity" prefix, where capacity is current
                // plus open public slots. For example, 3 gamers with 5 open slots shows "LOBBY
                // 3/8".
                if (m.visible)
                    MovieClip.MyDrawString(Game1.pixelFontSml, (a.SessionProperties[(int)SessionProperty.IsRoom] == 1 ? "LOBBY " + a.CurrentGamerCount + "/" + (a.CurrentGamerCount + a.OpenPublicGamerSlots) + " " : "")
                        + "W:" + a.SessionProperties[(int)SessionProperty.Wins] + " PTS:" + a.SessionProperties[(int)SessionProperty.Points],
                        new Vector2(970, m.y + 12), FontAlignment.Right, Color.White);
            }
            MovieClip.MyDrawString(Game1.pixelFontSml, "\u0088 JOIN   \u008B BACK", new Vector2(640, 660), FontAlignment.CenterWidth, Color.White);
            base.Render(offs);
        }
    }
}
