/*
 * Runs the lobby screen where players wait in a shared fight queue. The host sends the queue to
 * each remote gamer every second and right after a skip, and peers rebuild theirs from the
 * received ids. The host's START FIGHT sends the queue with a start packet, which moves each
 * receiver to character select when at least two are queued. Render lists the queue above the menu
 * items.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;
using MovieClips;
using AvatarFighter;

namespace Menus
{
    public class NetLobbyMenu : NetMenuInterface
    {
        NetLobbyGame game;
        PacketReader reader = new PacketReader();
        PacketWriter writer = new PacketWriter();
        float queueTimer = 1f;

        public NetLobbyMenu(NetLobbyGame game, NetworkSession session)
        {
            this.game = game;
            session_ = session;
            font = Game1.pixelFontSml;
            menuWrapping = false;
            // Only the host may start, and only with two or more queued; the queue goes out
            // reliably and in order before the session starts.
            AddItem("START FIGHT", delegate
            {
                if (!session_.IsHost || game.gamerQueue.Count < 2) return;
                SendQueue(PacketTypeLobby.StartLobbyFight);
                session_.StartGame();
            });
            AddItem("SKIP MY TURN", delegate { SendQueue(PacketTypeLobby.SkipMyTurn); });
            AddItem("LEAVE LOBBY", delegate { game.Quit(); });
            back_Func = delegate { game.Quit(); };
        }

        void AddItem(string text, EXEC_FUNC f)
        {
            // Items stack 44 pixels apart from y 520, placed by how many children already exist.
            addChild(new MenuItem(new Vector2(450, Count * 44 + 520), text, f, this, FontAlignment.Left));
        }

        void SendQueue(PacketTypeLobby type)
        {
            writer.Write((byte)type);
            foreach (NetworkGamer g in game.gamerQueue)
                writer.Write(g.Id);
            session_.LocalGamers[0].SendData(writer, SendDataOptions.ReliableInOrder);
        }

        void ReadQueue()
        {
            List<NetworkGamer> q = new List<NetworkGamer>();
            while (reader.Position < reader.Length)
            {
                byte id = reader.ReadByte();
                foreach (NetworkGamer g in session_.AllGamers)
                    if (g.Id == id && !q.Contains(g)) q.Add(g);
            }
            // Gamers the packet left out but still in the session keep their order at the back: a
            // local [A, B, C] and a packet [C, A] give [C, A, B].
            foreach (NetworkGamer g in game.gamerQueue)
                if (!q.Contains(g) && !g.HasLeftSession) q.Add(g);
            game.gamerQueue.Clear();
            game.gamerQueue.AddRange(q);
        }

        public override void Update(GameTime gameTime)
        {
            LocalNetworkGamer me = session_.LocalGamers[0];
            while (me.IsDataAvailable)
            {
                NetworkGamer sender;
                me.ReceiveData(reader, out sender);
                switch ((PacketTypeLobby)reader.ReadByte())
                {
                    case PacketTypeLobby.GamerQueue:
                        ReadQueue();
                        break;
                    case PacketTypeLobby.StartLobbyFight:
                        ReadQueue();
                        // With fewer than two queued the start is ignored. Otherwise the state
                        // change returns at once, which leaves later packets unread and skips
                        // base.Update for this frame.
                        if (game.gamerQueue.Count < 2) break;
                        game.ChangeState(NetVersusGame.GameState.CharSelect);
                        return;
                    case PacketTypeLobby.SkipMyTurn:
                        // Only a sender already in the queue is moved, and resetting the timer
                        // makes the host rebroadcast in this same update.
                        if (!game.gamerQueue.Remove(sender)) break;
                        game.gamerQueue.Add(sender);
                        queueTimer = 1f;
                        break;
                    case PacketTypeLobby.DontTalkToMe:
                        me.EnableSendVoice(sender, false);
                        break;
                }
            }
            queueTimer += (float)gameTime.ElapsedGameTime.TotalSeconds;
            // Starting the timer at 1 makes the host broadcast on its first update, then once a
            // second.
            if (session_.IsHost && queueTimer >= 1f)
            {
                queueTimer = 0;
                foreach (NetworkGamer g in session_.RemoteGamers)
                    game.SendGamerQueue(g);
            }
            base.Update(gameTime);
        }

        public override void Render(Vector2 offs)
        {
            MovieClip.DrawRoundedRectangle(new Rectangle(305, 90, 688, 600));
            MovieClip.MyDrawString(Game1.pixelFontBig, "LOBBY", new Vector2(640, 110), FontAlignment.CenterWidth, Color.White);
            for (int i = 0; i < game.gamerQueue.Count; i++)
            {
                NetworkGamer g = game.gamerQueue[i];
                // The first two entries are marked as the next fighters, and the local gamer is
                // drawn in yellow.
                string s = (i + 1) + ". " + g.Gamertag.ToUpper() + (i < 2 ? "  - FIGHTS NEXT" : "  - WAITING");
                MovieClip.MyDrawString(Game1.pixelFontSml, s, new Vector2(340, 180 + i * 44), FontAlignment.Left, g.IsLocal ? Color.Yellow : Color.White);
            }
            string status = game.gamerQueue.Count < 2 ? "WAITING FOR PLAYERS..." : session_.IsHost ? "START THE FIGHT WHEN READY" : "WAITING FOR THE HOST TO START";
            MovieClip.MyDrawString(Game1.pixelFontSml, status, new Vector2(640, 470), FontAlignment.CenterWidth, Color.LightGray);
            if (SelectedItem != null)
                MovieClip.SpriteBatch.Draw(Menu.UI_Icon, new Vector2(SelectedItem.Position.X - 50, SelectedItem.Position.Y + 5), new Rectangle(0, 86, 34, 34), Color.White);
            base.Render(offs);
        }
    }
}
