/*
 * Animated menu background. It accumulates elapsed time and draws 24 horizontal bands, each 30 px
 * high, whose colour blends a top-to-bottom gradient with a sine wave that travels over time.
 */
using Microsoft.Xna.Framework;
using AvatarFighter;

namespace MovieClips
{
    public class MenuBG : MovieClip
    {
        float time;

        public override void Update(GameTime gameTime)
        {
            time += (float)gameTime.ElapsedGameTime.TotalSeconds;
        }

        public override void Render(Vector2 offs)
        {
            for (int i = 0; i < 24; i++)
            {
                float f = i / 24f;
                // wave stays in 0..1, and the 0.7/0.3 weights keep the lerp amount within 0..1.
                float wave = .5f + .5f * (float)System.Math.Sin(time * .8f + i * .4f);
                Color c = Color.Lerp(new Color(10, 20, 60), new Color(40, 70, 140), f * .7f + wave * .3f);
                SpriteBatch.Draw(Game1.pixel, new Rectangle(0, i * 30, 1280, 30), c);
            }
        }
    }
}
