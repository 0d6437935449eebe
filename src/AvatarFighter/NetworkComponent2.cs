/*
 * Each Update pumps the session or the local pads, then Receive files the opponent's frame inputs
 * into a 128-slot ring. Advance records one local input, replays mispredicted frames, steps at
 * most one new frame and confirms frames whose inputs are both known, and then Send ships
 * unacknowledged local inputs. The counters frame, localHave, remoteHave, remoteAck and
 * lastConfirmed are the shared state. Every stepped frame keeps an engine snapshot in its slot for
 * rollback and for the confirmed rEngine. With no session, the second pad is fed back through a
 * simulated link with adjustable latency and loss.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;
using MovieClips;
using MyFightEngine;

namespace AvatarFighter
{
    /// <summary>
    /// One-on-one online fight: inputs exchanged each frame with an input delay, the remote input predicted
    /// (rollback and re-simulation on a misprediction) or waited for, confirmed frames checked against the peer.
    /// </summary>
    public class NetworkComponent2
    {
        /// <summary>
        /// Simulated delay in milliseconds for the session-less link; Send turns it into update
        /// ticks as latency*60/1000, so 100 gives 6.
        /// </summary>
        public static int latency;
        /// <summary>
        /// Fraction of simulated sends dropped, from 0 to 1; 0.1 drops draws below 100 out of
        /// MyRandom.Next(1000).
        /// </summary>
        public static float packetLoss;
        public static bool fightingPC;
        public static NetworkComponent2 Instance;
        public static NetworkMethod method = NetworkMethod.Predict_Yes;

        /// <summary>
        /// The ring must span from the snapshot a rollback restores up to the furthest remote input
        /// accepted, frame + RING/2. DELAY is how far local input leads the simulation, and
        /// MAXAHEAD is how far prediction may run past remoteHave.
        /// </summary>
        protected const int RING = 128, DELAY = 2, MAXAHEAD = 8, MAXSEND = 40, VERIFYRATE = 60;

        public float[] fightPoints = new float[2];
        public bool allDone;
        public FightEngine rEngine;
        public int desyncs, rollbacks;

        protected NetworkSession session;
        protected PacketWriter writer = new PacketWriter();
        protected PacketReader reader = new PacketReader();
        protected NetFrameState2[] ring = new NetFrameState2[RING];
        protected FightEngine initial;
        protected NetInput neutral = new NetInput() { approved = true }, blank = new NetInput();
        /// <summary>
        /// frame is the next frame to simulate and localHave the last frame with local input.
        /// remoteHave is the last frame up to which every remote input is known, and remoteAck is
        /// the highest remoteHave the peer has reported. All start at DELAY-1 because the
        /// constructor pre-fills frames 0 to DELAY-1.
        /// </summary>
        protected int frame, lastConfirmed = -1, localHave = DELAY - 1, remoteHave = DELAY - 1, remoteAck = DELAY - 1;
        /// <summary>
        /// rollbackFrom is the earliest simulated frame with a wrong prediction, or int.MaxValue
        /// for none; stalled counts updates in a row without a step.
        /// </summary>
        protected int rollbackFrom = int.MaxValue, stalled;
        protected bool localDone, remoteDone, disposed;
        protected MyInput.Input[] live = new MyInput.Input[4];
        /// <summary>
        /// Snapshots and peer state bytes are kept by frame until both sides of a check are
        /// present.
        /// </summary>
        protected Dictionary<int, FightEngine> myVerify = new Dictionary<int, FightEngine>();
        protected Dictionary<int, byte[]> theirVerify = new Dictionary<int, byte[]>();
        List<int[]> pcQueue = new List<int[]>();
        int[] pcInputs = new int[RING];
        int pcHave = DELAY - 1, tick;

        /// <summary>
        /// The Game argument is unused; this builds the session-less mode.
        /// </summary>
        public NetworkComponent2(Game game)
            : this((NetworkSession)null)
        {
        }

        public NetworkComponent2(NetworkSession session)
        {
            Instance = this;
            this.session = session;
            for (int i = 0; i < RING; i++)
                ring[i] = new NetFrameState2 { frame = -1, p1Input = new NetInput(), p2Input = new NetInput() };
            initial = new FightEngine_Net(FightEngine.Instance);
            rEngine = initial;
            // Frames 0 to DELAY-1 run on blank inputs approved for both sides, so with DELAY 2 the
            // first local input lands in frame 2 and the fight starts without waiting.
            for (int f = 0; f < DELAY; f++)
            {
                ((NetInput)Slot(f).p1Input).approved = true;
                ((NetInput)Slot(f).p2Input).approved = true;
            }
            Sound.muted = false;
        }

        protected NetFrameState2 Slot(int f)
        {
            // A slot holding another frame is reclaimed: Slot(130) takes slot 2 from frame 2,
            // drops its snapshot and resets both inputs to blank.
            NetFrameState2 s = ring[f % RING];
            if (s.frame != f)
            {
                s.frame = f;
                s.postState = null;
                ((NetInput)s.p1Input).CopyFrom(blank);
                ((NetInput)s.p2Input).CopyFrom(blank);
            }
            return s;
        }

        protected bool HasRemote(int f)
        {
            NetFrameState2 s = ring[f % RING];
            return s.frame == f && ((NetInput)s.p2Input).approved;
        }

        public virtual void Update(GameTime gameTime)
        {
            if (disposed)
                return;
            if (session != null)
                session.Update();
            else
                Game1.Player.UpdateInput(gameTime);
            if (disposed)
                return;
            live[0] = Game1.Player.Input; live[1] = Game1.Player.PrevInput;
            live[2] = Game1.Player2.Input; live[3] = Game1.Player2.PrevInput;
            // The saved live pad state is put back even if Receive or Advance throws.
            try
            {
                Receive();
                Advance();
            }
            finally
            {
                Game1.Player.Input = live[0]; Game1.Player.PrevInput = live[1];
                Game1.Player2.Input = live[2]; Game1.Player2.PrevInput = live[3];
            }
            allDone = localDone && remoteDone;
        }

        protected virtual void Advance()
        {
            if (!localDone)
            {
                // At most one local input is added per update, DELAY frames ahead: at frame 10 it
                // lands in frame 12.
                if (localHave < frame + DELAY)
                {
                    NetInput li = (NetInput)Slot(++localHave).p1Input;
                    li.toInt = 0;
                    // While a menu is open the input is recorded as zero, so the slot still fills
                    // and the timeline keeps moving.
                    if (Game1.Menus.Count == 0)
                        li.to2Bytes = live[0].to2Bytes;
                    li.approved = true;
                }
                // Replaying first lets the new frame build on corrected state.
                Rollback();
                // With Predict_No a frame steps only once the real remote input is in. Otherwise
                // stepping may run MAXAHEAD frames past remoteHave: remoteHave 20 allows frame 28
                // but not 29.
                if (frame <= localHave && (method == NetworkMethod.Predict_No ? HasRemote(frame) : frame - remoteHave <= MAXAHEAD))
                {
                    FightEngine.renderFrame = true;
                    Step(frame++);
                    stalled = 0;
                }
                else
                    stalled++;
                Confirm();
            }
            Send();
        }

        protected void Step(int f)
        {
            NetFrameState2 s = Slot(f);
            NetFrameState2 p = f > 0 ? Slot(f - 1) : null;
            NetInput r = (NetInput)s.p2Input;
            // The prediction copies the last known remote input but leaves approved false, so
            // RemoteInput can later compare the real input with it.
            if (!r.approved)
                r.toInt = Slot(remoteHave).p2Input.toInt;
            s.p_p1Input = p == null ? neutral : p.p1Input;
            s.p_p2Input = p == null ? neutral : p.p2Input;
            Game1.Instance.GameUpdate(s.p1Input, s.p_p1Input, s.p2Input, s.p_p2Input);
            s.postState = new FightEngine_Net(FightEngine.Instance);
        }

        protected void Rollback()
        {
            if (rollbackFrom < frame)
            {
                rollbacks++;
                // Restores the state from before the first wrong frame, then re-steps up to the
                // current frame with sound muted and no rendering.
                FightEngine.Instance.CopyFrom(rollbackFrom == 0 ? initial : Slot(rollbackFrom - 1).postState);
                Sound.muted = true;
                FightEngine.renderFrame = false;
                for (int f = rollbackFrom; f < frame; f++)
                    Step(f);
                Sound.muted = false;
            }
            rollbackFrom = int.MaxValue;
        }

        protected void Confirm()
        {
            // Confirms frames that are both simulated and covered by remoteHave: with frame 15,
            // remoteHave 12 and lastConfirmed 9, frames 10 to 12 are confirmed.
            while (lastConfirmed + 1 < frame && lastConfirmed + 1 <= remoteHave)
            {
                rEngine = Slot(++lastConfirmed).postState;
                // Frames 0, 60, 120 and so on are sent to the peer for comparison, and their
                // snapshot is kept locally.
                if (lastConfirmed % VERIFYRATE == 0)
                {
                    myVerify[lastConfirmed] = rEngine;
                    writer.Write((byte)PacketType.VerifyFrame);
                    writer.Write(lastConfirmed);
                    WriteVerify(writer, rEngine);
                    SendData(SendDataOptions.Reliable);
                }
                if (rEngine.gameState == FightState.FightOver)
                {
                    localDone = true;
                    for (int i = 0; i < 2; i++)
                        fightPoints[i] = (rEngine.playerWon == 0 ? 5 : rEngine.playerWon == i + 1 ? 10 : 2) + rEngine.avatars[i].Health / 10f;
                    writer.Write((byte)PacketType.DoneFighting);
                    SendData(SendDataOptions.ReliableInOrder);
                    break;
                }
            }
            // The keys are copied because matched entries are removed inside the loop; a frame
            // only the peer has reported waits for the local one.
            foreach (int f in new List<int>(theirVerify.Keys))
                if (myVerify.ContainsKey(f))
                {
                    if (!CheckVerify(theirVerify[f], myVerify[f]))
                    {
                        desyncs++;
                        Game1.Log("desync at frame " + f);
                        writer.Write((byte)PacketType.VerifyFrame2);
                        writer.Write(f);
                        SendData(SendDataOptions.Reliable);
                    }
                    theirVerify.Remove(f);
                    myVerify.Remove(f);
                }
        }

        protected static void WriteVerify(PacketWriter w, FightEngine e)
        {
            foreach (Avatar a in e.avatars)
            {
                a.animation.Write(w);
                w.Write(a.Health);
                w.Write(a._position.X);
            }
        }

        protected bool CheckVerify(byte[] data, FightEngine mine)
        {
            PacketReader r = new PacketReader();
            r.BaseStream.Write(data, 0, data.Length);
            r.BaseStream.Position = 0;
            bool ok = true;
            foreach (Avatar a in mine.avatars)
            {
                // Both animations are copies of the local one. theirs is overwritten from the
                // packet, and mineRt has its time rebuilt through TotalSeconds, leaving the live
                // animation untouched.
                MyAnimation theirs = new MyAnimation(a.animation), mineRt = new MyAnimation(a.animation);
                theirs.Read(r);
                mineRt.animTime = TimeSpan.FromSeconds(mineRt.animTime.TotalSeconds);
                // Reads follow WriteVerify's order; once a check fails, && skips that avatar's
                // remaining reads, but ok stays false.
                ok &= theirs.EqualCheck(mineRt) && r.ReadSingle() == a.Health && r.ReadSingle() == a._position.X;
            }
            return ok;
        }

        protected void RemoteInput(int f, int toInt)
        {
            // Ignores frames already covered by remoteHave, and frames more than RING/2 ahead,
            // which would reclaim slots still in use.
            if (f <= remoteHave || f > frame + RING / 2)
                return;
            NetInput r = (NetInput)Slot(f).p2Input;
            // A resent input for a frame already received is dropped.
            if (r.approved)
                return;
            // Only a simulated frame whose prediction differs starts a rollback; the earliest such
            // frame wins.
            if (f < frame && r.toInt != toInt)
                rollbackFrom = Math.Min(rollbackFrom, f);
            r.toInt = toInt;
            r.approved = true;
            // remoteHave grows only over a gap-free run: with remoteHave 10, frame 12 is stored
            // but waits until frame 11 arrives, then remoteHave jumps to 12.
            while (HasRemote(remoteHave + 1))
                remoteHave++;
        }

        protected virtual void Receive()
        {
            if (session == null)
            {
                // Walks backwards so RemoveAt does not skip entries.
                for (int i = pcQueue.Count - 1; i >= 0; i--)
                    if (pcQueue[i][0] <= tick)
                    {
                        RemoteInput(pcQueue[i][1], pcQueue[i][2]);
                        pcQueue.RemoveAt(i);
                    }
                remoteDone = localDone;
                return;
            }
            while (!disposed && session.LocalGamers[0].IsDataAvailable)
            {
                NetworkGamer sender;
                session.LocalGamers[0].ReceiveData(reader, out sender);
                if (!FromOpponent(sender))
                    continue;
                PacketType type = (PacketType)reader.ReadByte();
                switch (type)
                {
                    case PacketType.Input16:
                    case PacketType.Input32:
                        // The ack is the peer's remoteHave; Max keeps it from moving back when an
                        // older unordered packet arrives late.
                        remoteAck = Math.Max(remoteAck, reader.ReadInt32());
                        ReadInputs(type, RemoteInput);
                        break;
                    case PacketType.DoneFighting:
                        remoteDone = true;
                        break;
                    case PacketType.VerifyFrame:
                        int vf = reader.ReadInt32();
                        // The rest of the packet is kept raw until the matching local frame is
                        // confirmed.
                        theirVerify[vf] = reader.ReadBytes(reader.Length - reader.Position);
                        break;
                    case PacketType.VerifyFrame2:
                        desyncs++;
                        Game1.Log("peer reports desync at frame " + reader.ReadInt32());
                        break;
                }
            }
        }

        // the frames of an input packet (after its ack): take(frame, input) for each
        protected void ReadInputs(PacketType type, Action<int, int> take)
        {
            NetInput tmp = new NetInput();
            int first = reader.ReadInt32(), n = reader.ReadByte();
            for (int i = 0; i < n; i++)
            {
                if (type == PacketType.Input32)
                    tmp.toInt = reader.ReadInt32();
                else
                    tmp.Read(reader);
                take(first + i, tmp.toInt);
            }
        }

        protected virtual bool FromOpponent(NetworkGamer sender)
        {
            return !sender.IsLocal;
        }

        protected virtual void Send()
        {
            tick++;
            if (session == null)
            {
                // fighting the PC: the second pad's input comes back through a simulated link
                Game1.Player2.UpdateInput(null);
                if (!localDone && pcHave < frame + DELAY)
                {
                    NetInput pi = new NetInput();
                    pi.to2Bytes = Game1.Player2.Input.to2Bytes;
                    pcInputs[++pcHave % RING] = pi.toInt;
                }
                // Every update resends each PC input not yet received, and each copy is dropped at
                // random or else falls due latency*60/1000 ticks later. A lost input therefore
                // goes out again next update.
                for (int f = remoteHave + 1; f <= pcHave; f++)
                    if (MyRandom.Next(1000) >= packetLoss * 1000)
                        pcQueue.Add(new int[] { tick + latency * 60 / 1000, f, pcInputs[f % RING] });
                return;
            }
            // Sends the local inputs the peer has not acknowledged, at most MAXSEND: with
            // remoteAck 20 and localHave 25 the packet carries frames 21 to 25.
            int first = remoteAck + 1, n = Math.Min(localHave - first + 1, MAXSEND);
            writer.Write((byte)PacketType.Input16);
            writer.Write(remoteHave);
            writer.Write(first);
            writer.Write((byte)Math.Max(n, 0));
            for (int i = 0; i < n; i++)
                Slot(first + i).p1Input.Write(writer);
            // Unreliable delivery is enough because unacknowledged inputs are sent again every
            // update.
            SendData(SendDataOptions.None);
        }
        protected virtual void SendData(SendDataOptions options)
        {
            // With no recipient, the buffered packet is cleared so it does not prefix the next
            // one.
            if (session == null || session.RemoteGamers.Count == 0)
                writer.BaseStream.SetLength(0);
            else
                session.LocalGamers[0].SendData(writer, options, session.RemoteGamers[0]);
        }

        public virtual void Render()
        {
            if (!fightingPC)
                FightEngine.Instance.Render(Vector2.Zero);
            // Shown after more than 30 updates in a row without a step.
            if (stalled > 30 && !localDone)
                MovieClip.MyDrawString(Game1.pixelFontSml, "WAITING FOR OPPONENT...", new Vector2(640, 640), FontAlignment.CenterWidth, Color.Yellow);
            if (session == null)
                MovieClip.MyDrawString(Game1.pixelFontSml, "FRAME " + frame + " CONFIRMED " + lastConfirmed + " ROLLBACKS " + rollbacks + " " + latency + "MS " + (int)(packetLoss * 100) + "% " + method,
                    new Vector2(640, 680), FontAlignment.CenterWidth, Color.White);
        }

        public virtual void Dispose()
        {
            // A second call does nothing.
            if (disposed)
                return;
            disposed = true;
            // Restores the sound and rendering flags a replay may have left off.
            Sound.muted = false;
            FightEngine.renderFrame = true;
            if (FightEngine.Instance != null)
                FightEngine.Instance.DisposeAll();
            ring = null;
            Instance = null;
        }
    }
}
