// Stands in for XNA 4.0 Microsoft.Xna.Framework.Net (SystemLink sessions): every game process is one console,
// consoles find and talk to each other over UDP at AVATARFIGHTER_NET_ADDRESS (default 127.0.0.1); hosts listen on the
// first free port of AVATARFIGHTER_NET_PORT (default 31000) .. +15, where finders ask. Invitations (Xbox LIVE) are not available.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net
{
    public enum NetworkSessionType { Local, SystemLink, PlayerMatch, Ranked }
    public enum NetworkSessionState { Lobby, Playing, Ended }
    [Flags]
    public enum SendDataOptions { None = 0, Reliable = 1, InOrder = 2, ReliableInOrder = 3, Chat = 4 }
    public enum NetworkSessionEndReason { ClientSignedOut, HostEndedSession, RemovedByHost, Disconnected }

    public class GamerJoinedEventArgs : EventArgs
    {
        public GamerJoinedEventArgs(NetworkGamer gamer) { Gamer = gamer; }
        public NetworkGamer Gamer { get; private set; }
    }

    public class GamerLeftEventArgs : EventArgs
    {
        public GamerLeftEventArgs(NetworkGamer gamer) { Gamer = gamer; }
        public NetworkGamer Gamer { get; private set; }
    }

    public class GameEndedEventArgs : EventArgs
    { }

    public class NetworkSessionEndedEventArgs : EventArgs
    {
        public NetworkSessionEndedEventArgs(NetworkSessionEndReason reason) { EndReason = reason; }
        public NetworkSessionEndReason EndReason { get; private set; }
    }

    public class PacketWriter : BinaryWriter
    {
        public PacketWriter() : base(new MemoryStream())
        { }

        public int Length { get { return (int)BaseStream.Length; } }
        public int Position { get { return (int)BaseStream.Position; } set { BaseStream.Position = value; } }

        internal byte[] Take()
        {
            Flush();
            MemoryStream s = (MemoryStream)BaseStream;
            byte[] data = s.ToArray();
            s.SetLength(0);
            return data;
        }
    }

    public class PacketReader : BinaryReader
    {
        public PacketReader() : base(new MemoryStream())
        { }

        public int Length { get { return (int)BaseStream.Length; } }
        public int Position { get { return (int)BaseStream.Position; } set { BaseStream.Position = value; } }

        internal void Set(byte[] data)
        {
            MemoryStream s = (MemoryStream)BaseStream;
            s.SetLength(0);
            s.Write(data, 0, data.Length);
            s.Position = 0;
        }
    }

    public class NetworkSessionProperties : ReadOnlyCollection<int?>
    {
        public NetworkSessionProperties() : base(new int?[8])
        { }

        public new int? this[int index] { get { return Items[index]; } set { Items[index] = value; } }

        internal void Write(BinaryWriter w)
        {
            foreach (int? p in this)
            {
                w.Write(p.HasValue);
                w.Write(p ?? 0);
            }
        }

        internal static NetworkSessionProperties Read(BinaryReader r)
        {
            NetworkSessionProperties p = new NetworkSessionProperties();
            for (int i = 0; i < 8; i++)
            {
                bool has = r.ReadBoolean();
                int v = r.ReadInt32();
                p[i] = has ? v : (int?)null;
            }
            return p;
        }
    }

    public sealed class GamerCollection<T> : ReadOnlyCollection<T> where T : NetworkGamer
    {
        internal GamerCollection() : base(new List<T>())
        { }

        internal void Add(T g)
        {
            int i = 0;
            while (i < Count && this[i].Id < g.Id)
                i++;
            Items.Insert(i, g);
        }

        internal void Remove(T g)
        {
            Items.Remove(g);
        }
    }

    public sealed class AvailableNetworkSession
    {
        internal IPEndPoint EndPoint;
        internal int Sid;
        internal string LocalTag;

        public string HostGamertag { get; internal set; }
        public int CurrentGamerCount { get; internal set; }
        public int OpenPublicGamerSlots { get; internal set; }
        public NetworkSessionProperties SessionProperties { get; internal set; }
    }

    public sealed class AvailableNetworkSessionCollection : ReadOnlyCollection<AvailableNetworkSession>, IDisposable
    {
        internal AvailableNetworkSessionCollection(IList<AvailableNetworkSession> list) : base(list)
        { }

        public void Dispose()
        { }
    }

    public class NetworkGamer : Gamer
    {
        internal IPEndPoint ep;
        internal int sendSeq, recvSeq, unrelSeq, lastUnrel = -1;
        internal long lastHeard, lastPing;
        internal List<KeyValuePair<int, byte[]>> unacked = new List<KeyValuePair<int, byte[]>>();
        internal List<long> sentAt = new List<long>();
        internal Dictionary<int, byte[]> early = new Dictionary<int, byte[]>();

        internal NetworkGamer(byte id, string gamertag) : base(gamertag)
        {
            Id = id;
        }

        public byte Id { get; private set; }
        public bool IsLocal { get { return this is LocalNetworkGamer; } }
        public bool IsHost { get { return Id == 0; } }
        public bool HasLeftSession { get; internal set; }
    }

    public sealed class LocalNetworkGamer : NetworkGamer
    {
        internal NetworkSession session;
        internal Queue<KeyValuePair<NetworkGamer, byte[]>> received = new Queue<KeyValuePair<NetworkGamer, byte[]>>();

        internal LocalNetworkGamer(byte id, string gamertag, NetworkSession s) : base(id, gamertag)
        {
            session = s;
        }

        public bool IsDataAvailable { get { return received.Count > 0; } }

        public void SendData(PacketWriter data, SendDataOptions options)
        {
            session.SendData(data.Take(), options, null);
        }

        public void SendData(PacketWriter data, SendDataOptions options, NetworkGamer recipient)
        {
            byte[] d = data.Take();
            if (recipient.HasLeftSession)
                throw new InvalidOperationException(recipient.Gamertag + " has left the session.");
            session.SendData(d, options, recipient);
        }

        public int ReceiveData(PacketReader data, out NetworkGamer sender)
        {
            KeyValuePair<NetworkGamer, byte[]> p = received.Dequeue();
            data.Set(p.Value);
            sender = p.Key;
            return p.Value.Length;
        }

        // no voice chat here
        public void EnableSendVoice(NetworkGamer remoteGamer, bool enable)
        { }
    }

    public sealed class NetworkSession : IDisposable
    {
        const int PortRange = 16, TimeoutMs = 5000;
        enum DatagramKind : byte { Query, Info, JoinReq, JoinAccept, JoinDeny, Rel, Unrel, Ack, Ping, Leave }
        enum ReliableKind : byte { Data, Joined, Left, State }

        static readonly Stopwatch clock = Stopwatch.StartNew();
        static readonly List<NetworkSession> open = new List<NetworkSession>();

        static NetworkSession()
        {
            AppDomain.CurrentDomain.ProcessExit += delegate
            {
                lock (open)
                    foreach (NetworkSession s in open.ToArray())
                        s.Dispose();
            };
        }

        static IPAddress Address
        {
            get
            {
                string a = Environment.GetEnvironmentVariable("AVATARFIGHTER_NET_ADDRESS");
                return IPAddress.Parse(string.IsNullOrEmpty(a) ? "127.0.0.1" : a);
            }
        }

        static int BasePort
        {
            get
            {
                string p = Environment.GetEnvironmentVariable("AVATARFIGHTER_NET_PORT");
                return string.IsNullOrEmpty(p) ? 31000 : int.Parse(p);
            }
        }

        readonly object sync = new object();
        readonly Random rnd = new Random();
        Socket sock;
        int sid;
        byte nextId = 1;
        bool closed, ending;
        NetworkSessionState netState;
        LocalNetworkGamer local;
        List<NetworkGamer> peers = new List<NetworkGamer>();
        List<Action> inbox = new List<Action>();
        List<KeyValuePair<long, KeyValuePair<IPEndPoint, byte[]>>> delayed = new List<KeyValuePair<long, KeyValuePair<IPEndPoint, byte[]>>>();
        EventHandler<GamerJoinedEventArgs> gamerJoined;
        List<EventHandler<GamerJoinedEventArgs>> newJoinHandlers = new List<EventHandler<GamerJoinedEventArgs>>();

        public readonly GamerCollection<NetworkGamer> AllGamers = new GamerCollection<NetworkGamer>();
        public readonly GamerCollection<NetworkGamer> RemoteGamers = new GamerCollection<NetworkGamer>();
        public readonly GamerCollection<LocalNetworkGamer> LocalGamers = new GamerCollection<LocalNetworkGamer>();

        public bool IsHost { get; private set; }
        public int MaxGamers { get; private set; }
        /// <summary>
        /// Private slots are only subtracted from the open ones: with no invitations here nobody
        /// can fill them, where in XNA invited gamers take them.
        /// </summary>
        public int PrivateGamerSlots { get; private set; }
        public NetworkSessionState SessionState { get; private set; }
        public NetworkSessionProperties SessionProperties { get; private set; }
        public bool AllowJoinInProgress { get; set; }
        /// <summary>
        /// Stored but never read: when the host leaves or goes silent the session ends for
        /// everyone, where XNA with host migration allowed would pick a new host.
        /// </summary>
        public bool AllowHostMigration { get; set; }
        public TimeSpan SimulatedLatency { get; set; }
        public float SimulatedPacketLoss { get; set; }

        public event EventHandler<GamerJoinedEventArgs> GamerJoined
        {
            // as in XNA 4.0, a new handler also hears of the gamers already here (at the next Update)
            add { gamerJoined += value; newJoinHandlers.Add(value); }
            remove { gamerJoined -= value; newJoinHandlers.Remove(value); }
        }
        public event EventHandler<GamerLeftEventArgs> GamerLeft;
        public event EventHandler<GameEndedEventArgs> GameEnded;
        public event EventHandler<NetworkSessionEndedEventArgs> SessionEnded;

        // invitations come only from Xbox LIVE
        public static event EventHandler<InviteAcceptedEventArgs> InviteAccepted { add { } remove { } }

        NetworkSession(Socket s, int id, bool host, byte localId, string tag)
        {
            sock = s;
            sid = id;
            IsHost = host;
            local = new LocalNetworkGamer(localId, tag, this);
            AddGamer(local);
        }

        void AddGamer(NetworkGamer g)
        {
            AllGamers.Add(g);
            if (g == local)
                LocalGamers.Add(local);
            else
                RemoteGamers.Add(g);
        }

        void Start()
        {
            lock (open)
                open.Add(this);
            new Thread(Loop) { IsBackground = true, Name = "NetworkSession" }.Start();
        }

        static Socket NewSocket(int port)
        {
            Socket s = new Socket(Address.AddressFamily, SocketType.Dgram, ProtocolType.Udp);
            try
            {
                s.Bind(new IPEndPoint(Address, port));
            }
            catch (SocketException) when (port != 0)
            {
                s.Close();
                return null;
            }
            return s;
        }

        // waits a little for a datagram
        static BinaryReader Receive(Socket s, byte[] buf, out IPEndPoint from)
        {
            EndPoint ep = new IPEndPoint(Address, 0);
            from = null;
            try
            {
                if (!s.Poll(10000, SelectMode.SelectRead))
                    return null;
                int n = s.ReceiveFrom(buf, ref ep);
                from = (IPEndPoint)ep;
                return new BinaryReader(new MemoryStream(buf, 0, n));
            }
            catch (SocketException)
            {
                return null;
            }
        }

        static string Tag(IEnumerable<SignedInGamer> gamers)
        {
            if (gamers != null)
                foreach (SignedInGamer g in gamers)
                    if (g != null)
                        return g.Gamertag;
            return "Player";
        }

        static byte[] Bytes(Action<BinaryWriter> body)
        {
            MemoryStream m = new MemoryStream();
            BinaryWriter w = new BinaryWriter(m);
            body(w);
            w.Flush();
            return m.ToArray();
        }

        // a datagram: [DatagramKind][int session id][byte sender's gamer id][body]
        static byte[] Msg(DatagramKind k, int sid, byte from, Action<BinaryWriter> body)
        {
            return Bytes(w =>
            {
                w.Write((byte)k);
                w.Write(sid);
                w.Write(from);
                if (body != null)
                    body(w);
            });
        }

        static byte[] Rest(BinaryReader r)
        {
            return r.ReadBytes((int)(r.BaseStream.Length - r.BaseStream.Position));
        }

        #region Async calls

        static IAsyncResult Begin<T>(Func<T> f, AsyncCallback callback, object asyncState)
        {
            Task<T> t = Task.Factory.StartNew(s => f(), asyncState, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default);
            if (callback != null)
                t.ContinueWith(x => callback(x));
            return t;
        }

        static T End<T>(IAsyncResult result)
        {
            return ((Task<T>)result).GetAwaiter().GetResult();
        }

        /// <summary>
        /// sessionType is ignored, so every type acts as SystemLink here, and only the first
        /// non-null signed-in gamer joins, named "Player" if there is none; XNA keeps Local
        /// sessions off the network, needs Xbox LIVE for PlayerMatch and Ranked, and adds each
        /// listed local gamer.
        /// </summary>
        public static IAsyncResult BeginCreate(NetworkSessionType sessionType, IEnumerable<SignedInGamer> localGamers, int maxGamers, int privateGamerSlots, NetworkSessionProperties sessionProperties, AsyncCallback callback, object asyncState)
        {
            string tag = Tag(localGamers);
            return Begin(() => Create(tag, maxGamers, privateGamerSlots, sessionProperties), callback, asyncState);
        }

        public static NetworkSession EndCreate(IAsyncResult result)
        {
            return End<NetworkSession>(result);
        }

        /// <summary>
        /// The session type is ignored here too, so Local, PlayerMatch and Ranked searches all look
        /// on the same UDP ports as SystemLink.
        /// </summary>
        public static IAsyncResult BeginFind(NetworkSessionType sessionType, IEnumerable<SignedInGamer> localGamers, NetworkSessionProperties searchProperties, AsyncCallback callback, object asyncState)
        {
            string tag = Tag(localGamers);
            return Begin(() => Find(tag, searchProperties), callback, asyncState);
        }

        public static AvailableNetworkSessionCollection EndFind(IAsyncResult result)
        {
            return End<AvailableNetworkSessionCollection>(result);
        }

        public static IAsyncResult BeginJoin(AvailableNetworkSession availableSession, AsyncCallback callback, object asyncState)
        {
            return Begin(() => Join(availableSession), callback, asyncState);
        }

        public static NetworkSession EndJoin(IAsyncResult result)
        {
            return End<NetworkSession>(result);
        }

        public static IAsyncResult BeginJoinInvited(int maxLocalGamers, AsyncCallback callback, object asyncState)
        {
            return Begin<NetworkSession>(() => { throw new InvalidOperationException("Invitations need Xbox LIVE and are not available here."); }, callback, asyncState);
        }

        public static NetworkSession EndJoinInvited(IAsyncResult result)
        {
            return End<NetworkSession>(result);
        }

        #endregion

        #region Create, find, join

        static NetworkSession Create(string tag, int maxGamers, int privateGamerSlots, NetworkSessionProperties properties)
        {
            Socket s = null;
            for (int i = 0; i < PortRange && s == null; i++)
                s = NewSocket(BasePort + i);
            if (s == null)
                throw new InvalidOperationException("No free network port to host a session (AVATARFIGHTER_NET_PORT).");
            NetworkSession ns = new NetworkSession(s, new Random().Next(), true, 0, tag);
            ns.MaxGamers = maxGamers;
            ns.PrivateGamerSlots = privateGamerSlots;
            ns.SessionProperties = properties ?? new NetworkSessionProperties();
            ns.Start();
            return ns;
        }

        static AvailableNetworkSessionCollection Find(string tag, NetworkSessionProperties search)
        {
            List<AvailableNetworkSession> found = new List<AvailableNetworkSession>();
            Socket s = NewSocket(0);
            try
            {
                byte[] query = Msg(DatagramKind.Query, 0, 0, null);
                for (int i = 0; i < PortRange; i++)
                    s.SendTo(query, new IPEndPoint(Address, BasePort + i));
                byte[] buf = new byte[2048];
                long end = clock.ElapsedMilliseconds + 600;
                while (clock.ElapsedMilliseconds < end)
                {
                    IPEndPoint ep;
                    BinaryReader r = Receive(s, buf, out ep);
                    if (r == null)
                        continue;
                    if ((DatagramKind)r.ReadByte() != DatagramKind.Info)
                        continue;
                    AvailableNetworkSession a = new AvailableNetworkSession { EndPoint = ep, Sid = r.ReadInt32(), LocalTag = tag };
                    r.ReadByte();
                    a.HostGamertag = r.ReadString();
                    a.CurrentGamerCount = r.ReadInt32();
                    a.OpenPublicGamerSlots = r.ReadInt32();
                    bool joinable = r.ReadBoolean();
                    a.SessionProperties = NetworkSessionProperties.Read(r);
                    bool match = joinable && a.OpenPublicGamerSlots > 0;
                    for (int i = 0; i < 8 && search != null; i++)
                        if (search[i] != null && search[i] != a.SessionProperties[i])
                            match = false;
                    if (match)
                        found.Add(a);
                }
            }
            finally
            {
                s.Close();
            }
            return new AvailableNetworkSessionCollection(found);
        }

        /// <summary>
        /// Failures throw InvalidOperationException with the host's refusal text or a timeout
        /// message, where XNA throws NetworkSessionJoinException carrying a join error code.
        /// </summary>
        public static NetworkSession Join(AvailableNetworkSession availableSession)
        {
            AvailableNetworkSession a = availableSession;
            Socket s = NewSocket(0);
            try
            {
                byte[] req = Msg(DatagramKind.JoinReq, a.Sid, 0, w => w.Write(a.LocalTag));
                byte[] buf = new byte[2048];
                long end = clock.ElapsedMilliseconds + 4000, next = 0;
                while (true)
                {
                    long now = clock.ElapsedMilliseconds;
                    if (now > end)
                        throw new InvalidOperationException("The host of the session does not answer.");
                    if (now >= next)
                    {
                        s.SendTo(req, a.EndPoint);
                        next = now + 250;
                    }
                    IPEndPoint ep;
                    BinaryReader r = Receive(s, buf, out ep);
                    if (r == null)
                        continue;
                    DatagramKind k = (DatagramKind)r.ReadByte();
                    if (r.ReadInt32() != a.Sid || !ep.Equals(a.EndPoint))
                        continue;
                    r.ReadByte();
                    if (k == DatagramKind.JoinDeny)
                        throw new InvalidOperationException(r.ReadString());
                    if (k != DatagramKind.JoinAccept)
                        continue;
                    NetworkSession ns = new NetworkSession(s, a.Sid, false, r.ReadByte(), a.LocalTag);
                    ns.netState = ns.SessionState = (NetworkSessionState)r.ReadByte();
                    ns.AllowJoinInProgress = r.ReadBoolean();
                    ns.MaxGamers = r.ReadInt32();
                    ns.PrivateGamerSlots = r.ReadInt32();
                    ns.SessionProperties = NetworkSessionProperties.Read(r);
                    for (int i = r.ReadByte(); i > 0; i--)
                    {
                        NetworkGamer g = new NetworkGamer(r.ReadByte(), r.ReadString());
                        g.ep = new IPEndPoint(a.EndPoint.Address, r.ReadInt32());
                        g.lastHeard = now;
                        ns.peers.Add(g);
                        ns.AddGamer(g);
                    }
                    ns.Start();
                    return ns;
                }
            }
            catch
            {
                s.Close();
                throw;
            }
        }

        #endregion

        #region Game thread

        public NetworkGamer FindGamerById(byte gamerId)
        {
            foreach (NetworkGamer g in AllGamers)
                if (g.Id == gamerId)
                    return g;
            return null;
        }

        // Raises the events and hands out the data that came in since the last call.
        public void Update()
        {
            if (closed)
                return;
            EventHandler<GamerJoinedEventArgs>[] handlers = newJoinHandlers.ToArray();
            newJoinHandlers.Clear();
            foreach (NetworkGamer g in new List<NetworkGamer>(AllGamers))
                foreach (EventHandler<GamerJoinedEventArgs> h in handlers)
                    if (!closed)
                        h(this, new GamerJoinedEventArgs(g));
            List<Action> todo;
            lock (sync)
            {
                todo = inbox;
                inbox = new List<Action>();
            }
            foreach (Action a in todo)
                if (!closed)
                    a();
        }

        /// <summary>
        /// Any gamer may call StartGame or EndGame here and the current state is not checked; XNA
        /// lets only the host do so and also raises GameStarted, which this stub has no event for.
        /// </summary>
        public void StartGame()
        {
            SetState(NetworkSessionState.Playing, false);
        }

        public void EndGame()
        {
            SetState(NetworkSessionState.Lobby, true);
        }

        /// <summary>
        /// Does nothing; in XNA this sets every gamer back to not ready.
        /// </summary>
        public void ResetReady()
        { }

        void SetState(NetworkSessionState state, bool gameEnded)
        {
            lock (sync)
            {
                netState = state;
                foreach (NetworkGamer p in peers)
                    SendRel(p, new byte[] { (byte)ReliableKind.State, (byte)state, (byte)(gameEnded ? 1 : 0) });
                inbox.Add(() => ApplyState(state, gameEnded));
            }
        }

        void ApplyState(NetworkSessionState state, bool gameEnded)
        {
            SessionState = state;
            if (gameEnded && GameEnded != null)
                GameEnded(this, new GameEndedEventArgs());
        }

        internal void SendData(byte[] data, SendDataOptions options, NetworkGamer recipient)
        {
            lock (sync)
            {
                if (closed)
                    return;
                foreach (NetworkGamer p in recipient != null ? new List<NetworkGamer> { recipient } : new List<NetworkGamer>(AllGamers))
                {
                    if (p == local)
                        Deliver(local, data);
                    else if ((options & SendDataOptions.Reliable) != 0)
                    {
                        byte[] payload = new byte[data.Length + 1];
                        data.CopyTo(payload, 1);
                        SendRel(p, payload);
                    }
                    else
                        Send(p.ep, Msg(DatagramKind.Unrel, sid, local.Id, w => { w.Write(p.unrelSeq++); w.Write((options & SendDataOptions.InOrder) != 0); w.Write(data); }), true);
                }
            }
        }

        // Leaves the session: the others hear of it (the session ends for all when the host leaves).
        public void Dispose()
        {
            lock (sync)
            {
                if (closed)
                    return;
                closed = true;
                byte[] bye = Msg(DatagramKind.Leave, sid, local.Id, null);
                foreach (NetworkGamer p in peers)
                    for (int i = 0; i < 3; i++)
                        Raw(p.ep, bye);
                sock.Close();
                local.HasLeftSession = true;
                SessionState = NetworkSessionState.Ended;
            }
            lock (open)
                open.Remove(this);
        }

        #endregion

        #region Network thread (all under lock sync)

        void Loop()
        {
            byte[] buf = new byte[65536];
            while (!closed)
            {
                try
                {
                    IPEndPoint ep;
                    BinaryReader r = Receive(sock, buf, out ep);
                    lock (sync)
                        if (!closed)
                        {
                            if (r != null)
                                Handle(r, ep);
                            Tick();
                        }
                }
                catch (ObjectDisposedException)
                { }
                catch (IOException)
                { }
            }
        }

        void Tick()
        {
            long now = clock.ElapsedMilliseconds;
            while (delayed.Count > 0 && delayed[0].Key <= now)
            {
                Raw(delayed[0].Value.Key, delayed[0].Value.Value);
                delayed.RemoveAt(0);
            }
            if (ending)
                return;
            long rto = 150 + 2 * (long)SimulatedLatency.TotalMilliseconds;
            foreach (NetworkGamer p in peers.ToArray())
            {
                for (int i = 0; i < p.unacked.Count; i++)
                    if (now - p.sentAt[i] > rto)
                    {
                        p.sentAt[i] = now;
                        Send(p.ep, p.unacked[i].Value, true);
                    }
                if (now - p.lastPing > 200)
                {
                    p.lastPing = now;
                    Raw(p.ep, Msg(DatagramKind.Ping, sid, local.Id, null));
                }
                if (now - p.lastHeard > TimeoutMs)
                {
                    if (IsHost)
                        Drop(p);
                    else if (p.IsHost)
                        End(NetworkSessionEndReason.Disconnected);
                }
            }
        }

        void Raw(IPEndPoint ep, byte[] data)
        {
            try
            {
                sock.SendTo(data, ep);
            }
            catch (SocketException)
            { }
        }

        // Sends through the simulated loss (lossable packets only) and latency.
        void Send(IPEndPoint ep, byte[] data, bool lossable)
        {
            if (lossable && rnd.NextDouble() < SimulatedPacketLoss)
                return;
            if (SimulatedLatency > TimeSpan.Zero)
                delayed.Add(new KeyValuePair<long, KeyValuePair<IPEndPoint, byte[]>>(clock.ElapsedMilliseconds + (long)SimulatedLatency.TotalMilliseconds, new KeyValuePair<IPEndPoint, byte[]>(ep, data)));
            else
                Raw(ep, data);
        }

        // Reliable, in order: resent until acknowledged.
        void SendRel(NetworkGamer p, byte[] payload)
        {
            int seq = p.sendSeq++;
            byte[] d = Msg(DatagramKind.Rel, sid, local.Id, w => { w.Write(seq); w.Write(payload); });
            p.unacked.Add(new KeyValuePair<int, byte[]>(seq, d));
            p.sentAt.Add(clock.ElapsedMilliseconds);
            Send(p.ep, d, true);
        }

        void Drop(NetworkGamer p)
        {
            if (!peers.Remove(p))
                return;
            if (IsHost)
                foreach (NetworkGamer o in peers)
                    SendRel(o, new byte[] { (byte)ReliableKind.Left, p.Id });
            inbox.Add(() =>
            {
                p.HasLeftSession = true;
                AllGamers.Remove(p);
                RemoteGamers.Remove(p);
                if (GamerLeft != null)
                    GamerLeft(this, new GamerLeftEventArgs(p));
            });
        }

        void End(NetworkSessionEndReason reason)
        {
            if (ending)
                return;
            ending = true;
            inbox.Add(() =>
            {
                SessionState = NetworkSessionState.Ended;
                if (SessionEnded != null)
                    SessionEnded(this, new NetworkSessionEndedEventArgs(reason));
            });
        }

        void Handle(BinaryReader r, IPEndPoint ep)
        {
            DatagramKind k = (DatagramKind)r.ReadByte();
            int id = r.ReadInt32();
            byte from = r.ReadByte();
            if (k == DatagramKind.Query && IsHost)
            {
                int slots = MaxGamers - PrivateGamerSlots - peers.Count - 1;
                bool joinable = netState != NetworkSessionState.Playing || AllowJoinInProgress;
                Raw(ep, Msg(DatagramKind.Info, sid, 0, w => { w.Write(local.Gamertag); w.Write(peers.Count + 1); w.Write(slots); w.Write(joinable); SessionProperties.Write(w); }));
                return;
            }
            if (id != sid || ending)
                return;
            NetworkGamer p = peers.Find(g => g.Id == from && g.ep.Equals(ep));
            if (k == DatagramKind.JoinReq && IsHost)
                Accept(p, r.ReadString(), ep);
            if (p == null)
                return;
            p.lastHeard = clock.ElapsedMilliseconds;
            switch (k)
            {
                case DatagramKind.Ack:
                    int acked = r.ReadInt32();
                    int i = p.unacked.FindIndex(u => u.Key == acked);
                    if (i >= 0)
                    {
                        p.unacked.RemoveAt(i);
                        p.sentAt.RemoveAt(i);
                    }
                    break;
                case DatagramKind.Leave:
                    if (p.IsHost)
                        End(NetworkSessionEndReason.HostEndedSession);
                    else
                        Drop(p);
                    break;
                case DatagramKind.Unrel:
                    int useq = r.ReadInt32();
                    if (r.ReadBoolean() && useq <= p.lastUnrel)
                        break;
                    p.lastUnrel = Math.Max(p.lastUnrel, useq);
                    Deliver(p, Rest(r));
                    break;
                case DatagramKind.Rel:
                    int seq = r.ReadInt32();
                    Send(ep, Msg(DatagramKind.Ack, sid, local.Id, w => w.Write(seq)), true);
                    if (seq >= p.recvSeq)
                        p.early[seq] = Rest(r);
                    byte[] m;
                    while (peers.Contains(p) && p.early.TryGetValue(p.recvSeq, out m))
                    {
                        p.early.Remove(p.recvSeq++);
                        Apply(p, m);
                    }
                    break;
            }
        }

        void Accept(NetworkGamer p, string tag, IPEndPoint ep)
        {
            if (p == null)
            {
                p = peers.Find(g => g.ep.Equals(ep));
                string refuse = netState == NetworkSessionState.Playing && !AllowJoinInProgress ? "The game has already started." :
                    MaxGamers - PrivateGamerSlots - peers.Count - 1 <= 0 ? "The session is full." : null;
                if (p == null && refuse != null)
                {
                    Raw(ep, Msg(DatagramKind.JoinDeny, sid, 0, w => w.Write(refuse)));
                    return;
                }
                if (p == null)
                {
                    NetworkGamer g = new NetworkGamer(nextId++, tag);
                    g.ep = ep;
                    g.lastHeard = clock.ElapsedMilliseconds;
                    foreach (NetworkGamer o in peers)
                        SendRel(o, Bytes(w => { w.Write((byte)ReliableKind.Joined); w.Write(g.Id); w.Write(g.Gamertag); w.Write(ep.Port); }));
                    peers.Add(g);
                    inbox.Add(() => Joined(g));
                    p = g;
                }
            }
            List<NetworkGamer> others = peers.FindAll(g => g != p);
            Raw(ep, Msg(DatagramKind.JoinAccept, sid, 0, w =>
            {
                w.Write(p.Id);
                w.Write((byte)netState);
                w.Write(AllowJoinInProgress);
                w.Write(MaxGamers);
                w.Write(PrivateGamerSlots);
                SessionProperties.Write(w);
                w.Write((byte)(others.Count + 1));
                w.Write(local.Id);
                w.Write(local.Gamertag);
                w.Write(((IPEndPoint)sock.LocalEndPoint).Port);
                foreach (NetworkGamer o in others)
                {
                    w.Write(o.Id);
                    w.Write(o.Gamertag);
                    w.Write(o.ep.Port);
                }
            }));
        }

        void Joined(NetworkGamer g)
        {
            AddGamer(g);
            if (gamerJoined != null)
                gamerJoined(this, new GamerJoinedEventArgs(g));
        }

        void Deliver(NetworkGamer p, byte[] data)
        {
            inbox.Add(() => local.received.Enqueue(new KeyValuePair<NetworkGamer, byte[]>(p, data)));
        }

        // A reliable message, in order: [ReliableKind][body]
        void Apply(NetworkGamer p, byte[] m)
        {
            BinaryReader r = new BinaryReader(new MemoryStream(m));
            switch ((ReliableKind)r.ReadByte())
            {
                case ReliableKind.Data:
                    Deliver(p, Rest(r));
                    break;
                case ReliableKind.Joined:
                    NetworkGamer g = new NetworkGamer(r.ReadByte(), r.ReadString());
                    g.ep = new IPEndPoint(p.ep.Address, r.ReadInt32());
                    g.lastHeard = clock.ElapsedMilliseconds;
                    peers.Add(g);
                    inbox.Add(() => Joined(g));
                    break;
                case ReliableKind.Left:
                    byte gone = r.ReadByte();
                    NetworkGamer x = peers.Find(o => o.Id == gone);
                    if (x != null)
                        Drop(x);
                    break;
                case ReliableKind.State:
                    NetworkSessionState state = netState = (NetworkSessionState)r.ReadByte();
                    bool gameEnded = r.ReadBoolean();
                    inbox.Add(() => ApplyState(state, gameEnded));
                    break;
            }
        }

        #endregion
    }
}
