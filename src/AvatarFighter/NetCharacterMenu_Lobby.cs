/*
 * Runs the character-select screen for a lobby gamer who is watching rather than fighting. It
 * takes both fighters' choices, timing, avatar data and leaderboard entries from incoming packets
 * and displays them, while its own send methods do nothing. Update drains every waiting packet
 * through ProcessPackets, which maps the sender to slot 0 or 1 by its position in NetLobbyGame's
 * queue. CheckIfReady then decides when the screen may hand over. Remote profile pictures load
 * asynchronously, and GetRemotePic fills the two portrait textures as each request completes. The
 * view is fixed, with slot 0 treated as mine and slot 1 as theirs.
 */
using System;
using Microsoft.Xna.Framework;
using MovieClips;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using System.IO;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Input;
using MyFightEngine;
using Microsoft.Xna.Framework.Net;
using Menus;

namespace AvatarFighter
{
    public class NetCharacterMenu_Lobby : NetCharacterMenu2
    {
        /// <summary>
        /// Per-slot state kept beside the base menu's own arrays. In this class only finished, set
        /// by DoneCharSelect, and customizing, drawn in Render, are read or written.
        /// </summary>
        public class NetCharInfo
        {
            public bool customizing;
            public string[] movestring;
            public float movestringIdx;
            public MyFightEngine.CharacterType character;
            public bool picked, finished;
            public MyFightEngine.Avatar avatars;
            public Texture2D custom;
            public int loadAvatar = -1;
            public int selectedIndices;
            public float pickTimer;
        }

        /// <summary>
        /// A watcher owns neither slot, so the queue's first fighter is always shown as slot 0 and
        /// the second as slot 1.
        /// </summary>
        public override int myIdx
        {
            get
            {
                return 0;
            }
        }

        public override int theirIdx
        {
            get
            {
                return 1;
            }
        }
        NetLobbyGame lobbyGame;
        /// <summary>
        /// Two entries, indexed like the queue: 0 for gamerQueue[0] and 1 for any other sender.
        /// </summary>
        NetCharInfo[] playerInfos;

        public NetCharacterMenu_Lobby(NetLobbyGame nvgame, NetworkSession ns, Player[] p,
                                      MyFightEngine.CharacterType[] c) : base(nvgame, ns, p, c)
        {
            lobbyGame = nvgame;
            // Runs after lobbyGame is set, because LoadGamerPics skips its profile requests while
            // lobbyGame is null.
            LoadGamerPics();
            playerInfos = new NetCharInfo[] { new NetCharInfo(), new NetCharInfo() };
        }

        /// <summary>
        /// Locks in a pick for a slot with a hit sound, a win pose and a half-second pick timer
        /// that Update counts down.
        /// </summary>
        protected override void PickCharacter(int p_idx, int c_idx)
        {
            Sound.Play(Sounds.LightHit);
            SetCharacter(p_idx, c_idx);
            pickeds[p_idx] = true;
            avatars[p_idx].PlayAnimation(AnimationType.Win);
            pickTimer[p_idx] = 0.5f;
            // The stored character is taken from selectedIndices[p_idx] rather than from c_idx
            // directly.
            characters[p_idx] = (MyFightEngine.CharacterType)selectedIndices[p_idx];
            // Character voices follow Sounds.Ryan in enum order, so index 2 gives Sounds.Ryan + 2;
            // indices that land past Sounds.NewGirl play no voice.
            Sounds whoSound = Sounds.Ryan + selectedIndices[p_idx];
            if (whoSound <= Sounds.NewGirl) Sound.Play(whoSound);
        }

