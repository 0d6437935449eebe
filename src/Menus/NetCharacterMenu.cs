#if WINDOWS

using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using AvatarFighter;
using MovieClips;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;

namespace Menus
{
    public class NetCharacterMenu : NetMenuInterface
    {
        const float LEADERBOARDSENDRATE = .2f;

        protected bool skipUpdate = false;
        protected static int leaderboardSendIdx = 0;

        protected PacketReader reader = new PacketReader();
        protected PacketWriter writer = new PacketWriter();

        protected float timer = 50;
        protected float[] movestringIdx = new float[2];

        protected MyFightEngine.CharacterType[] characters = new MyFightEngine.CharacterType[2];
        protected bool[] pickeds = new bool[2];
        protected MyFightEngine.Avatar[] avatars = new MyFightEngine.Avatar[2];

        Texture2D bg_t, bg_f;
        protected Texture2D bg { get { if (bg_f == null) { bg_f = Game1.Instance.Content.Load<Texture2D>("gfx/ui_charSelect_net"); } return bg_f; } }

        protected Matrix projection;
        protected Matrix view;

        public Texture2D custom_1;
        public Texture2D custom_2;

        protected float leaderboardSendTimer;
        protected float timeSendTimer;
        protected int leaderboardsSent;

        protected int h = 200;
        protected float FOV = 22.5f;
        protected Player[] players;
        public NetCustomizeMenu customMenu;

        protected bool theyCustomizing;

        protected string[] movestring_1, movestring_2;

        protected int[] loadAvatar = new int[] { -1, -1 };

        public virtual int myIdx { get { return session_.IsHost ? 0 : 1; } }
        public virtual int theirIdx { get { return session_.IsHost ? 1 : 0; } }
        public MyFightEngine.CharacterType character { get { return characters[myIdx]; } set { characters[myIdx] = value; } }
        public bool picked { get { return pickeds[myIdx]; } set { pickeds[myIdx] = value; } }
        public MyFightEngine.Avatar avatar { get { return avatars[myIdx]; } set { avatars[myIdx] = value; } }
        private int selectedIndex { get { return base.selectedIndex; } set { base.selectedIndex = value; selectedIndices[myIdx] = value; } }

        protected int[] selectedIndices = new int[2];

        protected bool imFinished, theyFinished;

        protected float[] pickTimer = new float[2];

        protected float transTimer = 0;

        private void Quit()
        {
            CloseAnyNetActivity();
            Game1.Menus.replaceChildren(new XboxLiveMenu());
        }

        protected bool exiting = false;

        protected MovieClip m_custom, m_random;
        MovieClips.NetVersusGame nvg;

        public NetCharacterMenu() { }

