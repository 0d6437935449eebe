/*
 * Runs an online lobby where the order of gamerQueue decides who plays: the first two gamers fight
 * and everyone after them watches. Session events keep the queue current, and the host sends it to
 * each new arrival. After each fight the host rotates the queue and ends the game, and the
 * resulting GameEnded event brings every machine back to the lobby. ChangeState first tears down
 * the state being left, then sets up the next one, switching voice chat, menus, players and the
 * network component to match whether this machine fights or watches. Update pumps the session,
 * awards leaderboard points once per fight, and falls back to the lobby on errors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Menus;
using MovieClips;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Input;
using MyFightEngine;

namespace AvatarFighter
{
    public class NetLobbyGame : NetVersusGame
    {
        /// <summary>
        /// Created on entering DoFight, as a NetworkComponent3 for a fighter or a
        /// NetworkComponent_Lobby for a watcher, and disposed when DoFight is left.
        /// </summary>
        private NetworkComponent3 networkComponent;
        private NetLobbyMenu lobbyMenu;
        /// <summary>
        /// True when either of the first two queue entries is local. It is set on entering
        /// CharSelect and cleared on returning to the lobby.
        /// </summary>
        private bool imFighting;
        /// <summary>
        /// A copy of the local player taken at construction and refreshed with the chosen specials
        /// and moveset after character select. Game1.Player is rebuilt from it on entering Lobby or
        /// Quit.
        /// </summary>
        private Player b_LocalPlayer;
        /// <summary>
        /// Set when the session's GameEnded fires and cleared at the start of each Update. This
        /// stops the catch in Update from changing state a second time in that frame.
        /// </summary>
        bool gameJustEnded;
        /// <summary>
        /// Upper-case tags of the two fighters, built on entering CharSelect and drawn by Render.
        /// </summary>
        string[] uprNames;
        bool pointsAwarded;
        /// <summary>
        /// Seconds since the fight reported done; reset when CharSelect is left.
        /// </summary>
        float doneTimer;

        public static NetLobbyGame Instance;
        /// <summary>
        /// Gamers in turn order: indices 0 and 1 fight, and the rest wait.
        /// </summary>
        public List<NetworkGamer> gamerQueue = new List<NetworkGamer>();

        /// <summary>
        /// Returns the whole queue, fighters included.
        /// </summary>
        public List<NetworkGamer> Spectators
        {
            get
            {
                return gamerQueue;
            }
        }
        /// <summary>
        /// True when the local gamer heads the queue; false when there is no session.
        /// </summary>
        public bool IsP1
        {
            get
            {
                if (session == null) return false;
                return session.LocalGamers[0] == gamerQueue[0];
            }
        }
        /// <summary>
        /// Returns slot 1 when slot 0 is local and slot 0 otherwise, so on a watcher's machine it
        /// gives the first fighter.
        /// </summary>
        public NetworkGamer RemoteFighter
        {
            get
            {
                if (gamerQueue[0].IsLocal) return gamerQueue[1];
                return gamerQueue[0];
            }
        }

        public bool Player1Check(NetworkGamer gamer)
        {
            return gamer == gamerQueue[0];
        }

        public bool FightingCheck(NetworkGamer gamer)
        {
            return gamer == gamerQueue[0] || gamer == gamerQueue[1];
        }

        /// <summary>
        /// Stores the current round limit and round count in the ORIG fields, sets the static
        /// Instance, hooks the session events and enters Lobby.
        /// </summary>
        public NetLobbyGame(NetworkSession ns) : base(ns)
        {
            b_LocalPlayer = new Player(Game1.Player);
            myLeaderInfo = Game1.MainPlayerSettings.leaderboardInfo;
            ORIG_ROUNDTIMELIMIT = FightEngine.ROUNDTIMELIMIT;
            ORIG_NUM_ROUNDS = FightEngine.NUM_ROUNDS;
            Instance = this;
            session = ns;
            session.GameEnded += new EventHandler<GameEndedEventArgs>(session__GameEnded);
            session.GamerJoined += new EventHandler<GamerJoinedEventArgs>(session__GamerJoined);
            session.GamerLeft += new EventHandler<GamerLeftEventArgs>(session__GamerLeft);
            session.SessionEnded += new EventHandler<NetworkSessionEndedEventArgs>(session__SessionEnded);
            ChangeState(GameState.Lobby);
        }
        /// <summary>
        /// When the session leaves play, the host clears every gamer's ready flag so the next match
        /// needs fresh readiness, and this machine returns to the lobby.
        /// </summary>
        void session__GameEnded(object sender, GameEndedEventArgs e)
        {
            gameJustEnded = true;
            if (session != null && session.IsHost) session.ResetReady();
            ChangeState(GameState.Lobby);
        }
        /// <summary>
        /// One writer is reused for every packet this class sends.
        /// </summary>
        PacketWriter writer = new PacketWriter();
        /// <summary>
        /// Sends a GamerQueue byte followed by each gamer's Id in queue order, reliably and only to
        /// g, so g can rebuild the same order. Gamers who already left are skipped, and send errors
        /// are ignored.
        /// </summary>
        public void SendGamerQueue(NetworkGamer g)
        {
            if (g.HasLeftSession) return;
            LocalNetworkGamer myGamer = session.LocalGamers[0];
            writer.Write((byte)PacketTypeLobby.GamerQueue);
            foreach (NetworkGamer gg in gamerQueue)
            {
                writer.Write(gg.Id);
            }
            try { myGamer.SendData(writer, SendDataOptions.Reliable, g); }
            catch { }
        }
        protected override void session__GamerJoined(object sender, GamerJoinedEventArgs e)
        {
            if (session == null) return;
            // During a match, voice between fighters and arrivals is turned off. A gamer who is
            // local and joining stops sending voice to every remote gamer.
            if (session.SessionState == NetworkSessionState.Playing)
            {
                if (e.Gamer.IsLocal)
                {
                    // when we join or start one, we check all gamers that will fight and disable their microphones
                    foreach (NetworkGamer gamer in session.RemoteGamers)
                    {
                        try { session.LocalGamers[0].EnableSendVoice(gamer, false); }
                        catch { }
                    }
                }
                // A fighter also sends the newcomer DontTalkToMe and stops sending voice to them.
                if (imFighting)
                {
                    try
                    {
                        // try disabling their voice
                        LocalNetworkGamer myGamer = session.LocalGamers[0];
                        writer.Write((byte)PacketTypeLobby.DontTalkToMe);
                        myGamer.SendData(writer, SendDataOptions.Reliable, e.Gamer);
                        myGamer.EnableSendVoice(e.Gamer, false);
                    }
                    catch { }
                }
            }
            if (!gamerQueue.Contains(e.Gamer)) // make joined gamer go last in queue
            {
                gamerQueue.Add(e.Gamer);

                // Only the host sends the queue, and only to the newcomer; a gamer who was already
                // queued triggers no send.
                if (session.IsHost)
                {
                    SendGamerQueue(e.Gamer);
                }
            }
        }

        /// <summary>
        /// Fighters are the gamers at queue index 0 or 1. A gamer not in the queue gives -1 and
        /// counts as not fighting.
        /// </summary>
        private bool IsFighting(NetworkGamer g)
        {
            int idx = gamerQueue.IndexOf(g);
            if (idx >= 2 || idx < 0) return false;
            return true;
        }

        protected override void session__GamerLeft(object sender, GamerLeftEventArgs e)
        {
            // A fighter leaving mid-match ends it. The host ends the game for everyone, which
            // fires GameEnded, while a client only returns itself to the lobby.
            if (IsFighting(e.Gamer) && session.SessionState == NetworkSessionState.Playing)
            {
                if (session.IsHost) session.EndGame();
                else ChangeState(GameState.Lobby);
            }
            // Removal comes after the IsFighting check, which needs the gamer still in the queue.
            if (session != null) gamerQueue.Remove(e.Gamer);
        }

        /// <summary>
        /// The first switch does exit work for the current state and the second sets up nextState.
        /// States the second switch does not name go to the base class.
        /// </summary>
        public override void ChangeState(GameState nextState)
        {
            timer = 0;
            switch (gameState)
            {
                case GameState.CharSelect:
                    doneTimer = 0;
                    // The specials and moveset picked on this screen are copied into the backup so
                    // they survive the player rebuild on the next Lobby entry.
                    if (imFighting)
                    {
                        b_LocalPlayer.specialA = Game1.Player.specialA;
                        b_LocalPlayer.specialB = Game1.Player.specialB;
                        b_LocalPlayer.ultimate = Game1.Player.ultimate;
                        b_LocalPlayer.moveSet = Game1.Player.moveSet;
                    }
                    if (charMenu != null)
                    {
                        charMenu.Dispose();
                        charMenu = null;
                    }
                    break;
                case GameState.DoFight:
                    FightEngine.netPlayers = null;
                    fighting = false;
                    Game1.Player.playerNum = 1;
                    Game1.Player2.playerNum = 2;
                    NetworkComponent2.fightingPC = false;
                    if (networkComponent != null)
                    {
                        networkComponent.Dispose();
                        networkComponent = null;
                    }
                    break;
            }
            switch (nextState) // entering state
            {
                case GameState.Lobby:
                    // Entering the lobby turns voice back on toward every queued gamer still in
                    // the session, undoing the limits set for character select.
                    foreach (NetworkGamer gamer in gamerQueue) // client -- enable their voice
                    {
                        if (gamer.HasLeftSession) continue;
                        session.LocalGamers[0].EnableSendVoice(gamer, true);
                    }
                    pointsAwarded = false;
                    Game1.Menus.Clear();
                    if (Game1.Player != null)
                    {
                        if (b_LocalPlayer != null) Game1.Player = new Player(b_LocalPlayer);
                        Game1.Player.playerNum = 1;
                        Game1.Player.netGamer = null;
                    }
                    if (Game1.Player2 != null)
                    {
                        Game1.Player2.playerNum = 2;
                        Game1.Player2.netGamer = null;
                    }
                    FightEngine.netPlayers = null;
                    // Music keeps playing only if the current track is the menu track.
                    if (Game1.music != null && Game1.music.Name != "music_menu")
                        Sound.StopMusic(AudioStopOptions.Immediate);
                    Game1.Player2 = null;
                    imFighting = false;
                    lobbyMenu = new NetLobbyMenu(this, session);
                    gameState = nextState;
                    break;
                case GameState.CharSelect:
                    StandByGame.Finish();
                    Game1.Instance.IsOnline = true;
                    // At least two gamers must be queued from here on, since slots 0 and 1 are
                    // read directly.
                    uprNames = new string[2] { gamerQueue[0].Gamertag.ToUpper(), gamerQueue[1].Gamertag.ToUpper() };
                    players = new Player[2];
                    FightEngine.renderFrame = true;
                    Sound.StopMusic(AudioStopOptions.AsAuthored);
                    imFighting = gamerQueue[0].IsLocal || gamerQueue[1].IsLocal;
                    // A watcher sends voice only to other watchers, at index 2 and up, and gets
                    // the listen-only NetCharacterMenu_Lobby. A fighter sends voice only to the
                    // first two entries and gets the full NetCharacterMenu2.
                    if (!imFighting) // we spectate
                    {
                        for (int i = 0; i < gamerQueue.Count; i++)
                        {
                            NetworkGamer gamer = gamerQueue[i];
                            session.LocalGamers[0].EnableSendVoice(gamer, i >= 2);
                        }
                        charMenu = new NetCharacterMenu_Lobby(this, session, players, characters);
                    }
                    else // one of us are fighting
                    {
                        for (int i = 0; i < gamerQueue.Count; i++)
                        {
                            NetworkGamer gamer = gamerQueue[i];
                            session.LocalGamers[0].EnableSendVoice(gamer, i < 2);
                        }
                        charMenu = new NetCharacterMenu2(this, session, players, characters);
                    }
                    // musicIdx cycles through 0 to 3, so 3 becomes 0.
                    FightEngine.musicIdx++;
                    FightEngine.musicIdx %= 4;
                    gameState = nextState;
                    break;
                case GameState.VersusScreen:
                    players[0].playerNum = 1;
                    players[1].playerNum = 2;
                    FightEngine.netPlayers = players;
                    // On a fighter's machine Player2 is the other fighter: index 1 for the queue
                    // head, otherwise index 0. A watcher always uses index 1.
                    int otherIdx = IsP1 ? 1 : 0;
                    if (!imFighting) otherIdx = 1; // hack for how netengine deals with players
                    Game1.Player2 = players[otherIdx];

                    p1Fighter = new Character() { type = characters[0], name = FightEngine.CharacterName(characters[0], players[0]) };
                    p2Fighter = new Character() { type = characters[1], name = FightEngine.CharacterName(characters[1], players[1]) };
                    timer = -0.5f;
                    gameState = nextState;
                    break;
                case GameState.DoFight:
                    forceQuit = false;
                    fighting = true;
                    Sound.StopMusic(AudioStopOptions.Immediate);
                    FightEngine.renderFrame = true;
                    // renderFrame is on while the engine and network component are built and
                    // turned off afterwards.
                    new FightEngine(2, p1Fighter, p2Fighter, this);
                    if (imFighting) networkComponent = new NetworkComponent3(session, this);
                    else networkComponent = new NetworkComponent_Lobby(this, session);
                    FightEngine.renderFrame = false;
                    gameState = nextState;
                    break;
                case GameState.Quit:
                    // Quitting also rebuilds Game1.Player from the backup before the base class
                    // handles Quit.
                    if (b_LocalPlayer != null) Game1.Player = new Player(b_LocalPlayer);
                    gameState = nextState;
                    base.ChangeState(gameState);
                    break;
                // default appears before PostFight, but C# matches by label, so PostFight still
                // only records the new state.
                default:
                    base.ChangeState(nextState);
                    break;
                case GameState.PostFight:
                    gameState = nextState;
                    break;
            }
        }

        private void AwardPoints()
        {
            pointsAwarded = true;
            for (int i = 0; i < 2; i++)
            {
                // Points are the engine's float fight points rounded to an int, so 12.6 gives 13.
                int theirPts = (int)Math.Round(NetworkComponent3.Instance.fightPoints[i]);

                // The local fighter's entry comes from saved settings; a remote fighter's entry is
                // looked up in the leaderboard list by gamertag.
                theirLeaderInfo = gamerQueue[i].IsLocal ? Game1.MainPlayerSettings.leaderboardInfo : Leaderboards.List.Find(e => e.gamertag == gamerQueue[i].Gamertag);
                theirLeaderInfo.gamertag = gamerQueue[i].Gamertag;
                theirLeaderInfo.points += theirPts;
                theirLeaderInfo.when = DateTime.UtcNow;
                theirLeaderInfo.isLocal = gamerQueue[i].IsLocal;

                // whoWon 1 means slot 0 won and whoWon 2 means slot 1 won. A whoWon of 0 gives
                // both fighters a loss.
                if (whoWon == i + 1) theirLeaderInfo.wins += 1;
                else theirLeaderInfo.losses += 1;
                // The local fighter's updated entry is written back to the settings and to
                // myLeaderInfo.
                if (gamerQueue[i].IsLocal) Game1.MainPlayerSettings.leaderboardInfo = myLeaderInfo = theirLeaderInfo;

                Leaderboards.AddUser(theirLeaderInfo);
            }
            // The leaderboards and local stats are saved once, after both fighters are credited.
            Leaderboards.Write(Storage.StorageContainer);
            Game1.Player.WriteNetStats(Storage.StorageContainer);
        }

        public override void Update(GameTime gameTime)
        {
            gameJustEnded = false;
            try
            {
                if (gameState != GameState.DoFight) // dofight function updates it otherwise
                {
                    try { session.Update(); }
                    catch (Exception e)
                    {
                        // A session failure leaves the game and shows the error in a NetErrorMenu.
                        ChangeState(GameState.Quit);
                        Game1.Menus.replaceChildren(new NetErrorMenu(e));
                    }
                }
                switch (gameState)
                {
                    case GameState.Lobby:
                        lobbyMenu.Update(gameTime);
                        break;
                    case GameState.DoFight:

                        // START or BACK during a fight opens the lobby pause menu.
                        if (Game1.Player.NewPress(MyInput.Input.START) ||
                            Game1.Player.NewPress(MyInput.Input.BACK)) Game1.Menus.replaceChildren(new NetLobbyPauseMenu(1, this));

                        networkComponent.Update(gameTime);
                        if (networkComponent != null && networkComponent.allDone)
                        {
                            whoWon = networkComponent.rEngine.playerWon;

                            // pointsAwarded limits this to one call per fight; entering Lobby
                            // clears it.
                            if (!pointsAwarded) AwardPoints();

                            // our fight's public and local gamers are at the front of the queue, so rotate them so they're at the back
                            doneTimer += (float)gameTime.ElapsedGameTime.TotalSeconds;
                            // After half a second, only the host ends the game and reorders the
                            // queue. The loser goes to the back, so the winner leads and the next
                            // waiter moves into slot 1: [A,B,C] becomes [B,C,A] with whoWon 2 and
                            // [A,C,B] with whoWon 1. whoWon 0 sends both fighters back, giving
                            // [C,A,B].
                            if (session.IsHost && doneTimer > 0.5f)
                            {
                                session.EndGame();
                                NetworkGamer gam;
                                if (whoWon == 0)
                                {
                                    gam = gamerQueue[0]; gamerQueue.Remove(gam); gamerQueue.Add(gam);
                                    gam = gamerQueue[0]; gamerQueue.Remove(gam); gamerQueue.Add(gam);
                                }
                                else
                                {
                                    gam = gamerQueue[whoWon == 2 ? 0 : 1]; gamerQueue.Remove(gam); gamerQueue.Add(gam);
                                }
                                // A large negative value keeps this block from running again
                                // before the state changes.
                                doneTimer = -999999;
                            }
                        }
                        break;
                    case GameState.PostFight:
                        break;
                    default:
                        base.Update(gameTime);
                        break;
                }
            }
            catch (Exception) // deal with it by just exiting to lobby
            {
                // Any error inside returns to the lobby, unless the game is quitting or the
                // session exists and GameEnded already did so this frame.
                if (gameState != GameState.Quit)
                {
                    if (session == null || !gameJustEnded) ChangeState(GameState.Lobby);
                }
            }
        }

        public override void Render(Vector2 offs)
        {
            switch (gameState)
            {
                case GameState.Lobby:
                    lobbyMenu.Render(offs);
                    break;
                case GameState.DoFight:
                    networkComponent.Render();
                    break;
                default:
                    base.Render(offs);
                    break;
            }

            // Fighter names sit at the top corners, left- and right-aligned at 0.8 scale.
            if (gameState == GameState.CharSelect || gameState == GameState.DoFight)
            {
                MovieClip.MyDrawString(Game1.pixelFontSml, uprNames[0], new Vector2(193, 43), FontAlignment.Left, Color.Yellow, Vector2.One * .8f, Vector2.Zero);
                MovieClip.MyDrawString(Game1.pixelFontSml, uprNames[1], new Vector2(1087, 43), FontAlignment.Right, Color.Yellow, Vector2.One * .8f, Vector2.Zero);
            }
        }
    }
}
