/*
 * Shows a character's ending and then the credits. The constructor picks a profile picture region
 * and ending lines from the character type, then sizes a backdrop to the widest line. After a
 * two-second fade-in, Update reveals the text one character every 0.1 s. It waits four seconds
 * after the last character, then scrolls everything upward until the offset passes -1900 and sets
 * finished. Update only advances the counters idx, off_y and credits; Render reads them to decide
 * how much text to show, where to draw it and whether the credits image appears.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MyFightEngine;
using MyInput;
using AvatarFighter;

namespace MovieClips
{
    public class Ending : MovieClip
    {
        /// <summary>
        /// Full character-select sheet; profileRect picks one 140x140 portrait out of it.
        /// </summary>
        private Texture2D profilePic;
        private Rectangle profileRect;
        private string[] text;
        /// <summary>
        /// Number of characters revealed so far, counted across all lines together rather than per
        /// line.
        /// </summary>
        private int idx;
        /// <summary>
        /// Becomes true four seconds after all text is revealed; from then on the scroll runs and
        /// the credits image is drawn.
        /// </summary>
        private bool credits;
        public bool finished = false;
        /// <summary>
        /// Sum of the lengths of all ending lines; idx reaching it means the whole text is visible.
        /// </summary>
        private int totalIdx;
        /// <summary>
        /// Backdrop behind the ending text; it scrolls up together with off_y.
        /// </summary>
        private Rectangle roundRect;
        private Texture2D custom;
        private CharacterType cType;

        private float timer = 0;
        private float delayTimer = 0;

        /// <summary>
        /// Vertical scroll offset in pixels, added to every element Render positions, so the whole
        /// ending moves up as one.
        /// </summary>
        int off_y = 0;
        Vector2 credPos;
        Texture2D creds;

        /// <summary>
        /// Starts negative so the first character appears 0.6 s after the fade instead of 0.1 s.
        /// </summary>
        float delay = -.5f;
        /// <summary>
        /// Seconds between revealed characters.
        /// </summary>
        float LTRTIME = .1f;
        public Ending(Character chr, Texture2D cust)
        {
            creds = Game1.Instance.Content.Load<Texture2D>("gfx/credits");
            cType = chr.type;
            custom = cust;
            

            
            profilePic = Game1.Instance.Content.Load<Texture2D>("gfx/ui_charSelect");
            // Portraits sit in a grid of four columns, 153 px apart horizontally and 176 px
            // vertically. Type index 5 gives column 1, row 1, so the region starts at (493, 300).
            Vector2 p = new Vector2(340 + ((int)chr.type % 4) * 153, 124 + ((int)chr.type / 4) * 176);

            // From index 8 on, portraits are shifted one column to the right: index 8 lands at X
            // 493, Y 476 instead of X 340.
            if ((int)chr.type >= 8)
                p.X += 153;

            profileRect = new Rectangle((int)p.X, (int)p.Y, 140, 140);

            switch (chr.type)
            {
                case CharacterType.Abe:
                    text = new String[] {"RYAN retains his title as AVATAR FIGHTER CHAMPION",
                                           "but he feels unsatisfied by the win.",
                                           "Perhaps the next tournament will provide some challenge?"};
                    break;
                case CharacterType.Alien:
                    text = new String[] {"JIMMY has proven the superiority of his mysterious",
                                           "fighting style.  Upon returning home,",
                                           "he goes back to playing video games in his bedroom."};
                    break;

                case CharacterType.Jeffy:
                    text = new String[] {"BILL wins the tournament.",
                                           "His \"Angry Dad Rage\" style is invincible!",
                                           "To celebrate, he buys a riding lawnmower with his winnings."};
                    break;
                case CharacterType.Cyndi:
                    text = new String[] {"CYNDI becomes an inspiration to women around the world.",
                                         "She goes on to create a popular line of",
                                         "training wear for aspiring female fighters."};
                    break;

                case CharacterType.Li:
                    text = new String[] {"ALEX finally defeated his arch-rival RYAN",
                                         "and is crowned the new CHAMPION of AVATAR FIGHTER.",
                                         "After a short rest, he resumes training for the next tournament."};
                    break;
                case CharacterType.Boxer:
                    text = new String[] {"MIKE arises from the tournament victorious.",
                                         "With his famous LASER HANDS,",
                                         "he sets out to conquer the PRO BOXING WORLD."};
                    break;
                // The only four-line ending; Render raises the text block for it and draws the
                // fourth line in grey.
                case CharacterType.Jill:
                    text = new String[] {"JILL has beaten all competitors, including her father, BILL.",
                                         "BILL - \"How on Earth did you become so strong?\"",
                                         "JILL gives him a hug, \"Why I learned from you Dad!\"",
                                         "(the rest of her summer is spent working on her tan)"};
                    break;
                case CharacterType.Punk:
                    text = new String[] {"SID defeats RYAN and holds the CHAMPIONSHIP BELT.",
                                         "SID - \"What's this piece of junk?\"",
                                         "He exchanges it at a pawn shop for a pair of BOOTS and a TV."};
                    break;
                case CharacterType.Custom:
                    text = new String[] {"An unknown stranger has beaten",
                                         " all of the other competitors.",
                                         "Yay!"};
                    break;
            }
            // The starting X and width are replaced whenever a line's centred left edge lies left
            // of X. For example, a 500 px line gives X 370 and width 540 (20 px padding per side).
            // A later 600 px line widens it to X 320 and width 640, while a narrower line leaves
            // it unchanged.
            roundRect = new Rectangle(640, 350, 100, 280);
            foreach (String s in text)
            {
                Vector2 sDim = Game1.pixelFontSml.MeasureString(s);
                totalIdx += s.Length;
                if (640 - sDim.X / 2 < roundRect.X)
                {
                    roundRect.X = (int)(640 - sDim.X / 2 - 20);
                    roundRect.Width = (int)sDim.X + 40;
                }
            }
        }
        /// <summary>
        /// Frame-driven: the scroll moves a fixed number of pixels per call, while the text reveal
        /// and delays use elapsed seconds.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            timer += (float)gameTime.ElapsedGameTime.TotalSeconds;
            // Nothing advances until the two-second fade drawn by Render has finished.
            if (timer > 2f)
            {
                if (credits)
                {
                    if (Game1.Player.Input.buttons[Input.A])
                    {
                        // Holding A adds 2 px to the 1 px per-frame scroll, so credits move 3 px
                        // per frame.
                        off_y -= 2;
                        roundRect.Y -= 2;
                    }
                    // finished is never cleared once set.
                    if (off_y < -1900)
                    {
                        finished = true;
                    }
                    off_y--;
                    roundRect.Y -= 1;
                }
                if (idx >= totalIdx)
                {
                    // delayTimer only starts counting once every character is visible.
                    delayTimer += (float)gameTime.ElapsedGameTime.TotalSeconds;
                    if (delayTimer > 4f)
                    {
                        credits = true;
                    }
                }

                // At most one character is revealed per call. idx keeps growing past totalIdx, but
                // Render clamps each substring, so the full text stays shown.
                delay += (float)gameTime.ElapsedGameTime.TotalSeconds;
                if (delay > LTRTIME)
                {
                    delay = 0f;
                    idx += 1;
                }
            }

            base.Update(gameTime);
        }
        public override void Render(Vector2 offs)
        {
            
            if(credits)
            {
                // The credits panel starts just below the 720 px bottom edge and is 30 px taller
                // than the image.
                DrawRoundedRectangle(new Rectangle((1280-creds.Width)/2, 720 + off_y, creds.Width, creds.Height+30), .75f);
                // The origin at half the image width centres the credits on x 640.
                SpriteBatch.Draw(creds, new Vector2(640, off_y + 720), new Rectangle(0, 0, creds.Width, creds.Height), Color.White, 0f, new Vector2(creds.Width / 2, 0f), 1f, SpriteEffects.None, .1f);
            }
            
            // Running total of the lengths of the lines already handled, so each line knows how
            // many of idx's characters belong to it.
            int myTotalIdx = 0;

            DrawRoundedRectangle(roundRect);
            // Frame 10 px larger on each side than the 140x140 portrait drawn inside it.
            DrawRoundedRectangle(new Rectangle(560, 180+off_y, 160, 165));

            // A supplied custom texture is only used for the Custom type; every other case falls
            // back to the sheet region.
            if (custom != null && cType == CharacterType.Custom)
            {
                SpriteBatch.Draw(custom, new Rectangle(570, 190+off_y, 140, 140), Color.White);
            }
            else
            {
                SpriteBatch.Draw(profilePic, new Vector2(570, 190+off_y), profileRect, Color.White);
            }
            
            for (int i = 0; i < text.Length; i++)
            {
                // Lines are 55 px apart; four lines start 30 px higher, at 370, so the block stays
                // roughly in the same place.
                int extra = text.Length <= 3 ? 400 : 370;
                Vector2 sDim = Game1.pixelFontSml.MeasureString(text[i]);
                // X comes from the full line's width, so a partly revealed line already starts at
                // its final left edge instead of re-centring as it grows.
                MyDrawString(Game1.pixelFontSml, 
                    text[i].Substring(0, MathHelper.Clamp(idx - myTotalIdx, 0, text[i].Length)),
                    new Vector2(640 - sDim.X / 2, extra+off_y + 55*i),
                    FontAlignment.Left,
                    i <= 2 ? Color.White : Color.Gray);
                myTotalIdx += text[i].Length;

                if (idx < myTotalIdx) break;
            }

            // Full-screen overlay for the first two seconds. The first second blends from black
            // toward white (timer 0.25 gives amount 0.5); the second blends from white to
            // transparent.
            if (timer <= 2f)
            {
                Color color;
                if (timer <= 1f)
                {
                    color = Color.Lerp(Color.Black, Color.White, timer * 2f);
                }
                else
                {
                    color = Color.Lerp(Color.White, Color.Transparent, timer - 1f);
                }

                SpriteBatch.Draw(Game1.pixel, new Rectangle(0, 0, 1280, 720), color);
            }

            base.Render(offs);
        }
    }
}