        public NetCharacterMenu(NetVersusGame nvgame, NetworkSession ns, Player[] p,  MyFightEngine.CharacterType[] c)
        {
            nvg = nvgame;
            Sound.StopMusic(AudioStopOptions.AsAuthored);
            Sound.PlayMusic(Sounds.CharSelectMusic);

            characters = c;
            players = p;

            session_ = ns;

            if (session_.IsHost)
            {
                SendPackets(PacketType.GameInfo);
            }

            SendPackets(PacketType.PlayerInfo);
            
            SendPackets(PacketType.MyLeaderboardInfo);

            LoadGamerPics();

            players[myIdx] = Player;
            players[myIdx].playerNum = myIdx + 1;

            if (p[theirIdx] != null)
            {
                Game1.Log(p[theirIdx].description != null && p[theirIdx].description.IsValid ? "reusing" : "making random");

                if (p[theirIdx].description != null && p[theirIdx].description.IsValid)
                {
                    players[theirIdx] = new Player()
                        {
                            description = p[theirIdx].description, playerNum = theirIdx + 1,
                            netGamer = ns.RemoteGamers[0],
                        };
                }
            }
            else
            {
                players[theirIdx] = new Player()
                {
                    playerNum = theirIdx + 1, netGamer = ns.RemoteGamers[0],
                };
            }

            loadAvatar[myIdx] = 0;
            avatars[0] = MyFightEngine.FightEngine.CreateAvatar(players[0], MyFightEngine.CharacterType.Abe, Vector2.Zero);
            avatars[1] = MyFightEngine.FightEngine.CreateAvatar(players[1], MyFightEngine.CharacterType.Punk, Vector2.Zero);

            UpdateMoveString(0);
            UpdateMoveString(1);

            menuWrapping = false;

            Viewport viewport = Game1.Instance.GraphicsDevice.Viewport;
            float aspectRatio = (float)viewport.Width / (float)Game1.Instance.GraphicsDevice.Viewport.Height;
            projection = Matrix.CreatePerspectiveFieldOfView(
                MathHelper.ToRadians(FOV), aspectRatio,
                1, 10000);
            view = Matrix.CreateLookAt(new Vector3(0, h, 1334.5f), new Vector3(0, h, 0), Vector3.Up);

            int x = 360, y = 210;
            const int space = 58;
            for (MyFightEngine.CharacterType c2 = MyFightEngine.CharacterType.Abe; c2 < MyFightEngine.CharacterType.MAX; c2++)
            {
                Vector2 pos = new Vector2(x, Count * space + y);
                MenuItem mi = new MenuItem(pos, c2.ToString(),
                    delegate
                    {
                        if (selectedIndex == (int)MyFightEngine.CharacterType.Random)
                        {
                            selectedIndex = selectedIndices[myIdx] = MyRandom.Next(9);
                            LoadAvatar(myIdx);
                        }
                        else
                        {
                            selectedIndices[myIdx] = selectedIndex;
                        }
                        
                        avatar.PlayAnimation(MyFightEngine.AnimationType.Win);
                        pickTimer[myIdx] = .5f;
                        selectionMade = true;
                        picked = true;
                        SendPackets(PacketType.SelectedChar);
                        character = (MyFightEngine.CharacterType)selectedIndices[myIdx];
                        Sounds char_sound = Sounds.Ryan + selectedIndices[myIdx];
                        if (char_sound <= Sounds.NewGirl)
                            Sound.Play(char_sound);
                    }, this, FontAlignment.CenterWidth); addChild(mi);
            }

            if (myIdx == 1)
            {
                selectedIndex = 3;
            }
            else
            {
                selectedIndices[theirIdx] = 3;
            }

            m_custom = this[this.Count - 2];
            m_random = this[this.Count - 1];

            back_Func = delegate { };
        }

        protected virtual void LoadGamerPics()
        {
            custom_1 = Game1.Instance.Content.Load<Texture2D>("gfx/portrait_custom");
            custom_2 = Game1.Instance.Content.Load<Texture2D>("gfx/portrait_custom");

            if (Player.gamer != null)
            {
                try
                {
                    Texture2D t;
                    GamerProfile g = Player.gamer.GetProfile();
                    using System.IO.Stream picture = g.GetGamerPicture();
                    t = Texture2D.FromStream(Game1.Instance.GraphicsDevice, picture);
                    if (myIdx == 0)
                    {
                        custom_1 = t;
                    }
                    else
                    {
                        custom_2 = t;
                    }

                    session_.RemoteGamers[0].BeginGetProfile(GetRemotePic, null);
                }
                catch
                {
                    Game1.Log("failed to load gamerpic " + playerNum);
                }
            }
        }

        public void ExitCustomize()
        {
            customMenu = null;
            SendPackets(PacketType.PlayerInfo);
            SendPackets(PacketType.Customizing);
            LoadAvatar(myIdx);
        }

        public void SendCustomizePacket()
        {
            SendPackets(PacketType.PlayerInfo);
        }

        protected virtual void GetRemotePic(IAsyncResult ar)
        {
            if (ar != null && ar.IsCompleted)
            {
                Texture2D tex = Game1.Instance.Content.Load<Texture2D>("gfx/portrait_custom");

                try
                {
                    GamerProfile g = session_.RemoteGamers[0].EndGetProfile(ar);
                    using System.IO.Stream picture = g.GetGamerPicture();
                    tex = Texture2D.FromStream(
                        Game1.Instance.GraphicsDevice, picture);
                }
                catch { }

                if (theirIdx == 0) custom_1 = tex;
                else
                {
                    custom_2 = tex;
                }
            }
        }

