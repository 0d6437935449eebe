/*
 * Drives the "please wait" screen for online play. It starts one XNA system-link network operation
 * and polls it each frame until it finishes. Depending on the GameState it was built with, it
 * creates a room or a two-player match, finds or quick-joins a session, joins a chosen session, or
 * accepts an invite. When the operation completes, it either swaps the scene to a lobby or versus
 * game or moves to another menu. The pending operation and session live in the inherited async_
 * and session_ fields. Any exception closes network activity and shows NetErrorMenu.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Net;
using MovieClips;
using AvatarFighter;
using Microsoft.Xna.Framework.Input.Touch;
using Menus;
using MyInput;


namespace Menus
{
    public class NetInProgressMenu : NetMenuInterface
    {
        /// <summary>
        /// Each value selects a branch in Update. Rooms are larger sessions with IsRoom set to 1
        /// that lead to NetLobbyGame. Hosts are two-player sessions with IsRoom set to 0 that lead
        /// to NetVersusGame. StandBy creates a host session but hands it to StandByGame instead of
        /// starting a match.
        /// </summary>
        public enum GameState
        {
            JoinRoom, BeginPrivateRoom, BeginRoom, BeginHost, BeginPrivateHost, Finding, QuickJoining, CustomJoining, AcceptInvite, StandBy

        }
        /// <summary>
        /// This field is static, so all instances share it and every constructor call overwrites
        /// it. Update and Render always act on the state of the most recently built menu.
        /// </summary>
        static GameState state = GameState.JoinRoom;
        /// <summary>
        /// Seconds spent in JoinRoom or QuickJoining, summed from frame times. It starts at 0 for
        /// each new instance, so the fallback menus get a fresh count.
        /// </summary>
        float timeWaiting;
        private Dictionary<String, byte> previousHosts = new Dictionary<String, byte>();

        #region Constructor
        /// <summary>
        /// ans is used only by CustomJoining, which passes it to BeginJoin. The other states ignore
        /// it.
        /// </summary>
        public NetInProgressMenu(GameState st, AvailableNetworkSession ans = null)
        {
            state = st;

            this.ans = ans;
            font = Game1.MainMenuFont;
            menuWrapping = true;

            font = Game1.pixelFontBig;
            menuWrapping = false;
            // The font used for drawing ends up as this 48-pixel font loaded from content, and
            // menuWrapping ends up false.
            font = Game1.Instance.Content.Load<SpriteFont>("fonts/pixel_48");
            // The prompt appears only if a StandBy match is still waiting and the Guide is free to
            // show a message box.
            if (!Guide.IsVisible && StandByGame.isWaiting)
            {
                try
                {
                    // Button 0 is "YES". The answer arrives asynchronously in CloseMatchCallback.
                    // Any exception from opening the box is ignored, so the menu still opens.
                    Guide.BeginShowMessageBox("Alert", "You currently have an open match waiting for players.  Do you want to close the match?", new string[] { "YES", "NO" }, 0, MessageBoxIcon.Alert, CloseMatchCallback, null);
                }
                catch
                {
                }

            }

            // Backing out tears down any pending find, create or join before returning to the Xbox
            // Live menu.
            back_Func = new EXEC_FUNC(() =>
            {
                CloseAnyNetActivity();
                Game1.Menus.replaceChildren(new XboxLiveMenu());
            });
        }

        /// <summary>
        /// Choosing YES quits the waiting StandBy match and puts this menu back as the active
        /// child. Any other result, including a dismissed box, abandons this menu for XboxLiveMenu.
        /// </summary>
        private void CloseMatchCallback(IAsyncResult ar)
        {
            if (Guide.EndShowMessageBox(ar) == 0)
            {
                StandByGame.Quit(false);
                Game1.Menus.replaceChildren(this);
            }
            else
            {
                Game1.Menus.replaceChildren(new XboxLiveMenu());
            }
        }

        void AddToPreviousHosts(string gamertag)
        {
            if (previousHosts.ContainsKey(gamertag) && previousHosts[gamertag] < 255)
                previousHosts[gamertag] = (byte)(previousHosts[gamertag] + 1);
            else if (!previousHosts.ContainsKey(gamertag))
                previousHosts.Add(gamertag, 0);
        }
        #endregion

        #region Implement NetMenuInterface
        /// <summary>
        /// Every state follows the same polling pattern. If async_ is null, the state begins an
        /// operation and stores the handle. On later frames it waits for IsCompleted, then calls
        /// the matching End method and clears async_. Each new session gets the simulated latency
        /// and packet loss from NetworkComponent2. When the session is ready, the state clears the
        /// menus and replaces the scene.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            try
            {
                switch (state)
                {

                    case GameState.JoinRoom:
                        // The check comes before the time is added. At about 60 frames per second,
                        // the search retries for roughly 180 frames. After that it gives up and
                        // opens a new menu that creates its own room.
                        if (timeWaiting > 3.0f)
                        {
                            CloseAnyNetActivity();
                            Game1.Menus.replaceChildren(new NetInProgressMenu(GameState.BeginRoom, null));
                            return;
                        }
                        timeWaiting += (float)gameTime.ElapsedGameTime.TotalSeconds;
                        if (async_ != null)
                        {

                            if (async_.IsCompleted)
                            {
                                AvailableNetworkSessionCollection available = NetworkSession.EndFind(async_);
                                isFinding_ = false;
                                isJoin_ = true;
                                // No matching rooms were found. Clearing async_ makes the next
                                // frame start a new search, until the three-second limit is
                                // reached.
                                if (available.Count == 0)
                                {
                                    isJoin_ = false;
                                    async_ = null;
                                    return;
                                }
                                // The session is picked at random from the results, for example
                                // index 0 to 2 when three rooms are found. This spreads joining
                                // players across rooms.
                                session_ = NetworkSession.Join(available[MyRandom.Next(available.Count)]);
                                session_.SimulatedLatency = TimeSpan.FromMilliseconds(NetworkComponent2.latency);
                                session_.SimulatedPacketLoss = NetworkComponent2.packetLoss;
                                isJoin_ = false;
                                async_ = null;
                                Game1.Menus.Clear();
                                Game1.Scene.replaceChildren(new NetLobbyGame(session_));
                            }
                        }
                        else if (session_ == null && Game1.Player != null && Game1.Player.gamer != null)
                        {
                            isFinding_ = true;
                            NetworkSessionProperties properties = new NetworkSessionProperties();
                            // Only sessions advertising IsRoom 1 and Version 4 match the search,
                            // so hosts and other versions are never joined here.
                            properties[(int)SessionProperty.IsRoom] = 1;
                            properties[(int)SessionProperty.Version] = 4;
                            
                            var gamer = Game1.Player.gamer;
                            async_ = NetworkSession.BeginFind(NetworkSessionType.SystemLink, new List<SignedInGamer> { gamer }, properties, null, null);
                        }
                        break;
                    // This state creates a room like BeginRoom. The difference is that it reserves
                    // SESSION_SIZE - 1 of the SESSION_SIZE slots as private, invite-only slots.
                    // Join-in-progress and host migration are turned on so players can come and go
                    // in the lobby.
                    case GameState.BeginPrivateRoom:
                        if (async_ != null)
                        {
                            if (async_.IsCompleted)
                            {
                                session_ = NetworkSession.EndCreate(async_);
                                session_.AllowJoinInProgress = true;
                                session_.AllowHostMigration = true;
                                isCreate_ = false;
                                session_.SimulatedLatency = TimeSpan.FromMilliseconds(NetworkComponent2.latency);
                                session_.SimulatedPacketLoss = NetworkComponent2.packetLoss;
                                async_ = null;
                                Game1.Menus.Clear();
                                Game1.Scene.replaceChildren(new NetLobbyGame(session_));
                            }
                        }
                        else if (async_ == null && Game1.Player != null && Game1.Player.gamer != null)
                        {
                            isCreate_ = true;
                            NetworkSessionProperties properties = new NetworkSessionProperties();
                            // Wins and points are advertised as session properties next to IsRoom
                            // and Version, so searches and find results can see the host's
                            // leaderboard standing.
                            properties[(int)SessionProperty.Wins] = Game1.MainPlayerSettings.leaderboardInfo.wins;
                            properties[(int)SessionProperty.Points] = Game1.MainPlayerSettings.leaderboardInfo.points;
                            properties[(int)SessionProperty.IsRoom] = 1;
                            properties[(int)SessionProperty.Version] = 4;
                            
                            async_ = NetworkSession.BeginCreate(NetworkSessionType.SystemLink, new List<SignedInGamer> { Game1.Player.gamer }, SESSION_SIZE, SESSION_SIZE - 1, properties, null, null);
                        }
                        break;
                    // This is the same flow as BeginPrivateRoom but with zero private slots, so
                    // every slot is open to system-link searches. JoinRoom falls back to this
                    // state when its search times out.
                    case GameState.BeginRoom:
                        if (async_ != null)
                        {
                            if (async_.IsCompleted)
                            {
                                session_ = NetworkSession.EndCreate(async_);
                                session_.AllowJoinInProgress = true;
                                session_.AllowHostMigration = true;
                                isCreate_ = false;
                                session_.SimulatedLatency = TimeSpan.FromMilliseconds(NetworkComponent2.latency);
                                session_.SimulatedPacketLoss = NetworkComponent2.packetLoss;
                                async_ = null;
                                Game1.Menus.Clear();
                                Game1.Scene.replaceChildren(new NetLobbyGame(session_));
                            }
                        }
                        else if (async_ == null && Game1.Player != null && Game1.Player.gamer != null)
                        {
                            isCreate_ = true;
                            NetworkSessionProperties properties = new NetworkSessionProperties();
                            properties[(int)SessionProperty.Wins] = Game1.MainPlayerSettings.leaderboardInfo.wins;
                            properties[(int)SessionProperty.Points] = Game1.MainPlayerSettings.leaderboardInfo.points;
                            properties[(int)SessionProperty.IsRoom] = 1;
                            properties[(int)SessionProperty.Version] = 4;

                            async_ = NetworkSession.BeginCreate(NetworkSessionType.SystemLink, new List<SignedInGamer> { Game1.Player.gamer }, SESSION_SIZE, 0, properties, null, null);
                        }
                        break;

                    // BeginHost and StandBy share the create step: a two-player session with no
                    // private slots and IsRoom 0. The two states differ only in what happens once
                    // the session exists.
                    case GameState.BeginHost:
                    case GameState.StandBy:
                        if (async_ != null)
                        {
                            if (async_.IsCompleted)
                            {
                                session_ = NetworkSession.EndCreate(async_);
                                isCreate_ = false;
                                session_.SimulatedLatency = TimeSpan.FromMilliseconds(NetworkComponent2.latency);
                                session_.SimulatedPacketLoss = NetworkComponent2.packetLoss;
                                async_ = null;
                                // The local state variable is checked here because both cases
                                // reach this code.
                                if (state == GameState.BeginHost)
                                {
                                    Game1.Menus.Clear();
                                    Game1.Scene.replaceChildren(new NetVersusGame(session_));
                                }
                                else
                                {
                                    // The session is handed to StandByGame and session_ is nulled,
                                    // so this menu keeps no reference to it. The player then
                                    // returns to the main menu while the match waits for an
                                    // opponent.
                                    StandByGame.Begin(session_);
                                    session_ = null;
                                    Game1.Menus.replaceChildren(new MainMenu());
                                }
                            }
                        }
                        else if (async_ == null && Game1.Player != null && Game1.Player.gamer != null)
                        {
                            isCreate_ = true;
                            NetworkSessionProperties properties = new NetworkSessionProperties();
                            properties[(int)SessionProperty.Wins] = Game1.MainPlayerSettings.leaderboardInfo.wins;
                            properties[(int)SessionProperty.Points] = Game1.MainPlayerSettings.leaderboardInfo.points;
                            properties[(int)SessionProperty.IsRoom] = 0;
                            properties[(int)SessionProperty.Version] = 4;
                            async_ = NetworkSession.BeginCreate(NetworkSessionType.SystemLink, new List<SignedInGamer> { Game1.Player.gamer }, 2, 0, properties, null, null);
                        }
                        break;
                    // This creates a two-player versus session whose second slot is private, so
                    // only an invited player can take it. No host migration or join-in-progress is
                    // set, unlike rooms.
                    case GameState.BeginPrivateHost:
                        if (async_ != null)
                        {
                            if (async_.IsCompleted)
                            {
                                session_ = NetworkSession.EndCreate(async_);
                                isCreate_ = false;
                                session_.SimulatedLatency = TimeSpan.FromMilliseconds(NetworkComponent2.latency);
                                session_.SimulatedPacketLoss = NetworkComponent2.packetLoss;
                                async_ = null;
                                Game1.Menus.Clear();
                                Game1.Scene.replaceChildren(new NetVersusGame(session_));
                            }
                        }
                        else if (async_ == null && Game1.Player != null && Game1.Player.gamer != null)
                        {
                            isCreate_ = true;
                            NetworkSessionProperties properties = new NetworkSessionProperties();
                            properties[(int)SessionProperty.Wins] = Game1.MainPlayerSettings.leaderboardInfo.wins;
                            properties[(int)SessionProperty.Points] = Game1.MainPlayerSettings.leaderboardInfo.points;
                            properties[(int)SessionProperty.IsRoom] = 0;
                            properties[(int)SessionProperty.Version] = 4;
                            async_ = NetworkSession.BeginCreate(NetworkSessionType.SystemLink, new List<SignedInGamer> { Game1.Player.gamer }, 2, 1, properties, null, null);
                        }
                        break;
                    // This state searches for any Version 4 session, rooms or hosts. Instead of
                    // joining, it hands the results to NetFindGamesMenu so the player can pick
                    // one. There, a choice would presumably lead back here as CustomJoining.
                    case GameState.Finding:
                        if (async_ != null)
                        {
                            if (async_.IsCompleted)
                            {
                                ansc = NetworkSession.EndFind(async_);
                                isFinding_ = false;
                                async_ = null;
                                // An empty result is reported as an error screen rather than
                                // retried.
                                if (ansc.Count == 0)
                                {
                                    isJoin_ = false;
                                    Game1.Menus.replaceChildren(new NetErrorMenu("No matches found."));
                                    return;
                                }
                                Game1.Menus.replaceChildren(new NetFindGamesMenu(ansc));
                            }
                        }
                        else
                        {
                            NetworkSessionProperties properties = new NetworkSessionProperties();
                            properties[(int)SessionProperty.Version] = 4;
                            var gamer = Game1.Player.gamer;
                            isFinding_ = true;
                            async_ = NetworkSession.BeginFind(NetworkSessionType.SystemLink, new List<SignedInGamer> { gamer }, properties, null, null);
                        }
                        break;

                    // This works like JoinRoom but without the IsRoom filter, so any Version 4
                    // session can be joined. After about three seconds without a hit, it hosts a
                    // two-player match via BeginHost instead of a room.
                    case GameState.QuickJoining:
                        if (timeWaiting > 3.0f)
                        {
                            CloseAnyNetActivity();
                            Game1.Menus.replaceChildren(new NetInProgressMenu(GameState.BeginHost, null));
                            return;
                        }
                        timeWaiting += (float)gameTime.ElapsedGameTime.TotalSeconds;
                        if (async_ != null)
                        {
                            if (async_.IsCompleted)
                            {
                                AvailableNetworkSessionCollection available = NetworkSession.EndFind(async_);
                                isFinding_ = false;
                                isJoin_ = true;
                                if (available.Count == 0)
                                {
                                    isJoin_ = false;
                                    async_ = null;
                                    return;
                                }
                                session_ = NetworkSession.Join(available[MyRandom.Next(available.Count)]);
                                session_.SimulatedLatency = TimeSpan.FromMilliseconds(NetworkComponent2.latency);
                                session_.SimulatedPacketLoss = NetworkComponent2.packetLoss;
                                isJoin_ = false;
                                async_ = null;
                                Game1.Menus.Clear();
                                // The joined session's IsRoom property decides the destination: 1
                                // leads to the lobby, and anything else leads to a direct versus
                                // match.
                                if(session_.SessionProperties[(int)SessionProperty.IsRoom]==1)
                                Game1.Scene.replaceChildren(new NetLobbyGame(session_));
                                else
                                Game1.Scene.replaceChildren(new NetVersusGame(session_));
                            }
                        }
                        else if (session_ == null && Game1.Player != null && Game1.Player.gamer != null)
                        {
                            isFinding_ = true;
                            NetworkSessionProperties properties = new NetworkSessionProperties();
                            properties[(int)SessionProperty.Version] = 4;
                            var gamer = Game1.Player.gamer;
                            async_ = NetworkSession.BeginFind(NetworkSessionType.SystemLink, new List<SignedInGamer> { gamer }, properties, null, null);
                        }
                        break;
                    // This joins the specific session passed to the constructor. The start step
                    // has no gamer check, so it begins on the first frame.
                    case GameState.CustomJoining:
                        if (async_ != null)
                        {
                            if (async_.IsCompleted)
                            {
                                session_ = NetworkSession.EndJoin(async_);
                                isJoin_ = false;
                                session_.SimulatedLatency = TimeSpan.FromMilliseconds(NetworkComponent2.latency);
                                session_.SimulatedPacketLoss = NetworkComponent2.packetLoss;
                                async_ = null;
                                Game1.Menus.Clear();

                                if (session_.SessionProperties[(int)SessionProperty.IsRoom] == 1)
                                    Game1.Scene.replaceChildren(new NetLobbyGame(session_));
                                else
                                    Game1.Scene.replaceChildren(new NetVersusGame(session_));
                            }
                        }
                        else
                        {
                            isJoin_ = true;
                            async_ = NetworkSession.BeginJoin(ans,  null, null);
                        }
                        break;
                    // This joins the session the player was invited to, with one local gamer. The
                    // join completes before the version is checked.
                    case GameState.AcceptInvite:
                        if (async_ != null)
                        {
                            if (!async_.IsCompleted)
                                break;
                            session_ = NetworkSession.EndJoinInvited(async_);
                            async_ = null;
                            isJoinInvite_ = false;
                            Game1.Menus.Clear();
                            // A missing Version, or one other than 4, throws. The catch below then
                            // closes the joined session's activity and shows the mismatch message
                            // on NetErrorMenu.
                            if (session_.SessionProperties[(int)SessionProperty.Version] != 4 || session_.SessionProperties[(int)SessionProperty.Version] == null)
                                throw new Exception("Version mismatch");

                            if (session_.SessionProperties[(int)SessionProperty.IsRoom] == 1)
                                Game1.Scene.replaceChildren(new NetLobbyGame(session_));
                            else
                                Game1.Scene.replaceChildren(new NetVersusGame(session_));
                        }
                        else
                        {
                            isJoinInvite_ = true;
                            async_ = NetworkSession.BeginJoinInvited(1,null, null);
                        }
                        break;
                }
            }
            catch (Exception e)
            {
                CloseAnyNetActivity();
                Game1.Menus.replaceChildren(new NetErrorMenu(e));
            }
            // For a gamer without online privileges, a fresh A press is swallowed this frame. It
            // never reaches base.Update, so it cannot activate a menu item.
            if (Game1.Player.gamer != null && !Game1.Player.gamer.Privileges.AllowOnlineSessions)
                if(Game1.Player.Input.buttons[Input.A] && !Game1.PrevInput.buttons[Input.A])return;
            base.Update(gameTime);
        }

        public override void Render(Vector2 offs)
        {
            int offX = 640;
            MovieClip.SpriteBatch.Draw(Menu.UI_MainBG, Vector2.Zero, Color.White);
            switch (state)
            {

                // Every state except QuickJoining shows "Working..." while an operation is
                // pending. When nothing is pending, or the operation has just completed, only the
                // background and the cancel hint are drawn.
                default:
                    if (async_ != null)
                        if (!async_.IsCompleted)
                            MovieClip.MyDrawString(font, "Working...", new Vector2(offX, 500), MovieClips.FontAlignment.CenterWidth, Color.White);
                    break;

                case GameState.QuickJoining:
                    if (async_ != null)
                        if (!async_.IsCompleted)
                            MovieClip.MyDrawString(font, "Searching...", new Vector2(offX, 500), MovieClips.FontAlignment.CenterWidth, Color.White);
                    break;
            }
            // The cancel hint is drawn in every state, below the status text.
            MovieClip.MyDrawString(Game1.pixelFontSml, "" + (char)139 + " CANCEL", new Vector2(640, 625), MovieClips.FontAlignment.Center, Color.White);
            base.Render(offs);
        }
        #endregion

    }
}
