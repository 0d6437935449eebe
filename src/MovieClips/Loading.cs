/*
 * Shows a loading screen for at least one frame, then loads shared assets and switches to the
 * intro. Render sets a flag on its first call, and Update returns early until that flag is set.
 * This lets the black screen and loading image be drawn before Preload blocks; afterwards the
 * scene's children are replaced by an Intro.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MovieClips;


namespace MovieClips
{
    public class Loading : MovieClip
    {
        private Texture2D texture;
        /// <summary>
        /// Set by Render; holds back loading until the screen has been drawn once.
        /// </summary>
        bool drew = false;

        /// <summary>
        /// Becomes true only after every load in Preload has returned.
        /// </summary>
        public static bool Loaded = false;

        public Loading()
        {
            texture = AvatarFighter.Game1.Instance.Content.Load<Texture2D>("gfx/loading");
        }

        /// <summary>
        /// Uses the content manager, which caches by asset name, so later loads of these names
        /// reuse the loaded objects.
        /// </summary>
        public static void Preload()
        {
            AvatarFighter.MyAnimation.InitAnims();
            AvatarFighter.Game1.Instance.Content.Load<CustomAvatarAnimation.CustomAvatarAnimationData>("anims/avatar");
            AvatarFighter.Game1.Instance.Content.Load<Texture2D>("gfx/fireball_atlas");
            AvatarFighter.Game1.Instance.Content.Load<Texture2D>("gfx/iceball_atlas");
            AvatarFighter.Game1.Instance.Content.Load<Texture2D>("gfx/ninjaStar");
            AvatarFighter.Game1.Instance.Content.Load<Texture2D>("gfx/alienBall");
            AvatarFighter.Game1.Instance.Content.Load<Texture2D>("gfx/meteor_atlas");
            AvatarFighter.Game1.Instance.Content.Load<Model>("anims/ko");
            AvatarFighter.Game1.Instance.Content.Load<Texture2D>("gfx/ko_flash");
            AvatarFighter.Game1.Instance.Content.Load<Texture2D>("gfx/ui_charSelect_trial");
            AvatarFighter.Game1.Instance.Content.Load<Texture2D>("gfx/ui_charSelect");
            Loaded = true;
        }

        public override void Update(GameTime gameTime)
        {
            if (!drew) return;
            Preload();
            AvatarFighter.Game1.Scene.replaceChildren(new Intro());
            base.Update(gameTime);
        }

        public override void Render(Vector2 offs)
        {
            drew = true;
            SpriteBatch.Draw(AvatarFighter.Game1.pixel, new Rectangle(0, 0, 1280, 720), Color.Black);
            // The origin is half the texture size, so the image is centered on (780, 360).
            SpriteBatch.Draw(texture, new Vector2(780, 360), new Rectangle(0, 0, texture.Width, texture.Height), Color.White, 0f, new Vector2(texture.Width, texture.Height) / 2, 1f, SpriteEffects.None, 0.1f);
            base.Render(offs);

        }

    }

}