        protected void UpdateMoveString(int p)
        {
            movestringIdx[p] = 0;
            if (p == 0)
            {
                movestring_1 = new string[]
                {
                        avatars[0].GetSpecials[0].name.ToUpper(),
                        avatars[0].GetSpecials[0].InputString(true, 1),
                        avatars[0].GetSpecials[1].name.ToUpper(),
                        avatars[0].GetSpecials[1].InputString(true, 1),
                        MyFightEngine.SpecialMove.ultimates[(int)avatars[0].ultimateType].name.ToUpper(),
                        MyFightEngine.SpecialMove.ultimates[(int)avatars[0].ultimateType].InputString(true, 1)
                };
            }
            else
            {
                movestring_2 = new string[]
                {
                        avatars[1].GetSpecials[0].name.ToUpper(),
                        avatars[1].GetSpecials[0].InputString(true, 1),
                        avatars[1].GetSpecials[1].name.ToUpper(),
                        avatars[1].GetSpecials[1].InputString(true, 1),
                        MyFightEngine.SpecialMove.ultimates[(int)avatars[1].ultimateType].name.ToUpper(),
                        MyFightEngine.SpecialMove.ultimates[(int)avatars[1].ultimateType].InputString(true, 1)
                };
            }
        }

        protected virtual void SendPackets(PacketType type)
        {
            LocalNetworkGamer l = session_.LocalGamers[0];
            NetworkGamer r = session_.RemoteGamers[0];

            writer.Write((byte)type);
            switch (type)
            {
                case PacketType.Customizing:
                    if (customMenu != null)
                    {
                        writer.Write(true);
                    }
                    else
                    {
                        writer.Write(false);
                    }
                    break;
                case PacketType.CharSelectTime:
                    writer.Write(timer);
                    break;
                case PacketType.MyLeaderboardInfo:
                    Game1.MainPlayerSettings.leaderboardInfo.Write(writer);
                    break;
                case PacketType.LeaderboardEntry:
                    MyLeaderboardEntry e = Leaderboards.List[leaderboardSendIdx++];
                    e.Write(writer);

                    l.SendData(writer, SendDataOptions.None, r);
                    return;
                case PacketType.GameInfo:
                    writer.Write(MyFightEngine.FightEngine.ROUNDTIMELIMIT);
                    writer.Write(MyFightEngine.FightEngine.NUM_ROUNDS);

                    break;
                case PacketType.PlayerInfo:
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
                case PacketType.Character:
                case PacketType.SelectedChar:
                    writer.Write(selectedIndices[myIdx]);
                    break;
            }

            l.SendData(writer, SendDataOptions.ReliableInOrder, r);
        }

