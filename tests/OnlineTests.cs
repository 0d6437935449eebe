/*
 * Tests online play with two consoles simulated inside one process. xUnit builds a new instance
 * per test, so the constructor picks a fresh random port base and Dispose restores the port
 * variable, the saved players and FightEngine.netPlayers, and disposes every session added to
 * sessions. Pair returns a joined host and client, and Pump alternates their Update calls until a
 * condition holds. Side models one console; because both consoles share the same statics here, it
 * swaps them in before every call. The tests cover fight agreement under loss, rematch voting, the
 * customize menu, and the menus for finding, creating and standing by for a match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using AvatarFighter;
using Menus;
using MovieClips;
using MyFightEngine;
using MyInput;
using Xunit;

// Online play between two consoles: two sessions of the SystemLink stand-in in this process, on ports of this test's own.
public class OnlineTests : IDisposable
{
    static readonly GameTime frame = new GameTime(TimeSpan.Zero, Game1.FRAMETIME);
    readonly string port = Environment.GetEnvironmentVariable("AVATARFIGHTER_NET_PORT");
    /// <summary>
    /// Captured before the test changes players; SignIn replaces the first entry with the signed-in
    /// player.
    /// </summary>
    readonly Player[] saved = { Game1.Player, Game1.Player2 };
    readonly List<NetworkSession> sessions = new List<NetworkSession>();

    public OnlineTests()
    {
        // Ports from 41000 to 48984 in steps of 16.
        Environment.SetEnvironmentVariable("AVATARFIGHTER_NET_PORT", (41000 + new Random().Next(500) * 16).ToString());
        GameHarness.Start();
    }

    public void Dispose()
    {
        foreach (NetworkSession s in sessions)
            s.Dispose();
        Environment.SetEnvironmentVariable("AVATARFIGHTER_NET_PORT", port);
        FightEngine.netPlayers = null;
        Game1.Player = saved[0];
        Game1.Player2 = saved[1];
    }

    // a host and a client that has joined it
    NetworkSession[] Pair()
    {
        NetworkSession host = NetTests.Host(2, 0, 0);
        sessions.Add(host);
        NetworkSession client = NetworkSession.Join(NetTests.Find(0)[0]);
        sessions.Add(client);
        Pump(() => host.RemoteGamers.Count == 1 && client.RemoteGamers.Count == 1, host, client);
        return new NetworkSession[] { host, client };
    }

    static void Pump(Func<bool> done, params NetworkSession[] s)
    {
        // At most 3000 rounds of Update with 1 ms sleeps, then the condition is asserted.
        for (int i = 0; i < 3000 && !done(); i++)
        {
            foreach (NetworkSession n in s)
                n.Update();
            Thread.Sleep(1);
        }
        Assert.True(done());
    }

    // signs the keyboard player in through the Start menu, as the game does before XBOX LIVE
    void SignIn()
    {
        if (Game1.Player == null || Game1.Player.gamer == null)
        {
            // Signs in only when no gamer is attached. A menu other than the Start menu is
            // replaced by one, then Enter must reach the Main menu.
            Assert.True(GameHarness.StepUntil(() => Game1.Menus.Count > 0, 60 * 15));
            if (!(Game1.Menus[0] is StartMenu))
                Game1.Menus.replaceChildren(new StartMenu());
            GameHarness.Step(15);
            GameHarness.Press(Keys.Enter);
            Assert.True(GameHarness.StepUntil(() => Game1.Menus.Count > 0 && Game1.Menus[0] is MainMenu, 300));
        }
        saved[0] = Game1.Player;
        Game1.Scene.Clear();
    }

    // one console of an online fight: its players, its engine and its network component
    class Side
    {
        public Player local = new Player(), remote = new Player();
        public Player[] players;
        public FightEngine engine;
        public NetworkComponent2 net;

        public Side(NetworkSession s)
        {
            // The host's local player is player one and the client's local player is player two,
            // so both sides build the same player order.
            players = s.IsHost ? new Player[] { local, remote } : new Player[] { remote, local };
            for (int i = 0; i < 2; i++)
                players[i].playerNum = i + 1;
            Enter();
            // Both fighters are Abe with only 5 health, so a round ends quickly.
            engine = new FightEngine(2, new Character { type = CharacterType.Abe }, new Character { type = CharacterType.Abe }, new GameInstance());
            engine.avatars[0].Health = engine.avatars[1].Health = 5;
            net = new NetworkComponent2(s);
        }

        public void Enter()
        {
            // Sets every static the engine and network code read, so each console acts on its own
            // players and engine.
            FightEngine.Instance = engine;
            FightEngine.netPlayers = players;
            Game1.Player = local;
            Game1.Player2 = remote;
        }

        public void Tick(params int[] buttons)
        {
            Enter();
            // The previous input is copied before clearing, so last frame's buttons stay
            // available, and only the listed buttons are down this frame.
            local.PrevInput.CopyFrom(local.Input);
            Array.Clear(local.Input.buttons, 0, local.Input.buttons.Length);
            foreach (int b in buttons)
                local.Input.buttons[b] = true;
            net.Update(frame);
        }
    }

    [Theory]
    [InlineData(NetworkMethod.Predict_Yes)]
    [InlineData(NetworkMethod.Predict_No)]
    public void BothConsolesReachTheSameWinnerUnderLatencyAndPacketLoss(NetworkMethod method)
    {
        NetworkComponent2.method = method;
        NetworkSession[] s = Pair();
        foreach (NetworkSession n in s)
        {
            n.SimulatedLatency = TimeSpan.FromMilliseconds(40);
            n.SimulatedPacketLoss = 0.2f;
        }
        int rounds = FightEngine.NUM_ROUNDS;
        // One round per fight, restored in finally.
        FightEngine.NUM_ROUNDS = 1;
        Game1.Menus.Clear();
        Side host = new Side(s[0]), client = new Side(s[1]);
        try
        {
            System.Diagnostics.Stopwatch sw = System.Diagnostics.Stopwatch.StartNew();
            // Runs until both sides report allDone or 90 seconds pass. A 1 ms sleep on every
            // fourth tick gives the sockets time.
            for (int t = 0; sw.ElapsedMilliseconds < 90000 && !(host.net.allDone && client.net.allDone); t++)
            {
                // The host holds RIGHT, adding Y for 3 of every 24 ticks. The client holds DOWN
                // for 12 of every 50, then X for 3, then LEFT.
                host.Tick(Input.RIGHT, t % 24 < 3 ? Input.Y : Input.RIGHT);
                client.Tick(t % 50 < 12 ? Input.DOWN : t % 50 < 15 ? Input.X : Input.LEFT);
                Thread.Sleep(t % 4 == 0 ? 1 : 0);
            }
            Assert.True(host.net.allDone && client.net.allDone);
            Assert.NotEqual(0, host.net.rEngine.playerWon);
            Assert.Equal(host.net.rEngine.playerWon, client.net.rEngine.playerWon);
            Assert.Equal(host.net.fightPoints, client.net.fightPoints);
            // Rollbacks must happen with prediction on and never with it off. Neither console may
            // report a desync.
            Assert.Equal(method == NetworkMethod.Predict_Yes, host.net.rollbacks + client.net.rollbacks > 0);
            Assert.Equal(0, host.net.desyncs + client.net.desyncs);
        }
        finally
        {
            FightEngine.NUM_ROUNDS = rounds;
            NetworkComponent2.method = NetworkMethod.Predict_Yes;
            // Each side's statics are swapped in before its network component is disposed.
            host.Enter();
            host.net.Dispose();
            client.Enter();
            client.net.Dispose();
        }
    }

    [Fact]
    public void RematchNeedsBothConsolesAndQuitOnOneEndsItOnBoth()
    {
        NetworkSession[] s = Pair();
        Game1.Player = new Player();
        MyLeaderboardEntry a = new MyLeaderboardEntry { gamertag = "a" }, b = new MyLeaderboardEntry { gamertag = "b" };
        for (int quit = 0; quit < 2; quit++)
        {
            // Each console gets its own menu with mirrored arguments.
            NetPostFightMenu host = new NetPostFightMenu(s[0], 1, 20, 2, a, b), client = new NetPostFightMenu(s[1], 1, 2, 20, b, a);
            ((MenuItem)host[0]).execFunc();
            for (int i = 0; i < 30; i++)
            {
                s[0].Update();
                s[1].Update();
                Thread.Sleep(1);
                host.Update(frame);
                client.Update(frame);
            }
            Assert.Null(host.Rematch);
            Assert.Null(client.Rematch);
            ((MenuItem)client[quit]).execFunc();
            Pump(() => { host.Update(frame); client.Update(frame); return host.Rematch != null && client.Rematch != null; }, s);
            Assert.Equal(quit == 0, host.Rematch);
            Assert.Equal(quit == 0, client.Rematch);
        }
    }

    [Fact]
    public void OnlineCustomizeStyleGoesUpToTheLastFighter()
    {
        Game1.Player = new Player();
        NetCustomizeMenu menu = new NetCustomizeMenu(new NetCharacterMenu(), 0, new Player[] { Game1.Player, new Player() });
        // Eight increments from index 3 must stop on Jill.
        menu.selectedIndex = 3;
        for (int i = 0; i < 8; i++)
            menu.MenuIncrement();
        Assert.Equal(CharacterType.Jill, Game1.Player.moveSet);
    }

    [Fact]
    public void FindMatchWithNobodyHostingSaysSoAndReturnsToXboxLive()
    {
        SignIn();
        // Trial is turned off so XBOX LIVE opens its menu instead of the buy menu; finally puts
        // trial mode back.
        Guide.SimulateTrialMode = false;
        try
        {
            Game1.Menus.replaceChildren(new MainMenu());
            GameHarness.Step(15);
            GameHarness.Press(Keys.Down);
            GameHarness.Press(Keys.Z);
            Assert.IsType<XboxLiveMenu>(Game1.Menus[0]);
            GameHarness.Step(15);
            GameHarness.Press(Keys.Down);
            GameHarness.Press(Keys.Z);
            Assert.True(GameHarness.StepUntil(() => Game1.Menus[0] is NetErrorMenu, 600));
            // Find match with nobody hosting must show this message, and Z returns to the XBOX
            // LIVE menu.
            Assert.Equal("No matches found.", ((NetErrorMenu)Game1.Menus[0]).message);
            GameHarness.Step(15);
            GameHarness.Press(Keys.Z);
            Assert.IsType<XboxLiveMenu>(Game1.Menus[0]);
        }
        finally
        {
            Guide.SimulateTrialMode = true;
            Game1.isTrial = true;
        }
    }

    [Fact]
    public void CreateMatchMenuShowsItsFourItemsAndCreateLobbyOpensARoomThatAnotherConsoleJoins()
    {
        SignIn();
        Game1.Menus.replaceChildren(new CreateMatchMenu());
        Menu menu = (Menu)Game1.Menus[0];
        // The menu must list exactly these four items in this order.
        Assert.Equal(new[] { "CREATE MATCH", "CREATE LOBBY", "PRIVATE:", "LOBBY SIZE:" }, new[] { 0, 1, 2, 3 }.Select(i => ((MenuItem)menu[i]).text));
        GameHarness.Step(15);
        GameHarness.Press(Keys.Down);
        GameHarness.Press(Keys.Z);
        Assert.True(GameHarness.StepUntil(() => Game1.Scene.Count > 0 && Game1.Scene[0] is NetLobbyGame, 600));
        NetLobbyGame room = (NetLobbyGame)Game1.Scene[0];
        sessions.Add(room.Session);

        NetworkSessionProperties lobby = new NetworkSessionProperties();
        lobby[2] = 1;
        lobby[3] = 4;
        // A second console finds the room with these lobby properties and joins it, and the room's
        // queue must reach two.
        sessions.Add(NetworkSession.Join(NetworkSession.EndFind(NetworkSession.BeginFind(NetworkSessionType.SystemLink, new List<SignedInGamer>(), lobby, null, null))[0]));
        Assert.True(GameHarness.StepUntil(() => { sessions[1].Update(); return room.gamerQueue.Count == 2; }, 600));
        Game1.Scene.Clear();
    }

    [Fact]
    public void StandByTakesThePlayerIntoTheMatchWhenSomeoneJoins()
    {
        SignIn();
        NetworkSession failing = NetTests.Host(2, 0, 0);
        sessions.Add(failing);
        // The handler throws whenever a gamer joins. Within two frames StandByGame must stop
        // waiting and the session must end.
        failing.GamerJoined += (o, e) => { throw new InvalidOperationException("session lost"); };
        StandByGame.Begin(failing);
        GameHarness.Step(2);
        Assert.False(StandByGame.isWaiting);
        Assert.Equal(NetworkSessionState.Ended, failing.SessionState);

        sessions.Add(NetTests.Host(2, 0, 0));
        Game1.Menus.replaceChildren(new MainMenu());
        // On a working session it keeps waiting and starts no match until a client joins.
        StandByGame.Begin(sessions[1]);
        GameHarness.Step(10);
        Assert.True(StandByGame.isWaiting);
        Assert.False(Game1.Scene.Count > 0 && Game1.Scene[0] is NetVersusGame);

        sessions.Add(NetworkSession.Join(NetTests.Find(0)[0]));
        // The join starts a NetVersusGame, clears the menus and ends the waiting. Quitting then
        // returns to the XBOX LIVE menu.
        Assert.True(GameHarness.StepUntil(() => { sessions[2].Update(); return Game1.Scene.Count > 0 && Game1.Scene[0] is NetVersusGame; }, 600));
        Assert.False(StandByGame.isWaiting);
        Assert.Equal(0, Game1.Menus.Count);
        NetVersusGame.Instance.Quit();
        Assert.IsType<XboxLiveMenu>(Game1.Menus[0]);
    }
}
