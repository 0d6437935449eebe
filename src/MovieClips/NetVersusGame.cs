/*
 * Runs an online two-player match over a NetworkSession as a state machine: Lobby, CharSelect,
 * VersusScreen, DoFight, PostFight, then back to CharSelect on a rematch or on to Quit.
 * ChangeState tears down what the state being left owned, builds what the next state needs, and
 * only then records the new state. Update pumps the session and the current menu or network
 * component, switching state on their results. Render draws the current state's object plus a
 * leave-match prompt. Session events and any exception in Update lead to Quit. Quit restores the
 * engine settings saved in the constructor, disposes the session and returns to the online menu.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Net;
using MyFightEngine;
using MyInput;
using AvatarFighter;
using Microsoft.Xna.Framework.Audio;
using Menus;

namespace MovieClips
{
    public class NetVersusGame : GameInstance
    {
        /// <summary>
        /// Winning player number reported by the network fight, passed to the post-fight menu.
        /// </summary>
        protected int whoWon;
        /// <summary>
        /// Engine settings captured in the constructor and written back on Quit, so changes made
        /// during the match do not outlast it.
        /// </summary>
        protected int ORIG_NUM_ROUNDS;
        protected bool ORIG_ROUNDTIMELIMIT;
        /// <summary>
        /// True while the leave-match prompt is open: B toggles it, A confirms.
        /// </summary>
        protected bool forceQuit = false;

        /// <summary>
        /// Set in the constructor and cleared on Quit.
        /// </summary>
        public static NetVersusGame Instance;

        public enum GameState
        {
            Lobby,
            CharSelect,
            VersusScreen,
            DoFight,
            PostFight,
            Quit
        }

        /// <summary>
        /// Slot 0 is player 1 (the host), slot 1 is player 2.
        /// </summary>
        protected MyFightEngine.CharacterType[] characters = new MyFightEngine.CharacterType[2];

        protected AvatarFighter.Player[] players = new Player[2];
        protected NetworkSession session;
        public NetworkSession Session
        {
            get { return session; }
        }
        protected GameState gameState;
        public GameState _GameState
        {
            get { return gameState; }
        }
        protected Character p1Fighter;
        protected Character p2Fighter;
        protected Menus.NetSessionMenu sessionMenu;
        protected Menus.NetCharacterMenu charMenu;
        protected Menus.NetPostFightMenu postMenu;

        private AvatarFighter.NetworkComponent2 networkComponent;

        public MyLeaderboardEntry myLeaderInfo;
        public MyLeaderboardEntry theirLeaderInfo;

        private Texture2D chrSelect;

        private Texture2D profilePic { get { return chrSelect; } }

        protected float timer = 0f;


        /// <summary>
        /// Rounded fight points of the last fight, local player first and remote player second,
        /// regardless of which slot each played.
        /// </summary>
        private int[] points;
        private bool prevCustomizeMenu = false;


        /// <summary>
        /// gameState starts at its default, Lobby, so the cleanup switch in the first ChangeState
        /// call does nothing.
        /// </summary>
        public NetVersusGame(NetworkSession ns)
        {
            myLeaderInfo = Game1.MainPlayerSettings.leaderboardInfo;

            // Captured before anything in the match can change these settings.
            ORIG_ROUNDTIMELIMIT = FightEngine.ROUNDTIMELIMIT;
            ORIG_NUM_ROUNDS = FightEngine.NUM_ROUNDS;
            Instance = this;
            chrSelect = AvatarFighter.Game1.Instance.Content.Load<Texture2D>("gfx/ui_charSelect");

            session = ns;
            session.GamerJoined += new EventHandler<GamerJoinedEventArgs>(session__GamerJoined);
            session.GamerLeft += new EventHandler<GamerLeftEventArgs>(session__GamerLeft);
            session.SessionEnded += new EventHandler<NetworkSessionEndedEventArgs>(session__SessionEnded);

            ChangeState(GameState.Lobby);
        }


        public override void Quit()
        {
            ChangeState(GameState.Quit);
        }


        /// <summary>
        /// timer is reset on every transition. The first switch cleans up using the old gameState,
        /// which is why the assignment to nextState comes last.
        /// </summary>
        public virtual void ChangeState(GameState nextState)
        {
            timer = 0f;

            switch (gameState)
            {
                case GameState.CharSelect:
                    if (charMenu != null)
                    {
                        charMenu.Dispose();
                        charMenu = null;
                    }
                    break;
                case GameState.DoFight:
                    // Leaving a fight undoes the fight setup: player numbers go back to 1 and 2,
                    // netPlayers is cleared and the network component is disposed.
                    FightEngine.netPlayers = null;
                    fighting = false; Game1.Player.playerNum = 1; Game1.Player2.playerNum = 2;
                    NetworkComponent2.fightingPC = false;
                    if (networkComponent != null)
                    {
                        networkComponent.Dispose();
                        networkComponent = null;
                    }
                    break;
            }

            switch (nextState)
            {
                case GameState.Lobby:
                    sessionMenu = new NetSessionMenu(this, session);
                    break;
                case GameState.CharSelect:
                    StandByGame.Finish();
                    Game1.Instance.IsOnline = true;
                    FightEngine.renderFrame = true;
                    Sound.StopMusic(AudioStopOptions.AsAuthored);
                    charMenu = new NetCharacterMenu(this, session, players, characters);
                    // Cycles through four tracks, one step per visit to character select: index 3
                    // wraps to 0.
                    FightEngine.musicIdx = (FightEngine.musicIdx + 1) % 4;
                    break;
                case GameState.VersusScreen:
                    players[0].playerNum = 1;
                    players[1].playerNum = 2;
                    FightEngine.netPlayers = players;

                    // The host plays slot 0, so the remote player object becomes Player2 on both
                    // machines.
                    int otherIdx = session.IsHost ? 1 : 0;
                    Game1.Player2 = players[otherIdx];

                    p1Fighter = new Character { type = characters[0], name = FightEngine.CharacterName(characters[0], players[0]) };
                    p2Fighter = new Character { type = characters[1], name = FightEngine.CharacterName(characters[1], players[1]) };

                    // Starting at -0.5 makes the names appear after one second (Render waits for
                    // 0.5). The fight starts when timer passes 4.5, so about five seconds at
                    // normal speed.
                    timer = -0.5f;
                    break;
                case GameState.DoFight:
                    forceQuit = false;
                    fighting = true;
                    Sound.StopMusic(AudioStopOptions.Immediate);
                    // renderFrame is true while the engine is constructed and false once the
                    // network component exists.
                    FightEngine.renderFrame = true;
                    new FightEngine(2, p1Fighter, p2Fighter, this);

                    networkComponent = new NetworkComponent2(session);
                    FightEngine.renderFrame = false;
                    break;
                case GameState.PostFight:
                    Game1.Menus.Clear();
                    // points is filled in the DoFight branch of Update just before this
                    // transition.
                    postMenu = new Menus.NetPostFightMenu(session, whoWon, points[0], points[1], myLeaderInfo, theirLeaderInfo);
                    break;
                case GameState.Quit:      
                    StandByGame.Finish();

                    if (Game1.Player != null)
                    {
                        Game1.Player.playerNum = 1;
                    }

                    if (Game1.Player2 != null)
                    {
                        Game1.Player2.playerNum = 2;
                    }

                    FightEngine.netPlayers = null;

                    // Restarts menu music only when the menu track is not already playing.
                    if (Game1.music == null || Game1.music.Name != "music_menu")
                    {
                        Sound.StopMusic(AudioStopOptions.Immediate);
                        Sound.PlayMusic(Sounds.MenuMusic);
                    }

                    Leaderboards.ResetCachedList();
                    FightEngine.renderFrame = true;

                    CloseAnyNetActivity();

                    Game1.Scene.Clear();
                    Game1.Menus.replaceChildren(new XboxLiveMenu());
                    // Set here as well as at the end, so checks against Quit made before
                    // ChangeState returns already see it.
                    gameState = GameState.Quit;

                    Game1.Player2 = null;
                    Game1.Instance.IsOnline = false;
                    Instance = null;
                    FightEngine.ROUNDTIMELIMIT = ORIG_ROUNDTIMELIMIT;
                    FightEngine.NUM_ROUNDS = ORIG_NUM_ROUNDS;

                    break;
            }
            gameState = nextState;

        }

        /// <summary>
        /// Ignored in the lobby. Anywhere else, a departing gamer ends the match. The error menu is
        /// shown after ChangeState so it replaces the online menu that Quit installs.
        /// </summary>
        protected virtual void session__GamerLeft(object sender, GamerLeftEventArgs e)
        {
            if (gameState != GameState.Lobby && gameState != GameState.Quit)
            {
                ChangeState(GameState.Quit);
                Game1.Menus.replaceChildren(new NetErrorMenu("Player Quit"));
            }
        }

        protected virtual void session__GamerJoined(object sender, GamerJoinedEventArgs e)
        {
        }

        /// <summary>
        /// Quits whenever the session ends. A host-ended session reads as "Player Quit"; any other
        /// reason is shown by its enum name.
        /// </summary>
        protected void session__SessionEnded(object sender, NetworkSessionEndedEventArgs e)
        {
            ChangeState(GameState.Quit);
            Game1.Menus.replaceChildren(new NetErrorMenu(e.EndReason == NetworkSessionEndReason.HostEndedSession ? "Player Quit" : e.EndReason.ToString()));
        }


        /// <summary>
        /// Returns true only when the quit was confirmed; callers must return at once because the
        /// state has been torn down. B opens the prompt, B again closes it, and A while it is open
        /// quits.
        /// </summary>
        bool ForceQuitUpdate()
        {
            if (forceQuit && Game1.Player.NewPress(Input.A))
            {
                ChangeState(GameState.Quit);
                return true;
            }
            else if (forceQuit && Game1.Player.NewPress(Input.B))
            {
                forceQuit = false;
            }
            else if (!forceQuit && Game1.Player.NewPress(Input.B))
            {
                forceQuit = true;
            }
            return false;
        }

        public override void Update(GameTime gameTime)
        {
            try
            {
                // session.Update is not called from here during a fight.
                if (gameState != GameState.DoFight)
                    session.Update();

                switch (gameState)
                {
                    case GameState.Lobby:
                        // Every peer moves to character select once the session is playing; only
                        // the host starts the game, when its lobby menu asks to.
                        if (session.SessionState == NetworkSessionState.Playing)
                            ChangeState(GameState.CharSelect);
                        else if (session.IsHost && sessionMenu.startGame)
                            session.StartGame();
                        sessionMenu.Update(gameTime);
                        break;

                    case GameState.CharSelect:
                        // While the customise menu is open, the prompt is closed and B is not
                        // intercepted, so B reaches that menu.
                        prevCustomizeMenu = (charMenu.customMenu != null);

                        if (charMenu.customMenu != null){
                            forceQuit = false;
                        } 

                        if (charMenu.customMenu == null && ForceQuitUpdate())
                            return;

                        charMenu.Update(gameTime);

                        if (charMenu.ReadyToBegin)
                            ChangeState(GameState.VersusScreen);
                        break;

                    case GameState.VersusScreen:
                        if (ForceQuitUpdate())
                            return;

                        // Holding any button runs the countdown five times faster: the five
                        // seconds from -0.5 to 4.5 take one second.
                        if (Game1.Player.Input.AnyButton > 0)
                            timer += (float)gameTime.ElapsedGameTime.TotalSeconds * 5f;
                        else
                            timer += (float)gameTime.ElapsedGameTime.TotalSeconds;

                        if (timer > 4.5f)
                        {
                            ChangeState(GameState.DoFight);
                        }
                        break;
                    case GameState.DoFight:
                        // 1-based local player number: the host is 1 and the client 2; players is
                        // indexed with myIdx - 1.
                        int myIdx = (session.IsHost ? 1 : 2);

                        if (players[myIdx - 1].NewPress(Input.START) || players[myIdx - 1].NewPress(Input.BACK))
                            Game1.Menus.replaceChildren(new NetPauseMenu(1));

                        networkComponent.Update(gameTime);

                        if (networkComponent.allDone)
                        {
                            int otherIdx = (!session.IsHost ? 1 : 2);

                            // The result is compared with the local player number, and both
                            // leaderboard entries get the opposite outcome.
                            if (networkComponent.rEngine.playerWon == myIdx) //I won
                            {
                                myLeaderInfo.wins++;
                                theirLeaderInfo.losses++;
                            }
                            else
                            {
                                myLeaderInfo.losses++;
                                theirLeaderInfo.wins++;
                            }

                            int pMe, pYou;
                            // Math.Round rounds halves to the even integer, so 2.5 points become 2
                            // and 3.5 become 4.
                            pMe = (int)Math.Round(NetworkComponent2.Instance.fightPoints[myIdx - 1]);
                            pYou = (int)Math.Round(NetworkComponent2.Instance.fightPoints[otherIdx - 1]);
                            myLeaderInfo.points += pMe;
                            theirLeaderInfo.points += pYou;
                            
                            points = new int[2] { pMe, pYou };
                            // Leaderboard data and local network stats are written before
                            // PostFight so the result is stored even if the player quits there.
                            myLeaderInfo.when = DateTime.UtcNow;
                            theirLeaderInfo.when = DateTime.UtcNow;

                            Game1.MainPlayerSettings.leaderboardInfo = myLeaderInfo;
                            Leaderboards.AddUser(myLeaderInfo);
                            Leaderboards.AddUser(theirLeaderInfo);
                            Leaderboards.Write(Storage.StorageContainer);

                            Game1.Player.WriteNetStats(Storage.StorageContainer);

                            whoWon = networkComponent.rEngine.playerWon;
                            ChangeState(GameState.PostFight);
                        }
                        break;
                    case GameState.PostFight:
                        if (ForceQuitUpdate())
                            return;
                        
                        postMenu.Update(gameTime);
                        // Rematch stays null until decided; true returns to character select and
                        // false quits.
                        if (postMenu.Rematch != null)
                        {
                            if ((bool)postMenu.Rematch)
                            {
                                ChangeState(GameState.CharSelect);
                            }
                            else
                            {
                                ChangeState(GameState.Quit);
                            }

                        }


                        break;
                }
            }
            catch (Exception e)
            {
                if (gameState != GameState.Quit)
                {
                    ChangeState(GameState.Quit);
                    Game1.Menus.replaceChildren(new NetErrorMenu(e));
                }
            }
        }


        /// <summary>
        /// Disposal errors are logged and swallowed; session is nulled, so a second call does
        /// nothing.
        /// </summary>
        public void CloseAnyNetActivity()
        {
            if (session != null)
            {
                try
                {
                    session.Dispose();
                }
                catch (Exception e)
                {
                    Game1.Log(e.Message);
                }
                
                session = null;
            }
        }


        public override void Render(Vector2 offs)
        {
            switch (gameState)
            {
                case GameState.Lobby:
                    sessionMenu.Render(offs);
                    break;
                case GameState.VersusScreen:
                    // The overlay alpha is clamp(timer - 2, 0, 0.5) * 2: zero until 2 s, full
                    // black at 2.5 s; at 2.25 s it is 0.5.
                    float myColor = MathHelper.Clamp((timer - 2f), 0, .5f);
                    if (timer > .5f)
                    {
                        MovieClip.MyDrawString(Game1.pixelFontSml,
                            p1Fighter.name + " VS " + p2Fighter.name,
                            new Vector2(640, 420),
                            FontAlignment.CenterWidth,
                            Color.White);
                    }

                    SpriteBatch.Draw(Game1.pixel, new Rectangle(0, 0, 1280, 720), new Color(0f, 0f, 0f, myColor * 2));
                    break;
                case GameState.DoFight:
                    networkComponent.Render();
                    break;
                case GameState.CharSelect:
                    charMenu.Render(offs);
                    break;
                case GameState.PostFight:
                    postMenu.Render(offs);
                    break;
            }

            // Drawn over every state while forceQuit is set; the 496x217 panel is centred, with
            // its corner at (392, 251).
            if (forceQuit)
            {
                MovieClip.DrawRoundedRectangle(new Rectangle((1280 - 496) / 2, (720 - 217) / 2, 496, 217), 0.85f);
                MovieClip.MyDrawString(Game1.pixelFontSml, "LEAVE MATCH?", new Vector2(640, 330), FontAlignment.Center, Color.White);
                MovieClip.MyDrawString(Game1.pixelFontSml, "\u0088 CONFIRM   \u008B CANCEL", new Vector2(640, 400), FontAlignment.Center, Color.White);
            }
        }
    }
}
