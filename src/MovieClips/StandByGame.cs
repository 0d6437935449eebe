/*
 * Keeps one network session waiting for an opponent while the player is elsewhere in the game.
 * Update pumps the session each frame. Once a remote gamer has joined, it tears down any running
 * fight, clears the menus and starts a NetVersusGame with the session. It then forgets the session
 * without disposing it. Quit disposes the session, while Finish only forgets it. Render draws a
 * status banner while a session is held.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.GamerServices;
using AvatarFighter;

namespace MovieClips
{
    public static class StandByGame
    {
        static NetworkSession session;
        public static bool isWaiting { get { return session != null; } }

        public static void Begin(NetworkSession s)
        {
            session = s;
        }

        public static void Quit(bool backToXboxLiveMenu)
        {
            if (session != null)
                session.Dispose();
            session = null;
            if (backToXboxLiveMenu)
                Game1.Menus.replaceChildren(new Menus.XboxLiveMenu());
        }

        public static void Finish()
        {
            session = null;
        }

        public static void Update(GameTime gameTime)
        {
            if (session == null)
                return;
            try
            {
                session.Update();
                // The switch to the fight is put off while the Guide or the buy menu is showing.
                // It happens on the first update after both are gone.
                if (session.RemoteGamers.Count == 0 || Guide.IsVisible || Game1.buyMenu != null)
                    return;
                if (MyFightEngine.FightEngine.Instance != null)
                    MyFightEngine.FightEngine.Instance.DisposeAll();
                Game1.Menus.Clear();
                Game1.Scene.replaceChildren(new NetVersusGame(session));
                // The session now belongs to the new game, so it is only dropped here, not
                // disposed.
                session = null;
            }
            catch (System.Exception e)
            {
                // Any failure ends the wait, disposes the session and logs it, leaving the current
                // screen in place.
                Quit(false);
                Game1.Log(e.Message);
            }
        }

        public static void Render(GameTime gameTime)
        {
            if (session == null)
                return;
            MovieClip.DrawRoundedRectangle(new Rectangle(900, 30, 350, 60), .7f);
            MovieClip.MyDrawString(Game1.pixelFontSml, session.RemoteGamers.Count > 0 ? "CHALLENGER FOUND!" : "WAITING FOR MATCH...", new Vector2(1075, 45), FontAlignment.CenterWidth, Color.Yellow);
        }
    }
}
