/*
 * Runs the character-select screen: a grid of one menu item per character type, a 3D avatar
 * preview of the highlighted character, and that character's move list. The player moves through
 * the grid, and each time the selection changes the preview avatar is unloaded and rebuilt.
 * Confirming a character plays a win animation, and about 1.5 seconds later the menu stack is
 * cleared and a single game or a tutorial game starts. Backing out fades the screen to black and
 * swaps in a new main menu. A single transition timer gates input and drives the fade in both
 * directions.
 */
using System;
using System.Collections.Generic;
using MyFightEngine;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Net;
using System.IO;
using Microsoft.Xna.Framework.Audio;

namespace Menus
{
    public class CharacterMenu : Menu, IDisposable
    {
        /// <summary>
        /// Loads the trial or full background the first time it is needed and caches it in its own
        /// field, so switching modes never reuses the wrong texture.
        /// </summary>
        private Texture2D bg
        { 
            get
            {
                if (AvatarFighter.Game1.isTrial && bg_t == null)
                {
                    bg_t = AvatarFighter.Game1.Instance.Content.Load<Texture2D>("gfx/ui_charSelect_trial");
                }
                if (!AvatarFighter.Game1.isTrial && bg_f == null)
                {
                    bg_f = AvatarFighter.Game1.Instance.Content.Load<Texture2D>("gfx/ui_charSelect");
                }
                if (AvatarFighter.Game1.isTrial)
                {
                    return bg_t;
                }
                return bg_f;
            }
        }
        Texture2D bg_t;
        Texture2D bg_f;

        CharacterType character;
        CharacterType character2;
        bool picked = false;
        /// <summary>
        /// Portrait drawn in the custom character's cell and handed to the game when Custom is
        /// picked. It starts as the default portrait and is replaced by the gamer picture when one
        /// loads.
        /// </summary>
        public Texture2D custom;

        /// <summary>
        /// Seconds since a pick was confirmed; the game starts once this reaches 1.5.
        /// </summary>
        float timer = 0;
        /// <summary>
        /// Counts up while the menu is open and down while exiting; input is only read above 1, and
        /// the black overlay fades with it.
        /// </summary>
        float transTimer = 0;
        bool exiting = false;

        int h;
        float FOV;
        Avatar p1_avatar;
        MovieClips.MovieClip m_custom;
        MovieClips.MovieClip m_random;
        MovieClips.MovieClip m_girl;

        /// <summary>
        /// Index of the character whose avatar is currently built; Update rebuilds the avatar
        /// whenever this differs from selectedIndex.
        /// </summary>
        int loadAvatar = -1;

        Matrix projection;
        Matrix view;

        bool training;

        string[] movestring;
        /// <summary>
        /// Fractional position in movestring; its integer part picks the line shown, so each of the
        /// six lines stays up for two seconds.
        /// </summary>
        float movestringIdx;
        /// <summary>
        /// Length of the white flash drawn over the chosen cell after a pick.
        /// </summary>
        float pickTimer;

        public static bool LockedCharacter(int sIdx)
        {
            return LockedCharacter((CharacterType)sIdx);
        }

        /// <summary>
        /// In trial mode only Abe, Li, Alien and Custom are playable; outside trial mode no
        /// character is locked.
        /// </summary>
        public static bool LockedCharacter(CharacterType sIdx)
        {
            if (AvatarFighter.Game1.isTrial)
            {
                if (sIdx == CharacterType.Abe || sIdx == CharacterType.Li ||
                    sIdx == CharacterType.Alien || sIdx == CharacterType.Custom)
                {
                    return false;
                }
                return true;
            }
            return false;
        }

        public CharacterMenu(bool trn)
        {
            h = 200;
            FOV = 22.5f;

            AvatarFighter.Sound.StopMusic(AudioStopOptions.AsAuthored);
            AvatarFighter.Sound.PlayMusic(AvatarFighter.Sounds.CharSelectMusic);

            training = trn;

            LoadGamerPic();

            AvatarFighter.Game1.Log("loading avatar");
            System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
            sw.Start();
            // Matches the Abe avatar built on the next line, so Update does not rebuild it while
            // the selection is at index 0.
            loadAvatar = 0;//select abe
            p1_avatar = FightEngine.CreateAvatar(Player, CharacterType.Abe, Vector2.Zero);
            UpdateMoveString();
            sw.Stop();
            AvatarFighter.Game1.Log(sw.Elapsed.ToString());

            menuWrapping = false;

            Viewport viewport = AvatarFighter.Game1.Instance.GraphicsDevice.Viewport;
            // Aspect ratio for the projection, with the viewport height cast to float to avoid
            // integer division.
            float aspectRatio = viewport.Width / (float)AvatarFighter.Game1.Instance.GraphicsDevice.Viewport.Height;
            projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(FOV),
                                                                    aspectRatio,
                                                                    1f, 10000.0f);

