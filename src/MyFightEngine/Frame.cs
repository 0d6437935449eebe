/*
 * Holds one animation frame's texture name, damage, collision and hit rectangles, plus a sentinel
 * sound constant.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MyFightEngine
{
    public class Frame
    {
        public string texFile;
        public int damage, mayaFrameIdx;
        public Rectangle collision, collision2, hitArea;
        public Texture2D texture;

        public Frame(string texFile, int damage, Rectangle collision, Rectangle collision2, Rectangle hitArea, int animFps)
        {
            this.texFile = texFile;
            this.damage = damage;
            this.collision = collision;
            this.collision2 = collision2;
            this.hitArea = hitArea;
            // The frame index is the number after the last underscore of the texture name, so
            // walk_12 gives 12. With no underscore the whole name is tried, and if parsing fails
            // TryParse leaves it 0.
            int.TryParse(texFile.Substring(texFile.LastIndexOf('_') + 1), out mayaFrameIdx);
        }
    }

    public static class SFX
    {
        /// <summary>
        /// Minus one cast to Sounds, used as the initial value of SpecialMove.sfx.
        /// </summary>
        public const AvatarFighter.Sounds NULL = (AvatarFighter.Sounds)(-1);
    }
}