        protected virtual void ProcessPackets(GameTime gameTime, NetworkGamer sender, LocalNetworkGamer local, PacketReader reader)
        {
            PacketType type = (PacketType)reader.ReadByte();

            switch (type)
            {
                case PacketType.DoneCharSelect:
                    theyFinished = true;
                    break;
                case PacketType.CharSelectTime:
                    timer = reader.ReadSingle();
                    break;
                case PacketType.Customizing:
                    theyCustomizing = reader.ReadBoolean();
                    break;
                case PacketType.MyLeaderboardInfo:
                    nvg.theirLeaderInfo = MyLeaderboardEntry.Read(reader);
                    break;
                case PacketType.LeaderboardEntry:
                    {
                        MyLeaderboardEntry e = MyLeaderboardEntry.Read(reader);
                        if (e.gamertag != Game1.Player.Gamertag)
                            Leaderboards.AddUser(e);
                    }
                    break;
                case PacketType.GameInfo:
                    MyFightEngine.FightEngine.ROUNDTIMELIMIT = reader.ReadBoolean();
                    MyFightEngine.FightEngine.NUM_ROUNDS = reader.ReadInt32();

                    break;
                case PacketType.PlayerInfo:
                    int l = reader.ReadInt32();
                    byte[] data = reader.ReadBytes(l);
                    players[theirIdx].description = new AvatarDescription(data);
                    if (!players[theirIdx].description.IsValid && !NetworkComponent2.fightingPC)
                    {
                        players[theirIdx].description = AvatarDescription.CreateRandom();
                    }
                    players[theirIdx].autoBlock = false;
                    players[theirIdx].specialA = reader.ReadInt32();
                    players[theirIdx].specialB = reader.ReadInt32();
                    players[theirIdx].ultimate = reader.ReadInt32();
                    players[theirIdx].moveSet = (MyFightEngine.CharacterType)reader.ReadByte();
                    players[theirIdx].LP = reader.ReadInt32();
                    players[theirIdx].HP = reader.ReadInt32();
                    players[theirIdx].LK = reader.ReadInt32();
                    players[theirIdx].HK = reader.ReadInt32();
                    LoadAvatar(theirIdx);
                    break;
                case PacketType.Character:
                    SetCharacter(theirIdx, reader.ReadInt32());
                    break;
                case PacketType.SelectedChar:
                    PickCharacter(theirIdx, reader.ReadInt32());
                    break;
            }
        }

        protected void SetCharacter(int p_idx, int c_idx)
        {
            selectedIndices[p_idx] = c_idx;
            LoadAvatar(p_idx);
        }
        protected virtual void PickCharacter(int p_idx, int c_idx)
        {
            Sound.Play(Sounds.LightHit);
            SetCharacter(p_idx, c_idx);
            pickeds[theirIdx] = true;
            avatars[p_idx].PlayAnimation(MyFightEngine.AnimationType.Win);
            pickTimer[p_idx] = .5f;
            characters[p_idx] = (MyFightEngine.CharacterType)selectedIndices[p_idx]; 

            Sounds char_sound = Sounds.Ryan + selectedIndices[p_idx];
            if (char_sound <= Sounds.NewGirl)
                Sound.Play(char_sound);
        }

        public void Dispose()
        {
            for (int i = 0; i < avatars.Length; i++)
            {
                avatars[i].xboxAvatar.UnloadAvatar();
                avatars[i] = null;
            }
        }

        protected void LoadAvatar(int idx)
        {
            if (avatars[idx] != null)
            {
                avatars[idx].xboxAvatar.UnloadAvatar();
                avatars[idx] = null;
            }

            avatars[idx] = MyFightEngine.FightEngine.CreateAvatar(players[idx], (MyFightEngine.CharacterType)selectedIndices[idx], Vector2.Zero);

            loadAvatar[idx] = selectedIndices[idx];
            UpdateMoveString(idx);
        }

        public bool ReadyToBegin { get { return readyToBegin; } }

        protected float readyTimer = 0;
        protected bool readyToBegin = false;

