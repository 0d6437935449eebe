/*
 * Holds one player's controller state as a 22-slot bool array indexed by the static constants,
 * plus analog stick and trigger values, and refreshes it from a gamepad and, for one player, the
 * keyboard. The state can be packed into two bytes for packets through to2Bytes, Write and Read,
 * which carry only the first 16 slots, or into an int covering all 22 slots through toInt, which
 * CopyFrom uses. Analog values are kept locally and never packed.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Input;
using AvatarFighter;

namespace MyInput
{
    public class Input
    {
        public static int UP     = 0;
        public static int DOWN   = 1;
        public static int LEFT   = 2;
        public static int RIGHT  = 3;
        public static int A      = 4;
        public static int B      = 5;
        public static int X      = 6;
        public static int Y      = 7;
        public static int LTRIGGER = 8;
        public static int RTRIGGER = 9;
        public static int LBUMPER = 10;
        public static int RBUMPER = 11;
        public static int D_UP = 12;
        public static int D_DOWN = 13;
        public static int D_LEFT = 14;
        public static int D_RIGHT = 15;
        public static int L_IN = 16;
        public static int R_IN = 17;
        public static int RUP = 18;
        public static int RDOWN = 19;
        public static int BACK = 20;
        public static int START = 21;

        /// <summary>
        /// END is not a button but the slot count; START at 21 is the highest bit toInt uses, so
        /// the packed value fits in an int.
        /// </summary>
        public static int END    = 22;

        public static PlayerIndex keyInputPlayer = PlayerIndex.One;
        /// <summary>
        /// Entry i is ORed into buttons[i] in Update, so these 16 keys cover slots 0 to 15: arrows
        /// drive both the direction slots 0-3 and D-pad slots 12-15, and Z, X, A, S feed A, B, X,
        /// Y.
        /// </summary>
        static Keys[] keyMap = { Keys.Up, Keys.Down, Keys.Left, Keys.Right, Keys.Z, Keys.X, Keys.A, Keys.S, Keys.E, Keys.R, Keys.Q, Keys.W, Keys.Up, Keys.Down, Keys.Left, Keys.Right };

        /// <summary>
        /// Reads the keyboard directly rather than buttons, and is true only for keyInputPlayer; Z
        /// and Space count as well as Enter.
        /// </summary>
        public static bool StartKeyDown(PlayerIndex p)
        {
            KeyboardState k = Keyboard.GetState();
            return p == keyInputPlayer && (k.IsKeyDown(Keys.Enter) || k.IsKeyDown(Keys.Z) || k.IsKeyDown(Keys.Space));
        }

        /// <summary>
        /// Length END from the PlayerIndex and default constructors; the copy constructor takes the
        /// source's length.
        /// </summary>
        public bool[] buttons;

        public PlayerIndex playerIndex;
        public float L_Trigger, R_Trigger;
        public Vector2 L_Stick, R_Stick;

        /// <summary>
        /// Write the input to the packet.
        /// </summary>
        public bool Write(PacketWriter wr)
        {
            // Writes exactly two bytes for slots 0-15; RUP, RDOWN, BACK, START and analog values
            // are not sent, and any exception becomes a false result.
            try
            {
                wr.Write(to2Bytes);
            }
            catch (Exception e)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Read the input from the packet.
        /// </summary>
        public bool Read(PacketReader rd)
        {
            try
            {
                // Slots 16-21 keep their previous values, since the to2Bytes setter only touches
                // 0-15; a short packet throws and returns false.
                this.to2Bytes = rd.ReadBytes(2);
            }
            catch (Exception e)
            {
                return false;
            }

            return true;
        }

        public int InputPresses
        {
            get
            {
                // Counts pressed slots among all 22; UP plus A gives 2.
                int i = 0;
                for (int q = 0; q < Input.END; ++q)
                {
                    if (this.buttons[q] == true)
                        ++i;
                }
                return i;
            }
        }

        public int AnyButton
        {
            get
            {
                // Returns the highest pressed index from A (4) to RBUMPER (11), or 0 when none is;
                // A and Y pressed gives 7, and the 0 result has the same value as UP.
                int i = 0;
                for (int q = Input.A; q <= Input.RBUMPER; ++q)
                {
                    if (this.buttons[q] == true)
                    {
                        i = q;
                    }
                }
                return i;
            }
        }

        /// <summary>
        /// The array must have at least END entries or the loop throws.
        /// </summary>
        public static int GetPresses(bool[] buttons)
        {
            int i = 0;
            for (int q = 0; q < Input.END; ++q)
            {
                if (buttons[q] == true)
                    ++i;
            }
            return i;
        }

        public Input(Input source)
        {
            // A null source leaves every field at its default, including a null buttons array.
            if (source == null)
                return;

            // A new array, so later changes to either Input do not affect the other.
            buttons = new bool[source.buttons.Length];
            for (int i = 0; i < buttons.Length; i++)
            {
                buttons[i] = source.buttons[i];
            }

            L_Stick = source.L_Stick;
            R_Stick = source.R_Stick;
            L_Trigger = source.L_Trigger;
            R_Trigger = source.R_Trigger;
        }

        public Input(PlayerIndex plyr)
        {
            playerIndex = plyr;
            buttons = new bool[Input.END];
        }

        #region Conversions

        /// <summary>
        /// Slot i sets bit i of the first byte for i below 8 and bit i-8 of the second for 8 to 15;
        /// A (4) and LBUMPER (10) give { 16, 4 }.
        /// </summary>
        public byte[] to2Bytes
        {
            get
            {
                byte b = 0,c=0;

                for (int i = 0; i < 16; ++i)
                {
                    if (buttons[i])
                    {
                        if (i < 8)
                            b += (byte)(1 << i);
                        else
                            c += (byte)(1 << (i - 8));
                    }
                }

                return new byte[2] { b, c };
            }
            set
            {
                // Needs at least two bytes; slots 16 and up are left unchanged.
                byte[] b = value;
                for (int i = 0; i < 16; ++i)
                {
                    if (i < 8)
                        buttons[i] = (b[0] & (1 << i)) > 0;
                    else
                        buttons[i] = (b[1] & (1 << (i - 8))) > 0;
                }
            }
        }

        public int toInt
        {
            get
            {
                int i = 0;

                // Slot z sets bit z; UP (0) and START (21) give 1 + 2097152 = 2097153.
                for (int z = 0; z < Input.END; ++z)
                {
                    if (buttons[z])
                    {
                        i += (1 << z);
                    }
                }

                return i;
            }
            set
            {
                int i = value;
                // Bits above 21 are ignored.
                for (int z = 0; z < Input.END; ++z)
                {
                    buttons[z] = (i & (1 << z)) > 0;
                }
            }
        }

        #endregion

        public Input()
        {
            playerIndex = PlayerIndex.One;
            buttons = new bool[Input.END];
        }

        public void CopyFrom(Input src)
        {
            // Goes through toInt, so all 22 slots are copied and this.buttons must already exist.
            toInt = src.toInt;
            playerIndex = src.playerIndex;
            L_Trigger = src.L_Trigger;
            R_Trigger = src.R_Trigger;
            L_Stick = src.L_Stick;
            R_Stick = src.R_Stick;
        }

        public void Update()
        {
            // A playerIndex of -1 skips reading and leaves the previous state in place.
            if ((int)playerIndex == -1)
                return;

            GamePadState gamePad = GamePad.GetState(playerIndex, GamePadDeadZone.Circular);
            KeyboardState keyboard = Keyboard.GetState();

            // Any D-pad direction stops the left stick from adding directions below.
            bool hasInput = gamePad.DPad.Up == ButtonState.Pressed
                || gamePad.DPad.Down == ButtonState.Pressed
                || gamePad.DPad.Left == ButtonState.Pressed
                || gamePad.DPad.Right == ButtonState.Pressed;

            buttons[Input.UP]     = gamePad.DPad.Up == ButtonState.Pressed;
            buttons[Input.DOWN]   = gamePad.DPad.Down == ButtonState.Pressed;
            buttons[Input.LEFT]   = gamePad.DPad.Left == ButtonState.Pressed;
            buttons[Input.RIGHT]  = gamePad.DPad.Right == ButtonState.Pressed;

            // The D-pad slots come only from the D-pad, so they stay false for stick-only
            // movement.
            buttons[Input.D_UP] = gamePad.DPad.Up == ButtonState.Pressed;
            buttons[Input.D_DOWN] = gamePad.DPad.Down == ButtonState.Pressed;
            buttons[Input.D_LEFT] = gamePad.DPad.Left == ButtonState.Pressed;
            buttons[Input.D_RIGHT] = gamePad.DPad.Right == ButtonState.Pressed;

            buttons[Input.A]      = gamePad.Buttons.A == ButtonState.Pressed;
            buttons[Input.B]      = gamePad.Buttons.B == ButtonState.Pressed;
            buttons[Input.X]      = gamePad.Buttons.X == ButtonState.Pressed;
            buttons[Input.Y]      = gamePad.Buttons.Y == ButtonState.Pressed;
            buttons[Input.L_IN]      = gamePad.Buttons.LeftStick == ButtonState.Pressed;
            buttons[Input.R_IN] = gamePad.Buttons.RightStick == ButtonState.Pressed;

            // Cleared first so the trigger slots follow the 0.05 threshold below each frame.
            buttons[Input.LTRIGGER] = false;
            buttons[Input.RTRIGGER] = false;

            buttons[Input.LBUMPER] = gamePad.Buttons.LeftShoulder == ButtonState.Pressed;
            buttons[Input.RBUMPER] = gamePad.Buttons.RightShoulder == ButtonState.Pressed;

            buttons[Input.BACK] = gamePad.Buttons.Back == ButtonState.Pressed;
            buttons[Input.START] = gamePad.Buttons.Start == ButtonState.Pressed;

            if (gamePad.Triggers.Left > 0.05f)
            {
                buttons[Input.LTRIGGER] = true;
            }
            if (gamePad.Triggers.Right > 0.05f)
            {
                buttons[Input.RTRIGGER] = true;
            }

            if (!hasInput)
            {
                // Each axis is tested alone at 0.5, so a stick at (0.7, 0.7) sets both UP and
                // RIGHT.
                if (gamePad.ThumbSticks.Left.Y > 0.5f)
                    buttons[Input.UP] = true;
                if (gamePad.ThumbSticks.Left.Y < -0.5f)
                    buttons[Input.DOWN] = true;
                if (gamePad.ThumbSticks.Left.X < -0.5f)
                    buttons[Input.LEFT] = true;
                if (gamePad.ThumbSticks.Left.X > 0.5f)
                    buttons[Input.RIGHT] = true;
            }

            R_Trigger = gamePad.Triggers.Right;
            L_Trigger = gamePad.Triggers.Left;
            // Y is negated, so pushing a stick up gives a negative Y in the stored vectors.
            R_Stick = gamePad.ThumbSticks.Right * new Vector2(1, -1);
            L_Stick = gamePad.ThumbSticks.Left * new Vector2(1, -1);

            // Uses the raw right-stick Y, so up is positive here, unlike the stored R_Stick.
            if (gamePad.ThumbSticks.Right.Y > 0.5f)
                buttons[Input.RUP] = true;
            else
                buttons[Input.RUP] = false;
            if (gamePad.ThumbSticks.Right.Y < -0.5f)
                buttons[Input.RDOWN] = true;
            else
                buttons[Input.RDOWN] = false;

            // Keys are ORed in, so the keyboard can add presses but never clear a gamepad press;
            // Space also gives A, Escape or Back give BACK and Enter gives START.
            if (playerIndex == keyInputPlayer)
            {
                for (int i = 0; i < keyMap.Length; i++)
                    buttons[i] |= keyboard.IsKeyDown(keyMap[i]);
                buttons[Input.A] |= keyboard.IsKeyDown(Keys.Space);
                buttons[Input.BACK] |= keyboard.IsKeyDown(Keys.Escape) || keyboard.IsKeyDown(Keys.Back);
                buttons[Input.START] |= keyboard.IsKeyDown(Keys.Enter);
            }
        }
    }
}
