/*
 * Replays a lobby fight for a spectator. Receive sorts each fighter's input packets into one
 * dictionary per fighter, keyed by frame, and stores VerifyFrame payloads in theirVerify. Advance
 * steps the shared simulation only when both fighters' inputs for the current frame have arrived,
 * with no prediction. Frames below DELAY run with zero input. SendData throws away whatever was
 * written, so the spectator transmits nothing.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Net;
using MyFightEngine;

namespace AvatarFighter
{
    /// <summary>
    /// A spectator's view of a lobby fight: both fighters' inputs replayed frame by frame once both are in
    /// (no prediction), catching up several frames at a time when behind.
    /// </summary>
    public class NetworkComponent_Lobby : NetworkComponent3
    {
        /// <summary>
        /// Most frames stepped in one Advance call while catching up.
        /// </summary>
        const int CATCHUP = 8;
        /// <summary>
        /// Index 0 holds player 1's inputs and index 1 the other fighter's. Entries are removed as
        /// soon as their frame is stepped.
        /// </summary>
        Dictionary<int, int>[] inputs = new Dictionary<int, int>[] { new Dictionary<int, int>(), new Dictionary<int, int>() };

        public NetworkComponent_Lobby(NetLobbyGame game, NetworkSession session)
            : base(session, game)
        {
            remoteDone = true; // a spectator waits on no peer
        }

        bool Ready(int f)
        {
            return f < DELAY || (inputs[0].ContainsKey(f) && inputs[1].ContainsKey(f));
        }

        protected override void Advance()
        {
            int n = 0;
            for (; n < CATCHUP && !localDone && Ready(frame); n++)
            {
                NetFrameState2 s = Slot(frame);
                for (int i = 0; i < 2; i++)
                {
                    NetInput input = (NetInput)(i == 0 ? s.p1Input : s.p2Input);
                    // Frames before DELAY have no input packets, so they are fed 0.
                    input.toInt = frame < DELAY ? 0 : inputs[i][frame];
                    input.approved = true;
                    inputs[i].Remove(frame);
                }
                // Only the last frame of a batch is drawn: the eighth step, or an earlier one
                // whose next frame has not arrived yet. For example, with 3 frames ready, steps 1
                // and 2 skip rendering and step 3 renders.
                FightEngine.renderFrame = n == CATCHUP - 1 || !Ready(frame + 1);
                remoteHave = frame;
                Step(frame++);
                Confirm();
            }
            // Counts consecutive calls in which no frame could be stepped, and resets once one is.
            stalled = n == 0 ? stalled + 1 : 0;
        }

        protected override void Receive()
        {
            while (!disposed && session.LocalGamers[0].IsDataAvailable)
            {
                NetworkGamer sender;
                session.LocalGamers[0].ReceiveData(reader, out sender);
                if (sender.IsLocal || !game.FightingCheck(sender))
                    continue;
                PacketType type = (PacketType)reader.ReadByte();
                if (type == PacketType.VerifyFrame)
                {
                    int vf = reader.ReadInt32();
                    theirVerify[vf] = reader.ReadBytes(reader.Length - reader.Position);
                }
                if (type != PacketType.Input16 && type != PacketType.Input32)
                    continue;
                Dictionary<int, int> senderInputs = inputs[game.Player1Check(sender) ? 0 : 1];
                // The int after the type is read and discarded.
                reader.ReadInt32();
                // Inputs for frames already stepped are dropped, so they never reach the
                // dictionaries.
                ReadInputs(type, (f, input) => { if (f >= frame) senderInputs[f] = input; });
            }
        }

        protected override void SendData(SendDataOptions options)
        {
            writer.BaseStream.SetLength(0);
        }
    }
}
