/*
 * Tests the SystemLink networking through XNA's NetworkSession API over real UDP. Sessions are
 * hosted and searched with property filters, joined, and advanced by calling Update in a loop.
 * Props writes a room into property slot 2 and this run's random version into slot 3, so searches
 * match only sessions from this run. Every session is disposed at the end of its test so the next
 * test starts with none open.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
using Xunit;

// The SystemLink stand-in over real UDP, on AVATARFIGHTER_NET_ADDRESS / AVATARFIGHTER_NET_PORT (defaults 127.0.0.1, 31000).
public class NetTests
{
    // a version number of our own, so that games running on the same ports do not mix in
    static readonly int version = new Random().Next(1000, 1000000);

    /// <summary>
    /// A null room leaves slot 2 unset, so Find(null) does not filter on room.
    /// </summary>
    static NetworkSessionProperties Props(int? room)
    {
        NetworkSessionProperties p = new NetworkSessionProperties();
        p[2] = room;
        p[3] = version;
        return p;
    }

    /// <summary>
    /// Creates synchronously through Begin/End with no local gamers signed in.
    /// </summary>
    internal static NetworkSession Host(int maxGamers, int privateSlots, int room)
    {
        return NetworkSession.EndCreate(NetworkSession.BeginCreate(NetworkSessionType.SystemLink, new List<SignedInGamer>(), maxGamers, privateSlots, Props(room), null, null));
    }

    internal static AvailableNetworkSessionCollection Find(int? room)
    {
        return NetworkSession.EndFind(NetworkSession.BeginFind(NetworkSessionType.SystemLink, new List<SignedInGamer>(), Props(room), null, null));
    }

    /// <summary>
    /// Stops after ms of wall-clock time or once done() holds, sleeping 10 ms between rounds of
    /// Update calls. It asserts nothing, so callers check the outcome themselves.
    /// </summary>
    static void UpdateFor(int ms, Func<bool> done, params NetworkSession[] sessions)
    {
        Stopwatch sw = Stopwatch.StartNew();
        while (sw.ElapsedMilliseconds < ms && !done())
        {
            foreach (NetworkSession s in sessions)
                s.Update();
            Thread.Sleep(10);
        }
    }

    [Fact]
    public void FindReturnsOnlyOpenSessionsWhosePropertiesMatch()
    {
        // Four hosts: a six-slot session in room 1, an open two-slot match, one with a private
        // slot, and one whose game gets started.
        NetworkSession room = Host(6, 0, 1), match = Host(2, 0, 0), privateMatch = Host(2, 1, 0), started = Host(2, 0, 0);
        try
        {
            started.StartGame();
            AvailableNetworkSessionCollection any = Find(null), rooms = Find(1);
            // Without a room filter, two of the four are found; room 1 finds only the six-slot
            // session, with five slots open.
            Assert.Equal(2, any.Count);
            Assert.Single(rooms);
            Assert.Equal(1, rooms[0].SessionProperties[2]);
            Assert.Equal(5, rooms[0].OpenPublicGamerSlots);

            NetworkSession client = NetworkSession.Join(rooms[0]);
            // The joined client sees the host's version property.
            Assert.Equal(version, client.SessionProperties[3]);
            client.Dispose();
        }
        finally
        {
            room.Dispose();
            match.Dispose();
            privateMatch.Dispose();
            started.Dispose();
        }
    }

    [Fact]
    public void ReliableInOrderDataArrivesOnceAndInOrderUnderPacketLoss()
    {
        NetworkSession host = Host(2, 0, 0);
        NetworkSession client = NetworkSession.EndJoin(NetworkSession.BeginJoin(Find(0)[0], null, null));
        try
        {
            // Waits for the join to register before loss and latency are turned on.
            UpdateFor(2000, () => host.RemoteGamers.Count == 1, host, client);
            // With 30% of packets dropped, the 100 reliable sends must all still arrive.
            host.SimulatedPacketLoss = client.SimulatedPacketLoss = 0.3f;
            host.SimulatedLatency = client.SimulatedLatency = TimeSpan.FromMilliseconds(20);
            PacketWriter writer = new PacketWriter();
            for (int i = 0; i < 100; i++)
            {
                // The same writer is reused, with one int written per send.
                writer.Write(i);
                host.LocalGamers[0].SendData(writer, SendDataOptions.ReliableInOrder, host.RemoteGamers[0]);
            }
            List<int> got = new List<int>();
            PacketReader reader = new PacketReader();
            UpdateFor(10000, () =>
            {
                NetworkGamer sender;
                while (client.LocalGamers[0].IsDataAvailable)
                {
                    client.LocalGamers[0].ReceiveData(reader, out sender);
                    // The client's only remote gamer is the host's gamer, so every packet must
                    // come from it.
                    Assert.Same(client.RemoteGamers[0], sender);
                    got.Add(reader.ReadInt32());
                }
                return got.Count >= 100;
            }, host, client);
            // Waits another 300 ms so a duplicate delivery would show as leftover data.
            UpdateFor(300, () => client.LocalGamers[0].IsDataAvailable, host, client);
            Assert.False(client.LocalGamers[0].IsDataAvailable);
            Assert.Equal(100, got.Count);
            for (int i = 0; i < 100; i++)
                Assert.Equal(i, got[i]);
        }
        finally
        {
            client.Dispose();
            host.Dispose();
        }
    }

    [Fact]
    public void HostLeavingEndsTheSessionForTheClient()
    {
        NetworkSession host = Host(2, 0, 0);
        NetworkSession client = NetworkSession.Join(Find(0)[0]);
        NetworkSessionEndReason? reason = null;
        client.SessionEnded += (s, e) => reason = e.EndReason;
        UpdateFor(1000, () => host.RemoteGamers.Count == 1, host, client);
        host.Dispose();
        // After the host disposes, the client's SessionEnded handler must report HostEndedSession
        // within two seconds.
        UpdateFor(2000, () => reason != null, client);
        Assert.Equal(NetworkSessionEndReason.HostEndedSession, reason);
        Assert.Equal(NetworkSessionState.Ended, client.SessionState);
        client.Dispose();
    }
}