        public override void CheckIfReady(GameTime gameTime)
        {
            int c = 0;
            foreach (bool p in pickeds) if (p) c++;
            // Once both slots have picked, readyTimer builds up past 1.5 seconds. After that,
            // readiness also waits for DoneCharSelect from both fighters, so a late packet only
            // delays it.
            if (c == 2)
            {
                if (readyTimer > 1.5f)
                {
                    if (!playerInfos[0].finished || !playerInfos[1].finished) return;

                    readyToBegin = true;
                }
                else
                {
                    readyTimer += (float)gameTime.ElapsedGameTime.TotalSeconds;
                }
            }
        }
        /// <summary>
        /// A watcher sends nothing on this screen; both overloads have empty bodies.
        /// </summary>
        protected override void SendPackets(PacketType type)
        {
        }
        protected new void SendPackets(PacketTypeLobby type)
        {
        }
        protected override void ProcessPackets(GameTime gameTime, NetworkGamer sender, LocalNetworkGamer lng, PacketReader reader)
        {
            // Any sender that is not the queue head is treated as slot 1, and a null sender is
            // treated the same way.
            int ndx = lobbyGame.Player1Check(sender) ? 0 : 1;
            // Each packet starts with one PacketTypeLobby byte. The payload after it depends on
            // that byte and must be read in the same order the sender wrote it.
            PacketTypeLobby packetType = (PacketTypeLobby)reader.ReadByte();
            switch (packetType)
            {
                case PacketTypeLobby.DoneCharSelect:
                    playerInfos[ndx].finished = true;
                    break;
                case PacketTypeLobby.CharSelectTime:
                    // Takes the fighters' countdown so this screen's auto-pick timer stays in step
                    // with theirs.
                    timer = reader.ReadSingle();
                    break;
                case PacketTypeLobby.Customizing:
                    playerInfos[ndx].customizing = reader.ReadBoolean();
                    break;
                case PacketTypeLobby.MyLeaderboardInfo:
                    // Slot 1's entry goes to theirLeaderInfo and slot 0's to myLeaderInfo,
                    // matching this menu's fixed view.
                    if (ndx == 1) game.theirLeaderInfo = MyLeaderboardEntry.Read(reader);
                    else game.myLeaderInfo = MyLeaderboardEntry.Read(reader);
                    break;
                case PacketTypeLobby.LeaderboardEntry:
                    MyLeaderboardEntry le = MyLeaderboardEntry.Read(reader);
                    // The local player's own entry is never added from the network.
                    if (le.gamertag != Game1.Player.Gamertag) Leaderboards.AddUser(le);
                    break;
                case PacketTypeLobby.GameInfo:
                    // Match settings from the wire overwrite the global FightEngine values for the
                    // next fight.
                    FightEngine.ROUNDTIMELIMIT = reader.ReadBoolean();
                    FightEngine.NUM_ROUNDS = reader.ReadInt32();
                    break;
                case PacketTypeLobby.PlayerInfo:
                    // The payload is a byte count and that many avatar description bytes, then
                    // three special-move ints, one moveset byte, and the LP, HP, LK and HK ints.
                    int sz = reader.ReadInt32();
                    byte[] gdAry = reader.ReadBytes(sz);
                    players[ndx].netGamer = sender;
                    players[ndx].description = new AvatarDescription(gdAry);

                    // An unusable avatar description is replaced with a random avatar, except when
                    // fightingPC is set.
                    if (!players[ndx].description.IsValid && !NetworkComponent2.fightingPC)
                        players[ndx].description = AvatarDescription.CreateRandom();

                    players[ndx].autoBlock = false;
                    players[ndx].specialA = reader.ReadInt32();
                    players[ndx].specialB = reader.ReadInt32();
                    players[ndx].ultimate = reader.ReadInt32();
                    players[ndx].moveSet = (CharacterType)reader.ReadByte();
                    players[ndx].LP = reader.ReadInt32();
                    players[ndx].HP = reader.ReadInt32();
                    players[ndx].LK = reader.ReadInt32();
                    players[ndx].HK = reader.ReadInt32();
                    LoadAvatar(ndx);
                    break;
                case PacketTypeLobby.Character:
                    SetCharacter(ndx, reader.ReadInt32());
                    break;
                case PacketTypeLobby.SelectedChar:
                    PickCharacter(ndx, reader.ReadInt32());
                    break;
            }
        }

        /// <summary>
        /// Both portraits start as the default image, so something still draws if profile loading
        /// is blocked, fails or never completes.
        /// </summary>
        protected override void LoadGamerPics()
        {
            custom_1 = Game1.Instance.Content.Load<Texture2D>("gfx/portrait_custom");
            custom_2 = Game1.Instance.Content.Load<Texture2D>("gfx/portrait_custom");
            if (lobbyGame != null) try
                {
                    // If the local profile may not view other profiles, the default portraits
                    // stay.
                    if (Player.gamer.Privileges.AllowProfileViewing == GamerPrivilegeSetting.Blocked) return;
                    // The queue index is passed as the async state so GetRemotePic knows which
                    // portrait to replace.
                    lobbyGame.gamerQueue[0].BeginGetProfile(new AsyncCallback(GetRemotePic), 0);
                    lobbyGame.gamerQueue[1].BeginGetProfile(new AsyncCallback(GetRemotePic), 1);
                }
                catch
                {
                    Game1.Log("failed to load gamerpic " + playerNum);
                }
        }

