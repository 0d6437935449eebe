/*
 * Runs the versus-mode character select, where one instance of this menu per player sits side by
 * side in Game1.Menus. AddVSMenu builds the screen, and each instance then moves its own cursor
 * over a grid of character items, shows a 3D avatar preview and cycles through that character's
 * move list. The instances share static state: gamer portraits, a blink counter and a fade flag.
 * Each frame, Update in every instance calls CheckIfReady, which starts VersusGame once both menus
 * have picked and a short delay has passed. Backing out unpicked fades to black and returns to
 * MainMenu.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO.IsolatedStorage;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using MyFightEngine;
using MyInput;
using MovieClips;
using AvatarFighter;

namespace Menus
{
    public class VSCharacterMenu : Menu, IDisposable
    {
        /// <summary>
        /// Camera height for the preview, used both as the eye height and as the look-at height so
        /// the camera looks straight ahead.
        /// </summary>
        private int h = 200;
        private float FOV = 22.5f;
        /// <summary>
        /// Index the current avatar was built for; Update rebuilds the avatar whenever this differs
        /// from selectedIndex.
        /// </summary>
        private int loadAvatar = -1;
        /// <summary>
        /// Loads the trial or full background lazily and caches each in its own field, so the
        /// returned texture follows Game1.isTrial even if it changes.
        /// </summary>
        private Texture2D bg { 
            get {
                if (Game1.isTrial && bg_t == null) {
                    bg_t = Game1.Instance.Content.Load<Texture2D>("gfx/ui_charSelect_trial");
                }
                if (!Game1.isTrial && bg_f == null) {
                    bg_f = Game1.Instance.Content.Load<Texture2D>("gfx/ui_charSelect");
                }
                if (Game1.isTrial) {
                    return bg_t;
                }
                return bg_f;
            }
        }
        private Texture2D bg_t;
        private Texture2D bg_f;
        public CharacterType character;
        private bool picked;
        private float timer;
        private float transTimer;
        private bool exiting = false;
        private Avatar avatar;
        MovieClip m_custom;
        MovieClip m_random;
        Matrix projection;
        Matrix view;
        /// <summary>
        /// Static so that player 1's instance, which draws both portrait frames, can reach player
        /// 2's picture too.
        /// </summary>
        public static Texture2D custom_1;
        public static Texture2D custom_2;
        /// <summary>
        /// AddVSMenu resets this to false, so only the first menu built afterwards fades in from
        /// transTimer 0; later instances start at 1 and skip the fade.
        /// </summary>
        public static bool secondVSMenu = false;
        /// <summary>
        /// Grows only while both players have picked; once above zero the back button is ignored.
        /// </summary>
        private float readyTimer;

        public VSCharacterMenu(int p)
        {
            playerNum = p;
            LoadGamerPics();

            CharacterType c;
            if (secondVSMenu)
            {
                this.transTimer = 1f;
            }
            secondVSMenu = true;

            // The item index is cast straight to CharacterType elsewhere, so Abe is taken as index
            // 0. For player 2, selectedIndex becomes 3 below, and the first Update sees 0 != 3 and
            // reloads.
            loadAvatar = 0;
            avatar = MyFightEngine.FightEngine.CreateAvatar(Player, CharacterType.Abe, Vector2.Zero);
            UpdateMoveString();

            this.menuWrapping = false;
            Viewport v = Game1.Instance.GraphicsDevice.Viewport;
            float aspect = (float)v.Width / (float)Game1.Instance.GraphicsDevice.Viewport.Height;
            projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(FOV),
                                             aspect, 1.0f, 10000.0f);
            // The eye sits at z = 360 / ToRadians(11.25) + 500, about 1833 + 500 = 2333, at height
            // h, looking down -Z at the same height.
            view = Matrix.CreateLookAt(new Vector3(0, h, ((720f / 2f) / MathHelper.ToRadians(FOV / 2f)) + 500f), new Vector3(0, h, 0), Vector3.Up);

            int xpos = 360;
            int ypos = 210;
            int inc = 58;

            for (c = CharacterType.Abe; c < CharacterType.MAX; c++) {
                // One handler serves every item and reads selectedIndex when it fires, not the
                // loop variable. Random replaces selectedIndex with a concrete character and
                // reloads the avatar at once, so the win animation plays on the chosen character.
                MenuItem m = new MenuItem(new Vector2(xpos, (Count * inc) + ypos), c.ToString(), delegate() {
                    if (selectedIndex == (int)CharacterType.Random)
                    {//pick random
                        if (Game1.isTrial)
                        {
                            int idx = MyRandom.Next(CharacterMenu.TRIAL_CHARS.Length);
                            selectedIndex = (int)CharacterMenu.TRIAL_CHARS[idx];
                            LoadAvatar();
                        }
                        else
                        {
                            selectedIndex = MyRandom.Next(9);
                            LoadAvatar();
                        }
                    }
                    else if (CharacterMenu.LockedCharacter(selectedIndex))
                    {
                        MainMenu.BuyMenu(playerNum);
                        return;
                    }
                    avatar.PlayAnimation(AnimationType.Win);
                    // Starts the 0.5 second white flash over the portrait in Render.
                    pickTimer = 0.5f;
                    selectionMade = true;
                    picked = true;
                    character = (CharacterType)selectedIndex;
                    // Voice clips run in character order from Sounds.Ryan; an index that lands
                    // past Sounds.NewGirl plays nothing.
                    Sounds s = Sounds.Ryan + selectedIndex;
                    if (s <= Sounds.NewGirl) { Sound.Play(s); }
                }, this, FontAlignment.CenterWidth);
                this.addChild(m);
            }

            if (playerNum == 2)
            {
                selectedIndex = 3;
            }

            // The last two items are customize and random; the selected item is compared to these
            // by reference.
            m_custom = this[this.Count - 2];
            m_random = this[this.Count - 1];

            // If a pick is held, back undoes it and returns the avatar to idle. Otherwise back
            // starts the exit fade from transTimer 1, which Update counts down to the return to
            // MainMenu.
            back_Func = delegate()
            {
                if (readyTimer > 0)
                    return;
                if (picked)
                {
                    avatar.PlayAnimation(avatar.stats.idle);
                    selectionMade = picked = false;
                }
                else
                {
                    exiting = true;
                    transTimer = 1f;
                }
            };
        }

        string[] movestring;
        float movestringIdx;
        /// <summary>
        /// Fills six entries, a name then its input string, for the first two specials and then the
        /// ultimate. It also resets the cycle to the first name for the new avatar.
        /// </summary>
        void UpdateMoveString()
        {
            movestringIdx = 0;
            movestring = new string[6]{
                avatar.GetSpecials[0].name.ToUpper(),
                avatar.GetSpecials[0].InputString(true, 1),
                avatar.GetSpecials[1].name.ToUpper(),
                avatar.GetSpecials[1].InputString(true, 1),
                SpecialMove.ultimates[(int)avatar.ultimateType].name.ToUpper(),
                SpecialMove.ultimates[(int)avatar.ultimateType].InputString(true, 1)
                };
        }

        private void LoadGamerPics()
        {
            // The default portrait is loaded first, so the slot still has a picture if the gamer
            // picture cannot be read.
            if (playerNum == 1)
            {
                custom_1 = Game1.Instance.Content.Load<Texture2D>("gfx/portrait_custom");
            }
            else
            {
                custom_2 = Game1.Instance.Content.Load<Texture2D>("gfx/portrait_custom");
            }

            if (Player.gamer != null)
            {
                try
                {
                    Texture2D t;
                    GamerProfile p = Player.gamer.GetProfile();
                    using System.IO.Stream pic = p.GetGamerPicture();
                    t = Texture2D.FromStream(Game1.Instance.GraphicsDevice, pic);
                    if (playerNum == 1)
                    {
                        custom_1 = t;
                    }
                    else
                    {
                        custom_2 = t;
                    }
                }
                catch
                {
                    Game1.Log("failed to load gamerpic " + playerNum);
                }
            }
        }

        /// <summary>
        /// Unloads the avatar model. CheckIfReady and the exit path call this on every versus menu
        /// before clearing the menu list.
        /// </summary>
        public void Dispose()
        {
            if (avatar != null)
            {
                avatar.xboxAvatar.UnloadAvatar();
                avatar = null;
            }
        }

        /// <summary>
        /// Unloads the old avatar before creating the new one, then records loadAvatar so Update
        /// stops asking for a reload.
        /// </summary>
        private void LoadAvatar()
        {
            if (avatar != null)
            {
                avatar.xboxAvatar.UnloadAvatar();
                avatar = null;
            }
            avatar = MyFightEngine.FightEngine.CreateAvatar(Player, (CharacterType)selectedIndex, Vector2.Zero);
            UpdateMoveString();
            loadAvatar = selectedIndex;
        }

        /// <summary>
        /// Player 1's menu is added first and so sits at Menus[0], with player 2 or the join menu
        /// at Menus[1]. The customize menu and the on-screen prompt rely on that order.
        /// </summary>
        public static void AddVSMenu()
        {
            Sound.StopMusic();
            Sound.PlayMusic(Sounds.CharSelectMusic);
            secondVSMenu = false;
            Game1.Menus.Clear();
            Game1.Menus.addChild(new VSCharacterMenu(1));
            if (Game1.Player2 == null)
            {
                Game1.Menus.addChild(new P2JoinMenu());
            }
            else
            {
                Game1.Menus.addChild(new VSCharacterMenu(2));
            }
        }

        /// <summary>
        /// Scans every menu for picks. Both instances run this each frame and each adds to its own
        /// readyTimer, so the screen ends in whichever instance first passes 1.5 seconds. A side
        /// with no versus menu defaults to Abe.
        /// </summary>
        public void CheckIfReady(GameTime gameTime)
        {
            CharacterType p1char = CharacterType.Abe;
            CharacterType p2char = CharacterType.Abe;
            int picks = 0;
            foreach (Menu m in Game1.Menus)
            {
                if (m is VSCharacterMenu)
                {
                    var c = m as VSCharacterMenu;
                    if (c.picked)
                    {
                        picks++;
                    }
                    if (c.playerNum == 1)
                    {
                        p1char = c.character;
                    }
                    if (c.playerNum == 2)
                    {
                        p2char = c.character;
                    }
                }
            }
            if (picks == 2)
            {
                if (readyTimer > 1.5f)
                {
                    //end
                    foreach (Menu m in Game1.Menus)
                    {
                        if (m is VSCharacterMenu)
                        {
                            var c = m as VSCharacterMenu;
                            c.Dispose();
                        }
                    }
                    Game1.Menus.Clear();
                    Game1.Scene.replaceChildren(new VersusGame(p1char, p2char));
                }
                else
                {
                    readyTimer += (float)gameTime.ElapsedGameTime.TotalSeconds;
                }
            }
        }

        private void ExitCustomize()
        {
            LoadAvatar();
        }

        public override void Update(GameTime gameTime)
        {
            // Advances half an entry per second, so each move string shows for two seconds. Y
            // jumps to the next whole entry, for example 2.7 becomes 3.
            movestringIdx += (float)gameTime.ElapsedGameTime.TotalSeconds / 2f;
            if (Player.NewPress(Input.Y))
            {
                movestringIdx = (int)movestringIdx + 1;
            }
            // Wraps back into the 0 to 6 range, for example 6.2 becomes 0.2.
            if (movestringIdx > 6)
            {
                movestringIdx -= 6;
            }

            //update custom_1, custom_2
            if (custom_1 == null && Player.gamer != null)
            {
                if (this.playerNum == 1)
                {
                    LoadGamerPics();
                }
            }
            if (custom_2 == null && Player.gamer != null)
            {
                if (this.playerNum == 2)
                {
                    LoadGamerPics();
                }
            }
            // Runs before this frame's input is handled, so a pick made below is counted on the
            // next frame.
            CheckIfReady(gameTime);
            pickTimer -= (float)gameTime.ElapsedGameTime.TotalSeconds;
            if (loadAvatar != selectedIndex)
            {
                LoadAvatar();
            }
            if (exiting)
            {
                transTimer -= (float)gameTime.ElapsedGameTime.TotalSeconds;
            }
            else
            {
                transTimer += (float)gameTime.ElapsedGameTime.TotalSeconds;
            }
            // Once the exit fade has run below zero, every versus menu is disposed and replaced by
            // a main menu that starts its own transition.
            if (transTimer < 0f && exiting)
            {
                Sound.StopMusic();
                foreach (Menu m in Game1.Menus)
                {
                    if (m is VSCharacterMenu)
                    {
                        var c = m as VSCharacterMenu;
                        c.Dispose();
                    }
                }
                Game1.Menus.Clear();
                MainMenu mm = new MainMenu();
                Game1.Menus.addChild(mm);
                mm.transOn = true;
                mm.timer = 0.5f;
            }

            if (avatar != null)
            {
                avatar.UpdateAnim(gameTime);
                // Player 1's avatar stands at x -300 and player 2's at +300, at a fixed height.
                avatar._position.X = this.playerNum == 1 ? -300 : 300;
                avatar._position.Y = -55;
                avatar.xboxAvatar.Update(gameTime);
            }
            // Uses the Game1 player objects directly, so player 2's instance needs Game1.Player2
            // to exist.
            Input input = playerNum == 1 ? Game1.Player.Input : Game1.Player2.Input;
            Input prevInput = playerNum == 1 ? Game1.Player.PrevInput : Game1.Player2.PrevInput;
            // Pressing X on the customize item opens CustomizeMenu over both versus menus. On exit
            // it rebuilds the avatar so the changes show.
            if (!selectionMade && SelectedItem == m_custom)
            {
                if (!prevInput.buttons[Input.X] && input.buttons[Input.X])
                {
                    List<MovieClip> stuff = new List<MovieClip>();
                    stuff.Add(Game1.Menus[0]);
                    stuff.Add(Game1.Menus[1]);
                    CustomizeMenu cm = new CustomizeMenu(stuff, playerNum);
                    Game1.Menus.addChild(cm);
                    cm.onExit = new EXEC_FUNC(ExitCustomize);
                }
            }
            //correct for strange menu layout
            //this hurt.
            if (transTimer > 1f)
            {
                if (currDelay == 0 && !selectionMade)
                {
                    bool movemenu = false;
                    if (Player.Input.buttons[Input.LEFT] && !Player.PrevInput.buttons[Input.LEFT])
                    {
                        // Left stops at the first column of each row, including index 8.
                        if (selectedIndex % 4 != 0)
                        {
                            selectedIndex--;
                        }
                        movemenu = true;
                    }
                    if (Player.Input.buttons[Input.RIGHT] && !Player.PrevInput.buttons[Input.RIGHT])
                    {
                        movemenu = true;
                        // Right stops at the last column and at index 9.
                        if ((selectedIndex + 1) % 4 != 0 && selectedIndex < 9)
                        {
                            selectedIndex++;
                        }
                    }
                    if (Player.Input.buttons[Input.DOWN] && !Player.PrevInput.buttons[Input.DOWN])
                    {
                        movemenu = true;
                        // Down from 5 goes to 8, directly below it, and other cells move by 4. For
                        // example, 6 becomes 10, which is clamped to the last item.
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
                            if (selectedIndex >= this.Count)
                            {
                                selectedIndex = this.Count - 1;
                            }
                        }
                    }
                    if (Player.Input.buttons[Input.UP] && !Player.PrevInput.buttons[Input.UP])
                    {
                        movemenu = true;
                        if (selectedIndex >= 4)
                        {
                            // Up from 8 or 9 goes back 3 to 5 or 6, the cells above them.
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
                                selectedIndex = this.Count + selectedIndex;
                            }
                        }
                    }

                    if (movemenu)
                    {
                        Sound.Play(Sounds.WooshLight);
                    }
                    // After a moving frame, currDelay takes the current repeatDelay and
                    // repeatDelay shrinks by one, down to a minimum of 1. A frame without movement
                    // resets both.
                    currDelay = repeatDelay--;
                    if (repeatDelay < 1)
                        repeatDelay = 1;

                    if (!movemenu)
                    {
                        currDelay = 0;
                        repeatDelay = INIT_REPEATDELAY;
                    }
                }
                // Only player 1 advances the shared blink counter, so it counts once per frame
                // rather than once per instance.
                if (playerNum == 1) { flicker++; }
                base.Update(gameTime);
            }
            drewBG = false;
        }

        static bool drewBG = false;
        static int flicker;
        float pickTimer;
        public override void Render(Vector2 offs)
        {
            // Only player 1 draws the shared background, so it is not drawn over player 2's half.
            if (playerNum == 1)
            {
                drewBG = true;
                SpriteBatch.Draw(bg, Vector2.Zero, Color.White);
            }
            // Ends the 2D batch and clears depth, so the 3D avatar draws over the background
            // without stale depth values.
            SpriteBatch.End();
            
            // Clear the depth buffer
            Game1.Instance.GraphicsDevice.Clear(ClearOptions.DepthBuffer, Color.CornflowerBlue, 1, 0);

            // No avatar is shown while the random item is selected. Player 2's model is mirrored
            // with -1, except during the win animation.
            if (avatar != null && avatar.xboxAvatar != null && selectedIndex != (int)CharacterType.Random)
            {
                avatar.xboxAvatar.DrawCharSelect(view, projection, this.playerNum == 1 || avatar.AnimationType == AnimationType.Win ? 1 : -1);
            }
            // Maps the index onto the grid, 153 pixels per column and 176 per row. For example,
            // index 6 gives (647, 301), and index 9 gives (494 + 153, 477) = (647, 477).
            Vector2 portraitPos = new Vector2(341 + (selectedIndex % 4) * 153, 125 + (176 * (selectedIndex / 4)));
            if (selectedIndex >= 8)
            {
                portraitPos.X += 153;
            }

            SpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);
            // Player 1's instance draws both gamer-picture frames at the bottom centre. It uses a
            // region of the background when a picture is missing.
            if (playerNum == 1)
            {
                SpriteBatch.Draw(Game1.pixel, new Rectangle(494, 477, 138, 138), new Color(64, 64, 64));
                SpriteBatch.Draw(Game1.pixel, new Rectangle(494, 477, 84, 84), Color.Black);
                
                SpriteBatch.Draw(Game1.pixel, new Rectangle(548, 531, 88, 88), Color.Black);

                if (custom_1 != null)
                {
                    SpriteBatch.Draw(custom_1, new Rectangle(494, 477, 80, 80), Color.White);
                }
                else
                {
                    SpriteBatch.Draw(bg, new Rectangle(494, 477, 80, 80), new Rectangle(506, 477, 138, 138), Color.White);
                }

                SpriteBatch.Draw(Game1.pixel, new Rectangle(548, 531, 88, 88), Color.Black);

                if (custom_2 != null)
                {
                    SpriteBatch.Draw(custom_2, new Rectangle(552, 535, 80, 80), Color.White);
                }
                else
                {
                    SpriteBatch.Draw(bg, new Rectangle(552, 535, 80, 80), new Rectangle(494, 477, 138, 138), Color.White);
                }
            }
            // Only the menu at Menus[0] draws the shared prompt, so it appears once.
            if (Game1.Menus[0] == this)
            {
                MyDrawString(Game1.pixelFontSml, '\u0088' + " SELECT " + '\u008B' + " BACK", new Vector2(640, 623), FontAlignment.CenterWidth, Color.White);
            }
            if (SelectedItem == m_custom)
            {
                MyDrawString(Game1.pixelFontSml, '\u008A' + " CUSTOMIZE", new Vector2(this.playerNum == 1 ? 140 : 900, 623), FontAlignment.Left, Color.White);
            }
            //portraits
            bool draw = ((flicker / 5) % 2) == 0;
            
            if (pickTimer > 0)
            {
                SpriteBatch.Draw(Game1.pixel, new Rectangle((int)portraitPos.X, (int)portraitPos.Y, 138, 138), draw ? Color.White : Color.Transparent);
            }
            // The cursor blinks every 10 counts until a pick is made, then stays in the lighter
            // player colour.
            draw = ((flicker / 10) % 2) == 0;
            if (playerNum == 1)
            {
                SpriteBatch.Draw(bg, portraitPos, new Rectangle(4, 724, 138, 138), draw && !picked ? Color.Blue : Color.Cyan);
            }
            else
            {
                SpriteBatch.Draw(bg, portraitPos, new Rectangle(150, 724, 138, 138), draw && !picked ? Color.Red : Color.LightPink);
            }

            //name, movename
            DrawRoundedRectangle(new Rectangle(this.playerNum == 1 ? 40 : 800, 545, 440, 80), 0.5f);

            MyDrawString(Game1.pixelFontBig, FightEngine.CharacterName((CharacterType)selectedIndex, Player), new Vector2(this.playerNum == 1 ? 260 : 1015, 535), FontAlignment.CenterWidth, Color.White);
            if (movestring != null)
            {
                // Values outside 0 to 6, such as a stray 6.0 before wrapping, draw no move string
                // that frame.
                if (movestringIdx < 6 && movestringIdx >= 0)
                {
                    MyDrawString(Game1.pixelFontSml, movestring[(int)movestringIdx], new Vector2(this.playerNum == 1 ? 260 : 1015, 585), FontAlignment.CenterWidth, Color.Yellow);
                }
            }

            //fade in
            if (transTimer <= 1f)
            {
                // The overlay alpha is (0.5 - t) / 0.5, clamped. At t = 0 it is fully black, at
                // 0.25 half black, and from 0.5 clear. The exit countdown from 1 to 0 therefore
                // darkens only during its last half second.
                float m = MathHelper.Clamp((0.5f - (transTimer)) / 0.5f, 0f, 1f);
                SpriteBatch.Draw(Game1.pixel, new Rectangle(0, 0, 1280, 720), new Color(0, 0, 0, m));
            }
        }
    }
}
