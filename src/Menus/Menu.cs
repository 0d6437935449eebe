/*
 * Implements a vertical, controller-driven list of MenuItem children with a pulsing highlight on
 * the selected entry. Update reads the owning player's buttons each frame. Fresh presses of A, B
 * and START run the selected item, back_Func and start_Func. Held UP/DOWN moves selectedIndex at a
 * rate that speeds up while held, then raises MovedUp/MovedDown. Scrolling subclasses can hook
 * those events to ScrollPastTopVisible/ScrollPastBottomVisible, which shift the children and keep
 * a window of maxShown of them visible. Render draws two heading lines, then stacks the items
 * below them.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MovieClips;
using AvatarFighter;

namespace Menus
{
    public class Menu : MovieClip
    {
        /// <summary>
        /// Size of the visible window kept by the scroll handlers; ScrollPastBottomVisible also
        /// only scrolls once selectedIndex reaches at least this value.
        /// </summary>
        protected int maxShown = 4;
        public bool menuWrapping = true;
        /// <summary>
        /// Pixels every child is moved by one scroll step.
        /// </summary>
        protected int scrollHeight = 52;

        /// <summary>
        /// Executes when DOWN direction is being held to scroll menu.
        /// </summary>
        public event EventHandler MovedDown;

        /// <summary>
        /// Executes when UP direction is being held to scroll menu.
        /// </summary>
        public event EventHandler MovedUp;


        /// <summary>
        /// Initial gap, in Update calls, between accepted inputs; also the value repeatDelay
        /// returns to when all buttons are released.
        /// </summary>
        public static int INIT_REPEATDELAY = 12;

        /// <summary>
        /// playerNum 2 maps to Game1.Player2; any other value maps to Game1.Player.
        /// </summary>
        public Player Player { get { if (playerNum == 2) return Game1.Player2; else return Game1.Player; } }

        public int playerNum = 1;
        /// <summary>
        /// Gap to apply after the next accepted input; it shrinks by one per repeat, down to 1.
        /// </summary>
        protected int repeatDelay;
        /// <summary>
        /// Updates left before input is read again.
        /// </summary>
        protected int currDelay;

        public int selectedIndex = 0;

        public SpriteFont font;
        public SpriteFont bigFont;

        public string text1;
        public string text2;

        static Texture2D icon;

        /// <summary>
        /// Loaded on first access and then shared by every menu through the static field.
        /// </summary>
        public static Texture2D UI_Icon { get { if (icon == null) icon = Game1.Instance.Content.Load<Texture2D>("gfx/lifebar"); return icon; } }

        static Texture2D main_bg;

        public static Texture2D UI_MainBG { get { if (main_bg == null) main_bg = Game1.Instance.Content.Load<Texture2D>("gfx/ui_mainMenu"); return main_bg; } }


        /// <summary>
        /// Invoked on a fresh press of B or START; leaving them null disables that button.
        /// </summary>
        public EXEC_FUNC back_Func;
        public EXEC_FUNC start_Func;

        /// <summary>
        /// Once true, Update only reacts to B, and Render draws the selected item in plain white
        /// instead of pulsing.
        /// </summary>
        public bool selectionMade = false;

        public Menu(int player)
            : this()
        {
            playerNum = player;
        }

        public Menu()
        {
            playerNum = 1;
            // Starting currDelay at the full delay only blocks input while a button is still held;
            // with nothing held, the end of the first Update clears it.
            repeatDelay = INIT_REPEATDELAY;
            currDelay = INIT_REPEATDELAY;
            text2 = "";
            text1 = "";
            font = Game1.pixelFontSml;
            bigFont = Game1.pixelFontSml;
        }

        protected PlayerIndex playerIndex
        {
            get
            {
                if (playerNum == 1 && Game1.Player != null)
                    return Game1.Player.Input.playerIndex;
                else if (playerNum == 2 && Game1.Player2 != null)
                    return Game1.Player2.Input.playerIndex;
                // With no matching player, a value outside the named PlayerIndex members is
                // returned rather than throwing.
                return (PlayerIndex)(-1);
            }
        }


        public MenuItem SelectedItem
        {
            get
            {
                // Guards the indexer, so callers get null for an empty menu or an out-of-range
                // index.
                if (Count == 0 || selectedIndex < 0 || selectedIndex >= Count) return null;
                return this[selectedIndex] as MenuItem;
            }
        }

        /// <summary>
        /// Matches EventHandler so it can be attached to MovedUp; it moves the window up by exactly
        /// one step per call and moves every child down by scrollHeight.
        /// </summary>
        public void ScrollPastTopVisible(object sender, EventArgs e)
        {
            if (selectedIndex < firstVisible)
            {
                firstVisible -= 1;
                for (int i = 0; i < Count; i++)
                {
                    MovieClip mc = this[i] as MovieClip;
                    mc.y += scrollHeight;
                    // Visible children are those with index in [firstVisible, firstVisible +
                    // maxShown); all others are hidden.
                    if (i < firstVisible || ((i - firstVisible) >= maxShown))
                        mc.visible = false;
                    else
                        mc.visible = true;
                }
            }
        }

        public void ScrollPastBottomVisible(object sender, EventArgs e)
        {
            // Example with maxShown 4 and firstVisible 0: when selectedIndex becomes 4,
            // firstVisible becomes 1, all children move up 52 pixels, and items 1 to 4 are shown.
            if (selectedIndex >= maxShown && selectedIndex - firstVisible >= maxShown)
            {
                firstVisible += 1;
                for (int i = 0; i < Count; i++)
                {
                    MovieClip mc = this[i] as MovieClip;
                    mc.y -= scrollHeight;
                    if (i < firstVisible || ((i - firstVisible) >= maxShown))
                        mc.visible = false;
                    else
                        mc.visible = true;
                }
            }
        }

        /// <summary>
        /// Index of the first child in the visible window; starts at 0.
        /// </summary>
        protected int firstVisible;

        public override void Update(GameTime gameTime)
        {
            // While the system guide overlay is up, the whole update is skipped, including
            // base.Update.
            if (Microsoft.Xna.Framework.GamerServices.Guide.IsVisible) return;

            // All-false default, so no input registers when Player is null.
            bool[] states = new bool[MyInput.Input.END];

            // Cycles 0 to 30, so one highlight pulse lasts 31 updates.
            flashFrame += 1;
            if (flashFrame > 30) flashFrame = 0;

            if (Player != null) states = Player.Input.buttons;

            if (!selectionMade)
            {
                if (currDelay > 0) currDelay -= 1;
                else
                {
                    // This return and the later early returns also skip base.Update for this
                    // frame.
                    if (Game1.Player == null) return;
                    // A fresh press is one down now but not in Game1.PrevInput; B returns at once,
                    // so nothing else is handled in that frame.
                    if (!Game1.PrevInput.buttons[MyInput.Input.B] && states[MyInput.Input.B] && back_Func != null) { back_Func(); return; }
                    // START does not return, so A and movement can still act in the same frame.
                    if (!Game1.PrevInput.buttons[MyInput.Input.START] && states[MyInput.Input.START] && start_Func != null) { start_Func(); }

                    if (Count == 0) return;

                    // Exceptions from the item's action are caught and only their message is
                    // logged.
                    if (!Game1.PrevInput.buttons[MyInput.Input.A] && states[MyInput.Input.A])
                    {
                        Sound.Play(Sounds.LightHit);
                        if (SelectedItem.execFunc != null)
                        {
                            try
                            {
                                SelectedItem.execFunc();
                            }
                            catch (Exception e) { Game1.Log(e.Message); }
                        }
                    }
                    // With a single item, UP/DOWN do nothing and play no sound.
                    if (Count > 1)
                    {
                        // Unlike A, B and START, UP/DOWN act whenever held, so holding them
                        // repeats at the pace set by currDelay.
                        if (states[MyInput.Input.DOWN])
                        {
                            Sound.Play(Sounds.WooshLight);
                            selectedIndex += 1;
                            // Example with Count 5: DOWN from index 4 gives 5 % 5 = 0; without
                            // wrapping it clamps to 4.
                            if (menuWrapping)
                                selectedIndex %= Count;
                            else
                                selectedIndex = MathHelper.Clamp(selectedIndex, 0, Count - 1);

                            if (MovedDown != null)
                            {
                                MovedDown(this, EventArgs.Empty);
                            }
                        }
                        if (states[MyInput.Input.UP])
                        {
                            Sound.Play(Sounds.WooshLight);
                            selectedIndex -= 1;
                            if (selectedIndex < 0)
                            {
                                if (menuWrapping)
                                    selectedIndex = Count - 1;
                                else
                                    selectedIndex = 0;
                            }

                            if (MovedUp != null) { MovedUp(this, EventArgs.Empty); }
                        }
                    }
                    // currDelay takes the old repeatDelay before the decrement, so a held
                    // direction waits 12, 11, ... down to 1, then 1 each time after.
                    currDelay = repeatDelay--;
                    if (repeatDelay < 1) repeatDelay = 1;
                }
                // Runs on every unselected frame, including during the countdown; releasing all
                // buttons makes the next press act at once.
                if (MyInput.Input.GetPresses(states) == 0)
                {
                    currDelay = 0;
                    repeatDelay = INIT_REPEATDELAY;
                }
            }
            else
            {
                if (!Game1.PrevInput.buttons[MyInput.Input.B] && states[MyInput.Input.B] && back_Func != null)
                    back_Func();
            }
            base.Update(gameTime);
        }

        public int flashFrame;

        /// <summary>
        /// Goes from the blue highlight at flashFrame 0 to white at 15 and back at 30; for example,
        /// flashFrame 5 gives Lerp(highlight, White, 1/3).
        /// </summary>
        public Color PulseColor
        {
            get
            {
                Color highlightColor = new Color(0.65f, 0.75f, 1f, 1f);
                if (flashFrame < 15) return Color.Lerp(highlightColor, Color.White, (float)flashFrame / 15);
                else return Color.Lerp(Color.White, highlightColor, (float)(flashFrame - 15) / 15);
            }
        }
        public override void Render(Vector2 offs)
        {
            // Draws only when currentFrame is odd.
            if (currentFrame % 2 == 0) return;

            Vector2 shadowPush = new Vector2(2, 2);

            // Both headings are centred on Position, drawn with bigFont, with a black copy offset
            // by 2 pixels as a shadow; text2 sits 46 pixels lower.
            Vector2 textSize1 = bigFont.MeasureString(text1);
            SpriteBatch.DrawString(bigFont, text1, Position + offs + shadowPush, Color.Black, 0, textSize1 / 2, 1, SpriteEffects.None, 0.1f);
            SpriteBatch.DrawString(bigFont, text1, Position + offs, Color.White, 0, textSize1 / 2, 1, SpriteEffects.None, 0.1f);

            Vector2 textSize2 = bigFont.MeasureString(text2);
            SpriteBatch.DrawString(bigFont, text2, Position + offs + shadowPush + new Vector2(0, 46), Color.Black, 0, textSize2 / 2, 1, SpriteEffects.None, 0.1f);
            SpriteBatch.DrawString(bigFont, text2, Position + offs + new Vector2(0, 46), Color.White, 0, textSize2 / 2, 1, SpriteEffects.None, 0.1f);

            // The combined heading height positions the first item.
            textSize1 += textSize2;

            // Example: headings 30 pixels tall each sum to 60, so items start 40 pixels below
            // Position.
            Vector2 pos = new Vector2(0, textSize1.Y / 1.5f);
            for (int i = 0; i < Count; i++)
            {
                MenuItem mc = this[i] as MenuItem;
                // The selected item repeats the PulseColor calculation inline, unless
                // selectionMade.
                if (i == selectedIndex)
                {
                    if (selectionMade)
                        mc.Render(Position + offs + pos, Color.White);
                    else
                    {
                        Color highlightColor = new Color(0.65f, 0.75f, 1f, 1f);
                        if (flashFrame < 15) mc.Render(Position + offs + pos, Color.Lerp(highlightColor, Color.White, (float)flashFrame / 15));
                        else mc.Render(Position + offs + pos, Color.Lerp(Color.White, highlightColor, (float)(flashFrame - 15) / 15));
                    }
                }
                else if (mc.color != Color.White)
                    mc.Render(Position + offs + pos, mc.color);
                else mc.Render(Position + offs + pos, new Color(140, 153, 170));

                // Each item is stacked below the last by its text size in font, times its scale; X
                // is reset so all items share the same column origin.
                pos += font.MeasureString(mc.text) * mc.scale;
                pos.X = 0;
            }
        }
    }
}
