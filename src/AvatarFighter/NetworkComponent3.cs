using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;
using MyFightEngine;

namespace AvatarFighter
{
    /// <summary>
    /// A fighter's side of a lobby fight: the one-on-one fight against game.RemoteFighter, with every packet
    /// also sent (reliably) to the spectators in the room.
    /// </summary>
    public class NetworkComponent3 : NetworkComponent2
    {
        public static new NetworkComponent3 Instance;
        protected NetLobbyGame game;

        public NetworkComponent3(NetworkSession session, NetLobbyGame game)
            : base(session)
        {
            this.game = game;
            Instance = this;
        }

        protected override bool FromOpponent(NetworkGamer sender)
        {
            return sender == game.RemoteFighter;
        }

        protected override void SendData(SendDataOptions options)
        {
            byte[] data = ((MemoryStream)writer.BaseStream).ToArray();
            writer.BaseStream.SetLength(0);
            NetworkGamer opponent = game.RemoteFighter;
            foreach (NetworkGamer g in session.RemoteGamers)
            {
                if (g.HasLeftSession)
                    continue;
                writer.Write(data);
                session.LocalGamers[0].SendData(writer, g == opponent ? options : options | SendDataOptions.Reliable, g);
            }
        }
    }
}
