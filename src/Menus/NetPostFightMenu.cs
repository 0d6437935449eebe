/*
 * Shows a network fight's result and both players' records, then settles rematch or quit with the
 * single remote peer by exchanging packets tagged with a type byte. Local choices go out through
 * Send. Update drains incoming packets, and both local choices and remote ones feed Decide, which
 * sets Rematch. Once Rematch is non-null, Update stops reading and counting down. The host sends
 * its countdown every two seconds so the guest's timer follows it. When the timer runs out with no
 * local choice, the highlighted item is chosen automatically.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;
using MovieClips;
using AvatarFighter;

namespace Menus
{
    public class NetPostFightMenu : NetMenuInterface
    {
        /// <summary>
        /// Null while undecided. It becomes false once either side picks QUIT, and true once both
        /// pick REMATCH: the host sets it in Decide, and the guest sets it when the host's
        /// PostFightRematch packet arrives.
        /// </summary>
        public bool? Rematch;

        PacketReader reader = new PacketReader();
        PacketWriter writer = new PacketWriter();
        string result;
        int myPoints;
        MyLeaderboardEntry me, them;
        /// <summary>
        /// theirIdx is the peer's highlighted item, -1 until a packet arrives. mySelected and
        /// theirSelected are the chosen indices (0 rematch, 1 quit), -1 while unchosen. lastIdx is
        /// the last highlight index sent.
        /// </summary>
        int theirIdx = -1, mySelected = -1, theirSelected = -1, lastIdx;
        /// <summary>
        /// timer is the countdown in seconds, starting at 20. timeSendTimer counts up to the host's
        /// next time broadcast.
        /// </summary>
        float timer = 20, timeSendTimer;

        public NetPostFightMenu(NetworkSession session, int whoWon, int myPoints, int theirPoints, MyLeaderboardEntry me, MyLeaderboardEntry them)
        {
            session_ = session;
            this.myPoints = myPoints;
            this.me = me;
            this.them = them;
            // whoWon 0 is a draw; otherwise the host is side 1 and the guest side 2. For example,
            // whoWon 2 shows YOU WIN! on the guest and YOU LOSE on the host.
            result = whoWon == 0 ? "DRAW" : whoWon == (session.IsHost ? 1 : 2) ? "YOU WIN!" : "YOU LOSE";
            font = Game1.pixelFontBig;
            menuWrapping = false;
            for (int i = 0; i < 2; i++)
            {
                // Copied inside each iteration so each lambda captures its own index rather than
                // the single shared loop variable.
                int choice = i;
                addChild(new MenuItem(new Vector2(640, 470 + i * 52), i == 0 ? "REMATCH" : "QUIT", () =>
                {
                    mySelected = choice;
                    selectionMade = true;
                    Send(PacketType.PostSelected, choice);
                    Decide();
                }, this, FontAlignment.CenterWidth));
            }
        }

        void Send(PacketType type, int value)
        {
            // Packet layout is one type byte, then either the float timer (PostFightTime) or one
            // byte value. For time packets the value argument is ignored, so callers pass 0.
            writer.Write((byte)type);
            if (type == PacketType.PostFightTime)
                writer.Write(timer);
            else
                writer.Write((byte)value);
            // Sent reliably and in order to the first remote gamer only.
            session_.LocalGamers[0].SendData(writer, SendDataOptions.ReliableInOrder, session_.RemoteGamers[0]);
        }

        void Decide()
        {
            // A QUIT from either side ends the menu at once. A rematch needs both sides, and only
            // the host confirms it. For example, the host picks 0, then the guest's 0 arrives: the
            // host sends PostFightRematch and sets Rematch, and the guest sets Rematch on receipt.
            if (mySelected == 1 || theirSelected == 1)
                Rematch = false;
            else if (mySelected == 0 && theirSelected == 0 && session_.IsHost)
            {
                Send(PacketType.PostFightRematch, 1);
                Rematch = true;
            }
        }

        public override void Update(GameTime gameTime)
        {
            // Reads every pending packet each frame but stops as soon as a decision exists. Fields
            // are read back in the order Send wrote them.
            while (Rematch == null && session_.LocalGamers[0].IsDataAvailable)
            {
                NetworkGamer sender;
                session_.LocalGamers[0].ReceiveData(reader, out sender);
                switch ((PacketType)reader.ReadByte())
                {
                    case PacketType.PostIdx:
                        theirIdx = reader.ReadByte();
                        break;
                    case PacketType.PostSelected:
                        // A selection also moves the peer's highlight marker onto the chosen item.
                        theirSelected = theirIdx = reader.ReadByte();
                        Decide();
                        break;
                    case PacketType.PostFightTime:
                        // The host's countdown overwrites the local one, keeping both displays in
                        // step.
                        timer = reader.ReadSingle();
                        break;
                    case PacketType.PostFightRematch:
                        Rematch = true;
                        break;
                }
            }
            if (Rematch != null)
                return;

            timer -= (float)gameTime.ElapsedGameTime.TotalSeconds;
            timeSendTimer += (float)gameTime.ElapsedGameTime.TotalSeconds;
            // Only the host broadcasts its time, about every 2 seconds.
            if (session_.IsHost && timeSendTimer > 2)
            {
                Send(PacketType.PostFightTime, 0);
                timeSendTimer = 0;
            }
            // At zero with nothing chosen locally, the currently highlighted item runs as if it
            // had been selected.
            if (timer <= 0 && mySelected < 0)
                SelectedItem.execFunc();

            base.Update(gameTime);
            // Sent after base.Update has handled input. The assignment updates lastIdx, so each
            // highlight change goes out once.
            if (selectedIndex != lastIdx)
                Send(PacketType.PostIdx, lastIdx = selectedIndex);
        }

        public override void Render(Vector2 offs)
        {
            MovieClip.DrawRoundedRectangle(new Rectangle(240, 100, 800, 540));
            MovieClip.MyDrawString(Game1.pixelFontBig, result, new Vector2(640, 130), FontAlignment.CenterWidth, Color.Yellow);
            MovieClip.MyDrawString(Game1.pixelFontSml, "+" + myPoints + " POINTS", new Vector2(640, 200), FontAlignment.CenterWidth, Color.White);
            for (int i = 0; i < 2; i++)
            {
                MyLeaderboardEntry e = i == 0 ? me : them;
                int x = i == 0 ? 440 : 840;
                MovieClip.MyDrawString(Game1.pixelFontSml, e.gamertag ?? "", new Vector2(x, 270), FontAlignment.CenterWidth, i == 0 ? Color.White : Color.LightPink);
                MovieClip.MyDrawString(Game1.pixelFontSml, "W " + e.wins + "  L " + e.losses, new Vector2(x, 315), FontAlignment.CenterWidth, Color.White);
                MovieClip.MyDrawString(Game1.pixelFontSml, e.points + " PTS", new Vector2(x, 360), FontAlignment.CenterWidth, Color.White);
            }
            // The peer's marker sits beside the item they highlight, using the items' 52 px row
            // spacing.
            if (theirIdx >= 0)
                MovieClip.MyDrawString(Game1.pixelFontSml, theirSelected >= 0 ? "OPPONENT: READY" : "OPPONENT", new Vector2(840, 485 + theirIdx * 52), FontAlignment.Left, Color.LightPink);
            // The custom format ## rounds to a whole number, e.g. 19.6 shows 20. The countdown is
            // hidden once it reaches zero.
            if (timer > 0)
                MovieClip.MyDrawString(Game1.pixelFontSml, timer.ToString("##"), new Vector2(640, 420), FontAlignment.CenterWidth, Color.White);
            MovieClip.MyDrawString(Game1.pixelFontSml, "\u0088 SELECT", new Vector2(640, 590), FontAlignment.CenterWidth, Color.White);
            base.Render(offs);
        }
    }
}
