/*
 * Runs the title screen and takes the first player through sign-in and storage selection before
 * opening the main menu. Update watches all four gamepads until one presses A or Start and creates
 * Game1.Player from it. ProcessState then advances a small state machine once per frame: sign in,
 * choose a storage device, wait a few frames, then load leaderboards and stats. Any failed sign-in
 * or missing storage sends the flow back to PressStart with no player.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;
using MovieClips;
using AvatarFighter;
using Microsoft.Xna.Framework.Input.Touch;
using Menus;
using MyInput;

namespace Menus
{
    public class StartMenu : Menu
    {
        public enum MenuState
        {
            PressStart, SignIn_1, SignIn_2, SelectStorage_1, SelectStorage_2, NoProfileWarning, NoStorageWarning, GoMain
        }
        Texture2D bg;
        public MenuState state = MenuState.PressStart;
        int delay;
        IAsyncResult async;
        float rot;
        /// <summary>
        /// Building this menu resets the session: both players are cleared and any waiting StandBy
        /// match is quit.
        /// </summary>
        public StartMenu()
            : base()
        {
            Game1.Player = null;
            Game1.Player2 = null;
            StandByGame.Quit(false);
            font = Game1.pixelFontBig;
            delay = 0;
            x = 640;
            y = 400;
            text1 = "";
            Add(new MenuItem(new Vector2(640, 520), "Press START", new EXEC_FUNC(HitStart), this, FontAlignment.Center));
            start_Func = HitStart;
            bg = Game1.Instance.Content.Load<Texture2D>("gfx/ui_mainMenu");
        }

        void HitStart()
        {
            state = MenuState.SignIn_1;
        }

        /// <summary>
        /// Runs one step per frame. Most states change state only after waiting for the Guide to
        /// close or storage to report a result.
        /// </summary>
        public void ProcessState(GameTime gameTime)
        {
            switch (state)
            {
                case MenuState.PressStart:
                    base.Update(gameTime);
                    break;
                case MenuState.SignIn_1:
                
                    // With no profile on this pad, the sign-in Guide opens for one pane without
                    // requiring online profiles. SignIn_2 then waits for it to close.
                    if (Gamer.SignedInGamers[playerIndex] == null)
                    {
                        Guide.ShowSignIn(1, false);
                        state = MenuState.SignIn_2;
                    }
                    else
                    {
                        Game1.Player.gamer = Gamer.SignedInGamers[playerIndex];
                        state = MenuState.SelectStorage_1;
                        // Storage already set up, possibly for a previous player, is disposed, so
                        // SelectStorage_1 reinitializes it for this gamer.
                        if (Storage.State != Storage.StorageState.Default)
                            Storage.Dispose();
                    }
                    break;
                case MenuState.SignIn_2:
                    if (!Guide.IsVisible)
                        if (Gamer.SignedInGamers[playerIndex] == null)
                        {
                            Game1.Log("failSignin");
                            // This state and NoStorageWarning run for only one frame before
                            // returning to PressStart with no player.
                            state = MenuState.NoProfileWarning;
                        }
                        else
                        {
                            Game1.Player.gamer = Gamer.SignedInGamers[playerIndex];
                            state = MenuState.SelectStorage_1;
                            if (Storage.State != Storage.StorageState.Default)
                                Storage.Dispose();
                        }
                    break;
                case MenuState.SelectStorage_1:
                    // Initialize runs only while storage is in its default state and no Guide is
                    // showing. Later frames just read the resulting State.
                    if (!Guide.IsVisible)
                        if (Storage.State == Storage.StorageState.Default)
                        {
                            Storage.Initialize(Game1.Player.PlayerIndex);
                        }
                    if (Storage.State == Storage.StorageState.Ready)
                        state = MenuState.GoMain;
                    if (Storage.State == Storage.StorageState.NoDevice ||
                            Storage.State == Storage.StorageState.NoContainer
                        )
                    {
                        state = MenuState.NoStorageWarning;
                    }
                    break;
                case MenuState.SelectStorage_2:
                    break;
                case MenuState.NoProfileWarning:
                    state = MenuState.PressStart;
                    Game1.Player = null;
                    break;
                case MenuState.NoStorageWarning:
                    state = MenuState.PressStart;
                    Game1.Player = null;
                    break;
                case MenuState.GoMain:
                    // This state waits for a delay. delay starts at 0, so calls 1 to 5 raise it to
                    // 5 and the sixth call loads the data and opens MainMenu.
                    if (delay < 5)
                    {
                        delay++;
                    }
                    else
                    {
                        // Leaderboards and the player's network stats are read from the storage
                        // container chosen above. Storage must therefore be Ready, which is the
                        // only way into GoMain.
                        Leaderboards.Initialize(Storage.StorageContainer);
                        Game1.Player.ReadNetStats(Storage.StorageContainer);
                        MainMenu n = new MainMenu();
                        Game1.Menus.Clear();
                        Game1.Menus.addChild(n);
                    }
                    
                    break;
            }

        }

        public override void Update(GameTime gameTime)
        {
            // Only while no player exists: the first pad pressing A or Start, or passing
            // Input.StartKeyDown, becomes player 1.
            if (Game1.Player == null)
            {
                for (int i = 0; i < 4; i++)
                {
                    if (GamePad.GetState((PlayerIndex)i).Buttons.A == ButtonState.Pressed ||
                        GamePad.GetState((PlayerIndex)i).Buttons.Start == ButtonState.Pressed || Input.StartKeyDown((PlayerIndex)i))
                    {
                        if (Guide.IsVisible) return;

                        if (Gamer.SignedInGamers[(PlayerIndex)i] != null)
                            Game1.Player = new Player(Gamer.SignedInGamers[(PlayerIndex)i]);
                        else
                            Game1.Player = new Player((PlayerIndex)i);
                        playerNum = Game1.Player.playerNum = 1;

                        // The press is written into the new player's input, so the same frame
                        // counts as an A press for that player.
                        Game1.Player.Input.buttons[Input.A] = true;
                    }
                }
            }
            ProcessState(gameTime);
            rot += 0.02f;
        }

        public override void Render(Vector2 offs)
        {
            MovieClip.SpriteBatch.Draw(bg, Vector2.Zero, Color.White);
            // The "Press START" item is drawn only in PressStart. During sign-in and storage
            // selection, only the background shows.
            if (state == MenuState.PressStart)
                base.Render(offs);
        }
    }
}