        protected override void GetRemotePic(IAsyncResult ar)
        {
            if (ar != null && ar.IsCompleted)
            {
                // Starts from the default texture so that any failure below still leaves a usable
                // image in the slot.
                Texture2D tex = Game1.Instance.Content.Load<Texture2D>("gfx/portrait_custom");
                try
                {
                    GamerProfile gp = lobbyGame.gamerQueue[(int)ar.AsyncState].EndGetProfile(ar);
                    using Stream s = gp.GetGamerPicture();
                    tex = Texture2D.FromStream(Game1.Instance.GraphicsDevice, s);
                }
                catch { }
                // AsyncState 0 fills the left portrait; any other value fills the right one.
                if ((int)ar.AsyncState == 0) custom_1 = tex;
                else custom_2 = tex;
            }
        }

        public override void Update(GameTime gameTime)
        {
            // Each move-string index advances half a unit per second, and Y jumps it to the next
            // whole step. Values above 6 wrap back by 6, so 6.3 becomes 0.3.
            for (int i = 0; i < movestringIdx.Length; i++)
            {
                movestringIdx[i] += (float)gameTime.ElapsedGameTime.TotalSeconds / 2;
                if (players[myIdx].NewPress(MyInput.Input.Y)) movestringIdx[i] = (int)movestringIdx[i] + 1;
                if (movestringIdx[i] > 6) movestringIdx[i] -= 6;
            }

            timer -= (float)gameTime.ElapsedGameTime.TotalSeconds;
            // When the countdown runs out without a pick, customizing is closed and an A press is
            // faked. Setting A down now and up in the previous input makes the next input check
            // see a new press.
            if (timer <= 0 && !picked)
            {
                if (customMenu != null) ExitCustomize();
                Game1.Player.Input.buttons[MyInput.Input.A] = true;
                Game1.Player.PrevInput.buttons[MyInput.Input.A] = false;
            }
            // All queued packets are handled before readiness is checked, so a DoneCharSelect that
            // arrives this frame counts at once.
            while (session_.LocalGamers[0].IsDataAvailable)
            {
                NetworkGamer sender = null;
                if (reader.BaseStream != null) session_.LocalGamers[0].ReceiveData(reader, out sender);
                ProcessPackets(gameTime, sender, session_.LocalGamers[0], reader);
            }
            CheckIfReady(gameTime);

            for (int i = 0; i < 2; i++)
            {
                pickTimer[i] -= (float)gameTime.ElapsedGameTime.TotalSeconds;
            }

            for (int i = 0; i < 2; i++)
            {
                // An avatar is reloaded whenever its loaded index falls out of step with the
                // highlighted index.
                if (loadAvatar[i] != selectedIndices[i])
                {
                    if (i == myIdx) SendPackets(PacketTypeLobby.Character);
                    LoadAvatar(i);
                }
            }
            // transTimer rises while the screen is shown and falls while exiting. Once it drops
            // below zero, every VSCharacterMenu is disposed and the menu stack is replaced by a
            // fresh MainMenu fading in.
            if (exiting) transTimer -= (float)gameTime.ElapsedGameTime.TotalSeconds;
            else transTimer += (float)gameTime.ElapsedGameTime.TotalSeconds;
            if (transTimer < 0 && exiting)
            {
                foreach (Menu m in Game1.Menus)
                {
                    if (m is VSCharacterMenu) ((VSCharacterMenu)m).Dispose();
                }
                Game1.Menus.Clear();
                MainMenu mm = new MainMenu();
                Game1.Menus.addChild(mm);
                mm.transOn = true;
                mm.timer = 0.5f;
            }
            UpdateAvatars(gameTime);
            if (transTimer > 1.0f) NetCharacterMenu.flicker++;
        }

        public override void Render(Vector2 offs)
        {
            base.Render(offs);
            for (int i = 0; i < 2; i++)
            {
                if (playerInfos[i].customizing)
                {
                    // Each box sits on its fighter's side. The text x values of 250 and 1025 are
                    // each box's left edge plus half of its 300-pixel width.
                    Rectangle textBox = i == 0 ? new Rectangle(100, 290, 300, 100) : new Rectangle(875, 290, 300, 100);
                    MovieClip.DrawRoundedRectangle(textBox, 0.8f);
                    MovieClip.MyDrawString(Game1.pixelFontSml, "CUSTOMIZING...", i == 0 ? new Vector2(250, 320) : new Vector2(1025, 320), FontAlignment.CenterWidth, Color.Yellow);
                }
            }
        }
    }
}