        public virtual void CheckIfReady(GameTime gameTime)
        {
            int ready = 0;
            foreach (bool p in pickeds)
            {
                if (p) ready++;
            }

            if (ready == 2)
            {
                if (!imFinished && picked)
                {
                    SendPackets(PacketType.DoneCharSelect);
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
            if (skipUpdate)
            {
                base.Update(gameTime); return;
            }

            timeSendTimer += (float)gameTime.ElapsedGameTime.TotalSeconds;
            if (session_.IsHost && timeSendTimer > 5)
            {
                SendPackets(PacketType.CharSelectTime);
                timeSendTimer = 0;
            }

            for (int i = 0; i < movestringIdx.Length; i++)
            {
                movestringIdx[i] += (float)gameTime.ElapsedGameTime.TotalSeconds / 2;

                if (players[myIdx].NewPress(MyInput.Input.Y))
                {
                    movestringIdx[i] = (int)movestringIdx[i] + 1;
                }

                if (movestringIdx[i] > 6)
                {
                    movestringIdx[i] -= 6;
                }
            }

            timer -= (float)gameTime.ElapsedGameTime.TotalSeconds;
            if (timer <= 0 && !picked)
            {
                if (customMenu != null)
                {
                    ExitCustomize();
                }
                Game1.Player.Input.buttons[MyInput.Input.A] = true;
                Game1.Player.PrevInput.buttons[MyInput.Input.A] = false;
            }

            if (leaderboardSendTimer <= LEADERBOARDSENDRATE)
            {
                leaderboardSendTimer += (float)gameTime.ElapsedGameTime.TotalSeconds;
            }
            else
            {
                if (leaderboardsSent < Leaderboards.List.Count)
                {
                    if (leaderboardSendIdx >= Leaderboards.List.Count)
                    {
                        leaderboardSendIdx = 0;
                    }
                    SendPackets(PacketType.LeaderboardEntry);
                    leaderboardsSent++;
                }
                leaderboardSendTimer = 0;
            }

            while (session_.LocalGamers[0].IsDataAvailable)
            {
                NetworkGamer sender = null;

                if (reader.BaseStream != null)
                {
                    session_.LocalGamers[0].ReceiveData(reader, out sender);
                }
                
                ProcessPackets(gameTime, sender, session_.LocalGamers[0], reader);
            }

            if (customMenu != null)
            {
                customMenu.Update(gameTime);
                UpdateAvatars(gameTime);
                return;
            }
            CheckIfReady(gameTime);

            //update pick timer
            for (int i = 0; i < 2; i++)
            {
                pickTimer[i] -= (float)gameTime.ElapsedGameTime.TotalSeconds;
            }

            for (int i = 0; i < 2; i++)
            {
                if (loadAvatar[i] != selectedIndices[i])
                {
                    if (i == myIdx)
                    {
                        SendPackets(PacketType.Character);
                    }
                    LoadAvatar(i);
                }
            }
            
            if (exiting)
            {
                transTimer -= (float)gameTime.ElapsedGameTime.TotalSeconds;
            }
            else
            {
                transTimer += (float)gameTime.ElapsedGameTime.TotalSeconds;
            }
            
            if (transTimer < 0 && exiting)
            {

                foreach (Menu m in Game1.Menus)
                {
                    if (m is VSCharacterMenu)
                        ((VSCharacterMenu)m).Dispose();
                }

                Game1.Menus.Clear();

                MainMenu mm = new MainMenu();
                Game1.Menus.addChild(mm);

                mm.transOn = true;
                mm.timer = .5f;
            }

            UpdateAvatars(gameTime);

            MyInput.Input input = playerNum == 1 ? Game1.Player.Input : Game1.Player2.Input;
            MyInput.Input prevInput = playerNum == 1 ? Game1.Player.PrevInput : Game1.Player2.PrevInput;


            if (!selectionMade && SelectedItem == m_custom
                && !prevInput.buttons[MyInput.Input.X] && input.buttons[MyInput.Input.X])
            {
                customMenu = new NetCustomizeMenu(this, myIdx, players);

                SendPackets(PacketType.Customizing);
            }

            if (transTimer > 1)
            {
                if (currDelay == 0 && !selectionMade)
                {
                    bool moved = false;
                    if (Player.Input.buttons[MyInput.Input.LEFT] && !Player.PrevInput.buttons[MyInput.Input.LEFT])
                    {
                        if (selectedIndex % 4 != 0)
                            selectedIndex--;
                        moved = true;
                    }
                    if (Player.Input.buttons[MyInput.Input.RIGHT] && !Player.PrevInput.buttons[MyInput.Input.RIGHT])
                    {
                        moved = true;
                        if ((selectedIndex + 1) % 4 != 0 && selectedIndex < 9)
                            selectedIndex++;
                    }
                    if (Player.Input.buttons[MyInput.Input.DOWN] && !Player.PrevInput.buttons[MyInput.Input.DOWN])
                    {
                        moved = true;
                        if (selectedIndex < 8)
                        {
                            if (selectedIndex == 5)
                                selectedIndex += 3;
                            else
                                selectedIndex += 4;
                            if (selectedIndex >= Count)
                                selectedIndex = Count - 1;
                        }
                    }
                    if (Player.Input.buttons[MyInput.Input.UP] && !Player.PrevInput.buttons[MyInput.Input.UP])
                    {
                        moved = true;
                        if (selectedIndex >= 4)
                        {
                            if (selectedIndex >= 8)
                                selectedIndex -= 3;
                            else
                                selectedIndex -= 4;
                            if (selectedIndex < 0) selectedIndex = Count + selectedIndex;
                        }
                    }

                    if (moved)
                    {
                        Sound.Play(Sounds.WooshLight);
                    }

                    currDelay = repeatDelay--;
                    if (repeatDelay < 1) repeatDelay = 1;
                    if (!moved)
                    {
                        currDelay = 0;
                        repeatDelay = INIT_REPEATDELAY;
                    }
                }

                flicker++;
                base.Update(gameTime);
            }

            selectedIndices[myIdx] = selectedIndex;
        }

        protected void UpdateAvatars(GameTime gameTime)
        {
            for (int i = 0; i < 2; i++)
            {
                MyFightEngine.Avatar a = avatars[i];
                if (a == null)
                    continue;

                a.UpdateAnim(gameTime);

                a._position.X = i == 0 ? -300 : 300;
                a._position.Y = -55f;

                a.xboxAvatar.Update(gameTime);
            }
        }

        static protected int flicker = 0;

        private void DrawAvatars()
        {
            for (int i = 0; i < 2; i++)
            {
                MyFightEngine.Avatar a = avatars[i];
                if (a == null || a.xboxAvatar == null || selectedIndices[i] == (int)MyFightEngine.CharacterType.Random)
                    continue;

                a.xboxAvatar.DrawCharSelect(view, projection, i == 0 || a.AnimationType == MyFightEngine.AnimationType.Win? 1 : -1);
            }
        }

        public override void Render(Vector2 offs)
        {
            MovieClip.SpriteBatch.Draw(bg, Vector2.Zero, Color.White);
            MovieClip.SpriteBatch.End();

            Game1.Instance.GraphicsDevice.Clear(ClearOptions.DepthBuffer, Color.CornflowerBlue, 1.0f, 0);

            DrawAvatars();

            Vector2[] p = new Vector2[2];
            for (int i = 0; i < 2; i++)
            {
                p[i] = new Vector2(341 + (selectedIndices[i] % 4) * 153, 125 + 176 * (selectedIndices[i] / 4));
                if (selectedIndices[i] >= 8)
                {
                    p[i].X += 153;
                }
            }

            MovieClip.SpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);

            bool d = flicker / 5 % 2 == 0;

            if (timer > 0)
            {
                MovieClip.MyDrawString(Game1.pixelFontBig, timer.ToString("##"), new Vector2(640, 80), FontAlignment.Center, timer > 5 ? Color.White : d ? Color.Yellow : Color.Orange);
            }

            MovieClip.SpriteBatch.Draw(Game1.pixel, new Rectangle(494, 477, 138, 138), new Color(64, 64, 64));
            MovieClip.SpriteBatch.Draw(Game1.pixel, new Rectangle(494, 477, 138 - (2 + 52), 138 - (2 + 52)), Color.Black);
            MovieClip.SpriteBatch.Draw(Game1.pixel, new Rectangle(494 + (2 + 52), 477 + (2 + 52), 88, 88), Color.Black);

            if (custom_1 != null)
                MovieClip.SpriteBatch.Draw(custom_1, new Rectangle(494, 477, 80, 80), Color.White);
            else
                MovieClip.SpriteBatch.Draw(bg, new Rectangle(494, 477, 80, 80), new Rectangle(506, 477, 138, 138), Color.White);

            MovieClip.SpriteBatch.Draw(Game1.pixel, new Rectangle(494 + (2 + 52), 477 + (2 + 52), 88, 88), Color.Black);

            if (custom_2 != null)
                MovieClip.SpriteBatch.Draw(custom_2, new Rectangle(552, 535, 80, 80), Color.White);
            else
                MovieClip.SpriteBatch.Draw(bg, new Rectangle(552, 535, 80, 80), new Rectangle(494, 477, 138, 138), Color.White);


            MovieClip.MyDrawString(Game1.pixelFontSml, "\x0088 SELECT \x008B BACK", new Vector2(640, 623), FontAlignment.CenterWidth, Color.White);
            if (SelectedItem == m_custom)
            {
                MovieClip.MyDrawString(Game1.pixelFontSml, "\x008A" + " CUSTOMIZE", new Vector2(myIdx == 0 ? 140 : 900, 623), FontAlignment.Left, Color.White);
            }

            for (int i = 0; i < 2; i++)
            {
                bool d1 = flicker / 5 % 2 == 0;
                Vector2 pos = p[i];
                if (pickTimer[i] > 0)
                {
                    MovieClip.SpriteBatch.Draw(Game1.pixel, new Rectangle((int)pos.X, (int)pos.Y, 138, 138), d1 ? Color.White : Color.Transparent);
                }
                d1 = flicker / 10 % 2 == 0;
                if (i == 0)
                {
                    MovieClip.SpriteBatch.Draw(bg, pos, new Rectangle(4, 724, 138, 138), d1 && !pickeds[i] ? Color.Blue : Color.Cyan);
                }
                else
                {
                    MovieClip.SpriteBatch.Draw(bg, pos, new Rectangle(150, 724, 138, 138), d1 && !pickeds[i] ? Color.Red : Color.LightPink);
                }

                MovieClip.DrawRoundedRectangle(new Rectangle(i == 0 ? 40 : 800, 545, 440, 80), .5f);
            }

            if ((movestring_1 != null) && (movestringIdx[0] < 6) && (movestringIdx[0] >= 0))
            {
                MovieClip.MyDrawString(Game1.pixelFontSml,
                    movestring_1[(int)movestringIdx[0]],
                    new Vector2(260, 585), FontAlignment.CenterWidth, Color.Yellow);
            }

            if ((movestring_2 != null) && (movestringIdx[1] < 6) && (movestringIdx[1] >= 0))
            {
                MovieClip.MyDrawString(Game1.pixelFontSml,
                    movestring_2[(int)movestringIdx[1]],
                    new Vector2(1015, 585), FontAlignment.CenterWidth, Color.Yellow);
            }


            MovieClip.MyDrawString(Game1.pixelFontBig, MyFightEngine.FightEngine.CharacterName((MyFightEngine.CharacterType)selectedIndices[0], players[0]),
                new Vector2(260, 535), FontAlignment.CenterWidth, Color.White);

            MovieClip.MyDrawString(Game1.pixelFontBig, MyFightEngine.FightEngine.CharacterName((MyFightEngine.CharacterType)selectedIndices[1], players[1]),
                new Vector2(1015, 535), FontAlignment.CenterWidth, Color.White);

            if (transTimer <= 1)
            {
                float alpha = MathHelper.Clamp((.5f - transTimer) / .5f, 0, 1);
                MovieClip.SpriteBatch.Draw(Game1.pixel, new Rectangle(0, 0, 1280, 720), new Color(0, 0, 0, alpha));
            }

            if (theyCustomizing)
            {
                Rectangle r = (theirIdx == 0) ? new Rectangle(100, 290, 300, 100) : new Rectangle(875, 290, 300, 100);

                MovieClip.DrawRoundedRectangle(r, .8f);
                MovieClip.MyDrawString(Game1.pixelFontSml, "CUSTOMIZING...",
                    theirIdx == 0 ? new Vector2(250, 320) : new Vector2(1025, 320), FontAlignment.CenterWidth, Color.Yellow);
            }

            if (customMenu != null)
            {
                customMenu.Render(offs);
            }
        }
    }
}
#endif