            // Camera sits 1334.5 units in front of the origin at height h and looks straight
            // ahead, so the avatar is framed level.
            view = Matrix.CreateLookAt(new Vector3(0, h, 1334.5f), new Vector3(0, h, 0), Vector3.Up);

            int startx = 360;
            int startY = 210;
            int dY = 58;

            

            // One item per character type, added in enum order, so an item's index equals its
            // CharacterType value. The exec and Render code rely on this.
            for (CharacterType charI = CharacterType.Abe; charI < CharacterType.MAX; charI++)
            {
                // Count grows with each addChild, so items stack downward 58 pixels apart from y =
                // 210.
                Vector2 pos = new Vector2(startx, Count * dY + startY);
                String text = charI.ToString();

                // Runs when the player confirms the highlighted item. Random first resolves to a
                // real character, locked characters open the buy menu instead of being picked, and
                // any other choice is confirmed.
                EXEC_FUNC exec = delegate()
                {
                    //check if locked
                    //go to buy menu
                    if (selectedIndex == (int)CharacterType.Random)
                    {
                        // A trial pick comes only from TRIAL_CHARS, so it can never land on a
                        // locked character. The full game picks any index from 0 to 8. In both
                        // cases the avatar is rebuilt at once, so the win animation below plays on
                        // the new character.
                        if (AvatarFighter.Game1.isTrial)
                        {
                            //random character from the trial roster
                            int r = AvatarFighter.MyRandom.Next(TRIAL_CHARS.Length);
                            selectedIndex = (int)TRIAL_CHARS[r];
                            LoadAvatar();
                        }
                        else
                        {
                            //random character
                            selectedIndex = AvatarFighter.MyRandom.Next(9);
                            LoadAvatar();
                        }
                    }
                    else if (LockedCharacter(selectedIndex))
                    {
                        // Returns before the pick flags are set, so the player stays on this
                        // screen after the buy menu.
                        MainMenu.BuyMenu(playerNum);
                        return;
                    }

                    p1_avatar.PlayAnimation(AnimationType.Win);

                    pickTimer = 0.5f;

                    selectionMade = true;
                    picked = true;
                    character = (CharacterType)selectedIndex;
                    // The voice clip is chosen by offsetting from the Ryan sound by the character
                    // index, and it only plays when that offset stays within the range ending at
                    // NewGirl.
                    if (AvatarFighter.Sounds.Ryan + selectedIndex <= AvatarFighter.Sounds.NewGirl)
                    {

                        AvatarFighter.Sound.Play(AvatarFighter.Sounds.Ryan + selectedIndex);
                    }
                    return;
                };
                MenuItem mi = new MenuItem(pos, text, exec, this, MovieClips.FontAlignment.CenterWidth);
                addChild(mi);
            }

            // These lookups rely on item order: index 6 is treated as the girl character, and the
            // last two items are Custom and Random.
            m_girl = this[6];
            m_custom = this[Count - 2];
            m_random = this[Count - 1];


