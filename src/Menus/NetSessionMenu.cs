/*
 * Waiting screen for a network session. It lists each gamer in the session and raises startGame
 * once a remote gamer has been present for more than two seconds. Backing out calls the game's
 * Quit.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;
using MovieClips;
using AvatarFighter;

namespace Menus
{
    public class NetSessionMenu : NetMenuInterface
    {
        /// <summary>
        /// Recomputed on every Update from the timer.
        /// </summary>
        public bool startGame;
        float timer;

        public NetSessionMenu(NetVersusGame game, NetworkSession session)
        {
            session_ = session;
            back_Func = () => { game.Quit(); };
        }

        public override void Update(GameTime gameTime)
        {
            // The timer resets whenever no remote gamer is present, so an opponent who leaves
            // restarts the two-second wait.
            if (session_.RemoteGamers.Count > 0)
                timer += (float)gameTime.ElapsedGameTime.TotalSeconds;
            else
                timer = 0;
            startGame = timer > 2;
            base.Update(gameTime);
        }

        public override void Render(Vector2 offs)
        {
            MovieClip.DrawRoundedRectangle(new Rectangle(305, 385, 688, 260));
            MovieClip.SpriteBatch.Draw(Menu.UI_MainBG, Vector2.Zero, Color.White);
            if (session_ == null)
                return;
            int y = 410;
            // Each gamer gets one 52 px row starting at y 410: the local gamer in white, remote
            // gamers in yellow.
            foreach (NetworkGamer g in session_.AllGamers)
            {
                MovieClip.MyDrawString(Game1.pixelFontBig, g.Gamertag, new Vector2(450, y), FontAlignment.Left, g.IsLocal ? Color.White : Color.Yellow);
                y += 52;
            }
            MovieClip.MyDrawString(Game1.pixelFontSml, session_.RemoteGamers.Count > 0 ? "OPPONENT FOUND!" : "WAITING FOR OPPONENT...", new Vector2(640, 560), FontAlignment.CenterWidth, Color.White);
            MovieClip.MyDrawString(Game1.pixelFontSml, "\u008B LEAVE", new Vector2(640, 625), FontAlignment.Center, Color.White);
        }
    }
}
