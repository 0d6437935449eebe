/*
 * Builds a display tree. Each MovieClip owns an ordered list of child clips and forwards Update
 * and Render to them. It also adds its Position to the offset passed down, so children draw
 * relative to their parent. Static helpers draw aligned text with an optional shadow, and a
 * translucent rounded panel, through the game's shared SpriteBatch. That SpriteBatch has to be
 * between Begin and End when they run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using AvatarFighter;

namespace MovieClips
{
    public class MovieClip : IEnumerable<MovieClip>
    {
        List<MovieClip> children = new List<MovieClip>();
        protected MovieClip parent;
        public bool visible = true;
        public Vector2 Position;
        public float x { get { return Position.X; } set { Position.X = value; } }
        public float y { get { return Position.Y; } set { Position.Y = value; } }
        protected int currentFrame = 1;
        public virtual int MaxFrame { get { return 1; } }
        public int Count { get { return children.Count; } }
        public MovieClip this[int i] { get { return children[i]; } }

        public static SpriteBatch SpriteBatch { get { return Game1.Instance.SpriteBatch; } }

        public void Add(MovieClip child) { addChild(child); }

        /// <summary>
        /// Appends, so later children update and draw after earlier ones and appear on top of them.
        /// </summary>
        public void addChild(MovieClip child)
        {
            children.Add(child);
            child.parent = this;
        }

        public void removeChild(MovieClip child)
        {
            children.Remove(child);
        }

        public void replaceChildren(MovieClip child)
        {
            Clear();
            addChild(child);
        }

        public void Clear()
        {
            children.Clear();
        }

        public virtual void Update(GameTime gameTime)
        {
            // Iterates a snapshot so a child may add or remove clips during its own Update. The
            // Contains check skips any child removed earlier in the same pass, for example when a
            // menu replaces its siblings.
            foreach (MovieClip mc in children.ToArray())
                if (children.Contains(mc))
                    mc.Update(gameTime);
        }

        public virtual void Render(Vector2 offs)
        {
            // A hidden child is skipped together with its whole subtree. Each child receives this
            // clip's offset plus its Position.
            foreach (MovieClip mc in children.ToArray())
                if (mc.visible)
                    mc.Render(offs + Position);
        }

        public static void MyDrawString(SpriteFont font, string text, Vector2 pos, FontAlignment align, Color color)
        {
            MyDrawString(font, text, pos, align, color, Vector2.One, Vector2.Zero);
        }

        public static void MyDrawString(SpriteFont font, string text, Vector2 pos, FontAlignment align, Color color, Vector2 scale, Vector2 shadow)
        {
            Vector2 size = font.MeasureString(text);
            Vector2 origin = Vector2.Zero;
            // Right anchors the text at its right edge, Center at its middle on both axes, and
            // CenterWidth only horizontally. Any other alignment keeps the top-left corner. For
            // example, text 200 px wide with CenterWidth at x 640 spans 540..740.
            if (align == FontAlignment.Right)
                origin.X = size.X;
            else if (align == FontAlignment.Center)
                origin = size / 2;
            else if (align == FontAlignment.CenterWidth)
                origin.X = size.X / 2;
            if (shadow != Vector2.Zero)
                SpriteBatch.DrawString(font, text, pos + shadow, Color.Black * (color.A / 255f), 0, origin, scale, SpriteEffects.None, 0);
            SpriteBatch.DrawString(font, text, pos, color, 0, origin, scale, SpriteEffects.None, 0);
        }

        public static void DrawRoundedRectangle(Rectangle r)
        {
            DrawRoundedRectangle(r, .7f);
        }

        public static void DrawRoundedRectangle(Rectangle r, float alpha)
        {
            Color c = Color.Black * alpha;
            for (int i = 0; i < 8; i++)
            {
                // The corner inset per row follows a circle of radius 8. Row 0 gives 8 - sqrt(64)
                // = 8, row 4 gives 8 - (int)sqrt(48) = 8 - 6 = 2, and row 7 gives 8 -
                // (int)sqrt(63) = 1.
                int inset = 8 - (int)Math.Sqrt(64 - (8 - i) * (8 - i));
                SpriteBatch.Draw(Game1.pixel, new Rectangle(r.X + inset, r.Y + i, r.Width - 2 * inset, 1), c);
                SpriteBatch.Draw(Game1.pixel, new Rectangle(r.X + inset, r.Bottom - 1 - i, r.Width - 2 * inset, 1), c);
            }
            // The middle block fills everything except the 8 rounded rows at the top and the 8 at
            // the bottom.
            SpriteBatch.Draw(Game1.pixel, new Rectangle(r.X, r.Y + 8, r.Width, r.Height - 16), c);
        }

        public IEnumerator<MovieClip> GetEnumerator() { return children.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
