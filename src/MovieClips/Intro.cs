/*
 * Plays the opening sequence, timed by one seconds counter, then hands off to the start menu. The
 * constructor starts menu music and loads three images. Render chooses what to draw from the
 * timer: the logo fades in and out between 1.5 s and 5 s, and the music credit shows from 6 s to
 * 9.25 s. From 9.5 s the main menu image slides in as two halves from opposite sides. At 10.5 s
 * Update removes the clip from the scene and replaces the menus with the start menu.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MyInput;
using Microsoft.Xna.Framework.Content;
using AvatarFighter;

namespace MovieClips
{
    /// <summary>
    /// Pairs a per-channel multiplier with a per-channel offset, each as a four-component vector.
    /// </summary>
    public struct ColorTransform{
        public Vector4 multiplier;
        public Vector4 offset;

        public ColorTransform(Vector4 mult, Vector4 offs){
            offset = offs;
            multiplier = mult;
        }
    }


    public class Intro : MovieClip
    {
        private float timer = 0f;
        private Texture2D logo;
        private Texture2D musicCredit;
        private Texture2D menu;

        public Intro()
        {
            Sound.PlayMusic(Sounds.MenuMusic);
            logo = Game1.Instance.Content.Load<Texture2D>("gfx/zalnorelLogo");
            musicCredit = Game1.Instance.Content.Load<Texture2D>("gfx/music_credit");
            menu = Game1.Instance.Content.Load<Texture2D>("gfx/ui_mainMenu");
        }

        public override void Update(GameTime gameTime)
        {
            timer += (float)gameTime.ElapsedGameTime.TotalSeconds;
            // 10.5 s is exactly when the menu halves finish sliding in (their factor reaches 1),
            // so the hand-off shows no jump.
            if (timer > 10.5f)
            {
                Game1.Scene.removeChild(this);
                Game1.Menus.replaceChildren(new Menus.StartMenu());
            }
            base.Update(gameTime);
        }
        public override void Render(Vector2 offs)
        {
            if (timer > 1.5f && timer <= 5f)
            {
                // Fades in over half a second, full at 2.0 s. After 4.75 s it fades out four times
                // faster, from 1 at 4.75 s to 0 at 5 s. The same value goes into all four
                // channels, so colour and alpha scale together.
                float myColor = MathHelper.Clamp((timer - 1.5f) * 2, 0, 1f);
                if (timer > 4.75f) 
                    myColor = MathHelper.Clamp((5f - timer) * 4, 0, 1f);

                SpriteBatch.Draw(
                    logo,
                    new Vector2(640, 360),
                    new Rectangle(0, 0, logo.Width, logo.Height),
                    new Color(myColor, myColor, myColor, myColor), 0f,
                    new Vector2(logo.Width, logo.Height) / 2,
                    1f,
                    SpriteEffects.None,
                    .1f);
            }
            else if (timer > 6f && timer <= 9.25f)
            {
                SpriteBatch.Draw(
                    musicCredit,
                    new Vector2(640, 360),
                    new Rectangle(0, 0, musicCredit.Width, musicCredit.Height),
                    Color.White, 0f,
                    new Vector2(musicCredit.Width, musicCredit.Height) / 2,
                    1f,
                    SpriteEffects.None,
                    .1f);
            }
            else if (timer > 9.5f)
            {
                // The slide factor runs 0 to 1 over one second. The top 390 rows move from x -1280
                // to 0 and the bottom 330 rows from x 1280 to 0. At 10 s both halves sit halfway,
                // at -640 and 640.
                float myColor = MathHelper.Clamp(timer - 9.5f, 0, 1f);
                SpriteBatch.Draw(
                    menu,
                    new Vector2(-1280 + (myColor * 1280), 0),
                    new Rectangle(0, 0, menu.Width, 390),
                    new Color(myColor, myColor, myColor, myColor), 0f,
                    Vector2.Zero,
                    1f,
                    SpriteEffects.None,
                    .1f);

                SpriteBatch.Draw(
                    menu,
                    new Vector2(1280 - (myColor * 1280), 390),
                    new Rectangle(0, 390, menu.Width, 330),
                    new Color(myColor, myColor, myColor, myColor), 0f,
                    Vector2.Zero,
                    1f,
                    SpriteEffects.None,
                    .1f);
            }

            base.Render(offs);
        }
    }
}
