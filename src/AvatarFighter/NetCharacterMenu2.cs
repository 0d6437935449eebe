/*
 * Runs the online two-player character select screen. Each side picks a fighter from a grid of
 * menu items while selections, customize state, the countdown, avatar descriptions and leaderboard
 * entries travel over a network session. The constructor puts the local player in slot 0 or 1
 * depending on whether this peer is P1, prepares the remote slot, and builds one menu item per
 * character type. Update sends the start info once, paces the timer and leaderboard packets, and
 * drains incoming data through ProcessPackets. It then either hands control to the customize menu
 * or runs grid navigation. SendPackets and ProcessPackets must write and read each packet's fields
 * in the same order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;


using MyInput;
using Menus;
using MyFightEngine;
using Microsoft.Xna.Framework.Net;

namespace AvatarFighter
{
    public class NetCharacterMenu2 : NetCharacterMenu
    {
        /// <summary>
        /// Seconds that must pass between leaderboard entry sends; since the timer must exceed .5
        /// and then resets to 0, each entry goes out a little more than half a second after the
        /// previous one.
        /// </summary>
        const float LEADERBOARDSENDRATE = .5f;
        /// <summary>
        /// Set by the first Update so the opening GameInfo, PlayerInfo and MyLeaderboardInfo
        /// packets are sent only once per menu.
        /// </summary>
        bool sentStartInfo = false;
        /// <summary>
        /// The P1 peer sits in slot 0 and the other peer in slot 1, and theirIdx is always the
        /// opposite slot, so both machines give players the same meaning.
        /// </summary>
        public override int myIdx { get { if (game.IsP1) return 0; else return 1; } }
        public override int theirIdx { get { if (game.IsP1) return 1; else return 0; } }

        protected NetLobbyGame game;

        public NetCharacterMenu2(NetLobbyGame nvgame, NetworkSession ns, Player[] p, CharacterType[] c)
        {
            skipUpdate = true;
            Sound.StopMusic(AudioStopOptions.AsAuthored);
            Sound.PlayMusic(Sounds.CharSelectMusic);

            game = nvgame;

            characters = c;
            players = p;
            session_ = ns;

            LoadGamerPics();

            // The local Player fills its own slot with no netGamer and a 1-based playerNum.
            players[myIdx] = Player;
            players[myIdx].netGamer = null;
            players[myIdx].playerNum = myIdx + 1;

            // If the remote slot already has an entry, it is replaced only when its description is
            // valid, keeping that description; otherwise the old entry stays. With no entry, a
            // Player without a description is made, and a later PlayerInfo packet fills it in.
            if (p[theirIdx] != null)
            {
                Game1.Log(p[theirIdx].description != null && p[theirIdx].description.IsValid ? "reusing" : "making random");
                if (p[theirIdx].description != null && p[theirIdx].description.IsValid)
                    players[theirIdx] = new Player()
                    {
                        description = p[theirIdx].description,
                        playerNum = theirIdx + 1,
                        netGamer = game.RemoteFighter
                    };
            }
            else
            {
                players[theirIdx] = new Player()
                    {
                        playerNum = theirIdx + 1,
                        netGamer = game.RemoteFighter
                    };
            }

            // Update reloads an avatar whenever loadAvatar[i] differs from selectedIndices[i];
            // this marks the local slot as showing index 0.
            loadAvatar[myIdx] = 0;

            // Both previews start with fixed character types until a selection change or a
            // PlayerInfo packet calls LoadAvatar.
            avatars[0] = FightEngine.CreateAvatar(players[0], CharacterType.Abe, Vector2.Zero);
            avatars[1] = FightEngine.CreateAvatar(players[1], CharacterType.Punk, Vector2.Zero);
            UpdateMoveString(0);
            UpdateMoveString(1);

            menuWrapping = false;

            MenuItem m;
            // The callback is built on the first loop pass and shared by every item, so it reads
            // selectedIndex rather than knowing which item invoked it.
            EXEC_FUNC f = null;
            Viewport vp = Game1.Instance.GraphicsDevice.Viewport;
            float aspect = (float)vp.Width / (float)Game1.Instance.GraphicsDevice.Viewport.Height;

            projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(FOV), aspect, 1f, 10000f);
            view = Matrix.CreateLookAt(new Vector3(0, h, 1334.5f), new Vector3(0, h, 0), Vector3.Up);

            int x = 360;
            int yStart = 210;
            int yDiv = 58;

            for (CharacterType type = CharacterType.Abe; type < CharacterType.MAX; type++)
            {
                // Count grows with each addChild, so items sit yDiv apart: the first at y 210, the
                // second at 268, the third at 326.
                Vector2 pos = new Vector2(x, Count * yDiv + yStart);
                string name = type.ToString();

                if (f == null)
                {
                    f = () =>
                    {
                        // Choosing the Random entry swaps in a value from MyRandom.Next(9) and
                        // loads that avatar at once, so the pick that is sent and shown is a real
                        // character.
                        if (selectedIndex == (int)CharacterType.Random)
                        {
                            selectedIndex = selectedIndices[myIdx] = MyRandom.Next(9);
                            LoadAvatar(myIdx);
                        }
                        else
                        {
                            selectedIndices[myIdx] = selectedIndex;
                        }

                        avatar.PlayAnimation(AnimationType.Win);
                        // pickTimer is counted down by Update every frame.
                        pickTimer[myIdx] = .5f;
                        selectionMade = true;
                        picked = true;

                        // The SelectedChar payload is selectedIndices[myIdx], so the index must
                        // already be stored before this send.
                        SendPackets(PacketTypeLobby.SelectedChar);

                        character = (CharacterType)selectedIndices[myIdx];
                        // The voice clip is found by offset from Sounds.Ryan; only offsets that
                        // land at or before Sounds.NewGirl are played, and other picks stay
                        // silent.
                        Sounds s = Sounds.Ryan + selectedIndices[myIdx];
                        if (s <= Sounds.NewGirl)
                            Sound.Play(s);
                    };
                }

                m = new MenuItem(pos, name, f, this, MovieClips.FontAlignment.CenterWidth);
                addChild(m);
            }

            // On the joiner the local cursor starts at item 3; on P1 it is the remote slot that is
            // set to 3, which matches the joiner's starting cursor.
            if (myIdx == 1)
            {
                selectedIndex = 3;
            }
            else
            {
                selectedIndices[theirIdx] = 3;
            }

            // The last two items built from the enum are used as the custom and random entries, so
            // those two types must stay last before MAX.
            m_custom = this[Count - 2];
            m_random = this[Count - 1];
            back_Func = () =>
            {
            };
        }

        /// <summary>
        /// Passes the base PacketType to the lobby overload through a cast, so the numeric values
        /// are taken as lobby packet types.
        /// </summary>
        protected override void SendPackets(PacketType type) { SendPackets((PacketTypeLobby)type); }

        /// <summary>
        /// Writes a type byte and then that type's payload. All types except LeaderboardEntry go
        /// reliable and in order.
        /// </summary>
        protected void SendPackets(PacketTypeLobby type)
        {
            LocalNetworkGamer gamer1 = session_.LocalGamers[0];

            writer.Write((byte)type);
             switch (type)
            {
                case PacketTypeLobby.Customizing:
                    // A single bool: true while a customize menu is open on this side.
                    if (customMenu != null)
                        writer.Write(true);
                    else
                        writer.Write(false);
                    break;
                case PacketTypeLobby.CharSelectTime:
                    writer.Write(timer);
                    break;
                case PacketTypeLobby.MyLeaderboardInfo:
                    Game1.MainPlayerSettings.leaderboardInfo.Write(writer);
                    break;
                case PacketTypeLobby.LeaderboardEntry:
                    // Advances the send cursor as it reads. The entry is sent with
                    // SendDataOptions.None and returns early, so it skips the reliable send at the
                    // end.
                    MyLeaderboardEntry entry = Leaderboards.List[leaderboardSendIdx++];
                    entry.Write(writer);
                    gamer1.SendData(writer, SendDataOptions.None);
                    return;
                case PacketTypeLobby.GameInfo:
                    writer.Write(FightEngine.ROUNDTIMELIMIT);
                    writer.Write(FightEngine.NUM_ROUNDS);
                    break;
                case PacketTypeLobby.PlayerInfo:
                    // The description bytes are prefixed with their length so the receiver can
                    // ReadInt32 and then ReadBytes(len). autoBlock is cleared locally and not
                    // sent, and the receiver clears its copy too.
                    writer.Write(Player.description.Description.Length);
                    writer.Write(Player.description.Description);
                    Player.autoBlock = false;
                    writer.Write(Player.specialA);
                    writer.Write(Player.specialB);
                    writer.Write(Player.ultimate);
                    writer.Write((byte)Player.moveSet);
                    writer.Write(Player.LP);
                    writer.Write(Player.HP);
                    writer.Write(Player.LK);
                    writer.Write(Player.HK);
                    break;
                case PacketTypeLobby.Character:
                case PacketTypeLobby.SelectedChar:
                    // Character and SelectedChar carry the same int. The receiver routes Character
                    // to SetCharacter and SelectedChar to PickCharacter.
                    writer.Write(selectedIndices[myIdx]);
                    break;
            }

            gamer1.SendData(writer, SendDataOptions.ReliableInOrder);
        }

        protected override void ProcessPackets(GameTime gameTime, NetworkGamer sender, LocalNetworkGamer lng, PacketReader reader)
        {
            // Packets from a local gamer, or that fail game.FightingCheck, are dropped before the
            // type byte is read.
            if (sender.IsLocal || !game.FightingCheck(sender))
                return;

            PacketTypeLobby type = (PacketTypeLobby)reader.ReadByte();
            switch (type)
                {
                    case PacketTypeLobby.DoneCharSelect:
                        theyFinished = true;
                        break;
                    case PacketTypeLobby.CharSelectTime:
                        timer = reader.ReadSingle();
                        break;
                    case PacketTypeLobby.Customizing:
                        theyCustomizing = reader.ReadBoolean();
                        break;
                    case PacketTypeLobby.MyLeaderboardInfo:
                        game.theirLeaderInfo = MyLeaderboardEntry.Read(reader);
                        break;
                    case PacketTypeLobby.LeaderboardEntry:
                        MyLeaderboardEntry entry = MyLeaderboardEntry.Read(reader);
                        // The local player's own entry echoed back by the peer is skipped rather
                        // than added.
                        if (entry.gamertag == Game1.Player.Gamertag) return;
                        Leaderboards.AddUser(entry);
                        break;
                    case PacketTypeLobby.GameInfo:
                        // Only P1 sends GameInfo, so the other peer takes on P1's round time
                        // setting and round count.
                        FightEngine.ROUNDTIMELIMIT = reader.ReadBoolean();
                        FightEngine.NUM_ROUNDS = reader.ReadInt32();
                        break;
                    case PacketTypeLobby.PlayerInfo:
                        int len = reader.ReadInt32();
                        byte[] desc = reader.ReadBytes(len);
                        players[theirIdx].description = new AvatarDescription(desc);
                        // An unusable description is replaced with a random avatar unless
                        // NetworkComponent2.fightingPC is set.
                        if (!players[theirIdx].description.IsValid && !NetworkComponent2.fightingPC)
                            players[theirIdx].description = AvatarDescription.CreateRandom();
                        players[theirIdx].autoBlock = false;
                        players[theirIdx].specialA = reader.ReadInt32();
                        players[theirIdx].specialB = reader.ReadInt32();
                        players[theirIdx].ultimate = reader.ReadInt32();
                        players[theirIdx].moveSet = (CharacterType)reader.ReadByte();
                        players[theirIdx].LP = reader.ReadInt32();
                        players[theirIdx].HP = reader.ReadInt32();
                        players[theirIdx].LK = reader.ReadInt32();
                        players[theirIdx].HK = reader.ReadInt32();
                        // Rebuilds the remote preview with the new description and move set.
                        LoadAvatar(theirIdx);
                        break;
                    case PacketTypeLobby.Character:
                        SetCharacter(theirIdx, reader.ReadInt32());
                        break;
                    case PacketTypeLobby.SelectedChar:
                        PickCharacter(theirIdx, reader.ReadInt32());
                        break;
                }
        }

        /// <summary>
        /// Both portraits start with the default texture, and the local one is then swapped for the
        /// gamer picture. The remote picture is requested asynchronously, with GetRemotePic as the
        /// callback. If profile viewing is blocked, the method returns before that request is made.
        /// Any exception is logged and the defaults stay.
        /// </summary>
        protected override void LoadGamerPics()
        {
            custom_1 = Game1.Instance.Content.Load<Texture2D>("gfx/portrait_custom");
            custom_2 = Game1.Instance.Content.Load<Texture2D>("gfx/portrait_custom");
            if (Player.gamer != null)
            {
                try
                {
                    if (Player.gamer.Privileges.AllowProfileViewing == GamerPrivilegeSetting.Blocked)
                        return;
                    GamerProfile profile = Player.gamer.GetProfile();
                    using System.IO.Stream stream = profile.GetGamerPicture();
                    Texture2D img = Texture2D.FromStream(Game1.Instance.GraphicsDevice, stream);

                    if (myIdx == 0)
                        custom_1 = img;
                    else
                        custom_2 = img;

                    game.RemoteFighter.BeginGetProfile(GetRemotePic, null);
                }
                catch
                {
                    Game1.Log("failed to load gamerpic " + playerNum);
                }
            }
        }
        /// <summary>
        /// Starts from the default portrait and replaces it only if the remote profile picture
        /// loads; errors leave the default. The slot is chosen by theirIdx.
        /// </summary>
        protected override void GetRemotePic(IAsyncResult ar)
        {
            if (ar != null && ar.IsCompleted)
            {
                Texture2D img = Game1.Instance.Content.Load<Texture2D>("gfx/portrait_custom");
                try
                {
                    GamerProfile profile = game.RemoteFighter.EndGetProfile(ar);

                    using System.IO.Stream stream = profile.GetGamerPicture();
                    img = Texture2D.FromStream(Game1.Instance.GraphicsDevice, stream);
                }
                catch
                {
                }

                if (theirIdx == 0)
                    custom_1 = img;
                else
                    custom_2 = img;
            }
        }

        /// <summary>
        /// Unloads every avatar and clears its slot.
        /// </summary>
        public void Dispose()
        {
            for (int i = 0; i < avatars.Length; i++)
            {
                avatars[i].xboxAvatar.UnloadAvatar();
                avatars[i] = null;
            }
        }

        /// <summary>
        /// Counts true entries in pickeds. Once both are picked it sends DoneCharSelect once,
        /// guarded by imFinished. readyTimer then grows only while both are picked, and after 1.5
        /// seconds readyToBegin is set if both sides have finished.
        /// </summary>
        public override void CheckIfReady(GameTime gameTime)
        {
            int i = 0;
            foreach (bool b in pickeds)
                if (b) i++;

            if (i == 2)
            {
                if (!imFinished && picked)
                {
                    SendPackets(PacketTypeLobby.DoneCharSelect);
                    imFinished = true;
                }
                if (readyTimer > 1.5f)
                {
                    if (theyFinished && imFinished)
                    {
                        readyToBegin = true;
                    }
                }
                else
                    readyTimer += (float)gameTime.ElapsedGameTime.TotalSeconds;
            }
        }

        public override void Update(GameTime gameTime)
        {
            if (!sentStartInfo)
            {
                if (game.IsP1)
                    SendPackets(PacketTypeLobby.GameInfo);
                SendPackets(PacketTypeLobby.PlayerInfo);
                SendPackets(PacketTypeLobby.MyLeaderboardInfo);
                sentStartInfo = true;
            }

            timeSendTimer += (float)gameTime.ElapsedGameTime.TotalSeconds;
            // P1 resends its countdown every 5 seconds, so the joiner's timer keeps being
            // overwritten with P1's value.
            if (game.IsP1 && timeSendTimer > 5)
            {
                SendPackets(PacketTypeLobby.CharSelectTime);
                timeSendTimer = 0;
            }

            // Each entry moves one step per 2 seconds, and a Y press jumps to the next whole step.
            // Past 6 it wraps by subtracting 6, so 6.3 becomes 0.3.
            for (int i = 0; i < movestringIdx.Length; i++)
            {
                movestringIdx[i] += (float)gameTime.ElapsedGameTime.TotalSeconds / 2;

                if (players[myIdx].NewPress(Input.Y))
                    movestringIdx[i] = (int)movestringIdx[i] + 1;

                if (movestringIdx[i] > 6)
                    movestringIdx[i] -= 6;
            }

            timer -= (float)gameTime.ElapsedGameTime.TotalSeconds;
            // When time runs out before a pick, any customize menu is closed and a fresh A press
            // is faked (down now, up last frame) for the base menu update.
            if (timer <= 0 && !picked)
            {
                if (customMenu != null)
                    ExitCustomize();

                Game1.Player.Input.buttons[Input.A] = true;
                Game1.Player.PrevInput.buttons[Input.A] = false;
            }

            // Sends one entry per interval until leaderboardsSent reaches the list size. The
            // cursor returns to 0 when it has run past the end.
            if (leaderboardSendTimer <= LEADERBOARDSENDRATE)
                leaderboardSendTimer += (float)gameTime.ElapsedGameTime.TotalSeconds;
            else
            {
                if (leaderboardsSent < Leaderboards.List.Count)
                {
                    if (leaderboardSendIdx >= Leaderboards.List.Count) 
                        leaderboardSendIdx = 0;
                    SendPackets(PacketTypeLobby.LeaderboardEntry);
                    leaderboardsSent++;
                }
                leaderboardSendTimer = 0;
            }

            // Drains every pending packet this frame.
            while (session_.LocalGamers[0].IsDataAvailable)
            {
                NetworkGamer sender = null;
                if (reader.BaseStream != null)
                    session_.LocalGamers[0].ReceiveData(reader, out sender);

                ProcessPackets(gameTime, sender, session_.LocalGamers[0], reader);
            }

            // While customizing, only the customize menu and avatars update. Readiness, reloading,
            // transitions and navigation wait.
            if (customMenu != null)
            {
                customMenu.Update(gameTime);
                UpdateAvatars(gameTime);
                return;
            }
                

            CheckIfReady(gameTime);

            for (int i = 0; i < 2; i++)
                pickTimer[i] -= (float)gameTime.ElapsedGameTime.TotalSeconds;

            for (int i = 0; i < 2; i++)
            {
                // A slot is reloaded when its shown index differs from its selection. A local
                // change is also broadcast as Character so the peer's preview follows the cursor.
                if (loadAvatar[i] != selectedIndices[i])
                {
                    if (i == myIdx)
                        this.SendPackets(PacketTypeLobby.Character);
                    LoadAvatar(i);
                }
            }

            // transTimer rises while entering and falls while exiting. Below zero while exiting,
            // VSCharacterMenu instances are disposed and the menu stack is replaced with a
            // MainMenu.
            if (exiting)
                transTimer -= (float)gameTime.ElapsedGameTime.TotalSeconds;
            else
                transTimer += (float)gameTime.ElapsedGameTime.TotalSeconds;

            if (transTimer < 0 && exiting)
            {
                foreach (Menu m in Game1.Menus)
                    if (m is VSCharacterMenu)
                        (m as VSCharacterMenu).Dispose();

                Game1.Menus.Clear();
                MainMenu menu = new MainMenu();
                Game1.Menus.addChild(menu);
                menu.transOn = true;
                menu.timer = .5f;
            }

            UpdateAvatars(gameTime);
            MyInput.Input input = playerNum == 1 ? Game1.Player.Input : Game1.Player2.Input;
            MyInput.Input prevInput = playerNum == 1 ? Game1.Player.PrevInput : Game1.Player2.PrevInput;

            // A fresh X press on the custom item before any selection opens NetCustomizeMenu and
            // tells the peer.
            if (!selectionMade && SelectedItem == m_custom && !prevInput.buttons[Input.X] && input.buttons[Input.X])
            {
                this.customMenu = new NetCustomizeMenu(this, myIdx, players);
                SendPackets(PacketTypeLobby.Customizing);
            }

            // Navigation and the base update run only after one second of transition.
            if (transTimer > 1f)
            {
                if (currDelay == 0 && !selectionMade)
                {
                    bool playSound = false;
                    // The grid has 4 columns. Left stops at column 0, so 4 stays while 5 becomes
                    // 4. Right stops at the last column or at index 9.
                    if (this.Player.Input.buttons[Input.LEFT] && !this.Player.PrevInput.buttons[Input.LEFT])
                    {
                        if (selectedIndex % 4 != 0)
                        {
                            selectedIndex--;
                        }

                        playSound = true;
                    }

                    if (this.Player.Input.buttons[Input.RIGHT] && !this.Player.PrevInput.buttons[Input.RIGHT])
                    {
                        playSound = true;
                        if ((selectedIndex + 1) % 4 != 0 && selectedIndex < 9)
                        {
                            selectedIndex++;
                        }
                    }

                    // Down adds 4, but adds 3 from 5 (5 becomes 8), and is capped at Count - 1. Up
                    // subtracts 4, or 3 from 8 and above (8 becomes 5, 9 becomes 6).
                    if (this.Player.Input.buttons[Input.DOWN] && !this.Player.PrevInput.buttons[Input.DOWN])
                    {
                        playSound = true;
                        if (selectedIndex < 8)
                        {
                            if (selectedIndex == 5)
                            {
                                selectedIndex += 3;
                            }
                            else
                            {
                                selectedIndex += 4;
                            }

                            if (selectedIndex >= Count)
                            {
                                selectedIndex = Count - 1;
                            }
                        }
                    }

                    if (this.Player.Input.buttons[Input.UP] && !this.Player.PrevInput.buttons[Input.UP])
                    {
                        playSound = true;
                        if (selectedIndex >= 4)
                        {
                            if (selectedIndex >= 8)
                            {
                                selectedIndex -= 3;
                            }
                            else
                            {
                                selectedIndex -= 4;
                            }

                            if (selectedIndex < 0)
                            {
                                selectedIndex = Count + selectedIndex;
                            }
                        }
                    }

                    if (playSound)
                    {
                        Sound.Play(Sounds.WooshLight);
                    }

                    // Moves act only while currDelay is 0. Each move sets currDelay from
                    // repeatDelay, which shrinks by one per move down to 1, and a frame without
                    // movement restores both.
                    currDelay = repeatDelay--;
                    if (repeatDelay < 1) repeatDelay = 1;

                    if (!playSound)
                    {
                        currDelay = 0;
                        repeatDelay = INIT_REPEATDELAY;
                    }
                }

                flicker++;
                base.Update(gameTime);
            }
            // The local selection is stored every frame, so the next Update sees it differ from
            // loadAvatar and reloads and broadcasts it.
            selectedIndices[myIdx] = selectedIndex;
        }
    }
}
