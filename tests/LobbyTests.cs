/*
 * Simulates a room of three consoles in one process: three network sessions, each with its own
 * NetLobbyGame. The game code reads its players, engine and network component from statics. So
 * Peer.Run puts one console's values into those statics, runs its action, then saves back what the
 * game changed. The Tick helper updates every console in turn until a condition holds or the frame
 * budget runs out. The constructor picks a random port and signs the keyboard player in; Dispose
 * closes the sessions and restores the port, round count and players.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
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

// A room of three consoles: three sessions of the SystemLink stand-in and three NetLobbyGames in this process,
// each ticked in turn with its own players and engine in the game's statics.
public class LobbyTests : IDisposable
{
    static readonly GameTime frame = new GameTime(TimeSpan.Zero, Game1.FRAMETIME);
    /// <summary>
    /// The lobby's network component is a private field, read through reflection once the fight has
    /// created it.
    /// </summary>
    static readonly FieldInfo component = typeof(NetLobbyGame).GetField("networkComponent", BindingFlags.Instance | BindingFlags.NonPublic);
    readonly string port = Environment.GetEnvironmentVariable("AVATARFIGHTER_NET_PORT");
    readonly Player[] saved;
    readonly int rounds = FightEngine.NUM_ROUNDS;
    readonly List<Peer> room = new List<Peer>();

    public LobbyTests()
    {
        // Next(500) * 16 gives ports from 45000 to 52984 in steps of 16, so separate runs are
        // unlikely to share a port.
        Environment.SetEnvironmentVariable("AVATARFIGHTER_NET_PORT", (45000 + new Random().Next(500) * 16).ToString());
        GameHarness.Start();
        Guide.SimulateTrialMode = false;
        // Sign-in only runs when no signed-in gamer is present.
        if (Game1.Player == null || Game1.Player.gamer == null)
        {
            Assert.True(GameHarness.StepUntil(() => Game1.Menus.Count > 0 && Game1.Menus[0] is StartMenu, 60 * 15));
            GameHarness.Step(15);
            GameHarness.Press(Keys.Enter);
            Assert.True(GameHarness.StepUntil(() => Game1.Menus.Count > 0 && Game1.Menus[0] is MainMenu, 300));
        }
        Game1.Scene.Clear();
        saved = new Player[] { Game1.Player, Game1.Player2 };
    }

    public void Dispose()
    {
        foreach (Peer c in room)
            c.session.Dispose();
        Environment.SetEnvironmentVariable("AVATARFIGHTER_NET_PORT", port);
        FightEngine.NUM_ROUNDS = rounds;
        FightEngine.netPlayers = null;
        Game1.Player = saved[0];
        Game1.Player2 = saved[1];
        Game1.Menus.Clear();
    }

    // one console: its session, its room and the statics it runs with
    class Peer
    {
        public NetworkSession session;
        public NetLobbyGame game;
        public Player player = new Player(), player2;
        public FightEngine engine;
        public Player[] netPlayers;
        public NetworkComponent3 net;

        public Peer(NetworkSession s)
        {
            session = s;
            Run(() => game = new NetLobbyGame(s));
        }

        /// <summary>
        /// net is written into the static but never read back; the fight test sets it from the
        /// game's private field.
        /// </summary>
        public void Run(Action a)
        {
            Game1.Player = player;
            Game1.Player2 = player2;
            FightEngine.Instance = engine;
            FightEngine.netPlayers = netPlayers;
            NetworkComponent3.Instance = net;
            a();
            player = Game1.Player;
            player2 = Game1.Player2;
            engine = FightEngine.Instance;
            netPlayers = FightEngine.netPlayers;
        }

        public void Tick(params int[] buttons)
        {
            Run(() =>
            {
                player.PrevInput.CopyFrom(player.Input);
                // Buttons not listed are released, and the old state is kept in PrevInput so
                // presses are seen as new.
                Array.Clear(player.Input.buttons, 0, player.Input.buttons.Length);
                foreach (int b in buttons)
                    player.Input.buttons[b] = true;
                game.Update(frame);
            });
        }

        /// <summary>
        /// The room's waiting order, as gamertags.
        /// </summary>
        public string[] Queue { get { return game.gamerQueue.Select(g => g.Gamertag).ToArray(); } }
    }

    void Tick(Func<bool> done, int frames = 600)
    {
        for (int i = 0; i < frames && !done(); i++)
        {
            foreach (Peer c in room)
                c.Tick();
            // A short sleep each round gives the sessions' traffic time to arrive.
            System.Threading.Thread.Sleep(1);
        }
        // The test fails if the condition still does not hold once the frame budget is spent.
        Assert.True(done());
    }

    void Open()
    {
        room.Add(new Peer(NetTests.Host(6, 0, 1)));
        for (int i = 0; i < 2; i++)
        {
            // Each joining console waits until every queue in the room lists as many gamers as
            // there are consoles.
            room.Add(new Peer(NetworkSession.Join(NetTests.Find(1)[0])));
            Tick(() => room.All(c => c.game.gamerQueue.Count == room.Count));
        }
    }

    [Fact]
    public void RoomQueueFollowsJoinsSkipsAndLeaves()
    {
        Open();
        string[] order = room[0].Queue;
        Assert.Equal(room.Select(c => c.session.LocalGamers[0].Gamertag), order);
        Tick(() => room.All(c => c.Queue.SequenceEqual(order)));

        // Down, a release and then A on the second console move its gamer behind the third.
        room[1].Tick(Input.DOWN);
        room[1].Tick();
        room[1].Tick(Input.A);
        order = new string[] { order[0], order[2], order[1] };
        Tick(() => room.All(c => c.Queue.SequenceEqual(order)));

        room[2].session.Dispose();
        // Once the third console leaves, the other two drop it from their queues and stay in the
        // Lobby.
        Tick(() => room.Take(2).All(c => c.Queue.SequenceEqual(new string[] { order[0], order[2] })));
        Assert.All(room.Take(2), c => Assert.Equal(NetVersusGame.GameState.Lobby, c.game._GameState));
    }

    [Fact]
    public void FightEndsAlikeOnFightersAndSpectatorAndTheLoserGoesLast()
    {
        Open();
        // A single round, so one knockout ends the match.
        FightEngine.NUM_ROUNDS = 1;
        room[0].Tick(Input.A);
        Tick(() => room.All(c => c.game._GameState == NetVersusGame.GameState.CharSelect));
        // The host starting the fight moves every console to character select, and the third
        // session is playing as well.
        Assert.Equal(NetworkSessionState.Playing, room[2].session.SessionState);

        AvatarDescription[] looks = { AvatarDescription.CreateRandom(), AvatarDescription.CreateRandom() };
        foreach (Peer c in room)
            c.Run(() =>
            {
                // Every console is forced through to the fight with the same two random looks, so
                // all three build the same fighters; health 25 shortens the fight.
                c.game.ChangeState(NetVersusGame.GameState.VersusScreen);
                for (int i = 0; i < 2; i++)
                    FightEngine.netPlayers[i].description = looks[i];
                c.game.ChangeState(NetVersusGame.GameState.DoFight);
                FightEngine.Instance.avatars[0].Health = FightEngine.Instance.avatars[1].Health = 25;
                c.net = (NetworkComponent3)component.GetValue(c.game);
            });
        // The third console, which is not fighting, gets the lobby's spectator component.
        Assert.IsType<NetworkComponent_Lobby>(room[2].net);
        NetworkComponent3[] nets = room.Select(c => c.net).ToArray();

        for (int t = 0; t < 60 * 200 && room[0].game._GameState == NetVersusGame.GameState.DoFight; t++)
        {
            // The first fighter walks right and presses Y for 3 of every 24 frames; the second
            // crouches for 12 frames, presses X for 3 and walks left for the rest of each 50-frame
            // cycle.
            room[0].Tick(Input.RIGHT, t % 24 < 3 ? Input.Y : Input.RIGHT);
            room[1].Tick(t % 50 < 12 ? Input.DOWN : t % 50 < 15 ? Input.X : Input.LEFT);
            room[2].Tick();
            System.Threading.Thread.Sleep(t % 4 == 0 ? 1 : 0);
        }
        int won = nets[0].rEngine.playerWon;
        Assert.NotEqual(0, won);
        // All three consoles must agree on the winner and the fight points, with no desync
        // recorded.
        Assert.All(nets, n => Assert.Equal(won, n.rEngine.playerWon));
        Assert.All(nets, n => Assert.Equal(nets[0].fightPoints, n.fightPoints));
        Assert.Equal(0, nets.Sum(n => n.desyncs));

        string[] q = room.Select(c => c.session.LocalGamers[0].Gamertag).ToArray();
        // The winner stays first, the spectator moves up to second and the loser goes to the back
        // of the queue.
        string[] order = won == 1 ? new string[] { q[0], q[2], q[1] } : new string[] { q[1], q[2], q[0] };
        Tick(() => room.All(c => c.game._GameState == NetVersusGame.GameState.Lobby && c.Queue.SequenceEqual(order)));
    }
}