            // Back sets up the fade-out instead of leaving at once; Update swaps in the main menu
            // once transTimer drops below zero.
            EXEC_FUNC back = delegate()
            {
                //don't allow exiting when a guy picks
                if (picked)
                {
                    return;
                }

                exiting = true; // need this otherwise once a key is pressed it gets fed into newly created main menu
                // Starts the fade-out at 0.5, so the overlay's alpha climbs from 0 to 1 over half
                // a second.
                transTimer = 0.5f;
            };
            this.back_Func = back;
        }
        /// <summary>
        /// Sets the default portrait first, so custom holds a texture even when no gamer is signed
        /// in or reading the gamer picture throws.
        /// </summary>
        private void LoadGamerPic()
        {
            custom = AvatarFighter.Game1.Instance.Content.Load<Texture2D>("gfx/portrait_custom");

            //no picking if they're not signed in
            if (Player.gamer != null)
            {
                try
                {
                    GamerProfile gp = Player.gamer.GetProfile();
                    using Stream gp_pic = gp.GetGamerPicture();
                    custom = Texture2D.FromStream(AvatarFighter.Game1.Instance.GraphicsDevice, gp_pic);
                }
                catch
                {
                    AvatarFighter.Game1.Log("failed to load gamerpic " + playerNum);
                }                
            }
        }
        /// <summary>
        /// Unloads the preview avatar. Both paths that leave this screen call this before clearing
        /// the menus.
        /// </summary>
        public void Dispose()
        {
            if (p1_avatar != null)
            {
                p1_avatar.xboxAvatar.UnloadAvatar();
                p1_avatar = null;
            }
        }
        /// <summary>
        /// Unloads the current avatar before building the one for selectedIndex, then records that
        /// index so Update stops reloading it.
        /// </summary>
        private void LoadAvatar()
        {
            if (p1_avatar != null)
            {
                p1_avatar.xboxAvatar.UnloadAvatar();
                p1_avatar = null;
            }
            p1_avatar = FightEngine.CreateAvatar(Player, (CharacterType)this.selectedIndex, Vector2.Zero);

            UpdateMoveString();
            loadAvatar = selectedIndex;
        }
        /// <summary>
        /// Builds six lines, a name then its input string, for the avatar's first two specials and
        /// its ultimate, and restarts the cycle at the first name.
        /// </summary>
        private void UpdateMoveString()
        {
            movestringIdx = 0;

            movestring = new string[]{
                   p1_avatar.GetSpecials[0].name.ToUpper(),
                   p1_avatar.GetSpecials[0].InputString(true, 1),
                   p1_avatar.GetSpecials[1].name.ToUpper(),
                   p1_avatar.GetSpecials[1].InputString(true, 1),
                   SpecialMove.ultimates[(int)p1_avatar.ultimateType].name.ToUpper(),
                   SpecialMove.ultimates[(int)p1_avatar.ultimateType].InputString(true, 1)
                   };
        }

        void ExitCustomize()
        {
            LoadAvatar();
        }

