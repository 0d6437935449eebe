/*
 * Lets a player choose two special moves, an ultimate and a fighting style, as four rows drawn in
 * a panel on the left or right of a 1280x720 screen. Both menu classes work the same way. Left and
 * Right change the value of the selected row once a repeat delay has run down, X picks random
 * values, and every value is clamped back into range each frame. Going back writes the main
 * player's choices to storage. NetCustomizeMenu re-sends its state through the character menu it
 * came from about every five seconds and returns control through it. CustomizeMenu empties the
 * global menu list while it is open, draws the saved menus beneath itself and restores them on
 * back; in trial mode it restricts the choices. MenuItem is one text row that blinks by frame and
 * can show a description while selected.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


namespace Menus
{
    public class NetCustomizeMenu : Menu
    {
        /// <summary>
        /// The four rows carry only labels and empty actions; the values beside them are drawn in
        /// Render and changed by MenuIncrement/MenuDecrement according to which row is
        /// SelectedItem.
        /// </summary>
        private MenuItem m_specialA;
        private MenuItem m_specialB;
        private MenuItem m_ultimate;
        private MenuItem m_moves;

        /// <summary>
        /// X positions of the left and right panels. Rows sit here, and the backdrop rectangle
        /// starts 30 pixels further left.
        /// </summary>
        private int lft = 140;
        private int rgt = 680;

        /// <summary>
        /// Receives the periodic SendCustomizePacket calls and the ExitCustomize call made on back.
        /// </summary>
        private NetCharacterMenu prevMenu;
        private AvatarFighter.Player[] players;
        /// <summary>
        /// myIdx 0 puts the panel on the left and any other value puts it on the right. theirIdx
        /// becomes 1 when myIdx is 0 and otherwise keeps its default of 0.
        /// </summary>
        private int myIdx;
        private int theirIdx;

        /// <summary>
        /// Seconds since the last customize packet, advanced in Update.
        /// </summary>
        private float sinceSend = 0;

        /// <summary>
        /// Count is read before each addChild, so each row sits 80 pixels below the previous one.
        /// With Count at 0, 1, 2 and 3, the rows land at y 210, 290, 370 and 450.
        /// </summary>
        public NetCustomizeMenu(NetCharacterMenu ncm, int idx, AvatarFighter.Player[] p)
        {
            players = p;
            myIdx = idx;
            if (myIdx == 0)
            {
                theirIdx = 1;
            }
            int posx = myIdx == 0 ? lft : rgt;
            int SELECT_Y = 210;
            int SELECT_H = 80;

            this.prevMenu = ncm;
            menuWrapping = false;
            m_specialA = new MenuItem(new Vector2(posx, Count * SELECT_H + SELECT_Y), "SPEC A:", delegate
            {

            }, this, MovieClips.FontAlignment.Left);
            addChild(m_specialA);

            m_specialB = new MenuItem(new Vector2(posx, Count * SELECT_H + SELECT_Y), "SPEC B:", delegate
            {

            }, this, MovieClips.FontAlignment.Left);
            addChild(m_specialB);

            m_ultimate = new MenuItem(new Vector2(posx, Count * SELECT_H + SELECT_Y), "ULT:", delegate
            {

            }, this, MovieClips.FontAlignment.Left);
            addChild(m_ultimate);

            m_moves = new MenuItem(new Vector2(posx, Count * SELECT_H + SELECT_Y), "STYLE:", delegate
            {

            }, this, MovieClips.FontAlignment.Left);
            addChild(m_moves);
            // Copies Game1.Player's choices into MainPlayerSettings and writes them to storage
            // before handing control back, so the character menu resumes with the saved state.
            this.back_Func =delegate
                {
                    AvatarFighter.Game1.MainPlayerSettings.UpdateFromPlayer(AvatarFighter.Game1.Player);
                    AvatarFighter.MainPlayerSettings.WriteSettings(AvatarFighter.Storage.StorageContainer, AvatarFighter.Game1.MainPlayerSettings);
                    prevMenu.ExitCustomize();
                };
        }

        /// <summary>
        /// Raises only the field of the selected row, and only while it stays below its top index.
        /// Styles stop at 7, so indexes 0 through 7 give eight styles.
        /// </summary>
        public void MenuIncrement()
        {
            if (this.SelectedItem == m_ultimate && Player.ultimate < MyFightEngine.SpecialMove.ultimates.Length - 1)
                this.Player.ultimate++;
            if (this.SelectedItem == m_specialA && Player.specialA < MyFightEngine.SpecialMove.moves.Length - 1)
                this.Player.specialA++;
            if (this.SelectedItem == m_specialB && Player.specialB < MyFightEngine.SpecialMove.moves.Length - 1)
                this.Player.specialB++;
            if (this.SelectedItem == m_moves && (int)Player.moveSet < 7)
                Player.moveSet++;

            // The postfix decrement stores the current repeatDelay in currDelay and then lowers
            // repeatDelay. For example, repeatDelay 10 gives currDelay 10 and leaves repeatDelay
            // at 9.
            this.currDelay = repeatDelay--;
        }

        /// <summary>
        /// The rows are distinct objects, so at most one branch fires per call. Every field stops
        /// at 0.
        /// </summary>
        public void MenuDecrement()
        {
            if (this.SelectedItem == m_moves && Player.moveSet > 0)
                Player.moveSet--;
            if (this.SelectedItem == m_ultimate && Player.ultimate > 0)
                this.Player.ultimate--;
            if (this.SelectedItem == m_specialA && Player.specialA > 0)
                this.Player.specialA--;
            if (this.SelectedItem == m_specialB && Player.specialB > 0)
                this.Player.specialB--;

            this.currDelay = repeatDelay--;
        }

        /// <summary>
        /// On the frame that sends, the elapsed time is not added, so packets go out a little more
        /// than five seconds apart.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            if(sinceSend > 5f)
            {
                sinceSend = 0;
                prevMenu.SendCustomizePacket();
            } else
            {
                sinceSend += (float)gameTime.ElapsedGameTime.TotalSeconds;
            }
            // Left is checked before Right, so holding both can move a value down and then back up
            // in the same frame.
            if (currDelay <= 0)
            {
                if (Player.Input.buttons[MyInput.Input.LEFT])
                    MenuDecrement();
                if (Player.Input.buttons[MyInput.Input.RIGHT])
                    MenuIncrement();
            }
           
            // X counts only on the frame it goes down, so holding it does not re-roll every frame.
            if (Player.Input.buttons[MyInput.Input.X] && !Player.PrevInput.buttons[MyInput.Input.X])
            {
                    Player.specialA = AvatarFighter.MyRandom.Next(MyFightEngine.SpecialMove.moves.Length);
                    // The loop re-rolls B until it differs from A, which needs at least two moves
                    // in SpecialMove.moves to end.
                    do{
                        Player.specialB = AvatarFighter.MyRandom.Next(MyFightEngine.SpecialMove.moves.Length);

                    }while(Player.specialA==Player.specialB);
                    
                    // Next(8) yields 0 through 7, the same range the Right button allows for
                    // styles.
                    Player.moveSet = (MyFightEngine.CharacterType)(AvatarFighter.MyRandom.Next(8));
                    Player.ultimate = AvatarFighter.MyRandom.Next(MyFightEngine.SpecialMove.ultimates.Length);
            }


            // Pulls out-of-range indexes back into range before Render uses them. For example,
            // specialA -1 becomes 0, and specialA equal to moves.Length becomes moves.Length - 1.
            if (Player.specialA >= MyFightEngine.SpecialMove.moves.Length || Player.specialA < 0)
                Player.specialA = MathHelper.Clamp(Player.specialA, 0, MyFightEngine.SpecialMove.moves.Length - 1);
            if (Player.specialB >= MyFightEngine.SpecialMove.moves.Length || Player.specialB < 0)
                Player.specialB = MathHelper.Clamp(Player.specialB, 0, MyFightEngine.SpecialMove.moves.Length - 1);
            if (Player.moveSet >= MyFightEngine.CharacterType.Custom || Player.moveSet < 0)
                Player.moveSet = (MyFightEngine.CharacterType)MathHelper.Clamp((int)Player.moveSet, 0, 8);

            base.Update(gameTime);
        }

        /// <summary>
        /// The panel is 520x440 at y 180 on this player's side. The full-screen rectangle at 25%
        /// black alpha dims whatever was drawn before it.
        /// </summary>
        public override void Render(Vector2 offs)
        {
            Rectangle rec = myIdx == 0 ? new Rectangle(lft-30, 180, 520, 440) : new Rectangle(rgt-30, 180, 520, 440);
            int lft_x = myIdx == 0 ? lft : rgt;
            MovieClips.MovieClip.SpriteBatch.Draw(AvatarFighter.Game1.pixel, new Rectangle(0, 0, 1280, 720), new Color(0, 0, 0, 0.25f));
            Color textColor = Color.White;
            Color selectedColor = Color.Yellow;
            Color deselectedColor = Color.Gray;


                MovieClips.MovieClip.DrawRoundedRectangle(rec, 0.75f);
                MovieClips.MovieClip.MyDrawString(AvatarFighter.Game1.pixelFontSml,
                string.Format("{0} CHANGE ", '\x8c'),
                new Vector2(lft_x + 40f, 515), MovieClips.FontAlignment.Left, textColor);
                MovieClips.MovieClip.MyDrawString(AvatarFighter.Game1.pixelFontSml,
                string.Format("{0} RANDOM {1} BACK", '\x8a', '\x8b'),
                new Vector2(lft_x + 40f, 560), MovieClips.FontAlignment.Left, textColor);
                int MoveTabOffset = 170;

                // Index 0 of GetSpecials is drawn beside SPEC A and index 1 beside SPEC B. The
                // ultimate is read straight from SpecialMove.ultimates by Player.ultimate.
                var moves = Player.GetSpecials;
                MovieClips.MovieClip.MyDrawString(font,
                    moves[0].name,
                    m_specialA.Position + new Vector2(MoveTabOffset, 0), MovieClips.FontAlignment.Left,
                    m_specialA == SelectedItem ? textColor : deselectedColor);
                MovieClips.MovieClip.MyDrawString(font,
                    moves[1].name,
                    m_specialB.Position + new Vector2(MoveTabOffset, 0), MovieClips.FontAlignment.Left,
                    m_specialB == SelectedItem ? textColor : deselectedColor);
                MovieClips.MovieClip.MyDrawString(font,
                    MyFightEngine.SpecialMove.ultimates[Player.ultimate].name,
                    m_ultimate.Position + new Vector2(MoveTabOffset, 0), MovieClips.FontAlignment.Left,
                    m_ultimate == SelectedItem ? textColor : deselectedColor);

                // Input strings go 40 pixels below each name and turn yellow when their row is
                // selected, while names turn white.
                MovieClips.MovieClip.MyDrawString(font,
                    moves[0].InputString(),
                    m_specialA.Position + new Vector2(MoveTabOffset, 40), MovieClips.FontAlignment.Left,
                    m_specialA == SelectedItem ? selectedColor : deselectedColor);
                MovieClips.MovieClip.MyDrawString(font,
                    moves[1].InputString(),
                    m_specialB.Position + new Vector2(MoveTabOffset, 40),MovieClips.FontAlignment.Left,
                    m_specialB==SelectedItem? selectedColor:deselectedColor);
                MovieClips.MovieClip.MyDrawString(font,
                    MyFightEngine.SpecialMove.ultimates[Player.ultimate].InputString(),
                    m_ultimate.Position + new Vector2(MoveTabOffset, 40), MovieClips.FontAlignment.Left,
                    m_ultimate == SelectedItem ? selectedColor : deselectedColor);

                MovieClips.MovieClip.MyDrawString(font,
                    MyFightEngine.FightEngine.CharacterName(Player.moveSet),
                    m_moves.Position + new Vector2(MoveTabOffset, 0), MovieClips.FontAlignment.Left,
                    m_moves == SelectedItem ? textColor : deselectedColor);
            base.Render(offs);
        }


    }
    public class CustomizeMenu : Menu
    {
        protected MenuItem m_specialA;
        protected MenuItem m_specialB;
        protected MenuItem m_ultimate;
        protected MenuItem m_moves;

        protected int lft = 140;
        protected int rgt = 680;

        /// <summary>
        /// Menus saved by the caller. They are drawn under this one in Render and put back into
        /// Game1.Menus on back.
        /// </summary>
        private List<MovieClips.MovieClip> prevMenu;
        /// <summary>
        /// Optional callback, run on back after the saved menus are restored.
        /// </summary>
        public EXEC_FUNC onExit;

        /// <summary>
        /// Trial caps: specials may use indexes 0 through 3 and the ultimate 0 through 1, so random
        /// picks use Next(4) and Next(2).
        /// </summary>
        int MAX_TRIAL_MOVEIDX = 3;
        int MAX_TRIAL_ULTIDX = 1;

        /// <summary>
        /// playerNum 1 places the panel on the left and any other value on the right. Game1.Menus
        /// is emptied here, and the earlier menus stay reachable only through pMenu.
        /// </summary>
        public CustomizeMenu(List<MovieClips.MovieClip> pMenu, int player)
            : base(player)
        {
            int posx = playerNum == 1 ? lft : rgt;
            int SELECT_Y = 210;
            int SELECT_H = 80;

            this.prevMenu = pMenu;
            AvatarFighter.Game1.Menus.Clear();
            menuWrapping = false;
            m_specialA = new MenuItem(new Vector2(posx, Count * SELECT_H + SELECT_Y), "SPEC A:", delegate
            {

            }, this, MovieClips.FontAlignment.Left);
            addChild(m_specialA);

            m_specialB = new MenuItem(new Vector2(posx, Count * SELECT_H + SELECT_Y), "SPEC B:", delegate
            {

            }, this, MovieClips.FontAlignment.Left);
            addChild(m_specialB);

            m_ultimate = new MenuItem(new Vector2(posx, Count * SELECT_H + SELECT_Y), "ULT:", delegate
            {

            }, this, MovieClips.FontAlignment.Left);
            addChild(m_ultimate);

            m_moves = new MenuItem(new Vector2(posx, Count * SELECT_H + SELECT_Y), "STYLE:", delegate
            {

            }, this, MovieClips.FontAlignment.Left);
            addChild(m_moves);
            // Restores the saved menus in their original order. Each entry is cast to Menu, so a
            // list item of another MovieClip type would throw InvalidCastException. Settings are
            // saved only for player 1.
            this.back_Func =delegate
                {
                    AvatarFighter.Game1.Menus.Clear();
                    foreach (Menu m in prevMenu)
                        AvatarFighter.Game1.Menus.addChild(m);
                    if (onExit != null)
                        onExit();

                    if (playerNum == 1)
                    {
                        AvatarFighter.Game1.MainPlayerSettings.UpdateFromPlayer(AvatarFighter.Game1.Player);
                        AvatarFighter.MainPlayerSettings.WriteSettings(AvatarFighter.Storage.StorageContainer, AvatarFighter.Game1.MainPlayerSettings);
                    }
                };
        }

        /// <summary>
        /// In trial mode, specials stop at index 3 and the ultimate at 1. The style can only step
        /// from Abe to Li, and any other style is left unchanged by Right.
        /// </summary>
        public void MenuIncrement()
        {
            if (AvatarFighter.Game1.isTrial)
            {
                if (this.SelectedItem == m_specialA && Player.specialA < MAX_TRIAL_MOVEIDX)
                    this.Player.specialA += 1;
                if (this.SelectedItem == m_specialB && Player.specialB < MAX_TRIAL_MOVEIDX)
                    this.Player.specialB += 1;
                if (this.SelectedItem == m_ultimate && Player.ultimate < MAX_TRIAL_ULTIDX)
                    this.Player.ultimate += 1;

                if (this.SelectedItem == m_moves && Player.moveSet == MyFightEngine.CharacterType.Abe)
                    Player.moveSet = MyFightEngine.CharacterType.Li;
            }
            else
            {
                // In the full version, each field rises until the last index of its table, and
                // styles rise to 7.
                if (this.SelectedItem == m_specialA && Player.specialA < MyFightEngine.SpecialMove.moves.Length - 1)
                    this.Player.specialA += 1;
                if (this.SelectedItem == m_specialB && Player.specialB < MyFightEngine.SpecialMove.moves.Length - 1)
                    this.Player.specialB += 1;
                if (this.SelectedItem == m_ultimate && Player.ultimate < MyFightEngine.SpecialMove.ultimates.Length - 1)
                    this.Player.ultimate += 1;
                if (this.SelectedItem == m_moves && (int)Player.moveSet < 7)
                    Player.moveSet++;

            }
            this.currDelay = repeatDelay--;
        }

        /// <summary>
        /// In trial mode, Left turns any style above 0 into Abe, so trial styles only toggle
        /// between Abe and Li. Specials and the ultimate step down to 0 in both modes.
        /// </summary>
        public void MenuDecrement()
        {
            if (AvatarFighter.Game1.isTrial)
            {
                if (this.SelectedItem == m_moves && Player.moveSet > 0)
                    Player.moveSet = MyFightEngine.CharacterType.Abe;
            }
            else
            {
                if (this.SelectedItem == m_moves && Player.moveSet > 0)
                    Player.moveSet--;
            }
            if (this.SelectedItem == m_ultimate && Player.ultimate > 0)
                this.Player.ultimate--;
            if (this.SelectedItem == m_specialA && Player.specialA > 0)
                this.Player.specialA--;
            if (this.SelectedItem == m_specialB && Player.specialB > 0)
                this.Player.specialB--;

            this.currDelay = repeatDelay--;
        }

        public override void Update(GameTime gameTime)
        {
            if (currDelay <= 0)
            {
                if (Player.Input.buttons[MyInput.Input.LEFT])
                    MenuDecrement();
                if (Player.Input.buttons[MyInput.Input.RIGHT])
                    MenuIncrement();
            }
            // Y opens the buy menu for this player and returns at once. This skips the random
            // roll, the range clamps and base.Update for that frame.
            if (Player.NewPress(MyInput.Input.Y))
            {
                MainMenu.BuyMenu(playerNum);
                return;
            }
            if (Player.Input.buttons[MyInput.Input.X] && !Player.PrevInput.buttons[MyInput.Input.X])
            {
                // Trial rolls stay inside the trial caps. The do-while loop again keeps B
                // different from A, and the trial range always has four choices.
                if (AvatarFighter.Game1.isTrial)
                {
                    Player.specialA = AvatarFighter.MyRandom.Next(MAX_TRIAL_MOVEIDX+1);
                    do
                    {
                        Player.specialB = AvatarFighter.MyRandom.Next(MAX_TRIAL_MOVEIDX+1);

                    } while (Player.specialA == Player.specialB);
                    
                    // A coin flip: 1 gives Abe and 0 gives Li.
                    Player.moveSet = AvatarFighter.MyRandom.Next(2)==1? MyFightEngine.CharacterType.Abe : MyFightEngine.CharacterType.Li;
                    Player.ultimate = AvatarFighter.MyRandom.Next(MAX_TRIAL_ULTIDX+1);
                }
                else
                {
                    Player.specialA = AvatarFighter.MyRandom.Next(MyFightEngine.SpecialMove.moves.Length);
                    do
                    {
                        Player.specialB = AvatarFighter.MyRandom.Next(MyFightEngine.SpecialMove.moves.Length);

                    } while (Player.specialA == Player.specialB);

                    // Next(8) gives styles 0 through 7, matching the full-version cap in
                    // MenuIncrement.
                    Player.moveSet = (MyFightEngine.CharacterType)(AvatarFighter.MyRandom.Next(8));
                    Player.ultimate = AvatarFighter.MyRandom.Next(MyFightEngine.SpecialMove.ultimates.Length);
                }
            }


            // The clamps run after any change this frame, so Render never indexes the move table
            // with an out-of-range special.
            if (Player.specialA >= MyFightEngine.SpecialMove.moves.Length || Player.specialA < 0)
                Player.specialA = MathHelper.Clamp(Player.specialA, 0, MyFightEngine.SpecialMove.moves.Length - 1);
            if (Player.specialB >= MyFightEngine.SpecialMove.moves.Length || Player.specialB < 0)
                Player.specialB = MathHelper.Clamp(Player.specialB, 0, MyFightEngine.SpecialMove.moves.Length - 1);
            if (Player.moveSet >= MyFightEngine.CharacterType.Custom || Player.moveSet < 0)
                Player.moveSet = (MyFightEngine.CharacterType)MathHelper.Clamp((int)Player.moveSet, 0, 8);

            base.Update(gameTime);
        }

        /// <summary>
        /// The saved menus are drawn first so this panel and its dimming overlay cover them.
        /// </summary>
        public override void Render(Vector2 offs)
        {
            Rectangle rec = playerNum == 1 ? new Rectangle(lft - 30, 180, 520, 440) : new Rectangle(rgt - 30, 180, 520, 440);
            int lft_x = playerNum == 1 ? lft : rgt;
            foreach (Menu m in prevMenu)
                m.Render(offs);
            MovieClips.MovieClip.SpriteBatch.Draw(AvatarFighter.Game1.pixel, new Rectangle(0, 0, 1280, 720), new Color(0, 0, 0, 0.25f));
            Color textColor = Color.White;
            Color selectedColor = Color.Yellow;
            Color deselectedColor = Color.Gray;


            // In trial mode, the notice box is drawn on the opposite side, at x 700 for player 1
            // and x 150 otherwise. Lines step 34 pixels from y 230.
            if (AvatarFighter.Game1.isTrial)
            {
                int ct = 0;
                int posx = playerNum == 1 ? 700 : 150;
                
                MovieClips.MovieClip.DrawRoundedRectangle(new Rectangle(posx-30, 207, 490, 340));
                MovieClips.MovieClip.MyDrawString(AvatarFighter.Game1.pixelFontSml, "CURRENTLY YOUR", new Vector2(posx, 230 + ct++ * 34), MovieClips.FontAlignment.Left, textColor);
                MovieClips.MovieClip.MyDrawString(AvatarFighter.Game1.pixelFontSml, "ACCESS IS LIMITED", new Vector2(posx, 230 + ct++ * 34), MovieClips.FontAlignment.Left, textColor);
                MovieClips.MovieClip.MyDrawString(AvatarFighter.Game1.pixelFontSml, "TO ONLY 6 MOVES.", new Vector2(posx, 230 + ct++ * 34), MovieClips.FontAlignment.Left, textColor);
                // The extra increment leaves one blank line. Lines go at y 230, 264 and 298, skip
                // 332, then continue at 366, 400, 434 and 468.
                ct++;
                MovieClips.MovieClip.MyDrawString(AvatarFighter.Game1.pixelFontSml, "PRESS " + '\x89' + " TO PURCHASE",new Vector2(posx, 230 + ct++ * 34), MovieClips.FontAlignment.Left, textColor);
                MovieClips.MovieClip.MyDrawString(AvatarFighter.Game1.pixelFontSml, "THE FULL VERSION AND", new Vector2(posx, 230 + ct++ * 34), MovieClips.FontAlignment.Left, textColor);
                MovieClips.MovieClip.MyDrawString(AvatarFighter.Game1.pixelFontSml, "UNLOCK ACCESS TO ", new Vector2(posx, 230 + ct++ * 34), MovieClips.FontAlignment.Left, textColor);
                MovieClips.MovieClip.MyDrawString(AvatarFighter.Game1.pixelFontSml, "ALL 25 MOVES!", new Vector2(posx, 230 + ct++ * 34), MovieClips.FontAlignment.Left, textColor);

            }
            MovieClips.MovieClip.DrawRoundedRectangle(rec, 0.75f);
            MovieClips.MovieClip.MyDrawString(AvatarFighter.Game1.pixelFontSml,
                string.Format("{0} CHANGE ", '\x8c'),
                new Vector2(lft_x + 40f, 515), MovieClips.FontAlignment.Left, textColor);
            MovieClips.MovieClip.MyDrawString(AvatarFighter.Game1.pixelFontSml,
                string.Format("{0} RANDOM {1} BACK",'\x8a','\x8b'),
                new Vector2(lft_x + 40f, 560), MovieClips.FontAlignment.Left, textColor);
            
                int MoveTabOffset = 170;

                // Same layout as the networked menu: names at the row's height and input strings
                // 40 pixels lower, both 170 pixels right of the label.
                var moves = Player.GetSpecials;
                MovieClips.MovieClip.MyDrawString(font,
                    moves[0].name,
                    m_specialA.Position + new Vector2(MoveTabOffset, 0), MovieClips.FontAlignment.Left,
                    m_specialA == SelectedItem ? textColor : deselectedColor);
                MovieClips.MovieClip.MyDrawString(font,
                    moves[1].name,
                    m_specialB.Position + new Vector2(MoveTabOffset, 0), MovieClips.FontAlignment.Left,
                    m_specialB == SelectedItem ? textColor : deselectedColor);
                MovieClips.MovieClip.MyDrawString(font,
                    MyFightEngine.SpecialMove.ultimates[Player.ultimate].name,
                    m_ultimate.Position + new Vector2(MoveTabOffset, 0), MovieClips.FontAlignment.Left,
                    m_ultimate == SelectedItem ? textColor : deselectedColor);

                MovieClips.MovieClip.MyDrawString(font,
                    moves[0].InputString(),
                    m_specialA.Position + new Vector2(MoveTabOffset, 40), MovieClips.FontAlignment.Left,
                    m_specialA == SelectedItem ? selectedColor : deselectedColor);
                MovieClips.MovieClip.MyDrawString(font,
                    moves[1].InputString(),
                    m_specialB.Position + new Vector2(MoveTabOffset, 40),MovieClips.FontAlignment.Left,
                    m_specialB==SelectedItem? selectedColor:deselectedColor);
                MovieClips.MovieClip.MyDrawString(font,
                    MyFightEngine.SpecialMove.ultimates[Player.ultimate].InputString(),
                    m_ultimate.Position + new Vector2(MoveTabOffset, 40), MovieClips.FontAlignment.Left,
                    m_ultimate == SelectedItem ? selectedColor : deselectedColor);

                MovieClips.MovieClip.MyDrawString(font,
                    MyFightEngine.FightEngine.CharacterName(Player.moveSet),
                    m_moves.Position + new Vector2(MoveTabOffset, 0), MovieClips.FontAlignment.Left,
                    m_moves == SelectedItem ? textColor : deselectedColor);
            
            base.Render(offs);
        }
    }
    public class MenuItem : MovieClips.MovieClip
    {

        /// <summary>
        /// Set to white by the constructors. Render takes its own color parameter, which shadows
        /// this field inside that method.
        /// </summary>
        public Microsoft.Xna.Framework.Color color;
        public EXEC_FUNC execFunc;
        /// <summary>
        /// Applied equally to both axes of the text. The description is drawn at 0.8 times this
        /// value.
        /// </summary>
        public float scale = 1f;
        public string text;
        /// <summary>
        /// Drawn only while this item is the parent's selected item and the text is non-empty.
        /// </summary>
        string description;

        /// <summary>
        /// Used only when Position is non-zero; otherwise text is centered on the render offset.
        /// </summary>
        MovieClips.FontAlignment specialAlignment;

        /// <summary>
        /// Font casts the parent to Menu and throws if it is some other type. ParentMenu uses as,
        /// which yields null instead.
        /// </summary>
        private SpriteFont Font { get { return ((Menu)parent).font; } }
        protected Menu ParentMenu { get { return parent as Menu; } }
        public override int MaxFrame { get { return 21; } }
        public object tag;
        /// <summary>
        /// The only constructor that sets Position and alignment, which the customize menus use to
        /// place their rows.
        /// </summary>
        public MenuItem(Microsoft.Xna.Framework.Vector2 pos, string tex, EXEC_FUNC exec, Menu par, MovieClips.FontAlignment align)
        {
            Position = pos;
            specialAlignment = align;
            execFunc = exec;
            text = tex;
            parent = par;
            color = Color.White;
        }

     
        /// <summary>
        /// Leaves Position untouched, so if it is zero, Render centers the text on the offset
        /// passed in.
        /// </summary>
        public MenuItem(string tex, EXEC_FUNC exec, Menu par)
        {
            execFunc = exec;
            text = tex;
            parent = par;
            color = Color.White;
        }
        public MenuItem(string tex, string desc, EXEC_FUNC exec, Menu par)
            : this(tex, exec, par)
        {
            description = desc;
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
        }
        /// <summary>
        /// The description is drawn before the blink check, so it stays steady while the label
        /// flashes.
        /// </summary>
        public void Render(Vector2 offs, Color color)
        {
            if (!visible)
                return;
            if (description != null && description != "" && ParentMenu[ParentMenu.selectedIndex] == this)
            {
                Vector2 descSize = Font.MeasureString(description);
                MovieClips.MovieClip.SpriteBatch.DrawString(Font, description, new Vector2(636, 554), Color.Yellow, 0f, descSize / 2f, scale * 0.8f, SpriteEffects.None, 0.1f);
            }
            // Frames with currentFrame % 4 equal to 2 or 3 draw nothing. For example, frames 0 and
            // 1 show the label, 2 and 3 hide it, and 4 shows it again.
            if (currentFrame % 4 >= 2)
                return;
            // A positioned item returns after drawing and never calls base.Render. Only an
            // unpositioned item reaches the centered draw and base.Render.
            if (Position != Vector2.Zero)
            {
                MovieClips.MovieClip.MyDrawString(Font, text, Position,specialAlignment, color, new Vector2(scale, scale), Vector2.One * 2);
                return;
            }
            MovieClips.MovieClip.MyDrawString(Font, text, offs, MovieClips.FontAlignment.Center, color, new Vector2(scale, scale), Vector2.One * 2);
            base.Render(offs);
        }
    }
}
