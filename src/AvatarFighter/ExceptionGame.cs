/*
 * Shows an exception's message as white text on a black 1280x720 screen until Escape or the first
 * gamepad's Back is pressed. The constructor keeps the exception and configures graphics and
 * content, and LoadContent creates the sprite batch and font that every Draw uses.
 */
using System;
using System.Collections;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace AvatarFighter
{
    public class ExceptionGame : Game
    {
        Exception exception;
        SpriteBatch spriteBatch;
        SpriteFont font;

        public ExceptionGame(Exception e)
        {
            exception = e;
            // MonoGame issue 7353: the disposed Game1's GL context stays queued for deletion after SDL_Quit and crashes this game's loop; drop it.
            ((IList)typeof(GraphicsDevice).GetField("_disposeContexts", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
            // The GraphicsDeviceManager is created in the constructor so the preferred back-buffer
            // size applies when the device is created, before LoadContent runs.
            GraphicsDeviceManager graphics = new GraphicsDeviceManager(this);
            graphics.PreferredBackBufferWidth = 1280;
            graphics.PreferredBackBufferHeight = 720;
            Content.RootDirectory = "Content";
        }

        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);
            // Loaded relative to the Content root set in the constructor.
            font = Content.Load<SpriteFont>("fonts/pixel_32");
        }

        protected override void Update(GameTime gameTime)
        {
            if (Keyboard.GetState().IsKeyDown(Keys.Escape) || GamePad.GetState(PlayerIndex.One).Buttons.Back == ButtonState.Pressed)
                Exit();
            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.Black);
            spriteBatch.Begin();
            spriteBatch.DrawString(font, "An error has occurred:", new Vector2(60, 60), Color.White);
            // The message is drawn as one line at a fixed position, with no wrapping.
            spriteBatch.DrawString(font, exception.Message, new Vector2(60, 120), Color.White);
            spriteBatch.DrawString(font, "Press BACK (Escape) to exit.", new Vector2(60, 620), Color.Gray);
            spriteBatch.End();
            base.Draw(gameTime);
        }
    }
}