        public override void Update(GameTime gameTime)
        {
            // Advances half a unit per second, so each line shows for two seconds.
            movestringIdx += (float)gameTime.ElapsedGameTime.TotalSeconds / 2.0f;
            if (Player.NewPress(MyInput.Input.Y))
            {
                // Y jumps to the start of the next line. Example: 2.7 becomes 3.
                movestringIdx = (int)movestringIdx + 1;
            }
            // Wraps only when the index goes past 6; Render skips drawing while it sits at exactly
            // 6.
            if (movestringIdx > 6f)
            {
                movestringIdx -= 6f;
            }

            //reload gamerpic in the case where we dled it too early
            if (custom == null && Player.gamer != null)
            {
                LoadGamerPic();
            }

            pickTimer -= (float)gameTime.ElapsedGameTime.TotalSeconds;

            // Any change of selection, from navigation, Random or the customize menu, rebuilds the
            // preview here.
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

            // The fade-out has finished, so this screen is torn down and replaced by a fresh main
            // menu that starts its own half-second transition.
            if (transTimer < 0f && exiting)
            {

                AvatarFighter.Sound.StopMusic(AudioStopOptions.AsAuthored);

                Dispose();
                AvatarFighter.Game1.Menus.Clear();
                MainMenu main = new MainMenu();
                AvatarFighter.Game1.Menus.addChild(main);
                main.transOn = true;
                main.timer = 0.5f;
            }


            //update avatar
            if (p1_avatar != null)
            {
                p1_avatar.UpdateAnim(gameTime);
                // The avatar's position is reset every frame so it stays in the left part of the
                // screen.
                p1_avatar._position.X = -300;
                p1_avatar._position.Y = -55;

                p1_avatar.xboxAvatar.Update(gameTime);
            }

            if (SelectedItem == m_girl && !AvatarFighter.Game1.PrevInput.buttons[MyInput.Input.X] && AvatarFighter.Game1.Input.buttons[MyInput.Input.X])
            {
                //take a picture of this dude
                p1_avatar.xboxAvatar.PrintAvatar();
            }

            // X on the Custom item, before a pick, opens the customize menu over this one. When it
            // exits, the avatar is rebuilt so the edits show.
            if (!this.selectionMade && SelectedItem == m_custom && !AvatarFighter.Game1.PrevInput.buttons[MyInput.Input.X] && AvatarFighter.Game1.Input.buttons[MyInput.Input.X])
            {
                List<MovieClips.MovieClip> l = new List<MovieClips.MovieClip>();
                l.Add(this);
                CustomizeMenu cM = new CustomizeMenu(l, playerNum);
                AvatarFighter.Game1.Menus.addChild(cM);
                cM.onExit = ExitCustomize;
            }

            if (picked)
            {
                timer += (float)gameTime.ElapsedGameTime.TotalSeconds;
                // Once 1.5 seconds have passed since the pick, the game replaces the scene. Only a
                // Custom pick passes the portrait texture.
                if (timer >= 1.5f)
                {
                    //start the game
                    Dispose();

                    AvatarFighter.Game1.Menus.Clear();
                    if (!training)
                    {
                        AvatarFighter.Game1.Scene.replaceChildren(new MovieClips.SingleGame(character, character == CharacterType.Custom ? custom : null));
                    }
                    else
                    {
                        AvatarFighter.Game1.Scene.replaceChildren(new MovieClips.TutorialGame(character, character == CharacterType.Custom ? custom : null));
                    }
                }
                else
                {
                    // Until the game starts, character2 is rerolled every frame from the first
                    // four character types.
                    character2 = (CharacterType)AvatarFighter.MyRandom.Next(4);
                }
            }

            // Input and base updates wait until the fade-in has run past 1 second.
            if (transTimer > 1.0f)
            {
                // currDelay throttles held directions; movement is only read once it is zero and
                // nothing has been picked.
                if (currDelay == 0 && !this.selectionMade)
                {
                    bool mayMove = false;

                    if (Player.Input.buttons[MyInput.Input.LEFT] && !Player.PrevInput.buttons[MyInput.Input.LEFT])
                    {
                        // The grid has four columns, so LEFT stops at the first column (indices 0,
                        // 4, 8).
                        if (selectedIndex % 4 != 0)
                        {
                            selectedIndex--;
                        }

                        mayMove = true;
                    }
                    if (Player.Input.buttons[MyInput.Input.RIGHT] && !Player.PrevInput.buttons[MyInput.Input.RIGHT])
                    {
                        mayMove = true;
                        // RIGHT stops at the last column and never goes past index 9.
                        if ((selectedIndex + 1) % 4 != 0 && selectedIndex < 9)
                        {
                            selectedIndex++;
                        }
                    }

                    if (Player.Input.buttons[MyInput.Input.DOWN] && !Player.PrevInput.buttons[MyInput.Input.DOWN])
                    {
                        mayMove = true;

                        // DOWN moves one row (plus 4). Index 5 goes to 8, because indices 8 and
                        // onward are drawn one column to the right (see Render). The result is
                        // clamped to the last item.
                        if (selectedIndex < 8)
                        {
                            //zoom down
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
                    if (Player.Input.buttons[MyInput.Input.UP] && !Player.PrevInput.buttons[MyInput.Input.UP])
                    {
                        mayMove = true;
                        if (selectedIndex >= 4)
                        {
                            //zoom up
                            if (selectedIndex >= 8)
                            {
                                // UP from the bottom row undoes that shift. For example, 8 goes to
                                // 5 and 9 goes to 6, which are the cells directly above them.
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
                    if (mayMove)
                    {
                        AvatarFighter.Sound.Play(AvatarFighter.Sounds.WooshLight);
                    }

                    // Each move sets the wait to the current delay and shortens the next one by a
                    // step, down to 1, so holding a direction speeds up. Releasing all directions
                    // resets both.
                    currDelay = repeatDelay--;
                    if (repeatDelay < 1) { repeatDelay = 1; }
                    if (!mayMove)
                    {
                        currDelay = 0;
                        repeatDelay = Menu.INIT_REPEATDELAY;
                    }
                }

                // flicker only counts after the fade-in; Render derives its blink rates from it.
                flicker++;
                base.Update(gameTime);
            }
        }

        int flicker = 0;

        public static CharacterType[] TRIAL_CHARS = new CharacterType[] { CharacterType.Abe, CharacterType.Li, CharacterType.Alien, CharacterType.Custom };

        public override void Render(Vector2 offs)
        {
            // Background is drawn into the sprite batch that is already open.
            MovieClips.MovieClip.SpriteBatch.Draw(
                bg,
                Vector2.Zero,
                Color.White
                               );

            
            // The batch is ended and only the depth buffer is cleared, so the 3D avatar draws over
            // the background with correct depth and the 2D drawn so far is kept.
            MovieClips.MovieClip.SpriteBatch.End();
            AvatarFighter.Game1.Instance.GraphicsDevice.Clear(
                    ClearOptions.DepthBuffer,
                    Color.CornflowerBlue, 1.0f, 0);
            // No avatar is shown while Random is highlighted.
            if (p1_avatar != null && p1_avatar.xboxAvatar != null && selectedIndex != (int)CharacterType.Random)
            {
                p1_avatar.xboxAvatar.DrawCharSelect(
                                                    view, projection, 1);
            }

            // Grid cells are 153 px apart horizontally and 176 px vertically. Indices 8 and up
            // shift one column right. Example: index 8 gives (494, 477), the same spot as the
            // custom portrait.
            Vector2 pos = new Vector2(341 + (selectedIndex % 4) * 153, 125 + 176 * (selectedIndex / 4));
            if (selectedIndex >= 8)
            {
                pos.X += 153;
            }

            // The sprite batch is reopened after the 3D pass so the rest of the UI can be drawn.
            MovieClips.MovieClip.SpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);

            if ((custom != null))
            {
                MovieClips.MovieClip.SpriteBatch.Draw(custom,
                    new Rectangle(494, 477, 138, 138),
                    Color.White);
            }

            //draw selection thing
            bool em1 = flicker / 5 % 2 == 0;
            // After a pick, the cell flashes white, toggling every 5 flicker ticks for half a
            // second.
            if (pickTimer > 0f)
            {
                MovieClips.MovieClip.SpriteBatch.Draw(AvatarFighter.Game1.pixel, new Rectangle((int)pos.X, (int)pos.Y, 138, 138),
                    (em1) ? Color.White : Color.Transparent);
            }

            // The selection frame is cut from the background texture. It alternates blue and cyan
            // every 10 ticks, and stays cyan once a pick is made.
            bool em2 = flicker / 10 % 2 == 0;
            MovieClips.MovieClip.SpriteBatch.Draw(bg,
                pos,
                new Rectangle(4, 724, 138, 138),
                (em2 && !picked) ? Color.Blue : Color.Cyan);

            // Button prompts are shown only while this menu is the first entry in the menu list,
            // so they are hidden while the customize menu is open.
            if (AvatarFighter.Game1.Menus[0] == this)
            {
                if (SelectedItem == m_custom)
                {
                    MyDrawString(AvatarFighter.Game1.pixelFontSml, '\x008A' + " CUSTOMIZE",
                    new Vector2(140, 623),
                    MovieClips.FontAlignment.Left, Color.White);
                }

                MyDrawString(AvatarFighter.Game1.pixelFontSml, '\x0088' + " SELECT " + '\x008B' + " BACK",
                    new Vector2(640, 623),
                MovieClips.FontAlignment.CenterWidth, Color.White);
            }

            //render special name
            DrawRoundedRectangle(new Rectangle(40, 545, 440, 80), 0.5f);
            MyDrawString(AvatarFighter.Game1.pixelFontBig, FightEngine.CharacterName((CharacterType)selectedIndex, AvatarFighter.Game1.Player),
                                new Vector2(260, 535),
                                MovieClips.FontAlignment.CenterWidth, Color.White);
            // Guards the array index, since movestringIdx can sit at exactly 6 for a frame.
            if (movestring != null && movestringIdx < 6 && movestringIdx >= 0)
            {
                MyDrawString(AvatarFighter.Game1.pixelFontSml, movestring[(int)movestringIdx],
                                    new Vector2(260, 585),
                                    MovieClips.FontAlignment.CenterWidth, Color.Yellow);
            }

            

            // The overlay is only drawn while the transition timer is at or below 1.
            if (transTimer <= 1f)
            {
                // Alpha falls from 1 at t = 0 to 0 at t = 0.5. For example, t = 0.25 gives 0.5.
                // This covers both the fade-in and the fade-out.
                float alpha = MathHelper.Clamp((0.5f - this.transTimer) / 0.5f, 0f, 1f);
                MovieClips.MovieClip.SpriteBatch.Draw(AvatarFighter.Game1.pixel, new Rectangle(0, 0, 1280, 720), new Color(0f, 0f, 0f, alpha));
            }
        }
    }
}
